using GameLauncher.Views.Dialogs;
using System.Threading.Tasks;

namespace GameLauncher.Services.Dialog;

/// <summary>
/// Interface defining dialog services for the application
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Shows a simple message dialog with OK button
    /// </summary>
    Task ShowMessageAsync(string title, string message);

    /// <summary>
    /// Shows a launcher alert with Announcement/Alert/Critical icon
    /// </summary>
    Task ShowLauncherAlertAsync(string title, string message, LauncherAlertType type = LauncherAlertType.Alert);

    /// <summary>
    /// Shows a confirmation dialog with Yes/No buttons
    /// </summary>
    Task<bool> ShowConfirmationAsync(string title, string message);

    /// <summary>
    /// Shows a confirmation dialog with custom Yes/No button texts
    /// </summary>
    Task<bool> ShowConfirmationAsync(string title, string message, string positiveButton, string negativeButton);

    /// <summary>
    /// Shows an error message dialog
    /// </summary>
    Task ShowErrorAsync(string title, string message);

    /// <summary>
    /// Shows a warning message dialog
    /// </summary>
    Task ShowWarningAsync(string title, string message);
}
