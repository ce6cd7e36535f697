// Stand-in for the room server's kept data: Room_c2s_setdata / SaveData keep a value under its key for the room;
// Room_vr_extlyinitdata and SendGetData are answered on the next frame with Room_vr_getdata / RecieveGetData, one
// message a kept key holding that one entry (only the key asked for, when the request names one). modifyWebRoom keeps
// a setting of the room the code is in (mStaticThings.nowRoomID) in that room's vr_rooms_settings on the server stand-in.
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using UnityEngine;

public static partial class RoomServer
{
    /// <summary>The values the room server keeps for the room, by key.</summary>
    public static readonly Dictionary<string, string> Kept = new Dictionary<string, string>();

    static RoomServer()
    {
        ListenData();
        Engine.AddResetHook(ListenData);
        Engine.AddResetHook(Kept.Clear);
    }

    static void ListenData()
    {
        foreach (var save in new[] { WsMessageType.Room_c2s_setdata, WsMessageType.SaveData })
            MessageDispatcher.AddListener(save.ToString(), m =>
            {
                Sent.Add(m);
                if (m.Data is VRSaveRoomData d && d.key != null) Kept[d.key] = d.value ?? "";
            });
        Answer(WsMessageType.Room_vr_extlyinitdata, WsMessageType.Room_vr_getdata);
        Answer(WsMessageType.SendGetData, WsMessageType.RecieveGetData);
        MessageDispatcher.AddListener(WsMessageType.modifyWebRoom.ToString(), m =>
        {
            Sent.Add(m);
            if (m.Data is VRSaveRoomData d) AppServer.Current.SetRoomSetting(mStaticThings.I.nowRoomID, d.key, d.value);
        });
    }

    static void Answer(WsMessageType request, WsMessageType reply) =>
        MessageDispatcher.AddListener(request.ToString(), m =>
        {
            Sent.Add(m);
            var asked = (m.Data as VRSaveRoomData)?.key;
            var keys = asked != null ? new[] { asked } : Kept.Keys.ToArray();
            var answers = keys.Where(Kept.ContainsKey).Select(k => new Dictionary<string, string> { [k] = Kept[k] }).ToList();
            if (answers.Count == 0) answers.Add(new Dictionary<string, string>());
            foreach (var a in answers) MessageDispatcher.SendMessage(m.Sender, reply.ToString(), a, Engine.FrameStep);
        });
}
