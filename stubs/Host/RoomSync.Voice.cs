// Stand-in for the room server's space data store (GetServerSpaceDataReq / SetServerSpaceDataReq): values saved
// for the room by key, answered on the next frame as GetServerSpaceDataRsp { key: value }; the room's extra data
// (SET_/GET_ROOM_EXTRADATA_REQ, answered as GET_ROOM_EXTRADATA_RESP) and the WS_C_CHANGE echo (WS_C_CHANGEINFO).
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;

public static partial class RoomServer
{
    /// <summary>The room's space data, by key.</summary>
    public static readonly Dictionary<string, string> SpaceData = new Dictionary<string, string>(), ExtraData = new Dictionary<string, string>();
    static readonly bool spaceDataStarted = StartSpaceData();

    static bool StartSpaceData()
    {
        ListenSpaceData(); // first: the dispatcher's own reset hook (clearing listeners) must run before ours
        Engine.AddResetHook(SpaceData.Clear);
        Engine.AddResetHook(ExtraData.Clear);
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
        MessageDispatcher.AddListener(WsMessageType.SET_ROOM_EXTRADATA_REQ.ToString(), m =>
        {
            Sent.Add(m);
            if (m.Data is VRSaveRoomData d) ExtraData[d.key] = d.value;
        });
        MessageDispatcher.AddListener(WsMessageType.GET_ROOM_EXTRADATA_REQ.ToString(), m =>
        {
            Sent.Add(m);
            var key = (m.Data as VRSaveRoomData)?.key ?? "";
            var answer = ExtraData.TryGetValue(key, out var v) ? new Dictionary<string, string> { [key] = v } : new Dictionary<string, string>();
            MessageDispatcher.SendMessage("", WsMessageType.GET_ROOM_EXTRADATA_RESP.ToString(), answer, Engine.FrameStep);
        });
        MessageDispatcher.AddListener(WsMessageType.WS_C_CHANGE.ToString(), m =>
        {
            Sent.Add(m);
            MessageDispatcher.SendMessage(m.Sender, WsMessageType.WS_C_CHANGEINFO.ToString(), m.Data, Engine.FrameStep);
        });
    }
}
