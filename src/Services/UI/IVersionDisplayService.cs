/*
 * Holds the current app version and region, and reads or shows a game directory's version.
 */
namespace GameLauncher.Services.UI;

public interface IVersionDisplayService
{
    string CurrentAppVersion { get; }
    string CurrentRegion { get; }
    string GetGameVersionFromFile(string gameDirectory);
    void UpdateRegionVersionDisplay(string gameDirectory);
    void SetCurrentRegion(string region);
}
