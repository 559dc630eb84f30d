/*
 * Exposes the running download's progress, stage, file counts and active flag as observables, each
 * replaying its latest value to a new subscriber. Attach forwards a monitor's events into these
 * subjects. SetActive marks the start or end of a run.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GameLauncher.Services.Monitor;
using GameLauncherCore.DownloadMonitor.Models;

namespace GameLauncher.Services.Download;

/// <summary>
/// The running download's progress as observables, fed from DownloadMonitorService's events.
/// </summary>
public class DownloadProgressService : IDownloadProgressService
{
    /// <summary>
    /// Because BehaviorSubject keeps its last value, GetCurrentProgress and late subscribers always
    /// get one, starting from empty progress.
    /// </summary>
    private readonly BehaviorSubject<DownloadProgressEventArgs> _progress = new(new DownloadProgressEventArgs());
    /// <summary>
    /// File counts are null until a run starts or the monitor reports them.
    /// </summary>
    private readonly BehaviorSubject<FilesCountEventArgs> _filesDownloaded = new(null);
    private readonly BehaviorSubject<FilesCountEventArgs> _filesProcessed = new(null);
    private readonly BehaviorSubject<bool> _isActive = new(false);
    private readonly BehaviorSubject<DownloadStage> _stage = new(DownloadStage.AnalyzingFiles);

    public IObservable<DownloadProgressEventArgs> ProgressUpdates => _progress;
    public IObservable<FilesCountEventArgs> FilesDownloadedUpdates => _filesDownloaded;
    public IObservable<FilesCountEventArgs> FilesProcessedUpdates => _filesProcessed;
    public IObservable<bool> IsDownloadActive => _isActive;
    public IObservable<DownloadStage> CurrentStage => _stage;
    /// <summary>
    /// Maps each progress update to its overall value, and a new subscriber gets the latest one at
    /// once.
    /// </summary>
    public IObservable<double> CombinedProgress => _progress.Select(p => p.OverallProgress);
    public bool HasActiveDownload => _isActive.Value;

    public DownloadProgressEventArgs GetCurrentProgress() => _progress.Value;

    /// <summary>
    /// Each call adds handlers and none are removed, so attaching the same monitor twice forwards
    /// every event twice.
    /// </summary>
    public void Attach(DownloadMonitorService monitor)
    {
        monitor.ProgressChanged += (_, progress) => _progress.OnNext(progress);
        monitor.StageChanged += (_, stage) => _stage.OnNext(stage);
        monitor.FilesDownloadedCountChanged += (_, counts) => _filesDownloaded.OnNext(counts);
        monitor.FilesProcessedCountChanged += (_, counts) => _filesProcessed.OnNext(counts);
    }

    /// <summary>
    /// A new run starts from zero; the end of a run resets the bar.
    /// </summary>
    public void SetActive(bool active)
    {
        // Counters are reset before the flag flips, so a subscriber that reacts to true already
        // reads zeros.
        if (active)
        {
            _progress.OnNext(new DownloadProgressEventArgs());
            _filesDownloaded.OnNext(new FilesCountEventArgs());
            _filesProcessed.OnNext(new FilesCountEventArgs());
        }
        // On false only the flag changes, and the last progress and counts stay readable.
        _isActive.OnNext(active);
    }
}
