/*
 * Shares a phone's screen through the RTC engine's own screen capture, with video and audio. On
 * mobile, start and stop messages reach the handlers, and Android first checks the audio-recording
 * permission. An audience user is switched to broadcaster, and OnClientRoleChanged resends the
 * start with the stored panel name. A broadcaster has capture started, the channel media options
 * updated, and the share registered and broadcast at once. Stop undoes these steps. A server
 * reconnect message re-broadcasts an active phone share.
 */
using Agora.Rtc;
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project
{
    public class AgoraSharePhoneControllerScreen : HFGenerateBase
    {
        public static AgoraSharePhoneControllerScreen Instance;
        /// <summary>
        /// Set on every start, including a parked one, so the resend after the role change and the
        /// reconnect broadcast reuse it. It is reset to empty on stop.
        /// </summary>
        private string ScreenSharePanelName = "";

        /// <summary>
        /// True from a parked start until the role change resumes it or a share starts or stops.
        /// </summary>
        private bool bWaitForBroadcastToShare = false;
        public override void Awake()
        {
            base.Awake();
            AgoraSharePhoneControllerScreen.Instance = this;          
        }

        public override void Start()
        {
            base.Start();
            AgoraEngineEventHandler.onPermissionError += OnPermissionError;
        }


        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener("Agora_StartShareScreen", CheckPhoneStartShareScreen);
            MessageDispatcher.AddListener("Agora_StopShareScreen", CheckPhoneStopShareScreen);
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
            // The reconnect message name is the enum member's ToString text.
            MessageDispatcher.AddListener(VrDispMessageType.SC_ReconnectSuccess.ToString(), OnConnection);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener("Agora_StartShareScreen", CheckPhoneStartShareScreen);
            MessageDispatcher.RemoveListener("Agora_StopShareScreen", CheckPhoneStopShareScreen);
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
            MessageDispatcher.RemoveListener(VrDispMessageType.SC_ReconnectSuccess.ToString(), OnConnection);
            
        }

        public override void Update()
        {
            base.Update();
        }

        public bool CheckPlateformIsPhone()
        {
            return mStaticThings.I.ismobile;
        }

        /// <summary>
        /// On Android without permission it is requested. If the audio-permission error count is
        /// above 1, a warning is shown, an outside stop is sent and the start is abandoned.
        /// Example: a count of 1 continues and a count of 2 aborts. Other mobile platforms skip the
        /// check.
        /// </summary>
        void CheckPhoneStartShareScreen(IMessage msg)
        {
            if (CheckPlateformIsPhone())
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    bool bpermission = GeneralTools.CheckAndroidPermission("android.permission.RECORD_AUDIO");
                    if (bpermission == false)
                    {
                        GeneralTools.DealAndroidPermission("android.permission.RECORD_AUDIO");
                        if (AgoraVoiceController.GetAudioPermissionErrorCount() > 1)
                        {
                            string strInfo = LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_11");
                            //用户手动关闭Android权限时弹提示！
                            GameManager.Instance.infoController.InfoLog(strInfo, InfoColor.red, 10f);
                            //强制关掉分享！
                            MessageDispatcher.SendMessage("StopSelfShareByOutSide");
                            return;
                        }
                    }
                }
                OnStartShareScreen(msg);                
            }
        }

        void CheckPhoneStopShareScreen(IMessage msg)
        {
            if (CheckPlateformIsPhone())
            {
                OnStopShareScreen(msg);
            }
        }

        //开始分享屏幕           
        void OnStartShareScreen(IMessage msg)
        {
            // Stored before the role check so a parked start keeps its panel for the resend.
            ScreenSharePanelName = (string)msg.Data;
            if (AgoraVoiceController.nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
            {
                bWaitForBroadcastToShare = true;
                AgoraVoiceController.UpdateClientRole(true);
                Debug.Log("手机屏幕分享 当前是观众 设置主播模式");
                return;
            }
            bWaitForBroadcastToShare = false;
            if (AppStartConfig.I.mRtcEngine != null)
            {
                //结束本人全部分享
                MessageDispatcher.SendMessageData("Agora_StopSelfAllShare", false);
                Debug.Log("开始分享手机画面 " + mStaticThings.I.mAvatarID);
                // Raised for the life of the share and lowered in OnStopShareScreen.
                AgoraShareController.bWaitForPermission = true;
                // 1920x1080 is used when no panel matches. A matching panel's configured size
                // replaces it.
                int width = 1920;
                int height = 1080;
                ScreenSharePanel screenSharePanel = AgoraShareController.GetScreenSharePanel(ScreenSharePanelName);
                if (screenSharePanel != null)
                {
                    //默认值 没有配置是1920
                    width = screenSharePanel.configdata.screenwidth;
                    height = screenSharePanel.configdata.screenheight;
                }
                ScreenVideoParameters screenVideoParameters = new ScreenVideoParameters { frameRate = 25, dimensions = new VideoDimensions(width, height)};
                
                ScreenCaptureParameters2 screenCaptureParameters = new ScreenCaptureParameters2 { captureVideo = true, captureAudio = true, audioParams = new ScreenAudioParameters(), videoParams = screenVideoParameters};
                // Any running capture is stopped first. The start result is only logged, and the
                // media options, timestamp and announcement follow whatever it returns.
                AppStartConfig.I.mRtcEngine.StopScreenCapture();
                int nRet = AppStartConfig.I.mRtcEngine.StartScreenCapture(screenCaptureParameters);
                Debug.Log("AgoraSharePhoneControllerScreen ret = " + nRet);                              
                AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.PhoneWindow, true);
                AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                DealStartShareScreen();
                
            }
        }

        /// <summary>
        /// Registers the local share and broadcasts it at once. The game-view controller instead
        /// waits for a join-success message.
        /// </summary>
        void DealStartShareScreen()
        {  
            AgoraShareController.AddScreenShare(mStaticThings.I.mAvatarID, (int)AgoraShareType.PhoneWindow, mStaticThings.I.nowRoomGMEroomExID, false, ScreenSharePanelName);
            List<string> ExcludePlayers = new List<string>();
            AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam() { bshare = true, type = (int)AgoraShareType.PhoneWindow, sharepanel = ScreenSharePanelName, excludePlayerIds = ExcludePlayers }));
        }

        /// <summary>
        /// Acts only for a local share of type PhoneWindow. The stop is broadcast when msg.Data is
        /// true, before the local record is removed and capture stops.
        /// </summary>
        void OnStopShareScreen(IMessage msg)
        {
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && shareData.sharetype == (int)AgoraShareType.PhoneWindow)
            {
                Debug.Log("结束分享手机画面 " + mStaticThings.I.mAvatarID);
                AgoraShareController.bWaitForPermission = false;
                bWaitForBroadcastToShare = false;
                if ((bool)msg.Data)
                {
                    List<string> ExcludePlayers = new List<string>();                   
                    AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam() { bshare = false, type = (int)AgoraShareType.PhoneWindow, sharepanel = ScreenSharePanelName, excludePlayerIds = ExcludePlayers }));
                }
                AgoraShareController.RemoveScreenShare(mStaticThings.I.mAvatarID);
                AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.PhoneWindow, false);
                AppStartConfig.I.mRtcEngine.StopScreenCapture();          
                AgoraShareController.shareOperaPause = 0;
                ScreenSharePanelName = "";
            }
        }

        //当加入语音频道成功时
        void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            if ((string)msg.Data == mStaticThings.I.mAvatarID)
            {
            }
        }

        /// <summary>
        /// 当主播方式改变
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="oldRole"></param>
        /// <param name="newRole"></param>
        public void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole)
        {
            //当等待广播后才会开始 手机主动的分享
            if (connection.localUid.ToString() == mStaticThings.I.mAvatarID && newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER && bWaitForBroadcastToShare)
            {
                bWaitForBroadcastToShare = false;
                MessageDispatcher.SendMessageData("Agora_StartShareScreen", ScreenSharePanelName);
                Debug.Log("手机屏幕分享 主播模式回复 开始分享");               
            }
        }

        private void OnPermissionError(int type)
        {
        }

        /// <summary>
        /// 重新连接后再次更新状态 因为服务器会清空重连的玩家数据
        /// </summary>
        /// <param name="msg"></param>
        private void OnConnection(IMessage msg)
        {
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && shareData.sharetype == (int)AgoraShareType.PhoneWindow)
            {
                List<string> ExcludePlayers = new List<string>();
                AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam() { bshare = true, type = (int)AgoraShareType.PhoneWindow, sharepanel = ScreenSharePanelName, excludePlayerIds = ExcludePlayers }));
            }
        }

        
    }
}
