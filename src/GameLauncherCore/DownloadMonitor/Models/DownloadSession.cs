/*
 * Result of a finished run; FilesDownloaded and BytesDownloaded cover only files that needed
 * fetching.
 */
namespace GameLauncherCore.DownloadMonitor.Models;

/// <summary>The result of a completed download run.</summary>
public class DownloadSession
{
    public string GameId { get; set; }
    public string GameName { get; set; }
    public string InstallDirectory { get; set; }
    public string Version { get; set; }
    public int FilesDownloaded { get; set; }
    public long BytesDownloaded { get; set; }
}
