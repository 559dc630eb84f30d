using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Domain.Apps;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.ViewModels.UI;
using Projektanker.Icons.Avalonia;

namespace GameLauncher.Models.App;

public class AppEnvironmentManager : IAppEnvironmentManager
{
    private MainWindow _mainWindow;
    private GameLauncher.ViewModels.MainWindowViewModel _viewModel;
    private readonly IAppLibraryManager _gameLibraryManager;
    
    // Made public to be accessible from different UserControls via _mainWindow.gameEnvironmentManager
    public List<AppEnvironmentDto> Environments { get; set; } = new List<AppEnvironmentDto>();
    
    /// <summary>
    /// This placeholder is used until RestoreLastEnvironmentAsync or ChangeEnvironmentAsync assigns
    /// an entry from Environments. Its Id 0 takes part in the same-environment check of
    /// ChangeEnvironmentAsync. RestoreLastEnvironmentAsync can set this property to null, so
    /// readers must check for it.
    /// </summary>
    public AppEnvironmentDto CurrentSelectedEnvironment { get; set; } = new AppEnvironmentDto 
    { 
        Id = 0, 
        Name = "Production", 
        CreatedAt = DateTimeOffset.Now,
        AppId = 0,
        AppBuildId = null,
        NewsId = null,
        IsSystem = true,
        IsHidden = false,
        UpdatedDate = DateTimeOffset.Now
    };
    public bool ShowHiddenEnvironments { get; set; } = false;
    public string CurrentMainAppExecutable { get; set; } = "MyAppTitle.exe";
    public string MainAppDirectory { get; set; } = "";
    public string MainAppVersionInfoUrl { get; set; } = "URL";
    /// <summary>
    /// This value carries over between apps. InitializeExecutableSelection keeps it only when the
    /// newly loaded app enables a secondary executable.
    /// </summary>
    public bool IsSecondaryExecutableSelected { get; set; } = false;
    
    // Event for when environment is loaded/changed
    public event EventHandler<AppEnvironmentDto> EnvironmentLoaded;
    
    // Flag to track if this is the first time loading the environment for a newly loaded game
    public bool IsFirstTimeLoadEnvironment { get; set; } = false;

    public AppEnvironmentManager(MainWindow mainWindow, IAppLibraryManager gameLibraryManager)
    {
        _mainWindow = mainWindow;
        _gameLibraryManager = gameLibraryManager ?? throw new ArgumentNullException(nameof(gameLibraryManager));
    }

    /// <summary>
    /// The constructor sets only the window; the view model is supplied here.
    /// </summary>
    public void SetMainWindow(MainWindow mainWindow, GameLauncher.ViewModels.MainWindowViewModel viewModel)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
    }

    public async Task LoadEnvironmentAsync(AppInfo appInfo)
    {
        Console.WriteLine($"[ENVIRONMENT/LOAD] ========== LoadEnvironmentAsync started ==========");

        if (appInfo == null)
        {
            Console.WriteLine($"[ENVIRONMENT/ERROR] appInfo is null, aborting");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Cannot load environment - appInfo is null");
            return;
        }

        Console.WriteLine($"[ENVIRONMENT/INFO] Loading environment for game: {appInfo.App.Title} (ID: {appInfo.App.Id})");
        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Loading environment for '{appInfo.App.Title}' (App ID: {appInfo.App.Id})");

        // CRITICAL: Don't update mainAppDirectory if a download is in progress for THIS game
        // The download already has the correct path via the destinationDir parameter
        bool isDownloadingThisGame = Models.Downloads.DownloadStateManager.Instance.CurrentDownloadingGame != null &&
                                     Models.Downloads.DownloadStateManager.Instance.CurrentDownloadingGame.App.Id == appInfo.App.Id;

        Console.WriteLine($"[ENVIRONMENT/INFO] Is downloading this game: {isDownloadingThisGame}");
        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: isDownloadingThisGame = {isDownloadingThisGame}");

        bool isInstalled = false;

        // While this app is downloading, MainAppDirectory and the version-info URL below keep the
        // values they had when the download started. IsInstalled is not re-evaluated either.
        if (!isDownloadingThisGame)
        {
            // Determine mainAppDirectory based on environment path(s).
            // Supports per-environment InstallPath OR legacy shared path.
            UpdateMainAppDirectory(appInfo);

            // This must follow UpdateMainAppDirectory, because the check reads the directory just
            // computed for the selected environment.
            isInstalled = appInfo.IsValidGameInstallation(MainAppDirectory);
            Console.WriteLine($"[ENVIRONMENT/CHECK] Checking installation at: {MainAppDirectory}");
            Console.WriteLine($"[ENVIRONMENT/CHECK] Installation status: {isInstalled}");

            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Checking environment '{CurrentSelectedEnvironment?.Name}' at path: {MainAppDirectory}");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Environment installation status: {isInstalled}");

            // CRITICAL: Update IsInstalledGlobally based on the CURRENT environment's status
            // This is used by GameStatusManager to display the correct play button state
            if (CurrentSelectedEnvironment != null)
            {
                // Auto-detection runs only for an uninstalled environment named Production. The
                // name is compared case-insensitively, as in the default lookup in
                // RestoreLastEnvironmentAsync.
                if (!isInstalled && string.Equals(CurrentSelectedEnvironment.Name, "Production", StringComparison.OrdinalIgnoreCase))
                {
                    var detectedPath = appInfo.TryFindPreviousInstallation(CurrentSelectedEnvironment);
                    if (!string.IsNullOrEmpty(detectedPath))
                    {
                        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Auto-detected previous installation at: {detectedPath}");
                        appInfo.SetInstallPathForEnvironment(CurrentSelectedEnvironment, detectedPath);
                        CurrentSelectedEnvironment.IsInstalled = true;
                        CurrentSelectedEnvironment.InstallDate = DateTime.Now;
                        isInstalled = true;

                        // The directory is recomputed because the earlier value was resolved
                        // before SetInstallPathForEnvironment stored the detected path.
                        UpdateMainAppDirectory(appInfo);
                        // The game list is saved at once so the linked path is stored with it.
                        _gameLibraryManager.SaveGamesInfo();

                        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Previous install auto-linked for environment '{CurrentSelectedEnvironment.Name}' at: {detectedPath}");
                    }
                }

                // This is written on every load, so an environment whose folder no longer
                // validates is marked not installed again.
                CurrentSelectedEnvironment.IsInstalled = isInstalled;
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Updated environment '{CurrentSelectedEnvironment.Name}' IsInstalled = {isInstalled}");
            }

            // NOTE: IsInstalledGlobally is a computed property - it checks if ANY environment is installed
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: App overall installation status (any environment): {appInfo.IsInstalledGlobally}");
        }
        else
        {
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Skipping mainAppDirectory update - download in progress for this game");
        }

        // Null is checked only here. The block above tolerates a null environment because
        // UpdateMainAppDirectory returns early and the installed-flag update is guarded.
        if (CurrentSelectedEnvironment == null)
        {
            if (_mainWindow?.StatusTextVM != null)
            {
                _mainWindow.StatusTextVM.StatusText = "No valid environment selected for this app.";
            }
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: No valid environment selected for '{appInfo.App.Title}'");
            await _mainWindow.LauncherUIService.HideLeftPanelLoadingAsync();
            return;
        }

        // Get environment data for BuildId properly
        var selectedEnvironment = appInfo.App.Environments.FirstOrDefault(e => e.Id == CurrentSelectedEnvironment.Id);

        // Without a build id the version-info URL keeps its previous value.
        if (!isDownloadingThisGame && selectedEnvironment != null && selectedEnvironment.AppBuildId.HasValue)
        {
            // CRITICAL: Update MAINAPP_VERSIONINFO_URL based on selected environment
            // This ensures version checking uses the CORRECT environment's build ID
            UpdateVersionInfoUrl(appInfo, selectedEnvironment);
        }

        // FIRST: Check executable setup - determine which executable and button layout
        InitializeExecutableSelection(appInfo);

        await _mainWindow.LauncherUIService.HideLeftPanelLoadingAsync();

        // UPDATE: Refresh app navigation links (News, Gallery, Social Media) when environment changes
        System.Console.WriteLine($"[ENVIRONMENT/UI] Refreshing UI controls");
        _mainWindow.TopNavigation?.RefreshSocialMediaVisibility();
        if (_mainWindow.LauncherConfigService is not null)
        {
            _mainWindow.TopNavigation?.RefreshNavigationLinks(_mainWindow.LauncherConfigService);
        }
        _mainWindow.LeftPanelContainer?.RefreshAppLinksVisibility();
        System.Console.WriteLine($"[ENVIRONMENT/UI] TopNavigation null: {_mainWindow.TopNavigation == null}, LeftPanelContainer null: {_mainWindow.LeftPanelContainer == null}");

        System.Console.WriteLine($"[ENVIRONMENT/UI] Showing right panel loading...");
        await _mainWindow.LauncherUIService.ShowRightPanelLoadingAsync();

        // This is derived from the app's own environment list, not from Environments. A selection
        // absent from the app data therefore counts as having no build.
        bool hasBuildAvailable = selectedEnvironment != null && selectedEnvironment.AppBuildId.HasValue;

        // A missing build changes only the status text. News is still fetched below, and
        // EnvironmentLoaded still fires.
        if (!hasBuildAvailable)
        {
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Invalid environment or missing BuildId for '{appInfo.App.Title}' - Environment: {CurrentSelectedEnvironment.Name}, BuildId: {selectedEnvironment?.AppBuildId}");

            // CRITICAL: Show "no release" message instead of play button
            if (_mainWindow?.StatusTextVM != null)
            {
                _mainWindow.StatusTextVM.StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MainUI_NoValidBuild);
            }
        }

        // Load news (delegate to news service)
        System.Console.WriteLine($"[ENVIRONMENT/NEWS] ========== Starting news fetch ==========");
        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Starting news fetch for '{appInfo.App.Title}' in environment '{CurrentSelectedEnvironment.Name}'");

        // Any exception from the fetch is logged and swallowed. That way the right-panel loading
        // indicator is still hidden and EnvironmentLoaded is still raised.
        try
        {
            if (_mainWindow._newsService != null)
            {
                System.Console.WriteLine($"[ENVIRONMENT/NEWS] NewsService is available, fetching news...");
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: NewsService available, calling FetchNewsAsync");
                var news = await _mainWindow._newsService.FetchNewsAsync(appInfo, CurrentSelectedEnvironment, Localization.DesktopLocalization.CurrentLanguage);
                System.Console.WriteLine($"[ENVIRONMENT/NEWS] News fetch completed - Content is null: {news == null}");
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: News fetch completed - Content is null: {news == null}");
                if (news != null)
                {
                    System.Console.WriteLine($"[ENVIRONMENT/NEWS] News content received - Main news count: {news.News?.Count ?? 0}, Sub news count: {news.SubNews?.Count ?? 0}");
                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: News content received - Main news: {news.News?.Count ?? 0}, Sub news: {news.SubNews?.Count ?? 0}");
                    // NEWS OPTIMIZATION: Events already fired by FetchNewsAsync for each populated widget

                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: News will be loaded by NewsSlideshowViewModel event handler");
                }
                else
                {
                    // An empty result clears every news and alert surface on the UI thread.
                    // Otherwise content from the previously loaded environment or app would stay
                    // visible.
                    System.Console.WriteLine($"[ENVIRONMENT/NEWS] No news content received - clearing old news");
                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: No news content received from FetchNewsAsync - clearing old news");
                    // Clear old news even when no new content
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        if (_mainWindow.NewsSlideshow?.ViewModel != null)
                        {
                            _mainWindow.NewsSlideshow.ViewModel.ClearNews();
                        }
                        if (_mainWindow.AlertNotification?.ViewModel != null)
                        {
                            _mainWindow.AlertNotification.ViewModel.ClearAlerts();
                        }
                        if (_mainWindow.NavBarNewsAlert?.ViewModel != null)
                        {
                            _mainWindow.NavBarNewsAlert.ViewModel.ClearAlerts();
                        }
                        if (_mainWindow.Content_Inferior != null)
                        {
                            _mainWindow.Content_Inferior.Children.Clear();
                        }
                        if (_mainWindow.LeftPanelVM != null)
                        {
                            _mainWindow.LeftPanelVM.RegionVersionTextVisible = false;
                        }
                    });
                }
            }
            else
            {
                System.Console.WriteLine($"[ENVIRONMENT/NEWS] ERROR: NewsService is null!");
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: ERROR - NewsService is null, cannot fetch news");
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[ENVIRONMENT/NEWS] ERROR during news fetch: {ex.Message}");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: ERROR during news fetch: {ex.Message}");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Stack trace: {ex.StackTrace}");
        }
        System.Console.WriteLine($"[ENVIRONMENT/NEWS] ========== News fetch completed ==========");

        System.Console.WriteLine($"[ENVIRONMENT/UI] Hiding right panel loading...");
        await _mainWindow.LauncherUIService.HideRightPanelLoadingAsync();

        // Fire environment loaded event for any listeners (don't await - can cause crash)
        System.Console.WriteLine($"[ENVIRONMENT/EVENT] Firing EnvironmentLoaded event");
        // The event is raised synchronously, so handlers run before the result is logged and
        // before the returned task completes.
        EnvironmentLoaded?.Invoke(this, CurrentSelectedEnvironment);

        if (hasBuildAvailable)
        {
            System.Console.WriteLine($"[ENVIRONMENT/SUCCESS] ========== Environment loaded successfully for '{appInfo.App.Title}' with build available ==========");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Environment loaded successfully for '{appInfo.App.Title}' with build available");
        }
        else
        {
            System.Console.WriteLine($"[ENVIRONMENT/SUCCESS] ========== Environment loaded for '{appInfo.App.Title}' but no build available ==========");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Environment loaded for '{appInfo.App.Title}' but no build available");
        }
    }

    public async Task<long?> RestoreLastEnvironmentAsync(AppInfo appInfo)
    {
        if (appInfo == null) return null;

        // Check if there's a saved environment preference for this app
        long? environmentIdToRestore = null;

        // A saved id that is absent from Environments is ignored, and the default rule below
        // applies.
        if (SettingsManager.Settings.LastSelectedEnvironmentPerApp.TryGetValue(appInfo.App.Id, out long savedEnvironmentId))
        {
            // Verify the saved environment still exists in this app
            if (Environments.Any(e => e.Id == savedEnvironmentId))
            {
                environmentIdToRestore = savedEnvironmentId;
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Restoring saved environment ID {environmentIdToRestore} for app '{appInfo.App.Title}'");
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Saved environment ID {savedEnvironmentId} not found in app '{appInfo.App.Title}', will default to Production");
            }
        }

        // Set the current environment based on restored ID or default to Production
        if (environmentIdToRestore.HasValue)
        {
            var restoredEnvironment = Environments.FirstOrDefault(e => e.Id == environmentIdToRestore.Value);
            if (restoredEnvironment != null)
            {
                CurrentSelectedEnvironment = restoredEnvironment;
                System.Console.WriteLine($"[ENVIRONMENT/RESTORE] Restored environment: {restoredEnvironment.DisplayName} (ID: {restoredEnvironment.Id})");
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Set CurrentSelectedEnvironment to '{restoredEnvironment.DisplayName}' (ID: {restoredEnvironment.Id})");
            }
            else
            {
                // Environment not found - clear the selection
                CurrentSelectedEnvironment = null;
                System.Console.WriteLine($"[ENVIRONMENT/ERROR] Environment ID exists but environment not found");
            }
        }
        else
        {
            // No saved preference - try to find Production environment first, otherwise use first available
            var defaultEnvironment = Environments.FirstOrDefault(e =>
                e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));

            // If no Production environment found, use the first available environment
            if (defaultEnvironment == null)
            {
                // With an empty Environments list the selection becomes null. LoadEnvironmentAsync
                // then reports that no valid environment is selected.
                defaultEnvironment = Environments.FirstOrDefault();
            }

            CurrentSelectedEnvironment = defaultEnvironment;
            System.Console.WriteLine($"[ENVIRONMENT/DEFAULT] No saved environment, defaulting to: {defaultEnvironment?.DisplayName ?? "NULL"}");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: No saved environment for app '{appInfo.App.Title}', defaulting to {defaultEnvironment?.DisplayName ?? "NULL"}");
        }

        // This completes synchronously. It returns the saved id only when that preference was
        // applied; null means a default was chosen or none exists.
        return await Task.FromResult(environmentIdToRestore);
    }

    public void UpdateMainAppDirectory(AppInfo appInfo)
    {
        // With no app or no selected environment, MainAppDirectory keeps its previous value.
        if (appInfo == null || CurrentSelectedEnvironment == null)
        {
            return;
        }

        var fullPath = appInfo.GetFullInstallPathForEnvironment(CurrentSelectedEnvironment);
        MainAppDirectory = fullPath;
        GameLauncher.App.LogErrorToFile($"[AppEnvironmentManager] Updated mainAppDirectory to: {MainAppDirectory}");
        GameLauncher.App.LogErrorToFile($"[AppEnvironmentManager] - Environment: {CurrentSelectedEnvironment.Name}");
        GameLauncher.App.LogErrorToFile($"[AppEnvironmentManager] - Environment has custom path: {!string.IsNullOrEmpty(CurrentSelectedEnvironment.InstallPath)}");
    }

    public void UpdateVersionInfoUrl(AppInfo appInfo, AppEnvironmentDto selectedEnvironment)
    {
        if (appInfo == null || selectedEnvironment == null)
        {
            return;
        }

        string versionInfo = "VersionInfo.info";
        // With UserId 7, app 12 and build 34 this gives
        // {USERS_HOST_URL}7/Apps/12/Builds/34/VersionInfo.info. No separator is inserted after
        // USERS_HOST_URL.
        MainAppVersionInfoUrl = $"{Patcher.LauncherConfig.USERS_HOST_URL}{appInfo.App.UserId}/Apps/{appInfo.App.Id}/Builds/{selectedEnvironment.AppBuildId}/{versionInfo}";

        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Updated MAINAPP_VERSIONINFO_URL to: {this.MainAppVersionInfoUrl}");
    }

    public void InitializeExecutableSelection(AppInfo appInfo)
    {
        // Without Windows platform settings, both the executable and the play button are left
        // unchanged.
        if (appInfo?.App.PlatformsSettings?.Windows == null)
        {
            return;
        }

        var platformSettings = appInfo.App.PlatformsSettings.Windows;

        // Check if secondary executable is preferred and enabled
        if (IsSecondaryExecutableSelected && platformSettings.EnableSecondaryExecutable)
        {
            CurrentMainAppExecutable = platformSettings.SecondaryExecutableName;
        }
        else
        {
            CurrentMainAppExecutable = platformSettings.ExecutableName;
            IsSecondaryExecutableSelected = false; // Reset to primary if secondary not available
        }

        // Configure button display mode
        // Primary mode is always single button, secondary is handled by PlatformConfiguration toggle
        var displayMode = PlayButtonDisplayMode.SinglePlayButton;

        // Not awaited, so the play-button update is queued on the UI thread and this method
        // returns before it runs. The lambda reads IsSecondaryExecutableSelected when it executes,
        // so a change made by UpdateSelectedExecutable before then is what the button shows.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            var PlayButtonVM = _mainWindow?.PlayButtonVM;
            if (PlayButtonVM != null)
            {
                // Always start with single button - switching handled by platform configuration
                PlayButtonVM.DisplayMode = displayMode;
                PlayButtonVM.PrimaryExecutableAbbreviation = platformSettings.AbbreviatedName;
                PlayButtonVM.SecondaryExecutableAbbreviation = platformSettings.SecondaryAbbreviatedName;
                PlayButtonVM.PrimaryExecutableDisplayName = platformSettings.DisplayName;
                PlayButtonVM.SecondaryExecutableDisplayName = platformSettings.SecondaryDisplayName;
                PlayButtonVM.IsSecondaryExecutableSelected = IsSecondaryExecutableSelected;

                // Update button text properties
                string primaryDisplayName = !string.IsNullOrWhiteSpace(platformSettings.DisplayName) ? platformSettings.DisplayName : platformSettings.AbbreviatedName;
                string secondaryDisplayName = !string.IsNullOrWhiteSpace(platformSettings.SecondaryDisplayName) ? platformSettings.SecondaryDisplayName : platformSettings.SecondaryAbbreviatedName;

                PlayButtonVM.PlayPrimaryButtonText = primaryDisplayName;
                PlayButtonVM.PlaySecondaryButtonText = secondaryDisplayName;

                if (IsSecondaryExecutableSelected)
                {
                    PlayButtonVM.SelectedExecutableAbbreviation = platformSettings.SecondaryAbbreviatedName;
                }
                else
                {
                    PlayButtonVM.SelectedExecutableAbbreviation = platformSettings.AbbreviatedName;
                }
            }
        });

        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Initialized executable selection for '{appInfo.App.Title}'");
    }

    public async Task ChangeEnvironmentAsync(int index)
    {
        // Out-of-range indexes, negatives included, fall back to the first environment. With an
        // empty list, index 0 is still out of range and the indexer throws.
        if (index < 0 || index >= Environments.Count)
        {
            index = 0;
        }

        var newEnvironment = Environments[index];
        
        // IsFirstTimeLoadEnvironment stays false until the first change request is handled, and
        // both branches below then set it true. In either state a request for the already selected
        // environment returns early, so the flag decides only which message is logged and whether
        // it gets set.
        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: ChangeEnvironmentAsync called - Index: {index}, Environment: '{newEnvironment.DisplayName}' (ID: {newEnvironment.Id}), IsFirstTime: {IsFirstTimeLoadEnvironment}");

        // CRITICAL FIX: On initial load, skip the change if same environment to setup IMMEDIATELY
        // This prevents delays in showing the correct build/news/alert for production environment
        if (!IsFirstTimeLoadEnvironment)
        {
            // First time load - check if this is a different environment
            if (CurrentSelectedEnvironment != null && CurrentSelectedEnvironment.Id == newEnvironment.Id)
            {
                // Same environment on first load - skip the re-load to avoid delay
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Skipping initial automatic environment setup for '{newEnvironment.DisplayName}'");
                IsFirstTimeLoadEnvironment = true;
                return;
            }

            // Different environment on first load - allow it (user manually changed)
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: User manually changing environment on first load from '{CurrentSelectedEnvironment?.DisplayName}' to '{newEnvironment.DisplayName}'");
            IsFirstTimeLoadEnvironment = true;
        }
        else
        {
            // Not first load - normal environment change logic
            if (CurrentSelectedEnvironment != null && CurrentSelectedEnvironment.Id == newEnvironment.Id)
            {
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Environment '{newEnvironment.DisplayName}' already selected, no change needed");
                return;
            }

            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: User changing environment from '{CurrentSelectedEnvironment?.DisplayName}' to '{newEnvironment.DisplayName}'");
        }
        
        // CRITICAL FIX: Cancel any active download for the current game
        // This prevents downloading to the wrong directory when the environment changes
        // Also important for games with no builds (download is in news section)
        if (_gameLibraryManager.CurrentApp != null)
        {
            if (Models.Downloads.DownloadStateManager.Instance?.HasActiveDownload() ?? false)
            {
                // CRITICAL FIX: PURELY tracking-based check - NO HTTP requests!
                // CurrentDownloadingGame is the ONLY true source of truth
                var downloadingGame = Models.Downloads.DownloadStateManager.Instance.CurrentDownloadingGame;

                GameLauncher.App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Has active download: TRUE");
                GameLauncher.App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] CurrentDownloadingGame is null: {downloadingGame == null}");

                if (downloadingGame != null)
                {
                    GameLauncher.App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Downloading game: '{downloadingGame.App.Title}' (ID: {downloadingGame.App.Id})");
                    GameLauncher.App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Current game: '{_gameLibraryManager.CurrentApp.App.Title}' (ID: {_gameLibraryManager.CurrentApp.App.Id})");
                    GameLauncher.App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] IDs match: {downloadingGame.App.Id == _gameLibraryManager.CurrentApp.App.Id}");
                }

                // CRITICAL FIX: ALWAYS cancel when download is active, regardless of which game
                // This prevents downloading to wrong directory when environment changes
                // User should see the download cancelled when they change environments
                GameLauncher.App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Cancelling active download before environment change");
                try
                {
                    // Tracking is cleared only after cancellation succeeds; if this call throws,
                    // the clearing line is skipped. LoadEnvironmentAsync, called below, skips the
                    // directory and version-info update while CurrentDownloadingGame is this app,
                    // so clearing it first lets the new environment's directory be computed.
                    await Models.Downloads.DownloadStateManager.Instance.CancelCurrentDownloadAsync();
                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Download cancelled successfully");

                    // Clear the tracking since we're no longer downloading
                    Models.Downloads.DownloadStateManager.Instance.CurrentDownloadingGame = null;

                    // CRITICAL: Clean up UI elements that were set up for this download
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Hide the download badge since no download is active
                        _mainWindow?.TopNavigation?.UpdateDownloadBadge(false);

                        // Clean the download progress bar
                        if (_mainWindow?.ProgressIndicatorVM != null)
                        {
                            _mainWindow.ProgressIndicatorVM.OverallProgressValue = 0;
                            _mainWindow.ProgressIndicatorVM.OverallProgressBarVisible = false;
                        }

                        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Download UI cleaned up");
                    });
                }
                catch (Exception ex)
                {
                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Error cancelling download: {ex.Message}");
                }
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: No active download to cancel");
            }
        }
        
        // The selection changes only after any download has been cancelled, so cancellation runs
        // while the old environment is still current.
        CurrentSelectedEnvironment = newEnvironment;
        
        // CRITICAL FIX: Set button state to "Checking..." IMMEDIATELY before any async operations
        // This prevents the button from showing the wrong state (e.g., "Install" or "Install and Play")
        // while the new environment's status is being determined
        // Note: PlayButtonVM is accessed through GameStatusManager which is the single source of truth
        if (_mainWindow?.GameStatusManager != null)
        {
            _mainWindow.GameStatusManager.ResetPlayButtonToChecking();
        }
        
        // Save the environment preference
        if (_gameLibraryManager.CurrentApp != null)
        {
            // The preference is saved before the environment is loaded, so the choice is kept even
            // if loading fails. RestoreLastEnvironmentAsync reads the same map, keyed by app id.
            SettingsManager.Settings.LastSelectedEnvironmentPerApp[_gameLibraryManager.CurrentApp.App.Id] = newEnvironment.Id;
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Saving environment '{newEnvironment.DisplayName}' (ID: {newEnvironment.Id}) for app '{_gameLibraryManager.CurrentApp.App.Title}' (ID: {_gameLibraryManager.CurrentApp.App.Id})");
            SettingsManager.SaveSettings();
        }
        else
        {
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Cannot save environment - CurrentApp is null");
        }
        
        if (_gameLibraryManager.CurrentApp != null)
        {
            // LoadEnvironmentAsync recomputes these values below: the directory unless this app is
            // downloading, and the URL only when the environment has a build. What is set here is
            // what UpdateRegionVersionDisplay and the installation check in between see.
            var fullPath = _gameLibraryManager.CurrentApp.GetFullInstallPathForEnvironment(CurrentSelectedEnvironment);
            MainAppDirectory = fullPath;

            var selectedEnvironment = _gameLibraryManager.CurrentApp.App.Environments
                .FirstOrDefault(e => e.Id == CurrentSelectedEnvironment.Id);

            if (selectedEnvironment != null && selectedEnvironment.AppBuildId.HasValue)
            {
                string versionInfo = "VersionInfo.info";
                // With UserId 7, app 12 and build 34 this gives
                // {USERS_HOST_URL}7/Apps/12/Builds/34/VersionInfo.info, as UpdateVersionInfoUrl does.
                MainAppVersionInfoUrl = $"{Patcher.LauncherConfig.USERS_HOST_URL}{_gameLibraryManager.CurrentApp.App.UserId}/Apps/{_gameLibraryManager.CurrentApp.App.Id}/Builds/{selectedEnvironment.AppBuildId}/{versionInfo}";
            }
            
            // Update version display using VersionDisplayService
            if (_mainWindow.VersionDisplayService != null)
            {
                _mainWindow.VersionDisplayService.UpdateRegionVersionDisplay(MainAppDirectory);
            }
            
            bool isInstalled = _gameLibraryManager.CurrentApp.IsValidGameInstallation(MainAppDirectory);
            
            // NOTE: Do NOT update CurrentApp.BuildId/CurrentBuildId globally here.
            // These values are per-environment: the UI already reads from CurrentSelectedEnvironment.AppBuildId.
            // Overwriting CurrentApp.BuildId on environment switch would corrupt the baseline used for
            // install/update comparisons and can break launching.
            
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Checking environment '{CurrentSelectedEnvironment.Name}' at path: {MainAppDirectory}");
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Environment installation status: {isInstalled}");
            
            // CRITICAL FIX: Show loading panels during background preparation
            // This gives visual feedback that environment loading is active
            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Starting environment change - Showing loading panels");
            // LoadEnvironmentAsync shows and later hides this indicator itself. Showing it here
            // covers the work done before that call.
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                if (_mainWindow.LauncherUIService != null)
                {
                    await _mainWindow.LauncherUIService.ShowRightPanelLoadingAsync();
                }
            });
            
            await LoadEnvironmentAsync(_gameLibraryManager.CurrentApp);
            
            // Update UI status indicators for the new environment
            try
            {
                // CRITICAL FIX: Use Dispatcher.UIThread.InvokeAsync to ensure UI updates run on UI thread
                // This fixes the bug where status doesn't update immediately after environment change
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Forcing game status update after environment change");

                    // BUG FIX: Reset failed status BEFORE checking for new environment
                    // When switching environments, clear any lingering failed state
                    // so we can check if the new environment is installed and play-ready
                    if (_gameLibraryManager.CurrentApp != null)
                    {
                        // Only a failed status is reset to play; any other status is kept as it
                        // is.
                        if (_gameLibraryManager.CurrentApp.CurrentStatus == Patcher.AppStatus.failed)
                        {
                            GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Clearing failed state before checking new environment");
                            _gameLibraryManager.CurrentApp.StatusText = "";
                            _gameLibraryManager.CurrentApp.CurrentStatus = Patcher.AppStatus.play;
                        }

                        // Update download/verification flags to reflect new environment state
                        _gameLibraryManager.CurrentApp.IsDownloading = false;
                        _gameLibraryManager.CurrentApp.IsVerifying = false;
                        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Cleared IsDownloading/IsVerifying flags for fresh evaluation");
                    }

                    // Call the GameStatusManager to update based on new environment status
                    if (_mainWindow.GameStatusManager != null)
                    {
                        _mainWindow.GameStatusManager.UpdateGameStatus();
                        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: GameStatusManager.UpdateGameStatus() called - IsInstalledGlobally: {_gameLibraryManager.CurrentApp.IsInstalledGlobally}");
                    }
                    else
                    {
                        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: WARNING - GameStatusManager is NULL, cannot update status");
                    }
                    
                    GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Environment change completed successfully");
                });
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Error updating status after environment change: {ex.Message}");
            }
        }
    }

    public void UpdateSelectedExecutable(bool useSecondary)
    {
        if (_gameLibraryManager.CurrentApp?.App.PlatformsSettings?.Windows == null)
        {
            return;
        }

        var platformSettings = _gameLibraryManager.CurrentApp.App.PlatformsSettings.Windows;

        // The requested value is stored first and cleared below if the app does not enable a
        // secondary executable. Afterwards the flag matches the executable actually chosen.
        IsSecondaryExecutableSelected = useSecondary;

        if (useSecondary && platformSettings.EnableSecondaryExecutable)
        {
            CurrentMainAppExecutable = platformSettings.SecondaryExecutableName;
        }
        else
        {
            CurrentMainAppExecutable = platformSettings.ExecutableName;
            IsSecondaryExecutableSelected = false; // Reset to primary if secondary not available
        }
        
        // Only the selection flag and abbreviation are pushed here. Names, button texts and
        // display mode stay as InitializeExecutableSelection set them. As there, the UI update is
        // queued and not awaited.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (_mainWindow?.PlayButtonVM != null)
            {
                _mainWindow.PlayButtonVM.IsSecondaryExecutableSelected = this.IsSecondaryExecutableSelected;

                if (IsSecondaryExecutableSelected)
                {
                    _mainWindow.PlayButtonVM.SelectedExecutableAbbreviation = platformSettings.SecondaryAbbreviatedName;
                }
                else
                {
                    _mainWindow.PlayButtonVM.SelectedExecutableAbbreviation = platformSettings.AbbreviatedName;
                }
            }
        });
        
        GameLauncher.App.LogErrorToFile($"GameEnvironmentManager: Updated executable selection - Using {(useSecondary ? "Secondary" : "Primary")}: {CurrentMainAppExecutable}");
    }
}
