using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.API.Models.AppModel;

namespace GameLauncher.Models.Window;

/// <summary>
/// Applies an app's look to the main window: its background, accent and component variants.
/// </summary>
public static class ThemeManager
{
    public static bool IsShowBottomGlassPanel { get; } = true;
    public static bool IsBottomGlassStyle { get; } = true;
    public static bool IsPinSubNewsToBottom { get; } = true;
    public static bool IsMirroredPanel { get; } = false;

    private static MainWindow MainWindow => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

    /// <summary>
    /// The background is the app's image when it uses a custom one, else its theme colour. The
    /// accent and progress bar colours become the AccentBrush, ProgressBarPrimaryBrush and
    /// ProgressBarSecondaryBrush resources. Colours that are not set keep the current ones.
    /// </summary>
    public static async Task ApplyAppBackgroundAsync(string backgroundUrl, bool useCustomBackground, string themeColor, string accentColor, bool accentBlurEnabled, string progressBarPrimaryColor, string progressBarSecondaryColor, double accentColorOpacity)
    {
        var image = useCustomBackground ? await Utility.LoadImageAsync(backgroundUrl) : null;

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var resources = Application.Current!.Resources;
            SetBrush(resources, "AccentBrush", accentColor);
            SetBrush(resources, "ProgressBarPrimaryBrush", progressBarPrimaryColor);
            SetBrush(resources, "ProgressBarSecondaryBrush", progressBarSecondaryColor);

            if (MainWindow == null)
            {
                return;
            }
            if (image != null)
            {
                MainWindow.Background = new ImageBrush(image) { Stretch = Stretch.UniformToFill };
            }
            else if (Color.TryParse(themeColor, out var color))
            {
                MainWindow.Background = new SolidColorBrush(color);
            }
        });
    }

    /// <summary>
    /// Hands the app's social icon background and colour to the social links.
    /// </summary>
    public static void ApplyAppComponentVariants(AppAppearanceSettings settings)
    {
        MainWindow?.TopNavigation?.SocialMediaLinks.ApplySocialIconSettings(settings?.SocialIconBackground, settings?.SocialIconColor);
    }

    private static void SetBrush(Avalonia.Controls.IResourceDictionary resources, string key, string color)
    {
        if (Color.TryParse(color, out var parsed))
        {
            resources[key] = new SolidColorBrush(parsed);
        }
    }
}
