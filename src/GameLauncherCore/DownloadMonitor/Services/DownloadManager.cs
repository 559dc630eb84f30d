/*
 * Brings an install folder in line with a VersionInfo manifest through stages run in order on a
 * worker thread. It hashes local files against the manifest, sums the sizes of the ones that don't
 * match, and downloads those into a per-game temp folder with bounded concurrency. It then moves
 * them into place, verifies every manifest file and saves a size/time/hash cache for the next run.
 * Stage loops and transfers update shared counters with Interlocked or volatile access, and
 * GetProgress turns them into weighted percentages, speed and time remaining. Pause uses a shared
 * TaskCompletionSource gate that every loop awaits; cancel uses a linked token, and EndRun clears
 * the run state and releases CancelAsync.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using GameLauncherCore.DownloadMonitor.Models;

namespace GameLauncherCore.DownloadMonitor.Services;

/// <summary>
/// Brings an install folder up to date with a VersionInfo: analyze, measure, download, move into place, verify.
/// One run at a time per manager. Events come from worker threads (ProgressChanged also from the
/// Pause/Resume caller): marshal them to the UI thread.
/// </summary>
public class DownloadManager
{
    /// <summary>
    /// Chunk size for network reads and the temp file buffer, and the largest read when throttled.
    /// </summary>
    private const int BufferSize = 81920;
    /// <summary>
    /// Stage weights for the overall percentage; they sum to 100. MeasuringSize has no weight
    /// because it is a single sum.
    /// </summary>
    private const double AnalyzeWeight = 10;
    private const double DownloadWeight = 75;
    private const double ProcessWeight = 5;
    private const double VerifyWeight = 10;

    /// <summary>
    /// One client shared by every manager; recycling pooled connections every five minutes lets DNS
    /// changes take effect in a long-running process.
    /// </summary>
    private static readonly HttpClient _httpClient = new(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(5) });

    private readonly Action<string> _log;
    private readonly int _maxConcurrent;
    /// <summary>
    /// Guards run start and end, the pause gate, the report timer with its speed sample, and the
    /// throttle bucket.
    /// </summary>
    private readonly object _sync = new();
    private readonly Stopwatch _clock = new();

    private CancellationTokenSource _cts;
    /// <summary>
    /// Completed by EndRun so CancelAsync can wait until cleanup has finished.
    /// </summary>
    private TaskCompletionSource _runDone;
    /// <summary>
    /// Non-null while paused; loops await its Task, and ResumeAsync or EndRun completes it.
    /// </summary>
    private volatile TaskCompletionSource _resumeGate;
    private volatile bool _active;
    private volatile bool _completed;
    private volatile DownloadStage _stage;
    private volatile string _status = "Idle";
    private int _totalFiles;
    private int _filesAnalyzed;
    private int _filesVerified;
    private long _bytesDownloaded;
    private long _totalBytesToDownload;
    private long _bytesProcessed;
    private long _lastReportMs;
    /// <summary>
    /// Start of the current speed window: the clock time and byte count at the last sample.
    /// </summary>
    private long _speedSampleMs;
    private long _speedSampleBytes;
    private double _speed;
    /// <summary>
    /// Throttle bucket: the clock time in ms by which all bytes sent so far are paid for at the
    /// current limit.
    /// </summary>
    private double _throttleNextMs;

    public DownloadManager(Action<string> log, int maxConcurrent)
    {
        _log = message => log?.Invoke("DownloadManager: " + message);
        // A value below 1 still allows one transfer at a time.
        _maxConcurrent = Math.Max(1, maxConcurrent);
    }

    public event EventHandler<DownloadMonitorProgress> ProgressChanged;
    public event EventHandler<DownloadStage> StageChanged;
    public event EventHandler<FileProgress> CurrentDownloadFileChanged;
    public event EventHandler<FileProgress> CurrentProcessingFileChanged;
    public event EventHandler<(int currentCount, int totalCount)> FilesAnalyzedCountChanged;
    public event EventHandler<(int currentCount, int totalCount)> FilesDownloadedCountChanged;
    public event EventHandler<(int currentCount, int totalCount)> FilesProcessedCountChanged;
    public event EventHandler<DownloadSession> DownloadCompleted;
    public event EventHandler<Exception> DownloadFailed;

    /// <summary>True from the start of a run until it has ended, also while paused.</summary>
    public bool IsDownloadActive => _active;

    public bool IsPaused => _resumeGate != null;

    /// <summary>
    /// Runs the five stages for installDirectory. Throws OperationCanceledException when cancelled
    /// (no DownloadFailed); on any other error raises DownloadFailed and rethrows.
    /// </summary>
    public async Task<DownloadSession> StartDownloadFromVersionInfoAsync(string gameId, string gameName, string installDirectory,
        VersionInfo versionInfo, string checksumCachePath, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(gameId);
        ArgumentException.ThrowIfNullOrEmpty(installDirectory);
        ArgumentNullException.ThrowIfNull(versionInfo);

        CancellationToken token;
        // The active check and the reset of every counter happen under one lock, so two concurrent
        // starts can't both pass.
        lock (_sync)
        {
            if (_active)
            {
                throw new InvalidOperationException("A download is already running.");
            }

            _active = true;
            // Linked so either the caller's token or CancelAsync stops the run.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Makes continuations of CancelAsync run on the thread pool, not inline on the thread
            // that ends the run.
            _runDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            token = _cts.Token;
            _totalFiles = versionInfo.Files?.Count ?? 0;
            _filesAnalyzed = _filesVerified = 0;
            _bytesDownloaded = _totalBytesToDownload = _bytesProcessed = 0;
            // Starting at -1000 lets the first unforced report pass the 100 ms check at clock time
            // 0.
            _lastReportMs = -1000;
            _speedSampleMs = _speedSampleBytes = 0;
            _speed = _throttleNextMs = 0;
            _completed = false;
            _stage = DownloadStage.AnalyzingFiles;
            _clock.Restart();
        }

        // Fixed temp folder for each game; it is emptied before downloading and removed when any
        // run ends.
        string tempDir = Path.Combine(Path.GetTempPath(), "GameLauncher", "Updates", gameId);
        DownloadSession session;
        try
        {
            // Task.Run moves the whole pipeline off the caller's thread; with
            // CancellationToken.None, cancellation surfaces only as an exception from RunAsync.
            session = await Task.Run(() => RunAsync(gameId, gameName, installDirectory, versionInfo, checksumCachePath, tempDir, token), CancellationToken.None)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (token.IsCancellationRequested)
        {
            // Reached for any exception once the token is cancelled, such as an
            // HttpRequestException from an aborted transfer. It is wrapped so callers see
            // OperationCanceledException and DownloadFailed is not raised.
            EndRun(tempDir, "Cancelled");
            if (ex is OperationCanceledException)
            {
                throw;
            }

            throw new OperationCanceledException("Download cancelled.", ex, token);
        }
        catch (Exception ex)
        {
            // The run ends first, so IsDownloadActive is already false when DownloadFailed or
            // DownloadCompleted handlers run.
            EndRun(tempDir, "Failed: " + ex.Message);
            DownloadFailed?.Invoke(this, ex);
            throw;
        }

        EndRun(tempDir, "Completed");
        DownloadCompleted?.Invoke(this, session);
        return session;
    }

    /// <summary>Holds every transfer (and the analysis/processing loops) at the next chunk or file boundary.</summary>
    public Task PauseAsync()
    {
        lock (_sync)
        {
            // Ignored when idle or already paused, so repeated calls create only one gate.
            if (!_active || _resumeGate != null)
            {
                return Task.CompletedTask;
            }

            // Loops see the gate at their next WaitIfPausedAsync; a read already in flight
            // finishes first.
            _resumeGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        _log("Download paused");
        // Forced so listeners see the "Paused" status and zero speed at once.
        ReportProgress(true);
        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        TaskCompletionSource gate;
        lock (_sync)
        {
            // The gate is swapped out under the lock, and waiters are released outside it.
            gate = _resumeGate;
            _resumeGate = null;
        }

        if (gate != null)
        {
            _log("Download resumed");
            gate.TrySetResult();
            ReportProgress(true);
        }

        return Task.CompletedTask;
    }

    /// <summary>Cancels the current run and waits until it has ended (temp files deleted). No-op when idle.</summary>
    public async Task CancelAsync()
    {
        CancellationTokenSource cts;
        Task done;
        lock (_sync)
        {
            if (!_active)
            {
                return;
            }

            // Captured under the lock because EndRun disposes _cts and sets it to null.
            cts = _cts;
            done = _runDone.Task;
        }

        _log("Cancelling download");
        try
        {
            // If the run ends between the lock and this call, the source is already disposed; the
            // exception is swallowed and done still completes.
            cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        // Returns only after EndRun has removed the temp folder and marked the run inactive.
        await done.ConfigureAwait(false);
    }

    /// <summary>
    /// Each counter is read atomically but not together with the others, so a snapshot may mix
    /// slightly different moments.
    /// </summary>
    public DownloadMonitorProgress GetProgress()
    {
        DownloadStage stage = _stage;
        int totalFiles = Volatile.Read(ref _totalFiles);
        int analyzed = Volatile.Read(ref _filesAnalyzed);
        long downloaded = Interlocked.Read(ref _bytesDownloaded);
        long toDownload = Interlocked.Read(ref _totalBytesToDownload);
        long processed = Interlocked.Read(ref _bytesProcessed);
        double download = Fraction(downloaded, toDownload, DownloadStage.DownloadingFiles);
        // Measured against the download total because only the downloaded files are moved, each
        // counted at its manifest size.
        double process = Fraction(processed, toDownload, DownloadStage.ProcessingFiles);
        // Example: 200 of 200 files analyzed gives 10; half of 1,000,000 bytes during
        // DownloadingFiles gives 75 × 0.5 = 37.5; later stages give 0, so overall is 47.5.
        double overall = _completed ? 100 : AnalyzeWeight * Fraction(analyzed, totalFiles, DownloadStage.AnalyzingFiles)
            + DownloadWeight * download + ProcessWeight * process
            + VerifyWeight * Fraction(Volatile.Read(ref _filesVerified), totalFiles, DownloadStage.FinalVerification);
        // The last sample is kept, but 0 is reported while paused or outside downloading.
        double speed = IsPaused || stage != DownloadStage.DownloadingFiles ? 0 : Volatile.Read(ref _speed);
        TimeSpan elapsed = _clock.Elapsed;
        // The download rate is used first: 500,000 bytes left at 100,000 B/s gives 5 s. With no
        // rate the estimate comes from elapsed time: 30 s at 25% overall gives 30 × 75 / 25 = 90
        // s.
        TimeSpan remaining = _completed || overall <= 0 ? TimeSpan.Zero
            : speed > 0 ? TimeSpan.FromSeconds((toDownload - downloaded) / speed)
            : TimeSpan.FromTicks((long)(elapsed.Ticks * (100 - overall) / overall));

        return new DownloadMonitorProgress
        {
            CurrentStage = stage,
            ElapsedTime = elapsed,
            EstimatedTimeRemaining = remaining,
            DownloadProgressPercentage = download * 100,
            DownloadSpeed = speed,
            OverallProgressPercentage = overall,
            ProcessingProgressPercentage = process * 100,
            FilesAnalyzed = analyzed,
            TotalFilesToAnalyze = totalFiles,
            BytesDownloaded = downloaded,
            BytesProcessed = processed,
            TotalBytesToDownload = toDownload,
            TotalBytesToProcess = toDownload,
            StatusMessage = IsPaused ? "Paused" : _status
        };
    }

    /// <summary>
    /// Files whose size and hash already match go into good, so verification can skip rehashing
    /// them if they are untouched.
    /// </summary>
    private async Task<DownloadSession> RunAsync(string gameId, string gameName, string installDirectory, VersionInfo info,
        string cachePath, string tempDir, CancellationToken token)
    {
        var files = info.Files ?? new List<VersionFile>();
        // A missing or unreadable cache means every local file of the right size is hashed.
        var cache = LoadCache(cachePath);
        var good = new Dictionary<string, ChecksumEntry>();
        var needed = new List<VersionFile>();

        SetStage(DownloadStage.AnalyzingFiles, "Analyzing files");
        foreach (var file in files)
        {
            await WaitIfPausedAsync(token);
            var entry = await ReadLocalEntryAsync(LocalPath(installDirectory, file.Path), file, cache, token);
            // An empty manifest hash never matches, so such a file is always downloaded.
            if (entry != null && HashEquals(entry.Sha256, file.Sha256))
            {
                good[file.Path] = entry;
            }
            else
            {
                needed.Add(file);
            }

            FilesAnalyzedCountChanged?.Invoke(this, (Interlocked.Increment(ref _filesAnalyzed), files.Count));
            ReportProgress();
        }

        SetStage(DownloadStage.MeasuringSize, "Measuring download size");
        // The total comes from manifest sizes; Fraction caps download progress at 100% if more
        // bytes arrive.
        long toDownload = needed.Sum(f => f.Size);
        Interlocked.Exchange(ref _totalBytesToDownload, toDownload);
        _log($"{needed.Count} of {files.Count} files need downloading ({toDownload} bytes)");

        SetStage(DownloadStage.DownloadingFiles, "Downloading files");
        // Clears leftovers from an earlier run before any file is written there.
        TryDeleteDirectory(tempDir);
        await DownloadAllAsync(needed, info.BaseDownloadURL, tempDir, token);

        SetStage(DownloadStage.ProcessingFiles, "Installing files");
        for (int i = 0; i < needed.Count; i++)
        {
            await WaitIfPausedAsync(token);
            var file = needed[i];
            CurrentProcessingFileChanged?.Invoke(this, new FileProgress { RelativePath = file.Path, TotalBytes = file.Size });
            string target = LocalPath(installDirectory, file.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Overwrites the installed file; File.Move copies then deletes when the temp folder is
            // on another volume.
            File.Move(LocalPath(tempDir, file.Path), target, true);
            Interlocked.Add(ref _bytesProcessed, file.Size);
            FilesProcessedCountChanged?.Invoke(this, (i + 1, needed.Count));
            ReportProgress();
        }

        SetStage(DownloadStage.FinalVerification, "Verifying files");
        var newCache = new Dictionary<string, ChecksumEntry>();
        // Checks every manifest file, not only the downloaded ones, so a file changed or removed
        // since analysis is caught.
        foreach (var file in files)
        {
            await WaitIfPausedAsync(token);
            string local = LocalPath(installDirectory, file.Path);
            var current = new FileInfo(local);
            if (!current.Exists)
            {
                throw new FileNotFoundException($"File missing after update: {file.Path}", local);
            }

            // A file analyzed as good and untouched since then keeps its analysis hash; anything else is hashed again.
            if (!good.TryGetValue(file.Path, out var entry) || entry.Size != current.Length || entry.LastWriteTimeUtc != current.LastWriteTimeUtc)
            {
                // Downloaded files always land here, since they have no analysis entry.
                entry = new ChecksumEntry(current.Length, current.LastWriteTimeUtc, await PatchUtils.ComputeSha256Async(local, token));
            }

            // Size is checked too, so an entry with a matching hash but the wrong length still
            // fails.
            if (entry.Size != file.Size || !HashEquals(entry.Sha256, file.Sha256))
            {
                throw new InvalidDataException($"Verification failed for {file.Path}: expected {file.Sha256}, found {entry.Sha256}");
            }

            // Holds only manifest files, so entries for files dropped from the manifest disappear.
            newCache[file.Path] = entry;
            Interlocked.Increment(ref _filesVerified);
            ReportProgress();
        }

        // Saved only after every file passes; a failed run leaves the old cache on disk.
        SaveCache(cachePath, newCache);
        // Set before the final forced report so every fraction and the overall figure read 100.
        _completed = true;
        _status = "Completed";
        ReportProgress(true);
        return new DownloadSession
        {
            GameId = gameId,
            GameName = gameName,
            InstallDirectory = installDirectory,
            Version = info.Version,
            FilesDownloaded = needed.Count,
            BytesDownloaded = Interlocked.Read(ref _bytesDownloaded)
        };
    }

    /// <summary>
    /// All tasks are created up front and each waits for one of _maxConcurrent semaphore slots.
    /// </summary>
    private async Task DownloadAllAsync(List<VersionFile> files, string baseUrl, string tempDir, CancellationToken token)
    {
        // An install that is already current needs no base URL.
        if (files.Count == 0)
        {
            return;
        }

        if (string.IsNullOrEmpty(baseUrl))
        {
            throw new InvalidDataException("Version info has no BaseDownloadURL.");
        }

        // Makes paths join as child segments: base "x/v2" and "a.pak" give "x/v2/a.pak", not
        // "x/v2a.pak".
        baseUrl = baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/";
        // Cancelled by the caller's token or by the first transfer that fails.
        using var failFast = CancellationTokenSource.CreateLinkedTokenSource(token);
        using var slots = new SemaphoreSlim(_maxConcurrent);
        int done = 0;
        var tasks = files.Select(async file =>
        {
            await slots.WaitAsync(failFast.Token);
            try
            {
                await DownloadFileAsync(file, baseUrl, tempDir, failFast.Token);
                // done is shared by all transfers, so counts follow completion order, not manifest
                // order.
                FilesDownloadedCountChanged?.Invoke(this, (Interlocked.Increment(ref done), files.Count));
            }
            catch
            {
                // Also runs for cancellations; cancelling twice is harmless.
                failFast.Cancel();
                throw;
            }
            finally
            {
                // A wait cancelled by failFast throws before the try, so a slot that was never
                // taken is never released.
                slots.Release();
            }
        }).ToList();
        // Once failFast stops the other transfers, the WhenAll task is faulted and await rethrows
        // the real failure instead of the resulting cancellations.
        await Task.WhenAll(tasks);
    }

    private async Task DownloadFileAsync(VersionFile file, string baseUrl, string tempDir, CancellationToken token)
    {
        // Each segment is escaped on its own so '/' stays a separator: "maps/big level.pak"
        // becomes "maps/big%20level.pak".
        string url = baseUrl + string.Join('/', file.Path.Split('/').Select(Uri.EscapeDataString));
        string tempPath = LocalPath(tempDir, file.Path);
        Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
        CurrentDownloadFileChanged?.Invoke(this, new FileProgress { RelativePath = file.Path, TotalBytes = file.Size });

        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        // ResponseHeadersRead streams the body in chunks instead of buffering it whole.
        using (var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Download of {file.Path} failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
            }

            await using var source = await response.Content.ReadAsStreamAsync(token);
            await using var target = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, useAsync: true);
            var buffer = new byte[BufferSize];
            long fileBytes = 0, lastFileReportMs = 0;
            while (true)
            {
                await WaitIfPausedAsync(token);
                // Read for every chunk, so a limit change takes effect mid-file.
                long limit = PatchParameters.MaxBandwidthBytesPerSecond;
                // With a limit, reads shrink to a quarter of it, clamped to 1,024..81,920 bytes; a
                // 100,000 B/s cap gives 25,000-byte reads and short, even waits.
                int read = await source.ReadAsync(buffer.AsMemory(0, limit > 0 ? (int)Math.Clamp(limit / 4, 1024, BufferSize) : BufferSize), token);
                if (read == 0)
                {
                    break;
                }

                fileBytes += read;

                await target.WriteAsync(buffer.AsMemory(0, read), token);
                // Hashing while writing avoids reading the file again.
                hash.AppendData(buffer, 0, read);
                Interlocked.Add(ref _bytesDownloaded, read);
                // At most one per-file event every 250 ms for each transfer.
                if (_clock.ElapsedMilliseconds - lastFileReportMs >= 250)
                {
                    lastFileReportMs = _clock.ElapsedMilliseconds;
                    CurrentDownloadFileChanged?.Invoke(this, new FileProgress { RelativePath = file.Path, BytesDone = fileBytes, TotalBytes = file.Size });
                }

                ReportProgress();
                await ThrottleAsync(read, limit, token);
            }
        }

        // A mismatch fails this transfer, which cancels the others through failFast.
        string actual = Convert.ToHexStringLower(hash.GetHashAndReset());
        if (!HashEquals(actual, file.Sha256))
        {
            throw new InvalidDataException($"Hash mismatch for downloaded {file.Path}: expected {file.Sha256}, got {actual}");
        }

        CurrentDownloadFileChanged?.Invoke(this, new FileProgress { RelativePath = file.Path, BytesDone = file.Size, TotalBytes = file.Size });
    }

    /// <summary>Token bucket shared by all transfers, holding at most one second of credit.</summary>
    private async Task ThrottleAsync(int bytes, long limit, CancellationToken token)
    {
        if (limit <= 0)
        {
            return;
        }

        double waitMs;
        lock (_sync)
        {
            double now = _clock.Elapsed.TotalMilliseconds;
            // At 100,000 B/s a 25,000-byte chunk adds 250 ms. After an idle stretch, the now -
            // 1000 floor caps saved credit at one second, so a burst can send 100,000 bytes before
            // it has to wait.
            _throttleNextMs = Math.Max(_throttleNextMs, now - 1000) + bytes * 1000.0 / limit;
            waitMs = _throttleNextMs - now;
        }

        if (waitMs > 0)
        {
            // The delay honours cancellation; a pause takes effect at the next chunk.
            await Task.Delay(TimeSpan.FromMilliseconds(waitMs), token);
        }
    }

    /// <summary>
    /// Returns null, so the file is marked for download without hashing, when it is absent or its
    /// length differs from the manifest. Otherwise it reuses a cache entry whose size and write
    /// time still match, or hashes the file.
    /// </summary>
    private static async Task<ChecksumEntry> ReadLocalEntryAsync(string path, VersionFile file, Dictionary<string, ChecksumEntry> cache, CancellationToken token)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length != file.Size)
        {
            return null;
        }

        if (cache.TryGetValue(file.Path, out var cached) && cached.Size == info.Length && cached.LastWriteTimeUtc == info.LastWriteTimeUtc)
        {
            return cached;
        }

        return new ChecksumEntry(info.Length, info.LastWriteTimeUtc, await PatchUtils.ComputeSha256Async(path, token));
    }

    private Task WaitIfPausedAsync(CancellationToken token)
    {
        // Checked first so a cancelled run stops even when not paused.
        token.ThrowIfCancellationRequested();
        // Reads the gate once; WaitAsync(token) lets cancellation break a pause.
        return _resumeGate?.Task.WaitAsync(token) ?? Task.CompletedTask;
    }

    private void SetStage(DownloadStage stage, string status)
    {
        _stage = stage;
        _status = status;
        _log(status);
        StageChanged?.Invoke(this, stage);
        ReportProgress(true);
    }

    /// <summary>Raises ProgressChanged at most every 100 ms unless forced; samples the speed every 500 ms.</summary>
    private void ReportProgress(bool force = false)
    {
        lock (_sync)
        {
            long now = _clock.ElapsedMilliseconds;
            if (!force && now - _lastReportMs < 100)
            {
                return;
            }

            _lastReportMs = now;
            long bytes = Interlocked.Read(ref _bytesDownloaded);
            // Outside downloading, each report resets the sample, so the first download window
            // starts at the stage. The division runs only after at least 500 ms of downloading, so
            // it is never by zero. For example, 2,000,000 bytes in 500 ms gives 4,000,000 B/s.
            if (_stage != DownloadStage.DownloadingFiles || now - _speedSampleMs >= 500)
            {
                _speed = _stage == DownloadStage.DownloadingFiles ? (bytes - _speedSampleBytes) * 1000.0 / (now - _speedSampleMs) : 0;
                _speedSampleMs = now;
                _speedSampleBytes = bytes;
            }
        }

        // Raised outside the lock, so handlers don't run while it is held.
        ProgressChanged?.Invoke(this, GetProgress());
    }

    private double Fraction(long done, long total, DownloadStage stage)
    {
        // Finished stages count as 1 and later ones as 0; during ProcessingFiles, download is 1
        // and verification 0.
        if (_completed || _stage > stage)
        {
            return 1;
        }

        return _stage < stage || total <= 0 ? 0 : Math.Min(1.0, (double)done / total);
    }

    private void EndRun(string tempDir, string status)
    {
        TryDeleteDirectory(tempDir);
        _status = status;
        _log(status);
        lock (_sync)
        {
            // Clears any leftover pause so the next run starts unpaused.
            _resumeGate?.TrySetResult();
            _resumeGate = null;
            _cts.Dispose();
            _cts = null;
            _clock.Stop();
            _active = false;
        }

        // Completed last, after _active is false, so a new run started from a CancelAsync
        // continuation is accepted.
        _runDone.TrySetResult();
    }

    /// <summary>Maps a manifest path ('/' separators) to a full path under root.</summary>
    private static string LocalPath(string root, string relativePath)
    {
        // On Windows, root C:\Game and "data/a.pak" give C:\Game\data\a.pak.
        return Path.GetFullPath(Path.Combine(root, relativePath.Replace('/', Path.DirectorySeparatorChar)));
    }

    private static bool HashEquals(string a, string b)
    {
        // Ignores case so upper- and lowercase hex compare equal; an empty first value never
        // matches.
        return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    private Dictionary<string, ChecksumEntry> LoadCache(string path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                return JsonSerializer.Deserialize<Dictionary<string, ChecksumEntry>>(File.ReadAllText(path)) ?? new();
            }
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            _log($"Ignoring unreadable checksum cache: {ex.Message}");
        }

        return new();
    }

    private static void SaveCache(string path, Dictionary<string, ChecksumEntry> cache)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // The full path is taken first, so a bare file name still yields a directory.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, JsonSerializer.Serialize(cache));
    }

    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                // Failures are ignored; the folder is cleared again before the next download.
                Directory.Delete(path, true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Size and UTC write time mark a file as unchanged, so its stored hash can be reused.
    /// </summary>
    private sealed record ChecksumEntry(long Size, DateTime LastWriteTimeUtc, string Sha256);
}
