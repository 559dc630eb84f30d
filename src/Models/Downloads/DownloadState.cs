/*
 * Lifecycle states of a download, from Idle to a final outcome.
 */
namespace GameLauncher.Models.Downloads;

public enum DownloadState
{
    Idle,
    Queued,
    Downloading,
    Paused,
    Verifying,
    Processing,
    Completed,
    Failed,
    Cancelled
}
