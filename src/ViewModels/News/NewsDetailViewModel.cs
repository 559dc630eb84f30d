/*
 * Loads one news item into a markdown viewer and fetches its view and like counts from
 * NewsAnalyticsService. ToggleLikeAsync does nothing until LoadAsync has set News.
 */
using System.Threading.Tasks;
using GameLauncher.Models.News;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Session;
using GameLauncher.ViewModels.UI;
using ReactiveUI;

namespace GameLauncher.ViewModels.News;

/// <summary>
/// One news item's detail: its text, its views and likes. Opening it counts a view; the guest
/// likes and unlikes it.
/// </summary>
public class NewsDetailViewModel : ReactiveObject
{
    private MainNews _news;
    private bool _hasLiked;
    private int _likeCount;
    private int _viewCount;

    public MarkdownViewerViewModel Markdown { get; } = new();

    public MainNews News { get => _news; private set => this.RaiseAndSetIfChanged(ref _news, value); }
    public bool HasLiked { get => _hasLiked; private set => this.RaiseAndSetIfChanged(ref _hasLiked, value); }
    public int LikeCount { get => _likeCount; private set => this.RaiseAndSetIfChanged(ref _likeCount, value); }
    public int ViewCount { get => _viewCount; private set => this.RaiseAndSetIfChanged(ref _viewCount, value); }

    public async Task LoadAsync(MainNews news)
    {
        News = news;
        // Falls back to the summary, then to an empty text, when the item has no content.
        Markdown.MarkdownContent = news.Content ?? news.Summary ?? "";
        // Each load starts unliked, and only a toggle sets the state from the service's answer.
        HasLiked = false;
        // The view is recorded before the counts are read, so the shown count can include it.
        await NewsAnalyticsService.TrackViewAsync(news.Id);
        await RefreshCountsAsync();
    }

    public async Task ToggleLikeAsync()
    {
        if (News == null)
        {
            return;
        }
        var hasLiked = await NewsAnalyticsService.ToggleLikeAsync(News.Id, GuestIdManager.Instance.GuestId);
        // When the service returns no value, the like state and the counts stay as they were.
        if (hasLiked.HasValue)
        {
            HasLiked = hasLiked.Value;
            await RefreshCountsAsync();
        }
    }

    private async Task RefreshCountsAsync()
    {
        var analytics = await NewsAnalyticsService.GetAnalyticsAsync(News.Id);
        // The counts are kept when the analytics cannot be read.
        if (analytics != null)
        {
            LikeCount = analytics.LikeCount;
            ViewCount = analytics.ViewCount;
        }
    }
}
