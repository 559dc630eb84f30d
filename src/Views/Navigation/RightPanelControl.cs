using Avalonia.Controls;
using Avalonia.Data;
using GameLauncher.ViewModels.Navigation;

namespace GameLauncher.Views.Navigation;

/// <summary>
/// The right panel; its content (news, alerts, news detail) is declared in MainWindow.axaml.
/// </summary>
public class RightPanelControl : UserControl
{
    public RightPanelViewModel ViewModel { get; } = new();

    public RightPanelControl()
    {
        DataContext = ViewModel;
        Bind(IsVisibleProperty, new Binding(nameof(RightPanelViewModel.IsVisible)));
    }
}
