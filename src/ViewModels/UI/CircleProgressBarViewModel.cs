/*
 * Holds bindable state for a circular progress indicator: its size, stroke width, brushes and a
 * percentage Value, from which it derives a read-only SweepAngle in degrees. Every setter raises a
 * ReactiveUI change notification so a bound view redraws, and the constructor subscribes to Value
 * so each change recomputes the angle.
 */
using System;
using System.Reactive.Linq;
using Avalonia.Media;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class CircleProgressBarViewModel : ReactiveObject
{
    /// <summary>
    /// Read as a percentage: the angle is Value × 3.6 truncated to int, so 75 gives 270 and 33
    /// gives 118 (from 118.8); values outside 0–100 are passed through, so 150 gives 540.
    /// </summary>
    private int _value = 75;
    public int Value
    {
        get => _value;
        set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    private int _height = 116;
    public int Height
    {
        get => _height;
        set => this.RaiseAndSetIfChanged(ref _height, value);
    }

    private int _width = 116;
    public int Width
    {
        get => _width;
        set => this.RaiseAndSetIfChanged(ref _width, value);
    }

    private int _strokeWidth = 8;
    public int StrokeWidth
    {
        get => _strokeWidth;
        set => this.RaiseAndSetIfChanged(ref _strokeWidth, value);
    }

    private IBrush _background;
    public IBrush Background
    {
        get => _background;
        set => this.RaiseAndSetIfChanged(ref _background, value);
    }

    private IBrush _foreground;
    public IBrush Foreground
    {
        get => _foreground;
        set => this.RaiseAndSetIfChanged(ref _foreground, value);
    }

    private int _sweepAngle;
    public int SweepAngle
    {
        get => _sweepAngle;
        // Only the constructor and its Value subscription write this, which keeps it derived from
        // Value.
        private set => this.RaiseAndSetIfChanged(ref _sweepAngle, value);
    }

    public CircleProgressBarViewModel()
    {
        Background = new SolidColorBrush(Colors.Gray);
        Foreground = new SolidColorBrush(Colors.Blue);

        // Update SweepAngle whenever Value changes
        this.WhenAnyValue(x => x.Value)
            .Select(v => (int)(v * 3.6))
            .Subscribe(angle => SweepAngle = angle);

        // Initialize SweepAngle
        SweepAngle = (int)(Value * 3.6);
    }
}
