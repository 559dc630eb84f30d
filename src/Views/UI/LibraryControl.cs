using Avalonia.Controls;

namespace GameLauncher.Views.UI;

public class LibraryControl : UserControl
{
    public bool IsSelected { get; set; }
}
