/*
 * Contract for installing and uninstalling an app, checking disk space and changing its install
 * location.
 */
using System;
using System.Threading.Tasks;
using GameLauncher.Models.App;

namespace GameLauncher.Services.App;

/// <summary>
/// Service for handling game installation operations
/// </summary>
public interface IAppInstallationService
{
    Task UninstallGameAsync(AppInfo appInfo);
    /// <summary>
    /// The progress callback takes two int arguments and defaults to null, so callers may omit it.
    /// </summary>
    Task ExecuteUninstallAsync(AppInfo appInfo, Action<int, int> progressCallback = null);
    Task AutoStartGameInstallationAsync(AppInfo appInfo);
    bool HasRequiredDiskSpace(string installPath, long requiredSize);
    Task<bool> StartGameInstallationAsync(AppInfo appInfo, long requiredSize);
    void UpdateInstallPath(AppInfo appInfo, string newPath);
}
