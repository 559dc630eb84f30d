/*
 * Handles the launcher's play button for the selected app and runs the launch and exit cycle. A
 * click is routed by the app's current status to one of several paths: the install or update
 * dialog, pausing or resuming a download, opening a link, a repair pass, or a launch. A launch
 * builds the executable path and arguments, fetches an auth token only when the arguments need
 * one, and starts the process through the execution service with start and exit callbacks. When
 * verification is required before play, the click sets `_shouldLaunchAfterVerification` and starts
 * the patching service. `OnVerificationComplete` later consumes that flag and posts the launch to
 * the UI thread. The exit callback counts the instances still running and returns the launcher to
 * the play state and normal mode only once none are left.
 */
using GameLauncher.Helpers;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Common;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.App;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Environment;
using GameLauncher.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Sentry;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

#nullable enable

namespace GameLauncher.Models.App
{
    using App = GameLauncher.App;

    public class AppLaunchManager : IAppLaunchManager
    {
        /// <summary>
        /// Starts game processes, counts running instances per app and executable, and reports
        /// whether any game is running.
        /// </summary>
        private readonly IAppExecutionService _gameExecutionService;
        /// <summary>
        /// Set by the constructor and replaced by `SetMainWindow`. The main window supplies the
        /// patching, environment, status-text and status-manager services used by every path below.
        /// </summary>
        private MainWindow? _mainWindow;
        private GameLauncher.ViewModels.MainWindowViewModel? _viewModel;
        private readonly IAppLibraryManager _gameLibraryManager;
        /// <summary>
        /// Set when a click starts verification or repair that should end in a launch.
        /// `OnVerificationComplete` reads it and clears it, so one verification leads to at most
        /// one launch.
        /// </summary>
        private bool _shouldLaunchAfterVerification = false;
        /// <summary>
        /// Written by the game-started callback and read and cleared by `OnGameExited` when the
        /// last instance closes. Each start overwrites it, so with several instances it holds the
        /// start time of the most recent one.
        /// </summary>
        private DateTime? _gameStartTime = null; // Track game start time for playtime calculation

        /// <summary>
        /// Delegates to the execution service, so this reflects any running game, not only the app
        /// selected now.
        /// </summary>
        public bool IsGameRunning => _gameExecutionService.IsAnyGameRunning();
        /// <summary>
        /// Set to the app id in the game-started callback and cleared to null at the start of every
        /// exit callback, even when other instances are still running.
        /// </summary>
        public long? CurrentPlayingGameId { get; private set; } = null;

        public AppLaunchManager(
            IAppExecutionService gameExecutionService,
            MainWindow mainWindow,
            IAppLibraryManager gameLibraryManager)
        {
            // Only the execution service and library manager are null-checked here. The main
            // window is stored as given and can be replaced through `SetMainWindow`.
            _gameExecutionService = gameExecutionService ?? throw new ArgumentNullException(nameof(gameExecutionService));
            _mainWindow = mainWindow;
            _gameLibraryManager = gameLibraryManager ?? throw new ArgumentNullException(nameof(gameLibraryManager));
        }

        /// <summary>
        /// Replaces the window and stores the view model, and rejects null for either one.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow, GameLauncher.ViewModels.MainWindowViewModel viewModel)
        {
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        /// <summary>
        /// Entry point for the play button. Every exception is caught and logged, so a failing
        /// click never propagates to the caller. Only the play status, an unrecognised status, and
        /// a successful verification that triggers a launch reach `LaunchGameAsync`.
        /// </summary>
        public async Task HandlePlayButtonClickAsync()
        {
            App.LogErrorToFile("[LAUNCH_MANAGER] ========== HandlePlayButtonClickAsync called ==========");

            try
            {
                // With no app selected the click is only logged, and no status or UI text changes.
                if (_gameLibraryManager.CurrentApp == null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: No game selected (CurrentApp is null)");
                    return;
                }

                var currentGame = _gameLibraryManager.CurrentApp;
                App.LogErrorToFile($"[LAUNCH_MANAGER] Current game: '{currentGame.App.Title}' (ID: {currentGame.App.Id})");
                App.LogErrorToFile($"[LAUNCH_MANAGER] Current status: {currentGame.CurrentStatus}");

                // Every status except play and unrecognised ones returns from inside the switch.
                // Only those two fall through to the download check and the launch below.
                switch (currentGame.CurrentStatus)
                {
                    // Install and update share a single path, which is the confirmation dialog
                    // opened by `StartInstallOrUpdateAsync`.
                    case AppStatus.requireInstall:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game requires installation, starting install process");
                        await StartInstallOrUpdateAsync();
                        return;

                    case AppStatus.readyToUpdate:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game has update available, starting update process");
                        await StartInstallOrUpdateAsync();
                        return;

                    // While the game runs, clicks do nothing.
                    case AppStatus.playing:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game is playing, ignoring click (stop not implemented)");
                        return;

                    case AppStatus.downloadingUpdate:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game is downloading, pausing download");
                        await PauseDownloadAsync();
                        return;

                    case AppStatus.downloadingPaused:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game download is paused, resuming download");
                        await ResumeDownloadAsync();
                        return;

                    // The patching status is handled like an active download: the click pauses it
                    // and sets the status to downloadingPaused.
                    case AppStatus.patching:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game is patching/processing, pausing download");
                        await PauseDownloadAsync();
                        return;

                    // Checking and verifying cannot be interrupted from the button, so the click
                    // is ignored.
                    case AppStatus.checkingForUpdates:
                    case AppStatus.verifyingFiles:
                        App.LogErrorToFile($"[LAUNCH_MANAGER] Operation in progress ({currentGame.CurrentStatus}), ignoring click");
                        return;

                    case AppStatus.isLinkOnly:
                        // Link-only app: nothing to launch or update locally, just open the configured URL.
                        string? linkUrl = currentGame.App?.PlatformsSettings?.Windows?.LinkUrl;
                        // A null, empty or whitespace URL only writes a log line, and the app's
                        // status stays as it is.
                        if (!string.IsNullOrWhiteSpace(linkUrl))
                        {
                            App.LogErrorToFile($"[LAUNCH_MANAGER] Game is link-only, opening URL: {linkUrl}");
                            Utility.OpenURL(linkUrl);
                        }
                        else
                        {
                            App.LogErrorToFile("[LAUNCH_MANAGER] Game is link-only but no LinkUrl configured");
                        }
                        return;

                    case AppStatus.failed:
                        // Re-verify the installation, then launch once verification completes.
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game is in failed state, starting repair/verification process");
                        // The status moves from failed to play before repair starts. If the repair
                        // cannot be started, it is set back to failed with a visible message.
                        currentGame.UpdateGameStatus(AppStatus.play, 0, "");
                        _shouldLaunchAfterVerification = true;
                        _mainWindow.PatchingService?.SetLaunchAfterVerification(true);
                        // With no patching service, `?.` yields null, `!` on a null bool stays
                        // null, and `?? true` makes the condition true. A missing service is
                        // therefore handled the same way as `StartMainAppPatch` returning false.
                        if (!_mainWindow.PatchingService?.StartMainAppPatch(false) ?? true)
                        {
                            App.LogErrorToFile("[LAUNCH_MANAGER] Repair/verification failed to start");
                            _shouldLaunchAfterVerification = false;
                            currentGame.UpdateGameStatus(AppStatus.failed, 0, "Failed to start repair");
                            if (_mainWindow?.StatusTextVM != null)
                            {
                                _mainWindow.StatusTextVM.StatusText = "Failed to start repair";
                                _mainWindow.StatusTextVM.StatusTextVisible = true;
                            }
                            _mainWindow?.GameStatusManager?.UpdateGameStatus();
                        }
                        else
                        {
                            App.LogErrorToFile("[LAUNCH_MANAGER] Repair/verification started, will launch after completion");
                        }
                        return;

                    // Play and unknown statuses break out of the switch to the shared launch path
                    // below.
                    case AppStatus.play:
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game is ready to play, proceeding with launch");
                        break;

                    default:
                        App.LogErrorToFile($"[LAUNCH_MANAGER] WARNING: Unknown status '{currentGame.CurrentStatus}', attempting launch anyway");
                        break;
                }

                // Check if download/patch is active before launching
                var app = Avalonia.Application.Current as App;
                // If the application instance or its download monitor is unavailable, this check
                // is skipped and the launch goes ahead.
                if (app?.DownloadMonitorService != null)
                {
                    bool isActive = app.DownloadMonitorService.IsDownloadActive();
                    App.LogErrorToFile($"[LAUNCH_MANAGER] DownloadMonitorService.IsDownloadActive() = {isActive}");

                    if (isActive)
                    {
                        App.LogErrorToFile("[LAUNCH_MANAGER] Download is active, aborting launch");
                        return;
                    }
                }

                // Check if verification is enabled
                bool verifyFiles = LauncherConfig.VerifyFilesAtAppStart;
                App.LogErrorToFile($"[LAUNCH_MANAGER] VerifyFilesAtAppStart = {verifyFiles}");

                // When verification is on, no launch happens here. The patching service runs
                // first, and the launch happens later in `OnVerificationComplete`, which finds the
                // flag set.
                if (verifyFiles)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Starting file verification before launch");
                    _shouldLaunchAfterVerification = true;
                    _mainWindow.PatchingService?.SetLaunchAfterVerification(true);

                    // The same null handling as the repair case applies. On failure only the flag
                    // is cleared, and the game status and status text stay unchanged.
                    if (!_mainWindow.PatchingService?.StartMainAppPatch(false) ?? true)
                    {
                        App.LogErrorToFile("[LAUNCH_MANAGER] Verification failed to start, aborting");
                        _shouldLaunchAfterVerification = false;
                        return;
                    }

                    App.LogErrorToFile("[LAUNCH_MANAGER] Verification started successfully, waiting for completion...");
                }
                else
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Launching game directly (no verification required)");
                    // Without verification the launch is awaited directly inside this click
                    // handler.
                    await LaunchGameAsync();
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR: Exception in HandlePlayButtonClickAsync: {ex.Message}");
                App.LogErrorToFile($"[LAUNCH_MANAGER] Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Opens the install or update confirmation dialog modally over the main window. It returns
        /// without showing anything when no app is selected or no version-info URL is available.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private async Task StartInstallOrUpdateAsync()
        {
            App.LogErrorToFile("[LAUNCH_MANAGER] StartInstallOrUpdateAsync called");

            try
            {
                var currentGame = _gameLibraryManager.CurrentApp;

                if (currentGame == null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: CurrentApp is null");
                    return;
                }

                var appVersionInfoUrl = _mainWindow.GameEnvironmentService?.MainAppVersionInfoUrl;
                if (string.IsNullOrEmpty(appVersionInfoUrl))
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: MainAppVersionInfoUrl is null or empty");
                    return;
                }

                App.LogErrorToFile($"[LAUNCH_MANAGER] Opening InstallGameWindow for user confirmation");

                // The dialog receives the selected app and the version-info URL from the
                // environment service.
                var installWindow = new InstallWindow(currentGame, appVersionInfoUrl);
                installWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The dialog copies the main window's current size and, when both have a ViewBox,
                // its ViewBox size, and is centred on the main window.
                installWindow.Height = _mainWindow.Bounds.Height;
                installWindow.Width = _mainWindow.Bounds.Width;

                if (installWindow.ViewBox != null && _mainWindow.ViewBox != null)
                {
                    installWindow.ViewBox.Width = _mainWindow.ViewBox.Width;
                    installWindow.ViewBox.Height = _mainWindow.ViewBox.Height;
                }

                // Waits until the dialog is closed.
                await installWindow.ShowDialog(_mainWindow);

                App.LogErrorToFile("[LAUNCH_MANAGER] InstallGameWindow closed");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR: Exception in StartInstallOrUpdateAsync: {ex.Message}");
            }

            // Add await to satisfy async warning
            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns the base arguments from `LaunchArgumentsHelper`, without an instance number or
        /// auth token. `OnGameExited` uses them for process matching.
        /// </summary>
        private static string BuildLaunchArguments(
            AppInfo appInfo,
            GameLauncher.API.Models.AppModel.AppPlatformConfiguration platformSettings,
            bool useSecondaryExecutable)
        {
            return LaunchArgumentsHelper.BuildBaseLaunchArguments(appInfo, platformSettings, useSecondaryExecutable);
        }

        /// <summary>
        /// Resolves the executable and arguments, marks the app as playing, and hands the process
        /// to the execution service with start and exit callbacks. A missing file, a failed launch
        /// result, or an exception each set the failed status with a message shown in the status
        /// text.
        /// </summary>
        private async Task LaunchGameAsync()
        {
            App.LogErrorToFile("[LAUNCH_MANAGER] ========== LaunchGameAsync called ==========");

            try
            {
                var currentGame = _gameLibraryManager.CurrentApp;

                if (currentGame == null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: CurrentApp is null");
                    return;
                }

                // The environment service's secondary-executable selection decides both the
                // extension used here and the argument set built below.
                bool isSecondary = _mainWindow.GameEnvironmentService.IsSecondaryExecutableSelected;
                var platformConfig = currentGame.App.PlatformsSettings.Windows;
                var ext = ExecutableExtensionHelper.Resolve(
                    isSecondary ? platformConfig.SecondaryExecutableExtension : platformConfig.ExecutableExtension);
                // The path is the main app directory plus the current executable name plus the
                // resolved extension. For example, directory `C:\Games\X`, name `Game` and a
                // resolved extension `.exe` give `C:\Games\X\Game.exe`.
                string executablePath = Path.Combine(
                    _mainWindow.GameEnvironmentService.MainAppDirectory,
                    _mainWindow.GameEnvironmentService.CurrentMainAppExecutable + ext);
                // The directory is captured now so that the exit callback checks the folder this
                // launch used, even if the environment changes later.
                string launchedAppDirectory = _mainWindow.GameEnvironmentService.MainAppDirectory;

                App.LogErrorToFile($"[LAUNCH_MANAGER] Executable path: {executablePath}");

                // Only the file name is shown to the user, while the log keeps the full path.
                if (!File.Exists(executablePath))
                {
                    App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR: Executable not found: {executablePath}");
                    string msg = $"Executable not found: {Path.GetFileName(executablePath)}";
                    currentGame.UpdateGameStatus(AppStatus.failed, 0, msg);
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = msg;
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }
                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                    return;
                }

                // The next instance number follows the instances of this executable already running.
                int mainAppInstanceNumber = _gameExecutionService.GetRunningInstanceCount(currentGame.App.Id, isSecondary) + 1;

                // App launch tokens: only fetched when the platform actually references an auth
                // placeholder. If the request fails, the placeholders stay empty.
                AppLaunchTokenContext? appLaunchToken = null;
                // The base arguments are built once only to test for auth placeholders, and a
                // token is requested only when they contain any.
                if (LaunchArgumentsHelper.ContainsAuthPlaceholders(LaunchArgumentsHelper.BuildBaseLaunchArguments(currentGame, currentGame.App.PlatformsSettings.Windows, isSecondary)))
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Auth placeholders detected, requesting app launch token...");
                    // The session service is resolved from the app's service provider. If it
                    // cannot be resolved, no token is requested and the token stays null.
                    var sessionService = GameLauncher.App.ServiceProvider?.GetService<GameLauncher.Services.Session.IUserSessionService>();
                    if (sessionService != null)
                    {
                        appLaunchToken = await AppLaunchTokenService.RequestTokenAsync(sessionService);
                        if (appLaunchToken != null)
                        {
                            App.LogErrorToFile($"[LAUNCH_MANAGER] App launch token obtained for user {appLaunchToken.UserId}");
                        }
                        else
                        {
                            App.LogErrorToFile("[LAUNCH_MANAGER] WARNING: Failed to obtain app launch token, auth placeholders will be empty");
                        }
                    }
                }

                // Final arguments are built from the base arguments, the instance number and the
                // token, if any. For example, with two instances already running, the new process
                // gets instance number 3.
                string launchArguments = LaunchArgumentsHelper.ResolveInstanceLaunchArguments(
                    currentGame,
                    currentGame.App.PlatformsSettings.Windows,
                    isSecondary,
                    mainAppInstanceNumber,
                    appLaunchToken);

                // When a token is present the arguments are replaced by "[redacted]" in the log,
                // so the token does not reach the log file.
                string loggedArguments = appLaunchToken != null ? "[redacted]" : launchArguments;
                App.LogErrorToFile($"[LAUNCH_MANAGER] Launch arguments (instance {mainAppInstanceNumber}): '{loggedArguments}'");

                // Use UpdateGameStatus to properly manage isPlaying property and status serialization
                App.LogErrorToFile("[LAUNCH_MANAGER] Setting game status to 'playing' (launching)");
                // While the launch is awaited the status reads "Launching...". It is replaced by
                // "Playing" or a failure message after the result returns.
                currentGame.UpdateGameStatus(AppStatus.playing, 0, "Launching...");

                App.LogErrorToFile("[LAUNCH_MANAGER] Calling GameExecutionService.LaunchGameAsync...");

                // The environment is passed with `?.`, so it is null when the environment service
                // is missing. The callbacks capture `currentGame` and `launchedAppDirectory`, so
                // exit handling applies to this launch even if another app is selected later.
                var launchResult = await _gameExecutionService.LaunchGameAsync(
                    currentGame,
                    _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment,
                    executablePath,
                    launchArguments,
                    isSecondary,
                    onGameStarted: process =>
                    {
                        App.LogErrorToFile($"[LAUNCH_MANAGER] Game started callback - PID: {process.Id}");

                        // Track the game ID and start time when started
                        CurrentPlayingGameId = currentGame.App.Id;
                        // UTC is used so the session start can be compared with the UTC time read
                        // in `OnGameExited`.
                        _gameStartTime = DateTime.UtcNow;

                        // Start analytics session for app usage tracking (non-blocking)
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                // The analytics call runs on a pool thread inside its own
                                // try/catch. Its failures are only logged and never delay or
                                // affect the launch.
                                var analyticsService = App.AnalyticsService;
                                if (analyticsService != null)
                                {
                                    await analyticsService.StartAppSessionAsync(
                                        currentGame.App.Id.ToString(CultureInfo.InvariantCulture),
                                        currentGame.App.Title ?? string.Empty);
                                }
                            }
                            catch (Exception ex)
                            {
                                App.LogErrorToFile($"[LAUNCH_MANAGER] Error tracking app session start: {ex.Message}");
                            }
                        });
                    },
                    onGameExited: () =>
                    {
                        App.LogErrorToFile("[LAUNCH_MANAGER] Game exited callback");
                        // This runs once for each exited process, and `OnGameExited` decides
                        // whether any instance remains.
                        OnGameExited(currentGame, launchedAppDirectory);
                    }
                );

                // On success the status is set to playing with the text "Playing", the status
                // manager refreshes, and the window enters optimized mode, which `OnGameExited`
                // leaves once no instance remains.
                if (launchResult.Success)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Game launched successfully");
                    // The launch tracking task is discarded without awaiting, and no call is made
                    // when the analytics service is null.
                    _ = App.AnalyticsService?.TrackAppLaunchAsync(currentGame.App.Id, currentGame.App.Title);

                    // Set status to playing
                    currentGame.UpdateGameStatus(AppStatus.playing, 0, "Playing");

                    _mainWindow?.GameStatusManager?.UpdateGameStatus();

                    App.LogErrorToFile("[LAUNCH_MANAGER] Entering optimized mode");
                    _mainWindow?.EnterOptimizedMode();
                }
                else
                {
                    // Log the structured failure reason for better tracking
                    App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR: Game launch failed - Reason: {launchResult.FailureReason}, Message: {launchResult.ErrorMessage}");

                    // Only report technical exceptions to Sentry (not user cancellation)
                    if (launchResult.FailureReason != LaunchFailureReason.UacCancelled)
                    {
                        SentrySdk.CaptureMessage(
                            $"Game launch failed: {launchResult.ErrorMessage} (Reason: {launchResult.FailureReason}, App: {currentGame.App.Title}, Executable: {executablePath})",
                            SentryLevel.Error);
                    }

                    // A UAC cancellation is not sent to Sentry and is shown as "Launch cancelled".
                    // Every other reason is reported with the app title and executable path and
                    // shown with its error message.
                    string statusMessage = launchResult.FailureReason == LaunchFailureReason.UacCancelled
                        ? "Launch cancelled"
                        : $"Launch failed: {launchResult.ErrorMessage}";

                    // The failed status makes the next click take the repair and verification path
                    // in `HandlePlayButtonClickAsync`.
                    currentGame.UpdateGameStatus(AppStatus.failed, 0, statusMessage);

                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = statusMessage;
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }

                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged, sent to Sentry, and turned into a failed
                // status with the text "Error: " plus the exception message.
                App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR: Exception in LaunchGameAsync: {ex.Message}");
                App.LogErrorToFile($"[LAUNCH_MANAGER] Stack trace: {ex.StackTrace}");

                // Report unexpected exceptions to Sentry
                SentrySdk.CaptureException(ex);

                // The app is read again from the library manager here, because the local variable
                // from the try block is out of scope.
                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame != null)
                {
                    string statusMessage = $"Error: {ex.Message}";
                    currentGame.UpdateGameStatus(AppStatus.failed, 0, statusMessage);

                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = statusMessage;
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }

                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                }
            }
        }

        /// <summary>
        /// Runs from the execution service's exit callback once per exited process. It returns the
        /// launcher to the play state only when no instance of either executable is left. It acts
        /// on the game that was launched and its folder, whichever app is selected by then.
        /// </summary>
        private void OnGameExited(AppInfo currentGame, string launchedAppDirectory)
        {
            App.LogErrorToFile("[LAUNCH_MANAGER] ========== OnGameExited called ==========");

            try
            {
                // The id is cleared before the check for remaining instances, whatever that check
                // finds.
                CurrentPlayingGameId = null;

                // Check if there are other game instances still running before exiting optimized mode
                // Use the specific main window executable path to avoid counting repair/update processes
                if (currentGame != null)
                {
                    var platformConfig = currentGame.App.PlatformsSettings.Windows;
                    // These paths use the configured executable names and the captured launch
                    // directory, rather than the environment's current executable, so both the
                    // primary and secondary executables can be checked.
                    string execExt = ExecutableExtensionHelper.Resolve(platformConfig.ExecutableExtension);
                    string secExt = ExecutableExtensionHelper.Resolve(platformConfig.SecondaryExecutableExtension);
                    string mainWindowExecutablePath = Path.Combine(launchedAppDirectory, platformConfig.ExecutableName + execExt);
                    // With no secondary executable configured the path is empty, and the secondary
                    // check below is skipped and counts as not running.
                    string secondaryWindowExecutablePath = !string.IsNullOrEmpty(platformConfig.SecondaryExecutableName)
                        ? Path.Combine(launchedAppDirectory, platformConfig.SecondaryExecutableName + secExt)
                        : "";

                    // Build launch arguments for both primary and secondary
                    string primaryLaunchArguments = BuildLaunchArguments(currentGame, platformConfig, false);
                    // Both argument sets are built as base arguments, without instance numbers or
                    // tokens, so they can be compared and matched against running processes.
                    string secondaryLaunchArguments = BuildLaunchArguments(currentGame, platformConfig, true);

                    // Each set is reduced by the helper, using its own instance override setting,
                    // to the part used to recognise processes.
                    string primaryMatchArguments = LaunchArgumentsHelper.GetArgsForProcessMatching(primaryLaunchArguments, platformConfig.InstanceArgumentOverrides);
                    string secondaryMatchArguments = LaunchArgumentsHelper.GetArgsForProcessMatching(secondaryLaunchArguments, platformConfig.SecondaryInstanceArgumentOverrides);

                    // When primary and secondary point to the same exe with the same resolved args,
                    // path-based matching cannot tell them apart, so the per-app check is used instead.
                    bool executablesAreShared = string.Equals(mainWindowExecutablePath, secondaryWindowExecutablePath, System.StringComparison.OrdinalIgnoreCase) &&
                                                string.Equals(primaryLaunchArguments, secondaryLaunchArguments, System.StringComparison.OrdinalIgnoreCase);

                    // If both executables share the same path and the same arguments, ignoring
                    // case, the path check could not tell them apart. In that case the execution
                    // service's per-app primary or secondary flag check is used instead.
                    bool isPrimaryRunning = executablesAreShared
                        ? _gameExecutionService.IsExecutableRunning(currentGame.App.Id, false)
                        : _gameExecutionService.IsExecutableRunning(currentGame.App.Id, mainWindowExecutablePath, primaryMatchArguments);

                    // Only check secondary if a secondary executable is configured
                    bool isSecondaryRunning = !string.IsNullOrEmpty(secondaryWindowExecutablePath) &&
                                              (executablesAreShared
                                                   ? _gameExecutionService.IsExecutableRunning(currentGame.App.Id, true)
                                                   : _gameExecutionService.IsExecutableRunning(currentGame.App.Id, secondaryWindowExecutablePath, secondaryMatchArguments));

                    // The log line records each check result together with the instance counts the
                    // execution service holds for the primary and secondary executables.
                    App.LogErrorToFile($"[LAUNCH_MANAGER] Process check - isPrimaryRunning: {isPrimaryRunning} ({_gameExecutionService.GetRunningInstanceCount(currentGame.App.Id, false)}), isSecondaryRunning: {isSecondaryRunning} ({_gameExecutionService.GetRunningInstanceCount(currentGame.App.Id, true)})");

                    // Exit optimized mode only if NEITHER primary NOR secondary is running
                    bool isAnyGameRunning = isPrimaryRunning || isSecondaryRunning;

                    // Optimized mode is left, the status returns to play, and the session end is
                    // tracked only when neither executable has a matching process left.
                    if (!isAnyGameRunning)
                    {
                        App.LogErrorToFile("[LAUNCH_MANAGER] All processes closed - exiting optimized mode");
                        _mainWindow?.ExitOptimizedMode();

                        App.LogErrorToFile("[LAUNCH_MANAGER] Resetting game status to 'play' state");
                        currentGame.UpdateGameStatus(AppStatus.play, 0, "");

                        // Track app session end and add playtime (non-blocking)
                        var sessionStart = _gameStartTime;
                        // Reading the start time and clearing it together means a session end is
                        // sent once per recorded start. If no start was recorded, the current time
                        // is used, so the span ends at its own start.
                        var appStartTime = sessionStart ?? DateTime.UtcNow;
                        _gameStartTime = null;

                        // Id and title are copied into strings before the background task starts,
                        // so the task does not read the app object later.
                        string endedAppId = currentGame.App.Id.ToString(CultureInfo.InvariantCulture);
                        string endedAppTitle = currentGame.App.Title ?? string.Empty;

                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                var analyticsService = App.AnalyticsService;
                                if (analyticsService != null)
                                {
                                    await analyticsService.TrackGameSessionEndAsync(endedAppId, endedAppTitle, appStartTime);
                                }
                            }
                            catch (Exception ex)
                            {
                                App.LogErrorToFile($"[LAUNCH_MANAGER] Error tracking app session end: {ex.Message}");
                            }
                        });
                    }
                    else
                    {
                        App.LogErrorToFile("[LAUNCH_MANAGER] Some processes still running - staying in optimized mode");
                        // Ensure status displays as Playing, not Ready to Play, while secondary is alive
                        currentGame.IsPlaying = true;
                    }
                }

                // Always refresh the button text so it reflects the current game state after the launch/exit cycle.
                _mainWindow?.GameStatusManager?.UpdateGameStatus();

                App.LogErrorToFile("[LAUNCH_MANAGER] Game session ended");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR in OnGameExited: {ex.Message}");
            }
        }

        /// <summary>
        /// Pauses through the shared download state manager, then sets the status to
        /// downloadingPaused with "Paused" while keeping the current progress. The status is
        /// updated even when the manager instance is null, and exceptions are logged, not rethrown.
        /// </summary>
        private async Task PauseDownloadAsync()
        {
            try
            {
                App.LogErrorToFile("[LAUNCH_MANAGER] Pausing download...");
                App.LogErrorToFile($"[LAUNCH_MANAGER] DownloadStateManager.Instance is null: {Models.Downloads.DownloadStateManager.Instance == null}");

                // The manager is a static instance that may be null, so it is checked before the
                // pause is requested.
                if (Models.Downloads.DownloadStateManager.Instance != null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Calling DownloadStateManager.Instance.PauseCurrentDownloadAsync()");
                    await Models.Downloads.DownloadStateManager.Instance.PauseCurrentDownloadAsync();
                    App.LogErrorToFile("[LAUNCH_MANAGER] PauseCurrentDownloadAsync() completed");
                }
                else
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: DownloadStateManager.Instance is null!");
                }

                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame != null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Updating game status to downloadingPaused");
                    // `OverallProgress` is passed through, so the progress bar keeps its value
                    // while paused.
                    currentGame.UpdateGameStatus(AppStatus.downloadingPaused, currentGame.OverallProgress, "Paused");
                    _mainWindow.GameStatusManager?.UpdateGameStatus();
                }

                App.LogErrorToFile("[LAUNCH_MANAGER] Download paused successfully");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR pausing download: {ex.Message}");
                App.LogErrorToFile($"[LAUNCH_MANAGER] Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// The counterpart of `PauseDownloadAsync`: it resumes through the same manager and sets
        /// the status back to downloadingUpdate with the text "Downloading", keeping the current
        /// progress.
        /// </summary>
        private async Task ResumeDownloadAsync()
        {
            try
            {
                App.LogErrorToFile("[LAUNCH_MANAGER] Resuming download...");
                App.LogErrorToFile($"[LAUNCH_MANAGER] DownloadStateManager.Instance is null: {Models.Downloads.DownloadStateManager.Instance == null}");

                if (Models.Downloads.DownloadStateManager.Instance != null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Calling DownloadStateManager.Instance.ResumeCurrentDownloadAsync()");
                    await Models.Downloads.DownloadStateManager.Instance.ResumeCurrentDownloadAsync();
                    App.LogErrorToFile("[LAUNCH_MANAGER] ResumeCurrentDownloadAsync() completed");
                }
                else
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: DownloadStateManager.Instance is null!");
                }

                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame != null)
                {
                    App.LogErrorToFile("[LAUNCH_MANAGER] Updating game status to downloadingUpdate");
                    // As in the pause path, the status changes even if the manager instance was
                    // null.
                    currentGame.UpdateGameStatus(AppStatus.downloadingUpdate, currentGame.OverallProgress, "Downloading");
                    _mainWindow.GameStatusManager?.UpdateGameStatus();
                }

                App.LogErrorToFile("[LAUNCH_MANAGER] Download resumed successfully");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR resuming download: {ex.Message}");
                App.LogErrorToFile($"[LAUNCH_MANAGER] Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Called when verification finishes. A launch happens only if a click set the flag through
        /// the verification or repair paths, and otherwise this does nothing.
        /// </summary>
        public void OnVerificationComplete()
        {
            App.LogErrorToFile("[LAUNCH_MANAGER] ========== OnVerificationComplete called ==========");
            App.LogErrorToFile($"[LAUNCH_MANAGER] _shouldLaunchAfterVerification = {_shouldLaunchAfterVerification}");

            if (_shouldLaunchAfterVerification)
            {
                // The flag is cleared before the launch is posted, so a second completion call
                // cannot start another launch.
                _shouldLaunchAfterVerification = false;
                App.LogErrorToFile("[LAUNCH_MANAGER] Launching game after verification...");

                // Launch on UI thread
                Dispatcher.UIThread.Post(async () => await LaunchGameAsync());
            }
        }
    }
}
