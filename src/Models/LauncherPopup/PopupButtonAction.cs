/*
 * Declares PopupButtonAction, an enum with no members.
 */
namespace GameLauncher.Models.LauncherPopup;

public enum PopupButtonAction
{
}
