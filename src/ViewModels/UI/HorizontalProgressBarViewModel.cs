/*
 * Drives a download progress panel with an overall bar, a per-stage bar, status and detail text,
 * file counts and a slow-speed warning. The constructor takes the progress service from
 * DownloadStateManager.Instance and calls SetupReactiveSubscriptions, which subscribes to five
 * streams of that service and returns the handles that Dispose later releases. The combined and
 * per-stage progress streams are sampled every 100 ms, and all five streams are moved to
 * RxApp.MainThreadScheduler before any property is set. Updates pass only while a download is
 * active. The IsDownloadActive stream shows the panel when a run starts and clears every field
 * when it ends. In design mode the constructor fills sample values and subscribes to nothing.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Avalonia;
using GameLauncher.Localization;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Models;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using System.Collections.Generic;
using Avalonia.Controls;

namespace GameLauncher.ViewModels.UI;

public class HorizontalProgressBarViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Stays null in design mode or when the singleton lookup throws, and
    /// SetupReactiveSubscriptions then returns no subscriptions.
    /// </summary>
    private readonly IDownloadProgressService? _progressService;
    /// <summary>
    /// Built from a factory with an empty builder, so no providers are registered and logged errors
    /// are not written anywhere.
    /// </summary>
    private readonly ILogger<HorizontalProgressBarViewModel>? _logger;
    /// <summary>
    /// Holds the handles returned by SetupReactiveSubscriptions. It is never assigned in design
    /// mode, so it stays null there.
    /// </summary>
    private readonly IDisposable[] _subscriptions;

    // ==================== PROPERTIES ====================
    
    // Visibility
    private bool _isVisible;
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// Has no change notification and is read only when a download starts (see the isActive
    /// branch). When it is false, a new run leaves the panel hidden, but a panel that is already
    /// showing is not hidden.
    /// </summary>
    public bool IsActive { get; set; } = true; 

    // Overall Progress
    private float _overallProgressValue;
    public float OverallProgressValue
    {
        get => _overallProgressValue;
        set => this.RaiseAndSetIfChanged(ref _overallProgressValue, value);
    }

    private bool _overallProgressBarVisible;
    public bool OverallProgressBarVisible
    {
        get => _overallProgressBarVisible;
        set => this.RaiseAndSetIfChanged(ref _overallProgressBarVisible, value);
    }

    private string _overallProgressText = "0%";
    public string OverallProgressText
    {
        get => _overallProgressText;
        set => this.RaiseAndSetIfChanged(ref _overallProgressText, value);
    }

    // Single Process Progress
    private float _singleProcessProgressValue;
    public float SingleProcessProgressValue
    {
        get => _singleProcessProgressValue;
        set => this.RaiseAndSetIfChanged(ref _singleProcessProgressValue, value);
    }

    private bool _singleProcessProgressBarVisible;
    public bool SingleProcessProgressBarVisible
    {
        get => _singleProcessProgressBarVisible;
        set => this.RaiseAndSetIfChanged(ref _singleProcessProgressBarVisible, value);
    }

    // Status Texts
    private string _statusText = "";
    public string StatusText
    {
        get => _statusText;
        set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    private bool _statusTextVisible;
    public bool StatusTextVisible
    {
        get => _statusTextVisible;
        set => this.RaiseAndSetIfChanged(ref _statusTextVisible, value);
    }

    private string _progressTextDetail = "";
    public string ProgressTextDetail
    {
        get => _progressTextDetail;
        set => this.RaiseAndSetIfChanged(ref _progressTextDetail, value);
    }

    private bool _progressTextDetailVisible;
    public bool ProgressTextDetailVisible
    {
        get => _progressTextDetailVisible;
        set => this.RaiseAndSetIfChanged(ref _progressTextDetailVisible, value);
    }

    // Slow Download Warning
    private bool _isSlowDownloadWarningVisible;
    public bool IsSlowDownloadWarningVisible
    {
        get => _isSlowDownloadWarningVisible;
        set => this.RaiseAndSetIfChanged(ref _isSlowDownloadWarningVisible, value);
    }

    private string _slowDownloadWarningTooltip = "";
    public string SlowDownloadWarningTooltip
    {
        get => _slowDownloadWarningTooltip;
        set => this.RaiseAndSetIfChanged(ref _slowDownloadWarningTooltip, value);
    }

    // File Counts
    private string _filesDownloadedCount = "";
    public string FilesDownloadedCount
    {
        get => _filesDownloadedCount;
        set => this.RaiseAndSetIfChanged(ref _filesDownloadedCount, value);
    }

    private bool _filesDownloadedCountVisible;
    public bool FilesDownloadedCountVisible
    {
        get => _filesDownloadedCountVisible;
        set => this.RaiseAndSetIfChanged(ref _filesDownloadedCountVisible, value);
    }

    private string _filesProcessedCount = "";
    public string FilesProcessedCount
    {
        get => _filesProcessedCount;
        set => this.RaiseAndSetIfChanged(ref _filesProcessedCount, value);
    }

    private bool _filesProcessedCountVisible;
    public bool FilesProcessedCountVisible
    {
        get => _filesProcessedCountVisible;
        set => this.RaiseAndSetIfChanged(ref _filesProcessedCountVisible, value);
    }

    private bool _fileCountsVisible;
    public bool FileCountsVisible
    {
        get => _fileCountsVisible;
        set => this.RaiseAndSetIfChanged(ref _fileCountsVisible, value);
    }

    // Misc
    public bool PreserveStatusText { get; set; }

    private CornerRadius _overallCornerRadius = new CornerRadius(10);
    public CornerRadius OverallCornerRadius
    {
        get => _overallCornerRadius;
        set => this.RaiseAndSetIfChanged(ref _overallCornerRadius, value);
    }

    private CornerRadius _singleProcessCornerRadius = new CornerRadius(7);
    public CornerRadius SingleProcessCornerRadius
    {
        get => _singleProcessCornerRadius;
        set => this.RaiseAndSetIfChanged(ref _singleProcessCornerRadius, value);
    }
    
    // ==================== CONSTANTS ====================
    private const double SlowDownloadWarningThresholdBytesPerSecond = 1 * 1024 * 1024; // 1 MBps

    // ==================== CONSTRUCTORS ====================

    public HorizontalProgressBarViewModel()
    {
        // Design-time sample data
        if (Design.IsDesignMode)
        {
            // Sample values let the designer preview show both bars, the texts and the counts. The
            // return skips the service lookup, so nothing is subscribed.
            IsVisible = true;
            OverallProgressBarVisible = true;
            SingleProcessProgressBarVisible = true;
            OverallProgressValue = 73f;
            SingleProcessProgressValue = 45f;
            OverallProgressText = "73%";
            StatusText = "Checking file: textures.zip";
            StatusTextVisible = true;
            ProgressTextDetail = "0.04/0.09 GB (@35.44 MB/s)";
            ProgressTextDetailVisible = true;
            FilesDownloadedCount = "4 / 6 files downloaded";
            FilesProcessedCount = "96 / 140 files processed";
            FilesDownloadedCountVisible = true;
            FilesProcessedCountVisible = true;
            FileCountsVisible = true;
            return;
        }

        // _subscriptions is set to an empty array before the try block, so it is non-null even if
        // the lookup below throws.
        IsVisible = false;
        _subscriptions = Array.Empty<IDisposable>();

        try
        {
            // An exception here is caught below and leaves the view model hidden, with no
            // subscriptions.
            _progressService = DownloadStateManager.Instance.ProgressService;
            
            var loggerFactory = LoggerFactory.Create(builder =>
            {
                // Logging is optional - just don't log if not configured
            });
            _logger = loggerFactory.CreateLogger<HorizontalProgressBarViewModel>();

            // This must run after _progressService is assigned, because SetupReactiveSubscriptions
            // reads that field and returns an empty array when it is null.
            _subscriptions = SetupReactiveSubscriptions();
        }
        catch (Exception ex)
        {
            // If the exception is thrown before the logger is created, _logger is still null and
            // nothing is logged.
            _logger?.LogError(ex, "Failed to initialize HorizontalProgressBarViewModel");
        }
    }

    // ==================== HELPER METHODS ====================

    private static string BytesToGB(long bytes)
    {
        // Divides by 1,073,741,824. For example, 1,610,612,736 bytes gives 1.5, formatted as
        // "1.50" using the current culture's decimal separator.
        double gb = bytes / (1024.0 * 1024.0 * 1024.0);
        return $"{gb:F2}";
    }

    private static string BytesToMBps(double bytesPerSecond)
    {
        // Divides by 1,048,576. For example, 2,621,440 bytes per second gives "2.50".
        double mbPerSecond = bytesPerSecond / (1024.0 * 1024.0);
        return $"{mbPerSecond:F2}";
    }

    private IDisposable[] SetupReactiveSubscriptions()
    {
        // With no service the panel is never shown, because only the IsDownloadActive subscription
        // sets IsVisible to true.
        if (_progressService == null)
            return Array.Empty<IDisposable>();

        // Each subscription is added as soon as it is made. If a later Subscribe throws, the catch
        // below still lets the earlier handles be returned.
        List<IDisposable> disposables = new();

        try
        {
            // Subscribe to CombinedProgress
            var combinedProgressSub = _progressService.CombinedProgress
                .Sample(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(_ => _progressService.HasActiveDownload)
                .Subscribe(combinedProgress =>
                {
                    // Sample passes on the latest value every 100 ms, and a value that arrives
                    // after the run has ended is dropped. F0 rounds, so 99.6 shows as "100%".
                    OverallProgressValue = (float)combinedProgress;
                    OverallProgressText = $"{combinedProgress:F0}%";
                },
                ex => _logger?.LogError(ex, "Error in CombinedProgress subscription"));

            disposables.Add(combinedProgressSub);

            // Subscribe to ProgressUpdates
            var progressUpdatesSub = _progressService.ProgressUpdates
                .Where(p => p != null)
                .CombineLatest(_progressService.IsDownloadActive, (progress, isActive) => new { progress, isActive })
                .Where(x => x.isActive)
                .Select(x => x.progress)
                .Sample(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(_ => _progressService.HasActiveDownload)
                .Subscribe(progress =>
                {
                    // Before this point, null updates are dropped. CombineLatest pairs each update
                    // with the latest active flag, so nothing passes until IsDownloadActive has
                    // emitted. Only active pairs are kept, and after sampling HasActiveDownload is
                    // checked again on the UI thread.
                    SingleProcessProgressValue = (float)progress.DownloadProgress;

                    string statusText;
                    // MeasuringSize and DownloadingFiles share one label. Any stage not listed
                    // falls back to the update's own StatusMessage.
                    switch (progress.CurrentStage)
                    {
                        case DownloadStage.AnalyzingFiles:
                            statusText = "Analyzing files...";
                            break;
                        case DownloadStage.MeasuringSize:
                        case DownloadStage.DownloadingFiles:
                            statusText = "Downloading files...";
                            break;
                        case DownloadStage.FinalVerification:
                            statusText = "Verifying files...";
                            break;
                        default:
                            statusText = progress.StatusMessage;
                            break;
                    }

                    StatusText = statusText;

                    string detailText;
                    switch (progress.CurrentStage)
                    {
                        case DownloadStage.AnalyzingFiles:
                            detailText = $"Analyzed: {progress.FilesAnalyzed}/{progress.TotalFilesToAnalyze}";
                            break;
                        case DownloadStage.MeasuringSize:
                        case DownloadStage.DownloadingFiles:
                            // For example, 536,870,912 of 1,073,741,824 bytes at 36,700,160 B/s
                            // reads "0.50/1.00 GB (@35.00 MB/s)".
                            detailText = $"{BytesToGB(progress.DownloadedBytes)}/{BytesToGB(progress.TotalDownloadBytes)} GB (@{BytesToMBps(progress.DownloadSpeed)} MB/s)";
                            break;
                        case DownloadStage.FinalVerification:
                            detailText = "Verifying...";
                            break;
                        default:
                            detailText = "";
                            break;
                    }

                    ProgressTextDetail = detailText;
                    // Stages not listed produce an empty detail string, which hides the line.
                    ProgressTextDetailVisible = !string.IsNullOrEmpty(detailText);

                    // Slow download warning logic
                    bool isDownloadingStage = progress.CurrentStage == DownloadStage.MeasuringSize ||
                                              progress.CurrentStage == DownloadStage.DownloadingFiles;
                    // The threshold is 1,048,576 B/s, so 819,200 B/s shows the warning. A speed of
                    // 0 does not, which keeps an unmeasured or stalled speed from raising it.
                    bool isSlowDownload = progress.DownloadSpeed > 0 && progress.DownloadSpeed < SlowDownloadWarningThresholdBytesPerSecond;

                    IsSlowDownloadWarningVisible = isDownloadingStage && isSlowDownload;

                    // The tooltip is rebuilt only while the warning is showing. When the warning
                    // is hidden, the old text stays but is not displayed.
                    if (IsSlowDownloadWarningVisible)
                    {
                        var tooltipLines = DesktopLocalization.Get(
                            DesktopLocalizationID.Desktop_Tooltip_SlowDownloadWarning,
                            BytesToMBps(progress.DownloadSpeed));
                        
                        // The limit is converted with a decimal divisor of 1,000,000, while speeds
                        // elsewhere use 1,048,576. The "0.##" format drops trailing zeros, so
                        // 2,500,000 shows as "2.5" and 3,000,000 as "3".
                        var bandwidthLimit = PatchParameters.MaxBandwidthBytesPerSecond;
                        if (bandwidthLimit > 0)
                        {
                            double mbPerSecond = bandwidthLimit / 1_000_000.0;
                            tooltipLines += "\n\n⚠ Speed limit active: " + mbPerSecond.ToString("0.##") + " MB/s";
                        }
                        
                        SlowDownloadWarningTooltip = tooltipLines;
                    }
                },
                ex => _logger?.LogError(ex, "Error in ProgressUpdates subscription"));

            disposables.Add(progressUpdatesSub);

            // Subscribe to FilesDownloadedUpdates
            var filesDownloadedSub = _progressService.FilesDownloadedUpdates
                .Where(f => f != null)
                .CombineLatest(_progressService.IsDownloadActive, (filesCount, isActive) => new { filesCount, isActive })
                .Where(x => x.isActive)
                .Select(x => x.filesCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(filesCount =>
                {
                    // File count updates are not sampled and are not checked against
                    // HasActiveDownload. Every update that passes the active gate is applied, and
                    // it also reveals the shared count block.
                    FilesDownloadedCount = $"{filesCount.CurrentCount} / {filesCount.TotalCount} files downloaded";
                    FilesDownloadedCountVisible = true;
                    FileCountsVisible = true;
                },
                ex => _logger?.LogError(ex, "Error in FilesDownloadedUpdates subscription"));

            disposables.Add(filesDownloadedSub);

            // Subscribe to FilesProcessedUpdates
            var filesProcessedSub = _progressService.FilesProcessedUpdates
                .Where(f => f != null)
                .CombineLatest(_progressService.IsDownloadActive, (filesCount, isActive) => new { filesCount, isActive })
                .Where(x => x.isActive)
                .Select(x => x.filesCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(filesCount =>
                {
                    FilesProcessedCount = $"{filesCount.CurrentCount} / {filesCount.TotalCount} files processed";
                    FilesProcessedCountVisible = true;
                    FileCountsVisible = true;
                },
                ex => _logger?.LogError(ex, "Error in FilesProcessedUpdates subscription"));

            disposables.Add(filesProcessedSub);

            // Subscribe to IsDownloadActive
            var isDownloadActiveSub = _progressService.IsDownloadActive
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isActive =>
                {
                    // DistinctUntilChanged stops a repeated value from showing the panel or
                    // resetting the fields again.
                    if (isActive)
                    {
                        if (!IsActive) return;
                        
                        IsVisible = true;
                        OverallProgressBarVisible = true;
                        SingleProcessProgressBarVisible = true;
                        StatusTextVisible = true;
                    }
                    else
                    {
                        // When PreserveStatusText is set, the last status line and the outer panel
                        // stay visible after a run ends, while the bars, details and counts below
                        // are still cleared.
                        if (!PreserveStatusText)
                        {
                            StatusTextVisible = false;
                            StatusText = "";
                            IsVisible = false;
                        }
                        
                        // The reset makes the next run start from 0% and hidden counts instead of
                        // showing the previous run's values until fresh updates arrive.
                        OverallProgressValue = 0;
                        SingleProcessProgressValue = 0;
                        OverallProgressText = "0%";
                        OverallProgressBarVisible = false;
                        SingleProcessProgressBarVisible = false;
                        ProgressTextDetail = "";
                        ProgressTextDetailVisible = false;
                        IsSlowDownloadWarningVisible = false;
                        FilesDownloadedCount = "";
                        FilesProcessedCount = "";
                        FilesDownloadedCountVisible = false;
                        FilesProcessedCountVisible = false;
                        FileCountsVisible = false;
                    }
                },
                ex => _logger?.LogError(ex, "Error in IsDownloadActive subscription"));

            disposables.Add(isDownloadActiveSub);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to setup reactive subscriptions");
        }

        return disposables.ToArray();
    }

    // ==================== DISPOSAL ====================

    public void Dispose()
    {
        // The null check covers design mode, where the constructor returns before _subscriptions
        // is assigned.
        if (_subscriptions != null)
        {
            foreach (var sub in _subscriptions)
            {
                sub?.Dispose();
            }
        }
    }
}
