using System.Collections.Generic;
using GameLauncher.API.Models.AppModel;

namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// The backend's launcher manifest: the launcher's kind and its apps.
/// </summary>
public class LauncherManifestJSON
{
    public LauncherType LauncherType { get; set; }
    public List<AppDto> Apps { get; set; } = new();
}
