/*
 * Contract for the game collection: load, save and add games, track the current app, and refresh
 * category counts and favorites.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLauncher.Models.App.Interfaces;

public interface IAppLibraryManager
{
    void SetMainWindow(MainWindow mainWindow);
    List<AppInfo> AvailableGames { get; }
    AppInfo CurrentApp { get; set; }
    Task LoadGamesInfoAsync();
    void SaveGamesInfo();
    void AddGame(AppInfo appInfo);
    void UpdateCategoryListsCount();
    void PopulateFavoriteGamesSection();
}
