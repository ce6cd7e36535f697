// Server stand-in, cloud drive and media: the KOD file server (one address, the route in the query as KOD has it:
// user/loginSubmit, explorer/pathList, explorer/fileUpload, explorer/fileOut) and the drive's files at their addresses
// (data/User/{owner}/home/..., data/Group/public/home/...), the scene list and scene files, the voice service
// (a reply text for a text; WAV audio for a text) and the chat service's streamed answer.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

public partial class AppServer
{
    public partial class Request { public System.Collections.Specialized.NameValueCollection Headers; }

    /// <summary>
    /// Every handler works on the shared State tree: login gives a kod user a fresh token, and
    /// drive files are flat records of owner, path, size, mtime and base64 data, with a path ending
    /// in '/' being a folder. Every kod route except login needs a known token, and listing and
    /// fileOut see only the caller's files and paths starting with {groupPath}, while drivefile
    /// finds a file from its address alone. The scene list drops each scene's file, which scenefile
    /// serves by id, and the speech and chat answers are made from the request alone.
    /// </summary>
    JsonObject Kod => State["kod"].AsObject();
    JsonArray KodFiles => Kod["files"].AsArray();
    static string Parent(string path) { var p = path.TrimEnd('/'); return p.Substring(0, p.LastIndexOf('/') + 1); }
    static object Kodanswer(bool code, JsonNode data) => new JsonObject { ["code"] = code, ["data"] = data };
    /// <summary>The KOD user whose token the request carries (query or accessToken header), or null.</summary>
    string KodUser(Request r)
    {
        var token = r["accessToken"] ?? r.Headers?["accessToken"];
        return string.IsNullOrEmpty(token) ? null : (string)Kod["users"].AsArray().FirstOrDefault(u => (string)u["token"] == token)?["name"];
    }
    bool Visible(JsonNode f, string user) => (string)f["owner"] == user || ((string)f["path"]).StartsWith("{groupPath}");

    object kod(Request r)
    {
        if (r.Query.ContainsKey("user/loginSubmit"))
        {
            var u = Kod["users"].AsArray().FirstOrDefault(x => (string)x["name"] == r["name"] && (string)x["password"] == r["password"]);
            if (u == null) return Kodanswer(false, "user or password error");
            u["token"] = Guid.NewGuid().ToString("N");
            return Kodanswer(true, (string)u["token"]);
        }
        var user = KodUser(r);
        if (user == null) return Kodanswer(false, "token error");
        var path = r["path"] ?? "";
        if (r.Query.ContainsKey("explorer/pathList"))
        {
            var root = path == "/" || path == "{groupPath}:1/";
            if (!root && !KodFiles.Any(f => (string)f["path"] == path && Visible(f, user))) return Kodanswer(false, "path not exists: " + path);
            var items = KodFiles.Where(f => Parent((string)f["path"]) == path && Visible(f, user)).ToList();
            JsonNode Item(JsonNode f) => new JsonObject
            {
                ["name"] = ((string)f["path"]).TrimEnd('/').Split('/').Last(), ["path"] = (string)f["path"],
                ["ext"] = Path.GetExtension((string)f["path"]).TrimStart('.'), ["size"] = (long?)f["size"] ?? 0, ["mtime"] = (long?)f["mtime"] ?? 0,
            };
            return Kodanswer(true, new JsonObject
            {
                ["folderList"] = new JsonArray(items.Where(f => ((string)f["path"]).EndsWith("/")).Select(Item).ToArray()),
                ["fileList"] = new JsonArray(items.Where(f => !((string)f["path"]).EndsWith("/")).Select(Item).ToArray()),
            });
        }
        if (r.Query.ContainsKey("explorer/fileUpload"))
        {
            var to = r["upload_to"] ?? "/";
            if (!KodFiles.Any(f => (string)f["path"] == to && (string)f["owner"] == user)) KodFiles.Add(new JsonObject { ["owner"] = user, ["path"] = to });
            KodFiles.Add(new JsonObject
            {
                ["owner"] = user, ["path"] = to + r["name"], ["size"] = (long)r.Body.Length,
                ["mtime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["data"] = Convert.ToBase64String(r.Body),
            });
            return Kodanswer(true, "upload success");
        }
        if (r.Query.ContainsKey("explorer/fileOut"))
        {
            var file = KodFiles.FirstOrDefault(f => (string)f["path"] == path && Visible(f, user));
            return file == null ? null : Convert.FromBase64String((string)file["data"] ?? "");
        }
        return null;
    }

    /// <summary>A drive file at the address the explorer builds: .../data/User/{owner}/home/{path} or .../data/Group/public/home/{path}.</summary>
    object drivefile(Request r)
    {
        var at = Uri.UnescapeDataString(r.Path).Split("/data/", 2)[1].Split('/', 4);
        var file = KodFiles.FirstOrDefault(f => at[0] == "Group" ? (string)f["path"] == "{groupPath}:1/" + at[3] : (string)f["owner"] == at[1] && (string)f["path"] == "/" + at[3]);
        return file == null ? null : Convert.FromBase64String((string)file["data"] ?? "");
    }

    object getscenes(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        var scenes = State["scenes"].AsArray().Select(s => { var c = s.DeepClone().AsObject(); c.Remove("file"); return (JsonNode)c; });
        return new JsonObject { ["info"] = "ok", ["data"] = new JsonArray(scenes.ToArray()) };
    }

    object scenefile(Request r) =>
        State["scenes"].AsArray().Where(s => (string)s["vr_scenes_id"] == r["id"]).Select(s => Encoding.UTF8.GetBytes((string)s["file"])).FirstOrDefault();

    object textprocess(Request r) =>
        new JsonObject { ["ResponseText"] = (string)State["voice"]["replies"][r["text"] ?? ""] ?? "I heard: " + r["text"] };

    /// <summary>Speech for a text: a 16 kHz mono 16-bit WAV with 100 samples a character, as base64.</summary>
    object audio(Request r)
    {
        int n = 100 * (r["text"] ?? "").Length;
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(16000); w.Write(32000); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n * 2);
        for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(i * 0.2) * 8000));
        return new JsonObject { ["SessionId"] = r["session"], ["Audio"] = Convert.ToBase64String(ms.ToArray()) };
    }

    /// <summary>The chat's answer to the last message, max_tokens words long, as plain text.</summary>
    object stream(Request r)
    {
        var body = JsonNode.Parse(Encoding.UTF8.GetString(r.Body));
        var question = (string)body["messages"].AsArray().Last()["content"];
        int tokens = (int)body["config"]["max_tokens"];
        return "Answer to " + question + ":" + string.Concat(Enumerable.Range(1, tokens).Select(i => " word" + i));
    }
}
