/*
 * Reads an app's DLC list from the backend and keeps a per-app JSON file of each DLC's enabled and
 * installed flags, install path and installed patch version. GetDlcManifestAsync returns full
 * manifest entries. LoadDlcStateAsync returns entries that carry only the DLC Id, so a caller
 * matches the two by Id. SaveDlcStateAsync rewrites the whole file from the list it is given, and
 * StatePath gives the same path for reading and writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GameLauncher.Models;
using GameLauncher.Models.Dlc;
using GameLauncher.Models.Patcher;
using Newtonsoft.Json;

namespace GameLauncher.Services.Dlc;

/// <summary>
/// An app's DLCs: the backend's DLC manifest, and which of them are enabled and installed where,
/// kept per app in &lt;data&gt;/Dlc/&lt;AppId&gt;.json.
/// </summary>
public class DlcService : IDlcService
{
    /// <summary>
    /// One client is shared by every instance, and a request that takes longer than 15 seconds is
    /// cancelled.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// The on-disk shape of one DLC keeps only the Id of its manifest entry.
    /// </summary>
    private class DlcState
    {
        public long DlcId { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsInstalled { get; set; }
        public string InstallPath { get; set; }
        public int? InstalledPatchVersion { get; set; }
    }

    public async Task<List<DlcManifestEntry>> GetDlcManifestAsync(long appId)
    {
        // Network errors and non-success responses throw out of this method, because nothing is
        // caught here.
        string json = await _httpClient.GetStringAsync($"{LauncherConfig.BACKEND_URL}Apps/{appId}/dlc");
        // A body of JSON null gives an empty list instead of null.
        return JsonConvert.DeserializeObject<List<DlcManifestEntry>>(json) ?? new List<DlcManifestEntry>();
    }

    public async Task<List<DlcInfo>> LoadDlcStateAsync(long appId)
    {
        string path = StatePath(appId);
        // A missing file means no state has been saved yet, so the result is an empty list, not an
        // error.
        if (!File.Exists(path))
        {
            return new List<DlcInfo>();
        }
        var states = JsonConvert.DeserializeObject<List<DlcState>>(await File.ReadAllTextAsync(path)) ?? new List<DlcState>();
        // Rebuilt entries have only Id set, and the other manifest fields stay at their defaults.
        return states.Select(s => new DlcInfo
        {
            Dlc = new DlcManifestEntry { Id = s.DlcId },
            IsEnabled = s.IsEnabled,
            IsInstalled = s.IsInstalled,
            InstallPath = s.InstallPath,
            InstalledPatchVersion = s.InstalledPatchVersion
        }).ToList();
    }

    public async Task SaveDlcStateAsync(long appId, List<DlcInfo> items)
    {
        // Each item needs a non-null Dlc, since its Id is read.
        var states = items.Select(i => new DlcState
        {
            DlcId = i.Dlc.Id,
            IsEnabled = i.IsEnabled,
            IsInstalled = i.IsInstalled,
            InstallPath = i.InstallPath,
            InstalledPatchVersion = i.InstalledPatchVersion
        });
        // The Dlc folder is created first because WriteAllTextAsync does not create missing
        // directories.
        Directory.CreateDirectory(Path.GetDirectoryName(StatePath(appId))!);
        await File.WriteAllTextAsync(StatePath(appId), JsonConvert.SerializeObject(states, Formatting.Indented));
    }

    /// <summary>
    /// For app 42 this gives &lt;data&gt;/Dlc/42.json.
    /// </summary>
    private static string StatePath(long appId)
    {
        return Path.Combine(Utility.GetDataDirectory(), "Dlc", $"{appId}.json");
    }
}
