using GameLauncher.Models.Downloads;
using System;
using System.Collections.Generic;

namespace GameLauncher.Services.Download;

/// <summary>
/// Interface for download history service
/// </summary>
public interface IDownloadHistoryService
{
    /// <summary>
    /// Adds a queue item to history
    /// </summary>
    void AddToHistory(DownloadQueueItem queueItem);

    /// <summary>
    /// Gets all history items ordered by most recent first
    /// </summary>
    List<DownloadQueueItem> GetHistory();

    /// <summary>
    /// Clears all history
    /// </summary>
    void ClearHistory();

    /// <summary>
    /// Removes a specific history item by ID (for flush functionality)
    /// </summary>
    void RemoveFromHistory(Guid itemId);

    /// <summary>
    /// Raised without event data; handlers must read the history again to see what changed.
    /// </summary>
    event EventHandler HistoryChanged;
    int HistoryCount { get; }

    /// <summary>
    /// Needs both ids, so each environment of a game is looked up separately.
    /// </summary>
    List<DownloadQueueItem> GetHistoryForGame(long gameId, long environmentId);
}
