using System;
using System.Net.Http;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncherCore;

namespace GameLauncher.Services.Patching;

/// <summary>
/// Verifies and repairs the selected environment's build through the download path: the server's
/// VersionInfo is compared with the installed files and only those that differ are fetched.
/// </summary>
public class PatchingService : IPatchingService
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly MainWindow _mainWindow;
    private bool _launchAfterVerification;

    public PatchingService(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
    }

    public bool IsPatching { get; private set; }

    /// <summary>
    /// The launcher does not update itself.
    /// </summary>
    public bool IsPatchingLauncher => false;

    public bool StartLauncherPatch()
    {
        return false;
    }

    /// <summary>
    /// Starts verifying the selected environment's build; false when there is nothing to verify
    /// or a download is running. The launch manager hears of a successful end.
    /// </summary>
    public bool StartMainAppPatch(bool checkForUpdates)
    {
        var appInfo = _mainWindow.CurrentApp;
        if (appInfo == null || IsPatching || DownloadStateManager.Instance.HasActiveDownload()
            || _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment?.AppBuildId == null)
        {
            return false;
        }

        _ = VerifyAsync(appInfo);
        return true;
    }

    public void SetLaunchAfterVerification(bool launch)
    {
        _launchAfterVerification = launch;
    }

    public async Task RepairGameAsync(AppInfo currentApp)
    {
        if (currentApp != null && !IsPatching && !DownloadStateManager.Instance.HasActiveDownload())
        {
            await VerifyAsync(currentApp);
        }
    }

    public async Task CancelDownloadAndCleanupAsync()
    {
        await DownloadStateManager.Instance.CancelCurrentDownloadAsync();
    }

    private async Task<bool> VerifyAsync(AppInfo appInfo)
    {
        var environments = _mainWindow.GameEnvironmentService;
        var environment = environments.CurrentSelectedEnvironment;
        string directory = environments.MainAppDirectory;
        IsPatching = true;
        bool verified = false;
        try
        {
            var versionInfo = PatchUtils.DeserializeXMLToVersionInfo(await _httpClient.GetStringAsync(environments.MainAppVersionInfoUrl));
            verified = await DownloadStateManager.Instance.StartDownloadAsync(appInfo, environment, directory, versionInfo, isVerification: true);
        }
        catch (Exception ex)
        {
            appInfo.UpdateGameStatus(Models.Patcher.AppStatus.failed, 0, $"Verification failed: {ex.Message}");
            _mainWindow.GameStatusManager?.UpdateGameStatus();
        }
        finally
        {
            IsPatching = false;
        }

        if (verified && _launchAfterVerification)
        {
            _launchAfterVerification = false;
            _mainWindow.GameLaunchManager?.OnVerificationComplete();
        }
        return verified;
    }
}
