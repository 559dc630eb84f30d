/*
 * Holds state for an environment selector panel: an upper-cased localized title, a region/version
 * label, and a server status line whose text, colour and visibility follow an online flag. The
 * constructor shows the online text in lime before any status is known. UpdateServerStatus sets
 * all four status properties in one call, keeping text, colour and flag in step.
 */
using System;
using GameLauncher.Localization;
using ReactiveUI;
using Avalonia.Media;

namespace GameLauncher.ViewModels.UI;

public class EnvironmentSelectorViewModel : ReactiveObject
{
    public string EnvironmentTitleText
    {
        get => environmentTitleText;
        set => this.RaiseAndSetIfChanged (ref environmentTitleText, value);
    }
    /// <summary>
    /// Localized once when the object is created; a later language change does not update this
    /// title.
    /// </summary>
    private string environmentTitleText = DesktopLocalization.Get (DesktopLocalizationID.Desktop_Common_Environment).ToUpper ();

    public string RegionVersionDisplayText
    {
        get => regionVersionDisplayText;
        set => this.RaiseAndSetIfChanged (ref regionVersionDisplayText, value);
    }
    private string regionVersionDisplayText = "";

    public string ServerStatusText
    {
        get => serverStatusText;
        set => this.RaiseAndSetIfChanged (ref serverStatusText, value);
    }
    private string serverStatusText = "";

    public bool ServerStatusTextVisible
    {
        get => serverStatusTextVisible;
        set => this.RaiseAndSetIfChanged (ref serverStatusTextVisible, value);
    }
    /// <summary>
    /// Hidden until UpdateServerStatus first runs, even though the constructor already fills in the
    /// online text.
    /// </summary>
    private bool serverStatusTextVisible = false;

    public IBrush ServerStatusTextForeground
    {
        get => serverStatusTextForeground;
        set => this.RaiseAndSetIfChanged (ref serverStatusTextForeground, value);
    }
    /// <summary>
    /// The null-forgiving value only silences the nullable warning; the constructor assigns Lime
    /// before the property can be read.
    /// </summary>
    private IBrush serverStatusTextForeground = null!;

    public bool IsServerOnline
    {
        get => isServerOnline;
        set => this.RaiseAndSetIfChanged (ref isServerOnline, value);
    }
    private bool isServerOnline = true;

    public bool IsEnvironmentSelectorEnabled
    {
        get => isEnvironmentSelectorEnabled;
        set => this.RaiseAndSetIfChanged (ref isEnvironmentSelectorEnabled, value);
    }
    private bool isEnvironmentSelectorEnabled = true;

    public EnvironmentSelectorViewModel ()
    {
        ServerStatusText = DesktopLocalization.Get (DesktopLocalizationID.Desktop_Common_Online);
        ServerStatusTextForeground = Brushes.Lime;
    }

    /// <summary>
    /// For example, false sets the Offline text in red and makes the status line visible.
    /// </summary>
    public void UpdateServerStatus (bool isOnline)
    {
        IsServerOnline = isOnline;
        ServerStatusText = isOnline ? DesktopLocalization.Get (DesktopLocalizationID.Desktop_Common_Online) : DesktopLocalization.Get (DesktopLocalizationID.Desktop_Common_Offline);
        ServerStatusTextForeground = isOnline ? Brushes.Lime : Brushes.Red;
        ServerStatusTextVisible = true;
    }
}
