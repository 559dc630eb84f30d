/*
 * Contract for choosing the current app, directly or automatically, and raising events on
 * selection and status restore.
 */
using System;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;

namespace GameLauncher.Services.App;

public interface IAppSelectionService
{
    event EventHandler<AppInfo> GameSelected;
    event EventHandler<AppInfo> GameStatusRestored; // When Status Restored without triggering update
    Task SelectGameAsync(AppInfo appInfo);
    /// <summary>
    /// Chooses a game from the given library manager instead of taking one directly.
    /// </summary>
    Task AutoSelectGameAsync(IAppLibraryManager gameLibrary);
    void UpdateSelectedGameStatus();
    bool HasAutoVerifiedCurrentGame { get; set; }
    AppInfo CurrentGame { get; }
    AppInfo PreviousGame { get; }
    AppEnvironmentDto CurrentEnvironment { get; }
}
