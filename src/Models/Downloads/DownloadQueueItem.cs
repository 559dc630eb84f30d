/*
 * Declares DownloadQueueItem, a class with no members and no state.
 */
namespace GameLauncher.Models.Downloads;

public class DownloadQueueItem
{
}
