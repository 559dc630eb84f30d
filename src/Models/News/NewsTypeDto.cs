namespace GameLauncher.Models.News;

/// <summary>
/// DTO for news type
/// </summary>
public enum NewsTypeDto
{
    /// <summary>
    /// UNASSIGNED is value zero, so a default value means no page.
    /// </summary>
    UNASSIGNED,  // Not assigned to a specific page
    APP,         // Game page news
    LAUNCHER     // Launcher page news
}
