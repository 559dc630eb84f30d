/*
 * Keeps a count of consecutive failed startups in a JSON file under the data directory and deletes
 * launcher cache folders on request. Each public call loads the whole record from disk, changes it
 * and saves it again, so the count carries over between process runs and nothing is held in
 * memory. RecordStartupFailure returns true once the count reaches the threshold.
 * RecordSuccessfulStartup clears the record, and ClearAllCacheAsync also clears it when every
 * deletion step succeeds. Errors are written to the console and not rethrown.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameLauncher.Services.Resilience;

/// <summary>
/// Tracks startup failures to detect corruption and trigger automatic cache cleanup.
/// </summary>
public static class StartupFailureTracker
{
    /// <summary>
    /// The comparison is &gt;=, so with 3 the third consecutive failure returns true and so does
    /// every later one until a reset.
    /// </summary>
    private const int MAX_FAILURES_BEFORE_SUGGESTION = 3;
    private const string TRACKER_FILENAME = "startup_failures.json";

    /// <summary>
    /// The JSON file holds this shape, and each property falls back to the default shown when the
    /// file is missing or cannot be read.
    /// </summary>
    private class StartupTrackerData
    {
        public int ConsecutiveFailures { get; set; } = 0;
        public DateTime LastFailureTime { get; set; } = DateTime.MinValue;
        public string LastFailureReason { get; set; } = string.Empty;
    }

    /// <summary>
    /// Gets the path to the startup failure tracker file.
    /// Stored in the data directory (outside .exe directory) to persist across app updates.
    /// </summary>
    private static string TrackerFilePath
    {
        get
        {
            // This path is rebuilt on every access, so it follows whatever GetDataDirectory
            // returns at that moment.
            return Path.Combine(Models.Utility.GetDataDirectory(), TRACKER_FILENAME);
        }
    }

    /// <summary>
    /// Records a startup failure and checks if cache cleanup suggestion should be shown.
    /// </summary>
    /// <param name="reason">Human-readable reason for the failure.</param>
    /// <returns>True if user should be suggested to clean cache.</returns>
    public static bool RecordStartupFailure(string reason)
    {
        try
        {
            // A missing or unparseable file loads as a count of 0, so the first recorded failure
            // is saved as 1.
            var data = LoadTrackerData();
            data.ConsecutiveFailures++;
            data.LastFailureTime = DateTime.UtcNow;
            data.LastFailureReason = reason;
            // SaveTrackerData logs and swallows its own errors, so if the write fails the next
            // call reads the earlier count again.
            SaveTrackerData(data);

            Console.WriteLine($"[STARTUP-RESILIENCE] Startup failure #{data.ConsecutiveFailures} recorded: {reason}");

            // Example: a stored count of 2 becomes 3, and 3 >= 3 returns true.
            if (data.ConsecutiveFailures >= MAX_FAILURES_BEFORE_SUGGESTION)
            {
                Console.WriteLine($"[STARTUP-RESILIENCE] ⚠️ {MAX_FAILURES_BEFORE_SUGGESTION} consecutive failures detected - suggesting cache cleanup");
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[STARTUP-RESILIENCE] Error recording startup failure: {ex.Message}");
            // A failure while recording returns false, so no cleanup is suggested.
            return false;
        }
    }

    /// <summary>
    /// Records a successful startup and resets the failure counter.
    /// </summary>
    public static void RecordSuccessfulStartup()
    {
        try
        {
            var data = LoadTrackerData();
            if (data.ConsecutiveFailures > 0)
            {
                Console.WriteLine($"[STARTUP-RESILIENCE] ✅ Successful startup after {data.ConsecutiveFailures} previous failures - resetting counter");
            }
            // The record is written even when the count was already zero, which creates the file
            // if it did not exist.
            data.ConsecutiveFailures = 0;
            data.LastFailureTime = DateTime.MinValue;
            data.LastFailureReason = string.Empty;
            SaveTrackerData(data);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[STARTUP-RESILIENCE] Error recording successful startup: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets the current number of consecutive startup failures.
    /// </summary>
    public static int GetConsecutiveFailures()
    {
        try
        {
            var data = LoadTrackerData();
            return data.ConsecutiveFailures;
        }
        catch
        {
            // Any error reads as zero failures.
            return 0;
        }
    }

    /// <summary>
    /// Clears all application caches including temp downloads and AppData cache.
    /// </summary>
    /// <returns>True if cache was successfully cleared.</returns>
    public static async Task<bool> ClearAllCacheAsync()
    {
        // Each of the three steps has its own try, so one failed step only clears this flag and
        // the later steps still run.
        bool success = true;

        try
        {
            Console.WriteLine("[STARTUP-RESILIENCE] 🧹 Starting cache cleanup...");

            // 1. Clear AppData cache directory
            string appDataCacheDir = Models.Utility.GetAppDataCacheDirectory();
            // An absent directory skips the step and leaves success unchanged.
            if (Directory.Exists(appDataCacheDir))
            {
                Console.WriteLine($"[STARTUP-RESILIENCE] Deleting AppData cache: {appDataCacheDir}");
                try
                {
                    Directory.Delete(appDataCacheDir, recursive: true);
                    Console.WriteLine("[STARTUP-RESILIENCE] ✅ AppData cache deleted");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[STARTUP-RESILIENCE] ⚠️ Failed to delete AppData cache: {ex.Message}");
                    success = false;
                }
            }

            // 2. Clear legacy install directory temp downloads
            var processPath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
            // MainModule can be null, in which case the step next to the executable is skipped.
            if (!string.IsNullOrEmpty(processPath))
            {
                string? installDir = Path.GetDirectoryName(processPath);
                if (!string.IsNullOrEmpty(installDir))
                {
                    string legacyTempDir = Path.Combine(installDir, "temp_GameLauncherCoreDownloads");
                    if (Directory.Exists(legacyTempDir))
                    {
                        Console.WriteLine($"[STARTUP-RESILIENCE] Deleting legacy temp downloads: {legacyTempDir}");
                        try
                        {
                            Directory.Delete(legacyTempDir, recursive: true);
                            Console.WriteLine("[STARTUP-RESILIENCE] ✅ Legacy temp downloads deleted");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"[STARTUP-RESILIENCE] ⚠️ Failed to delete legacy temp downloads: {ex.Message}");
                            success = false;
                        }
                    }
                }
            }

            // 3. Clear temp path cache directory (without deleting the directory itself)
            string cacheDirectory = Models.Utility.GetCacheDirectory();
            if (Directory.Exists(cacheDirectory))
            {
                Console.WriteLine($"[STARTUP-RESILIENCE] Deleting temp cache: {cacheDirectory}");
                try
                {
                    // Delete contents but keep the directory
                    var tempUpdatesDir = Path.Combine(cacheDirectory, "Updates");
                    // Only top-level entries are removed, so the cache directory itself stays in
                    // place.
                    foreach (var file in Directory.GetFileSystemEntries(cacheDirectory))
                    {
                        // Both sides go through GetFullPath so that differences in path form do
                        // not cause the Updates entry to be deleted.
                        if (Path.GetFullPath(file) != Path.GetFullPath(tempUpdatesDir))
                        {
                            if (Directory.Exists(file))
                                Directory.Delete(file, recursive: true);
                            else if (File.Exists(file))
                                File.Delete(file);
                        }
                    }
                    Console.WriteLine("[STARTUP-RESILIENCE] ✅ Temp cache cleaned (Updates folder preserved)");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[STARTUP-RESILIENCE] ⚠️ Failed to clean temp cache: {ex.Message}");
                    // The try wraps the whole loop, so an entry that cannot be deleted stops the
                    // loop, and any remaining entries are left behind.
                    success = false;
                }
            }

            // Reset failure counter on successful cleanup
            if (success)
            {
                // The counter is reset only when no step failed, so a partial cleanup keeps the
                // failure count.
                RecordSuccessfulStartup();
                Console.WriteLine("[STARTUP-RESILIENCE] 🎉 Cache cleanup completed successfully");
            }
            else
            {
                Console.WriteLine("[STARTUP-RESILIENCE] ⚠️ Cache cleanup completed with warnings");
            }

            // The delay runs on both the success path and the warning path before returning.
            await Task.Delay(500); // Brief delay for filesystem operations
            return success;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[STARTUP-RESILIENCE] ❌ Cache cleanup failed: {ex.Message}");
            // This catch handles errors raised outside the per-step tries, such as those from the
            // directory lookups or the process query.
            return false;
        }
    }

    /// <summary>
    /// Loads startup failure tracker data from disk.
    /// </summary>
    private static StartupTrackerData LoadTrackerData()
    {
        try
        {
            if (File.Exists(TrackerFilePath))
            {
                string json = File.ReadAllText(TrackerFilePath);
                // Deserialize returns null for a JSON null literal, so a fresh default record is
                // used in that case.
                return JsonSerializer.Deserialize<StartupTrackerData>(json) ?? new StartupTrackerData();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[STARTUP-RESILIENCE] Error loading tracker data: {ex.Message}");
        }

        // Returned when the file is absent or when reading or parsing throws.
        return new StartupTrackerData();
    }

    /// <summary>
    /// Saves startup failure tracker data to disk.
    /// </summary>
    private static void SaveTrackerData(StartupTrackerData data)
    {
        try
        {
            string? directory = Path.GetDirectoryName(TrackerFilePath);
            // The data directory is created before writing, so the first save works on a new
            // install.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Property names are written as declared, because no naming policy is set.
            string json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(TrackerFilePath, json);
        }
        catch (Exception ex)
        {
            // The caller is not told about a failed save.
            Console.WriteLine($"[STARTUP-RESILIENCE] Error saving tracker data: {ex.Message}");
        }
    }
}
