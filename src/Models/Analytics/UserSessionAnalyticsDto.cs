namespace GameLauncher.Models.Analytics;

public enum AnalyticsEventType
{
    LauncherStarted,
    Heartbeat,
    GameStarted,
    GameEnded,
    LauncherClosed
}

/// <summary>
/// One launcher-session event as posted to the backend's user-session route.
/// </summary>
public class UserSessionAnalyticsDto
{
    public string UserId { get; set; }
    public string GuestId { get; set; }
    public string SessionId { get; set; }
    public int EventType { get; set; }
    public long? AppId { get; set; }
    public string AppTitle { get; set; }
    public long LauncherBuildId { get; set; }
}
