using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Services.Navigation;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

/// <summary>
/// The top bar's Library entry: it opens the game library, and when it is already open goes
/// back to the main page.
/// </summary>
public partial class LibraryControl : UserControl
{
    public LibraryViewModel Library { get; } = new();
    public ListElementViewModel Selection { get; } = new();

    public LibraryControl()
    {
        InitializeComponent();
        DataContext = this;
    }

    public bool IsSelected
    {
        get => Selection.IsSelected;
        set => Selection.IsSelected = value;
    }

    public string LibraryText => Library.LibraryText;

    private void Library_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.Instance.NavigateTo(IsSelected ? NavigationPage.PatchAndNews : NavigationPage.GameLibrary);
    }
}
