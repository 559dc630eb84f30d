using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Helpers;
using GameLauncher.Models.Patcher;
using Newtonsoft.Json;

namespace GameLauncher.Models.App;

/// <summary>
/// One app of the launcher: its backend entry and the local state kept in games.json.
/// </summary>
public class AppInfo
{
    public AppDto App { get; set; } = new();

    /// <summary>
    /// The legacy install folder shared by every environment.
    /// </summary>
    public string InstallPath { get; set; }

    public List<long> UnlockedEnvironmentIds { get; set; } = new();

    [JsonIgnore] public AppStatus CurrentStatus { get; set; }
    [JsonIgnore] public string StatusText { get; set; } = "";
    [JsonIgnore] public double OverallProgress { get; set; }
    [JsonIgnore] public bool IsDownloading { get; set; }
    [JsonIgnore] public bool IsVerifying { get; set; }
    [JsonIgnore] public bool IsPlaying { get; set; }

    /// <summary>
    /// True when any environment of the app is installed.
    /// </summary>
    [JsonIgnore] public bool IsInstalledGlobally => App.Environments.Any(e => e.IsInstalled);

    public void UpdateGameStatus(AppStatus status, double progress, string statusText)
    {
        CurrentStatus = status;
        OverallProgress = progress;
        StatusText = statusText;
        IsPlaying = status == AppStatus.playing;
        IsDownloading = status is AppStatus.downloadingUpdate or AppStatus.downloadingPaused or AppStatus.patching;
        IsVerifying = status == AppStatus.verifyingFiles;
    }

    /// <summary>
    /// The environment's own InstallPath when set, else &lt;data&gt;/Games/&lt;AppId&gt;/&lt;EnvName&gt;.
    /// </summary>
    public string GetFullInstallPathForEnvironment(AppEnvironmentDto environment)
    {
        if (!string.IsNullOrEmpty(environment.InstallPath))
        {
            return environment.InstallPath;
        }
        return Path.Combine(Utility.GetDataDirectory(), "Games", App.Id.ToString(), environment.Name);
    }

    public void SetInstallPathForEnvironment(AppEnvironmentDto environment, string path)
    {
        environment.InstallPath = path;
    }

    /// <summary>
    /// The executable (name and resolved extension) exists in the folder.
    /// </summary>
    public bool IsValidGameInstallation(string directory)
    {
        var platform = App.PlatformsSettings?.Windows;
        if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(platform?.ExecutableName))
        {
            return false;
        }
        return File.Exists(Path.Combine(directory, platform.ExecutableName + ExecutableExtensionHelper.Resolve(platform.ExecutableExtension)));
    }

    /// <summary>
    /// The legacy shared folder, when it holds a valid installation; else null.
    /// </summary>
    public string TryFindPreviousInstallation(AppEnvironmentDto environment)
    {
        return IsValidGameInstallation(InstallPath) ? InstallPath : null;
    }
}
