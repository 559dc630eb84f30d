/*
 * Holds one bindable visibility flag for the right panel's loading view and raises ReactiveUI
 * change notification when IsVisible changes. It starts true, so the loading view is shown until
 * something sets it false.
 */
using System.IO.Compression;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using ReactiveUI;
using GameLauncher.Models;
using Avalonia.Threading;
using Projektanker.Icons.Avalonia;
using System.Runtime.Versioning;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Navigation;

namespace GameLauncher.ViewModels.Navigation;

public class RightPanelLoadingViewModel : ReactiveObject
{
    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public RightPanelLoadingViewModel()
    {
    }

}
