using Avalonia.Controls;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using GameLauncher.ViewModels.Navigation;

namespace GameLauncher.Views.Navigation;

/// <summary>
/// The left panel: the app's logo, the environment selector, the version text, the progress and
/// the play button. Its DataContext is the window's LeftPanelViewModel.
/// </summary>
public partial class LeftPanelControl : UserControl
{
    public LeftPanelControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// "Already installed? Locate the game" shows while the selected environment is not installed.
    /// </summary>
    public void RefreshAppLinksVisibility()
    {
        if (DataContext is LeftPanelViewModel viewModel && TopLevel.GetTopLevel(this) is MainWindow mainWindow)
        {
            var environment = mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
            viewModel.AlreadyInstalledContentVisible = environment?.AppBuildId != null && !environment.IsInstalled;
        }
    }

    private async void Locate_Click(object sender, RoutedEventArgs e)
    {
        var folders = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { Title = (DataContext as LeftPanelViewModel)?.LocateTheGameText });
        await LocateGameAsync(folders.FirstOrDefault()?.TryGetLocalPath());
    }

    /// <summary>
    /// A folder that holds the game becomes the selected environment's install folder.
    /// </summary>
    public async Task LocateGameAsync(string path)
    {
        if (TopLevel.GetTopLevel(this) is MainWindow { CurrentApp: { } appInfo } mainWindow && appInfo.IsValidGameInstallation(path))
        {
            appInfo.SetInstallPathForEnvironment(mainWindow.GameEnvironmentService.CurrentSelectedEnvironment, path);
            mainWindow.GameLibraryService.SaveGamesInfo();
            await mainWindow.AppSelectionService.SelectGameAsync(appInfo);
        }
    }

    private void PrimaryExecutable_Click(object sender, RoutedEventArgs e)
    {
        (TopLevel.GetTopLevel(this) as MainWindow)?.GameEnvironmentService?.UpdateSelectedExecutable(false);
    }

    private void SecondaryExecutable_Click(object sender, RoutedEventArgs e)
    {
        (TopLevel.GetTopLevel(this) as MainWindow)?.GameEnvironmentService?.UpdateSelectedExecutable(true);
    }

    private async void PlayButton_Click(object sender, RoutedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this) is MainWindow { GameLaunchManager: not null } mainWindow)
        {
            await mainWindow.GameLaunchManager.HandlePlayButtonClickAsync();
        }
    }
}
