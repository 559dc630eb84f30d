using Avalonia.Controls;
using GameLauncher.Models.App;

namespace GameLauncher.Views;

public class InstallWindow : Window
{
    public Viewbox ViewBox { get; } = new();

    public InstallWindow(AppInfo appInfo, string versionInfoUrl)
    {
        Content = ViewBox;
    }
}
