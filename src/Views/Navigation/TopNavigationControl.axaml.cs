using Avalonia.Controls;
using GameLauncher.Services.Configuration;

namespace GameLauncher.Views.Navigation;

/// <summary>
/// The top bar: the launcher's navigation links, the social icons, the refresh button and the
/// download badge.
/// </summary>
public partial class TopNavigationControl : UserControl
{
    public TopNavigationControl()
    {
        InitializeComponent();
    }

    public void RefreshSocialMediaVisibility()
    {
        SocialMediaLinks.RefreshVisibility();
    }

    /// <summary>
    /// One link button for each of the launcher's pages that has a URL.
    /// </summary>
    public void RefreshNavigationLinks(ILauncherConfigurationService s)
    {
        NavigationLinks.Children.Clear();
        AddLink("Account", s.MyAccountUrl);
        AddLink("Website", s.WebpageUrl);
        AddLink("Patch notes", s.PatchNotesUrl);
        AddLink("Report a bug", s.ReportBugUrl);
    }

    public void UpdateDownloadBadge(bool visible)
    {
        DownloadBadge.IsVisible = visible;
    }

    private void AddLink(string text, string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }
        var button = new Button { Content = text, Classes = { "GlassButtonStyle" }, Padding = new Avalonia.Thickness(8, 2) };
        button.Click += (_, _) => Models.Utility.OpenURL(url);
        NavigationLinks.Children.Add(button);
    }
}
