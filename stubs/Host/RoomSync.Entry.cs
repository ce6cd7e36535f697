// Stand-in for the app's room connection: the hot-fix code's go-ahead (FrameWork message 320, ConnectWSRoomInCallBack,
// with true) connects to the room it set in mStaticThings (nowRoomServerUrl, nowRoomChID): the loading mask goes, the
// user's avatar is ready, and on the next frame the room-entered messages go out (connectWSAvatars with the room's
// attributes, initChannelData with the settings kept for the room, ROOM_LOGIN_SUCCESS, ENENTERROOM).
// VrDispMessageType.LeaveRoom leaves the room.
using System.Collections.Generic;
using com.ootii.Messages;
using FrameWork;
using UnityEngine;

public static partial class RoomServer
{
    const int ConnectWSRoomInCallBack = 320;
    /// <summary>The room the app is in (room server, room), or null.</summary>
    public static (string server, string room)? InRoom;
    static readonly bool entryStarted = StartEntry();

    static bool StartEntry()
    {
        ListenEntry(); // first: the message centres' own reset hooks must run before ours
        Engine.AddResetHook(() => InRoom = null);
        Engine.AddResetHook(ListenEntry);
        return true;
    }

    static void ListenEntry()
    {
        GeneralScriptBehaviour.Host<RoomEntry>(new GameObject("RoomConnection")).BaseMono.InitMsg(new List<int> { ConnectWSRoomInCallBack });
        MessageDispatcher.AddListener(VrDispMessageType.LeaveRoom.ToString(), m => { InRoom = null; mStaticThings.I.WsAvatarIsReady = false; });
    }

    class RoomEntry : HFGenerateBaseMsg
    {
        public override void HandleMsg(int msgId, object data)
        {
            if (!((data as OneParamMsg)?.data1 is true)) return;
            var me = mStaticThings.I;
            InRoom = (me.nowRoomServerUrl, me.nowRoomChID);
            me.WsAvatarIsReady = true;
            GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
            MessageDispatcher.SendMessage("", VrDispMessageType.connectWSAvatars.ToString(), new ConnectAvatars { chdata = new Dictionary<string, string>(Attributes) }, Engine.FrameStep);
            MessageDispatcher.SendMessage("", VrDispMessageType.initChannelData.ToString(), new ConnectAvatars { chdata = AppServer.Current.RoomSettings(me.nowRoomID) }, Engine.FrameStep);
            MessageDispatcher.SendMessage("", VrDispMessageType.ROOM_LOGIN_SUCCESS.ToString(), me.nowRoomServerUrl, Engine.FrameStep);
            MessageDispatcher.SendMessage("", VrDispMessageType.ENENTERROOM.ToString(), me.nowRoomServerUrl, Engine.FrameStep);
        }
    }
}
