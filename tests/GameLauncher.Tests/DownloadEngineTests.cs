/*
 * Tests the DownloadManager engine directly, without UI, against a local TestServer. xUnit creates
 * a new instance for each test, so each test gets its own temp root, random game id, server and
 * manager. Build puts files on the server and returns a VersionInfo listing each file with its
 * size and SHA-256. Run downloads that build into the install folder, with a checksum cache kept
 * under the root. Tests then check events, progress, the server's per-file request counts and the
 * files written. Dispose stops the server and deletes the root and the per-game update temp
 * folder; the tests check that this folder is already gone after a successful or cancelled run.
 */
using System.Security.Cryptography;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncherCore.DownloadMonitor.Services;
using Xunit;

namespace GameLauncher.Tests;

public sealed class DownloadEngineTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "gl-engine-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string _gameId = "test-" + Guid.NewGuid().ToString("N");
    private readonly TestServer _server = new();
    private readonly DownloadManager _manager = new(_ => { }, 2);

    private string Install => Path.Combine(_root, "install");
    /// <summary>
    /// The engine's temp folder for this game id; the tests assert it is removed after a successful
    /// or cancelled run.
    /// </summary>
    private string UpdateTemp => Path.Combine(Path.GetTempPath(), "GameLauncher", "Updates", _gameId);

    public void Dispose()
    {
        _server.Dispose();
        foreach (var dir in new[] { _root, UpdateTemp })
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
    }

    [Fact]
    public async Task EmptyFolder_ReceivesEveryFile_WithStagesInOrder()
    {
        var info = Build(("readme.txt", Bytes(12, 1)), ("Data/read me.bin", Bytes(300_000, 2)), ("Data/Sub/c.dat", Bytes(5000, 3)));
        var stages = new List<DownloadStage>();
        DownloadMonitorProgress last = null;
        DownloadSession completed = null;
        _manager.StageChanged += (_, s) => stages.Add(s);
        _manager.ProgressChanged += (_, p) => last = p;
        _manager.DownloadCompleted += (_, s) => completed = s;

        var session = await Run(info);

        // Each DownloadStage value must be raised exactly once, in declaration order.
        Assert.Equal(Enum.GetValues<DownloadStage>(), stages);
        Assert.Equal(100, last.OverallProgressPercentage);
        Assert.Same(session, completed);
        Assert.Equal(3, session.FilesDownloaded);
        // Each installed file must hash to the value listed in the build.
        Assert.All(info.Files, f => Assert.Equal(f.Sha256, Hash(File.ReadAllBytes(InstallPath(f.Path)))));
        Assert.False(_manager.IsDownloadActive);
        Assert.False(Directory.Exists(UpdateTemp));
    }

    [Fact]
    public async Task SecondRun_FetchesOnlyChangedOrDeletedFiles_AndTrustsChecksumCache()
    {
        var info = Build(("a.txt", Bytes(1000, 1)), ("b.txt", Bytes(1000, 2)), ("c.txt", Bytes(1000, 3)), ("d.txt", Bytes(1000, 4)));
        await Run(info);
        string a = InstallPath("a.txt"), c = InstallPath("c.txt");
        // a.txt gets new content and an older mtime, so it no longer matches the cache and is
        // fetched again.
        File.WriteAllBytes(a, Bytes(1000, 9));
        File.SetLastWriteTimeUtc(a, DateTime.UtcNow.AddHours(-1));
        File.Delete(InstallPath("b.txt"));
        var cTime = File.GetLastWriteTimeUtc(c);
        // c.txt is altered but its mtime is put back; its size is unchanged too.
        File.WriteAllBytes(c, Bytes(1000, 8));
        File.SetLastWriteTimeUtc(c, cTime);
        File.WriteAllText(InstallPath("extra.txt"), "not in the build");

        var session = await Run(info);

        Assert.Equal(2, session.FilesDownloaded);
        // The first run fetched each file once; the second fetches only a.txt (changed) and b.txt
        // (deleted), giving 2, 2, 1, 1.
        Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { "a.txt", "b.txt", "c.txt", "d.txt" }.Select(_server.Count));
        Assert.Equal(info.Files[0].Sha256, Hash(File.ReadAllBytes(a)));
        // Same size and mtime as cached: trusted without hashing, so the altered content stays.
        Assert.Equal(Bytes(1000, 8), File.ReadAllBytes(c));
        // A file not in the build is left in place.
        Assert.True(File.Exists(InstallPath("extra.txt")));
    }

    [Fact]
    public async Task Pause_HoldsTransfer_AndResumeCompletesIt()
    {
        // Delaying each chunk slows the transfer, so the pause lands before big.bin is complete.
        _server.ChunkDelayMs = 10;
        var info = Build(("big.bin", Bytes(400_000, 5)));
        var run = Run(info);
        await WaitUntil(() => Downloaded() > 0);

        await _manager.PauseAsync();
        Assert.True(_manager.IsPaused);
        long held = -1;
        // Reads the byte count every 250 ms, at most 40 times, until two reads agree.
        for (int i = 0; i < 40 && held != Downloaded(); i++)
        {
            held = Downloaded(); // settles once a chunk already in flight has landed
            await Task.Delay(250);
        }

        // A further 700 ms without growth shows that the pause holds.
        await Task.Delay(700);
        Assert.Equal(held, Downloaded());
        Assert.True(held < 400_000);
        // A paused run still counts as active.
        Assert.True(_manager.IsDownloadActive);

        await _manager.ResumeAsync();
        Assert.False(_manager.IsPaused);
        Assert.Equal(1, (await run).FilesDownloaded);
        Assert.Equal(info.Files[0].Sha256, Hash(File.ReadAllBytes(InstallPath("big.bin"))));
    }

    [Fact]
    public async Task Cancel_StopsRun_WithOperationCanceled()
    {
        _server.ChunkDelayMs = 20;
        var info = Build(("small.txt", Bytes(100, 1)), ("big.bin", Bytes(400_000, 6)));
        bool failed = false;
        _manager.DownloadFailed += (_, _) => failed = true;
        var run = Run(info);
        // More than 1000 bytes exceeds small.txt's 100, so big.bin is already transferring when
        // the cancel comes.
        await WaitUntil(() => Downloaded() > 1000);

        await _manager.CancelAsync();

        Assert.False(_manager.IsDownloadActive);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
        // Cancelling is not reported as a failure.
        Assert.False(failed);
        Assert.False(File.Exists(InstallPath("big.bin")));
        Assert.False(Directory.Exists(UpdateTemp));
        // A second cancel with nothing running must not throw.
        await _manager.CancelAsync();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task MissingOrCorruptFile_RaisesDownloadFailed_AndThrows(bool missingOnServer)
    {
        var info = Build(("ok.txt", Bytes(100, 1)), ("bad.bin", Bytes(5000, 2)));
        if (missingOnServer)
        {
            // A missing file makes its request fail, giving HttpRequestException.
            _server.Files.TryRemove("bad.bin", out _);
        }
        else
        {
            // Same size but different bytes, so the hash check fails with InvalidDataException.
            _server.Files["bad.bin"] = Bytes(5000, 3);
        }

        Exception failed = null;
        _manager.DownloadFailed += (_, e) => failed = e;

        var ex = await Assert.ThrowsAnyAsync<Exception>(() => Run(info));

        // The exception passed to DownloadFailed is the same object the caller receives.
        Assert.Same(ex, failed);
        Assert.IsType(missingOnServer ? typeof(HttpRequestException) : typeof(InvalidDataException), ex);
        Assert.False(_manager.IsDownloadActive);
        Assert.False(File.Exists(InstallPath("bad.bin")));
    }

    private Task<DownloadSession> Run(VersionInfo info)
    {
        return _manager.StartDownloadFromVersionInfoAsync(_gameId, "Test Game", Install, info,
            Path.Combine(_root, "cache", "checksums.json"), CancellationToken.None);
    }

    private VersionInfo Build(params (string Path, byte[] Data)[] files)
    {
        var info = new VersionInfo { Version = "1.0.0.2", BaseDownloadURL = _server.BaseUrl };
        foreach (var (path, data) in files)
        {
            _server.Files[path] = data;
            info.Files.Add(new VersionFile { Path = path, Size = data.Length, Sha256 = Hash(data) });
        }

        return info;
    }

    private long Downloaded() => _manager.GetProgress().BytesDownloaded;

    private string InstallPath(string relative) => Path.Combine(Install, relative);

    /// <summary>
    /// Lower-case hex matches the format of the Sha256 values that Build stores.
    /// </summary>
    private static string Hash(byte[] data) => Convert.ToHexStringLower(SHA256.HashData(data));

    /// <summary>
    /// A fixed seed gives the same bytes each time, so Bytes(1000, 8) in the assertion equals what
    /// was written to c.txt.
    /// </summary>
    private static byte[] Bytes(int size, int seed)
    {
        var data = new byte[size];
        new Random(seed).NextBytes(data);
        return data;
    }

    /// <summary>
    /// Polls up to 500 times, 20 ms apart (about 10 s), then asserts so that a timeout fails the
    /// test.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            await Task.Delay(20);
        }

        Assert.True(condition());
    }
}
