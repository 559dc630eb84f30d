/*
 * Starts an app's executable as a child process and records it in a locked list with its app Id,
 * primary or secondary role, path and arguments. The process's Exited event removes the record and
 * posts the caller's exit callback to the UI thread. Every query first drops records whose process
 * has exited, then works on a copy. Start failures become an AppLaunchResult with a reason instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.Common;

namespace GameLauncher.Services.Environment;

/// <summary>
/// Starts the apps' executables and keeps the running ones, per app and per primary or secondary
/// executable, until they exit.
/// </summary>
public class AppExecutionService : IAppExecutionService
{
    /// <summary>
    /// This native error code is matched below so that a cancelled start is reported as
    /// UacCancelled.
    /// </summary>
    private const int ErrorCancelled = 1223;

    private sealed record RunningInstance(long AppId, bool IsSecondary, string ExecutablePath, string Arguments, Process Process);

    /// <summary>
    /// Both the launching thread and the Exited handler use this list, so every access takes a lock
    /// on it.
    /// </summary>
    private readonly List<RunningInstance> _running = new();

    public bool IsAnyGameRunning()
    {
        return Running().Any();
    }

    public int GetRunningInstanceCount(long appId, bool isSecondary)
    {
        // With two primary instances and one secondary instance of app 7 running, (7, false) gives
        // 2.
        return Running().Count(r => r.AppId == appId && r.IsSecondary == isSecondary);
    }

    public bool IsExecutableRunning(long appId, bool isSecondary)
    {
        return GetRunningInstanceCount(appId, isSecondary) > 0;
    }

    /// <summary>
    /// An instance of the app started from that executable whose arguments contain matchArguments.
    /// </summary>
    public bool IsExecutableRunning(long appId, string executablePath, string matchArguments)
    {
        // A null matchArguments becomes empty, which every argument string contains, so then only
        // the app and the path decide. The path is compared without regard to case.
        return Running().Any(r => r.AppId == appId
                                  && string.Equals(r.ExecutablePath, executablePath, StringComparison.OrdinalIgnoreCase)
                                  && r.Arguments.Contains(matchArguments ?? "", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// All the work runs synchronously, and the returned task is already complete.
    /// </summary>
    public Task<AppLaunchResult> LaunchGameAsync(AppInfo appInfo, AppEnvironmentDto environment, string executablePath, string launchArguments, bool isSecondary, Action<Process> onGameStarted, Action onGameExited)
    {
        try
        {
            if (!OperatingSystem.IsWindows())
            {
                // Adds the execute bits for user, group and others so the file can be started.
                File.SetUnixFileMode(executablePath, File.GetUnixFileMode(executablePath) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            }

            // The executable runs from its own folder, and EnableRaisingEvents is needed for
            // Exited to fire.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(executablePath, launchArguments ?? "")
                {
                    WorkingDirectory = Path.GetDirectoryName(executablePath)!,
                    UseShellExecute = false
                },
                EnableRaisingEvents = true
            };
            // Arguments are stored as empty rather than null, so the Contains check in
            // IsExecutableRunning always has a string.
            var instance = new RunningInstance(appInfo.App.Id, isSecondary, executablePath, launchArguments ?? "", process);
            process.Exited += (_, _) =>
            {
                // Exited can be raised on another thread, hence the lock.
                lock (_running)
                {
                    _running.Remove(instance);
                }
                Avalonia.Threading.Dispatcher.UIThread.Post(onGameExited);
            };

            // If Start throws, the instance is never added and the catch blocks below build the
            // result.
            process.Start();
            // If Exited fires before this Add, the record is still added and the next query drops
            // it as exited.
            lock (_running)
            {
                _running.Add(instance);
            }
            GameLauncher.App.LogErrorToFile($"AppExecutionService: Started '{executablePath}' (PID {process.Id}) for app {appInfo.App.Id}");
            // This is called after the record is added, so counts read inside it include this
            // process.
            onGameStarted?.Invoke(process);
            return Task.FromResult(new AppLaunchResult { Success = true });
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            return Task.FromResult(new AppLaunchResult { FailureReason = LaunchFailureReason.UacCancelled, ErrorMessage = ex.Message });
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing executable or folder is reported as ExecutableNotFound, and any other
            // error below as ProcessStartFailed.
            return Task.FromResult(new AppLaunchResult { FailureReason = LaunchFailureReason.ExecutableNotFound, ErrorMessage = ex.Message });
        }
        catch (Exception ex)
        {
            return Task.FromResult(new AppLaunchResult { FailureReason = LaunchFailureReason.ProcessStartFailed, ErrorMessage = ex.Message });
        }
    }

    private List<RunningInstance> Running()
    {
        lock (_running)
        {
            _running.RemoveAll(r => r.Process.HasExited);
            // Returns a copy so callers enumerate it outside the lock.
            return _running.ToList();
        }
    }
}
