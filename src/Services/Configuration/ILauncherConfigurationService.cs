/*
 * Declares the read side and the single write of the launcher-wide links: getters for every stored
 * URL, and UpdateUrls, which hands over every link, visibility flag, button style and layout
 * switch in one call. The contract has no setters, so the values change only through UpdateUrls. A
 * caller that updates one link must pass all the others again, because the method takes the whole
 * set at once.
 */
namespace GameLauncher.Services.Configuration;

/// <summary>
/// The launcher-wide links: the news manifest's URLs and the launcher's own social links, which
/// stand in for an app that has none.
/// </summary>
public interface ILauncherConfigurationService
{
    /// <summary>
    /// Each getter returns whatever the last UpdateUrls call gave; before any call its value
    /// depends on the implementation.
    /// </summary>
    string MyAccountUrl { get; }
    string WebpageUrl { get; }
    string PatchNotesUrl { get; }
    string ReportBugUrl { get; }
    /// <summary>
    /// Thirteen social links follow, DiscordUrl to BlueskyUrl, in the same order as their URL
    /// parameters and show flags in UpdateUrls.
    /// </summary>
    string DiscordUrl { get; }
    string FacebookUrl { get; }
    string XUrl { get; }
    string InstagramUrl { get; }
    string YouTubeUrl { get; }
    string TwitchUrl { get; }
    string TikTokUrl { get; }
    string PatreonUrl { get; }
    string KickstarterUrl { get; }
    string RedditUrl { get; }
    string TelegramUrl { get; }
    string ThreadsUrl { get; }
    string BlueskyUrl { get; }
    /// <summary>
    /// Five custom link slots: the first has no number and the others run 2 to 5, matching their
    /// parameters and show flags.
    /// </summary>
    string CustomLinkUrl { get; }
    string CustomLink2Url { get; }
    string CustomLink3Url { get; }
    string CustomLink4Url { get; }
    /// <summary>
    /// The last readable link; the remaining UpdateUrls arguments have no getter in this contract.
    /// </summary>
    string CustomLink5Url { get; }

    /// <summary>
    /// Replaces every link at once. Each navigation button comes with its icon style and whether
    /// it is hidden or highlighted.
    /// </summary>
    void UpdateUrls(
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
        bool hideDownloads, bool hideRefreshButton);
}
