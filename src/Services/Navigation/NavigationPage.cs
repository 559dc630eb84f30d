/*
 * The three pages the launcher can navigate between.
 */
namespace GameLauncher.Services.Navigation;

public enum NavigationPage
{
    PatchAndNews,
    GameLibrary,
    Downloads
}
