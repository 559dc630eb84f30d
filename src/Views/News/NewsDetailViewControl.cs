using Avalonia.Controls;
using GameLauncher.Models.News;

namespace GameLauncher.Views.News;

public class NewsDetailViewControl : UserControl
{
    public void LoadNews(MainNews news)
    {
    }
}
