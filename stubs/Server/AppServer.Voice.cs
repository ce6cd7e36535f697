// Server endpoints of the room voice start-up: a voice token for a (sub-)room and the caller's address.
using System.Text.Json.Nodes;

public partial class AppServer
{
    public partial class Request { public System.Net.IPEndPoint Remote; }

    object getsingleroomkey(Request r)
    {
        if (string.IsNullOrEmpty(r["userid"]) || string.IsNullOrEmpty(r["fullroomind"])) return new { info = "error" };
        int n = ((int?)State["voicetokens"] ?? 0) + 1;
        State["voicetokens"] = n;
        return new { info = "sucess", data = "rtc-" + r["fullroomind"] + "-" + r["userid"] + "-" + n };
    }

    object getselfip(Request r) => new { info = "sucess", data = r.Remote.Address.ToString() };
}
