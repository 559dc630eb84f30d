/*
 * Holds a selection flag for one list item and notifies bindings only when the value changes.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class ListElementViewModel : ReactiveObject
{
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }
}
