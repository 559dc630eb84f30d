/*
 * States an app can be in, covering update checks, downloading, patching, installing, playing and
 * maintenance.
 */
using Microsoft.VisualBasic;

namespace GameLauncher.Models.Patcher;

public enum AppStatus
{
    checkingForUpdates,
    play,
    failed,
    downloadingUpdate,
    downloadingPaused,
    patching,
    readyToUpdate,
    requireInstall,
    isLinkOnly,
    verifyingFiles,
    playing,
    disabled,
    maintenanceMode
}
