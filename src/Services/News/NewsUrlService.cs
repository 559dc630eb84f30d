/*
 * Copies the news manifest's URLs into the launcher configuration service and builds the file
 * paths for cached news. The configuration service is optional at construction and can be supplied
 * later. Until then, applying URLs only logs a warning. UpdateServerStatus works out and logs an
 * online flag but stores nothing.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using GameLauncher.Services.Configuration;
using GameLauncher.Models.News;

namespace GameLauncher.Services.News
{
    /// <summary>
    /// Service to handle URLs from NewsContent manifest.
    /// Updates LauncherConfigurationService with manifest URLs.
    /// </summary>
    public class NewsUrlService : INewsUrlService
    {
        private readonly ILogger<NewsUrlService> _logger;
        /// <summary>
        /// Not readonly and may be null: it can be supplied at construction or later through
        /// SetLauncherConfigService.
        /// </summary>
        private ILauncherConfigurationService _launcherConfigService;

        /// <summary>
        /// The logger is used right away to log start-up, so it must not be null.
        /// </summary>
        public NewsUrlService(ILogger<NewsUrlService> logger, ILauncherConfigurationService launcherConfigService = null)
        {
            _logger = logger;
            _launcherConfigService = launcherConfigService;
            _logger.LogInformation("NewsUrlService initialized");
        }

        /// <summary>
        /// Sets the launcher configuration service.
        /// </summary>
        public void SetLauncherConfigService(ILauncherConfigurationService service)
        {
            // Replaces any earlier service. Passing null puts ApplyManifestUrls back into its
            // warning-only path.
            _launcherConfigService = service;
        }

        /// <summary>
        /// Applies URLs from NewsContent manifest.
        /// Updates LauncherConfigurationService with manifest URLs.
        /// </summary>
        public void ApplyManifestUrls(NewsContent newsContent)
        {
            // Null content returns silently, with no log entry.
            if (newsContent == null)
                return;

            try
            {
                // Update LauncherConfigurationService with manifest URLs
                if (_launcherConfigService != null)
                {
                    // Only four manifest values are passed: account, webpage, patch notes and
                    // report-bug URLs, with null turned into "". Every other positional argument
                    // is a fixed "", false, "Default" or "None", including the empty third
                    // argument between the webpage and patch-notes URLs.
                    _launcherConfigService.UpdateUrls(
                        newsContent.MyAccountUrl ?? "",
                        newsContent.WebpageUrl ?? "",
                        "",
                        newsContent.PatchNotesUrl ?? "",
                        newsContent.ReportBugUrl ?? "",
                        "", "", "", "", "", "", "", "", "", "", "",
                        "", "", "", "", "", "", "", "", "", "", "",
                        false, false, false, false, false, false, false, false, false, false, false, false, false,
                        false, false, false, false, false, false, false, false, false, false, false, false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default", false, false,
                        "Default",
                        "None",
                        false, false, false, false, false, false, false, false, false, false, false);

                    _logger.LogInformation("Manifest URLs applied via LauncherConfigurationService");
                }
                else
                {
                    _logger.LogWarning("LauncherConfigurationService not set - cannot apply manifest URLs");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from UpdateUrls are logged and swallowed, so callers never see them.
                _logger.LogError(ex, "Error applying manifest URLs");
            }
        }

        /// <summary>
        /// Updates server status from NewsContent.
        /// </summary>
        public void UpdateServerStatus(NewsContent newsContent)
        {
            if (newsContent == null)
                return;

            try
            {
                // Only the exact strings "Online" and "online" count as online. "ONLINE" or null
                // give false. The flag is only logged.
                bool isOnline = newsContent.ServerStatus == "Online" || newsContent.ServerStatus == "online";
                _logger.LogInformation($"Server status updated (Online: {isOnline})");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating server status");
            }
        }

        /// <summary>
        /// Gets the full path to the cached news file.
        /// Returns: {CacheDirectory}/News/{GameId}/{EnvironmentId}/news_{Language}.json
        /// </summary>
        /// <param name="gameId">The game's ID</param>
        /// <param name="environmentId">The environment's ID</param>
        /// <param name="language">Language code (e.g., "English")</param>
        /// <returns>Full path to the news cache file</returns>
        public string GetNewsCacheFilePath(long gameId, long environmentId, string language)
        {
            // Example: gameId 5, environmentId 2, language "English" gives
            // <cache>/News/5/2/news_English.json. The language is used as given, and no folder is
            // created here, so whoever writes the file must create it.
            string newsCacheDir = Path.Combine(GameLauncher.Models.Utility.GetAppDataCacheDirectory(), "News");
            string gameNewsDir = Path.Combine(newsCacheDir, gameId.ToString(), environmentId.ToString());

            // Filename: news_{language}.json
            string fileName = $"news_{language}.json";
            return Path.Combine(gameNewsDir, fileName);
        }
    }
}
