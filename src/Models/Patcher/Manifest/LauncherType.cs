/*
 * Whether a launcher manifest describes one game or several.
 */
namespace GameLauncher.Models.Patcher.Manifest;

public enum LauncherType
{
    SingleGame,
    MultiGame
}
