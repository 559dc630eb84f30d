/*
 * Headless end-to-end tests of installing, pausing, cancelling and updating a game build through
 * the main window, against TestApp's fake backend. Each test starts from a restarted or already
 * installed app and drives the install dialog and the Play button through TestApp helpers. It then
 * polls view-model state, above all the button text, which moves through Install, Pause, Resume,
 * Update and Play. Backend.ChunkDelayMs slows transfers so that actions land mid-download, and
 * ServeChangedBuild serves a different build. Both are reset in finally blocks so a failing
 * assertion does not carry them into later tests. Results are checked on disk, in games.json and
 * in the posts the backend received.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Views;
using Xunit;

namespace GameLauncher.Tests;

public class DownloadTests
{
    [AvaloniaFact]
    public async Task Install_shows_the_builds_size_and_folder_and_confirming_installs_it()
    {
        var window = await TestApp.Restart();
        Assert.Equal("Install", window.PlayButtonVM.ButtonText);

        var installWindow = TestApp.OpenInstallWindow(window);
        // The install button is polled because it is not enabled when the window opens; size and
        // folder are read only after that.
        TestApp.WaitFor(() => installWindow.InstallButton.IsEnabled);
        var dialog = (ViewModels.Windows.InstallWindowViewModel)installWindow.DataContext;
        Assert.Equal("2 MB", dialog.SizeText);
        Assert.Equal(TestApp.InstallFolder(), dialog.InstallFolder);
        TestApp.Confirm(installWindow);

        TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play");
        // App_version.data in the install folder holds the installed build's version.
        Assert.Equal("1.0.0.101", File.ReadAllText(Path.Combine(TestApp.InstallFolder(), "App_version.data")));
        Assert.True(File.Exists(Path.Combine(TestApp.InstallFolder(), "Data", "assets.pak")));
        Assert.True(window.GameEnvironmentService.CurrentSelectedEnvironment.IsInstalled);
        // The installed flag must also be written to games.json in the data directory.
        Assert.Contains("\"IsInstalled\": true", File.ReadAllText(Path.Combine(Models.Utility.GetDataDirectory(), "games.json")));
        Assert.Equal("Version 1.0.0.101", window.LeftPanelVM.RegionVersionText);
        Assert.False(window.TopNavigation.DownloadBadge.IsVisible);
        // The completed install is reported to the backend with a download-complete post.
        Assert.Contains(TestApp.Backend.Posts, p => p.Body.Contains("download-complete"));
    }

    [AvaloniaFact]
    public async Task A_click_during_the_download_pauses_it_and_the_next_resumes_it()
    {
        var window = await TestApp.Restart();
        TestApp.Backend.ChunkDelayMs = 20;
        try
        {
            TestApp.Confirm(TestApp.OpenInstallWindow(window));
            var monitor = ((App)Application.Current!).DownloadMonitorService;
            // Waits for both bytes received and the Pause label, so the next click pauses the
            // download instead of starting anything.
            TestApp.WaitFor(() => monitor.GetCurrentProgress().BytesDownloaded > 0 && window.PlayButtonVM.ButtonText == "Pause");
            TestApp.WaitFor(() => window.ProgressIndicatorVM.OverallProgressBarVisible && window.TopNavigation.DownloadBadge.IsVisible);

            TestApp.ClickPlay(window);
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Resume");
            Assert.Equal(AppStatus.downloadingPaused, window.CurrentApp.CurrentStatus);
            Assert.True(monitor.IsPaused());

            // The delay is removed before resuming so that the rest of the build arrives quickly.
            TestApp.Backend.ChunkDelayMs = 0;
            TestApp.ClickPlay(window);
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play");
        }
        finally
        {
            TestApp.Backend.ChunkDelayMs = 0;
        }
        Assert.True(window.GameEnvironmentService.CurrentSelectedEnvironment.IsInstalled);
    }

    [AvaloniaFact]
    public async Task Switching_the_environment_during_a_download_cancels_it()
    {
        var window = await TestApp.Restart();
        TestApp.Backend.ChunkDelayMs = 20;
        try
        {
            TestApp.Confirm(TestApp.OpenInstallWindow(window));
            // Waits for an active download so the environment switch happens during it.
            TestApp.WaitFor(() => DownloadStateManager.Instance.HasActiveDownload());

            // Index 1 is Beta, as the assertion below confirms.
            window.LeftPanelContainer.EnvironmentSelector.DropdownEnvironment.SelectedIndex = 1;

            TestApp.WaitFor(() => !DownloadStateManager.Instance.HasActiveDownload() && window.PlayButtonVM.ButtonText == "Install");
        }
        finally
        {
            TestApp.Backend.ChunkDelayMs = 0;
        }
        Assert.Equal("Beta", window.GameEnvironmentService.CurrentSelectedEnvironment.Name);
        // The first environment is not marked installed, and none of its files are left behind.
        Assert.False(window.CurrentApp.App.Environments[0].IsInstalled);
        Assert.False(File.Exists(Path.Combine(TestApp.InstallFolder(), "Data", "assets.pak")));
    }

    [AvaloniaFact]
    public async Task A_newer_build_on_the_server_reads_Update_and_updating_fetches_only_the_changed_files()
    {
        var window = await TestApp.Installed();
        TestApp.ServeChangedBuild("1.0.0.103", ("App_version.data", "1.0.0.103"u8.ToArray()));
        try
        {
            // Requests for assets.pak under build 101 are counted before the update; an equal
            // count afterwards shows the pak was not downloaded again.
            int pakRequests = TestApp.Backend.Count(TestApp.Build101 + "Files/Data/assets.pak");
            // Re-evaluates the status so that the newer server build is noticed.
            window.GameStatusManager.UpdateGameStatus();
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Update");

            TestApp.Confirm(TestApp.OpenInstallWindow(window));

            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play");
            Assert.Equal("1.0.0.103", File.ReadAllText(Path.Combine(TestApp.InstallFolder(), "App_version.data")));
            Assert.Equal(pakRequests, TestApp.Backend.Count(TestApp.Build101 + "Files/Data/assets.pak"));
            Assert.Equal("Version 1.0.0.103", window.LeftPanelVM.RegionVersionText);
        }
        finally
        {
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task A_cancelled_update_leaves_the_installed_build_counting()
    {
        var window = await TestApp.Installed();
        // A 1 MB pak plus the chunk delay keeps the update running long enough to cancel it by
        // switching environments.
        TestApp.ServeChangedBuild("1.0.0.103", ("App_version.data", "1.0.0.103"u8.ToArray()), ("Data/assets.pak", new byte[1_000_000]));
        TestApp.Backend.ChunkDelayMs = 20;
        try
        {
            window.GameStatusManager.UpdateGameStatus();
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Update");
            TestApp.Confirm(TestApp.OpenInstallWindow(window));
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Pause");

            var environments = window.LeftPanelContainer.EnvironmentSelector.DropdownEnvironment;
            environments.SelectedIndex = 1;
            TestApp.WaitFor(() => !DownloadStateManager.Instance.HasActiveDownload() && window.PlayButtonVM.ButtonText == "Install");
            environments.SelectedIndex = 0;

            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Update" && window.LeftPanelVM.RegionVersionText == "Version 1.0.0.101");
        }
        finally
        {
            TestApp.Backend.ChunkDelayMs = 0;
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task A_download_shows_in_the_left_panel_under_its_own_app_only_with_its_own_counts_and_ends_in_its_own_folder()
    {
        var window = await TestApp.Restart(12);
        var games = window.GameLibraryService.AvailableGames;
        TestApp.Backend.ChunkDelayMs = 20;
        try
        {
            TestApp.Confirm(TestApp.OpenInstallWindow(window));
            TestApp.WaitFor(() => window.ProgressIndicatorVM.OverallProgressBarVisible);
            Assert.True(window.LeftPanelContainer.ProgressArea.IsVisible);
            TestApp.WaitFor(() => window.ProgressIndicatorVM.FilesProcessedCount == "0 / 0 files processed");

            // Gives the second game's first environment a build id before it is selected.
            games[1].App.Environments[0].AppBuildId = 101;
            await window.AppSelectionService.SelectGameAsync(games[1]);
            // The progress area is shown only for the app whose download is running.
            Assert.False(window.LeftPanelContainer.ProgressArea.IsVisible);
            window.DownloadsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The Downloads page still names the running download by game and environment while
            // another app is selected.
            Assert.Equal("Sample Game - Beta", window.DownloadsPageContent.DownloadTitle.Text);
            window.HomeButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            await window.AppSelectionService.SelectGameAsync(games[0]);
            Assert.True(window.LeftPanelContainer.ProgressArea.IsVisible);
        }
        finally
        {
            TestApp.Backend.ChunkDelayMs = 0;
        }
        TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play");
        TestApp.ClickPlay(window);
        TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Playing");
        // The finished download is launched from the Beta environment's own folder and build 102.
        Assert.Equal(TestApp.InstallFolder("Beta"), window.GameEnvironmentService.MainAppDirectory);
        Assert.Contains("/Apps/1/Builds/102/", window.GameEnvironmentService.MainAppVersionInfoUrl);
        TestApp.WaitFor(() => !window.GameLaunchManager.IsGameRunning);
    }

    [AvaloniaFact]
    public async Task The_install_dialog_reads_NoBuild_for_a_missing_build_and_Error_for_an_unreadable_one()
    {
        var window = await TestApp.Restart();
        // Build 999 is not served, so loading gives NoBuild.
        var missing = new ViewModels.Windows.InstallWindowViewModel(window.CurrentApp, TestApp.Backend.BaseUrl + "users/sample-user/Apps/1/Builds/999/VersionInfo.info", "");
        // Truncated XML cannot be parsed, so loading gives Error.
        TestApp.Backend.Files["broken/VersionInfo.info"] = "<VersionInfo><Files>"u8.ToArray();
        var broken = new ViewModels.Windows.InstallWindowViewModel(window.CurrentApp, TestApp.Backend.BaseUrl + "broken/VersionInfo.info", "");
        try
        {
            await missing.LoadAsync();
            await broken.LoadAsync();
        }
        finally
        {
            TestApp.Backend.Files.Clear();
        }

        Assert.Equal(ViewModels.Windows.InstallState.NoBuild, missing.State);
        Assert.Equal(ViewModels.Windows.InstallState.Error, broken.State);
        Assert.False(missing.IsReady || broken.IsReady);
    }

    [AvaloniaFact]
    public async Task The_control_panel_and_a_missing_build_decide_the_status_before_the_installation()
    {
        var window = await TestApp.Restart();
        var app = window.CurrentApp.App;

        // Maintenance mode is evaluated before any install state: the button reads Maintenance and
        // the alert becomes the status text.
        app.ControlPanelSettings.MaintenanceMode = true;
        app.ControlPanelSettings.AlertMessage = "Back at noon";
        window.GameStatusManager.UpdateGameStatus();
        Assert.Equal("Maintenance", window.PlayButtonVM.ButtonText);
        Assert.Equal("Back at noon", window.StatusTextVM.StatusText);

        // A disabled control panel gives the disabled status.
        app.ControlPanelSettings.IsEnabled = false;
        window.GameStatusManager.UpdateGameStatus();
        Assert.Equal(AppStatus.disabled, window.CurrentApp.CurrentStatus);

        // Fresh settings clear the control panel flags; without a build id the button reads
        // Unavailable and status text is shown.
        app.ControlPanelSettings = new API.Models.AppModel.AppControlPanelSettings();
        window.GameEnvironmentService.CurrentSelectedEnvironment.AppBuildId = null;
        window.GameStatusManager.UpdateGameStatus();
        Assert.Equal("Unavailable", window.PlayButtonVM.ButtonText);
        Assert.True(window.StatusTextVM.StatusTextVisible);

        // Restoring the build id brings back Install.
        window.GameEnvironmentService.CurrentSelectedEnvironment.AppBuildId = 101;
        window.GameStatusManager.UpdateGameStatus();
        Assert.Equal("Install", window.PlayButtonVM.ButtonText);
    }
}
