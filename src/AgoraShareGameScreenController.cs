/*
 * Shares the rendered game view through the RTC engine as an external video source, in response to
 * dispatcher messages. A start message carries a share panel name. The handler leaves the channel,
 * switches the engine to external frames, sizes the video from the panel's config, enables video
 * and reconnects. If the source switch succeeded, it registers the local share and keeps a pending
 * share parameter. That parameter is broadcast only when a join-success message for the local
 * avatar arrives, so other players hear of the share after the reconnect. Stop reverses these
 * steps and clears the remembered panel name.
 */
using Agora.Rtc;
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static HotFix_Project.AppStartConfig;

namespace HotFix_Project
{
    /// <summary>
    /// Handles game-view sharing of type VRDevice. The PC controller forwards VRDevice stop
    /// requests here through StopShareGameScreen.
    /// </summary>
    public class AgoraShareGameScreenController : HFGenerateBase
    {
        public const string StartShareGameScreen = "Agora_StartShareGameScreen";
        public const string StopShareGameScreen = "Agora_StopShareGameScreen";
        /// <summary>
        /// Holds the panel name from the last start. Stop uses it in its broadcast and then resets
        /// it to empty.
        /// </summary>
        private string ScreenSharePanelName = "";
        /// <summary>
        /// Holds a share announcement waiting to be sent. StartShareScreen sets it only when the
        /// source switch succeeds. OnJoinVoiceChannelSuccess sends it and nulls it, and
        /// StopShareScreen nulls it so a later rejoin announces nothing.
        /// </summary>
        private AgoraShareParam agoraShareParam;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
        }


        public override void OnEnable()
        {
            base.OnEnable();
            // Each listener added here is removed in OnDisable with the same handler, so a
            // disabled controller reacts to none of these messages.
            MessageDispatcher.AddListener(StartShareGameScreen, StartShareScreen);
            MessageDispatcher.AddListener(StopShareGameScreen, StopShareScreen);
            MessageDispatcher.AddListener("Agora_StartShareScreen", CheckPhoneStartShareScreen);
            MessageDispatcher.AddListener("Agora_StopShareScreen", CheckPhoneStopShareScreen);
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
            
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(StartShareGameScreen, StartShareScreen);
            MessageDispatcher.RemoveListener(StopShareGameScreen, StopShareScreen);
            MessageDispatcher.RemoveListener("Agora_StartShareScreen", CheckPhoneStartShareScreen);
            MessageDispatcher.RemoveListener("Agora_StopShareScreen", CheckPhoneStopShareScreen);
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        public override void Update()
        {
            base.Update();
        }

        public bool CheckPlateformIsPhone()
        {
            return mStaticThings.I.ismobile;
        }

        void CheckPhoneStartShareScreen(IMessage msg)
        {
            if (CheckPlateformIsPhone())
            {
               
            }
        }

        void CheckPhoneStopShareScreen(IMessage msg)
        {
            if (CheckPlateformIsPhone())
            {
                
            }
        }

        //开始分享屏幕           
        void StartShareScreen(IMessage msg)
        {
            // In Route network state the start request is dropped before anything else runs: no
            // other share is stopped and the channel is not left.
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.Route)
            {
                return;
            }
            if (AppStartConfig.I.mRtcEngine != null)
            {
                //结束本人全部分享
                MessageDispatcher.SendMessageData("Agora_StopSelfAllShare", false);
                Debug.Log("开始分享游戏画面 " + mStaticThings.I.mAvatarID);
                // Records when the share operation began. OnJoinVoiceChannelSuccess and
                // StopShareScreen set it back to 0.
                AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                // The channel is left before the video source is switched. The switch result is
                // checked only after ReconnectVoiceRoom, so video is enabled and the room rejoined
                // even when the switch failed.
                AppStartConfig.I.mRtcEngine.LeaveChannel();
                int nRet = AppStartConfig.I.mRtcEngine.SetExternalVideoSource(true, false, EXTERNAL_VIDEO_SOURCE_TYPE.VIDEO_FRAME, new SenderOptions());
              
                // msg.Data must be a string or null, because any other type makes the cast throw.
                ScreenSharePanelName = (string)msg.Data;
                ScreenSharePanel screenSharePanel = AgoraShareController.GetScreenSharePanel(ScreenSharePanelName);
                if (screenSharePanel != null)
                {
                    // When no panel matches the name, the sizes already on
                    // AgoraGameShareController.Instance stay as they were.
                    AgoraGameShareController.Instance.maxWidthSize = screenSharePanel.configdata.screenwidth;
                    AgoraGameShareController.Instance.maxHeightSize = screenSharePanel.configdata.screenheight;
                }
                AgoraShareController.SetVideoConfig(AgoraGameShareController.Instance.maxWidthSize, AgoraGameShareController.Instance.maxHeightSize, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_ENABLED, ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE);
                AppStartConfig.I.mRtcEngine.EnableVideo();
                AgoraShareController.ReconnectVoiceRoom();
                // On failure nothing is registered and no announcement is queued, even though
                // video stays enabled.
                if (nRet != 0)
                {
                    Debug.LogError("Error 启动外部视频源失败 ret = " + nRet);                   
                }
                else
                {
                    AgoraGameShareController.Instance.StartShareVideo();
                    AgoraShareController.AddScreenShare(mStaticThings.I.mAvatarID, (int)AgoraShareType.VRDevice, mStaticThings.I.nowRoomGMEroomExID, false, ScreenSharePanelName);
                    List<string> ExcludePlayers = new List<string>();
                    // The announcement is stored rather than sent now, because the reconnect above
                    // has to finish first. OnJoinVoiceChannelSuccess sends it.
                    agoraShareParam = new AgoraShareParam() { bshare = true, type = (int)AgoraShareType.VRDevice, sharepanel = ScreenSharePanelName, excludePlayerIds = ExcludePlayers };
                }
            }
        }

        /// <summary>
        /// Acts only when the local avatar has a share record of type VRDevice. msg.Data must be a
        /// bool that decides whether the stop is broadcast.
        /// </summary>
        void StopShareScreen(IMessage msg)
        {
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && shareData.sharetype == (int)AgoraShareType.VRDevice)
            {
                Debug.Log("结束分享游戏画面 " + mStaticThings.I.mAvatarID);
                // Dropping the pending announcement here stops a join that finishes after this
                // stop from re-announcing the share.
                agoraShareParam = null;
                if ((bool)msg.Data)
                {
                    List<string> ExcludePlayers = new List<string>();
                    // The sharer's own avatar is put in the exclude list of the stop broadcast.
                    ExcludePlayers.Add(mStaticThings.I.mAvatarID);
                    AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam() { bshare = false, type = (int)AgoraShareType.VRDevice, sharepanel = ScreenSharePanelName, excludePlayerIds = ExcludePlayers }));
                }
                AgoraShareController.RemoveScreenShare(mStaticThings.I.mAvatarID);
                AgoraGameShareController.Instance.StopShareVideo();
                AgoraShareController.shareOperaPause = 0;
                // The order mirrors start: leave, turn the external source off, rejoin, and only
                // then disable video.
                AppStartConfig.I.mRtcEngine.LeaveChannel();
                int nRet = AppStartConfig.I.mRtcEngine.SetExternalVideoSource(false, false, EXTERNAL_VIDEO_SOURCE_TYPE.VIDEO_FRAME, new SenderOptions());
                if (nRet != 0)
                {
                    Debug.LogError("Error 关闭外部视频源失败 ret = " + nRet);
                }
                AgoraShareController.ReconnectVoiceRoom();
                AppStartConfig.I.mRtcEngine.DisableVideo();
                ScreenSharePanelName = "";
            }
        }

        //当加入语音频道成功时
        void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            // Only a join reported for the local avatar sends the pending announcement. The pause
            // timestamp below is cleared for any join message.
            if ((string)msg.Data == mStaticThings.I.mAvatarID)
            {
                if (agoraShareParam != null)
                {
                    AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(this.agoraShareParam));
                    agoraShareParam = null;
                }
            }
            AgoraShareController.shareOperaPause = 0;
        }
    }
}
