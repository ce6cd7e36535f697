// Stand-in for the platform's web servers: one in-process HTTP server on 127.0.0.1 at a free port, with in-memory
// state seeded from seed.json. An endpoint is a method of this class named as the last part of the URL's path
// (the cloud drive's files, under .../data/, go to drivefile);
// it answers from the state and from what it is sent, in the shapes the code reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public partial class AppServer
{
    static AppServer current;
    /// <summary>The one server of this process, started on first use.</summary>
    public static AppServer Current => current ??= new AppServer();

    readonly HttpListener listener = new HttpListener();
    public readonly int Port;
    /// <summary>host:port, as the app's server setting holds it.</summary>
    public string Host => "127.0.0.1:" + Port;
    public string Url => "http://" + Host;
    public JsonObject State { get; private set; }
    readonly List<string> requests = new List<string>();
    /// <summary>Every request taken, as path?query (a copy: the server adds to it from its own threads).</summary>
    public List<string> Requests { get { lock (this) return requests.ToList(); } }

    AppServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); Port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Reset();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>Points the app's server settings at this server, as runs and tests do.</summary>
    public void PointAppHere()
    {
        mStaticThings.I.now_ServerURL = Host;
        mStaticThings.I.voiceserver = mStaticThings.I.chatserver = mStaticThings.I.filemetaserver = mStaticThings.I.snApiServer = Url;
        (mStaticThings.I.spaceMiddlePlatform, mStaticThings.I.spaceMiddlePlatformConfigInfo) = (Url + "/space", Url + "/space/config");
    }

    /// <summary>Starts the state anew from seed.json, where "{url}" stands for this server's own address.</summary>
    public void Reset()
    {
        lock (this)
        {
            State = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Server", "seed.json")).Replace("{url}", Url)).AsObject();
            requests.Clear();
        }
    }

    public partial class Request
    {
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public byte[] Body = new byte[0];
        public string this[string key] => Query.TryGetValue(key, out var v) ? v : Form.TryGetValue(key, out v) ? v : null;
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); } catch { return; }
            ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
        }
    }

    void Answer(HttpListenerContext ctx)
    {
        var req = new Request { Path = ctx.Request.Url.AbsolutePath, Headers = ctx.Request.Headers, Remote = ctx.Request.RemoteEndPoint };
        foreach (var (k, v) in Parse(ctx.Request.Url.Query.TrimStart('?'))) req.Query[k] = v;
        using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); req.Body = ms.ToArray(); }
        if ((ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
            foreach (var (k, v) in Parse(Encoding.UTF8.GetString(req.Body))) req.Form[k] = v;
        var name = req.Path.Contains("/data/") ? "drivefile" : req.Path.Split('/').Last();
        var method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(Request) }, null);
        object answer;
        bool gzip;
        lock (this)
        {
            requests.Add(req.Path + ctx.Request.Url.Query);
            gzip = (bool?)State["gzip"] == true && (ctx.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip");
            try { answer = method == null || method.DeclaringType != GetType() ? null : method.Invoke(this, new object[] { req }); }
            catch (TargetInvocationException e) { answer = e; }
        }
        byte[] bytes;
        if (answer == null) { ctx.Response.StatusCode = 404; bytes = Encoding.UTF8.GetBytes("not found"); }
        else if (answer is Exception e) { ctx.Response.StatusCode = 500; bytes = Encoding.UTF8.GetBytes(e.InnerException?.Message ?? e.Message); }
        else if (answer is byte[] raw) bytes = raw;
        else bytes = Encoding.UTF8.GetBytes(answer is JsonNode n ? n.ToJsonString() : answer as string ?? JsonSerializer.Serialize(answer));
        if (gzip) // a server set to compress (State["gzip"]) gzips the answer for a client that accepts it
        {
            var zipped = new MemoryStream();
            using (var z = new System.IO.Compression.GZipStream(zipped, System.IO.Compression.CompressionLevel.Fastest)) z.Write(bytes, 0, bytes.Length);
            bytes = zipped.ToArray();
            ctx.Response.AddHeader("Content-Encoding", "gzip");
        }
        try { ctx.Response.OutputStream.Write(bytes, 0, bytes.Length); ctx.Response.Close(); } catch { }
    }

    static IEnumerable<(string, string)> Parse(string query) =>
        query.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
             .Select(p => (WebUtility.UrlDecode(p[0]), p.Length > 1 ? WebUtility.UrlDecode(p[1]) : ""));

    JsonArray Users => State["users"].AsArray();
    JsonObject UserBy(string field, string value) => Users.Select(u => u.AsObject()).FirstOrDefault(u => (string)u[field] == value);
    /// <summary>The user whose apitoken the request carries, or null.</summary>
    JsonObject Caller(Request r) => string.IsNullOrEmpty(r["apitoken"]) ? null : UserBy("apitoken", r["apitoken"]);

    // ---- accounts ----
    object usertklogin(Request r)
    {
        var user = UserBy("phone", r["phone"]);
        if (user == null) return new { info = "nouser" };
        if (string.IsNullOrEmpty(r["token"])) return new { info = "tokenerror" };
        if (PassMd5(user) != r["pass"]) return new { info = "nouser" };
        if ((bool?)user["forbidden"] == true) return new { info = "forbidden" };
        user["apitoken"] = Guid.NewGuid().ToString("N");
        user["token"] = r["token"];
        return new JsonObject
        {
            ["info"] = "pass",
            ["apitoken"] = (string)user["apitoken"],
            ["data"] = new JsonArray(new JsonObject
            {
                ["vr_user_id"] = (string)user["vr_user_id"],
                ["vr_user_nickname"] = (string)user["vr_user_nickname"],
                ["vr_user_sex"] = (int)user["vr_user_sex"],
                ["vr_user_phone"] = (string)user["phone"],
            }),
        };
    }

    object getgroup(Request r)
    {
        var caller = Caller(r);
        if (caller == null || (string)caller["vr_user_id"] != r["userid"]) return new { info = "tokenerror" };
        var groups = State["groups"].AsArray()
            .Where(g => g["members"].AsArray().Any(m => (string)m == r["userid"]))
            .Select(g => { var group = g.DeepClone().AsObject(); group.Remove("members"); return (JsonNode)group; });
        return new JsonObject { ["info"] = "ok", ["data"] = new JsonArray(groups.ToArray()) };
    }
}
