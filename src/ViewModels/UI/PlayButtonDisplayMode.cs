/*
 * Play button layouts: single, single with dropdown, or doubled.
 */
namespace GameLauncher.ViewModels.UI;

public enum PlayButtonDisplayMode
{
    SinglePlayButton,
    SinglePlayButtonWithDropdown,
    DoublePlayButton
}
