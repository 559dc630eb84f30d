using System;
using Avalonia;
using Avalonia.ReactiveUI;
using GameLauncher.Services.Resilience;

namespace GameLauncher;

internal static class Program
{
    /// <summary>
    /// A start that fails is recorded; the third failure in a row clears the caches, in case a
    /// corrupt cache is the cause.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"Program: Startup failed - {ex}");
            if (StartupFailureTracker.RecordStartupFailure(ex.Message))
            {
                StartupFailureTracker.ClearAllCacheAsync().GetAwaiter().GetResult();
            }
            throw;
        }
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseReactiveUI();
    }
}
