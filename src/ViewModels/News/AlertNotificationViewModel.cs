/*
 * Keeps the alerts for the notification area in a collection that the view binds to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameLauncher.Models.News;
using ReactiveUI;

namespace GameLauncher.ViewModels.News;

public class AlertNotificationViewModel : ReactiveObject
{
    public ObservableCollection<MainNews> Alerts { get; } = new();

    /// <summary>
    /// Replaces the alerts rather than appending to them, because the old ones are cleared first.
    /// </summary>
    public void SetAlerts(IEnumerable<MainNews> alerts)
    {
        Alerts.Clear();
        foreach (var alert in alerts)
        {
            Alerts.Add(alert);
        }
    }

    public void ClearAlerts()
    {
        Alerts.Clear();
    }
}
