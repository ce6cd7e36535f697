/*
 * Shares the local camera as the user's video in the Agora channel, started and stopped through
 * two message names and announced to others through AgoraShareController. A start request first
 * checks the network state and, on Windows, that a video device exists. An audience member asks
 * for the broadcaster role, and OnClientRoleChanged resends the request once it is granted. A
 * broadcaster stops its existing own shares, handles Android camera permission, then sets the
 * video size and enables local video. Stopping reverses these steps, returning to the hall
 * re-announces an active camera share, and a camera-switch button shows only on Android and iOS
 * while sharing.
 */
namespace HotFix_Project
{
    using System.Collections.Generic;
    using com.ootii.Messages;
    using UnityEngine;
    using UnityEngine.UI;
    using LitJson;
    using Agora.Rtc;

    public class AgoraShareCameraController : HFGenerateBase
    {
        public const string StartShareCamera = "Agora_StartShareCamera"; //开始分享摄像头 string 分享面板名字
        public const string StopShareCamera = "Agora_StopShareCamera"; //停止分享摄像头


        public static AgoraShareCameraController Instance;

        /// <summary>
        /// Default capture limits; as fields rather than locals, a size set by one share stays for
        /// the next unless DealStartShareCamera overwrites it.
        /// </summary>
        private int maxWidthSize = 1280;
        private int maxHeightSize = 720;

        /// <summary>
        /// Set while waiting for the broadcaster role and consumed in OnClientRoleChanged.
        /// </summary>
        bool bWaitForBroadcastToShare = false;

        /// <summary>
        /// Target panel name from the start message; also sent as the sharepanel value in
        /// broadcasts and used to pick the video size.
        /// </summary>
        string ScreenSharePanelName = "";
        public override void Awake()
        {
            base.Awake();
            Instance = this;
        }
        private Button btSwitchCamera;
        public override void Start()
        {
            base.Start();

            // btSwitchCamera is first assigned here from the first extra data entry, so
            // SetCameraSwitchShow relies on Start having run.
            btSwitchCamera = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            btSwitchCamera.onClick.AddListener(SwitchCamera);
            SetCameraSwitchShow(false);
            AgoraEngineEventHandler.onPermissionError += OnPermissionError;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(StartShareCamera, OnStartShareCamera);
            MessageDispatcher.AddListener(StopShareCamera, OnStopShareCamera);
            // The join-success and ReturnHall listeners use plain string names; ReturnHall
            // re-announces an active camera share through OnConnection.
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
            MessageDispatcher.AddListener(VrDispMessageType.ReturnHall.ToString(), OnConnection);
        }
        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(StartShareCamera, OnStartShareCamera);
            MessageDispatcher.RemoveListener(StopShareCamera, OnStopShareCamera);
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
            MessageDispatcher.RemoveListener(VrDispMessageType.ReturnHall.ToString(), OnConnection);
        }


        public override void Update()
        {
            base.Update();
        }



        //开始分享摄像头
        void OnStartShareCamera(IMessage msg)
        {
            // A bad publish network state drops the request silently, before any flag or the panel
            // name changes.
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.Bad)
            {
                return;
            }
            // The device list is checked only on the Windows player and editor; with no devices or
            // no device manager, StopSelfShareByOutSide is sent, a message is logged and nothing
            // starts.
            if (Application.platform == RuntimePlatform.WindowsPlayer
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                IVideoDeviceManager devManager = AppStartConfig.I.mRtcEngine.GetVideoDeviceManager();
                if (devManager != null)
                {
                    DeviceInfo[] deviceInfo = devManager.EnumerateVideoDevices();
                    if (deviceInfo == null || deviceInfo.Length == 0)
                    {//没找到视频设备
                        MessageDispatcher.SendMessage("StopSelfShareByOutSide");
                        AgoraShareController.LogToConsole("没有找到视频设备", (int)LogType.Assert, 10);
                        return;
                    }

                }
                else
                {
                    MessageDispatcher.SendMessage("StopSelfShareByOutSide");
                    AgoraShareController.LogToConsole("没有找到视频管理器", (int)LogType.Warning, 10);
                    return;
                }
            }

            // Stored before the role check so the resend from OnClientRoleChanged can carry the
            // panel name.
            ScreenSharePanelName = (string)msg.Data;
            if(AgoraVoiceController.nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
            {
                bWaitForBroadcastToShare = true;
                AgoraVoiceController.UpdateClientRole(true);
                Debug.Log("摄像头分享 当前是观众 设置主播模式");
            }
            else
            {

                bWaitForBroadcastToShare = false;

                if (AppStartConfig.I.mRtcEngine != null)
                {
                    bool bContinueWait = false;
                    // shareOperaPause is reset to 0 and set to the realtime clock only when
                    // starting is held up by a permission request or by a running screen share.
                    AgoraShareController.shareOperaPause = 0;
                    ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
                    // An own screen share in progress sets bContinueWait, which makes this method
                    // return after the stop-all request instead of starting.
                    if (shareData != null && shareData.sharetype == (int)AgoraShareType.Screen)
                        bContinueWait = true;
                    // Asks all own shares to stop, passing false as data, before this share is set
                    // up.
                    MessageDispatcher.SendMessageData("Agora_StopSelfAllShare", false);
                    Debug.Log("开始分享摄像头 " + mStaticThings.I.mAvatarID);
                    AgoraShareController.bWaitForPermission = true;
                    // On Android without camera permission, the permission is requested and the
                    // time recorded, but the code still falls through to DealStartShareCamera; the
                    // else branch is reached only when the permission is held or the platform is
                    // not Android.
                    if (Application.platform == RuntimePlatform.Android && !GeneralTools.CheckAndroidPermission("android.permission.CAMERA"))
                    {
                        AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                        Debug.Log("摄像头权限请求 " + mStaticThings.I.mAvatarID);
                        GeneralTools.DealAndroidPermission("android.permission.CAMERA");
                    }
                    else if (bContinueWait)
                    {
                        // Returns with bWaitForPermission set and shareOperaPause holding the
                        // time, so DealStartShareCamera is not called from this method in this
                        // case.
                        AgoraShareController.bWaitForPermission = true;
                        AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                        return;
                    }
                    DealStartShareCamera();
                }
            }
        }

        private void DealStartShareCamera()
        {
            Debug.Log("开始分享摄像头Deal " + mStaticThings.I.mAvatarID);
            SetCameraSwitchShow(true);

            // Size is chosen in order: 240x160 if the panel name equals the local avatar ID, then
            // a found panel's configured size overrides it; with that name and no registered panel
            // the result is 240x160, and a later unknown name still keeps 240x160 because the
            // fields persist.
            if (ScreenSharePanelName == mStaticThings.I.mAvatarID)
            {
                maxWidthSize = 240;
                maxHeightSize = 160;
            }


            ScreenSharePanel sharePanel = AgoraShareController.GetScreenSharePanel(ScreenSharePanelName);
            if (sharePanel != null)
            {
                maxWidthSize = sharePanel.configdata.screenwidth;
                maxHeightSize = sharePanel.configdata.screenheight;
            }
            // Applies the chosen size with mirroring off and adaptive orientation, then enables
            // and unmutes local video.
            AgoraShareController.SetVideoConfig(maxWidthSize, maxHeightSize, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED, ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE);
            AppStartConfig.I.mRtcEngine.EnableLocalVideo(true);
            AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(false);

            // Registers the share with its panel name and announces it with an empty exclude list
            // before enabling camera publishing in the channel options.
            AgoraShareController.AddScreenShare(mStaticThings.I.mAvatarID, (int)AgoraShareType.Camera, mStaticThings.I.nowRoomGMEroomExID, false, ScreenSharePanelName);

            List<string> ids = new List<string>();
            AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam { bshare = true, type = (int)AgoraShareType.Camera, sharepanel = ScreenSharePanelName, excludePlayerIds = ids }));
            AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.Camera, true);
        }

        //停止分享摄像头
        void OnStopShareCamera(IMessage msg)
        {
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            // Only a camera share of the local avatar is stopped; any other share type leaves
            // everything unchanged.
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && shareData.sharetype == (int)AgoraShareType.Camera)
            {
                Debug.Log("结束分享摄像头 " + mStaticThings.I.mAvatarID);
                // Cleared first, so the share-off broadcast below carries an empty sharepanel.
                ScreenSharePanelName = "";
                SetCameraSwitchShow(false);
                AgoraShareController.bWaitForPermission = false;
                bWaitForBroadcastToShare = false;
                AgoraShareController.shareOperaPause = 0;
                AgoraShareController.RemoveScreenShare(mStaticThings.I.mAvatarID);
                AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.Camera, false);
                AppStartConfig.I.mRtcEngine.EnableLocalVideo(false);
                AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(true);
                // msg.Data must be a boxed bool; true broadcasts the share-off to others, and
                // false ends the share without a broadcast.
                if ((bool)msg.Data)
                {
                    AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam { bshare = false, type = (int)AgoraShareType.Camera, sharepanel = ScreenSharePanelName }));
                }
            }

        }

        void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            if( (string)msg.Data == mStaticThings.I.mAvatarID)
            {//自己进入频道成功
            }
        }

        public void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole)
        {
            // Only the local user's own switch to broadcaster resends the stored start request,
            // which then takes the broadcaster branch of OnStartShareCamera.
            if (connection.localUid.ToString() == mStaticThings.I.mAvatarID)
            {//属于自己
                if (newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                {//主播切换成功
                    if (bWaitForBroadcastToShare)
                    {
                        bWaitForBroadcastToShare = false;
                        MessageDispatcher.SendMessageData(StartShareCamera, ScreenSharePanelName);
                        Debug.Log("摄像头分享 主播模式回复 开始分享");
                    }
                }
            }
        }

        void SetCameraSwitchShow(bool bshow)
        {
            // Visible only when asked to show and running on Android or iOS, so other platforms
            // never display the button.
            btSwitchCamera.gameObject.SetActive(bshow &&
                (Application.platform == RuntimePlatform.Android
                || Application.platform == RuntimePlatform.IPhonePlayer));
        }

        void SwitchCamera()
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                // A nonzero result is logged as an error and otherwise ignored.
                int ret = AppStartConfig.I.mRtcEngine.SwitchCamera();
                if (ret != 0)
                {
                    Debug.LogError("切换摄像头失败 ret = " + ret.ToString());
                }
            }
        }

        void OnPermissionError(int type)
        {
        }

        void OnConnection(IMessage msg)
        {
            // Broadcasts an active camera share again with the current panel name and an empty
            // exclude list, without registering it locally a second time.
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && shareData.sharetype == (int)AgoraShareType.Camera)
            {
                List<string> ids = new List<string>();
                AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam { bshare = true, type = (int)AgoraShareType.Camera, sharepanel = ScreenSharePanelName, excludePlayerIds = ids }));
            }

        }
    }
}
