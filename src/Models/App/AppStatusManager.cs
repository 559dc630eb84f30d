/*
 * Turns the selected app and environment into one AppStatus and shows it on the play button and
 * the status line. UpdateGameStatus decides synchronously through DecideStatus. Only an installed
 * environment with a build gives checkingForUpdates, which starts a background version comparison
 * whose result comes back on the UI thread. A call counter shared by both paths, together with the
 * app's current status and the selected app, decides whether that late result may still be shown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Monitor;
using GameLauncher.ViewModels;
using GameLauncherCore;

namespace GameLauncher.Models.App;

/// <summary>
/// Decides the selected app's status and shows it on the play button. The status comes from the
/// app's control panel, a link-only setup, a running download or game, the selected environment's
/// installation and, for an installed build, whether the server's version differs from the
/// installed one.
/// </summary>
public class AppStatusManager : IAppStatusManager
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
    private MainWindow _mainWindow;
    /// <summary>
    /// Numbers each UpdateGameStatus call; a background update check applies its result only if no
    /// later call has raised this number.
    /// </summary>
    private int _checkNumber;

    public AppStatusManager(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
    }

    public void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel)
    {
        _mainWindow = mainWindow;
    }

    /// <summary>
    /// Statuses not listed here, such as checkingForUpdates, fall through to "Checking...".
    /// </summary>
    public static string ButtonTextFor(AppStatus status) => status switch
    {
        AppStatus.play => "Play",
        AppStatus.failed => "Repair",
        AppStatus.downloadingUpdate or AppStatus.patching => "Pause",
        AppStatus.downloadingPaused => "Resume",
        AppStatus.readyToUpdate => "Update",
        AppStatus.requireInstall => "Install",
        AppStatus.isLinkOnly => "Open",
        AppStatus.verifyingFiles => "Verifying...",
        AppStatus.playing => "Playing",
        AppStatus.disabled => "Unavailable",
        AppStatus.maintenanceMode => "Maintenance",
        _ => "Checking..."
    };

    public void ResetPlayButtonToChecking()
    {
        _mainWindow.PlayButtonVM.ButtonText = ButtonTextFor(AppStatus.checkingForUpdates);
    }

    public void RestoreGameStatus(AppInfo appInfo)
    {
        if (appInfo != null)
        {
            // Only the label is restored; progress and status text are left as they are.
            _mainWindow.PlayButtonVM.ButtonText = ButtonTextFor(appInfo.CurrentStatus);
        }
    }

    public void HideDownloadProgressUI()
    {
        _mainWindow.ProgressIndicatorVM.OverallProgressBarVisible = false;
        _mainWindow.TopNavigation.UpdateDownloadBadge(false);
    }

    /// <summary>
    /// The left panel's progress shows the download under the downloading app only.
    /// </summary>
    public void EnsureDownloadUIHiddenForOtherGames()
    {
        var downloading = DownloadStateManager.Instance.CurrentDownloadingGame;
        // For example, app 7 downloading while app 9 is selected hides the area; with no download
        // running it stays visible.
        _mainWindow.LeftPanelContainer.ProgressArea.IsVisible = downloading == null || downloading.App.Id == _mainWindow.CurrentApp?.App.Id;
    }

    public void RefreshPlayButtonLanguage()
    {
        // The labels are fixed strings, so this just reapplies the label of the current app's
        // stored status.
        RestoreGameStatus(_mainWindow.CurrentApp);
    }

    public void UpdateGameStatus()
    {
        var appInfo = _mainWindow.CurrentApp;
        var environment = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
        if (appInfo == null)
        {
            return;
        }

        EnsureDownloadUIHiddenForOtherGames();
        // Taken before deciding, so the check started below carries the number of this call.
        int check = ++_checkNumber;
        var status = DecideStatus(appInfo, environment);
        if (status == AppStatus.checkingForUpdates)
        {
            // Not awaited: Show below marks the app checkingForUpdates right away, and the later
            // result is applied only while that status still holds.
            _ = CheckForUpdateAsync(appInfo, environment, check);
        }
        Show(appInfo, status, appInfo.StatusText);
    }

    /// <summary>
    /// The checks run in a fixed precedence: control panel disabled, maintenance, link-only, this
    /// app downloading, playing, failed, no build, then installed or not. The first match wins.
    /// </summary>
    private AppStatus DecideStatus(AppInfo appInfo, AppEnvironmentDto environment)
    {
        var app = appInfo.App;
        if (!app.ControlPanelSettings.IsEnabled)
        {
            appInfo.StatusText = app.ControlPanelSettings.AlertMessage;
            return AppStatus.disabled;
        }
        if (app.ControlPanelSettings.MaintenanceMode)
        {
            appInfo.StatusText = app.ControlPanelSettings.AlertMessage;
            return AppStatus.maintenanceMode;
        }
        if (!string.IsNullOrWhiteSpace(app.PlatformsSettings?.Windows?.LinkUrl))
        {
            return AppStatus.isLinkOnly;
        }
        if (DownloadStateManager.Instance.CurrentDownloadingGame?.App.Id == app.Id)
        {
            // While this app's download runs, paused, patching and verifying are kept; any other
            // stored status becomes downloadingUpdate.
            return appInfo.CurrentStatus is AppStatus.downloadingPaused or AppStatus.patching or AppStatus.verifyingFiles
                ? appInfo.CurrentStatus
                : AppStatus.downloadingUpdate;
        }
        if (appInfo.IsPlaying)
        {
            return AppStatus.playing;
        }
        if (appInfo.CurrentStatus == AppStatus.failed)
        {
            return AppStatus.failed;
        }
        // Covers both the case of no selected environment and an environment without a build.
        if (environment?.AppBuildId == null)
        {
            appInfo.StatusText = GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_MainUI_NoValidBuild);
            return AppStatus.disabled;
        }
        // Clears alert text left over from an earlier disabled or maintenance status.
        appInfo.StatusText = "";
        return environment.IsInstalled ? AppStatus.checkingForUpdates : AppStatus.requireInstall;
    }

    /// <summary>
    /// An installed build needs an update when the server's version differs from the installed
    /// one (its cached VersionInfo, else its App_version.data). Offline it counts as up to date.
    /// </summary>
    private async Task CheckForUpdateAsync(AppInfo appInfo, AppEnvironmentDto environment, int check)
    {
        var environments = _mainWindow.GameEnvironmentService;
        // The address and folder come from the environment manager's main app, not from the
        // environment passed in.
        string url = environments.MainAppVersionInfoUrl;
        string directory = environments.MainAppDirectory;
        var status = AppStatus.play;
        try
        {
            var server = PatchUtils.DeserializeXMLToVersionInfo(await _httpClient.GetStringAsync(url));
            string cachePath = DownloadMonitorService.GetVersionInfoCachePath(appInfo.App.Id.ToString(), environment.Id.ToString());
            string installed = File.Exists(cachePath)
                ? PatchUtils.GetVersionInfoFromPath(cachePath).Version
                : _mainWindow.VersionDisplayService.GetGameVersionFromFile(directory);
            // Any difference counts, not only a newer server: installed "1.3" against server "1.2"
            // also gives readyToUpdate.
            if (server.Version != installed)
            {
                status = AppStatus.readyToUpdate;
            }
        }
        catch (Exception ex)
        {
            // A failed download, parse or file read is only logged, and the status stays play.
            GameLauncher.App.LogErrorToFile($"AppStatusManager: Could not check for an update at {url} - {ex.Message}");
        }

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // A newer check or another status (a click, a download) wins over this result.
            if (check == _checkNumber && appInfo.CurrentStatus == AppStatus.checkingForUpdates && _mainWindow.CurrentApp == appInfo)
            {
                Show(appInfo, status, "");
            }
        });
    }

    private void Show(AppInfo appInfo, AppStatus status, string statusText)
    {
        // Only a changed status rewrites the app's status fields, and the current progress is
        // kept.
        if (appInfo.CurrentStatus != status)
        {
            appInfo.UpdateGameStatus(status, appInfo.OverallProgress, statusText);
        }
        _mainWindow.PlayButtonVM.ButtonText = ButtonTextFor(status);
        // These statuses show their text, and the line is visible only when that text is
        // non-empty.
        if (status is AppStatus.failed or AppStatus.disabled or AppStatus.maintenanceMode)
        {
            _mainWindow.StatusTextVM.StatusText = statusText;
            _mainWindow.StatusTextVM.StatusTextVisible = !string.IsNullOrEmpty(statusText);
        }
        else if (DownloadStateManager.Instance.CurrentDownloadingGame == null)
        {
            // Otherwise the status line is hidden, unless a download is running, in which case it
            // is left untouched.
            _mainWindow.StatusTextVM.StatusTextVisible = false;
        }
    }
}
