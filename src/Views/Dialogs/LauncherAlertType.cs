/*
 * Kinds of launcher alert dialog: alert, maintenance or information.
 */
namespace GameLauncher.Views.Dialogs;

public enum LauncherAlertType
{
    Alert,
    Maintenance,
    Info
}
