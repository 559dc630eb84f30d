using GameLauncher.Models.Patcher;
using GameLauncher.ViewModels;

namespace GameLauncher.Models.App.Interfaces;

/// <summary>
/// Interface for game status management
/// </summary>
public interface IAppStatusManager
{
    /// <summary>
    /// Sets the main window reference for this manager
    /// </summary>
    void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel);

    /// <summary>
    /// Resets the play button state to "Checking For Updates" - use when restoring UI
    /// </summary>
    void ResetPlayButtonToChecking();

    /// <summary>
    /// Restores a specific game's status without trigger any update checks
    /// </summary>
    void RestoreGameStatus(AppInfo appInfo);

    /// <summary>
    /// Ensures download UI elements are properly hidden when switching to other games
    /// </summary>
    void HideDownloadProgressUI();

    /// <summary>
    /// Ensures download UI is hidden when game doesn't need installation
    /// </summary>
    void EnsureDownloadUIHiddenForOtherGames();

    /// <summary>
    /// Updates the current game status and sets up appropriate UI states
    /// </summary>
    void UpdateGameStatus();

    /// <summary>
    /// Updates the play button icon and text based on current language
    /// </summary>
    void RefreshPlayButtonLanguage();
}
