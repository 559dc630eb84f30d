/*
 * Drives the shared main window's top-bar buttons and checks which page and panels are visible
 * after each switch. The first test starts a slowed install so that the Downloads page has a
 * running transfer to show. It then cancels the transfer before going back home. The second test
 * opens the library, picks the second card, and checks that the app is selected and the main page
 * is shown again.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

namespace GameLauncher.Tests;

public class NavigationTests
{
    /// <summary>
    /// Raises the routed Click event straight on the button, so its handlers run without pointer
    /// input or hit testing.
    /// </summary>
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task The_top_bar_switches_between_the_library_the_downloads_and_the_main_page()
    {
        var window = await TestApp.Restart();

        Click(window.LibraryControl.LibraryButton);
        Assert.True(window.GameLibraryPage.IsVisible && window.LibraryControl.IsSelected);
        Assert.False(window.LeftPanelContainer.IsVisible || window.RightPanelContainer.IsVisible || window.BottomGlassPanel.IsVisible);

        // Adds 20 ms after every 4096-byte chunk the server sends, so the download is still
        // running when the Downloads page is checked; the finally block sets it back to 0 so later
        // tests are not slowed.
        TestApp.Backend.ChunkDelayMs = 20;
        try
        {
            Click(window.HomeButton);
            TestApp.Confirm(TestApp.OpenInstallWindow(window));
            TestApp.WaitFor(() => window.ProgressIndicatorVM.IsVisible);
            Click(window.DownloadsButton);

            Assert.True(window.DownloadsPageContent.IsVisible && window.DownloadsPageContent.CurrentDownload.IsVisible);
            Assert.Equal("Sample Game - Production", window.DownloadsPageContent.DownloadTitle.Text);
            Assert.False(window.GameLibraryPage.IsVisible || window.LibraryControl.IsSelected || window.LeftPanelContainer.IsVisible);
            // Without this, the next Restart would keep waiting for the active download to end and
            // fail after about 10 s.
            await window.PatchingService.CancelDownloadAndCleanupAsync();
        }
        finally
        {
            TestApp.Backend.ChunkDelayMs = 0;
        }

        Click(window.HomeButton);
        Assert.True(window.LeftPanelContainer.IsVisible && window.RightPanelContainer.IsVisible);
        Assert.True(window.BottomGlassPanel.IsVisible && window.PinnedSubNewsContainer.IsVisible);
        Assert.False(window.DownloadsPageContent.IsVisible || window.GameLibraryPage.IsVisible);
    }

    [AvaloniaFact]
    public async Task Picking_an_app_in_the_library_selects_it_and_returns_to_the_main_page()
    {
        var window = await TestApp.Restart();
        Click(window.LibraryControl.LibraryButton);
        // The library page is expected to hold exactly two card buttons; the second one belongs to
        // "Sample Link App".
        var cards = window.GameLibraryPage.GetLogicalDescendants().OfType<Button>().ToList();
        Assert.Equal(2, cards.Count);

        Click(cards[1]);

        // Selection finishes on the UI thread after the click, so the test runs jobs until the
        // play button reads "Open" before checking.
        TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Open");
        Assert.Equal("Sample Link App", window.CurrentApp.App.Title);
        Assert.True(window.LeftPanelContainer.IsVisible && !window.GameLibraryPage.IsVisible);
        // Every test reuses the one MainWindow, so this leaves it on the main page.
        Click(window.HomeButton);
    }
}
