using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.Common;

namespace GameLauncher.Services.Environment;

/// <summary>
/// Starts the apps' processes and tracks the running ones per app and per primary or secondary
/// executable.
/// </summary>
public interface IAppExecutionService
{
    bool IsAnyGameRunning();
    int GetRunningInstanceCount(long appId, bool isSecondary);
    bool IsExecutableRunning(long appId, bool isSecondary);
    bool IsExecutableRunning(long appId, string executablePath, string matchArguments);
    Task<AppLaunchResult> LaunchGameAsync(AppInfo appInfo, AppEnvironmentDto environment, string executablePath, string launchArguments, bool isSecondary, Action<Process> onGameStarted, Action onGameExited);
}
