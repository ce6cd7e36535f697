// Server stand-in, scene loading: the SN service's getSnInfo (a device's user, room and scene by its SN, from
// State["sn"], for the helloclass app), getscenebyid (one scene with its builds, kind and key) and bundle (a
// scene bundle's file by name, from State["bundles"]). '@' in a file URL stands for this server.
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

public partial class AppServer
{
    object getSnInfo(Request r)
    {
        var body = JsonNode.Parse(Encoding.UTF8.GetString(r.Body));
        var device = (string)body?["appname"] == "helloclass" ? State["sn"]?[(string)body["sn"] ?? ""] : null;
        if (device == null) return new JsonObject { ["status"] = 1, ["msg"] = "unknown device" };
        return new JsonObject { ["status"] = 0, ["data"] = JsonNode.Parse(device.ToJsonString().Replace("@", Host)) };
    }

    object getscenebyid(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        var scene = State["scenes"].AsArray().FirstOrDefault(s => (string)s["vr_scenes_id"] == r["sceneid"])?.DeepClone().AsObject();
        if (scene == null) return new { info = "noscene" };
        scene.Remove("file");
        scene["vr_scenes_urls"] = ((string)scene["vr_scenes_urls"]).Replace("@", Host);
        scene["vr_scenes_ckind"] ??= "0";
        scene["vr_scenes_crypt"] ??= "";
        return Ok("ok", new JsonArray(scene));
    }

    object bundle(Request r)
    {
        var file = (string)State["bundles"]?[r["name"]?.TrimStart('/') ?? ""];
        return file == null ? null : Encoding.UTF8.GetBytes(file);
    }
}
