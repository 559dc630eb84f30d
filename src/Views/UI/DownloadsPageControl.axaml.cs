using Avalonia.Controls;
using GameLauncher.Models.Downloads;

namespace GameLauncher.Views.UI;

/// <summary>
/// The downloads page: the running download with its progress, or that nothing is downloading.
/// </summary>
public partial class DownloadsPageControl : UserControl
{
    public DownloadsPageControl()
    {
        InitializeComponent();
    }

    public void RefreshData()
    {
        var appInfo = DownloadStateManager.Instance.CurrentDownloadingGame;
        var environment = DownloadStateManager.Instance.CurrentDownloadingEnvironment;
        DownloadTitle.Text = appInfo == null ? "" : $"{appInfo.App.Title} - {environment?.DisplayName}";
    }
}
