/*
 * Headless tests of launching an installed game and of the link-only app. InstalledQuickGame
 * serves a build whose two executables are shell scripts and installs it. Each script appends its
 * name and arguments to launches.log in the install folder and exits after a second. Tests click
 * Play, wait for Playing and then Play again, and read launches.log to see which executable ran
 * and with what arguments. Backend files, LauncherConfig flags and PATH are restored in finally
 * blocks. The link-only test puts a stub xdg-open first on PATH and captures the URL the launcher
 * passes to it.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using GameLauncher.Models.Patcher;
using Xunit;

namespace GameLauncher.Tests;

public class LaunchTests
{
    private static string Launches => Path.Combine(TestApp.InstallFolder(), "launches.log");

    /// <summary>
    /// Sample Game installed from a build whose executables note their arguments and exit after a second.
    /// </summary>
    private static async Task<MainWindow> InstalledQuickGame()
    {
        TestApp.ServeChangedBuild("1.0.0.101",
            ("SampleGame.sh", Script("SampleGame")),
            ("SampleGameEditor.sh", Script("SampleGameEditor")));
        return await TestApp.Installed();
    }

    private static byte[] Script(string name)
    {
        // "$@" records the arguments, dirname of $0 puts the log beside the script in the install
        // folder, and sleep 1 keeps the process alive long enough to observe Playing.
        return Encoding.UTF8.GetBytes($"#!/bin/sh\necho \"{name} $@\" >> \"$(dirname \"$0\")/launches.log\"\nsleep 1\n");
    }

    private static void WaitForTheGameToEnd(MainWindow window)
    {
        // Waits for both the Play label and the launch manager reporting that no game is running.
        TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play" && !window.GameLaunchManager.IsGameRunning);
    }

    [AvaloniaFact]
    public async Task Play_runs_the_game_with_its_arguments_in_optimized_mode_until_it_exits()
    {
        var window = await InstalledQuickGame();
        try
        {
            TestApp.ClickPlay(window);

            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Playing");
            // The window is minimized while the game runs and restored when it exits.
            Assert.Equal(WindowState.Minimized, window.WindowState);
            WaitForTheGameToEnd(window);
            Assert.Equal(WindowState.Normal, window.WindowState);
            // The default executable ran once, with -instance 1.
            Assert.Equal("SampleGame -instance 1", File.ReadAllText(Launches).Trim());
            // The eventType 3 post to user-session is polled, while the eventType 2 post for appId
            // 1 is asserted directly.
            TestApp.WaitFor(() => TestApp.Backend.Posts.Any(p => p.Path.EndsWith("user-session") && p.Body.Contains("\"eventType\":3")));
            Assert.Contains(TestApp.Backend.Posts, p => p.Path.EndsWith("user-session") && p.Body.Contains("\"eventType\":2") && p.Body.Contains("\"appId\":1"));

            // The game ends while another app is selected: it is the launched game that returns to Play.
            TestApp.ClickPlay(window);
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Playing");
            await window.AppSelectionService.SelectGameAsync(window.GameLibraryService.AvailableGames[1]);
            // The window is restored when the game exits, even though another app is selected.
            TestApp.WaitFor(() => window.WindowState == WindowState.Normal);
            await window.AppSelectionService.SelectGameAsync(window.GameLibraryService.AvailableGames[0]);
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play");
        }
        finally
        {
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task A_missing_executable_fails_and_the_next_click_repairs_then_launches()
    {
        var window = await InstalledQuickGame();
        try
        {
            // Removing the main executable after install makes the next launch fail.
            File.Delete(Path.Combine(TestApp.InstallFolder(), "SampleGame.sh"));

            TestApp.ClickPlay(window);
            TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Repair");
            Assert.Equal("Executable not found: SampleGame.sh", window.StatusTextVM.StatusText);
            Assert.Equal(AppStatus.failed, window.CurrentApp.CurrentStatus);

            // The second click, now labelled Repair, restores the executable and then launches.
            TestApp.ClickPlay(window);
            TestApp.WaitFor(() => File.Exists(Launches));
            Assert.True(File.Exists(Path.Combine(TestApp.InstallFolder(), "SampleGame.sh")));
            WaitForTheGameToEnd(window);
        }
        finally
        {
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task With_verification_at_start_the_files_are_verified_before_the_launch()
    {
        var window = await InstalledQuickGame();
        string readme = Path.Combine(TestApp.InstallFolder(), "Data", "readme.txt");
        File.Delete(readme);
        // VerifyFilesAtAppStart is static, so it is reset in finally to keep other tests
        // unaffected.
        LauncherConfig.VerifyFilesAtAppStart = true;
        try
        {
            TestApp.ClickPlay(window);
            TestApp.WaitFor(() => File.Exists(Launches));
            // The deleted readme is back once the game has launched, so the files were verified
            // first.
            Assert.True(File.Exists(readme));
            WaitForTheGameToEnd(window);
        }
        finally
        {
            LauncherConfig.VerifyFilesAtAppStart = false;
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task The_secondary_executable_once_chosen_is_the_one_launched()
    {
        var window = await InstalledQuickGame();
        try
        {
            // The second item of the executable menu selects the editor, shown as EDIT.
            var menu = (MenuFlyout)window.LeftPanelContainer.ExecutableButton.Flyout!;
            ((MenuItem)menu.Items[1]!).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            TestApp.WaitFor(() => window.PlayButtonVM.SelectedExecutableAbbreviation == "EDIT");

            TestApp.ClickPlay(window);

            TestApp.WaitFor(() => File.Exists(Launches));
            WaitForTheGameToEnd(window);
            // The editor ran with -editor instead of the default executable.
            Assert.Equal("SampleGameEditor -editor", File.ReadAllText(Launches).Trim());
        }
        finally
        {
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task The_link_only_app_opens_its_url()
    {
        var window = await TestApp.Restart();
        // The second game is the link-only app, so its button reads Open.
        await window.AppSelectionService.SelectGameAsync(window.GameLibraryService.AvailableGames[1]);
        Assert.Equal("Open", window.PlayButtonVM.ButtonText);

        // The system's URL opener, here one that notes the URL it is given.
        string bin = Path.Combine(TestApp.Root, "opener");
        string opened = Path.Combine(bin, "opened.txt");
        Directory.CreateDirectory(bin);
        // The stub xdg-open writes its first argument to opened.txt and is made executable for the
        // current user.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > \"{opened}\"\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting the stub's folder first on PATH means it is found before any system xdg-open;
        // the old PATH is restored in finally.
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            TestApp.ClickPlay(window);

            TestApp.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == "https://example.com/sample-link-app");
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
