using System;
using GameLauncher.Services.Auth;

namespace GameLauncher.Services.Session;

/// <summary>
/// Event arguments for when the user session changes.
/// </summary>
public class UserSessionChangedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the current user, or null if not authenticated.
    /// </summary>
    public SupabaseUser? User { get; }

    /// <summary>
    /// Gets whether the user is authenticated.
    /// </summary>
    public bool IsAuthenticated { get; }

    /// <summary>
    /// Gets whether the user is a guest.
    /// </summary>
    public bool IsGuest { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UserSessionChangedEventArgs"/> class.
    /// </summary>
    public UserSessionChangedEventArgs(SupabaseUser? user, bool isAuthenticated, bool isGuest)
    {
        // The three values are stored as given. Nothing checks that they agree with each other,
        // for example a null User with IsAuthenticated true.
        User = user;
        IsAuthenticated = isAuthenticated;
        IsGuest = isGuest;
    }
}
