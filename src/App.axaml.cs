/*
 * Sets up the desktop app once the framework has started. It builds a service provider with
 * logging and a guest session service, creates the analytics and download monitor services, and
 * creates the main window. It then ties recording a successful startup to the window opening and
 * ending the analytics session to app exit. LogErrorToFile is a static, lock-guarded append to a
 * log file under the data directory, and the settings code uses it too.
 */
using System;
using System.IO;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Monitor;
using GameLauncher.Services.Resilience;
using GameLauncher.Services.Session;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher;

public partial class App : Application
{
    /// <summary>
    /// Serializes appends from all threads so lines from concurrent callers don't collide on the
    /// file.
    /// </summary>
    private static readonly object _logLock = new();

    /// <summary>
    /// Created at start; it starts the launcher session (with the guest id) and ends it on exit.
    /// </summary>
    public static AnalyticsService AnalyticsService { get; private set; }

    public static IServiceProvider ServiceProvider { get; private set; }

    public DownloadMonitorService DownloadMonitorService { get; private set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Everything below runs only under the classic desktop lifetime; under any other lifetime
        // the static services stay unset.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            LogErrorToFile("App: Starting");
            ServiceProvider = new ServiceCollection()
                .AddLogging()
                .AddSingleton<IUserSessionService, GuestSessionService>()
                .BuildServiceProvider();
            AnalyticsService = new AnalyticsService(new HttpClient());
            DownloadMonitorService = new DownloadMonitorService();

            var mainWindow = new MainWindow();
            // Startup counts as successful only once the window has actually opened, not when it
            // is created.
            mainWindow.Opened += (_, _) => StartupFailureTracker.RecordSuccessfulStartup();
            desktop.MainWindow = mainWindow;
            // Blocks exit for at most two seconds while the session end call runs, so a slow
            // network can't hold up shutdown.
            desktop.Exit += (_, _) => AnalyticsService.EndUserSessionAsync().Wait(TimeSpan.FromSeconds(2));
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Appends a timestamped line to &lt;data&gt;/Logs/launcher.log. Logging never throws.
    /// </summary>
    public static void LogErrorToFile(string message)
    {
        try
        {
            string directory = Path.Combine(Models.Utility.GetDataDirectory(), "Logs");
            // Directory creation and the append share one lock, so two writers can't race on
            // either.
            lock (_logLock)
            {
                Directory.CreateDirectory(directory);
                File.AppendAllText(Path.Combine(directory, "launcher.log"), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}{Environment.NewLine}");
            }
        }
        catch (Exception)
        {
        }
    }
}
