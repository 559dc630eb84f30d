using System.Threading.Tasks;

namespace GameLauncher.Services.Download;

/// <summary>
/// Interface for download persistence service
/// </summary>
public interface IDownloadPersistenceService
{
    /// <summary>
    /// Saves download state
    /// </summary>
    Task SaveStateAsync(DownloadStateData stateData);

    /// <summary>
    /// Loads download state
    /// </summary>
    Task<DownloadStateData> LoadStateAsync();

    /// <summary>
    /// Clears all saved download state data
    /// </summary>
    Task ClearStateAsync();

    /// <summary>
    /// Checks if any saved download state exists
    /// </summary>
    bool StateExists();
}
