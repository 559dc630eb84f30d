using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncher.ViewModels.Windows;

namespace GameLauncher.Views;

/// <summary>
/// Confirms an install or update of the selected environment's build; confirming starts the
/// download, which goes on after the window has closed.
/// </summary>
public partial class InstallWindow : Window
{
    private readonly AppInfo _appInfo;
    private readonly InstallWindowViewModel _viewModel;

    public InstallWindow(AppInfo appInfo, string versionInfoUrl)
    {
        InitializeComponent();
        _appInfo = appInfo;
        var mainWindow = MainWindowOf();
        _viewModel = new InstallWindowViewModel(appInfo, versionInfoUrl, mainWindow?.GameEnvironmentService.MainAppDirectory);
        DataContext = _viewModel;
        Opened += async (_, _) => await _viewModel.LoadAsync();
    }

    private static MainWindow MainWindowOf()
    {
        return (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;
    }

    private async void ChangeFolder_Click(object sender, RoutedEventArgs e)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = "Install folder" });
        if (folders.FirstOrDefault()?.TryGetLocalPath() is { } path)
        {
            _viewModel.InstallFolder = path;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// A folder other than the default becomes the environment's install path.
    /// </summary>
    private void Install_Click(object sender, RoutedEventArgs e)
    {
        var mainWindow = MainWindowOf();
        var environments = mainWindow.GameEnvironmentService;
        var environment = environments.CurrentSelectedEnvironment;
        string folder = _viewModel.InstallFolder;
        if (folder != _appInfo.GetFullInstallPathForEnvironment(environment))
        {
            _appInfo.SetInstallPathForEnvironment(environment, folder);
        }
        environments.MainAppDirectory = folder;
        Close();
        _ = DownloadStateManager.Instance.StartDownloadAsync(_appInfo, environment, folder, _viewModel.VersionInfo);
    }
}
