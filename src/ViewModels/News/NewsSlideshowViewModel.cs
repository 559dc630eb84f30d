using ReactiveUI;

namespace GameLauncher.ViewModels.News;

public class NewsSlideshowViewModel : ReactiveObject
{
    public void ClearNews()
    {
    }
}
