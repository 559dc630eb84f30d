using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using GameLauncher.Models.App;

namespace GameLauncher.Views.UI;

/// <summary>
/// The app list of the left strip: one button per app; picking one selects the app.
/// </summary>
public class AppFavoritesSectionControl : UserControl
{
    private readonly StackPanel _list = new() { Spacing = 8, Margin = new Thickness(12, 64, 12, 12) };

    public AppFavoritesSectionControl()
    {
        Content = _list;
    }

    public void SetApps(IEnumerable<AppInfo> apps, AppInfo currentApp)
    {
        _list.Children.Clear();
        foreach (var app in apps)
        {
            var button = new ToggleButton
            {
                Content = string.Concat(app.App.Title.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => w[0])),
                IsChecked = app.App.Id == currentApp?.App.Id,
                Width = 48,
                Height = 48,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center
            };
            ToolTip.SetTip(button, app.App.Title);
            button.Click += async (_, _) =>
            {
                ClearSelection();
                button.IsChecked = true;
                if (TopLevel.GetTopLevel(this) is MainWindow mainWindow)
                {
                    await mainWindow.AppSelectionService.SelectGameAsync(app);
                }
            };
            _list.Children.Add(button);
        }
    }

    public void ClearSelection()
    {
        foreach (var button in _list.Children.OfType<ToggleButton>())
        {
            button.IsChecked = false;
        }
    }
}
