/*
 * Launcher window UI operations: show and hide loading indicators on both panels, and adjust
 * layout for single-app manifests.
 */
using System.Threading.Tasks;
using GameLauncher.Models.Patcher.Manifest;

namespace GameLauncher.Services.Launcher;

public interface ILauncherUIService
{
    Task ShowLeftPanelLoadingAsync();
    /// <summary>
    /// Hide methods wait a delay in milliseconds, 200 unless given.
    /// </summary>
    Task HideLeftPanelLoadingAsync(int delayMs = 200);
    Task ShowRightPanelLoadingAsync();
    Task HideRightPanelLoadingAsync(int delayMs = 200);
    void UpdateNewsSlideshowMargin(bool singleApp);
    void UpdateLibraryControlsVisibility(LauncherManifestJSON? manifest);
    void UpdateSubNewsMarginForSingleApp();
}
