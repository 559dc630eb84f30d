using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sentry;

namespace GameLauncher.Models.News
{
    /// <summary>
    /// Handles JSON deserialization and caching for the news manifest.
    /// </summary>
    internal static class NewsManifestCache
    {
        /// <summary>
        /// Returns the path where the news manifest cache file for the given app id and environment is stored.
        /// </summary>
        public static string CacheFilePath(long appId, string environment)
        {
            // Each app id and environment pair gets its own file; for example, app id 42 with
            // environment "live" maps to news_manifest_42_live.json.
            return Path.Combine(Utility.GetAppDataCacheDirectory(), "NewsManifests", $"news_manifest_{appId}_{environment}.json");
        }

        /// <summary>
        /// Serializes the given news manifest JSON object and saves it to the AppData folder.
        /// </summary>
        public static async Task SaveAsync(long appId, string environment, NewsManifestJSON json)
        {
            // This runs outside the try, so a failure to create the folder reaches the caller
            // instead of being logged.
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath(appId, environment))!);

            try
            {
                // Indented output keeps the cache readable, and null properties are left out of
                // the file.
                var jsonString = JsonConvert.SerializeObject(json, Formatting.Indented, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                });
                await File.WriteAllTextAsync(CacheFilePath(appId, environment), jsonString);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving news manifest: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the news manifest JSON from the AppData cache folder if it exists.
        /// Returns null if the cache file doesn't exist or fails to deserialize.
        /// </summary>
        public static async Task<NewsManifestJSON?> LoadAsync(long appId, string environment)
        {
            try
            {
                if (!File.Exists(CacheFilePath(appId, environment)))
                {
                    return null;
                }

                var jsonString = await File.ReadAllTextAsync(CacheFilePath(appId, environment));
                // A blank or whitespace-only file counts as no cache rather than reaching the
                // parser.
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<NewsManifestJSON>(jsonString, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                });
            }
            catch (Exception ex)
            {
                // Any read or parse failure yields null, the same result as a missing file.
                Console.WriteLine("Error deserializing news manifest: " + ex.Message);
                return null;
            }
        }
    }
}
