// Stand-in for the platform's account endpoints: captcha image, registration and password reset by a code (the
// code the real server sends by SMS or mail is kept in State["codes"] and written to the console), password
// change, feedback, a group's spaces, a space's password check, complaints about a room and a room server's avatar list.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public partial class AppServer
{
    JsonObject Bag(string key) => (State[key] ??= new JsonObject()).AsObject();
    /// <summary>A user's password as the app sends it (MD5); registered users keep only that.</summary>
    string PassMd5(JsonObject user) => (string)user["passmd5"] ?? VRUtils.GetMD5((string)user["pass"]);

    /// <summary>The captcha for a registration code: a 4-character code kept for the regcode, answered as a PNG.</summary>
    object usergetregisterimg(Request r)
    {
        Bag("captchas")[r["regcode"] ?? ""] = Guid.NewGuid().ToString("N").Substring(0, 4);
        return new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 120, 0, 0, 0, 40, 8, 2, 0, 0, 0 };
    }

    /// <summary>Checks the captcha, then keeps a code for the user name and "sends" it.</summary>
    string SendCode(Request r, bool mustExist)
    {
        var name = r["username"] ?? "";
        if ((string)Bag("captchas")[r["regcode"] ?? ""] != r["imgcode"]) return "imgcodewrong";
        bool exists = UserBy("phone", name) != null;
        if (mustExist && !exists) return "nouser";
        if (!mustExist && exists) return "hasuser";
        if (Bag("codes")[name] != null) return "markon";
        var code = Random.Shared.Next(100000, 1000000).ToString();
        Bag("codes")[name] = code;
        Console.WriteLine("[Server] code for " + name + ": " + code);
        return "sucess";
    }

    /// <summary>The kept code for the user name: null where it matches (and is used up), else the answer.</summary>
    string UseCode(Request r)
    {
        var name = r["username"] ?? "";
        var kept = (string)Bag("codes")[name];
        if (kept == null) return "nopass";
        if (kept != r["code"]) return "codenopass";
        Bag("codes").Remove(name);
        return null;
    }

    object userregister(Request r) => new { info = SendCode(r, false) };
    object userregisterfg(Request r) => new { info = SendCode(r, true) };

    object userregistercheck(Request r)
    {
        if (UserBy("phone", r["username"]) != null) return new { info = "overrun" };
        var answer = UseCode(r);
        if (answer != null) return new { info = answer };
        Users.Add(new JsonObject
        {
            ["phone"] = r["username"], ["passmd5"] = r["password"], ["vr_user_nickname"] = r["nickname"],
            ["vr_user_id"] = (1001 + Users.Count).ToString(), ["vr_user_sex"] = 0,
        });
        return new { info = "sucess" };
    }

    object userregisterfgcheck(Request r)
    {
        var user = UserBy("phone", r["username"]);
        if (user == null) return new { info = "nouser" };
        var answer = UseCode(r);
        if (answer != null) return new { info = answer };
        if (PassMd5(user) == r["password"]) return new { info = "nochange" };
        user.Remove("pass");
        user["passmd5"] = r["password"];
        return new { info = "sucess" };
    }

    object userchange(Request r)
    {
        var user = Caller(r);
        if (user == null || (string)user["vr_user_id"] != r["userid"]) return new { info = "tokenerror" };
        if (PassMd5(user) != r["oldpass"]) return new { info = "passerror" };
        user.Remove("pass");
        user["passmd5"] = r["newpass"];
        return new { info = "sucess" };
    }

    object feedback(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        (State["feedback"] ??= new JsonArray()).AsArray().Add(new JsonObject { ["user_id"] = r["user_id"], ["content"] = r["content"] });
        return new { info = "sucess" };
    }

    JsonObject[] Rooms => (State["rooms"] ??= new JsonArray()).AsArray().Select(x => x.AsObject()).ToArray();

    object getrooms(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        var rooms = Rooms.Where(x => (string)x["vr_group_id"] == r["groupid"]).Select(x => (JsonNode)x.DeepClone());
        return new JsonObject { ["info"] = "ok", ["data"] = new JsonArray(rooms.ToArray()) };
    }

    /// <summary>A space's password check at <c>…/&lt;vr_rooms_id&gt;/checkpassword</c>.</summary>
    object checkpassword(Request r)
    {
        var id = r.Path.Split('/').Reverse().Skip(1).FirstOrDefault();
        var room = Rooms.FirstOrDefault(x => (string)x["vr_rooms_id"] == id);
        return new { data = (room != null && (string)room["vr_rooms_pass"] == r["password"]).ToString() };
    }

    // ---- complaints about a room (representations/checksingle, representations/add) ----
    JsonArray Complaints => (State["representations"] ??= new JsonArray()).AsArray();

    /// <summary>The user's latest complaint about the room (of the type, or any for -1) as data, or an empty data.</summary>
    object checksingle(Request r)
    {
        var found = Complaints.LastOrDefault(c => (string)c["user_id"] == r["user_id"] && (string)c["room_id"] == r["room_id"] && (r["type"] == "-1" || (string)c["type"] == r["type"]));
        return new JsonObject { ["info"] = "ok", ["data"] = found == null ? new JsonArray() : new JsonObject { ["create_time"] = (string)found["create_time"] } };
    }

    object add(Request r)
    {
        if (Caller(r) == null) return new { info = "tokenerror" };
        Complaints.Add(new JsonObject { ["user_id"] = r["user_id"], ["room_id"] = r["room_id"], ["type"] = r["type"], ["create_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        return new { info = "sucess" };
    }

    /// <summary>A room server's list of the avatars in a room.</summary>
    object avatars(Request r) =>
        new JsonObject { ["alist"] = Bag("roomavatars")[r["room"] ?? ""]?.DeepClone() ?? new JsonArray() };
}

public partial class AppServer
{
    /// <summary>The room server: this server on a second loopback address, as the code takes 127.0.0.1 for a local room.</summary>
    public string RoomUrl
    {
        get
        {
            var url = "http://127.0.0.2:" + Port;
            lock (listener) if (!listener.Prefixes.Contains(url + "/")) listener.Prefixes.Add(url + "/");
            return url;
        }
    }
}
