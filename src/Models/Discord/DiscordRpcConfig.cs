/*
 * Declares a configuration type that holds no members.
 */
namespace GameLauncher.Models.Discord;

public class DiscordRpcConfig
{
}
