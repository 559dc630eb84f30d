/*
 * Serves the launcher's texts by ID from one fixed English table. Get returns the table's text, or
 * the enum member's name when the table lacks that ID. The overload with arguments passes that
 * text to string.Format, so {0} and {1} take the arguments in order. The language name and flow
 * direction are constants.
 */
using System.Collections.Generic;
using Avalonia.Media;

namespace GameLauncher.Localization;

public enum DesktopLocalizationID
{
    CURRENT_APP_VERSION,
    CURRENT_APP_VERSION_LEGACY,
    CURRENT_APP_VERSION_NO_REGION,
    CURRENT_APP_VERSION_NO_REGION_LEGACY,
    Desktop_Common_Environment,
    Desktop_Common_Offline,
    Desktop_Common_Online,
    Desktop_LeftPanel_AlreadyInstalled,
    Desktop_LeftPanel_LocateTheGame,
    Desktop_Library_Library,
    Desktop_MainUI_NoValidBuild,
    Desktop_Tooltip_SlowDownloadWarning
}

/// <summary>
/// The launcher's texts. English is the only language.
/// </summary>
public static class DesktopLocalization
{
    /// <summary>
    /// Has an entry for each of the twelve IDs; an ID added to the enum without an entry here shows
    /// its own name as its text.
    /// </summary>
    private static readonly Dictionary<DesktopLocalizationID, string> English = new()
    {
        [DesktopLocalizationID.CURRENT_APP_VERSION] = "{0} - Version {1}",
        [DesktopLocalizationID.CURRENT_APP_VERSION_LEGACY] = "{0} - Build {1}",
        [DesktopLocalizationID.CURRENT_APP_VERSION_NO_REGION] = "Version {0}",
        [DesktopLocalizationID.CURRENT_APP_VERSION_NO_REGION_LEGACY] = "Build {0}",
        [DesktopLocalizationID.Desktop_Common_Environment] = "Environment",
        [DesktopLocalizationID.Desktop_Common_Offline] = "Offline",
        [DesktopLocalizationID.Desktop_Common_Online] = "Online",
        [DesktopLocalizationID.Desktop_LeftPanel_AlreadyInstalled] = "Already installed?",
        [DesktopLocalizationID.Desktop_LeftPanel_LocateTheGame] = "Locate the game",
        [DesktopLocalizationID.Desktop_Library_Library] = "Library",
        [DesktopLocalizationID.Desktop_MainUI_NoValidBuild] = "No release is available for this environment yet.",
        [DesktopLocalizationID.Desktop_Tooltip_SlowDownloadWarning] = "Your download is slow ({0} MB/s). Check your connection."
    };

    public static string CurrentLanguage => "English";

    public static FlowDirection CurrentFlowDirection => FlowDirection.LeftToRight;

    public static string Get(DesktopLocalizationID id)
    {
        return English.TryGetValue(id, out var text) ? text : id.ToString();
    }

    public static string Get(DesktopLocalizationID id, params object[] args)
    {
        // Example: CURRENT_APP_VERSION with "Game" and "1.2" gives "Game - Version 1.2". Fewer
        // arguments than placeholders make string.Format throw a FormatException, and extra
        // arguments are ignored.
        return string.Format(Get(id), args);
    }
}
