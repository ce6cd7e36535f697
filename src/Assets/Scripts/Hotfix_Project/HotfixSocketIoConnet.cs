/*
 * Tears down the Socket.IO room connection for the SocketIOConnect passed as self. It marks the
 * user offline and out of the room, and when IsOnOffline was set it also sends WSCONNECTLOST and
 * drops admin rights. It then resets sendedready and the connection mark through the connector's
 * private fields, clears the websocket avatars and the avatar check list, and sends WSDISCONNECT.
 * Any exception is logged. In every case a one-shot timer then clears the avatars again and calls
 * DisConeectTemp.
 */
using UnityEngine;
using SocketIO;
using System;
using com.ootii.Messages;
using LitJson;

public class HotfixSocketIoConnet{
    static SocketIOConnect SelfObj;

    static bool sendedready { get => (bool)ILReflectionTool.GetPrivateField(SelfObj, "sendedready"); set => ILReflectionTool.SetPrivateField(SelfObj, "sendedready", value); }
    static bool SocketConnectionMark { get => (bool)ILReflectionTool.GetPrivateField(SelfObj, "SocketConnectionMark") ; set => ILReflectionTool.SetPrivateField(SelfObj, "SocketConnectionMark", value); }
    static GameObject socketObj { get => ILReflectionTool.GetPrivateField(SelfObj, "socketObj") as GameObject ; set => ILReflectionTool.SetPrivateField(SelfObj, "socketObj", value); }
    static SocketIOComponent socket { get => ILReflectionTool.GetPrivateField(SelfObj, "socket") as SocketIOComponent ; set => ILReflectionTool.SetPrivateField(SelfObj, "socket", value); }

    public static void DisConnectSocketIO(object self)
    {
        SelfObj = self as SocketIOConnect;
        try
        {
            GameDataManager.socketIOData.isonline = false;
            GameDataManager.socketIOData.isinroom = false;
            // The flag is reset right after sending, so WSCONNECTLOST goes out once for each time
            // IsOnOffline is set.
            if(GameDataManager.socketIOData.IsOnOffline)
            {
                MessageDispatcher.SendMessage(self, VrDispMessageType.WSCONNECTLOST.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
                GameDataManager.socketIOData.IsOnOffline = false;
                mStaticThings.I.isAdmin = false;
            }
            
            sendedready = false;
            // Avatars are cleared here and again inside the timer callback below.
            ILReflectionTool.CallPrivateMethod(SelfObj, "ClearWsAvatar");
            GameManager.Instance.CheckAvatarList.Clear();
            mStaticThings.I.WsAvatarIsReady = false;
            SocketConnectionMark = false;
            MessageDispatcher.SendMessage(self, VrDispMessageType.WSDISCONNECT.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
        }
        catch (Exception e)
        {
                // An exception skips the remaining steps, so WSDISCONNECT may never be sent, but
                // the finally block still schedules the timer.
                Debug.LogError(e);
        }
        finally
        {

            // The callback reads SelfObj when it fires, not when it is scheduled, so a later call
            // that replaces SelfObj changes which connector it acts on.
            GameManager.Instance.timerManager.doOnce(1000, () =>
            {
                ILReflectionTool.CallPrivateMethod(SelfObj, "ClearWsAvatar");
                SelfObj.DisConeectTemp();
            });
        }
    }
}
