namespace GameLauncherCore
{
    public class VersionInfo { public string Version { get; set; } public string BaseDownloadURL { get; set; } }
    public static class PatchParameters { public static long MaxBandwidthBytesPerSecond; }
    public static class PatchUtils
    {
        public static VersionInfo DeserializeXMLToVersionInfo(string xml) => null;
        public static VersionInfo GetVersionInfoFromPath(string path) => null;
        public static void SerializeVersionInfoToXML(VersionInfo versionInfo, string path) { }
    }
}
namespace GameLauncherCore.DownloadMonitor.Models
{
    public enum DownloadStage { AnalyzingFiles, MeasuringSize, DownloadingFiles, ProcessingFiles, FinalVerification }
    public class DownloadSession { }
    public class FileProgress { }
    public class DownloadMonitorProgress
    {
        public DownloadStage CurrentStage { get; } public TimeSpan ElapsedTime { get; } public TimeSpan EstimatedTimeRemaining { get; }
        public double DownloadProgressPercentage { get; } public double DownloadSpeed { get; } public double OverallProgressPercentage { get; }
        public double ProcessingProgressPercentage { get; } public int FilesAnalyzed { get; } public int TotalFilesToAnalyze { get; }
        public long BytesDownloaded { get; } public long BytesProcessed { get; } public long TotalBytesToDownload { get; } public long TotalBytesToProcess { get; }
        public string StatusMessage { get; }
    }
}
namespace GameLauncherCore.DownloadMonitor.Services
{
    using GameLauncherCore.DownloadMonitor.Models;
    public class DownloadManager
    {
        public DownloadManager(Action<string> log, int maxConcurrent) { }
        public Task<DownloadSession> StartDownloadFromVersionInfoAsync(string gameId, string gameName, string installDirectory, VersionInfo versionInfo, string checksumCachePath, CancellationToken cancellationToken) => Task.FromResult(new DownloadSession());
        public Task PauseAsync() => Task.CompletedTask; public Task ResumeAsync() => Task.CompletedTask; public Task CancelAsync() => Task.CompletedTask;
        public DownloadMonitorProgress GetProgress() => new(); public bool IsDownloadActive => false; public bool IsPaused => false;
#pragma warning disable CS0067
        public event EventHandler<DownloadMonitorProgress> ProgressChanged; public event EventHandler<DownloadStage> StageChanged;
        public event EventHandler<FileProgress> CurrentDownloadFileChanged; public event EventHandler<FileProgress> CurrentProcessingFileChanged;
        public event EventHandler<(int currentCount, int totalCount)> FilesAnalyzedCountChanged, FilesDownloadedCountChanged, FilesProcessedCountChanged;
        public event EventHandler<DownloadSession> DownloadCompleted; public event EventHandler<Exception> DownloadFailed;
    }
}
