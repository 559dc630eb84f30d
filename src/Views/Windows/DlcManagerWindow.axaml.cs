using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using GameLauncher.Models.App;
using GameLauncher.Services.Dlc;
using GameLauncher.ViewModels.Windows;

namespace GameLauncher.Views.Windows;

/// <summary>
/// The DLC manager: enable or disable each DLC (which installs or removes it), update it, open
/// its folder or page. It answers the view model's confirmations and folder choices.
/// </summary>
public partial class DlcManagerWindow : Window
{
    public DlcManagerWindowViewModel ViewModel { get; }

    public DlcManagerWindow(AppInfo appInfo, IDlcService dlcService)
    {
        InitializeComponent();
        ViewModel = new DlcManagerWindowViewModel(appInfo, dlcService);
        DataContext = ViewModel;
        ViewModel.ConfirmInteraction.RegisterHandler(async context => context.SetOutput(await ConfirmAsync(context.Input)));
        ViewModel.ShowFolderPicker.RegisterHandler(async context =>
        {
            var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = $"Install folder for {context.Input}" });
            context.SetOutput(folders.FirstOrDefault()?.TryGetLocalPath());
        });
        ViewModel.CloseRequested += (_, _) => Close();
        Opened += async (_, _) => await ViewModel.LoadDlcAsync();
        Closed += (_, _) => ViewModel.Cleanup();
    }

    private Task<bool> ConfirmAsync(string question)
    {
        var dialog = new Window
        {
            Title = "Confirm",
            Width = 420,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = Background
        };
        var yes = new Button { Content = "Yes" };
        var no = new Button { Content = "No" };
        yes.Click += (_, _) => dialog.Close(true);
        no.Click += (_, _) => dialog.Close(false);
        dialog.Content = new StackPanel
        {
            Margin = new Avalonia.Thickness(20),
            Spacing = 16,
            Children =
            {
                new TextBlock { Text = question, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { yes, no } }
            }
        };
        return dialog.ShowDialog<bool>(this);
    }
}
