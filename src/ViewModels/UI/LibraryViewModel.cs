/*
 * Exposes the localized Library label as a bindable property, read once when the view model is
 * created.
 */
using GameLauncher.Localization;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class LibraryViewModel : ReactiveObject
{
    private string _libraryText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Library);

    public string LibraryText
    {
        get => _libraryText;
        set => this.RaiseAndSetIfChanged(ref _libraryText, value);
    }
}
