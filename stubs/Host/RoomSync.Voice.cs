// Stand-in for the room server's space data store (GetServerSpaceDataReq / SetServerSpaceDataReq): values saved
// for the room by key, answered on the next frame as GetServerSpaceDataRsp { key: value }.
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;

public static partial class RoomServer
{
    /// <summary>The room's space data, by key.</summary>
    public static readonly Dictionary<string, string> SpaceData = new Dictionary<string, string>();
    static readonly bool spaceDataStarted = StartSpaceData();

    static bool StartSpaceData()
    {
        ListenSpaceData(); // first: the dispatcher's own reset hook (clearing listeners) must run before ours
        Engine.AddResetHook(SpaceData.Clear);
        Engine.AddResetHook(ListenSpaceData);
        return true;
    }

    static void ListenSpaceData()
    {
        MessageDispatcher.AddListener(WsMessageType.SetServerSpaceDataReq.ToString(), m =>
        {
            if (!(m.Data is VRSaveRoomData d)) return;
            Sent.Add(m);
            if (d.isclear) SpaceData.Remove(d.key); else SpaceData[d.key] = d.value;
        });
        MessageDispatcher.AddListener(WsMessageType.GetServerSpaceDataReq.ToString(), m =>
        {
            if (!(m.Data is VRSaveRoomData d)) return;
            Sent.Add(m);
            var answer = new Dictionary<string, string>();
            if (SpaceData.TryGetValue(d.key, out var v)) answer[d.key] = v;
            MessageDispatcher.SendMessage("", WsMessageType.GetServerSpaceDataRsp.ToString(), answer, Engine.FrameStep);
        });
    }
}
