/*
 * Builds the launcher window and acts as the hub between its parts. The constructor creates the
 * view models, managers and services, hands most of them this window so they can reach its
 * controls and view models, and wires their events to UI updates. Apps load when the window opens
 * and on each refresh click, with the library loaded before the selection service picks an app.
 * Fetched news fills the slideshow, both alert areas, up to three sub-news cards and the
 * navigation links. Optimized mode minimizes the window, and leaving it restores and activates it.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.News;
using GameLauncher.Services.App;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Dlc;
using GameLauncher.Services.Environment;
using GameLauncher.Services.Launcher;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.News;
using GameLauncher.Services.Patching;
using GameLauncher.Services.UI;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.ViewModels.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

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
    /// <summary>
    /// Same object as ProgressIndicatorVM, so the status text and the progress bar share one view
    /// model.
    /// </summary>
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
    public IAppSelectionService AppSelectionService { get; }
    public IDlcService DlcService { get; } = new DlcService();
    public INewsService _newsService;

    public AppInfo CurrentApp => GameLibraryService?.CurrentApp;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = ViewModel;
        LeftPanelContainer.DataContext = LeftPanelVM;

        // Created first because the environment and launch managers take it in their constructors.
        GameLibraryService = new AppLibraryManager();
        GameLibraryService.SetMainWindow(this);
        GameEnvironmentService = new AppEnvironmentManager(this, GameLibraryService);
        GameEnvironmentService.SetMainWindow(this, ViewModel);
        LauncherUIService = new LauncherUIService(this);
        LauncherConfigService = new LauncherConfigurationService();
        VersionDisplayService = new VersionDisplayService(this);
        AppVisualsService = new AppVisualsService(this);
        AppSelectionService = new AppSelectionService(this);
        // Each GameSelected event reloads the left panel's DLC section for the selected app, using
        // the shared DlcService.
        AppSelectionService.GameSelected += async (_, appInfo) => await LeftPanelContainer.DlcSection.LoadAsync(appInfo, DlcService);
        GameStatusManager = new AppStatusManager(this);
        PatchingService = new PatchingService(this);
        GameLaunchManager = new AppLaunchManager(new AppExecutionService(), this, GameLibraryService);
        GameLaunchManager.SetMainWindow(this, ViewModel);
        // Falls back to a no-op logger when App.ServiceProvider is null or has no logger
        // registered for NewsUrlService.
        _newsService = new NewsService(new NewsUrlService(
            App.ServiceProvider?.GetService<ILogger<NewsUrlService>>() ?? NullLogger<NewsUrlService>.Instance, LauncherConfigService));
        _newsService.NewsFetched += (_, news) => ShowNews(news);
        // The environment selector's DataContext must be an EnvironmentSelectorViewModel; any
        // other type makes this cast throw when a status arrives.
        _newsService.ServerStatusChanged += (_, isOnline) =>
            ((EnvironmentSelectorViewModel)LeftPanelContainer.EnvironmentSelector.DataContext).UpdateServerStatus(isOnline);
        NavigationService.Initialize(ViewModel);
        TopNavigation.SocialMediaLinks.SetMainWindow(this);
        TopNavigation.RefreshButton.RefreshClicked += async (_, _) => await LoadAppsAsync();
        // The first load runs once the window has opened, not during construction.
        Opened += async (_, _) => await LoadAppsAsync();
    }

    /// <summary>
    /// Loads the launcher's apps and selects one: the current app again on a refresh, else the first.
    /// </summary>
    public async Task LoadAppsAsync()
    {
        await GameLibraryService.LoadGamesInfoAsync();
        await AppSelectionService.AutoSelectGameAsync(GameLibraryService);
    }

    /// <summary>
    /// The fetched news: the slideshow, the alerts (critical ones in the top bar), the first sub
    /// news below, and the launcher links that came with them.
    /// </summary>
    private void ShowNews(NewsContent news)
    {
        NewsSlideshow.ViewModel.SetNews(news.News);
        // Alerts are split by type: non-critical ones go to the alert notification and critical
        // ones to the navigation bar.
        AlertNotification.ViewModel.SetAlerts(news.Alerts.Where(a => a.AlertType != AlertType.CRITICAL));
        NavBarNewsAlert.ViewModel.SetAlerts(news.Alerts.Where(a => a.AlertType == AlertType.CRITICAL));
        // Cleared first so each fetch replaces the cards instead of adding to them.
        Content_Inferior.Children.Clear();
        // Fewer than three sub news give fewer cards, and none leaves the area empty.
        foreach (var subNews in news.SubNews.Take(3))
        {
            var card = new Button
            {
                Width = 250,
                Classes = { "GlassButtonStyle" },
                Padding = new Thickness(12, 8),
                Content = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = subNews.Title, FontWeight = Avalonia.Media.FontWeight.Bold, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                        new TextBlock { Text = subNews.Summary, FontSize = 12, TextWrapping = Avalonia.Media.TextWrapping.Wrap }
                    }
                }
            };
            // Each card's handler captures its own subNews, since a foreach variable is fresh on
            // each iteration.
            card.Click += (_, _) => NavigationService.Instance.NavigateToNewsDetail(subNews);
            Content_Inferior.Children.Add(card);
        }
        TopNavigation.RefreshNavigationLinks(LauncherConfigService);
    }

    private void Home_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);
    }

    private void Downloads_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        NavigationService.Instance.NavigateTo(NavigationPage.Downloads);
    }

    /// <summary>
    /// While a game runs the launcher gets out of the way: the window is minimized.
    /// </summary>
    public void EnterOptimizedMode()
    {
        // Minimizing is all that optimized mode does; nothing else is paused or released here.
        WindowState = WindowState.Minimized;
    }

    public void ExitOptimizedMode()
    {
        WindowState = WindowState.Normal;
        // Activate also brings the restored window to the foreground and gives it focus.
        Activate();
    }
}
