using ReactiveUI;

namespace GameLauncher.ViewModels;

/// <summary>
/// Which page the main window shows: the main content (patch and news), the game library or the
/// downloads page. Exactly one is visible.
/// </summary>
public class MainWindowViewModel : ReactiveObject
{
    private bool _isMainContentVisible = true;
    private bool _isGameLibraryVisible;
    private bool _isDownloadsPageVisible;

    public bool IsMainContentVisible
    {
        get => _isMainContentVisible;
        private set => this.RaiseAndSetIfChanged(ref _isMainContentVisible, value);
    }

    public bool IsGameLibraryVisible
    {
        get => _isGameLibraryVisible;
        private set => this.RaiseAndSetIfChanged(ref _isGameLibraryVisible, value);
    }

    public bool IsDownloadsPageVisible
    {
        get => _isDownloadsPageVisible;
        private set => this.RaiseAndSetIfChanged(ref _isDownloadsPageVisible, value);
    }

    public void ShowMainContent() => ShowPage(true, false, false);

    public void ShowGameLibrary() => ShowPage(false, true, false);

    public void ShowDownloadsPage() => ShowPage(false, false, true);

    private void ShowPage(bool mainContent, bool gameLibrary, bool downloadsPage)
    {
        IsMainContentVisible = mainContent;
        IsGameLibraryVisible = gameLibrary;
        IsDownloadsPageVisible = downloadsPage;
    }
}
