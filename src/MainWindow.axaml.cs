using Avalonia.Controls;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Services.App;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Launcher;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.News;
using GameLauncher.Services.Patching;
using GameLauncher.Services.UI;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.ViewModels.UI;

namespace GameLauncher;

/// <summary>
/// The launcher's window. It creates the managers and services and hands them on; the views and
/// services reach each other through it.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindowViewModel ViewModel { get; } = new();
    public LeftPanelViewModel LeftPanelVM { get; } = new();
    public PlayButtonViewModel PlayButtonVM { get; } = new();
    public HorizontalProgressBarViewModel ProgressIndicatorVM { get; } = new();
    public HorizontalProgressBarViewModel StatusTextVM => ProgressIndicatorVM;

    public IAppLibraryManager GameLibraryService { get; }
    public IAppEnvironmentManager GameEnvironmentService { get; }
    public IAppStatusManager GameStatusManager { get; }
    public IAppLaunchManager GameLaunchManager { get; }
    public IPatchingService PatchingService { get; }
    public ILauncherUIService LauncherUIService { get; }
    public IVersionDisplayService VersionDisplayService { get; }
    public ILauncherConfigurationService LauncherConfigService { get; }
    public IAppVisualsService AppVisualsService { get; }
    public INewsService _newsService;

    public AppInfo CurrentApp => GameLibraryService?.CurrentApp;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = ViewModel;
        LeftPanelContainer.DataContext = LeftPanelVM;

        VersionDisplayService = new VersionDisplayService(this);
        AppVisualsService = new AppVisualsService(this);
        NavigationService.Initialize(ViewModel);
        TopNavigation.SocialMediaLinks.SetMainWindow(this);
    }

    /// <summary>
    /// While a game runs the launcher gets out of the way: the window is minimized.
    /// </summary>
    public void EnterOptimizedMode()
    {
        WindowState = WindowState.Minimized;
    }

    public void ExitOptimizedMode()
    {
        WindowState = WindowState.Normal;
        Activate();
    }
}
