/*
 * Stages in run order; progress code compares them by order.
 */
namespace GameLauncherCore.DownloadMonitor.Models;

public enum DownloadStage
{
    AnalyzingFiles,
    MeasuringSize,
    DownloadingFiles,
    ProcessingFiles,
    FinalVerification
}
