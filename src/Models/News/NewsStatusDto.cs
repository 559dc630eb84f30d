namespace GameLauncher.Models.News;

/// <summary>
/// DTO for news status
/// </summary>
public enum NewsStatusDto
{
    /// <summary>
    /// DRAFT is value zero, so an uninitialized status defaults to draft.
    /// </summary>
    DRAFT,       // News is in draft state, not visible to users
    READY,       // News is ready for publication
    ARCHIVED     // News is archived and no longer visible
}
