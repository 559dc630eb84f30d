/*
 * Starts the app once as the program does. It checks that the main window is shown with its left,
 * top and right panels, that the play button is bound to the window's view model, that analytics
 * is set up, and that "App: Starting" was written to launcher.log in the data directory.
 */
using System.IO;
using Avalonia.Headless.XUnit;
using Xunit;

namespace GameLauncher.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void Start_opens_the_main_window_with_its_panels_and_logs_it()
    {
        // Only the first call in the run starts the app; later calls return the same window.
        var window = TestApp.MainWindow();

        Assert.True(window.IsVisible);
        Assert.NotNull(window.LeftPanelContainer.LogoImage);
        Assert.True(window.LeftPanelContainer.EnvironmentSelector.IsVisible);
        Assert.Same(window.PlayButtonVM, window.LeftPanelContainer.PlayButton.DataContext);
        Assert.True(window.TopNavigation.SocialMediaLinks.IsVisible);
        Assert.True(window.TopNavigation.RefreshButton.IsVisible);
        Assert.True(window.RightPanelContainer.IsVisible);
        Assert.NotNull(App.AnalyticsService);
        Assert.Contains("App: Starting", File.ReadAllText(Path.Combine(Models.Utility.GetDataDirectory(), "Logs", "launcher.log")));
    }
}
