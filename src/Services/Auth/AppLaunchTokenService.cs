using System.Threading.Tasks;
using GameLauncher.Services.Session;

namespace GameLauncher.Services.Auth;

/// <summary>
/// A launch token issued for the signed-in user; its values fill the auth placeholders of the
/// launch arguments.
/// </summary>
public class AppLaunchTokenContext
{
    public string UserId { get; init; }
    public string Token { get; init; }
}

public static class AppLaunchTokenService
{
    /// <summary>
    /// Launch tokens are issued to a signed-in user by the sign-in service, which this launcher
    /// does not include (GuestSessionService stands in for it): nobody is signed in, so there is
    /// no token.
    /// </summary>
    public static Task<AppLaunchTokenContext> RequestTokenAsync(IUserSessionService sessionService)
    {
        return Task.FromResult<AppLaunchTokenContext>(null);
    }
}
