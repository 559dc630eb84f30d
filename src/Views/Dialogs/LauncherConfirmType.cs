/*
 * Severity levels for launcher confirmation dialogs, from question to critical.
 */
namespace GameLauncher.Views.Dialogs;

public enum LauncherConfirmType
{
    Question,
    Warning,
    Critical
}
