/*
 * Holds the bindable state of the left navigation panel: two localized strings, plus flags for
 * panel visibility, opacity, the environment selector, the settings dropdown and the
 * region/version text. Each setter uses ReactiveUI's RaiseAndSetIfChanged, so bound views are
 * notified only when a value actually differs. RegionVersionTextVisible depends on
 * SuppressVersionText, so changing the suppression flag also notifies for the visibility property.
 * RefreshLocalization pulls both strings from DesktopLocalization again.
 */
using Avalonia.Media;
using GameLauncher.Localization;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using GameLauncher.Models;
using GameLauncher.Services;

namespace GameLauncher.ViewModels.Navigation;

public class LeftPanelViewModel : ReactiveObject
{
    // Localized text properties
    private string _alreadyInstalledText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_AlreadyInstalled);
    public string AlreadyInstalledText
    {
        get => _alreadyInstalledText;
        set => this.RaiseAndSetIfChanged(ref _alreadyInstalledText, value);
    }
    
    private string _locateTheGameText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_LocateTheGame);
    public string LocateTheGameText
    {
        get => _locateTheGameText;
        set => this.RaiseAndSetIfChanged(ref _locateTheGameText, value);
    }
    
    private bool _visible = false;
    public bool AppSettingsDropdownButtonVisible
    {
        get => _visible;
        set => this.RaiseAndSetIfChanged(ref _visible, value);
    }

    private bool _withEnvironment = true;
    public bool ShowEnvironmentSelector
    {
        get => _withEnvironment;
        set => this.RaiseAndSetIfChanged(ref _withEnvironment, value);
    }

    private string  _regionVersionText = string.Empty;
    public string RegionVersionText
    {
        get => _regionVersionText;
        set => this.RaiseAndSetIfChanged(ref _regionVersionText, value);
    }

    private bool _suppressVersionText = false;
    public bool SuppressVersionText
    {
        get => _suppressVersionText;
        set
        {
            this.RaiseAndSetIfChanged(ref _suppressVersionText, value);
            // Notify that RegionVersionTextVisible has changed since it depends on SuppressVersionText
            this.RaisePropertyChanged(nameof(RegionVersionTextVisible));
        }
    }

    private bool _regionVersionTextVisible = false;
    public bool RegionVersionTextVisible
    {
        // Reads true only when the stored flag is set and suppression is off. With the flag true
        // and SuppressVersionText true this returns false; the stored flag is kept, so the text
        // shows again once suppression is cleared.
        get => _regionVersionTextVisible && !SuppressVersionText;
        set => this.RaiseAndSetIfChanged(ref _regionVersionTextVisible, value);
    }

    private bool _alreadyInstalledContentVisible = false;
    public bool AlreadyInstalledContentVisible
    {
        get => _alreadyInstalledContentVisible;
        set => this.RaiseAndSetIfChanged(ref _alreadyInstalledContentVisible, value);
    }
    
    /// <summary>
    /// Stored as an int, so only whole values such as 0 or 1 can be held.
    /// </summary>
    private int _opacity = 1;
    public int Opacity
    {
        get => _opacity;
        set => this.RaiseAndSetIfChanged(ref _opacity, value);
    }

    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// All defaults come from the field initializers above.
    /// </summary>
    public LeftPanelViewModel()
    {
        InitializeDefaultValues();
    }

    public void RefreshLocalization()
    {
        // Setting through the properties means views are notified only for strings whose lookup
        // result changed.
        AlreadyInstalledText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_AlreadyInstalled);
        LocateTheGameText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_LocateTheGame);
    }

    private void InitializeDefaultValues()
    {
    }
}
