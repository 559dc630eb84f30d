using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;

[assembly: AvaloniaTestApplication(typeof(GameLauncher.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameLauncher.Tests;

/// <summary>
/// Runs the program's own App headless. The launcher's data and temp folders point into a fresh
/// folder for the test run.
/// </summary>
public static class TestApp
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
    /// Starts the App as the program does, with a desktop lifetime (which the headless session
    /// does not give it), once; returns its main window, shown.
    /// </summary>
    public static MainWindow MainWindow()
    {
        var app = Application.Current!;
        if (app.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop = new ClassicDesktopStyleApplicationLifetime();
            typeof(Application).GetField("_applicationLifetime", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(app, desktop);
            app.OnFrameworkInitializationCompleted();
        }
        var window = (MainWindow)desktop.MainWindow!;
        window.Show();
        return window;
    }
}
