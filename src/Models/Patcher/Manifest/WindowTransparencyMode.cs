namespace GameLauncher.Models.Patcher.Manifest;

public enum WindowTransparencyMode
{
    /// <summary>
    /// Transparent is value zero, so it is the default mode.
    /// </summary>
    Transparent,
    AcrylicBlur  // Only works on Windows 10/11 with DWM enabled
}
