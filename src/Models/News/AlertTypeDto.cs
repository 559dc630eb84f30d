namespace GameLauncher.Models.News;

/// <summary>
/// DTO for alert type
/// </summary>
public enum AlertTypeDto
{
    /// <summary>
    /// Names match AlertType one for one, so converting by name works in both directions.
    /// </summary>
    ANNOUNCEMENT,
    ALERT,
    CRITICAL
}
