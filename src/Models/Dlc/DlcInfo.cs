using System.Collections.Generic;
using ReactiveUI;

namespace GameLauncher.Models.Dlc;

public enum DlcInstallMode
{
    /// <summary>
    /// Installed inside the game's folder, at SubfolderPath or DLC/&lt;slug&gt;.
    /// </summary>
    Subfolder,
    /// <summary>
    /// Installed in a folder the user picks.
    /// </summary>
    Independent
}

/// <summary>
/// One DLC of the backend's DLC manifest for an app.
/// </summary>
public class DlcManifestEntry
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public DlcInstallMode InstallMode { get; set; }
    public string SubfolderPath { get; set; }
    public string InteractionUrl { get; set; }
    public List<DlcEnvironmentEntry> Environments { get; set; } = new();
}

public class DlcEnvironmentEntry
{
    public long EnvironmentId { get; set; }
    public string BuildBaseUrl { get; set; }
    public long UncompressedFileSizeInBytes { get; set; }
    public int PatchVersion { get; set; }
}

/// <summary>
/// A DLC row: the manifest entry with its server build and the local install state.
/// </summary>
public class DlcInfo : ReactiveObject
{
    private bool _isEnabled;
    private bool _isInstalled;
    private bool _isDownloading;
    private bool _isUninstalling;
    private double _downloadProgress;
    private string _installPath;
    private int? _installedPatchVersion;

    public DlcManifestEntry Dlc { get; set; }
    public string BuildBaseUrl { get; set; }
    public long FileSizeInBytes { get; set; }
    public int? ServerPatchVersion { get; set; }

    public bool IsEnabled { get => _isEnabled; set => this.RaiseAndSetIfChanged(ref _isEnabled, value); }
    public bool IsInstalled { get => _isInstalled; set => this.RaiseAndSetIfChanged(ref _isInstalled, value); }
    public bool IsDownloading { get => _isDownloading; set => this.RaiseAndSetIfChanged(ref _isDownloading, value); }
    public bool IsUninstalling { get => _isUninstalling; set => this.RaiseAndSetIfChanged(ref _isUninstalling, value); }
    public double DownloadProgress { get => _downloadProgress; set => this.RaiseAndSetIfChanged(ref _downloadProgress, value); }
    public string InstallPath { get => _installPath; set => this.RaiseAndSetIfChanged(ref _installPath, value); }

    public int? InstalledPatchVersion
    {
        get => _installedPatchVersion;
        set
        {
            this.RaiseAndSetIfChanged(ref _installedPatchVersion, value);
            this.RaisePropertyChanged(nameof(HasUpdate));
        }
    }

    /// <summary>
    /// An installed DLC whose server patch version differs from the installed one.
    /// </summary>
    public bool HasUpdate => IsInstalled && ServerPatchVersion.HasValue && InstalledPatchVersion != ServerPatchVersion;

    public bool HasInteractionUrl => !string.IsNullOrWhiteSpace(Dlc?.InteractionUrl);

    /// <summary>
    /// The size in binary units, e.g. "12.5 MB".
    /// </summary>
    public string SizeText => FileSizeInBytes switch
    {
        >= 1L << 30 => $"{FileSizeInBytes / (double)(1L << 30):0.##} GB",
        >= 1L << 20 => $"{FileSizeInBytes / (double)(1L << 20):0.#} MB",
        _ => $"{FileSizeInBytes / 1024.0:0.#} KB"
    };
}
