// Stand-in for the app's room connection and the room server behind it: what the code sends to the room comes
// back on the next frame as the room server's broadcast, as the real server echoes it: what was sent, as it was when
// sent (a copy, as the socket carries it over the wire).
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;

public static partial class RoomServer
{
    /// <summary>Message the code sends to the room → message the room server broadcasts back.</summary>
    static readonly Dictionary<string, string> echoes = new Dictionary<string, string>
    {
        [WsMessageType.WsSendOwnChange.ToString()] = WsMessageType.WsChange.ToString(),
        [WsMessageType.SendChangeObj.ToString()] = WsMessageType.RecieveChangeObj.ToString(),
        [WsMessageType.SendCChangeObj.ToString()] = WsMessageType.RecieveCChangeObj.ToString(),
        [WsMessageType.Room_c2s_changeobj.ToString()] = WsMessageType.Room_s2c_changeobj.ToString(),
        [WsMessageType.RnameChagneObj.ToString()] = WsMessageType.RecieveChangeObj.ToString(),
        [WsMessageType.WsSendAFile.ToString()] = WsMessageType.RecieveChangeObj.ToString(),
        [WsMessageType.SendToWs.ToString()] = WsMessageType.WsChange.ToString(),
        [WsMessageType.WS_MEDIA_POST.ToString()] = WsMessageType.WS_MEDIA_BCAST.ToString(),
    };
    /// <summary>Every message sent to the room, in order.</summary>
    public static readonly List<IMessage> Sent = new List<IMessage>();

    static bool started;
    internal static void Start()
    {
        if (started) return;
        started = true;
        Listen(); // first: the dispatcher's own reset hook (clearing listeners) must run before ours
        Engine.AddResetHook(Listen);
        Engine.AddResetHook(Sent.Clear);
    }

    static void Listen()
    {
        foreach (var pair in echoes)
            MessageDispatcher.AddListener(pair.Key, m =>
            {
                Sent.Add(m);
                MessageDispatcher.SendMessage(m.Sender, pair.Value, Wire(m.Data), Engine.FrameStep);
            });
    }

    static readonly System.Text.Json.JsonSerializerOptions wire = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
    /// <summary>A copy of the data as it is now, as it crosses the wire.</summary>
    static object Wire(object data) => data == null ? null
        : System.Text.Json.JsonSerializer.Deserialize(System.Text.Json.JsonSerializer.Serialize(data, data.GetType(), wire), data.GetType(), wire);
}
