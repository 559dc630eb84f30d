namespace GameLauncher.Services.Session;

/// <summary>
/// The signed-in user's session.
/// </summary>
public interface IUserSessionService
{
}
