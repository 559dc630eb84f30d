/*
 * Defines the stored shape of one app's configuration: a keyed row tied to a user, with a
 * database-generated row version for concurrency checks, length-capped text fields, and grouped
 * settings objects. Every settings group and the Environments list is created in its initializer,
 * so a newly constructed AppDto has no null groups, and each group carries its own defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using GameLauncher.Models.App;

namespace GameLauncher.API.Models.AppModel
{
	/// <summary>
	/// Backend Gateway App entity model representing an application configuration and settings
	/// </summary>
	public class AppDto
	{
		/// <summary>
		/// Primary key of the app row.
		/// </summary>
		[Key]
		public long Id { get; set; }

		/// <summary>
		/// Declared as the foreign key for a navigation named User; it starts as an empty string
		/// rather than null.
		/// </summary>
		[ForeignKey("User")]
		public string UserId { get; set; } = string.Empty;

		/// <summary>
		/// Timestamp makes RowVersion a database-generated concurrency token, so saving a copy
		/// loaded before another update fails instead of overwriting it.
		/// </summary>
		[Timestamp]
		public byte[] RowVersion { get; set; }

		public bool IsActiveBySystem { get; set; } = true;

		[Required]
		[MaxLength(50)]
		public string Title { get; set; } = "Untitled App";

		/// <summary>
		/// Required together with an empty-string default means a data-annotation validation pass
		/// rejects the default until a subtitle is set.
		/// </summary>
		[Required]
		[MaxLength(100)]
		public string SubTitle { get; set; } = "";

		[MaxLength(500)]
		public string Description { get; set; } = "";

		public int VersionFormat { get; set; } = 1;

		public AppControlPanelSettings ControlPanelSettings { get; set; } = new();

		public AppPlatformsSettings PlatformsSettings { get; set; } = new();

		public AppAdvancedSettings AdvancedSettings { get; set; } = new();

		public AppAddonServicesSettings AddonServicesSettings { get; set; } = new();

		public AppIntegrationsSettings IntegrationsSettings { get; set; } = new();

		public AppCategoriesSettings CategoriesSettings { get; set; } = new();

		public AppAppearanceSettings AppearanceSettings { get; set; } = new();

		public AppURLSettings URLSettings { get; set; } = new();

		public AppWebhooksSettings WebhooksSettings { get; set; } = new();

		/// <summary>
		/// Both dates take the construction time in UTC; nothing in this class updates UpdatedDate
		/// afterwards.
		/// </summary>
		public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.UtcNow;

		public DateTimeOffset UpdatedDate { get; set; } = DateTimeOffset.UtcNow;

		public List<AppEnvironmentDto> Environments { get; set; } = new List<AppEnvironmentDto>();
	}

	#region Control Panel

	public class AppControlPanelSettings
	{
		// Is app/game available for download and play
		public bool IsEnabled { get; set; } = true;

		/// <summary>
		/// Text shown to players, capped at 500 characters.
		/// </summary>
		[MaxLength(500)]
		public string AlertMessage { get; set; } = string.Empty;

		public bool MaintenanceMode { get; set; } = false;
	}
	#endregion

	#region Categories

	public class AppCategoriesSettings
	{
		public bool FreeToPlay { get; set; } = false;

		public bool SinglePlayer { get; set; } = false;

		public bool Multiplayer { get; set; } = false;

		/// <summary>
		/// Windows is the only category switched on by default.
		/// </summary>
		public bool Windows { get; set; } = true;

		public bool Mobile { get; set; } = false;
		public bool MacOS { get; set; } = false;
		public bool Linux { get; set; } = false;
	}
	#endregion

	#region Addon Services Settings

	public class AppAddonServicesSettings
	{
		/// <summary>
		/// Every addon service starts disabled.
		/// </summary>
		public bool LoginSystemEnabled { get; set; } = false;

		// OPTIONAL Systems
		public bool AntiCheatSystemEnabled { get; set; } = false;

		public bool AIChatSupportEnabled { get; set; } = false;

		public bool MarketplaceEnabled { get; set; } = false;
	}
	#endregion

	#region Integrations

	public class AppIntegrationsSettings
	{
		public bool DiscordEnabled { get; set; } = false;
		public bool SlackEnabled { get; set; } = false;
		public bool GitHubEnabled { get; set; } = false;

		/// <summary>
		/// Discord rich-presence options sit inside the integrations group and exist even while
		/// DiscordEnabled is false.
		/// </summary>
		public AppDiscordRPCSettings DiscordRPC { get; set; } = new();
	}

	public class AppDiscordRPCSettings
	{
		public bool EnableParty { get; set; } = false;
		[MaxLength(32)]
		public string ButtonLabel { get; set; } = "Join Game";
		[MaxLength(512)]
		public string ButtonUrl { get; set; } = "";
		[MaxLength(128)]
		public string PartyIdFormat { get; set; } = "";
		/// <summary>
		/// Party size defaults to 4 players.
		/// </summary>
		public int PartyMaxSize { get; set; } = 4;
	}
	#endregion
}
