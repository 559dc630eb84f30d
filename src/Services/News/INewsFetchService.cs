/*
 * Fetches news for an app environment and language, keeps the latest result and server
 * availability, and raises events on success, failure and server status changes.
 */
using System;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.News;

namespace GameLauncher.Services.News;

public interface INewsFetchService
{
    event EventHandler<NewsContent>? NewsFetched;
    event EventHandler? NewsFetchFailed;
    event EventHandler<bool>? ServerStatusChanged;
    
    NewsContent? CurrentNewsContent { get; }
    bool IsServerOnline { get; }
    
    Task<NewsContent?> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language);
    Task<bool> CheckServerStatusAsync(string url);
}
