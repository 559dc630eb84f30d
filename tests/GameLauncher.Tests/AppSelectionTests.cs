using System.Linq;
using Avalonia.Headless.XUnit;
using GameLauncher.Domain.Apps;
using GameLauncher.Models;
using GameLauncher.Services.Monitor;
using Xunit;

namespace GameLauncher.Tests;

public class AppSelectionTests
{
    private static string GamesFile => Path.Combine(Utility.GetDataDirectory(), "games.json");

    private static void SaveEnvironmentChoice(long environmentId)
    {
        SettingsManager.Settings.LastSelectedEnvironmentPerApp[1] = environmentId;
        SettingsManager.SaveSettings();
    }

    [AvaloniaFact]
    public async Task Loading_the_apps_restores_the_environment_links_a_legacy_install_and_falls_back_to_games_json()
    {
        var window = await TestApp.Restart();
        string legacy = Path.Combine(TestApp.Root, "legacy-install");
        Directory.CreateDirectory(legacy);
        foreach (var file in new[] { "SampleGame.sh", "App_version.data" })
        {
            File.Copy(Path.Combine(TestServer.SampleData(), "users/sample-user/Apps/1/Builds/101/Files", file), Path.Combine(legacy, file), true);
        }
        File.WriteAllText(GamesFile, $$"""[{ "App": { "Id": 1, "Environments": [] }, "InstallPath": "{{legacy}}" }]""");
        SaveEnvironmentChoice(11);

        await window.LoadAppsAsync();

        var production = window.GameEnvironmentService.CurrentSelectedEnvironment;
        Assert.Equal(new[] { "Sample Game", "Sample Link App" }, window.GameLibraryService.AvailableGames.Select(g => g.App.Title));
        Assert.Equal("Production", production.Name);
        Assert.Equal(legacy, production.InstallPath);
        Assert.True(production.IsInstalled);
        Assert.Contains(legacy, File.ReadAllText(GamesFile));
        Assert.Equal("Version 1.0.0.101", window.LeftPanelVM.RegionVersionText);
        Assert.True(window.LeftPanelVM.RegionVersionTextVisible);

        SaveEnvironmentChoice(12);
        using (var unreachable = new TestServer())
        {
            TestApp.UseBackend(unreachable);
        }
        try
        {
            await window.LoadAppsAsync();
        }
        finally
        {
            TestApp.UseBackend(TestApp.Backend);
        }

        Assert.Equal(2, window.GameLibraryService.AvailableGames.Count);
        Assert.Equal("Beta", window.GameEnvironmentService.CurrentSelectedEnvironment.Name);
        Assert.Equal("Beta", window.LeftPanelContainer.EnvironmentSelector.DropdownEnvironment.SelectionBoxItem);
        Assert.False(window.LeftPanelVM.RegionVersionTextVisible);
    }

    [AvaloniaFact]
    public async Task Locating_an_existing_installation_makes_it_the_environments_install_folder()
    {
        var window = await TestApp.Restart();
        Assert.True(window.LeftPanelVM.AlreadyInstalledContentVisible);
        string located = Path.Combine(TestApp.Root, "located-install");
        Directory.CreateDirectory(located);
        File.WriteAllText(Path.Combine(located, "App_version.data"), "1.0.0.101");

        await window.LeftPanelContainer.LocateGameAsync(located);
        Assert.Null(window.GameEnvironmentService.CurrentSelectedEnvironment.InstallPath);

        File.WriteAllText(Path.Combine(located, "SampleGame.sh"), "#!/bin/sh\n");
        await window.LeftPanelContainer.LocateGameAsync(located);

        Assert.Equal(located, window.GameEnvironmentService.CurrentSelectedEnvironment.InstallPath);
        Assert.True(window.GameEnvironmentService.CurrentSelectedEnvironment.IsInstalled);
        Assert.False(window.LeftPanelVM.AlreadyInstalledContentVisible);
        Assert.Contains(located, File.ReadAllText(GamesFile));
    }

    [AvaloniaFact]
    public async Task Picking_an_environment_switches_to_it_with_its_news_and_stores_the_choice()
    {
        var window = await TestApp.Restart();

        window.LeftPanelContainer.EnvironmentSelector.DropdownEnvironment.SelectedIndex = 1;

        TestApp.WaitFor(() => window.GameEnvironmentService.MainAppVersionInfoUrl.EndsWith("/Apps/1/Builds/102/VersionInfo.info"));
        Assert.Equal("Beta", window.GameEnvironmentService.CurrentSelectedEnvironment.Name);
        Assert.Contains("\"1\": 12", File.ReadAllText(Path.Combine(Utility.GetDataDirectory(), "settings.json")));
        Assert.EndsWith(Path.Combine("Games", "1", "Beta"), window.GameEnvironmentService.MainAppDirectory);
        TestApp.WaitFor(() => window.NewsSlideshow.ViewModel.CurrentNews?.Title == "Beta 1.1 preview");
        Assert.Equal("Beta builds may be unstable", Assert.Single(window.NavBarNewsAlert.ViewModel.Alerts).Title);
        Assert.Single(window.Content_Inferior.Children);
    }

    [AvaloniaFact]
    public async Task The_installed_environments_version_text_prefers_its_cached_version_info_then_its_version_file_in_the_apps_format()
    {
        var window = await TestApp.Installed();
        var app = window.CurrentApp;
        File.WriteAllText(Path.Combine(TestApp.InstallFolder(), "App_version.data"), "1.0.0.107\n");

        await window.AppSelectionService.SelectGameAsync(app);
        Assert.Equal("Version 1.0.0.101", window.LeftPanelVM.RegionVersionText);

        File.Delete(DownloadMonitorService.GetVersionInfoCachePath("1", "11"));
        await window.AppSelectionService.SelectGameAsync(app);
        Assert.Equal("Version 1.0.0.107", window.LeftPanelVM.RegionVersionText);

        app.App.VersionFormat = 1;
        await window.AppSelectionService.SelectGameAsync(app);
        app.App.VersionFormat = 0;
        Assert.Equal("Build #107", window.LeftPanelVM.RegionVersionText);
    }

    [AvaloniaFact]
    public async Task Social_icons_show_the_apps_links_else_the_launchers_and_take_the_apps_style()
    {
        var window = await TestApp.Restart();
        await window.AppSelectionService.SelectGameAsync(window.GameLibraryService.AvailableGames[0]);
        var icons = window.TopNavigation.SocialMediaLinks;
        var links = (ViewModels.UI.SocialMediaLinksViewModel)icons.DataContext;
        TestApp.WaitFor(() => icons.DiscordIcon.Classes.Contains("SocialMediaGlassIcon"));

        Assert.True(links.IsDiscordVisible && links.IsXVisible && links.IsYouTubeVisible);
        Assert.False(links.IsFacebookVisible || links.IsCustomLinkVisible);

        await window.AppSelectionService.SelectGameAsync(window.GameLibraryService.AvailableGames[1]);
        UpdateLauncherUrls(window, ("facebookUrl", "https://example.com/launcher-facebook"), ("discordUrl", "https://example.com/launcher-discord"));
        window.TopNavigation.RefreshSocialMediaVisibility();

        Assert.True(links.IsFacebookVisible && links.IsDiscordVisible);
        Assert.False(links.IsXVisible);

        window.CurrentApp.App.URLSettings.FacebookUrl = "";
        window.TopNavigation.RefreshSocialMediaVisibility();
        Assert.False(links.IsFacebookVisible);
        UpdateLauncherUrls(window);
    }

    /// <summary>
    /// The launcher's links as the news manifest hands them on; every other argument empty.
    /// </summary>
    private static void UpdateLauncherUrls(MainWindow window, params (string Name, string Url)[] urls)
    {
        var update = window.LauncherConfigService.GetType().GetMethod("UpdateUrls")!;
        update.Invoke(window.LauncherConfigService, update.GetParameters()
            .Select(p => p.ParameterType == typeof(bool) ? false : (object)urls.FirstOrDefault(u => u.Name == p.Name).Url)
            .ToArray());
    }
}
