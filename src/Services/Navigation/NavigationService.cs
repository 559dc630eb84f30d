/*
 * Switches the launcher's main window between the patch-and-news, library and downloads pages, and
 * overlays a news article on top. It is a process-wide singleton that Initialize creates once from
 * the main window view model; Instance throws until then. NavigateTo first calls the view model's
 * show method for the page. It then finds MainWindow through the classic desktop lifetime and sets
 * each panel's visibility, taking the main page's bottom and pinned-news panels from ThemeManager
 * settings. After that it stores the page and raises PageChanged. The news-detail pair hides and
 * restores the same bottom panels around the right panel's animated transition and leaves the
 * current page unchanged.
 */
using System;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.Models.Window;
using Avalonia.Controls.ApplicationLifetimes;

namespace GameLauncher.Services.Navigation
{
    using App = GameLauncher.App;

    public class NavigationService
    {
        /// <summary>
        /// Set once by Initialize. Later Initialize calls are ignored, even with a different view
        /// model.
        /// </summary>
        private static NavigationService _instance;
        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Starts at the enum's default (zero) value, so a first NavigateTo with that same value
        /// returns early and changes nothing.
        /// </summary>
        private NavigationPage _currentPage;

        /// <summary>
        /// Throws InvalidOperationException on any access before Initialize has run.
        /// </summary>
        public static NavigationService Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("NavigationService must be initialized first. Call Initialize() with MainWindowViewModel.");
                }
                return _instance;
            }
        }

        public NavigationPage CurrentPage => _currentPage;

        /// <summary>
        /// Raised with the new page only after _currentPage is updated, and only when the page
        /// actually changed.
        /// </summary>
        public event Action<NavigationPage> PageChanged;

        private NavigationService(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        /// <summary>
        /// A null viewModel throws ArgumentNullException only while no instance exists. Once one
        /// exists, the call does nothing.
        /// </summary>
        public static void Initialize(MainWindowViewModel viewModel)
        {
            if (_instance == null)
            {
                _instance = new NavigationService(viewModel);
            }
        }

        /// <summary>
        /// Every window control is null-checked. Without a MainWindow, the view model switch, the
        /// stored page and PageChanged all still happen.
        /// </summary>
        public void NavigateTo(NavigationPage page)
        {
            if (_currentPage == page)
            {
                return;
            }

            // Null when the app does not use a classic desktop lifetime or its main window is not
            // a MainWindow.
            var desktopLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var mainWindow = desktopLifetime?.MainWindow as MainWindow;

            switch (page)
            {
                case NavigationPage.PatchAndNews:
                    _viewModel.ShowMainContent();
                    if (mainWindow?.LeftPanelContainer?.DataContext is LeftPanelViewModel leftPanelVm)
                    {
                        leftPanelVm.IsVisible = true;
                    }
                    if (mainWindow?.RightPanelContainer?.ViewModel != null)
                    {
                        mainWindow.RightPanelContainer.ViewModel.IsVisible = true;
                    }
                    if (mainWindow?.BottomGlassPanel != null)
                    {
                        // The glass and dark bottom panels never show together, and both hide when
                        // IsShowBottomGlassPanel is false. Example: show true and glass style
                        // false shows only BottomDarkPanel.
                        mainWindow.BottomGlassPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && ThemeManager.IsBottomGlassStyle;
                    }
                    if (mainWindow?.BottomDarkPanel != null)
                    {
                        mainWindow.BottomDarkPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && !ThemeManager.IsBottomGlassStyle;
                    }
                    if (mainWindow?.PinnedSubNewsContainer != null)
                    {
                        mainWindow.PinnedSubNewsContainer.IsVisible = ThemeManager.IsPinSubNewsToBottom;
                    }
                    if (mainWindow?.DownloadsPageContent != null)
                    {
                        mainWindow.DownloadsPageContent.IsVisible = false;
                    }
                    if (mainWindow?.LibraryControl != null)
                    {
                        // Clears the library's selected look whenever another page is shown.
                        mainWindow.LibraryControl.IsSelected = false;
                    }
                    break;

                case NavigationPage.GameLibrary:
                    _viewModel.ShowGameLibrary();
                    if (mainWindow?.LeftPanelContainer?.DataContext is LeftPanelViewModel leftPanelVm2)
                    {
                        leftPanelVm2.IsVisible = false;
                    }
                    if (mainWindow?.RightPanelContainer?.ViewModel != null)
                    {
                        mainWindow.RightPanelContainer.ViewModel.IsVisible = false;
                    }
                    if (mainWindow?.BottomGlassPanel != null)
                    {
                        mainWindow.BottomGlassPanel.IsVisible = false;
                    }
                    if (mainWindow?.BottomDarkPanel != null)
                    {
                        mainWindow.BottomDarkPanel.IsVisible = false;
                    }
                    if (mainWindow?.PinnedSubNewsContainer != null)
                    {
                        mainWindow.PinnedSubNewsContainer.IsVisible = false;
                    }
                    if (mainWindow?.DownloadsPageContent != null)
                    {
                        mainWindow.DownloadsPageContent.IsVisible = false;
                    }
                    if (mainWindow?.LibraryControl != null)
                    {
                        mainWindow.LibraryControl.IsSelected = true;
                    }
                    // Clears any favorites selection so only the library entry looks selected.
                    mainWindow?.AppFavoritesSection?.ClearSelection();
                    break;

                case NavigationPage.Downloads:
                    _viewModel.ShowDownloadsPage();
                    if (mainWindow?.LeftPanelContainer?.DataContext is LeftPanelViewModel leftPanelVm3)
                    {
                        leftPanelVm3.IsVisible = false;
                    }
                    if (mainWindow?.RightPanelContainer?.ViewModel != null)
                    {
                        mainWindow.RightPanelContainer.ViewModel.IsVisible = false;
                    }
                    if (mainWindow?.BottomGlassPanel != null)
                    {
                        mainWindow.BottomGlassPanel.IsVisible = false;
                    }
                    if (mainWindow?.BottomDarkPanel != null)
                    {
                        mainWindow.BottomDarkPanel.IsVisible = false;
                    }
                    if (mainWindow?.PinnedSubNewsContainer != null)
                    {
                        mainWindow.PinnedSubNewsContainer.IsVisible = false;
                    }
                    if (mainWindow?.DownloadsPageContent != null)
                    {
                        mainWindow.DownloadsPageContent.IsVisible = true;
                    }
                    if (mainWindow?.LibraryControl != null)
                    {
                        mainWindow.LibraryControl.IsSelected = false;
                    }
                    // Runs after the content is made visible, so each visit to the downloads page
                    // reloads its data.
                    mainWindow?.DownloadsPageContent?.RefreshData();
                    break;
            }

            // A page value with no case still gets stored and announced, with no visibility
            // changes.
            _currentPage = page;
            PageChanged?.Invoke(page);
        }

        /// <summary>
        /// Being async void, callers cannot await it. The bottom panels are hidden only after the
        /// right panel's transition has finished.
        /// </summary>
        public async void NavigateToNewsDetail(Models.News.MainNews news)
        {
            var desktopLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var mainWindow = desktopLifetime?.MainWindow as MainWindow;

            if (mainWindow == null)
            {
                App.LogErrorToFile("NavigationService.NavigateToNewsDetail(): MainWindow is null");
                return;
            }

            // Without a detail view, it logs and returns before touching the right panel or the
            // bottom panels.
            if (mainWindow.NewsDetailView != null)
            {
                mainWindow.NewsDetailView.LoadNews(news);
            }
            else
            {
                App.LogErrorToFile("NavigationService.NavigateToNewsDetail(): NewsDetailView is null");
                return;
            }

            if (mainWindow.RightPanelContainer?.ViewModel != null)
            {
                await mainWindow.RightPanelContainer.ViewModel.NavigateToNewsDetailAsync();
            }

            if (mainWindow.BottomGlassPanel != null)
            {
                mainWindow.BottomGlassPanel.IsVisible = false;
            }
            if (mainWindow.BottomDarkPanel != null)
            {
                mainWindow.BottomDarkPanel.IsVisible = false;
            }
            if (mainWindow.PinnedSubNewsContainer != null)
            {
                mainWindow.PinnedSubNewsContainer.IsVisible = false;
            }
        }

        /// <summary>
        /// Every window access is null-conditional, so with no MainWindow this does nothing. It
        /// restores the same theme-based visibility as the PatchAndNews case.
        /// </summary>
        public async void NavigateBackFromNewsDetail()
        {
            var desktopLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var mainWindow = desktopLifetime?.MainWindow as MainWindow;

            if (mainWindow?.RightPanelContainer?.ViewModel != null)
            {
                await mainWindow.RightPanelContainer.ViewModel.NavigateBackFromNewsDetailAsync();
            }

            if (mainWindow?.BottomGlassPanel != null)
            {
                mainWindow.BottomGlassPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && ThemeManager.IsBottomGlassStyle;
            }
            if (mainWindow?.BottomDarkPanel != null)
            {
                mainWindow.BottomDarkPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && !ThemeManager.IsBottomGlassStyle;
            }
            if (mainWindow?.PinnedSubNewsContainer != null)
            {
                mainWindow.PinnedSubNewsContainer.IsVisible = ThemeManager.IsPinSubNewsToBottom;
            }
        }
    }
}
