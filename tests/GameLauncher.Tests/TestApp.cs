using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using GameLauncher.Models.Patcher;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(GameLauncher.Tests.TestApp))]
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
