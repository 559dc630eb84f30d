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
    /// Null when no token can be issued.
    /// </summary>
    public static Task<AppLaunchTokenContext> RequestTokenAsync(IUserSessionService sessionService)
    {
        return Task.FromResult<AppLaunchTokenContext>(null);
    }
}
