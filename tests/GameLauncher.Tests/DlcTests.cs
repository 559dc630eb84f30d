/*
 * Headless UI tests drive the DLC feature through the main window. They cover the left panel's DLC
 * section, the manager window that its Manage button opens, and the Yes/No dialog the manager
 * shows when a DLC's toggle changes. Each test restarts the app, opens the manager with
 * OpenManager, sets a DlcInfo's IsEnabled, answers the dialog with Answer, then waits on the
 * item's flags and checks the files on disk. Closing and reopening the manager checks that the
 * state outlives the window. Entries a test adds to the backend's Files are cleared in a finally
 * block.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using GameLauncher.Models.Dlc;
using GameLauncher.Views.Windows;
using Xunit;

namespace GameLauncher.Tests;

public class DlcTests
{
    /// <summary>
    /// Map Pack installs as a subfolder of the game's install folder, so the tests check its files
    /// and removal here.
    /// </summary>
    private static string MapPackFolder => Path.Combine(TestApp.InstallFolder(), "Maps", "MapPack");

    /// <summary>
    /// The DLC manager as the left panel's Manage button opens it, loaded.
    /// </summary>
    private static DlcManagerWindow OpenManager(MainWindow window)
    {
        // Manage is clicked only once the section reports DLC, and the method waits until the
        // manager is open and has loaded both DLC items (Map Pack and Soundtrack).
        TestApp.WaitFor(() => window.LeftPanelContainer.DlcSection.ViewModel.HasDlc);
        window.LeftPanelContainer.DlcSection.ManageButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        DlcManagerWindow manager = null;
        // The assignment inside the predicate captures the window found on the successful poll, so
        // it can be returned.
        TestApp.WaitFor(() => (manager = window.OwnedWindows.OfType<DlcManagerWindow>().FirstOrDefault()) != null && manager.ViewModel.DlcItems.Count == 2);
        return manager;
    }

    /// <summary>
    /// Answers the manager's confirmation dialog with Yes or No; returns its question.
    /// </summary>
    private static string Answer(DlcManagerWindow manager, bool yes)
    {
        Window dialog = null;
        // The dialog is the manager's first owned window; the lookup is polled because the dialog
        // opens only after the toggle change has been handled.
        TestApp.WaitFor(() => (dialog = manager.OwnedWindows.FirstOrDefault()) != null);
        var content = dialog.GetLogicalDescendants().ToList();
        content.OfType<Button>().Single(b => (string)b.Content == (yes ? "Yes" : "No")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The dialog's first TextBlock is taken as its question.
        return content.OfType<TextBlock>().First().Text;
    }

    /// <summary>
    /// Single throws unless exactly one item has this title.
    /// </summary>
    private static DlcInfo Item(DlcManagerWindow manager, string title) => manager.ViewModel.DlcItems.Single(d => d.Dlc.Title == title);

    [AvaloniaFact]
    public async Task The_left_panel_shows_the_games_dlc_and_their_count()
    {
        var window = await TestApp.Restart();
        var section = window.LeftPanelContainer.DlcSection.ViewModel;

        TestApp.WaitFor(() => section.HasDlc);
        Assert.Equal("2", section.DlcCountBadge);
        Assert.Equal(new[] { "Map Pack", "Soundtrack" }, section.VisibleDlcItems.Select(d => d.Dlc.Title));
        // Soundtrack, the second visible item, carries an interaction URL.
        Assert.True(section.VisibleDlcItems[1].HasInteractionUrl);
    }

    [AvaloniaFact]
    public async Task Enabling_a_subfolder_dlc_installs_it_in_the_game_disabling_removes_it_and_the_state_is_kept()
    {
        var window = await TestApp.Restart();
        var manager = OpenManager(window);
        var mapPack = Item(manager, "Map Pack");

        // Setting IsEnabled is what raises the confirmation; nothing is installed until Yes is
        // clicked.
        mapPack.IsEnabled = true;
        Assert.Equal("Do you want to download and install 'Map Pack'?", Answer(manager, true));
        TestApp.WaitFor(() => mapPack.IsInstalled);

        Assert.Equal("Sample Game map: desert\n", File.ReadAllText(Path.Combine(MapPackFolder, "desert.map")));
        manager.Close();
        manager = OpenManager(window);
        mapPack = Item(manager, "Map Pack");
        // The item comes from a newly opened manager, so installed and enabled here come from kept
        // state, not from the earlier object.
        Assert.True(mapPack.IsInstalled && mapPack.IsEnabled);

        mapPack.IsEnabled = false;
        // StartsWith because the uninstall question has more text after the DLC name.
        Assert.StartsWith("Do you want to uninstall 'Map Pack'?", Answer(manager, true));
        TestApp.WaitFor(() => !mapPack.IsInstalled);

        Assert.False(Directory.Exists(MapPackFolder));
        manager.Close();
        manager = OpenManager(window);
        Assert.False(Item(manager, "Map Pack").IsInstalled);
        manager.Close();
    }

    [AvaloniaFact]
    public async Task Enabling_an_independent_dlc_installs_it_in_the_chosen_folder()
    {
        var window = await TestApp.Restart();
        // A unique folder under the test root, so no earlier run's files can satisfy the check.
        string chosen = Path.Combine(TestApp.Root, "chosen-" + Guid.NewGuid().ToString("N"));
        var manager = OpenManager(window);
        // The headless platform has no folder picker: the test chooses the folder.
        manager.ViewModel.ShowFolderPicker.RegisterHandler(context => context.SetOutput(chosen));
        var soundtrack = Item(manager, "Soundtrack");

        soundtrack.IsEnabled = true;
        Assert.Equal("Do you want to download and install 'Soundtrack'?", Answer(manager, true));
        TestApp.WaitFor(() => soundtrack.IsInstalled);

        // The independent DLC lands in its own soundtrack subfolder of the chosen folder, not in
        // the game folder.
        Assert.True(File.Exists(Path.Combine(chosen, "soundtrack", "track01.txt")));
        manager.Close();
    }

    [AvaloniaFact]
    public async Task Declining_the_confirmation_or_a_failed_install_puts_the_toggle_back()
    {
        var window = await TestApp.Restart();
        var manager = OpenManager(window);
        var mapPack = Item(manager, "Map Pack");

        mapPack.IsEnabled = true;
        Answer(manager, false);

        // The toggle is reset asynchronously after No, so it is polled.
        TestApp.WaitFor(() => !mapPack.IsEnabled);
        Assert.False(mapPack.IsInstalled);
        Assert.False(Directory.Exists(MapPackFolder));

        // An unreadable version file, or no build to download from: the toggle goes back without
        // asking to uninstall.
        TestApp.Backend.Files["users/sample-user/Apps/1/Dlc/map-pack/1/VersionInfo.info"] = "not a version file"u8.ToArray();
        var soundtrack = Item(manager, "Soundtrack");
        // With no base URL, Soundtrack has no build to download from.
        soundtrack.BuildBaseUrl = null;
        try
        {
            foreach (var dlc in new[] { mapPack, soundtrack })
            {
                dlc.IsEnabled = true;
                Answer(manager, true);
                // The download flag must also be cleared before the next DLC is tried.
                TestApp.WaitFor(() => !dlc.IsEnabled && !dlc.IsDownloading);
                // Runs pending UI-thread work so that any uninstall dialog the reset would open
                // exists before the check.
                Dispatcher.UIThread.RunJobs();
                // No owned window means no uninstall question was asked after the failure.
                Assert.Empty(manager.OwnedWindows);
            }
        }
        finally
        {
            // Removes the unreadable version file, so later tests get the backend's usual content.
            TestApp.Backend.Files.Clear();
        }
        manager.Close();
    }
}
