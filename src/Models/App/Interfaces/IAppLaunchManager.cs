using System.Threading.Tasks;
using GameLauncher.ViewModels;

namespace GameLauncher.Models.App.Interfaces;

/// <summary>
/// Interface for game launching functionality
/// </summary>
public interface IAppLaunchManager
{
    /// <summary>
    /// Sets the main window reference for this manager
    /// </summary>
    void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel);

    /// <summary>
    /// Handles the primary action button click based on current game state
    /// </summary>
    Task HandlePlayButtonClickAsync();

    /// <summary>
    /// Gets whether the current game is running
    /// </summary>
    bool IsGameRunning { get; }

    /// <summary>
    /// Gets the current game being played
    /// </summary>
    long? CurrentPlayingGameId { get; }

    /// <summary>
    /// Called when game verification completes - proceeds with launch if needed
    /// </summary>
    void OnVerificationComplete();
}
