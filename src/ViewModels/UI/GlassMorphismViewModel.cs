/*
 * Bindable settings for a frosted-glass panel: tint colour and opacity, material opacity, a dark
 * overlay with its opacity, corner radius, hit testing, the hosted content and an image to blur
 * behind it. There is no logic beyond storage; each setter only raises a ReactiveUI change
 * notification, so views bound to these properties update live.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class GlassMorphismViewModel : ReactiveObject
{
    private Color _tintColor = Colors.Black;
    public Color TintColor
    {
        get => _tintColor;
        set => this.RaiseAndSetIfChanged(ref _tintColor, value);
    }

    /// <summary>
    /// Defaults give a fully opaque black tint, material at 0.65 and a black overlay at 0.7.
    /// </summary>
    private double _tintOpacity = 1.0;
    public double TintOpacity
    {
        get => _tintOpacity;
        set => this.RaiseAndSetIfChanged(ref _tintOpacity, value);
    }

    private double _materialOpacity = 0.65;
    public double MaterialOpacity
    {
        get => _materialOpacity;
        set => this.RaiseAndSetIfChanged(ref _materialOpacity, value);
    }

    private Color _overlayColor = Color.Parse("#000000");
    public Color OverlayColor
    {
        get => _overlayColor;
        set => this.RaiseAndSetIfChanged(ref _overlayColor, value);
    }

    private double _overlayOpacity = 0.7;
    public double OverlayOpacity
    {
        get => _overlayOpacity;
        set => this.RaiseAndSetIfChanged(ref _overlayOpacity, value);
    }

    private CornerRadius _cornerRadius = new(0);
    public CornerRadius CornerRadius
    {
        get => _cornerRadius;
        set => this.RaiseAndSetIfChanged(ref _cornerRadius, value);
    }

    /// <summary>
    /// Starts false, unlike Avalonia's control default of true, so a panel bound to it lets pointer
    /// input pass through unless this is set.
    /// </summary>
    private bool _isHitTestVisible;
    public bool IsHitTestVisible
    {
        get => _isHitTestVisible;
        set => this.RaiseAndSetIfChanged(ref _isHitTestVisible, value);
    }

    private object? _content;
    public object? Content
    {
        get => _content;
        set => this.RaiseAndSetIfChanged(ref _content, value);
    }

    /// <summary>
    /// Stays null until a caller assigns an image.
    /// </summary>
    private IImage? _BlurSourceImage;
    public IImage? BlurSourceImage
    {
        get => _BlurSourceImage;
        set => this.RaiseAndSetIfChanged(ref _BlurSourceImage, value);
    }
}
