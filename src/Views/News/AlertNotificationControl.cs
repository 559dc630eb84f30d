using Avalonia.Controls;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

public class AlertNotificationControl : UserControl
{
    public AlertNotificationViewModel ViewModel { get; } = new();
}
