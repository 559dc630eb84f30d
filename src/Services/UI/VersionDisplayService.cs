using Avalonia.Controls;
using GameLauncher.Localization;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Services.Monitor;
using System;
using System.IO;

namespace GameLauncher.Services.UI;

using App = GameLauncher.App;

/// <summary>
/// Implementation of version display service for managing current app and region versions.
/// </summary>
public class VersionDisplayService : IVersionDisplayService
{
    private readonly MainWindow _mainWindow;

    /// <summary>
    /// Gets the current app version in format "Region: Version"
    /// </summary>
    public string CurrentAppVersion { get; private set; } = "-";

    /// <summary>
    /// Gets the current region name
    /// </summary>
    public string CurrentRegion { get; private set; } = "-";

    /// <summary>
    /// Initializes a new instance of VersionDisplayService.
    /// </summary>
    public VersionDisplayService(MainWindow mainWindow)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
    }

    /// <summary>
    /// Returns the version from the cached VersionInfo for the current app and environment, or null
    /// so the caller falls back to App_version.data.
    /// </summary>
    private string? GetVersionFromCachedVersionInfo()
    {
        try
        {
            var appId = _mainWindow?.CurrentApp?.App.Id.ToString();
            // Without an app id there is no cache path to build, so the version file is used
            // instead.
            if (string.IsNullOrWhiteSpace(appId))
                return null;

            var envId = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment?.Id.ToString();
            var cachedPath = DownloadMonitorService.GetVersionInfoCachePath(appId, envId);
            if (!File.Exists(cachedPath))
                return null;

            var cachedInfo = GameLauncherCore.PatchUtils.GetVersionInfoFromPath(cachedPath);
            var version = cachedInfo?.Version.ToString();
            // A blank version counts as absent, so it falls through to null.
            if (!string.IsNullOrWhiteSpace(version))
            {
                App.LogErrorToFile($"[VersionDisplayService] Read version from cached VersionInfo.info: {version}");
                return version;
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed; the null return lets the version file be tried
            // next.
            App.LogErrorToFile($"[VersionDisplayService] Warning: Could not read cached VersionInfo.info: {ex.Message}");
        }
        return null;
    }

    /// <summary>
    /// Gets the game version from the App_version.data file in the specified directory.
    /// </summary>
    /// <returns>The version string or "-" if not found.</returns>
    public string GetGameVersionFromFile(string gameDirectory)
    {
        try
        {
            if (!string.IsNullOrEmpty(gameDirectory))
            {
                // Try to read version from game files
                string versionFilePath = Path.Combine(gameDirectory, "App_version.data");
                if (File.Exists(versionFilePath))
                {
                    // Trim drops surrounding whitespace such as a trailing newline.
                    string versionContent = File.ReadAllText(versionFilePath).Trim();
                    if (!string.IsNullOrWhiteSpace(versionContent))
                    {
                        return versionContent;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"VersionDisplayService.GetGameVersionFromFile(): Error reading App_version.data - {ex.Message}");
        }
        // "-" is the not-found marker that UpdateRegionVersionDisplay checks for.
        return "-";
    }

    /// <summary>
    /// Extracts the build number from a version string.
    /// </summary>
    /// <param name="versionString">The version string (e.g., "1.0.0.00f34285c")</param>
    /// <returns>The build number (e.g., "00f34285c") or original string if extraction fails</returns>
    private string ExtractBuildNumber(string versionString)
    {
        // "-" passes through unchanged so callers can still detect a missing version.
        if (string.IsNullOrEmpty(versionString) || versionString == "-")
        {
            return versionString;
        }

        // Handle legacy format: "#123" or "#abc123"
        versionString = versionString.TrimStart('#');
        
        // Split by "." and take the last part (build number)
        if (versionString.Contains('.'))
        {
            // Takes the segment after the last dot, after any leading "#" is removed, e.g. "#1.2"
            // gives "2".
            var parts = versionString.Split('.');
            return parts[^1]; // Last part after split
        }
        
        return versionString;
    }

    /// <summary>
    /// Formats version string from buildId based on VersionFormat.
    /// </summary>
    /// <param name="buildId">The build ID from manifest</param>
    /// <param name="versionFormat">Version format type (0=Modern, 1=Legacy)</param>
    /// <param name="customVersion">Custom version string for Modern format</param>
    /// <returns>Formatted version string</returns>
    public string FormatVersionFromManifest(string buildId, int versionFormat, string? customVersion)
    {
        try
        {
            // Only 1 selects legacy; every other value is formatted as modern.
            if (versionFormat == 1)
            {
                // Legacy format: "#" + buildId
                return $"#{buildId}";
            }

            // Modern format: customVersion + "." + buildId
            return $"{customVersion ?? "1.0.0"}.{buildId}";
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"VersionDisplayService.FormatVersionFromManifest(): Error - {ex.Message}");
            // On failure the raw build id is shown unformatted.
            return buildId;
        }
    }

    /// <summary>
    /// Updates the region version display based on current settings and game files.
    /// </summary>
    public void UpdateRegionVersionDisplay(string gameDirectory)
    {
        // 1. First try to read version from cached game files.
        string? gameVersion = GetVersionFromCachedVersionInfo() ?? GetGameVersionFromFile(gameDirectory);

        // 2. Extract build number from the version string (e.g., "1.0.0.00f34285c" -> "00f34285c")
        string buildId = ExtractBuildNumber(gameVersion);

        // 3. If we don't have a game version, fall back to the previously displayed version.
        if (buildId == "-")
        {
            buildId = string.IsNullOrEmpty(CurrentAppVersion) || CurrentAppVersion == "-" ? "Not Found" : ExtractBuildNumber(CurrentAppVersion);
        }
        bool hasValidVersion = buildId != "-" && buildId != "Not Found";

        // 4. Format version based on VersionFormat setting
        string formattedVersion = buildId;
        // Stays false if app lookup or logging throws, so the modern templates are used.
        bool isLegacyFormat = false;
        try
        {
            var app = _mainWindow?.CurrentApp;
            var env = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment;

            // Read VersionFormat from App (not Environment)
            isLegacyFormat = app?.App?.VersionFormat == 1;
            
            App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] BuildId extracted: {buildId}");
            App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] Version from file: {gameVersion}");
            App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] CurrentApp exists: {app != null}");
            App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] CurrentEnvironment exists: {env != null}");
            if (app != null)
                App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] App.VersionFormat: {app.App.VersionFormat}");
            if (env != null)
            {
                App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] Environment.Name: {env.Name}");
                App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] Environment.CustomVersion: {env.CustomVersion ?? "NULL"}");
            }

            // When skipped, formattedVersion keeps the bare buildId, e.g. "Not Found".
            if (app != null && hasValidVersion)
            {
                formattedVersion = FormatVersionFromManifest(buildId, app.App.VersionFormat, env?.CustomVersion);
                App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] Formatted version: {formattedVersion}");
            }
            else
            {
                App.LogErrorToFile($"[UpdateRegionVersionDisplay DEBUG] Skipped formatting - CurrentApp exists: {app != null}, buildId valid: {hasValidVersion}");
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"VersionDisplayService.UpdateRegionVersionDisplay(): Error formatting version - {ex.Message}");
        }

        // 5. Update CurrentAppVersion with the formatted value
        CurrentAppVersion = formattedVersion;

        // CurrentAppVersion is stored before this check, so a later call can fall back to it even
        // when no panel exists.
        if (_mainWindow?.LeftPanelVM == null)
            return;

        // The no-region template takes only the version, while the region template takes region
        // then version.
        if (CurrentRegion == "-")
        {
            var noRegionFormatId = isLegacyFormat ? DesktopLocalizationID.CURRENT_APP_VERSION_NO_REGION_LEGACY : DesktopLocalizationID.CURRENT_APP_VERSION_NO_REGION;
            _mainWindow.LeftPanelVM.RegionVersionText = string.Format(DesktopLocalization.Get(noRegionFormatId), formattedVersion);
            return;
        }

        var hasRegionFormatId = isLegacyFormat ? DesktopLocalizationID.CURRENT_APP_VERSION_LEGACY : DesktopLocalizationID.CURRENT_APP_VERSION;
        _mainWindow.LeftPanelVM.RegionVersionText = string.Format(DesktopLocalization.Get(hasRegionFormatId), CurrentRegion, formattedVersion);
    }

    /// <summary>
    /// Sets the current region name for display.
    /// </summary>
    public void SetCurrentRegion(string region)
    {
        // A null region is stored as "-", which selects the no-region template.
        CurrentRegion = region ?? "-";
    }
}
