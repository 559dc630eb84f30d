using Avalonia.Controls;

namespace GameLauncher.Views.UI;

public class AppFavoritesSectionControl : UserControl
{
    public void ClearSelection()
    {
    }
}
