/*
 * Three alert kinds for news items: announcement, alert and critical.
 */
namespace GameLauncher.Models.News;

public enum AlertType
{
    ANNOUNCEMENT,
    ALERT,
    CRITICAL
}
