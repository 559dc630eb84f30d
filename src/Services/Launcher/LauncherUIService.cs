using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.ViewModels.Navigation;

namespace GameLauncher.Services.Launcher;

/// <summary>
/// The loading views over the left and right panels, and the parts of the layout that depend on
/// the launcher having one app or several.
/// </summary>
public class LauncherUIService : ILauncherUIService
{
    private readonly MainWindow _mainWindow;
    private readonly LeftPanelLoadingViewModel _leftPanelLoading = new() { IsVisible = false };
    private readonly RightPanelLoadingViewModel _rightPanelLoading = new() { IsVisible = false };

    public LauncherUIService(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        mainWindow.LeftPanelLoading.DataContext = _leftPanelLoading;
        mainWindow.RightPanelLoading.DataContext = _rightPanelLoading;
    }

    public Task ShowLeftPanelLoadingAsync()
    {
        return Dispatcher.UIThread.InvokeAsync(() =>
        {
            _leftPanelLoading.IsLoading = true;
            _leftPanelLoading.IsVisible = true;
        }).GetTask();
    }

    public async Task HideLeftPanelLoadingAsync(int delayMs = 200)
    {
        await Task.Delay(delayMs);
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _leftPanelLoading.IsLoading = false;
            _leftPanelLoading.IsVisible = false;
        });
    }

    public Task ShowRightPanelLoadingAsync()
    {
        return Dispatcher.UIThread.InvokeAsync(() => _rightPanelLoading.IsVisible = true).GetTask();
    }

    public async Task HideRightPanelLoadingAsync(int delayMs = 200)
    {
        await Task.Delay(delayMs);
        await Dispatcher.UIThread.InvokeAsync(() => _rightPanelLoading.IsVisible = false);
    }

    /// <summary>
    /// The news keep their place whether the launcher has one app or several.
    /// </summary>
    public void UpdateNewsSlideshowMargin(bool singleApp)
    {
    }

    /// <summary>
    /// A single-game launcher has no library: its app list and library entry are hidden.
    /// </summary>
    public void UpdateLibraryControlsVisibility(LauncherManifestJSON manifest)
    {
        bool multiGame = manifest?.LauncherType != LauncherType.SingleGame;
        _mainWindow.AppFavoritesSection.IsVisible = multiGame;
        _mainWindow.LibraryControl.IsVisible = multiGame;
    }

    /// <summary>
    /// The sub news keep their place whether the launcher has one app or several.
    /// </summary>
    public void UpdateSubNewsMarginForSingleApp()
    {
    }
}
