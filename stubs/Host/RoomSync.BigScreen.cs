// Stand-in for the room server's attributes: what the code saves to the room (WsSendAtri, VRSaveRoomData) is
// kept, and the change comes back on the next frame as the room's broadcast OnReceiveSocketRoomChangeAttri.
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;

public static partial class RoomServer
{
    /// <summary>The room's attributes, by key.</summary>
    public static readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
    static readonly bool attributesKept = KeepAttributes();

    static bool KeepAttributes()
    {
        ListenAttributes(); // the dispatcher comes up first, so that its reset clears before this listens again
        Engine.AddResetHook(Attributes.Clear);
        Engine.AddResetHook(ListenAttributes);
        return true;
    }

    static void ListenAttributes() => MessageDispatcher.AddListener(WsMessageType.WsSendAtri.ToString(), m =>
    {
        if (!(m.Data is VRSaveRoomData save)) return;
        Sent.Add(m);
        Attributes[save.key] = save.value;
        var change = new ConnectAvatars { chdata = new Dictionary<string, string> { [save.key] = save.value } };
        MessageDispatcher.SendMessage(m.Sender, VrDispMessageType.OnReceiveSocketRoomChangeAttri.ToString(), change, Engine.FrameStep);
    });
}
