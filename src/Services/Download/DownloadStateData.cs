/*
 * Declares an empty class in the download services' namespace, holding no state.
 */
namespace GameLauncher.Services.Download;

public class DownloadStateData
{
}
