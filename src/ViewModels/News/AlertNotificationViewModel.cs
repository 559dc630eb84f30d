using ReactiveUI;

namespace GameLauncher.ViewModels.News;

public class AlertNotificationViewModel : ReactiveObject
{
    public void ClearAlerts()
    {
    }
}
