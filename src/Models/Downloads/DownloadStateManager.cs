/*
 * Tracks a single running download. StartDownloadAsync records the app and environment being
 * fetched, hands the work to the monitor service, and on every outcome clears that record and
 * refreshes the main window. The monitor is taken from the running App on the first read of
 * Monitor, which also attaches the progress service and subscribes to the progress and file-count
 * events. Those events feed OnProgressChanged, which copies progress onto the downloading app and
 * reports it, with the latest file counts, to analytics. Pause, resume and cancel only forward to
 * the monitor.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using GameLauncherCore;

namespace GameLauncher.Models.Downloads;

/// <summary>
/// The one download the launcher runs at a time, through App's DownloadMonitorService: an
/// install, an update or a verification of an environment's build.
/// </summary>
public class DownloadStateManager
{
    /// <summary>
    /// Created with the manager but attached to a monitor only when Monitor is first read.
    /// </summary>
    private readonly DownloadProgressService _progressService = new();
    /// <summary>
    /// Null until the Monitor getter finds the running App; while null, pause, resume and cancel
    /// return a completed task.
    /// </summary>
    private DownloadMonitorService _monitor;
    /// <summary>
    /// Latest file counts from the monitor. The event replaces the whole object, and each start
    /// resets it so a new run never reports the previous run's counts.
    /// </summary>
    private FilesCountEventArgs _filesDownloaded = new();

    /// <summary>
    /// Shared instance; every caller sees the same download state.
    /// </summary>
    public static DownloadStateManager Instance { get; } = new();

    /// <summary>
    /// Non-null exactly while StartDownloadAsync runs, up to its finally block; HasActiveDownload
    /// and OnProgressChanged rely on this.
    /// </summary>
    public AppInfo CurrentDownloadingGame { get; set; }

    public AppEnvironmentDto CurrentDownloadingEnvironment { get; private set; }

    public IDownloadProgressService ProgressService => _progressService;

    /// <summary>
    /// Null when the app is not running with a classic desktop lifetime or its window is not a
    /// MainWindow, so callers use null-conditional access.
    /// </summary>
    private static MainWindow MainWindow => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

    private DownloadMonitorService Monitor
    {
        get
        {
            // Subscribes once: after the first successful lookup _monitor is set and this branch
            // is skipped. Until App is available, every read returns null and tries again.
            if (_monitor == null && Application.Current is GameLauncher.App app)
            {
                _monitor = app.DownloadMonitorService;
                _progressService.Attach(_monitor);
                _monitor.ProgressChanged += OnProgressChanged;
                _monitor.FilesDownloadedCountChanged += (_, counts) => _filesDownloaded = counts;
            }
            return _monitor;
        }
    }

    public bool HasActiveDownload()
    {
        return CurrentDownloadingGame != null;
    }

    /// <summary>
    /// Brings the environment's folder up to date with the build: only files that are missing or
    /// differ are fetched, so this installs, updates, verifies and repairs. On success the
    /// environment is marked installed and the games file saved; on failure the app's status
    /// becomes failed with the message. A download that does not complete puts the cached
    /// VersionInfo back as it was, so the installed build still counts. Returns whether the build
    /// is now complete.
    /// </summary>
    public async Task<bool> StartDownloadAsync(AppInfo appInfo, AppEnvironmentDto environment, string installDirectory, VersionInfo versionInfo, bool isVerification = false)
    {
        // Read once so the finally block refreshes the same window the run started with.
        var mainWindow = MainWindow;
        long appId = appInfo.App.Id;
        CurrentDownloadingGame = appInfo;
        CurrentDownloadingEnvironment = environment;
        // The cache path depends on both the app id and the environment id, so each environment
        // keeps its own cached VersionInfo.
        string cachePath = DownloadMonitorService.GetVersionInfoCachePath(appId.ToString(), environment.Id.ToString());
        // Snapshot taken before the download starts; null means no cache file existed, which
        // RestoreCachedVersionInfo turns into deleting the file.
        byte[] cachedVersionInfo = File.Exists(cachePath) ? File.ReadAllBytes(cachePath) : null;
        appInfo.UpdateGameStatus(isVerification ? AppStatus.verifyingFiles : AppStatus.downloadingUpdate, 0, "");
        mainWindow?.TopNavigation.UpdateDownloadBadge(true);
        mainWindow?.GameStatusManager?.UpdateGameStatus();
        // Marks the progress service active and clears the file counts before any progress event
        // of this run can arrive.
        _progressService.SetActive(true);
        _filesDownloaded = new FilesCountEventArgs();
        // An install is tracked only for a first download, not for a verification or an update of
        // an installed environment. Analytics calls are not awaited, and a null service skips
        // them.
        if (!isVerification && !environment.IsInstalled)
        {
            _ = GameLauncher.App.AnalyticsService?.TrackInstallAsync(appId, appInfo.App.Title);
        }
        _ = GameLauncher.App.AnalyticsService?.TrackDownloadStartedAsync(appId, appInfo.App.Title);

        try
        {
            // Awaits the whole download; an OperationCanceledException from it is taken as a
            // cancellation, any other exception as a failure.
            await Monitor.StartDownloadFromVersionInfoAsync(appId.ToString(), appInfo.App.Title, installDirectory, versionInfo, environment.Id.ToString());

            // Reached only when the download completed, so IsInstalled and InstallDate are set
            // only then and saved straight after.
            environment.IsInstalled = true;
            environment.InstallDate = DateTime.Now;
            mainWindow?.GameLibraryService.SaveGamesInfo();
            appInfo.UpdateGameStatus(AppStatus.play, 100, "");
            _ = GameLauncher.App.AnalyticsService?.TrackDownloadCompletedAsync(appId, appInfo.App.Title);
            GameLauncher.App.LogErrorToFile($"DownloadStateManager: '{appInfo.App.Title}' {environment.Name} is up to date at {installDirectory}");
            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancelled run goes back to checking for updates rather than failed, with the cache
            // restored first.
            RestoreCachedVersionInfo(cachePath, cachedVersionInfo);
            appInfo.UpdateGameStatus(AppStatus.checkingForUpdates, 0, "");
            GameLauncher.App.LogErrorToFile($"DownloadStateManager: Download of '{appInfo.App.Title}' cancelled");
            return false;
        }
        catch (Exception ex)
        {
            string message = $"Download failed: {ex.Message}";
            // The cache is restored before the failed status is shown, so the earlier build still
            // counts.
            RestoreCachedVersionInfo(cachePath, cachedVersionInfo);
            appInfo.UpdateGameStatus(AppStatus.failed, 0, message);
            GameLauncher.App.LogErrorToFile($"DownloadStateManager: {message}");
            return false;
        }
        finally
        {
            // The progress bar takes its updates up to 100 ms late; the run ends after the last one.
            await Task.Delay(250);
            // Cleared only after the delay, so OnProgressChanged, which returns early on a null
            // CurrentDownloadingGame, still applies the late updates.
            CurrentDownloadingGame = null;
            CurrentDownloadingEnvironment = null;
            _progressService.SetActive(false);
            if (mainWindow != null)
            {
                mainWindow.TopNavigation.UpdateDownloadBadge(false);
                // Only when the downloaded app is still the one on screen are its directory,
                // version link, version text and links refreshed.
                if (mainWindow.CurrentApp == appInfo)
                {
                    mainWindow.GameEnvironmentService.UpdateMainAppDirectory(appInfo);
                    var selectedEnvironment = mainWindow.GameEnvironmentService.CurrentSelectedEnvironment;
                    if (selectedEnvironment?.AppBuildId != null)
                    {
                        mainWindow.GameEnvironmentService.UpdateVersionInfoUrl(appInfo, selectedEnvironment);
                    }
                    mainWindow.VersionDisplayService.UpdateRegionVersionDisplay(mainWindow.GameEnvironmentService.MainAppDirectory);
                    // True after a successful run, or when the environment was installed before
                    // this run.
                    mainWindow.LeftPanelVM.RegionVersionTextVisible = environment.IsInstalled;
                    mainWindow.LeftPanelContainer.RefreshAppLinksVisibility();
                }
                // Runs for every app, shown or not, so the play button leaves its downloading
                // state.
                mainWindow.GameStatusManager?.UpdateGameStatus();
            }
        }
    }

    /// <summary>
    /// With no snapshot the cache file is deleted, since none existed before the run; with one, the
    /// saved bytes overwrite whatever the download left.
    /// </summary>
    private static void RestoreCachedVersionInfo(string cachePath, byte[] cachedVersionInfo)
    {
        if (cachedVersionInfo == null)
        {
            File.Delete(cachePath);
        }
        else
        {
            File.WriteAllBytes(cachePath, cachedVersionInfo);
        }
    }

    public Task PauseCurrentDownloadAsync()
    {
        // Monitor is null before the App is available; then nothing happens and a completed task
        // returns.
        return Monitor?.PauseDownloadAsync() ?? Task.CompletedTask;
    }

    public Task ResumeCurrentDownloadAsync()
    {
        return Monitor?.ResumeDownloadAsync() ?? Task.CompletedTask;
    }

    public Task CancelCurrentDownloadAsync()
    {
        return Monitor?.CancelDownloadAsync() ?? Task.CompletedTask;
    }

    /// <summary>
    /// The downloading app follows the progress, and the download's milestones are tracked.
    /// </summary>
    private void OnProgressChanged(object sender, DownloadProgressEventArgs progress)
    {
        // Read once, so the null check and both uses refer to the same app even if the run ends in
        // between.
        var appInfo = CurrentDownloadingGame;
        if (appInfo == null)
        {
            return;
        }
        appInfo.OverallProgress = progress.OverallProgress;
        // The counts come from the latest FilesDownloadedCountChanged event, which can lag or lead
        // this progress value.
        _ = GameLauncher.App.AnalyticsService?.TrackDownloadProgressAsync(appInfo.App.Id, appInfo.App.Title, _filesDownloaded.CurrentCount, _filesDownloaded.TotalCount, progress.OverallProgress);
    }
}
