using System.Linq;
using Avalonia.Headless.XUnit;
using GameLauncher.Models.Dlc;
using GameLauncher.ViewModels.Windows;
using Xunit;

namespace GameLauncher.Tests;

public class DlcTests
{
    private static string MapPackFolder => Path.Combine(TestApp.InstallFolder(), "Maps", "MapPack");

    /// <summary>
    /// The DLC manager as its window sets it up, answering confirmations and folder choices with
    /// the given replies, and the questions asked.
    /// </summary>
    private static async Task<(DlcManagerWindowViewModel Manager, List<string> Asked)> OpenManager(MainWindow window, bool confirm = true, string folder = null)
    {
        var asked = new List<string>();
        var manager = new DlcManagerWindowViewModel(window.CurrentApp, window.DlcService);
        manager.ConfirmInteraction.RegisterHandler(context => { asked.Add(context.Input); context.SetOutput(confirm); });
        manager.ShowFolderPicker.RegisterHandler(context => { asked.Add("folder"); context.SetOutput(folder); });
        await manager.LoadDlcAsync();
        return (manager, asked);
    }

    private static DlcInfo Item(DlcManagerWindowViewModel manager, string title) => manager.DlcItems.Single(d => d.Dlc.Title == title);

    [AvaloniaFact]
    public async Task The_left_panel_shows_the_games_dlc_and_their_count()
    {
        var window = await TestApp.Restart();
        var section = window.LeftPanelContainer.DlcSection.ViewModel;

        TestApp.WaitFor(() => section.HasDlc);
        Assert.Equal("2", section.DlcCountBadge);
        Assert.Equal(new[] { "Map Pack", "Soundtrack" }, section.VisibleDlcItems.Select(d => d.Dlc.Title));
        Assert.True(section.VisibleDlcItems[1].HasInteractionUrl);
    }

    [AvaloniaFact]
    public async Task Enabling_a_subfolder_dlc_installs_it_in_the_game_disabling_removes_it_and_the_state_is_kept()
    {
        var window = await TestApp.Restart();
        var (manager, asked) = await OpenManager(window);
        var mapPack = Item(manager, "Map Pack");

        mapPack.IsEnabled = true;
        TestApp.WaitFor(() => mapPack.IsInstalled);

        Assert.Equal("Sample Game map: desert\n", File.ReadAllText(Path.Combine(MapPackFolder, "desert.map")));
        Assert.Equal("Do you want to download and install 'Map Pack'?", Assert.Single(asked));
        var (reopened, _) = await OpenManager(window);
        Assert.True(Item(reopened, "Map Pack").IsInstalled && Item(reopened, "Map Pack").IsEnabled);

        mapPack.IsEnabled = false;
        TestApp.WaitFor(() => !mapPack.IsInstalled);

        Assert.StartsWith("Do you want to uninstall 'Map Pack'?", asked[1]);
        Assert.False(Directory.Exists(MapPackFolder));
        (reopened, _) = await OpenManager(window);
        Assert.False(Item(reopened, "Map Pack").IsInstalled);
    }

    [AvaloniaFact]
    public async Task Enabling_an_independent_dlc_installs_it_in_the_chosen_folder()
    {
        var window = await TestApp.Restart();
        string chosen = Path.Combine(TestApp.Root, "chosen-" + Guid.NewGuid().ToString("N"));
        var (manager, asked) = await OpenManager(window, folder: chosen);
        var soundtrack = Item(manager, "Soundtrack");

        soundtrack.IsEnabled = true;
        TestApp.WaitFor(() => soundtrack.IsInstalled);

        Assert.Equal(new[] { "Do you want to download and install 'Soundtrack'?", "folder" }, asked);
        Assert.True(File.Exists(Path.Combine(chosen, "soundtrack", "track01.txt")));
    }

    [AvaloniaFact]
    public async Task Declining_the_confirmation_puts_the_toggle_back()
    {
        var window = await TestApp.Restart();
        var (manager, asked) = await OpenManager(window, confirm: false);
        var mapPack = Item(manager, "Map Pack");

        mapPack.IsEnabled = true;

        TestApp.WaitFor(() => asked.Count == 1 && !mapPack.IsEnabled);
        Assert.False(mapPack.IsInstalled);
        Assert.False(Directory.Exists(MapPackFolder));
    }
}
