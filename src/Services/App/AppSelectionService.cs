using System;
using System.Linq;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;

namespace GameLauncher.Services.App;

/// <summary>
/// Makes an app the current one: its environments (the last chosen one restored), the selector,
/// the environment itself with its news, the app's look, the version text and the status.
/// </summary>
public class AppSelectionService : IAppSelectionService
{
    private readonly MainWindow _mainWindow;

    public event EventHandler<AppInfo> GameSelected;
    public event EventHandler<AppInfo> GameStatusRestored;

    public bool HasAutoVerifiedCurrentGame { get; set; }
    public AppInfo CurrentGame => _mainWindow.GameLibraryService.CurrentApp;
    public AppInfo PreviousGame { get; private set; }
    public AppEnvironmentDto CurrentEnvironment => _mainWindow.GameEnvironmentService.CurrentSelectedEnvironment;

    public AppSelectionService(MainWindow mainWindow)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        // The version text shows for an installed environment only, whether selected with the
        // app or switched to later.
        _mainWindow.GameEnvironmentService.EnvironmentLoaded += (_, environment) =>
            _mainWindow.LeftPanelVM.RegionVersionTextVisible = environment?.IsInstalled == true;
    }

    public async Task SelectGameAsync(AppInfo appInfo)
    {
        if (appInfo == null)
        {
            return;
        }

        GameLauncher.App.LogErrorToFile($"AppSelectionService: Selecting '{appInfo.App.Title}' (ID: {appInfo.App.Id})");
        var environments = _mainWindow.GameEnvironmentService;
        if (CurrentGame?.App.Id != appInfo.App.Id)
        {
            PreviousGame = CurrentGame;
            HasAutoVerifiedCurrentGame = false;
        }
        _mainWindow.GameLibraryService.CurrentApp = appInfo;

        await _mainWindow.LauncherUIService.ShowLeftPanelLoadingAsync();
        environments.Environments = appInfo.App.Environments;
        environments.IsFirstTimeLoadEnvironment = false;
        await environments.RestoreLastEnvironmentAsync(appInfo);
        _mainWindow.LeftPanelContainer.EnvironmentSelector.PopulateEnvironments(environments.Environments, _mainWindow, true, appInfo);
        _mainWindow.GameStatusManager?.ResetPlayButtonToChecking();

        await environments.LoadEnvironmentAsync(appInfo);
        await _mainWindow.AppVisualsService.ApplyGameVisualsAsync(appInfo);
        await _mainWindow.AppVisualsService.LoadGameLogoAsync(appInfo);
        _mainWindow.VersionDisplayService.UpdateRegionVersionDisplay(environments.MainAppDirectory);
        UpdateSelectedGameStatus();

        GameSelected?.Invoke(this, appInfo);
    }

    /// <summary>
    /// Keeps the current app when the library still has it, else takes the first one.
    /// </summary>
    public async Task AutoSelectGameAsync(IAppLibraryManager gameLibrary)
    {
        var appInfo = gameLibrary.AvailableGames.FirstOrDefault(g => g.App.Id == gameLibrary.CurrentApp?.App.Id)
                      ?? gameLibrary.AvailableGames.FirstOrDefault();
        await SelectGameAsync(appInfo);
        gameLibrary.PopulateFavoriteGamesSection();
    }

    public void UpdateSelectedGameStatus()
    {
        _mainWindow.GameStatusManager?.UpdateGameStatus();
    }
}
