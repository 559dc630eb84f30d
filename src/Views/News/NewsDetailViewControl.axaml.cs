using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using GameLauncher.Models.News;
using GameLauncher.Services.Navigation;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

/// <summary>
/// One news item in place of the news; its Markdown shows as plain text.
/// </summary>
public partial class NewsDetailViewControl : UserControl
{
    public NewsDetailViewModel ViewModel { get; } = new();

    public NewsDetailViewControl()
    {
        InitializeComponent();
        DataContext = ViewModel;
    }

    public async void LoadNews(MainNews news)
    {
        await ViewModel.LoadAsync(news);
    }

    private async void Like_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.ToggleLikeAsync();
        // The button toggles itself on a click; it shows the like as the server answered it.
        LikeButton.SetCurrentValue(ToggleButton.IsCheckedProperty, ViewModel.HasLiked);
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.Instance.NavigateBackFromNewsDetail();
    }
}
