/*
 * Supplies fixed English tooltip strings for the social links, server status, environment choice
 * and reload; every property returns a constant.
 */
namespace GameLauncher.Localization;

/// <summary>
/// Tooltip texts bound from the views through x:Static.
/// </summary>
public class DesktopTooltips
{
    /// <summary>
    /// Created once at type initialization. The texts are instance properties, so bindings go
    /// through this shared instance.
    /// </summary>
    public static DesktopTooltips Instance { get; } = new();

    public string DiscordTooltip => "Discord";
    public string FacebookTooltip => "Facebook";
    public string XTooltip => "X";
    public string InstagramTooltip => "Instagram";
    public string YouTubeTooltip => "YouTube";
    public string TwitchTooltip => "Twitch";
    public string TikTokTooltip => "TikTok";
    public string PatreonTooltip => "Patreon";
    public string KickstarterTooltip => "Kickstarter";
    public string RedditTooltip => "Reddit";
    public string TelegramTooltip => "Telegram";
    public string ThreadsTooltip => "Threads";
    public string BlueskyTooltip => "Bluesky";
    public string ServerStatus => "Status of the game's server";
    public string EnvironmentSelector => "Choose the environment to play";
    public string ReindexB => "Reload the apps and their news";
}
