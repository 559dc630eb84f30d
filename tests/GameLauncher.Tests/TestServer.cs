/*
 * Serves HTTP on a free loopback port. Each request runs on its own task: a POST is recorded and
 * answered by PostReply, and any other method returns bytes from Files or else from the data
 * folder. Responses are written in 4096-byte chunks that can be slowed down. Every request path is
 * counted in Requests. Dispose closes the listener, which ends the accept loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace GameLauncher.Tests;

/// <summary>
/// A loopback HTTP server for the tests: serves Files (path -> bytes), else the files of a data
/// folder (with "{BASE_URL}" replaced in .json and .info files, as the backend stand-in does);
/// counts requests per path, records POST bodies, can slow its responses down.
/// </summary>
internal sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// When this is null, only the entries in Files are served.
    /// </summary>
    private readonly string _dataFolder;

    public TestServer(string dataFolder = null)
    {
        _dataFolder = dataFolder;
        // Binding to port 0 makes the OS choose a free port; the probe is stopped so that
        // HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        // The accept loop runs in the background, so the constructor returns with the server
        // already listening.
        _ = Task.Run(AcceptLoop);
    }

    /// <summary>
    /// Ends with '/'.
    /// </summary>
    public string BaseUrl { get; }
    /// <summary>
    /// Keys are request paths without the leading slash, such as "news/analytics/101/analytics"; an
    /// entry here wins over the data folder.
    /// </summary>
    public ConcurrentDictionary<string, byte[]> Files { get; } = new();
    /// <summary>
    /// Counts every request, whether it is a POST, a 404 or a served file.
    /// </summary>
    public ConcurrentDictionary<string, int> Requests { get; } = new();
    public ConcurrentQueue<(string Path, string Body)> Posts { get; } = new();
    /// <summary>
    /// Milliseconds to wait after each 4096-byte chunk; 0 means no wait. For example, a 10000-byte
    /// file goes out as 4096, 4096 and 1808 bytes, with three waits.
    /// </summary>
    public int ChunkDelayMs { get; set; }

    /// <summary>
    /// The reply to a POST (path, body); "{}" when not set.
    /// </summary>
    public Func<string, string, string> PostReply { get; set; }

    /// <summary>
    /// The stand-in backend's sample data in this repository.
    /// </summary>
    public static string SampleData([CallerFilePath] string file = "")
    {
        // CallerFilePath gives this source file's path; two levels up from its folder, then
        // stubs/Backend/data.
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "..", "..", "stubs", "Backend", "data"));
    }

    /// <summary>
    /// Returns 0 for a path that was never requested.
    /// </summary>
    public int Count(string path) => Requests.GetValueOrDefault(path);

    public void Dispose() => _listener.Close();

    private async Task AcceptLoop()
    {
        while (_listener.IsListening)
        {
            // Exceptions are swallowed only once the listener has stopped; any other exception
            // leaves the loop and ends the task.
            try
            {
                var context = await _listener.GetContextAsync();
                // Not awaited, so a slow transfer does not hold up accepting the next request.
                _ = Task.Run(() => Serve(context));
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
        }
    }

    private async Task Serve(HttpListenerContext context)
    {
        // The path is decoded and the leading slash is dropped, so it matches Files keys; the
        // query string is not part of it.
        string path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath).TrimStart('/');
        Requests.AddOrUpdate(path, 1, (_, n) => n + 1);
        try
        {
            if (context.Request.HttpMethod == "POST")
            {
                string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                Posts.Enqueue((path, body));
                // If PostReply is null or returns null, the reply is "{}".
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(PostReply?.Invoke(path, body) ?? "{}"));
                return;
            }

            var data = Find(path);
            if (data == null)
            {
                // Responds with a 404 status and an empty body.
                context.Response.StatusCode = 404;
                return;
            }

            // The full length is set before the first write, so the client knows the size while
            // chunks arrive slowly.
            context.Response.ContentLength64 = data.Length;
            for (int i = 0; i < data.Length; i += 4096)
            {
                await context.Response.OutputStream.WriteAsync(data.AsMemory(i, Math.Min(4096, data.Length - i)));
                if (ChunkDelayMs > 0)
                {
                    await Task.Delay(ChunkDelayMs);
                }
            }
        }
        catch (Exception)
        {
            // The client went away (cancelled transfer).
        }
        finally
        {
            try
            {
                // Closing can throw when the client has already gone, so the exception is
                // swallowed here as well.
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    private byte[] Find(string path)
    {
        // Returns the Files entry when there is one; with no data folder, this returns null for a
        // missing path.
        if (Files.TryGetValue(path, out var data) || _dataFolder == null)
        {
            return data;
        }

        string file = Path.Combine(_dataFolder, path);
        // A path without a matching file is tried again with ".json" added, so "news" is served
        // from "news.json".
        file = File.Exists(file) ? file : file + ".json";
        if (!File.Exists(file))
        {
            return null;
        }
        if (Path.GetExtension(file) is ".json" or ".info")
        {
            return Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("{BASE_URL}", BaseUrl.TrimEnd('/')));
        }
        return File.ReadAllBytes(file);
    }
}
