using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Models.Analytics;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Services.Session;

/// <summary>
/// Manages launcher session tracking and automatic heartbeat to backend.
/// Tracks sessions by persistent guest ID for analytics purposes.
/// </summary>
public class LauncherSessionManager : IDisposable
{
    private string _sessionId;
    private readonly System.Threading.Timer? _heartbeatTimer;
    private readonly HttpClient _httpClient;
    private readonly string _apiKey;
    private readonly string _baseUrl;
    private bool _isClosing;
    private bool _disposed;

    // Track currently running session state
    private long? _currentAppId;
    private string? _currentAppTitle;
    
    /// <summary>
    /// Gets the unique session ID for this launcher instance.
    /// </summary>
    public string SessionId => _sessionId;

    /// <summary>
    /// Gets the persistent guest ID from GuestIdManager.
    /// </summary>
    public string GuestId => GuestIdManager.Instance.GuestId;

    /// <summary>
    /// Initializes a new session manager for tracking launcher analytics.
    /// </summary>
    /// <param name="httpClient">HTTP client for making API calls.</param>
    /// <param name="apiKey">API key for authentication.</param>
    /// <param name="baseUrl">Backend base URL.</param>
    public LauncherSessionManager(HttpClient httpClient, string apiKey, string baseUrl)
    {
        _httpClient = httpClient;
        _apiKey = apiKey;
        // Removing a trailing '/' keeps the request URL to a single slash. A base ending in "/"
        // still yields "<base>/user-session".
        _baseUrl = baseUrl.TrimEnd('/');
        // A new session ID for each manager instance, while the guest ID stays the same across
        // restarts.
        _sessionId = Guid.NewGuid().ToString("N");

        // Get persistent guest ID (GUID format)
        string guestId = GuestIdManager.Instance.GuestId;

        Console.WriteLine($"[LauncherSessionManager] Initialized with SessionId: {_sessionId}, GuestId: {guestId}");

        // Send launcher started event
        _ = Task.Run(async () => await SendAnalyticsEvent((int)AnalyticsEventType.LauncherStarted));

        // Start heartbeat timer (60 seconds interval)
        _heartbeatTimer = new System.Threading.Timer(SendHeartbeat, null, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));
    }

    /// <summary>
    /// Sends a heartbeat to keep the session alive.
    /// </summary>
    private async void SendHeartbeat(object? state)
    {
        if (_isClosing || _disposed)
            return;

        // The timer callback is async void, so any exception escaping here could not be caught by
        // a caller.
        try
        {
            // Send heartbeat with current app info if available
            await SendAnalyticsEvent((int)AnalyticsEventType.Heartbeat, _currentAppId, _currentAppTitle);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sends an analytics event to the backend.
    /// </summary>
    /// <param name="eventType">Type of analytics event.</param>
    /// <param name="appId">Optional application ID.</param>
    /// <param name="appTitle">Optional application title.</param>
    private async Task SendAnalyticsEvent(int eventType, long? appId = null, string? appTitle = null)
    {
        try
        {
            var analyticsData = new UserSessionAnalyticsDto
            {
                UserId = null, // Always null
                GuestId = GuestIdManager.Instance.GuestId,
                SessionId = _sessionId,
                EventType = eventType,
                AppId = appId,
                AppTitle = appTitle,
                LauncherBuildId = LauncherConfig.LAUNCHER_BUILD_ID
            };

            // Camel-case naming sends GuestId as "guestId", SessionId as "sessionId", and so on.
            var json = JsonSerializer.Serialize(analyticsData, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // The key goes on this request only, so the HttpClient passed in keeps its own headers.
            var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}/user-session") { Content = content };
            request.Headers.Add("X-API-KEY", _apiKey);

            // The response status is not inspected. Only thrown exceptions are caught, and those
            // are discarded.
            await _httpClient.SendAsync(request);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Gets a human-readable name for an event type.
    /// </summary>
    /// <param name="eventType">Event type code.</param>
    /// <returns>Human-readable event name.</returns>
    private static string GetEventTypeName(int eventType) =>
        eventType switch
        {
            (int)AnalyticsEventType.Heartbeat => "Heartbeat",
            (int)AnalyticsEventType.LauncherStarted => "Launcher Started",
            (int)AnalyticsEventType.LauncherClosed => "Launcher Closed",
            (int)AnalyticsEventType.GameStarted => "Game Started",
            (int)AnalyticsEventType.GameEnded => "Game Ended",
            _ => $"Unknown Event ({eventType})"
        };

    /// <summary>
    /// Called when a game is started to track analytics.
    /// </summary>
    /// <param name="appId">The ID of the game being started.</param>
    /// <param name="appTitle">The title of the game being started.</param>
    public async Task OnGameStarted(long appId, string appTitle)
    {
        _currentAppId = appId;
        _currentAppTitle = appTitle;
        await SendAnalyticsEvent((int)AnalyticsEventType.GameStarted, appId, appTitle);
    }

    /// <summary>
    /// Called when a game is stopped to track analytics.
    /// </summary>
    public async Task OnGameStopped()
    {
        // Capture info before clearing
        var appId = _currentAppId;
        var appTitle = _currentAppTitle;

        _currentAppId = null;
        _currentAppTitle = null;

        await SendAnalyticsEvent((int)AnalyticsEventType.GameEnded, appId, appTitle);
    }

    /// <summary>
    /// Called when the launcher is closing to send final analytics event.
    /// </summary>
    public async Task OnLauncherClosing()
    {
        // Setting the flag first makes any heartbeat that fires during shutdown return without
        // sending.
        _isClosing = true;
        _heartbeatTimer?.Dispose();

        try
        {
            // The current game, if any, is reported with the close event.
            await SendAnalyticsEvent((int)AnalyticsEventType.LauncherClosed, _currentAppId, _currentAppTitle);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Disposes the session manager and stops background tasks.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        // The flags are set before OnLauncherClosing runs. That still sends, because
        // SendAnalyticsEvent checks neither flag; it is skipped when it has already been called.
        bool closeSent = _isClosing;
        _disposed = true;
        _isClosing = true;
        _heartbeatTimer?.Dispose();

        // Wait briefly for the launcher closed event to complete
        try
        {
            // Blocks for at most 1 s. If the post is slower, Dispose returns and the request keeps
            // running.
            if (!closeSent)
                OnLauncherClosing().Wait(TimeSpan.FromSeconds(1));
        }
        catch
        {
            // Ignore errors during disposal
        }
    }
}
