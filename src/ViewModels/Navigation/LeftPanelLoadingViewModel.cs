/*
 * Holds two bindable flags, loading and visibility, that notify observers through ReactiveUI only
 * when a value changes.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.Navigation;

public class LeftPanelLoadingViewModel : ReactiveObject
{
    private bool dir;

    public bool IsLoading
    {
        get => dir;
        set => this.RaiseAndSetIfChanged(ref dir, value);
    }

    /// <summary>
    /// Visible by default, while loading starts false.
    /// </summary>
    private bool dis = true;
    public bool IsVisible
    {
        get => dis;
        set => this.RaiseAndSetIfChanged(ref dis, value);
    }
}
