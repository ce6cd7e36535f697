// Stand-in for the platform's room endpoints: a single room, share codes (sharerooms/closerooms/getsharerooms),
// keyword search, the user's history/collection and the public spaces, a space's details and lock, the file
// meta of a scene build, the avatars a user may choose (by group and sex), a room server's avatar count, a
// space's schedule and the space platform's first-login tip. Rooms come from State["rooms"]; what users keep is
// in State["myrooms"].
using System;
using System.Linq;
using System.Text.Json.Nodes;

public partial class AppServer
{
    JsonObject RoomById(string id) => Rooms.FirstOrDefault(x => (string)x["vr_rooms_id"] == id);
    static JsonObject Ok(string info, JsonNode data) => new JsonObject { ["info"] = info, ["data"] = data };
    JsonArray RoomList(System.Collections.Generic.IEnumerable<JsonObject> rooms) => new JsonArray(rooms.Select(x => x.DeepClone()).ToArray());

    /// <summary>A user's history or collection: room ids, latest first.</summary>
    JsonArray Mine(string user, string list) =>
        ((Bag("myrooms")[user ?? ""] ??= new JsonObject())[list] ??= new JsonArray()).AsArray();
    JsonArray MineRooms(string user, string list) =>
        RoomList(Mine(user, list).Select(id => RoomById((string)id)).Where(x => x != null));

    object getsingleroom(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        var room = RoomById(r["roomid"]);
        return room == null ? new JsonObject { ["info"] = "noroom" } : Ok("sucess", new JsonArray(room.DeepClone()));
    }

    /// <summary>Keeps a setting of a room (the room server's modifyWebRoom); getsingleroom hands it out in vr_rooms_settings.</summary>
    public void SetRoomSetting(string roomId, string key, string value)
    {
        lock (this)
        {
            var room = RoomById(roomId);
            if (room == null) return;
            var settings = JsonNode.Parse((string)room["vr_rooms_settings"] ?? "{}");
            settings[key] = value;
            room["vr_rooms_settings"] = settings.ToJsonString();
        }
    }

    /// <summary>The settings kept for a room, as the room connection hands them out on entry.</summary>
    public System.Collections.Generic.Dictionary<string, string> RoomSettings(string roomId)
    {
        lock (this) return JsonNode.Parse((string)RoomById(roomId)?["vr_rooms_settings"] ?? "{}").AsObject().ToDictionary(p => p.Key, p => p.Value?.ToString());
    }

    object sharerooms(Request r)
    {
        var room = RoomById(r["roomid"]);
        if (Caller(r) == null) return new { info = "tokenerror" };
        if (room == null) return new { info = "noroom" };
        if ((r["token"] ?? "").Length != 6 || Rooms.Any(x => (string)x["vr_rooms_token"] == r["token"])) return new { info = "tokenused" };
        room["vr_rooms_token"] = r["token"];
        return new { info = "sucess" };
    }

    object closerooms(Request r)
    {
        var room = RoomById(r["roomid"]);
        if (Caller(r) == null) return new { info = "tokenerror" };
        if (room == null) return new { info = "noroom" };
        room["vr_rooms_token"] = "";
        return new { info = "sucess" };
    }

    object getsharerooms(Request r)
    {
        var room = string.IsNullOrEmpty(r["token"]) ? null : Rooms.FirstOrDefault(x => (string)x["vr_rooms_token"] == r["token"]);
        return room == null ? new JsonObject { ["info"] = "noroom" } : Ok("ok", new JsonArray(room.DeepClone()));
    }

    object fuzzyselectroom(Request r)
    {
        var found = Rooms.Where(x => ((string)x["vr_rooms_name"]).Contains(r["keyword"] ?? "\0", StringComparison.OrdinalIgnoreCase)).ToArray();
        return found.Length == 0 ? new JsonObject { ["info"] = "noroom" } : Ok("sucess", RoomList(found));
    }

    // ---- the user's spaces (mStaticDataFunc.SetMySpace / GetMySpace) ----
    object addhistory(Request r)
    {
        if (RoomById(r["room_id"]) == null) return new { info = "noroom" };
        var list = Mine(r["user_id"], "history");
        foreach (var old in list.Where(x => (string)x == r["room_id"]).ToArray()) list.Remove(old);
        list.Insert(0, r["room_id"]);
        return new { info = "sucess" };
    }

    /// <summary>Collects a space; the answer is empty when done, "forbidden" when it can't be (unknown or already kept).</summary>
    object collectrooms(Request r)
    {
        var list = Mine(r["user_id"], "collect");
        if (RoomById(r["room_id"]) == null || list.Any(x => (string)x == r["room_id"])) return new { info = "forbidden" };
        list.Insert(0, r["room_id"]);
        return "";
    }

    object cancelcollection(Request r)
    {
        var list = Mine(r["user_id"], "collect");
        var kept = list.FirstOrDefault(x => (string)x == r["room_id"]);
        if (kept == null) return new { info = "nocollect" };
        list.Remove(kept);
        return new { info = "sucess" };
    }

    object historylist(Request r) => Ok("ok", MineRooms(r["user_id"], "history"));
    object collectionlist(Request r) => Ok("ok", MineRooms(r["user_id"], "collect"));
    object getpublicrooms(Request r) => Ok("ok", RoomList(Rooms.Where(x => (int?)x["public"] == 1)));

    /// <summary>A space's details: its group, share code, whether the user keeps it and by how many, its scene's intro and builds.</summary>
    object getroomdetail(Request r)
    {
        var room = RoomById(r["roomid"]);
        if (room == null) return new JsonObject { ["info"] = "noroom" };
        var scene = State["scenes"].AsArray().FirstOrDefault(s => (string)s["vr_scenes_id"] == (string)room["vr_scenes_id"]);
        var builds = scene == null ? new JsonArray() : JsonNode.Parse((string)scene["vr_scenes_urls"]).AsArray();
        var keepers = Bag("myrooms").Count(u => u.Value["collect"]?.AsArray().Any(x => (string)x == r["roomid"]) == true);
        return Ok("ok", new JsonObject
        {
            ["vr_group_name"] = (string)room["vr_group_name"],
            ["vr_rooms_token"] = (string)room["vr_rooms_token"],
            ["is_col"] = Mine(r["userid"], "collect").Any(x => (string)x == r["roomid"]) ? "1" : "0",
            ["col_len"] = keepers,
            ["vr_scenes_intro"] = (string)scene?["vr_scenes_intro"] ?? "",
            ["vr_scenes_urls"] = new JsonArray(builds.Select(b => (JsonNode)new JsonObject
            {
                ["type"] = (string)b["type"],
                ["file_name"] = (string)room["vr_scenes_id"] + "_" + (string)b["type"] + ".bundle",
            }).ToArray()),
        });
    }

    object get_file_meta(Request r)
    {
        var size = State["filesizes"]?[r["filename"] ?? ""];
        return size == null ? "" : new JsonObject { ["data"] = new JsonObject { ["res"] = new JsonObject { ["headers"] = new JsonObject { ["content-length"] = size.ToString() } } } };
    }

    /// <summary>A space's lock at <c>…/&lt;vr_rooms_id&gt;/lockstate</c>: "True" when it has a password.</summary>
    object lockstate(Request r)
    {
        var room = RoomById(r.Path.Split('/').Reverse().Skip(1).FirstOrDefault());
        return new { data = (!string.IsNullOrEmpty((string)room?["vr_rooms_pass"])).ToString() };
    }

    /// <summary>A space's schedule at <c>…/&lt;vr_rooms_id&gt;/schedule</c>.</summary>
    object schedule(Request r) =>
        new JsonObject { ["code"] = 0, ["message"] = "ok", ["data"] = State["schedules"]?[r.Path.Split('/').Reverse().Skip(1).FirstOrDefault() ?? ""]?.DeepClone() ?? new JsonArray() };

    object getavatars(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        var mine = State["avatars"].AsArray().Where(a => (string)a["vr_group_id"] == r["groupid"] && (string)a["vr_avatars_gender"] == r["sex"]);
        return Ok("ok", new JsonArray(mine.Select(a => a.DeepClone()).ToArray()));
    }

    /// <summary>A room server's count of the avatars in a room, as plain text.</summary>
    object avatarscount(Request r) => (Bag("roomavatars")[r["room"] ?? ""]?.AsArray().Count ?? 0).ToString();

    /// <summary>The space platform's first-login tip (…/data).</summary>
    object data(Request r) => new JsonObject { ["data"] = new JsonObject { ["dataContent"] = State["firstlogin"].DeepClone() } };
}
