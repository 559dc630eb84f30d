/*
 * Starts patching of the launcher or main app, reporting success as a bool; cancel and repair are
 * asynchronous.
 */
using System.Threading.Tasks;
using GameLauncher.Models.App;

namespace GameLauncher.Services.Patching;

public interface IPatchingService
{
    bool IsPatching { get; }
    bool IsPatchingLauncher { get; }
    
    bool StartLauncherPatch();
    bool StartMainAppPatch(bool checkForUpdates);
    Task CancelDownloadAndCleanupAsync();
    void SetLaunchAfterVerification(bool launch);
    Task RepairGameAsync(AppInfo currentApp);
}
