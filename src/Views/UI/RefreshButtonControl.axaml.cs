/*
 * Gives the control its own new RefreshButtonViewModel as DataContext and re-raises the inner
 * button's click as RefreshClicked for the hosting view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Projektanker.Icons.Avalonia;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

public partial class RefreshButtonControl : UserControl
{
    private readonly RefreshButtonViewModel _viewModel;

    // Forwards the button click to the parent view
    public event EventHandler<RoutedEventArgs>? RefreshClicked;

    public RefreshButtonControl()
    {
        InitializeComponent();
        _viewModel = new RefreshButtonViewModel();
        DataContext = _viewModel;
    }

    private void Button_RefreshAll_Click(object? sender, RoutedEventArgs e)
    {
        // If nothing is subscribed, the click is dropped; the sender is this control rather than
        // the button.
        RefreshClicked?.Invoke(this, e);
    }
}
