using Avalonia.Controls;

namespace GameLauncher.Views.UI;

public class DownloadsPageControl : UserControl
{
    public void RefreshData()
    {
    }
}
