using System.Threading.Tasks;

namespace GameLauncher.Models.App.Interfaces;

/// <summary>
/// Interface for general utility functions for games
/// </summary>
public interface IAppUtilityManager
{
    /// <summary>
    /// Refreshes app data from its manifest
    /// </summary>
    Task RefreshAppDataFromManifestAsync(AppInfo appInfo);

    /// <summary>
    /// Auto-refreshes the installation path by checking if file exists at saved location
    /// </summary>
    Task AutoRefreshInstallationPathAsync(AppInfo appInfo);

    /// <summary>
    /// Show the installed game in Windows Explorer
    /// </summary>
    Task ShowGameInExplorerAsync(AppInfo appInfo);
}
