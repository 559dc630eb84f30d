/*
 * Checks the news side of the main window against the sample backend data. It covers the
 * slideshow, the alerts, the news detail page with its view and like analytics, and the fallback
 * to cached news when the backend cannot be reached. The tests swap the server's POST handler and
 * backend URL, and each restores them in a finally block so later tests see the normal backend.
 */
using System.Linq;
using Avalonia.Headless.XUnit;
using GameLauncher.Services.Navigation;
using GameLauncher.ViewModels.UI;
using Xunit;

namespace GameLauncher.Tests;

public class NewsTests
{
    [AvaloniaFact]
    public async Task The_right_panel_shows_the_environments_ready_news_and_alerts()
    {
        var window = await TestApp.Restart();
        var slideshow = window.NewsSlideshow.ViewModel;

        Assert.Equal("Sample Game 1.0 is out", slideshow.CurrentNews.Title);
        // Reads as the first of two news items.
        Assert.Equal("1 / 2", slideshow.PositionText);
        Assert.Equal("Maintenance", Assert.Single(window.AlertNotification.ViewModel.Alerts).Title);
        Assert.Empty(window.NavBarNewsAlert.ViewModel.Alerts);
        Assert.Equal(2, window.Content_Inferior.Children.Count);
        // Restart defaults to environment 11 (Production), so the patch-notes URL is the
        // production one.
        Assert.Equal("https://example.com/sample-game/patch-notes/production", window.LauncherConfigService.PatchNotesUrl);
    }

    [AvaloniaFact]
    public async Task A_news_item_opens_its_detail_counts_a_view_its_Like_button_follows_the_server_and_Back_returns()
    {
        var window = await TestApp.Restart();
        var liked = false;
        // Fakes the server's analytics: each track-like POST flips liked, and every POST rewrites
        // news 101's analytics file so later reads return matching counts. For example, the first
        // like sets liked to true, the file then holds likeCount 1, and the reply says hasLiked
        // true, so the button should read "Like (1)".
        TestApp.Backend.PostReply = (path, _) =>
        {
            if (path == "news/analytics/track-like")
            {
                liked = !liked;
            }
            TestApp.Backend.Files["news/analytics/101/analytics"] = System.Text.Encoding.UTF8.GetBytes($$$"""{"result":{"likeCount":{{{(liked ? 1 : 0)}}},"viewCount":1}}""");
            return "{\"result\":{\"analytics\":{\"hasLiked\":" + (liked ? "true" : "false") + "}}}";
        };
        try
        {
            var news = window.NewsSlideshow.ViewModel.CurrentNews;
            NavigationService.Instance.NavigateToNewsDetail(news);
            var detail = window.NewsDetailView.ViewModel;
            var like = window.NewsDetailView.LikeButton;

            // Waits until the detail view has loaded the analytics; the view count of 1 is the
            // value the POST handler writes into the file.
            TestApp.WaitFor(() => detail.ViewCount == 1);
            Assert.True(window.NewsDetailView.IsVisible);
            Assert.False(window.NewsSlideshow.IsVisible || window.BottomGlassPanel.IsVisible);
            Assert.StartsWith("# Sample Game 1.0", detail.Markdown.MarkdownContent);
            Assert.Contains(TestApp.Backend.Posts, p => p.Path == "news/analytics/track-view" && p.Body.Contains("\"NewsId\":101"));

            // Sends a real mouse down and up at the button's centre, so the button must be laid
            // out and reachable by hit testing, unlike a raised Click event.
            TestApp.MouseClick(like);
            TestApp.WaitFor(() => (string)like.Content == "Like (1)");
            Assert.True(like.IsChecked);

            NavigationService.Instance.NavigateBackFromNewsDetail();
            TestApp.WaitFor(() => window.NewsSlideshow.IsVisible);
            Assert.True(window.BottomGlassPanel.IsVisible && window.PinnedSubNewsContainer.IsVisible);

            NavigationService.Instance.NavigateToNewsDetail(news);
            // Reopening must send a second track-view POST, and the test waits for the Like button
            // to show unchecked before clicking it again.
            TestApp.WaitFor(() => TestApp.Backend.Posts.Count(p => p.Path == "news/analytics/track-view") == 2 && like.IsChecked == false);
            TestApp.MouseClick(like);
            // The second like POST flips liked back to false, so the file's likeCount becomes 0.
            TestApp.WaitFor(() => (string)like.Content == "Like (0)");
            Assert.False(like.IsChecked);
            NavigationService.Instance.NavigateBackFromNewsDetail();
        }
        finally
        {
            // Clearing Files also removes the rewritten analytics file, so later requests fall
            // back to the data folder and POSTs get "{}" again.
            TestApp.Backend.PostReply = null;
            TestApp.Backend.Files.Clear();
        }
    }

    [AvaloniaFact]
    public async Task Without_the_backend_the_cached_news_show_and_the_server_reads_offline()
    {
        var window = await TestApp.Restart();
        var status = (EnvironmentSelectorViewModel)window.LeftPanelContainer.EnvironmentSelector.DataContext;
        Assert.Equal("Online", status.ServerStatusText);

        // The server is disposed straight away, which leaves a URL where nothing listens, so every
        // request fails as it would with the backend down.
        using (var stopped = new TestServer())
        {
            TestApp.UseBackend(stopped);
        }
        try
        {
            // Empties the in-memory news, so any news shown after the reload must come from the
            // cache.
            window.NewsSlideshow.ViewModel.ClearNews();
            await window.LoadAppsAsync();
        }
        finally
        {
            // Puts the shared backend back even if the load throws.
            TestApp.UseBackend(TestApp.Backend);
        }

        Assert.Equal("Sample Game 1.0 is out", window.NewsSlideshow.ViewModel.CurrentNews.Title);
        Assert.Equal("Offline", status.ServerStatusText);
        Assert.True(status.ServerStatusTextVisible);
    }
}
