using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Models;
using GameLauncher.Services.Navigation;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

/// <summary>
/// The main news as a slideshow; a click on one opens its detail.
/// </summary>
public partial class NewsSlideshowControl : UserControl
{
    public NewsSlideshowViewModel ViewModel { get; } = new();

    public NewsSlideshowControl()
    {
        InitializeComponent();
        DataContext = ViewModel;
        ViewModel.PropertyChanged += async (_, _) =>
        {
            var url = ViewModel.CurrentNews?.ImageUrl;
            Utility.DisposeOldImageSource(NewsImage);
            NewsImage.Source = await Utility.LoadImageAsync(url);
        };
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.CurrentNews != null)
        {
            NavigationService.Instance.NavigateToNewsDetail(ViewModel.CurrentNews);
        }
    }

    private void Previous_Click(object sender, RoutedEventArgs e) => ViewModel.Move(-1);

    private void Next_Click(object sender, RoutedEventArgs e) => ViewModel.Move(1);
}
