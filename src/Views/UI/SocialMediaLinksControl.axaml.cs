/*
 * Code-behind for a row of clickable social-media icons that open links and can be restyled at
 * runtime. The constructor creates its own view model as the DataContext, and SetMainWindow must
 * be called before clicks can find any URL, because every handler reads the current app and
 * launcher settings through the stored window. The two styling methods walk the Border children of
 * the root StackPanel, swap their style classes, and force icons to white or restore them. They
 * share one dictionary of original foregrounds so either method can undo the other's whitening.
 * Each click handler prefers the selected app's own URL and falls back to the launcher-wide URL
 * before handing it to Utility.OpenURL.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.Localization;
using Projektanker.Icons.Avalonia;
using System;
using System.Linq;
using GameLauncher.ViewModels.UI;
using Avalonia.Media;

namespace GameLauncher.Views.UI;

public partial class SocialMediaLinksControl : UserControl
{
    /// <summary>
    /// Stays null until SetMainWindow runs; until then every handler resolves its URL to null
    /// because both lookups go through this field.
    /// </summary>
    private MainWindow? _mainWindow;
    private readonly SocialMediaLinksViewModel _viewModel;
    /// <summary>
    /// Keyed by the Border, not the Icon, and filled only on the first whitening of each border, so
    /// repeated white calls never overwrite the real original with White. Entries are never
    /// removed, so a border can be whitened and restored any number of times.
    /// </summary>
    private readonly Dictionary<Border, IBrush?> _originalIconForegrounds = new();

    public SocialMediaLinksControl()
    {
        InitializeComponent();
        // The view model is created and owned here rather than passed in, so it exists before any
        // window is known.
        _viewModel = new SocialMediaLinksViewModel();
        DataContext = _viewModel;
    }

    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        // The window is handed to the view model before UpdateVisibility runs, so that call
        // already has the window available.
        _viewModel.SetMainWindow(mainWindow);
        _viewModel.UpdateVisibility();
    }

    /// <summary>
    /// Re-runs the view model's visibility update without changing the stored window, for callers
    /// whose data changed after SetMainWindow.
    /// </summary>
    public void RefreshVisibility()
    {
        _viewModel.UpdateVisibility();
    }

    public void ApplySocialIconStyle(string? style)
    {
        // Only "Clean" in any letter case selects the white style; null or any other value selects
        // the default. For example "clean" makes old = SocialMediaIcon and new =
        // SocialMediaCleanIcon, and "Dark" does the reverse.
        var useDarkStyle = string.Equals(style, "Clean", StringComparison.OrdinalIgnoreCase);
        var oldClassName = useDarkStyle ? "SocialMediaIcon" : "SocialMediaCleanIcon";
        var newClassName = useDarkStyle ? "SocialMediaCleanIcon" : "SocialMediaIcon";
        // If the root content is not a StackPanel nothing changes, and only its direct Border
        // children are touched.
        if (Content is not StackPanel panel) return;

        foreach (var child in panel.Children.OfType<Border>())
        {
            // A border that lacks the old class keeps its classes, so one carrying
            // SocialMediaGlassIcon from ApplySocialIconSettings is not switched here.
            if (child.Classes.Contains(oldClassName))
            {
                child.Classes.Remove(oldClassName);
                child.Classes.Add(newClassName);
            }

            if (child.Child is Icon icon)
            {
                if (useDarkStyle)
                {
                    // The original brush is captured before White is assigned; reversing these two
                    // steps would record White as the original.
                    if (!_originalIconForegrounds.ContainsKey(child))
                        _originalIconForegrounds[child] = icon.Foreground;
                    icon.Foreground = Brushes.White;
                }
                else if (_originalIconForegrounds.TryGetValue(child, out var originalForeground))
                {
                    // Restores only borders whose brush was recorded earlier; an icon never
                    // whitened keeps its current foreground.
                    icon.Foreground = originalForeground;
                }
            }
        }
    }

    public void ApplySocialIconSettings(string? background, string? color)
    {
        if (Content is not StackPanel panel) return;

        // "Glass" maps to SocialMediaGlassIcon and "None" to SocialMediaCleanIcon, both
        // case-insensitive; null or any other value gives SocialMediaIcon.
        var bgClass = string.Equals(background, "Glass", StringComparison.OrdinalIgnoreCase) ? "SocialMediaGlassIcon" :
                       string.Equals(background, "None", StringComparison.OrdinalIgnoreCase) ? "SocialMediaCleanIcon" : "SocialMediaIcon";
        // Only "White" forces white icons; any other value, including null, restores recorded
        // originals.
        var isWhite = string.Equals(color, "White", StringComparison.OrdinalIgnoreCase);

        foreach (var child in panel.Children.OfType<Border>())
        {
            // All three background classes are removed before one is added, so each border ends
            // with exactly one of them whatever state it was in before.
            child.Classes.Remove("SocialMediaIcon");
            child.Classes.Remove("SocialMediaCleanIcon");
            child.Classes.Remove("SocialMediaGlassIcon");
            child.Classes.Add(bgClass);

            if (child.Child is Icon icon)
            {
                // Uses the same dictionary as ApplySocialIconStyle, so an original captured by one
                // method is restored by the other.
                if (isWhite)
                {
                    if (!_originalIconForegrounds.ContainsKey(child))
                        _originalIconForegrounds[child] = icon.Foreground;
                    icon.Foreground = Brushes.White;
                }
                else if (_originalIconForegrounds.TryGetValue(child, out var originalForeground))
                {
                    icon.Foreground = originalForeground;
                }
            }
        }
    }

    private void DiscordIcon_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(currentGame => currentGame?.App?.URLSettings?.DiscordUrl, _mainWindow?.LauncherConfigService?.DiscordUrl);
    }

    private void FacebookIcon_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(currentGame => currentGame?.App?.URLSettings?.FacebookUrl, _mainWindow?.LauncherConfigService?.FacebookUrl);
    }

    /// <summary>
    /// Takes a selector that reads the per-app URL so one body serves several networks. currentGame
    /// may be null, and the selector must tolerate that, as the null-conditional chains in the
    /// callers do.
    /// </summary>
    private void OpenSocialMediaUrl(Func<GameLauncher.Models.App.AppInfo?, string?> gameUrlSelector, string? fallbackUrl)
    {
        var currentGame = _mainWindow?.CurrentApp;
        var gameUrl = gameUrlSelector(currentGame);
        // ?? falls back only on null. An empty string stored in the app's settings is passed on
        // as-is and does not trigger the launcher URL.
        var url = gameUrl ?? fallbackUrl;

        // url can still be null here when both sources lack a value or the window was never set.
        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void XIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app-specific X link wins over the launcher-wide one whenever it is non-null.
        var gameUrl = currentGame?.App?.URLSettings?.XUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.XUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void InstagramIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // Same precedence as the other handlers: the app's Instagram URL first, then the
        // launcher's.
        var gameUrl = currentGame?.App?.URLSettings?.InstagramUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.InstagramUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void YouTubeIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app's YouTube URL is preferred, with the launcher's used only if it is null.
        var gameUrl = currentGame?.App?.URLSettings?.YouTubeUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.YouTubeUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void TwitchIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app's Twitch URL takes priority over the launcher-wide one.
        var gameUrl = currentGame?.App?.URLSettings?.TwitchUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.TwitchUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void TikTokIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        var gameUrl = currentGame?.App?.URLSettings?.TikTokUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.TikTokUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void PatreonIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app's Patreon URL is used when non-null, otherwise the launcher's.
        var gameUrl = currentGame?.App?.URLSettings?.PatreonUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.PatreonUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void KickstarterIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        var gameUrl = currentGame?.App?.URLSettings?.KickstarterUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.KickstarterUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void CustomLinkIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // Each of the five custom link slots reads its own numbered pair of properties, so slot 1
        // here uses CustomLinkUrl on both sides.
        var gameUrl = currentGame?.App?.URLSettings?.CustomLinkUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.CustomLinkUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void CustomLink2Icon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // Slot 2 pairs CustomLink2Url from the app with CustomLink2Url from the launcher
        // configuration.
        var gameUrl = currentGame?.App?.URLSettings?.CustomLink2Url;
        var launcherUrl = _mainWindow?.LauncherConfigService?.CustomLink2Url;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void CustomLink3Icon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        var gameUrl = currentGame?.App?.URLSettings?.CustomLink3Url;
        var launcherUrl = _mainWindow?.LauncherConfigService?.CustomLink3Url;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void CustomLink4Icon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        var gameUrl = currentGame?.App?.URLSettings?.CustomLink4Url;
        var launcherUrl = _mainWindow?.LauncherConfigService?.CustomLink4Url;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void CustomLink5Icon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // Slot 5 pairs CustomLink5Url from the app with the launcher's CustomLink5Url.
        var gameUrl = currentGame?.App?.URLSettings?.CustomLink5Url;
        var launcherUrl = _mainWindow?.LauncherConfigService?.CustomLink5Url;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void RedditIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app's Reddit URL is preferred over the launcher's.
        var gameUrl = currentGame?.App?.URLSettings?.RedditUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.RedditUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void TelegramIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        var gameUrl = currentGame?.App?.URLSettings?.TelegramUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.TelegramUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void ThreadsIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app's Threads URL is preferred over the launcher's.
        var gameUrl = currentGame?.App?.URLSettings?.ThreadsUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.ThreadsUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }

    private void BlueskyIcon_MouseDown(object? sender, PointerPressedEventArgs e)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The app's Bluesky URL is preferred, and the launcher's is used only when it is null.
        var gameUrl = currentGame?.App?.URLSettings?.BlueskyUrl;
        var launcherUrl = _mainWindow?.LauncherConfigService?.BlueskyUrl;
        var url = gameUrl ?? launcherUrl;

        GameLauncher.Models.Utility.OpenURL(url);
    }
}
