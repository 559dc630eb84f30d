using static System.Net.Mime.MediaTypeNames;

namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// Numbers follow declaration order; add new members at the end to keep existing values unchanged.
/// </summary>
public enum LauncherWebhookEventType
{
    /// <summary>
    /// None is value zero, so an unset event type never names a real event.
    /// </summary>
    None,
    BuildCreated,  // When a new build is created
    BuildUpdated,  // When a build is updated
    AppCreated,    // When a new app is created
    AppUpdated,    // When an existing app is updated

    // User events
    UserRegistered, // When a user registers
    UserLoggedIn,   // When an existing user logs in
    UserStartedSession,     // When a user untracked start a session (if you track user session outside this)
    UserEndedSession,     // When a user untracked end a session (if you track user session outside this)
    UserDisconnected,     // When a user disconnected normally (not timeout)
    UserCheated,        // When a user cheated or game closed abnormally
    UserReported,       // When a user reports another user
    UserFeedback        // When a user submits feedback
}
