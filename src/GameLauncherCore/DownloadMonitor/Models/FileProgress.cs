namespace GameLauncherCore.DownloadMonitor.Models;

/// <summary>The file currently downloading or being processed.</summary>
public class FileProgress
{
    public string RelativePath { get; set; }
    public long BytesDone { get; set; }
    public long TotalBytes { get; set; }
}
