using Avalonia.Controls;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

/// <summary>
/// The app's alerts; critical ones are marked red.
/// </summary>
public partial class AlertNotificationControl : UserControl
{
    public AlertNotificationViewModel ViewModel { get; } = new();

    public AlertNotificationControl()
    {
        InitializeComponent();
        DataContext = ViewModel;
    }
}
