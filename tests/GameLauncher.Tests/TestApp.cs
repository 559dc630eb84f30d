using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Domain.Apps;
using GameLauncher.Models;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(GameLauncher.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameLauncher.Tests;

/// <summary>
/// Runs the program's own App headless. The launcher's data and temp folders point into a fresh
/// folder for the test run.
/// </summary>
internal static class TestApp
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "GameLauncherTests", Path.GetRandomFileName());

    [ModuleInitializer]
    internal static void UseTestFolders()
    {
        Directory.CreateDirectory(Path.Combine(Root, "tmp"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>
    /// The backend the launcher talks to in the tests: the stand-in's sample data on loopback.
    /// </summary>
    public static TestServer Backend { get; } = new(TestServer.SampleData());

    /// <summary>
    /// Starts the App as the program does, with a desktop lifetime (which the headless session
    /// does not give it), once; returns its main window, shown.
    /// </summary>
    public static MainWindow MainWindow()
    {
        var app = Application.Current!;
        if (app.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            UseBackend(Backend);
            desktop = new ClassicDesktopStyleApplicationLifetime();
            typeof(Application).GetField("_applicationLifetime", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(app, desktop);
            app.OnFrameworkInitializationCompleted();
        }
        var window = (MainWindow)desktop.MainWindow!;
        window.Show();
        return window;
    }

    /// <summary>
    /// The App's main window after a fresh load of the apps, with nothing installed, nothing
    /// cached and Sample Game on the given environment (11 Production, 12 Beta).
    /// </summary>
    public static async Task<MainWindow> Restart(long environmentId = 11)
    {
        var window = MainWindow();
        WaitFor(() => window.CurrentApp != null && !window.LeftPanelLoading.IsVisible && !DownloadStateManager.Instance.HasActiveDownload());
        foreach (var folder in new[] { "Games", "Cache", "Dlc" })
        {
            string path = Path.Combine(Utility.GetDataDirectory(), folder);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        File.Delete(Path.Combine(Utility.GetDataDirectory(), "games.json"));
        SettingsManager.Settings.LastSelectedEnvironmentPerApp[1] = environmentId;
        window.GameEnvironmentService.IsSecondaryExecutableSelected = false;
        window.GameLibraryService.CurrentApp = null;
        await window.LoadAppsAsync();
        WaitFor(() => window.CurrentApp.CurrentStatus != AppStatus.checkingForUpdates);
        return window;
    }

    /// <summary>
    /// Clicks the play button.
    /// </summary>
    public static void ClickPlay(MainWindow window)
    {
        window.LeftPanelContainer.PlayButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>
    /// Clicks the control with the mouse, as a player does.
    /// </summary>
    public static void MouseClick(Control control)
    {
        var window = TopLevel.GetTopLevel(control)!;
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, Avalonia.Input.MouseButton.Left);
        window.MouseUp(point, Avalonia.Input.MouseButton.Left);
    }

    public static string InstallFolder(string environment = "Production")
    {
        return Path.Combine(Utility.GetDataDirectory(), "Games", "1", environment);
    }

    public static InstallWindow OpenInstallWindow(MainWindow window)
    {
        TestApp.ClickPlay(window);
        InstallWindow installWindow = null;
        TestApp.WaitFor(() => (installWindow = window.OwnedWindows.OfType<InstallWindow>().FirstOrDefault()) != null);
        return installWindow;
    }

    public static void Confirm(InstallWindow installWindow)
    {
        TestApp.WaitFor(() => installWindow.InstallButton.IsEnabled);
        installWindow.InstallButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    public static async Task<MainWindow> Installed()
    {
        var window = await TestApp.Restart();
        Confirm(OpenInstallWindow(window));
        TestApp.WaitFor(() => window.PlayButtonVM.ButtonText == "Play");
        return window;
    }

    public const string Build101 = "users/sample-user/Apps/1/Builds/101/";

    /// <summary>
    /// The test backend serves Production's build with these files changed (and the version).
    /// </summary>
    public static void ServeChangedBuild(string version, params (string Path, byte[] Data)[] files)
    {
        string versionInfo = File.ReadAllText(Path.Combine(TestServer.SampleData(), Build101, "VersionInfo.info"))
            .Replace("{BASE_URL}", Backend.BaseUrl.TrimEnd('/'))
            .Replace("<Version>1.0.0.101</Version>", $"<Version>{version}</Version>");
        foreach (var (path, data) in files)
        {
            Backend.Files[Build101 + "Files/" + path] = data;
            versionInfo = Regex.Replace(versionInfo, $@"<Path>{Regex.Escape(path)}</Path><Size>\d+</Size><Sha256>\w+",
                $"<Path>{path}</Path><Size>{data.Length}</Size><Sha256>{Convert.ToHexStringLower(SHA256.HashData(data))}");
        }
        Backend.Files[Build101 + "VersionInfo.info"] = Encoding.UTF8.GetBytes(versionInfo);
    }

    public static void UseBackend(TestServer backend)
    {
        LauncherConfig.BACKEND_URL = backend.BaseUrl;
        LauncherConfig.USERS_HOST_URL = backend.BaseUrl + "users/";
    }

    /// <summary>
    /// Runs the UI thread's work until the condition holds (at most about 10 s).
    /// </summary>
    public static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 1000 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }
}
