// Stand-in for the launcher's sign-in service, which is not rebuilt: a session in which nobody is
// signed in, so the launcher runs as a guest and no launch token is issued.
namespace GameLauncher.Services.Session;

public class GuestSessionService : IUserSessionService
{
}
