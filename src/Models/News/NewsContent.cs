using System.Collections.Generic;

namespace GameLauncher.Models.News;

public class MainNews
{
}

/// <summary>
/// The news of one app and environment, with the launcher URLs and server status that come with it.
/// </summary>
public class NewsContent
{
    public List<MainNews> News { get; set; } = new();
    public List<MainNews> SubNews { get; set; } = new();
    public string MyAccountUrl { get; set; }
    public string WebpageUrl { get; set; }
    public string PatchNotesUrl { get; set; }
    public string ReportBugUrl { get; set; }
    public string ServerStatus { get; set; }
}

public class NewsManifestJSON
{
}

public class NewsAnalyticsDto
{
    public bool HasLiked { get; set; }
}
