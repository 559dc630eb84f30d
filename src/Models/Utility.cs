/*
 * Static helpers used across the launcher: data and cache folder paths, opening URLs in the system
 * handler, loading images from the web or the program's assets, disposing displayed bitmaps, and
 * fading controls. Opening URLs and loading images log their errors and return instead of
 * throwing. One HttpClient serves every web image load.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace GameLauncher.Models;

public static class Utility
{
    /// <summary>
    /// Shared by all loads; a request that takes longer than 30 seconds throws and LoadImageAsync
    /// returns null.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// &lt;ApplicationData&gt;/GameLauncher: settings, games list, logs and caches that outlive updates.
    /// </summary>
    public static string GetDataDirectory()
    {
        // The Create option makes the ApplicationData folder if it is missing; the GameLauncher
        // subfolder itself is not created here.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "GameLauncher");
    }

    public static string GetAppDataCacheDirectory()
    {
        // Lives under the data directory, unlike GetCacheDirectory, which is under the temp
        // folder.
        return Path.Combine(GetDataDirectory(), "Cache");
    }

    /// <summary>
    /// &lt;temp&gt;/GameLauncher: download staging and other throw-away files.
    /// </summary>
    public static string GetCacheDirectory()
    {
        return Path.Combine(Path.GetTempPath(), "GameLauncher");
    }

    /// <summary>
    /// Opens the URL with the system's default handler. Null or blank URLs are ignored.
    /// </summary>
    public static void OpenURL(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        try
        {
            // UseShellExecute must be true so the URL goes to the shell's default handler instead
            // of being started as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"Utility.OpenURL(): Could not open '{url}' - {ex.Message}");
        }
    }

    /// <summary>
    /// Loads an http(s) image, or an asset of this program when the path starts with '/'.
    /// Returns null when the image cannot be loaded.
    /// </summary>
    public static async Task<Bitmap> LoadImageAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        try
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                // The whole image is read into memory, then decoded from it.
                byte[] data = await _httpClient.GetByteArrayAsync(url);
                return new Bitmap(new MemoryStream(data));
            }

            var uri = url.StartsWith("avares://") ? new Uri(url) : new Uri($"avares://GameLauncher{url}");
            await using var stream = AssetLoader.Open(uri);
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"Utility.LoadImageAsync(): Could not load '{url}' - {ex.Message}");
            return null;
        }
    }

    public static void DisposeOldImageSource(Image image)
    {
        if (image?.Source is Bitmap bitmap)
        {
            // Source is cleared before the dispose, so the Image never refers to a disposed
            // bitmap; a Source that is not a Bitmap is left alone.
            image.Source = null;
            bitmap.Dispose();
        }
    }

    /// <summary>
    /// FadeIn and FadeOut do the same thing; the direction comes only from targetOpacity compared
    /// with the current opacity.
    /// </summary>
    public static void FadeIn(Control control, double durationSeconds, double targetOpacity)
    {
        Fade(control, durationSeconds, targetOpacity);
    }

    public static void FadeOut(Control control, double durationSeconds, double targetOpacity)
    {
        Fade(control, durationSeconds, targetOpacity);
    }

    private static void Fade(Control control, double durationSeconds, double targetOpacity)
    {
        if (control == null)
        {
            return;
        }

        // Replaces any transitions the control already had, and is installed before Opacity is set
        // so that the change animates.
        control.Transitions = new Transitions
        {
            new DoubleTransition { Property = Visual.OpacityProperty, Duration = TimeSpan.FromSeconds(durationSeconds) }
        };
        control.Opacity = targetOpacity;
    }
}
