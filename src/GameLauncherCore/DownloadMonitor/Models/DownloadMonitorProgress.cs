namespace GameLauncherCore.DownloadMonitor.Models;

/// <summary>A snapshot of a download run's progress.</summary>
public class DownloadMonitorProgress
{
    public DownloadStage CurrentStage { get; init; }
    public TimeSpan ElapsedTime { get; init; }
    public TimeSpan EstimatedTimeRemaining { get; init; }
    public double DownloadProgressPercentage { get; init; }

    /// <summary>Bytes per second, 0 outside the download stage and while paused.</summary>
    public double DownloadSpeed { get; init; }

    /// <summary>0..100 over all stages.</summary>
    public double OverallProgressPercentage { get; init; }
    public double ProcessingProgressPercentage { get; init; }
    public int FilesAnalyzed { get; init; }
    public int TotalFilesToAnalyze { get; init; }
    public long BytesDownloaded { get; init; }
    public long BytesProcessed { get; init; }
    public long TotalBytesToDownload { get; init; }
    public long TotalBytesToProcess { get; init; }
    public string StatusMessage { get; init; }
}
