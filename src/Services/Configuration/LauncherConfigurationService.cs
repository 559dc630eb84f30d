/*
 * Stores the launcher-wide links as plain properties with private setters, so every change comes
 * through UpdateUrls. UpdateUrls copies each URL argument into the property of the same name, and
 * a property keeps its value until the next call. Before the first call every property is null.
 * The class raises no change events, so readers must read the properties again after an update to
 * see the new links.
 */
namespace GameLauncher.Services.Configuration;

/// <summary>
/// Holds the launcher-wide links last given to UpdateUrls.
/// </summary>
public class LauncherConfigurationService : ILauncherConfigurationService
{
    /// <summary>
    /// Null until UpdateUrls runs; the same holds for every URL property below.
    /// </summary>
    public string MyAccountUrl { get; private set; }
    public string WebpageUrl { get; private set; }
    public string PatchNotesUrl { get; private set; }
    public string ReportBugUrl { get; private set; }
    /// <summary>
    /// The social links, Discord through Bluesky, are stored one per service with no fallback
    /// between them.
    /// </summary>
    public string DiscordUrl { get; private set; }
    public string FacebookUrl { get; private set; }
    public string XUrl { get; private set; }
    public string InstagramUrl { get; private set; }
    public string YouTubeUrl { get; private set; }
    public string TwitchUrl { get; private set; }
    public string TikTokUrl { get; private set; }
    public string PatreonUrl { get; private set; }
    public string KickstarterUrl { get; private set; }
    public string RedditUrl { get; private set; }
    public string TelegramUrl { get; private set; }
    public string ThreadsUrl { get; private set; }
    public string BlueskyUrl { get; private set; }
    /// <summary>
    /// The unnumbered slot is the first custom link; the numbered ones follow it.
    /// </summary>
    public string CustomLinkUrl { get; private set; }
    public string CustomLink2Url { get; private set; }
    public string CustomLink3Url { get; private set; }
    public string CustomLink4Url { get; private set; }
    public string CustomLink5Url { get; private set; }

    /// <summary>
    /// Each URL property gets its argument as is, with no trimming or checks, so a null or blank
    /// argument replaces the old link.
    /// </summary>
    public void UpdateUrls(
        string myAccountUrl, string webpageUrl, string storeUrl, string patchNotesUrl, string reportBugUrl,
        string discordUrl, string facebookUrl, string xUrl, string instagramUrl, string youTubeUrl, string twitchUrl,
        string tikTokUrl, string patreonUrl, string kickstarterUrl, string redditUrl, string telegramUrl,
        string threadsUrl, string blueskyUrl,
        string customLinkUrl, string customLink2Url, string customLink3Url, string customLink4Url, string customLink5Url,
        string newsUrl, string galleryUrl, string supportUrl, string faqUrl,
        bool showMyAccount, bool showWebpage, bool showPatchNotes, bool showReportBug,
        bool showDiscord, bool showFacebook, bool showX, bool showInstagram, bool showYouTube, bool showTwitch,
        bool showTikTok, bool showPatreon, bool showKickstarter, bool showReddit, bool showTelegram,
        bool showThreads, bool showBluesky,
        bool showCustomLink, bool showCustomLink2, bool showCustomLink3, bool showCustomLink4, bool showCustomLink5,
        bool showNews, bool showGallery, bool showSupport, bool showFaq,
        string myAccountButtonStyle, bool myAccountButtonHidden, bool myAccountButtonHighlighted,
        string webpageButtonStyle, bool webpageButtonHidden, bool webpageButtonHighlighted,
        string storeButtonStyle, bool storeButtonHidden, bool storeButtonHighlighted,
        string patchNotesButtonStyle, bool patchNotesButtonHidden, bool patchNotesButtonHighlighted,
        string reportBugButtonStyle, bool reportBugButtonHidden, bool reportBugButtonHighlighted,
        string newsButtonStyle, bool newsButtonHidden, bool newsButtonHighlighted,
        string galleryButtonStyle, bool galleryButtonHidden, bool galleryButtonHighlighted,
        string supportButtonStyle, bool supportButtonHidden, bool supportButtonHighlighted,
        string faqButtonStyle, bool faqButtonHidden, bool faqButtonHighlighted,
        string libraryButtonStyle, bool libraryButtonHidden, bool libraryButtonHighlighted,
        string socialIconStyle, string socialIconBackground,
        bool hideTopNavigation, bool hideSocialIcons, bool hideNewsSlideshow, bool hideSubNews, bool hideAlerts,
        bool hideEnvironmentSelector, bool hideVersionText, bool hideServerStatus, bool hideLibrary,
        bool hideDownloads, bool hideRefreshButton)
    {
        // The assignments are independent of one another, so their order has no effect on the
        // result.
        MyAccountUrl = myAccountUrl;
        WebpageUrl = webpageUrl;
        PatchNotesUrl = patchNotesUrl;
        ReportBugUrl = reportBugUrl;
        DiscordUrl = discordUrl;
        FacebookUrl = facebookUrl;
        XUrl = xUrl;
        InstagramUrl = instagramUrl;
        YouTubeUrl = youTubeUrl;
        TwitchUrl = twitchUrl;
        TikTokUrl = tikTokUrl;
        PatreonUrl = patreonUrl;
        KickstarterUrl = kickstarterUrl;
        RedditUrl = redditUrl;
        TelegramUrl = telegramUrl;
        ThreadsUrl = threadsUrl;
        BlueskyUrl = blueskyUrl;
        // The custom slots copy across by number: customLinkUrl fills CustomLinkUrl,
        // customLink2Url fills CustomLink2Url, and so on up to 5.
        CustomLinkUrl = customLinkUrl;
        CustomLink2Url = customLink2Url;
        CustomLink3Url = customLink3Url;
        CustomLink4Url = customLink4Url;
        CustomLink5Url = customLink5Url;
    }
}
