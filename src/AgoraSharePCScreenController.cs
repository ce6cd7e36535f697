/*
 * Coordinates screen or window sharing on Windows and macOS with the RTC engine, plus loopback
 * audio capture. Start hands three callbacks to AgoraScreenShareControllerForPC.
 * OnStartSharePCScreen returns a flag for a requested title, CheckWindowCanShare filters candidate
 * windows, and StartShareScreenSuccess receives a result code, then sets up video, registers and
 * broadcasts the share, and may start loopback recording. When the user is still an audience
 * member, the start is parked: the role is switched and OnClientRoleChanged resends the start with
 * the remembered window index. Stop messages tear down window shares or forward VRDevice stops to
 * the game-screen controller. Device-state events and a record-sound message switch loopback
 * recording on or off, sometimes through a delay coroutine.
 */
using Agora.Rtc;
using com.ootii.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static HotFix_Project.AppStartConfig;

namespace HotFix_Project
{
    public class AgoraSharePCScreenController : HFGenerateBase
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one reachable here.
        /// </summary>
        public static AgoraSharePCScreenController Instance;
        private IAudioDeviceManager audioRecordingDeviceMgr;
        public const string ShareDefaultScreen = "Agora_ShareDefaultScreen";
        public const string RecordScreenShareSound = "RecordScreenShareSound";
        /// <summary>
        /// Says whether loopback audio should be on during a window share. It starts true and is
        /// reset to true on stop. StartShareScreenSuccess sets it to the inverse of
        /// bMultiUserShare, and OnRecordScreenShareSound toggles it. It also gates the re-enable
        /// after a recording device turns idle.
        /// </summary>
        bool bRecordSound = true;
        /// <summary>
        /// Window index remembered while waiting for the broadcaster role; -1 means none is
        /// pending.
        /// </summary>
        int nDefaultShareWindow = -1;
        /// <summary>
        /// Handle of the pending delayed-enable coroutine. Every start site first calls
        /// StopEnableRecordingCoroutine, so at most one such coroutine is tracked.
        /// </summary>
        private UnityEngine.Coroutine delayEnableRecording;
        /// <summary>
        /// True between a parked start (audience role) and the role change that resumes it, or
        /// until a stop or a direct start clears it.
        /// </summary>
        private bool bWaitForBroadcastToShare = false;
        public override void Awake()
        {
            base.Awake();
            AgoraSharePCScreenController.Instance = this;
        }

        public override void Start()
        {
            base.Start();
            // The controller's frame rate is set to 25. UpdateScreenCaptureParameters separately
            // uses 30.
            AgoraScreenShareControllerForPC.Instance.FrameRate = 25;
            AgoraScreenShareControllerForPC.Instance.onStartShareScreen = this.OnStartSharePCScreen;
            AgoraScreenShareControllerForPC.Instance.StartShareScreenSuccess = this.StartShareScreenSuccess;
            AgoraScreenShareControllerForPC.Instance.checkWindowCanShare = this.CheckWindowCanShare;
            // Entry 0 of ExtralDatas supplies the choose-screen panel and entry 1 a button. A
            // click hides the panel, asks by message for the local share to stop, and shows the
            // mic root.
            if (BaseMono.ExtralDatas.Length > 0)
            {
                Transform chooseScreenPanel = BaseMono.ExtralDatas[0].Target;
                Button button = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
                if(button != null)
                {
                    button.onClick.AddListener(delegate ()
                    {
                        if (chooseScreenPanel != null)
                        {
                            chooseScreenPanel.gameObject.SetActive(false);
                        }
                        MessageDispatcher.SendMessage("StopSelfShareByOutSide");
                        MessageDispatcher.SendMessageData("ShowMicRoot", true);
                    });
                }
            }
            // Plain assignment, so any handler set before on onAudioStateChange is replaced.
            AgoraEngineEventHandler.onAudioStateChange = this.OnAudioDeviceStateChanged;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener("Agora_StopShareScreen", OnStopShareScreen);
            MessageDispatcher.AddListener(ShareDefaultScreen, OnShareDefaultScreen);
            MessageDispatcher.AddListener(RecordScreenShareSound, OnRecordScreenShareSound);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener("Agora_StopShareScreen", OnStopShareScreen);
            MessageDispatcher.RemoveListener(ShareDefaultScreen, OnShareDefaultScreen);
            MessageDispatcher.RemoveListener(RecordScreenShareSound, OnRecordScreenShareSound);
        }

        void OnShareDefaultScreen(IMessage msg)
        {
            string sharepanelname = (string)msg.Data;
            // Index 0 is chosen as the default screen, and then the generic start message is sent
            // with the panel name from msg.Data.
            AgoraScreenShareControllerForPC.Instance.DefaultShareScreenIndex = 0; 
            MessageDispatcher.SendMessageData("Agora_StartShareScreen", sharepanelname);
        }

        /// <summary>
        /// Returns true both when the start is parked for a role switch and when the title equals
        /// Application.productName (the whole application). Any other title returns false. Example:
        /// a productName of "App" with title "App" gives true, while "Editor" gives false.
        /// </summary>
        public bool OnStartSharePCScreen(string title)
        {
            AgoraShareController.shareOperaPause = 0f;          
          
            // The parked path stops no other share and no running capture. OnClientRoleChanged
            // later resends the start message, which leads back here once the role is broadcaster.
            if (AgoraVoiceController.nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
            {
                bWaitForBroadcastToShare = true;
                nDefaultShareWindow = AgoraScreenShareControllerForPC.Instance.GetWindowIndexByName(title);
               
                AgoraVoiceController.UpdateClientRole(true);
                Debug.Log("屏幕分享 当前是观众 设置主播模式");
                return true;
            }
            else
            {
                bWaitForBroadcastToShare = false;
                //结束本人全部分享
                MessageDispatcher.SendMessageData("Agora_StopSelfAllShare", false);
                MessageDispatcher.SendMessageData("ShowMicRoot", true);
                // Any running capture is stopped before a new share begins.
                AppStartConfig.I.mRtcEngine.StopScreenCapture();
                Debug.Log("OnStartSharePCScreen title = " + title);
                if (title == Application.productName)
                {
                    //分享全屏
                    return true;
                }
                else
                {
                    Debug.Log("开始分享PC窗口 " + mStaticThings.I.mAvatarID);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds capture parameters from the controller's current ShareScreenWidth and
        /// ShareScreenHeight at 30 fps, with bitrate 0, no excluded windows, the mouse cursor
        /// captured and window focus off, and applies them to the engine.
        /// </summary>
        public void UpdateScreenCaptureParameters()
        {
            ScreenCaptureParameters screenCaptureParameters = new ScreenCaptureParameters();
            screenCaptureParameters.dimensions = new VideoDimensions();          
            screenCaptureParameters.dimensions.width = AgoraScreenShareControllerForPC.Instance.ShareScreenWidth;
            screenCaptureParameters.dimensions.height = AgoraScreenShareControllerForPC.Instance.ShareScreenHeight;
            screenCaptureParameters.frameRate = 30;
            screenCaptureParameters.bitrate = 0;
            screenCaptureParameters.excludeWindowCount = 0;
            screenCaptureParameters.excludeWindowList = null;           
            screenCaptureParameters.windowFocus = false;
            screenCaptureParameters.captureMouseCursor = true;
            AppStartConfig.I.mRtcEngine.UpdateScreenCaptureParameters(screenCaptureParameters);
        }

        /// <summary>
        /// Expects "flag,title". Only a first field of 1 passes. "1,Notes" gives true, "0,Desktop"
        /// false, and "1" false for having fewer than two fields. A non-integer first field makes
        /// int.Parse throw.
        /// </summary>
        public bool CheckWindowCanShare(string param)
        {
            string[] paramlist = param.Split(',');
            if (paramlist.Length >= 2)
            {
                int isWindow = int.Parse(paramlist[0]);
                string title = paramlist[1];
                if (isWindow == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 主播切换角色成功后
        /// </summary>
        public void StartShareScreenSuccess(int code)
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                // Any nonzero code leaves everything unchanged, and a missing engine does too.
                if(code == 0)
                {
                    AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.PCWindow, true);
                    String ScreenSharePanelName = AgoraScreenShareControllerForPC.Instance.ScreenSharePanelName;

                    // The controller's share size is the default. A matching panel's configured
                    // size overrides it. Unlike the game-view path, mirroring is disabled here.
                    int width = AgoraScreenShareControllerForPC.Instance.ShareScreenWidth;
                    int height = AgoraScreenShareControllerForPC.Instance.ShareScreenHeight;
                    ScreenSharePanel screenSharePanel = AgoraShareController.GetScreenSharePanel(ScreenSharePanelName);
                    if (screenSharePanel != null)
                    {
                        width = screenSharePanel.configdata.screenwidth;
                        height = screenSharePanel.configdata.screenheight;
                    }
                    AgoraShareController.SetVideoConfig(width, height, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED, ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE);

                    AppStartConfig.I.mRtcEngine.SetScreenCaptureContentHint(VIDEO_CONTENT_HINT.CONTENT_HINT_NONE);
                    AgoraShareController.AddScreenShare(mStaticThings.I.mAvatarID, (int)AgoraShareType.PCWindow, mStaticThings.I.nowRoomGMEroomExID, false, AgoraScreenShareControllerForPC.Instance.ScreenSharePanelName);
                    List<string> ExcludePlayers = new List<string>();
                    AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam() { bshare = true, type = (int)AgoraShareType.PCWindow, sharepanel = AgoraScreenShareControllerForPC.Instance.ScreenSharePanelName, excludePlayerIds = ExcludePlayers }));
                    // Loopback audio starts only for single-user sharing. With bMultiUserShare
                    // true, bRecordSound becomes false and stays so until a RecordScreenShareSound
                    // message with true arrives.
                    bRecordSound = (AgoraShareController.bMultiUserShare == false);
                    //开始分享的时 启动录音 解决没有声音问题
                    if (bRecordSound == true)
                    {
                        EnableLoopbackRecording(true);
                    } 
                }
            }
        }

        /// <summary>
        /// Ignored on non-desktop platforms or without an engine. msg.Data must be a bool that
        /// decides whether a stop is broadcast. DefaultShareScreenIndex is reset to -1 for any type
        /// of local share.
        /// </summary>
        void OnStopShareScreen(IMessage msg)
        {
            if (IsApplicationRunInPC() == false)
            {
                return;
            }
            if (AppStartConfig.I.mRtcEngine == null)
            {
                return;
            }
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (AppStartConfig.I.mRtcEngine != null && shareData != null)
            {
                AgoraScreenShareControllerForPC.Instance.DefaultShareScreenIndex = -1;
                if (shareData.sharetype == (int)AgoraShareType.PCWindow)
                {
                    Debug.Log("结束分享PC窗口 " + mStaticThings.I.mAvatarID);
                    bWaitForBroadcastToShare = false;
                    nDefaultShareWindow = -1;
                    bRecordSound = true;
                    AgoraShareController.RemoveScreenShare(mStaticThings.I.mAvatarID);
                    AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.PCWindow, false);
                    AppStartConfig.I.mRtcEngine.StopScreenCapture();
                    // Loopback recording is turned off before the stop broadcast and before the
                    // panel name is cleared.
                    EnableLoopbackRecording(false);
                    if ((bool)msg.Data)
                    {
                        List<string> ExcludePlayers = new List<string>();
                        AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam() { bshare = false, type = (int)AgoraShareType.PCWindow, sharepanel = AgoraScreenShareControllerForPC.Instance.ScreenSharePanelName, excludePlayerIds = ExcludePlayers}));
                    }
                    AgoraScreenShareControllerForPC.Instance.ScreenSharePanelName = "";
                }
                // A VRDevice share is stopped by the game-screen controller, and the same
                // broadcast flag is passed along.
                if (shareData.sharetype == (int)AgoraShareType.VRDevice)
                {
                    MessageDispatcher.SendMessageData(AgoraShareGameScreenController.StopShareGameScreen, msg.Data);
                }
            }
        }

        /// <summary>
        /// Acts only on a change of state. Enabling needs an active PC window share and goes
        /// through the coroutine with a zero-second wait, so it runs after a yield. Disabling needs
        /// no share check.
        /// </summary>
        void OnRecordScreenShareSound(IMessage msg)
        {
            bool brecord = (bool)msg.Data;
            if (bRecordSound == false && brecord == true)
            {
                ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
                if (AppStartConfig.I.mRtcEngine != null && shareData != null)
                {
                    if (shareData.sharetype == (int)AgoraShareType.PCWindow)
                    {
                        StopEnableRecordingCoroutine();
                        delayEnableRecording = BaseMono.StartCoroutine(DelayEnableLoopbackRecording(0f, true));
                        bRecordSound = true;
                    }
                }
            }
            else if (bRecordSound == true && brecord == false)
            {
                EnableLoopbackRecording(false);
                bRecordSound = false;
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
            //当等待广播后才会开始 pc主动的麦位分享
            if (connection.localUid.ToString() == mStaticThings.I.mAvatarID && newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER && bWaitForBroadcastToShare)
            {
                bWaitForBroadcastToShare = false;
                // The remembered window index is restored before the start is resent, then cleared
                // to -1.
                AgoraScreenShareControllerForPC.Instance.DefaultShareScreenIndex = nDefaultShareWindow;
                MessageDispatcher.SendMessageData("Agora_StartShareScreen", AgoraScreenShareControllerForPC.Instance.ScreenSharePanelName);
                nDefaultShareWindow = -1;
                Debug.Log("屏幕分享 主播模式回复 开始分享");               
            }
        }

        /// <summary>
        /// 是否当前是PC窗口分享
        /// </summary>
        /// <returns></returns>
        public static bool IsPCWindowShare()
        {
            // True only when the local avatar has a share record whose type is PCWindow.
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (shareData != null && shareData.sharetype == (int)AgoraShareType.PCWindow)
            {               
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前运行平台是pc
        /// </summary>
        /// <returns></returns>
        public static bool IsApplicationRunInPC()
        {
            // Covers only Windows and macOS, player and editor. Other platforms count as non-PC.
            return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
        }

        /// <summary>
        /// 启动录制的方式有些bug 打开没有效果 导致不能录制声音 把辅音频当做麦克风
        /// </summary>
        /// <param name="benable"></param>
        public bool EnableLoopbackRecording(bool benable)
        {
          
            // Returns early if the engine or its audio device manager is missing. Otherwise it
            // cancels any pending delayed enable, so a direct call overrides one that is
            // scheduled.
            if (AppStartConfig.I.mRtcEngine == null)
            {
                Debug.LogError("EnableLoopbackRecording mRtcEngine == null");
                return false;
            }
            IAudioDeviceManager audioRecordingDeviceMgr = AppStartConfig.I.mRtcEngine.GetAudioDeviceManager();
            if (audioRecordingDeviceMgr == null)
            {
                Debug.LogError("EnableLoopbackRecording GetAudioDeviceManager == null");
                return false;
            }
            StopEnableRecordingCoroutine();
            // On Windows the recording device is made to follow the system device, and loopback is
            // switched on the name of the device then reported as recording. The other values read
            // or set here only go to the log.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                //会自动修改设备状态
                audioRecordingDeviceMgr.FollowSystemRecordingDevice(benable);
                string deviceName = "";
                string deviceId = "";
                int ret = audioRecordingDeviceMgr.GetRecordingDeviceInfo(ref deviceName, ref deviceId);
                int playcount = audioRecordingDeviceMgr.EnumeratePlaybackDevices().Length;
                int volume = 0;
                bool ismute = false;
                Debug.Log("EnableLoopbackRecording *** name = " + deviceName + " id = " + deviceId + " ret = " + ret + " count " + playcount + " volume = " + volume + " ismute = " + ismute);
               
                int recording = AppStartConfig.I.mRtcEngine.EnableLoopbackRecording(benable, deviceName);
                Debug.Log("EnableLoopbackRecording recording = " + recording);

            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                // 辅音频 把它当成一个设备 
                AppStartConfig.I.mRtcEngine.EnableLoopbackRecording(benable, "Soundflower (2ch)");
            }
            return false;
        }

        //当设备状态改变时
        public void OnAudioDeviceStateChanged(string deviceId, int deviceType, int deviceState)
        {
            //当音频设备是麦克风
            Debug.Log("OnAudioDeviceStateChanged deiveceid = " + deviceId + " deviceType = " + deviceType + " deviceSate = " + deviceState);
            // deviceType = 1 recording 状态改变
            if (AgoraSharePCScreenController.IsPCWindowShare() == true && deviceType == (int)MEDIA_DEVICE_TYPE.AUDIO_RECORDING_DEVICE)
            {
                //0 idle   //1 active //2 disable  //4 not present   //8 unplugged
                //0 代表插入耳机 
                if (deviceState == (int)MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_IDLE)
                {
                    if (bRecordSound == true)
                    {
                        StopEnableRecordingCoroutine();
                        delayEnableRecording = BaseMono.StartCoroutine(DelayEnableLoopbackRecording(2f, true));
                    }
                    
                }
                //8 unplugged 拔出耳机 要马上禁止录制 
                else if (deviceState == (int)MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED)
                {
                    EnableLoopbackRecording(false);
                }
            }
        }
        /// <summary>
        /// 延时几帧录音
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayEnableLoopbackRecording(float ftime, bool benable)
        {
            yield return new WaitForSeconds(ftime);
            delayEnableRecording = null;
            EnableLoopbackRecording(benable);
        }

        /// <summary>
        /// Stops and forgets the pending delayed enable, if there is one. Calling it with none
        /// pending does nothing.
        /// </summary>
        private void StopEnableRecordingCoroutine()
        {
            if (delayEnableRecording != null)
            {
                BaseMono.StopCoroutine(delayEnableRecording);
                delayEnableRecording = null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Cancelling here keeps a delayed enable from reaching the engine after the object is
            // destroyed.
            StopEnableRecordingCoroutine();
            this.audioRecordingDeviceMgr = null;
        }
    }
}
