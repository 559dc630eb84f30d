/*
 * Bindable text and icon for one drop-down menu entry; both start empty and raise ReactiveUI
 * change notifications when set.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class DropDownMenuItemViewModel : ReactiveObject
{
    public string Text
    {
        get => text;
        set => this.RaiseAndSetIfChanged(ref text, value);
    }
    private string text = string.Empty;

    public string Icon
    {
        get => icon;
        set => this.RaiseAndSetIfChanged(ref icon, value);
    }
    private string icon = string.Empty;

    public DropDownMenuItemViewModel()
    {
    }
}
