using Avalonia.Controls;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

public class NewsSlideshowControl : UserControl
{
    public NewsSlideshowViewModel ViewModel { get; } = new();
}
