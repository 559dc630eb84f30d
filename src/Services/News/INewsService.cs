/*
 * Exposes the same fetch events and state as the fetch contract, plus cache loading and clearing,
 * so callers can depend on one interface.
 */
using System;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.News;

namespace GameLauncher.Services.News;

public interface INewsService
{
    event EventHandler<NewsContent>? NewsFetched;
    event EventHandler? NewsFetchFailed;
    event EventHandler<bool>? ServerStatusChanged;
    
    NewsContent? CurrentNewsContent { get; }
    bool IsServerOnline { get; }
    
    Task<NewsContent?> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language);
    Task<NewsContent?> LoadCachedNewsAsync(long gameId, long environmentId, string language);
    /// <summary>
    /// Takes no key, unlike the per-key cache clear.
    /// </summary>
    void ClearNews();
}
