/*
 * Holds the texts, display mode and executable selection that the play button binds to. Each
 * setter raises PropertyChanged only when its value changes. No property is derived from another
 * here, and every value is set from outside.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

/// <summary>
/// The play button's state: its layout and the executables it can start.
/// </summary>
public class PlayButtonViewModel : ReactiveObject
{
    /// <summary>
    /// Strings start empty rather than null, so bound text shows nothing before the first update.
    /// </summary>
    private string _buttonText = "";
    private PlayButtonDisplayMode _displayMode;
    private bool _isSecondaryExecutableSelected;
    private string _playPrimaryButtonText = "";
    private string _playSecondaryButtonText = "";
    private string _primaryExecutableAbbreviation = "";
    private string _secondaryExecutableAbbreviation = "";
    private string _primaryExecutableDisplayName = "";
    private string _secondaryExecutableDisplayName = "";
    private string _selectedExecutableAbbreviation = "";

    /// <summary>
    /// What a click does now, e.g. "Play" or "Install"; set from the app's status.
    /// </summary>
    public string ButtonText { get => _buttonText; set => this.RaiseAndSetIfChanged(ref _buttonText, value); }
    /// <summary>
    /// Starts at the enum's default value until it is set.
    /// </summary>
    public PlayButtonDisplayMode DisplayMode { get => _displayMode; set => this.RaiseAndSetIfChanged(ref _displayMode, value); }
    /// <summary>
    /// Starts false, and setting it does not change SelectedExecutableAbbreviation, which is set on
    /// its own.
    /// </summary>
    public bool IsSecondaryExecutableSelected { get => _isSecondaryExecutableSelected; set => this.RaiseAndSetIfChanged(ref _isSecondaryExecutableSelected, value); }
    /// <summary>
    /// Separate texts for the primary and secondary play options, independent of ButtonText.
    /// </summary>
    public string PlayPrimaryButtonText { get => _playPrimaryButtonText; set => this.RaiseAndSetIfChanged(ref _playPrimaryButtonText, value); }
    public string PlaySecondaryButtonText { get => _playSecondaryButtonText; set => this.RaiseAndSetIfChanged(ref _playSecondaryButtonText, value); }
    /// <summary>
    /// Short and display names for each executable, and the selected abbreviation is stored
    /// separately, not read from these.
    /// </summary>
    public string PrimaryExecutableAbbreviation { get => _primaryExecutableAbbreviation; set => this.RaiseAndSetIfChanged(ref _primaryExecutableAbbreviation, value); }
    public string SecondaryExecutableAbbreviation { get => _secondaryExecutableAbbreviation; set => this.RaiseAndSetIfChanged(ref _secondaryExecutableAbbreviation, value); }
    public string PrimaryExecutableDisplayName { get => _primaryExecutableDisplayName; set => this.RaiseAndSetIfChanged(ref _primaryExecutableDisplayName, value); }
    public string SecondaryExecutableDisplayName { get => _secondaryExecutableDisplayName; set => this.RaiseAndSetIfChanged(ref _secondaryExecutableDisplayName, value); }
    public string SelectedExecutableAbbreviation { get => _selectedExecutableAbbreviation; set => this.RaiseAndSetIfChanged(ref _selectedExecutableAbbreviation, value); }
}
