using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Models.App;
using GameLauncher.Services.Dlc;
using GameLauncher.ViewModels.Dlc;
using GameLauncher.Views.Windows;

namespace GameLauncher.Views.Dlc;

/// <summary>
/// The selected app's DLCs in the left panel, with a button that opens the DLC manager.
/// </summary>
public partial class DlcPanelSectionControl : UserControl
{
    private AppInfo _appInfo;
    private IDlcService _dlcService;

    public DlcPanelSectionViewModel ViewModel { get; } = new();

    public DlcPanelSectionControl()
    {
        InitializeComponent();
        DataContext = ViewModel;
    }

    public async Task LoadAsync(AppInfo appInfo, IDlcService dlcService)
    {
        _appInfo = appInfo;
        _dlcService = dlcService;
        ViewModel.Clear();
        await ViewModel.LoadAsync(appInfo.App.Id, dlcService);
    }

    private async void Manage_Click(object sender, RoutedEventArgs e)
    {
        if (_appInfo != null && TopLevel.GetTopLevel(this) is Window owner)
        {
            await new DlcManagerWindow(_appInfo, _dlcService).ShowDialog(owner);
        }
    }
}
