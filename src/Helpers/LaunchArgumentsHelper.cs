using System;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App;
using GameLauncher.Services.Auth;

namespace GameLauncher.Helpers;

/// <summary>
/// Launch arguments come from the platform configuration. "{instance}" takes the instance number;
/// "{user_id}" and "{launch_token}" take the values of the launch token.
/// </summary>
public static class LaunchArgumentsHelper
{
    private const string InstancePlaceholder = "{instance}";
    private static readonly string[] AuthPlaceholders = { "{user_id}", "{launch_token}" };

    public static string BuildBaseLaunchArguments(AppInfo appInfo, AppPlatformConfiguration platformSettings, bool useSecondaryExecutable)
    {
        return (useSecondaryExecutable ? platformSettings?.SecondaryLaunchArguments : platformSettings?.LaunchArguments)?.Trim() ?? "";
    }

    public static bool ContainsAuthPlaceholders(string arguments)
    {
        return arguments != null && Array.Exists(AuthPlaceholders, p => arguments.Contains(p, StringComparison.OrdinalIgnoreCase));
    }

    public static string ResolveInstanceLaunchArguments(AppInfo appInfo, AppPlatformConfiguration platformSettings, bool useSecondaryExecutable, int instanceNumber, AppLaunchTokenContext token)
    {
        return BuildBaseLaunchArguments(appInfo, platformSettings, useSecondaryExecutable)
            .Replace(InstancePlaceholder, instanceNumber.ToString(), StringComparison.OrdinalIgnoreCase)
            .Replace(AuthPlaceholders[0], token?.UserId ?? "", StringComparison.OrdinalIgnoreCase)
            .Replace(AuthPlaceholders[1], token?.Token ?? "", StringComparison.OrdinalIgnoreCase)
            .Trim();
    }

    /// <summary>
    /// The arguments a running instance is recognised by: the per-executable override when one is
    /// set, else the launch arguments without the instance number.
    /// </summary>
    public static string GetArgsForProcessMatching(string launchArguments, string instanceArgumentOverrides)
    {
        if (!string.IsNullOrWhiteSpace(instanceArgumentOverrides))
        {
            return instanceArgumentOverrides.Trim();
        }
        return (launchArguments ?? "").Replace(InstancePlaceholder, "", StringComparison.OrdinalIgnoreCase).Trim();
    }
}
