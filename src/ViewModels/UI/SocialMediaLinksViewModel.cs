/*
 * Works out each social icon's visibility and each custom link's tooltip on every read. The value
 * comes from the selected app's URL settings, with the launcher configuration as fallback. Nothing
 * is cached, and UpdateVisibility raises a change for all properties so that bindings read them
 * again. Until SetMainWindow is called, every link resolves to null and every icon is hidden.
 */
using System;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Services.Configuration;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

/// <summary>
/// Which social icons show. An icon shows when the selected app's link, or else the launcher's,
/// is set; a click opens the same link (SocialMediaLinksControl).
/// </summary>
public class SocialMediaLinksViewModel : ReactiveObject
{
    /// <summary>
    /// All five custom links share this one icon.
    /// </summary>
    private const string CustomLinkIcon = "fa-solid fa-link";
    private MainWindow _mainWindow;

    /// <summary>
    /// Each pair names the same link on the app settings and on the launcher configuration.
    /// </summary>
    public bool IsDiscordVisible => IsSet(u => u.DiscordUrl, c => c.DiscordUrl);
    public bool IsFacebookVisible => IsSet(u => u.FacebookUrl, c => c.FacebookUrl);
    public bool IsXVisible => IsSet(u => u.XUrl, c => c.XUrl);
    public bool IsInstagramVisible => IsSet(u => u.InstagramUrl, c => c.InstagramUrl);
    public bool IsYouTubeVisible => IsSet(u => u.YouTubeUrl, c => c.YouTubeUrl);
    public bool IsTwitchVisible => IsSet(u => u.TwitchUrl, c => c.TwitchUrl);
    public bool IsTikTokVisible => IsSet(u => u.TikTokUrl, c => c.TikTokUrl);
    public bool IsPatreonVisible => IsSet(u => u.PatreonUrl, c => c.PatreonUrl);
    public bool IsKickstarterVisible => IsSet(u => u.KickstarterUrl, c => c.KickstarterUrl);
    public bool IsRedditVisible => IsSet(u => u.RedditUrl, c => c.RedditUrl);
    public bool IsTelegramVisible => IsSet(u => u.TelegramUrl, c => c.TelegramUrl);
    public bool IsThreadsVisible => IsSet(u => u.ThreadsUrl, c => c.ThreadsUrl);
    public bool IsBlueskyVisible => IsSet(u => u.BlueskyUrl, c => c.BlueskyUrl);
    public bool IsCustomLinkVisible => IsSet(u => u.CustomLinkUrl, c => c.CustomLinkUrl);
    public bool IsCustomLink2Visible => IsSet(u => u.CustomLink2Url, c => c.CustomLink2Url);
    public bool IsCustomLink3Visible => IsSet(u => u.CustomLink3Url, c => c.CustomLink3Url);
    public bool IsCustomLink4Visible => IsSet(u => u.CustomLink4Url, c => c.CustomLink4Url);
    public bool IsCustomLink5Visible => IsSet(u => u.CustomLink5Url, c => c.CustomLink5Url);

    /// <summary>
    /// Each tooltip is the resolved URL itself, or null when neither side has one.
    /// </summary>
    public string CustomLinkTooltip => Resolve(u => u.CustomLinkUrl, c => c.CustomLinkUrl);
    public string CustomLink2Tooltip => Resolve(u => u.CustomLink2Url, c => c.CustomLink2Url);
    public string CustomLink3Tooltip => Resolve(u => u.CustomLink3Url, c => c.CustomLink3Url);
    public string CustomLink4Tooltip => Resolve(u => u.CustomLink4Url, c => c.CustomLink4Url);
    public string CustomLink5Tooltip => Resolve(u => u.CustomLink5Url, c => c.CustomLink5Url);

    public string CustomLinkIconValue => CustomLinkIcon;
    public string CustomLink2IconValue => CustomLinkIcon;
    public string CustomLink3IconValue => CustomLinkIcon;
    public string CustomLink4IconValue => CustomLinkIcon;
    public string CustomLink5IconValue => CustomLinkIcon;

    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
    }

    /// <summary>
    /// Re-reads every link, for the selected app and the launcher's current links.
    /// </summary>
    public void UpdateVisibility()
    {
        // An empty property name tells bindings that every property changed.
        this.RaisePropertyChanged(string.Empty);
    }

    /// <summary>
    /// The app's link when it is not null, else the launcher's, as a click resolves it.
    /// </summary>
    private string Resolve(Func<AppURLSettings, string> appUrl, Func<ILauncherConfigurationService, string> launcherUrl)
    {
        var urls = _mainWindow?.CurrentApp?.App?.URLSettings;
        var config = _mainWindow?.LauncherConfigService;
        // Only null falls back to the launcher. An app link that is empty or whitespace stops the
        // fallback, so that icon stays hidden even when the launcher's link is set. A missing
        // window, app or URL settings also counts as null.
        return (urls == null ? null : appUrl(urls)) ?? (config == null ? null : launcherUrl(config));
    }

    private bool IsSet(Func<AppURLSettings, string> appUrl, Func<ILauncherConfigurationService, string> launcherUrl)
    {
        // A link that is only whitespace counts as unset.
        return !string.IsNullOrWhiteSpace(Resolve(appUrl, launcherUrl));
    }
}
