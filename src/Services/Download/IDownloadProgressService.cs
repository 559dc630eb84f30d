/*
 * Contract exposing download progress as observable streams: progress updates, downloaded and
 * processed file counts, activity, stage and combined progress.
 */
using GameLauncher.Services.Monitor;
using GameLauncherCore.DownloadMonitor.Models;
using System;
using System.Reactive;

namespace GameLauncher.Services.Download;

public interface IDownloadProgressService
{
    IObservable<DownloadProgressEventArgs> ProgressUpdates { get; }
    IObservable<FilesCountEventArgs> FilesDownloadedUpdates { get; }
    IObservable<FilesCountEventArgs> FilesProcessedUpdates { get; }
    IObservable<bool> IsDownloadActive { get; }
    IObservable<DownloadStage> CurrentStage { get; }
    IObservable<double> CombinedProgress { get; }
    /// <summary>
    /// Snapshot for callers that need the latest progress without subscribing to ProgressUpdates.
    /// </summary>
    DownloadProgressEventArgs GetCurrentProgress();
    bool HasActiveDownload { get; }
}
