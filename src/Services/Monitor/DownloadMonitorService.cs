/*
 * Runs game downloads through one DownloadManager and passes its events on to the UI. Each start
 * first cancels any running download, waits for that to finish and then makes a new cancellation
 * source. It writes the VersionInfo to an XML cache file and picks a checksum cache path, both
 * under the app-data cache folder in Apps/{gameId}[/{environmentId}], before handing off to the
 * manager. Every manager event is re-raised through Dispatcher.UIThread.Post, so handlers run
 * later on the UI thread, not inside the manager's call. Count tuples and progress snapshots are
 * turned into EventArgs objects along the way.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncherCore.DownloadMonitor.Services;
using GameLauncher.Models;
using System.IO;

namespace GameLauncher.Services.Monitor
{
    using App = GameLauncher.App;

    public class DownloadMonitorService
    {
        /// <summary>
        /// Built and subscribed once in the constructor, and shared by every download this service
        /// starts, so a new start reuses the same manager and event wiring.
        /// </summary>
        private readonly DownloadManager _downloadManager;
        /// <summary>
        /// Source of the current download's token: null before the first start and after any
        /// cancel, and replaced by each start only after the old one has been cancelled and
        /// disposed.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Each of these events is raised from a posted UI-thread callback, so subscribers can
        /// update controls directly but run after the manager's own event has returned.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> ProgressChanged;
        public event EventHandler<DownloadStage> StageChanged;
        public event EventHandler<FileProgress> CurrentDownloadFileChanged;
        public event EventHandler<FileProgress> CurrentProcessingFileChanged;
        public event EventHandler<DownloadSession> DownloadCompleted;
        public event EventHandler<Exception> DownloadFailed;
        public event EventHandler<FilesCountEventArgs> FilesAnalyzedCountChanged;
        public event EventHandler<FilesCountEventArgs> FilesDownloadedCountChanged;
        public event EventHandler<FilesCountEventArgs> FilesProcessedCountChanged;

        /// <summary>
        /// Passes LogMessage as the manager's log callback, so manager messages end up in
        /// App.LogErrorToFile. It subscribes at once so no manager event is missed.
        /// </summary>
        public DownloadMonitorService()
        {
            _downloadManager = new DownloadManager(LogMessage, 4);
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            _downloadManager.ProgressChanged += OnDownloadManagerProgressChanged;
            _downloadManager.StageChanged += OnDownloadManagerStageChanged;
            _downloadManager.CurrentDownloadFileChanged += OnDownloadManagerCurrentDownloadFileChanged;
            _downloadManager.CurrentProcessingFileChanged += OnDownloadManagerCurrentProcessingFileChanged;
            _downloadManager.FilesAnalyzedCountChanged += OnDownloadManagerFilesAnalyzedCountChanged;
            _downloadManager.FilesDownloadedCountChanged += OnDownloadManagerFilesDownloadedCountChanged;
            _downloadManager.FilesProcessedCountChanged += OnDownloadManagerFilesProcessedCountChanged;
            _downloadManager.DownloadCompleted += OnDownloadManagerCompleted;
            _downloadManager.DownloadFailed += OnDownloadManagerFailed;
        }

        /// <summary>
        /// Starts from a VersionInfo already in memory. A null or empty environmentId puts both
        /// cache files directly under the game's folder.
        /// </summary>
        public async Task<DownloadSession> StartDownloadFromVersionInfoAsync(
            string gameId,
            string gameName,
            string installDirectory,
            VersionInfo versionInfo,
            string environmentId = null)
        {
            // Must be awaited before the new source is made: CancelDownloadAsync disposes _cts and
            // sets it to null at its end, so a source created first would be cancelled and thrown
            // away.
            await CancelDownloadAsync();
            _cts = new CancellationTokenSource();

            // Cache the VersionInfo.info for session recovery
            CacheVersionInfo(gameId, environmentId, versionInfo);

            // Checksum cache path
            string checksumCachePath = GetChecksumCachePath(gameId, environmentId);

            // _cts.Token is read with no await since the new source was set, so it is this call's
            // own token.
            return await _downloadManager.StartDownloadFromVersionInfoAsync(
                gameId,
                gameName,
                installDirectory,
                versionInfo,
                checksumCachePath,
                _cts.Token);
        }

        public async Task<DownloadSession> StartDownloadFromVersionInfoUrlAsync(
            string gameId,
            string gameName,
            string installDirectory,
            string versionInfoUrl,
            string environmentId = null)
        {
            await CancelDownloadAsync();
            _cts = new CancellationTokenSource();
            // Captured before the fetch is awaited, because a CancelDownloadAsync during the fetch
            // sets _cts to null. Reading _cts.Token afterwards would then throw, while this local
            // copy still reports the cancellation.
            CancellationToken token = _cts.Token;

            // The fetch is not tied to the token, but a cancel during it still stops the download
            // below. A failed fetch or parse surfaces as an Exception naming the URL, and nothing
            // is cached in that case.
            VersionInfo versionInfo = await DownloadVersionInfoAsync(versionInfoUrl);
            if (versionInfo == null)
            {
                throw new Exception($"Failed to download or parse VersionInfo from {versionInfoUrl}");
            }

            // Cache the VersionInfo.info for session recovery
            CacheVersionInfo(gameId, environmentId, versionInfo);

            // Checksum cache path
            string checksumCachePath = GetChecksumCachePath(gameId, environmentId);

            return await _downloadManager.StartDownloadFromVersionInfoAsync(
                gameId,
                gameName,
                installDirectory,
                versionInfo,
                checksumCachePath,
                token);
        }

        /// <summary>
        /// Uses a fresh HttpClient with a 30-second timeout. An empty body gives null, and so does
        /// any exception from the request, the timeout or the XML parse, so the caller cannot tell
        /// these causes apart.
        /// </summary>
        private async Task<VersionInfo> DownloadVersionInfoAsync(string url)
        {
            try
            {
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    string xmlContent = await client.GetStringAsync(url);
                    if (string.IsNullOrEmpty(xmlContent))
                        return null;

                    return PatchUtils.DeserializeXMLToVersionInfo(xmlContent);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Logs the active and paused flags before delegating, for diagnosis. Pausing leaves _cts
        /// alone, so a later cancel still signals the running download's token.
        /// </summary>
        public async Task PauseDownloadAsync()
        {
            App.LogErrorToFile($"[DownloadMonitorService] PauseDownloadAsync() called");
            App.LogErrorToFile($"[DownloadMonitorService] IsDownloadActive: {IsDownloadActive()}");
            App.LogErrorToFile($"[DownloadMonitorService] IsPaused: {IsPaused()}");
            await _downloadManager.PauseAsync();
            App.LogErrorToFile($"[DownloadMonitorService] PauseAsync() completed");
        }

        /// <summary>
        /// Mirrors PauseDownloadAsync: logs the state, then delegates to the manager, with _cts
        /// left unchanged.
        /// </summary>
        public async Task ResumeDownloadAsync()
        {
            App.LogErrorToFile($"[DownloadMonitorService] ResumeDownloadAsync() called");
            App.LogErrorToFile($"[DownloadMonitorService] IsDownloadActive: {IsDownloadActive()}");
            App.LogErrorToFile($"[DownloadMonitorService] IsPaused: {IsPaused()}");
            await _downloadManager.ResumeAsync();
            App.LogErrorToFile($"[DownloadMonitorService] ResumeAsync() completed");
        }

        /// <summary>
        /// With no download started, _cts is null, so only the manager's CancelAsync runs. Cancel
        /// is skipped if the token is already cancelled.
        /// </summary>
        public async Task CancelDownloadAsync()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }

            await _downloadManager.CancelAsync();
            // Disposed only after the manager's cancel has finished, so the source is still there
            // while the manager reacts to its token.
            _cts?.Dispose();
            _cts = null;
        }

        /// <summary>
        /// Returns the manager's snapshot directly on the caller's thread, unlike the events, which
        /// are posted to the UI thread.
        /// </summary>
        public DownloadMonitorProgress GetCurrentProgress()
        {
            return _downloadManager.GetProgress();
        }

        public bool IsDownloadActive()
        {
            return _downloadManager.IsDownloadActive;
        }

        public bool IsPaused()
        {
            return _downloadManager.IsPaused;
        }

        /// <summary>
        /// Only disposes the current token source. It neither cancels the download nor detaches
        /// from the manager's events.
        /// </summary>
        public void Dispose()
        {
            _cts?.Dispose();
        }

        /// <summary>
        /// The args are built inside the posted lambda, so progress's properties are read when the
        /// UI thread runs it, not when the manager raised the event. Names change in the mapping,
        /// e.g. BytesDownloaded becomes DownloadedBytes and TotalBytesToProcess becomes
        /// TotalProcessBytes.
        /// </summary>
        private void OnDownloadManagerProgressChanged(object sender, DownloadMonitorProgress progress)
        {
            // Invoke event on UI thread
            Dispatcher.UIThread.Post(() =>
            {
                ProgressChanged?.Invoke(this, new DownloadProgressEventArgs
                {
                    OverallProgress = progress.OverallProgressPercentage,
                    DownloadProgress = progress.DownloadProgressPercentage,
                    ProcessingProgress = progress.ProcessingProgressPercentage,
                    DownloadSpeed = progress.DownloadSpeed,
                    ElapsedTime = progress.ElapsedTime,
                    EstimatedTimeRemaining = progress.EstimatedTimeRemaining,
                    DownloadedBytes = progress.BytesDownloaded,
                    TotalDownloadBytes = progress.TotalBytesToDownload,
                    ProcessedBytes = progress.BytesProcessed,
                    TotalProcessBytes = progress.TotalBytesToProcess,
                    FilesAnalyzed = progress.FilesAnalyzed,
                    TotalFilesToAnalyze = progress.TotalFilesToAnalyze,
                    CurrentStage = progress.CurrentStage,
                    StatusMessage = progress.StatusMessage
                });
            });
        }

        /// <summary>
        /// Same posting pattern as the other handlers: the stage value is passed through unchanged.
        /// </summary>
        private void OnDownloadManagerStageChanged(object sender, DownloadStage stage)
        {
            Dispatcher.UIThread.Post(() =>
            {
                StageChanged?.Invoke(this, stage);
            });
        }

        private void OnDownloadManagerCurrentDownloadFileChanged(object sender, FileProgress fileProgress)
        {
            Dispatcher.UIThread.Post(() =>
            {
                CurrentDownloadFileChanged?.Invoke(this, fileProgress);
            });
        }

        private void OnDownloadManagerCurrentProcessingFileChanged(object sender, FileProgress fileProgress)
        {
            Dispatcher.UIThread.Post(() =>
            {
                CurrentProcessingFileChanged?.Invoke(this, fileProgress);
            });
        }

        /// <summary>
        /// Turns the manager's (current, total) tuple into FilesCountEventArgs, e.g. (12, 40)
        /// becomes CurrentCount 12, TotalCount 40. The downloaded and processed count handlers
        /// below do the same.
        /// </summary>
        private void OnDownloadManagerFilesAnalyzedCountChanged(object sender, (int currentCount, int totalCount) counts)
        {
            Dispatcher.UIThread.Post(() =>
            {
                FilesAnalyzedCountChanged?.Invoke(this, new FilesCountEventArgs
                {
                    CurrentCount = counts.currentCount,
                    TotalCount = counts.totalCount
                });
            });
        }

        private void OnDownloadManagerFilesDownloadedCountChanged(object sender, (int currentCount, int totalCount) counts)
        {
            Dispatcher.UIThread.Post(() =>
            {
                FilesDownloadedCountChanged?.Invoke(this, new FilesCountEventArgs
                {
                    CurrentCount = counts.currentCount,
                    TotalCount = counts.totalCount
                });
            });
        }

        private void OnDownloadManagerFilesProcessedCountChanged(object sender, (int currentCount, int totalCount) counts)
        {
            Dispatcher.UIThread.Post(() =>
            {
                FilesProcessedCountChanged?.Invoke(this, new FilesCountEventArgs
                {
                    CurrentCount = counts.currentCount,
                    TotalCount = counts.totalCount
                });
            });
        }

        /// <summary>
        /// Completion and failure are posted like every other event, so their handlers also run on
        /// the UI thread.
        /// </summary>
        private void OnDownloadManagerCompleted(object sender, DownloadSession session)
        {
            Dispatcher.UIThread.Post(() =>
            {
                DownloadCompleted?.Invoke(this, session);
            });
        }

        private void OnDownloadManagerFailed(object sender, Exception exception)
        {
            Dispatcher.UIThread.Post(() =>
            {
                DownloadFailed?.Invoke(this, exception);
            });
        }

        /// <summary>
        /// Log callback handed to DownloadManager, so manager messages go to the same log file as
        /// this service's own.
        /// </summary>
        private void LogMessage(string message)
        {
            App.LogErrorToFile(message);
        }

        /// <summary>
        /// Failures are logged and swallowed so the download still starts. Because the path lookup
        /// is inside the try, a failure to create the cache folder is swallowed here too.
        /// </summary>
        private static void CacheVersionInfo(string gameId, string environmentId, VersionInfo versionInfo)
        {
            try
            {
                string path = GetVersionInfoCachePath(gameId, environmentId);
                PatchUtils.SerializeVersionInfoToXML(versionInfo, path);
                App.LogErrorToFile($"[DownloadMonitorService] Cached VersionInfo.info for game {gameId} env {environmentId}: Version={versionInfo.Version}");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[DownloadMonitorService] Warning: Could not cache VersionInfo.info for game {gameId}: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the folder as a side effect, even for callers that only read. Example: gameId
        /// "42", environmentId "7" gives &lt;cache&gt;/Apps/42/7/VersionInfo.info, while a null or
        /// "" environmentId gives &lt;cache&gt;/Apps/42/VersionInfo.info.
        /// </summary>
        public static string GetVersionInfoCachePath(string gameId, string environmentId = null)
        {
            string dir = string.IsNullOrEmpty(environmentId)
                ? Path.Combine(Models.Utility.GetAppDataCacheDirectory(), "Apps", gameId)
                : Path.Combine(Models.Utility.GetAppDataCacheDirectory(), "Apps", gameId, environmentId);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "VersionInfo.info");
        }

        /// <summary>
        /// Same folder rule as GetVersionInfoCachePath but ends in checksums.json. The start
        /// methods call it outside any try, so a folder-creation failure here reaches their caller
        /// after the VersionInfo cache attempt.
        /// </summary>
        private static string GetChecksumCachePath(string gameId, string environmentId = null)
        {
            string dir = string.IsNullOrEmpty(environmentId)
                ? Path.Combine(Models.Utility.GetAppDataCacheDirectory(), "Apps", gameId)
                : Path.Combine(Models.Utility.GetAppDataCacheDirectory(), "Apps", gameId, environmentId);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "checksums.json");
        }
    }

    /// <summary>
    /// Flat UI-side copy of one manager progress snapshot. StatusMessage starts as an empty string,
    /// not null.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public double OverallProgress { get; set; }
        public double DownloadProgress { get; set; }
        public double ProcessingProgress { get; set; }
        public double DownloadSpeed { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public TimeSpan EstimatedTimeRemaining { get; set; }
        public long DownloadedBytes { get; set; }
        public long TotalDownloadBytes { get; set; }
        public long ProcessedBytes { get; set; }
        public long TotalProcessBytes { get; set; }
        public int FilesAnalyzed { get; set; }
        public int TotalFilesToAnalyze { get; set; }
        public DownloadStage CurrentStage { get; set; }
        public string StatusMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// Current and total pair for the analyzed, downloaded and processed file counts.
    /// </summary>
    public class FilesCountEventArgs : EventArgs
    {
        public int CurrentCount { get; set; }
        public int TotalCount { get; set; }
    }
}
