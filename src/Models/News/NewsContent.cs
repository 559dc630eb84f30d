using System;
using System.Collections.Generic;

namespace GameLauncher.Models.News;

/// <summary>
/// One news item or alert as the launcher shows it.
/// </summary>
public class MainNews
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string Summary { get; set; }
    /// <summary>
    /// The full text, in Markdown.
    /// </summary>
    public string Content { get; set; }
    public string ImageUrl { get; set; }
    public DateTime PublishedAt { get; set; }
    public AlertType AlertType { get; set; }
}

/// <summary>
/// The news of one app and environment, with the launcher URLs and server status that come with it.
/// </summary>
public class NewsContent
{
    public List<MainNews> News { get; set; } = new();
    public List<MainNews> SubNews { get; set; } = new();
    public List<MainNews> Alerts { get; set; } = new();
    public string MyAccountUrl { get; set; }
    public string WebpageUrl { get; set; }
    public string PatchNotesUrl { get; set; }
    public string ReportBugUrl { get; set; }
    public string ServerStatus { get; set; }
}

/// <summary>
/// The backend's news manifest for one app, environment and language.
/// </summary>
public class NewsManifestJSON
{
    public List<NewsItemJSON> News { get; set; } = new();
    public List<NewsItemJSON> SubNews { get; set; } = new();
    public List<NewsItemJSON> Alerts { get; set; } = new();
    public string MyAccountUrl { get; set; }
    public string WebpageUrl { get; set; }
    public string PatchNotesUrl { get; set; }
    public string ReportBugUrl { get; set; }
    public string ServerStatus { get; set; }
}

public class NewsItemJSON
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string Summary { get; set; }
    public string Content { get; set; }
    public string ImageUrl { get; set; }
    public DateTime PublishedAt { get; set; }
    public NewsStatusDto Status { get; set; }
    public NewsTypeDto Type { get; set; }
    public AlertTypeDto AlertType { get; set; }
}

public class NewsAnalyticsDto
{
    public bool HasLiked { get; set; }
    public int LikeCount { get; set; }
    public int ViewCount { get; set; }
}
