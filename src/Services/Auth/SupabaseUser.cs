/*
 * Declares SupabaseUser, a class with no members and no state.
 */
namespace GameLauncher.Services.Auth;

public class SupabaseUser
{
}
