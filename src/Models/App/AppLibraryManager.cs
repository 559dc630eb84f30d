using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using Newtonsoft.Json;

namespace GameLauncher.Models.App;

/// <summary>
/// The launcher's apps: the backend's launcher manifest merged with the local state kept in
/// &lt;data&gt;/games.json, which also serves when the backend cannot be reached.
/// </summary>
public class AppLibraryManager : IAppLibraryManager
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
    private MainWindow _mainWindow;

    public List<AppInfo> AvailableGames { get; private set; } = new();
    public AppInfo CurrentApp { get; set; }

    private static string GamesFilePath => Path.Combine(Utility.GetDataDirectory(), "games.json");

    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
    }

    public async Task LoadGamesInfoAsync()
    {
        var localGames = LoadLocalGames();
        try
        {
            string url = $"{LauncherConfig.BACKEND_URL}Launchers/{LauncherConfig.LAUNCHER_ID}/manifest";
            var manifest = JsonConvert.DeserializeObject<LauncherManifestJSON>(await _httpClient.GetStringAsync(url));
            AvailableGames = manifest.Apps.Select(app => MergeLocalState(new AppInfo { App = app }, localGames)).ToList();
            SaveGamesInfo();
            GameLauncher.App.LogErrorToFile($"AppLibraryManager: Loaded {AvailableGames.Count} apps from {url}");
        }
        catch (Exception ex)
        {
            AvailableGames = localGames;
            GameLauncher.App.LogErrorToFile($"AppLibraryManager: Backend unreachable ({ex.Message}), using {localGames.Count} apps from games.json");
        }

        // The selection keeps pointing at the fresh entry of the same app.
        if (CurrentApp != null)
        {
            CurrentApp = AvailableGames.FirstOrDefault(g => g.App.Id == CurrentApp.App.Id);
        }
    }

    public void SaveGamesInfo()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GamesFilePath)!);
            File.WriteAllText(GamesFilePath, JsonConvert.SerializeObject(AvailableGames, Formatting.Indented));
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"AppLibraryManager: Could not save games.json - {ex.Message}");
        }
    }

    public void AddGame(AppInfo appInfo)
    {
        if (appInfo != null && AvailableGames.All(g => g.App.Id != appInfo.App.Id))
        {
            AvailableGames.Add(appInfo);
            SaveGamesInfo();
        }
    }

    /// <summary>
    /// The launcher has no categories, so there are no counts to update.
    /// </summary>
    public void UpdateCategoryListsCount()
    {
    }

    /// <summary>
    /// Fills the app list of the left strip; picking an app there selects it.
    /// </summary>
    public void PopulateFavoriteGamesSection()
    {
        _mainWindow?.AppFavoritesSection?.SetApps(AvailableGames, CurrentApp);
    }

    private static List<AppInfo> LoadLocalGames()
    {
        try
        {
            if (File.Exists(GamesFilePath))
            {
                return JsonConvert.DeserializeObject<List<AppInfo>>(File.ReadAllText(GamesFilePath)) ?? new List<AppInfo>();
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"AppLibraryManager: Could not read games.json - {ex.Message}");
        }
        return new List<AppInfo>();
    }

    /// <summary>
    /// Carries the local install paths, installed flags, unlocked environments and legacy path of
    /// the same app over to the backend's entry.
    /// </summary>
    private static AppInfo MergeLocalState(AppInfo appInfo, List<AppInfo> localGames)
    {
        var local = localGames.FirstOrDefault(g => g.App.Id == appInfo.App.Id);
        if (local == null)
        {
            return appInfo;
        }

        appInfo.InstallPath = local.InstallPath;
        appInfo.UnlockedEnvironmentIds = local.UnlockedEnvironmentIds ?? new List<long>();
        foreach (var environment in appInfo.App.Environments)
        {
            var localEnvironment = local.App.Environments.FirstOrDefault(e => e.Id == environment.Id);
            if (localEnvironment != null)
            {
                environment.InstallPath = localEnvironment.InstallPath;
                environment.IsInstalled = localEnvironment.IsInstalled;
                environment.InstallDate = localEnvironment.InstallDate;
                environment.LastPlayedDate = localEnvironment.LastPlayedDate;
            }
        }
        return appInfo;
    }
}
