/*
 * Plain settings models for one app: appearance, the Windows platform's primary and secondary
 * executable fields and an optional link, social and custom link URLs, and two groups with no
 * members. They hold data only and do no validation. Strings start as null; only LogoHeight,
 * AccentColorOpacity and Windows have initial values.
 */
namespace GameLauncher.API.Models.AppModel
{
	/// <summary>
	/// Has no properties, so an instance carries no data.
	/// </summary>
	public class AppAdvancedSettings
	{
	}

	public class AppAppearanceSettings
	{
		public string LogoUrl { get; set; }
		public string IconUrl { get; set; }
		/// <summary>
		/// Starts at 120 unless set; nothing here limits the value.
		/// </summary>
		public int LogoHeight { get; set; } = 120;
		public string BackgroundUrl { get; set; }
		public bool UseCustomBackground { get; set; }
		public string ThemeColor { get; set; }
		public string AccentColor { get; set; }
		/// <summary>
		/// Starts fully opaque at 1.0; no range is enforced, so values outside 0..1 pass through
		/// unchanged.
		/// </summary>
		public double AccentColorOpacity { get; set; } = 1.0;
		public bool AccentBlurEnabled { get; set; }
		public string ProgressBarPrimaryColor { get; set; }
		public string ProgressBarSecondaryColor { get; set; }
		/// <summary>
		/// "Glass", "None" or anything else for the framed social icons.
		/// </summary>
		public string SocialIconBackground { get; set; }
		/// <summary>
		/// "White" tints the social icons; anything else keeps their brand colours.
		/// </summary>
		public string SocialIconColor { get; set; }
	}

	public class AppPlatformsSettings
	{
		/// <summary>
		/// Initialized so a new object always has a Windows configuration to read; it can still be
		/// assigned null.
		/// </summary>
		public AppPlatformConfiguration Windows { get; set; } = new();
	}

	public class AppPlatformConfiguration
	{
		public string ExecutableName { get; set; }
		public string ExecutableExtension { get; set; }
		public string AbbreviatedName { get; set; }
		public string DisplayName { get; set; }
		public string LaunchArguments { get; set; }
		public string InstanceArgumentOverrides { get; set; }
		/// <summary>
		/// Pairs with the Secondary* properties below, which repeat the primary executable fields
		/// for a second executable.
		/// </summary>
		public bool EnableSecondaryExecutable { get; set; }
		public string SecondaryExecutableName { get; set; }
		public string SecondaryExecutableExtension { get; set; }
		public string SecondaryAbbreviatedName { get; set; }
		public string SecondaryDisplayName { get; set; }
		public string SecondaryLaunchArguments { get; set; }
		public string SecondaryInstanceArgumentOverrides { get; set; }
		/// <summary>
		/// Set for a link-only app: there is nothing to install, the play button opens this URL.
		/// </summary>
		public string LinkUrl { get; set; }
	}

	public class AppURLSettings
	{
		public string DiscordUrl { get; set; }
		public string FacebookUrl { get; set; }
		public string XUrl { get; set; }
		public string InstagramUrl { get; set; }
		public string YouTubeUrl { get; set; }
		public string TwitchUrl { get; set; }
		public string TikTokUrl { get; set; }
		public string PatreonUrl { get; set; }
		public string KickstarterUrl { get; set; }
		public string RedditUrl { get; set; }
		public string TelegramUrl { get; set; }
		public string ThreadsUrl { get; set; }
		public string BlueskyUrl { get; set; }
		/// <summary>
		/// Five numbered custom link slots; this class has no label fields for them.
		/// </summary>
		public string CustomLinkUrl { get; set; }
		public string CustomLink2Url { get; set; }
		public string CustomLink3Url { get; set; }
		public string CustomLink4Url { get; set; }
		public string CustomLink5Url { get; set; }
	}

	public class AppWebhooksSettings
	{
	}
}
