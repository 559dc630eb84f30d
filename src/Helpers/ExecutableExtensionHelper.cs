using System;

namespace GameLauncher.Helpers;

public static class ExecutableExtensionHelper
{
    /// <summary>
    /// The configured extension with its leading dot ("sh" and ".sh" give ".sh"). Without one,
    /// ".exe" on Windows and none elsewhere.
    /// </summary>
    public static string Resolve(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return OperatingSystem.IsWindows() ? ".exe" : "";
        }
        extension = extension.Trim();
        return extension.StartsWith('.') ? extension : "." + extension;
    }
}
