namespace GameLauncherCore;

public static class PatchParameters
{
    /// <summary>Cap on the total download rate in bytes per second; 0 means unlimited. Read on every chunk.</summary>
    public static long MaxBandwidthBytesPerSecond;
}
