using System.Collections.Generic;
using System.Linq;
using GameLauncher.Models.News;
using ReactiveUI;

namespace GameLauncher.ViewModels.News;

/// <summary>
/// The main news, one at a time.
/// </summary>
public class NewsSlideshowViewModel : ReactiveObject
{
    private List<MainNews> _news = new();
    private int _index;

    public MainNews CurrentNews => _news.ElementAtOrDefault(_index);
    public bool HasNews => _news.Count > 0;
    public bool HasSeveral => _news.Count > 1;
    public string PositionText => HasNews ? $"{_index + 1} / {_news.Count}" : "";

    public void SetNews(IEnumerable<MainNews> news)
    {
        _news = news.ToList();
        _index = 0;
        this.RaisePropertyChanged(string.Empty);
    }

    public void ClearNews()
    {
        SetNews(Enumerable.Empty<MainNews>());
    }

    /// <summary>
    /// Moves by the given step, wrapping around at either end.
    /// </summary>
    public void Move(int step)
    {
        if (HasNews)
        {
            _index = ((_index + step) % _news.Count + _news.Count) % _news.Count;
            this.RaisePropertyChanged(string.Empty);
        }
    }
}
