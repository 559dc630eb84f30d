/*
 * Describes one app environment with its install state and linked build, and derives its display
 * name and custom version from other properties.
 */
using System;

namespace GameLauncher.Models.App;

public class AppEnvironmentDto
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedDate { get; set; }
    public long AppId { get; set; }
    public long? AppBuildId { get; set; }
    public long? NewsId { get; set; }
    public bool IsSystem { get; set; }
    public bool IsHidden { get; set; }
    public string? Alias { get; set; }
    public string? AccessCode { get; set; }
    /// <summary>
    /// Null when no build is linked or the linked build has no custom version.
    /// </summary>
    public string? CustomVersion => AppBuild?.CustomVersion;
    public string? InstallPath { get; set; }
    public bool IsInstalled { get; set; }
    
    public AppBuildDto? AppBuild { get; set; }
    
    public bool IsEnabled { get; set; } = true;
    /// <summary>
    /// Falls back to Name whenever Alias is null or empty.
    /// </summary>
    public string DisplayName => string.IsNullOrEmpty(Alias) ? Name : Alias;
    /// <summary>
    /// Both dates default to midnight, local time, of the day the object is created.
    /// </summary>
    public DateTime InstallDate { get; set; } = DateTime.Today;
    public DateTime LastPlayedDate { get; set; } = DateTime.Today;
}
