/*
 * Contract for reading an app's DLC manifest and for loading and saving its per-app DLC state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLauncher.Models.Dlc;

namespace GameLauncher.Services.Dlc;

public interface IDlcService
{
    Task<List<DlcManifestEntry>> GetDlcManifestAsync(long appId);
    Task<List<DlcInfo>> LoadDlcStateAsync(long appId);
    Task SaveDlcStateAsync(long appId, List<DlcInfo> items);
}
