/*
 * Stages of an uninstall flow, from confirmation to success or error.
 */
namespace GameLauncher.ViewModels.Windows;

public enum UninstallState
{
    Confirmation,
    Uninstalling,
    Success,
    Error
}
