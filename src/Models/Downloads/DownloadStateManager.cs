using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Services.Download;

namespace GameLauncher.Models.Downloads;

/// <summary>
/// The one download the launcher runs at a time.
/// </summary>
public class DownloadStateManager
{
    public static DownloadStateManager Instance { get; } = new();

    public AppInfo CurrentDownloadingGame { get; set; }

    public IDownloadProgressService ProgressService { get; }

    public bool HasActiveDownload()
    {
        return CurrentDownloadingGame != null;
    }

    public Task PauseCurrentDownloadAsync()
    {
        return Task.CompletedTask;
    }

    public Task ResumeCurrentDownloadAsync()
    {
        return Task.CompletedTask;
    }

    public Task CancelCurrentDownloadAsync()
    {
        return Task.CompletedTask;
    }
}
