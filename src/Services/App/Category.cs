/*
 * Declares Category, an enum with no members.
 */
namespace GameLauncher.Services.App;

public enum Category
{
}
