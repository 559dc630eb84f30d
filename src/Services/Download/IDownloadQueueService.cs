using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using System;
using System.Collections.Generic;

namespace GameLauncher.Services.Download;

/// <summary>
/// Interface for download queue service
/// </summary>
public interface IDownloadQueueService
{
    /// <summary>
    /// Adds a download to the queue
    /// </summary>
    void QueueDownload(AppInfo gameInfo, AppEnvironmentDto environment, string installDirectory, string versionInfoUrl);

    /// <summary>
    /// Removes a download from the queue
    /// </summary>
    void RemoveFromQueue(Guid itemId);

    /// <summary>
    /// Gets the current queue as a list
    /// </summary>
    List<DownloadQueueItem> GetQueueItems();

    /// <summary>
    /// Gets the next item in the queue
    /// </summary>
    DownloadQueueItem GetNextQueueItem();

    /// <summary>
    /// Checks if a download is already queued
    /// </summary>
    bool IsQueued(long gameId, long environmentId);

    /// <summary>
    /// Clears all items from the queue
    /// </summary>
    void ClearQueue();

    /// <summary>
    /// Event fired when a download is queued
    /// </summary>
    event EventHandler<DownloadQueueItem> DownloadQueued;

    /// <summary>
    /// Event fired when queue changes
    /// </summary>
    event EventHandler QueueChanged;
    /// <summary>
    /// Read-only through this interface; the queue changes only through the methods above.
    /// </summary>
    int QueueCount { get; }
}
