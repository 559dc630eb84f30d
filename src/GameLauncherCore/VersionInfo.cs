namespace GameLauncherCore;

/// <summary>A build's manifest: its version, where its files are served from, and every file with size and SHA-256.</summary>
public class VersionInfo
{
    public string Version { get; set; }

    /// <summary>Base URL ending with '/'; a file's URL is this plus its path with each segment URL-escaped.</summary>
    public string BaseDownloadURL { get; set; }

    public List<VersionFile> Files { get; set; } = new();
}

public class VersionFile
{
    /// <summary>Path relative to the install folder, with '/' separators.</summary>
    public string Path { get; set; }

    public long Size { get; set; }

    /// <summary>Lowercase hex SHA-256 of the file's content.</summary>
    public string Sha256 { get; set; }
}
