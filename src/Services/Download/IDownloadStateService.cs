/*
 * Contract for one current download at a time: a caller starts a queue item, then pause, resume
 * and cancel take no item and act on the current one. Each transition and progress step is
 * reported through an event carrying the affected item.
 */
using System;
using System.Threading.Tasks;
using GameLauncher.Services.Monitor;
using GameLauncher.Models.Downloads;

namespace GameLauncher.Services.Download;

public interface IDownloadStateService
{
    event EventHandler<DownloadQueueItem> DownloadStateChanged;
    event EventHandler<DownloadQueueItem> DownloadStarted;
    event EventHandler<DownloadQueueItem> DownloadCompleted;
    event EventHandler<DownloadQueueItem> DownloadFailed;
    event EventHandler<DownloadQueueItem> DownloadCancelled;
    event EventHandler<DownloadQueueItem> DownloadProgressUpdated;

    /// <summary>
    /// Finer progress detail and file counts travel on their own argument types rather than on the
    /// queue item.
    /// </summary>
    event EventHandler<DownloadProgressEventArgs> DetailedProgressUpdated;
    event EventHandler<FilesCountEventArgs> FilesDownloadedUpdated;
    event EventHandler<FilesCountEventArgs> FilesProcessedUpdated;

    DownloadQueueItem CurrentDownload { get; }
    bool HasActiveDownload { get; }

    Task StartDownloadAsync(DownloadQueueItem queueItem);
    Task PauseCurrentDownloadAsync();
    Task ResumeCurrentDownloadAsync();
    Task CancelCurrentDownloadAsync();

    void UpdateProgress(DownloadQueueItem queueItem, double progress, string statusMessage);
    void MarkAsCompleted(DownloadQueueItem queueItem);
    void MarkAsFailed(DownloadQueueItem queueItem, string errorMessage);
}
