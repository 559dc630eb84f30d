/*
 * Downloads an app's news manifest for one environment and language and saves it to the cache.
 * When the request or the parsing throws, it falls back to the cached copy. The manifest is
 * reduced to a NewsContent holding only publishable items, handed to the URL service, stored as
 * CurrentNewsContent and announced through NewsFetched or NewsFetchFailed. The server's online
 * state is tracked separately, and its event fires only when the value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher;
using Newtonsoft.Json;

namespace GameLauncher.Services.News;

/// <summary>
/// Fetches an app's news per environment and language from the backend, keeps the raw manifest
/// in the cache and reads it back when the backend cannot be reached.
/// </summary>
public class NewsService : INewsService
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
    private readonly INewsUrlService _newsUrlService;
    /// <summary>
    /// This is null until the first fetch, so the first SetServerOnline always raises
    /// ServerStatusChanged.
    /// </summary>
    private bool? _isServerOnline;

    public event EventHandler<NewsContent> NewsFetched;
    public event EventHandler NewsFetchFailed;
    public event EventHandler<bool> ServerStatusChanged;

    public NewsContent CurrentNewsContent { get; private set; }
    /// <summary>
    /// This is false both before any fetch and when the server is offline.
    /// </summary>
    public bool IsServerOnline => _isServerOnline == true;

    public NewsService(INewsUrlService newsUrlService)
    {
        _newsUrlService = newsUrlService;
    }

    public async Task<NewsContent> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language)
    {
        long appId = gameInfo.App.Id;
        NewsManifestJSON manifest = null;
        bool reached = false;
        try
        {
            // The language is escaped for the query string, and the environment is addressed by
            // name here but cached by Id.
            string url = $"{LauncherConfig.BACKEND_URL}news/{appId}/{environment.Name}/manifest?language={Uri.EscapeDataString(language)}";
            manifest = JsonConvert.DeserializeObject<NewsManifestJSON>(await _httpClient.GetStringAsync(url));
            // This is true only when the backend answered with a manifest in this call, never when
            // the data comes from the cache.
            reached = manifest != null;
            await NewsManifestCache.SaveAsync(appId, environment.Id.ToString(), manifest);
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"NewsService: Could not fetch the news of app {appId} ({environment.Name}) - {ex.Message}");
            // The cache is read only when something above threw and no manifest was fetched. If
            // only the save failed, the fetched manifest is kept and reached stays true.
            manifest ??= await NewsManifestCache.LoadAsync(appId, environment.Id.ToString());
        }

        CurrentNewsContent = manifest == null ? null : ToNewsContent(manifest);
        if (CurrentNewsContent != null)
        {
            _newsUrlService.ApplyManifestUrls(CurrentNewsContent);
            _newsUrlService.UpdateServerStatus(CurrentNewsContent);
        }
        // When reached is true the content is non-null, so the short-circuit avoids a null read.
        // Only the exact texts Online or online count as online.
        SetServerOnline(reached && CurrentNewsContent.ServerStatus is "Online" or "online");

        if (CurrentNewsContent == null)
        {
            NewsFetchFailed?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            NewsFetched?.Invoke(this, CurrentNewsContent);
        }
        return CurrentNewsContent;
    }

    /// <summary>
    /// Reads only the cache, and the language argument is not part of the cache key.
    /// </summary>
    public async Task<NewsContent> LoadCachedNewsAsync(long gameId, long environmentId, string language)
    {
        var manifest = await NewsManifestCache.LoadAsync(gameId, environmentId.ToString());
        return manifest == null ? null : ToNewsContent(manifest);
    }

    public void ClearNews()
    {
        CurrentNewsContent = null;
    }

    private void SetServerOnline(bool isOnline)
    {
        // Repeating the same value raises nothing.
        if (_isServerOnline != isOnline)
        {
            _isServerOnline = isOnline;
            ServerStatusChanged?.Invoke(this, isOnline);
        }
    }

    /// <summary>
    /// Only items ready for publication that belong to a page (the app's or the launcher's) are shown.
    /// </summary>
    private static NewsContent ToNewsContent(NewsManifestJSON manifest)
    {
        return new NewsContent
        {
            News = Shown(manifest.News),
            SubNews = Shown(manifest.SubNews),
            Alerts = Shown(manifest.Alerts),
            MyAccountUrl = manifest.MyAccountUrl,
            WebpageUrl = manifest.WebpageUrl,
            PatchNotesUrl = manifest.PatchNotesUrl,
            ReportBugUrl = manifest.ReportBugUrl,
            ServerStatus = manifest.ServerStatus
        };
    }

    /// <summary>
    /// A null list gives an empty one. AlertType is mapped by name, so a name that AlertType lacks
    /// makes Enum.Parse throw.
    /// </summary>
    private static List<MainNews> Shown(List<NewsItemJSON> items)
    {
        return (items ?? new List<NewsItemJSON>())
            .Where(i => i.Status == NewsStatusDto.READY && i.Type != NewsTypeDto.UNASSIGNED)
            .Select(i => new MainNews
            {
                Id = i.Id,
                Title = i.Title,
                Summary = i.Summary,
                Content = i.Content,
                ImageUrl = i.ImageUrl,
                PublishedAt = i.PublishedAt,
                AlertType = Enum.Parse<AlertType>(i.AlertType.ToString())
            })
            .ToList();
    }
}
