/*
 * Holds the right panel's visibility and whether a news item's detail replaces the news list
 * there.
 */
using System.Threading.Tasks;
using ReactiveUI;

namespace GameLauncher.ViewModels.Navigation;

/// <summary>
/// The right panel shows the news, or one news item's detail in their place.
/// </summary>
public class RightPanelViewModel : ReactiveObject
{
    /// <summary>
    /// The panel starts visible and the detail view starts hidden.
    /// </summary>
    private bool _isVisible = true;
    private bool _isNewsDetailVisible;

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public bool IsNewsDetailVisible
    {
        get => _isNewsDetailVisible;
        private set => this.RaiseAndSetIfChanged(ref _isNewsDetailVisible, value);
    }

    /// <summary>
    /// Both navigation methods only flip the flag and return completed tasks.
    /// </summary>
    public Task NavigateToNewsDetailAsync()
    {
        IsNewsDetailVisible = true;
        return Task.CompletedTask;
    }

    public Task NavigateBackFromNewsDetailAsync()
    {
        IsNewsDetailVisible = false;
        return Task.CompletedTask;
    }
}
