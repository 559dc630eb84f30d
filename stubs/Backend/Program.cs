// Stand-in for the launcher's backend (the "Backend Gateway"), a game's server that is not rebuilt; it serves sample data for the launcher on loopback.
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

var app = WebApplication.CreateBuilder(args).Build();
var dataRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "data")) + Path.DirectorySeparatorChar;
var postsFile = Environment.GetEnvironmentVariable("BACKEND_POSTS_FILE") is { Length: > 0 } f ? f : Path.Combine(Directory.GetCurrentDirectory(), "posts.jsonl");
var posts = new List<string>();
var views = new Dictionary<long, int>();
var likes = new Dictionary<long, HashSet<string>>();
var types = new FileExtensionContentTypeProvider();
types.Mappings[".info"] = "application/xml";

app.Run(async ctx =>
{
    var req = ctx.Request;
    var path = req.Path.Value ?? "/";
    var baseUrl = $"{req.Scheme}://{req.Host}";

    if (HttpMethods.IsPost(req.Method))
    {
        var text = await new StreamReader(req.Body).ReadToEndAsync();
        JsonNode? body;
        try { body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
        catch (System.Text.Json.JsonException) { body = JsonValue.Create(text); }
        var line = new JsonObject { ["time"] = DateTime.UtcNow.ToString("O"), ["path"] = path, ["body"] = body?.DeepClone() }.ToJsonString();
        lock (posts) { posts.Add(line); File.AppendAllText(postsFile, line + "\n"); }
        Console.WriteLine("POST " + line);

        JsonObject? analytics = null;
        if (path.StartsWith("/news/analytics/track-") && body is JsonObject o && long.TryParse(o["NewsId"]?.ToString(), out var newsId))
        {
            lock (likes)
            {
                var who = o["UserId"] is { } u ? "user:" + u : "guest:" + o["GuestId"];
                var set = likes.TryGetValue(newsId, out var s) ? s : likes[newsId] = new();
                var hasLiked = false;
                if (path == "/news/analytics/track-view") views[newsId] = views.GetValueOrDefault(newsId) + 1;
                else if (path == "/news/analytics/track-like") hasLiked = set.Add(who) || !set.Remove(who);
                analytics = Analytics(newsId, hasLiked);
            }
        }
        if (analytics == null) { await ctx.Response.WriteAsJsonAsync(new JsonObject()); return; }
        await ctx.Response.WriteAsJsonAsync(new JsonObject
        {
            ["result"] = new JsonObject { ["success"] = true, ["analytics"] = analytics, ["message"] = "" },
            ["isSuccess"] = true,
            ["statusCode"] = 200,
        });
        return;
    }

    if (!HttpMethods.IsGet(req.Method) && !HttpMethods.IsHead(req.Method)) { ctx.Response.StatusCode = 405; return; }

    if (path == "/_posts")
    {
        string json;
        lock (posts) json = "[" + string.Join(",", posts) + "]";
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(json);
        return;
    }

    var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    if (parts is ["news", "analytics", var idText, "analytics"] && long.TryParse(idText, out var id))
    {
        JsonObject a;
        lock (likes) a = Analytics(id, false);
        await ctx.Response.WriteAsJsonAsync(new JsonObject { ["result"] = a });
        return;
    }

    var file = Path.GetFullPath(Path.Combine(dataRoot, path.TrimStart('/')));
    if (!File.Exists(file)) file += ".json";
    if (!file.StartsWith(dataRoot) || !File.Exists(file)) { ctx.Response.StatusCode = 404; return; }

    var rel = file[dataRoot.Length..].Replace('\\', '/');
    var ext = Path.GetExtension(file).ToLowerInvariant();
    var isText = (ext is ".json" or ".info" || rel.StartsWith("news/")) && !("/" + rel).Contains("/Files/");
    var type = types.TryGetContentType(file, out var t) ? t : isText ? "text/plain" : "application/octet-stream";
    if (isText)
        await Results.Text((await File.ReadAllTextAsync(file)).Replace("{BASE_URL}", baseUrl), type, Encoding.UTF8).ExecuteAsync(ctx);
    else if (("/" + rel).Contains("/Files/") && HttpMethods.IsGet(req.Method))
        await SendSlowly(ctx, file, type);
    else
        await Results.File(file, type, enableRangeProcessing: true).ExecuteAsync(ctx);
});

app.Run();

// Build files go out at about 256 KB/s, as from a distant server, so that a download can be
// watched, paused and resumed.
async Task SendSlowly(HttpContext ctx, string file, string type)
{
    var data = await File.ReadAllBytesAsync(file);
    ctx.Response.ContentType = type;
    ctx.Response.ContentLength = data.Length;
    for (int i = 0; i < data.Length; i += 16384)
    {
        await ctx.Response.Body.WriteAsync(data.AsMemory(i, Math.Min(16384, data.Length - i)), ctx.RequestAborted);
        await Task.Delay(62, ctx.RequestAborted);
    }
}

JsonObject Analytics(long id, bool hasLiked) => new()
{
    ["newsId"] = id,
    ["viewCount"] = views.GetValueOrDefault(id),
    ["likeCount"] = likes.TryGetValue(id, out var s) ? s.Count : 0,
    ["hasLiked"] = hasLiked,
};
