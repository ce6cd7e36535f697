using System;
using LitJson;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The space and room requests of the hot-fix panels: the user's history/collect/public lists, a room
/// server's avatars, a space's lock, icons fitted to their frame, dates shown short.</summary>
public static partial class mStaticDataFunc
{
    static string Api(string path) => mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/" + path;

    /// <summary>One of the user's space lists (history, collection, public): GET …/&lt;kind&gt;; the answer's JSON, null on an error.</summary>
    public static void GetMySpace(myRoominfoEventKind kind, Action<JsonData> callback) =>
        WebRequest.GetTxt(Api(kind + "?user_id=" + mStaticThings.I.mAvatarID + "&groupid=" + mStaticThings.I.now_groupid + mStaticThings.urltokenfix), null, res =>
        {
            JsonData data = null;
            if (res.Error == null) try { data = JsonMapper.ToObject(res.txt); } catch { }
            callback?.Invoke(data);
        });

    /// <summary>Adds a space to the history or collection, or takes it out: GET …/&lt;kind&gt;?user_id&amp;room_id.</summary>
    public static void SetMySpace(myRoominfoEventKind kind, string roomId, Action<WebResponse> callback = null) =>
        WebRequest.GetTxt(Api(kind + "?user_id=" + mStaticThings.I.mAvatarID + "&room_id=" + roomId + mStaticThings.urltokenfix), null, callback);

    /// <summary>A room server's address for plain HTTP: '@' stands for the app's server, ws/wss become http/https.</summary>
    public static string RoomServerGetUrl(string server)
    {
        server = server ?? "";
        if (server.Contains("@")) { var parts = server.Split('@'); server = parts[0] + mStaticThings.I.now_ServerURL + parts[1]; }
        if (server.StartsWith("ws://")) return "http://" + server.Substring(5);
        if (server.StartsWith("wss://")) return "https://" + server.Substring(6);
        return server.StartsWith("http") ? server : "http://" + server;
    }

    /// <summary>The avatars in a room: GET {room server}/avatars?room (alist[].id/name).</summary>
    public static WebRequest GetSpaceAvatars(string server, string room, Action<WebResponse> callback) =>
        WebRequest.GetTxt(RoomServerGetUrl(server) + "/avatars?room=" + room + "&apitoken=" + mStaticThings.apitoken + "&apikey=" + mStaticThings.apikey, null, callback, null, null, 8);

    /// <summary>How many avatars a room holds: GET {room server}/avatarscount?room, a plain number.</summary>
    public static WebRequest GetSpaceAvatarscount(string server, string room, Action<WebResponse> callback) =>
        WebRequest.GetTxt(RoomServerGetUrl(server) + "/avatarscount?room=" + room + "&apitoken=" + mStaticThings.apitoken + "&apikey=" + mStaticThings.apikey, null, callback, null, null, 8);

    /// <summary>Whether a space asks for a password, at its middle-platform api: the answer's data is "True" when it does.</summary>
    public static void GetSpaceLockState(string actionApi, Action<WebResponse> callback) =>
        WebRequest.GetTxt(actionApi.TrimEnd('/') + "/lockstate?" + mStaticThings.urltokenfix.TrimStart('&'), null, callback);

    /// <summary>Sizes an image to fit its frame, keeping its aspect.</summary>
    public static void AutofitSize(Texture texture, RawImage image, Vector2 frame)
    {
        if (texture == null || image == null || texture.width <= 0 || texture.height <= 0) { if (image != null) image.rectTransform.sizeDelta = frame; return; }
        float k = Mathf.Min(frame.x / texture.width, frame.y / texture.height);
        image.rectTransform.sizeDelta = new Vector2(texture.width * k, texture.height * k);
    }

    /// <summary>Whether the open space's scene has a build for this platform (a scene url whose type starts with the
    /// platform's scene prefix); a space with no scene fits every platform.</summary>
    public static bool CheckCurrentPlatformOrFitScene()
    {
        var urls = mStaticData.SpaceDetailInfo?["vr_scenes_urls"];
        if (urls == null || urls.Count == 0) return true;
        for (int i = 0; i < urls.Count; i++)
            if (urls[i]["type"].CheckJsonData().StartsWith(mStaticThings.I.now_ScenePrefix)) return true;
        return false;
    }

    /// <summary>A server time ("yyyy-MM-dd HH:mm:ss") as the date and minutes.</summary>
    public static string TimeStringToFromat(string time) =>
        DateTime.TryParse(time, out var t) ? t.ToString("yyyy-MM-dd HH:mm") : time;
}

public static partial class mStaticDataFunc
{
    /// <summary>The spaces of a group, answered within 8 s.</summary>
    public static void GetGroupSpaceCount(string groupId, Action<WebResponse> callback) => GetGroupSpaceCount(groupId, callback, 8000);
}
