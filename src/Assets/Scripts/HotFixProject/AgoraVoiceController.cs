/*
 * Runs the app's voice chat on the Agora RTC engine kept in AppStartConfig.I.mRtcEngine.
 * ScriptStart registers message listeners that create the engine, join or switch channels, turn
 * the mic and speaker on or off, change volumes and control audio mixing. The static on... methods
 * take the engine's event data, such as joins, leaves, role changes, volume reports and token
 * expiry. While connected, ScriptUpdate runs every tenth frame: it unmutes nearby channel members,
 * places their voices in 3D and returns an idle local broadcaster to audience. All state is static
 * and shared: nowusers holds who is in the channel and nowVoiceUser holds whom this client
 * currently hears.
 */
using Agora.Rtc;
using LitJson;
using com.ootii.Messages;
using MELTAVIA.Net;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HotFix_Project
{
    public class AgoraVoiceController : HFGenerateBase
    {
        /// <summary>
        /// Most listeners here act only when mStaticThings.I.nowRoomVoiceType equals this value.
        /// The CloudRenderMode message switches it between "2" and "x".
        /// </summary>
        public static string voicemod = "2";
        public static string lastGMERoomExId = "";
        /// <summary>
        /// App id the current engine was built with. A mismatch with nowRoomGMEappID makes the init
        /// listener rebuild the engine, and makes VRConnectRoomVoice defer its channel switch.
        /// </summary>
        static string nowappid;
        public static bool isVoiceConnect = false;
        /// <summary>
        /// Channel id received by VRConnectRoomVoice before the engine was initialised for the
        /// current app id. The init listener joins this channel instead of nowRoomGMEroomExID, then
        /// clears it.
        /// </summary>
        public static string voiceExRoomIDBeforeInitVoice = "";
        static AUDIO_ROUTE nowaudioroute;
        /// <summary>
        /// Remote uids, as strings, of everyone reported in the channel. onUserJoined adds to it,
        /// onUserOffline removes from it, and OnLeaveChannel clears it.
        /// </summary>
        public static List<string> nowusers = new List<string>();
        /// <summary>
        /// Remote uids this client has unmuted, meaning subscribed to. It must stay in step with
        /// the engine's per-user mute calls, because MuteRemoteUser only sends a mute or unmute
        /// when membership changes.
        /// </summary>
        static List<string> nowVoiceUser = new List<string>();
        static List<string> permissionList = new List<string>();
        /// <summary>
        /// Error codes that OnSDKError also shows to the user rather than only logging. ScriptStart
        /// fills this list.
        /// </summary>
        static List<int> relinkerror = new List<int>();
        static string nowVoiceroom = "";
        public static CHANNEL_PROFILE_TYPE nowChanelProfile = CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING;
        public static CLIENT_ROLE_TYPE nowroleType = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
        /// <summary>
        /// Shared channel options. Each join path here sets clientRoleType to nowroleType just
        /// before calling JoinRoomByExid.
        /// </summary>
        public static ChannelMediaOptions cmo = new ChannelMediaOptions();
        public const string JoinChannelSuccess = "JoinChannelSuccess";
        public const string AgoraUserLeaveChannel = "AgoraUserLeaveChannel";
        public const string AgoraUserJoinChannel = "AgoraUserJoinChannel";

        #region 说话限制 最大开麦数量 一段时间后主播变听众
        static float broadcastStartTime = 0;
        /// <summary>
        /// Once nowusers reaches this count, opening the mic is refused. It also sets the crowd
        /// thresholds in UpdateBroadcastTime.
        /// </summary>
        static int MaxBroadCasterLimit = 126;
        /// <summary>
        /// Seconds, measured in realtimeSinceStartup, that an idle broadcaster keeps the role while
        /// the channel is lightly filled. UpdateBroadcastTime shortens this as the channel fills.
        /// </summary>
        static float MaxWaitBackToAUDIENCEtime = 300f;
        #endregion
        /// <summary>
        /// True between asking for the broadcaster role to open the mic and the engine confirming
        /// it. While it is set, further mic-on requests return early.
        /// </summary>
        static bool bWaitForBroadcastToOpenMic = false;

        public static CHANNEL_PROFILE_TYPE GetChannelProfile()
        {
            return nowChanelProfile;
        }

        /// <summary>
        /// Builds a fresh engine and throws away any existing one. The old engine's handler is
        /// detached and its channel left before Dispose, so none of its callbacks reach the new
        /// state.
        /// </summary>
        public static void CreateAgoraEngine()
        {
            // Auto-subscribe is turned off, so remote audio is heard only after SubscribeVoiceUser
            // or SubscribeScreenShareUser unmutes each user.
            AgoraVoiceController.cmo.autoSubscribeAudio.SetValue(false);
            AgoraVoiceController.cmo.autoSubscribeVideo.SetValue(false);
            AgoraVoiceController.cmo.clientRoleType.SetValue(nowroleType);
            if (AppStartConfig.I.mRtcEngine != null)
            {
                AppStartConfig.I.mRtcEngine.InitEventHandler(null);
                Debug.Log("CreateAgoraEngine LeaveChannel");
                AppStartConfig.I.mRtcEngine.LeaveChannel();
                AppStartConfig.I.mRtcEngine.Dispose();
                AppStartConfig.I.mRtcEngine = null;
                nowVoiceroom = "";
            }
            AppStartConfig.I.mRtcEngine = RtcEngine.CreateAgoraRtcEngine();
            RtcEngineContext context = new RtcEngineContext(mStaticThings.I.nowRoomGMEappID, 0, AgoraVoiceController.nowChanelProfile, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT, AREA_CODE.AREA_CODE_CN);
            AppStartConfig.I.mRtcEngine.Initialize(context);
            RtcEngineEventHandler handler = new RtcEngineEventHandler();
            AgoraEngineEventHandler.InitHandler(handler);
            AppStartConfig.I.mRtcEngine.InitEventHandler(handler);
            // Read-only recording frames at 16000 Hz mono with 640 samples per call, which is 40
            // ms of audio per callback.
            AppStartConfig.I.mRtcEngine.SetRecordingAudioFrameParameters(16000, 1, RAW_AUDIO_FRAME_OP_MODE_TYPE.RAW_AUDIO_FRAME_OP_MODE_READ_ONLY, 320 * 2);
        }

        /// <summary>
        /// Registers every message listener this controller uses, and the permission-error
        /// callback.
        /// </summary>
        public static void ScriptStart()
        {
            relinkerror.Add(1033);
            relinkerror.Add(1108);
            relinkerror.Add(1109);
            relinkerror.Add(1111);
            relinkerror.Add(1112);
            relinkerror.Add(1156);
            relinkerror.Add(1160);
            relinkerror.Add(1005);
            relinkerror.Add(1008);
            AgoraEngineEventHandler.onPermissionError += OnPermissionError;
            // Cloud-render mode chooses which voice type this controller answers to: "2" when the
            // message data is true, "x" otherwise.
            MessageDispatcher.AddListener(CloudRenderMessageType.CloudRenderMode.ToString(), (msg) =>
            {
                if ((bool)msg.Data)
                {
                    AgoraVoiceController.voicemod = "2";
                }
                else
                {
                    AgoraVoiceController.voicemod = "x";
                }
            }, true);
            // Voice init: leaves any current channel, rebuilds the engine if none exists or the
            // app id changed, sets the audio profile, and joins the room channel.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceModeIniGME.ToString(), (msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.LeaveChannel();
                }
                // On Android this requests whatever permissionList holds so far. RECORD_AUDIO is
                // added only a few lines below, so the first init call requests nothing.
                if (Application.platform == RuntimePlatform.Android)
                {
                    CheckPermission();
                }
                if (mStaticThings.I.nowRoomVoiceType == AgoraVoiceController.voicemod)
                {
                    VRVoiceInitConfig modeldata = msg.Data as VRVoiceInitConfig;
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        permissionList.Add("android.permission.RECORD_AUDIO");
                    }
                    // Room ids beginning with "null" stop the init before any engine work is done.
                    if (modeldata.roomid.StartsWith("null"))
                    {
                        return;
                    }
                    if (mStaticThings.I.nowRoomVoiceType == voicemod)
                    {
                        if (AppStartConfig.I.mRtcEngine == null)
                        {
                            CreateAgoraEngine();
                            nowappid = mStaticThings.I.nowRoomGMEappID;
                        }
                        else if (nowappid != mStaticThings.I.nowRoomGMEappID)
                        {
                            nowappid = mStaticThings.I.nowRoomGMEappID;
                            CreateAgoraEngine();
                        }

                        // VR builds and scene prefixes "w" or "m" use the game-streaming scenario.
                        // All other scenes use the chatroom scenario.
                        if (mStaticThings.I.isVRApp
                        || mStaticThings.I.now_ScenePrefix == "w"
                        || mStaticThings.I.now_ScenePrefix == "m")
                        {
                            AppStartConfig.I.mRtcEngine.SetAudioProfile(AUDIO_PROFILE_TYPE.AUDIO_PROFILE_DEFAULT, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_GAME_STREAMING);
                        }
                        else
                        {
                            AppStartConfig.I.mRtcEngine.SetAudioProfile(AUDIO_PROFILE_TYPE.AUDIO_PROFILE_DEFAULT, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_CHATROOM);
                        }
                        AppStartConfig.I.mRtcEngine.SetChannelProfile(nowChanelProfile);
                        string str = Application.persistentDataPath + "/" + "rtc.log";
                        // Volume reports every 200 ms with smoothing factor 3. They arrive in
                        // OnAudioVolumeIndication.
                        int retvolume = AppStartConfig.I.mRtcEngine.EnableAudioVolumeIndication(200, 3, false);
                        Debug.Log("AgoraVoiceController retvolume = " + retvolume);
                        AppStartConfig.I.mRtcEngine.EnableSoundPositionIndication(true);
                        if (!AppStartConfig.I.mRtcEngine.IsSpeakerphoneEnabled() && mStaticThings.I.ismobile)
                        {
                            AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                        }
                        AppStartConfig.I.mRtcEngine.SetDefaultAudioRouteToSpeakerphone(true);
                        // The channel is joined only when a local avatar id exists. The avatar id
                        // doubles as the engine uid, elsewhere compared with connection.localUid
                        // and parsed as uint.
                        if (mStaticThings.I.mAvatarID != "")
                        {
                            AppStartConfig.I.mRtcEngine.SetParameters("{\"che.audio.keep.audiosession\": true}");
                            if (mStaticThings.I.ismobile && !mStaticThings.I.isVRApp)
                            {
                                AppStartConfig.I.mRtcEngine.SetParameters("{\"che.video.enable_bg_hw_encoder\":true}");
                                AppStartConfig.I.mRtcEngine.SetParameters("{\"che.video.enable_bg_hw_decodec\":true}");
                            }
                            AgoraVoiceController.cmo.clientRoleType.SetValue(nowroleType);
                            string channelid = mStaticThings.I.nowRoomGMEroomExID;
                            // A channel id deferred by VRConnectRoomVoice wins over the room's own
                            // channel id.
                            if (!String.IsNullOrEmpty(voiceExRoomIDBeforeInitVoice))
                            {
                                channelid = voiceExRoomIDBeforeInitVoice;
                            }
                            Debug.Log("VRVoiceInitEvent JoinChannel appkey = "
                                      + mStaticThings.I.nowRoomGMEappKey
                                      + " roomid =  "
                                      + modeldata.roomid
                                      + " roomexid = "
                                      + channelid
                                      + " nowGMERoomID = "
                                      + mStaticThings.I.nowRoomGMEroomID);
                            AppStartConfig.I.JoinRoomByExid(channelid);
                            nowVoiceroom = modeldata.roomid;
                            voiceExRoomIDBeforeInitVoice = "";
                        }
                        // Re-picks the audio devices for cloud-render hosts after each init.
                        CloudRendChangeAudioDevice();
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioStartMixing.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // The message carries JSON that is parsed into a WsMp3File giving the file
                    // path, loop-back flag, cycle count and start position.
                    WsMp3File mp3file = JsonMapper.ToObject<WsMp3File>((msg.Data as string));
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.StartAudioMixing(mp3file.filePath, mp3file.loopBack, mp3file.cycle, mp3file.startPos);
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioPauseMixing.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.PauseAudioMixing();
                    }
                }
            });

            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioResumeMixing.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {

                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.ResumeAudioMixing();
                    }
                }
            });


            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioStopMxing.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.StopAudioMixing();
                    }
                }
            });

            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioAdjustMixingVol.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // The data is a signed step added to the current mixing volume, and the result
                    // is clamped to 0..100. For example, 90 + 20 gives 100 and 10 - 30 gives 0.
                    int volreduce = (int)msg.Data;
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        int newvol = Mathf.Clamp(AppStartConfig.I.mRtcEngine.GetAudioMixingPlayoutVolume() + volreduce, 0, 100);
                        AppStartConfig.I.mRtcEngine.AdjustAudioMixingVolume(newvol);
                    }
                }
            });


            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioSetMixingPosition.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    int pos = (int)msg.Data;
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.SetAudioMixingPosition(pos);
                    }
                }
            });

            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioVoiceReverb.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {

                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.SetLocalVoiceReverb(AUDIO_REVERB_TYPE.AUDIO_REVERB_ROOM_SIZE, 50);
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioSetDualMonoMode.ToString(), (msg) =>
            {

                // Maps 0 to auto, 1 to left, 2 to right and 3 to mix. Any other value falls back
                // to auto. This listener does not check voicemod.
                int mode = (int)msg.Data;
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    switch (mode)
                    {
                        case 0:
                            AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO);
                            break;
                        case 1:
                            AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_L);
                            break;
                        case 2:
                            AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_R);
                            break;
                        case 3:
                            AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_MIX);
                            break;
                        default:
                            AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO);
                            break;
                    }

                }
            });

            // Mic toggle. The message data is the mute flag, so false means open the mic. UI state
            // is set first and rolled back if a check below fails.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceMicOnState.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    bool ismute = (bool)msg.Data;
                    // No mic change is made while in the loading scene or before the engine has
                    // joined a channel.
                    if (mStaticThings.I.mScene.scene == "Loading")
                    {
                        return;
                    }
                    if (!mStaticThings.I.GMEconected)
                    {
                        return;
                    }
                    GME.I.MicEnabled = !ismute;
                    Setmikstatus();
                    if (!ismute)
                    {
                        // A full channel rolls the mic back to off, and the user is shown a wait
                        // message.
                        if (CheckMaxBroadcastUser())
                        {
                            Debug.LogError("开麦 主播人数超出最大人数限制 max = " + MaxBroadCasterLimit);
                            GME.I.MicEnabled = false;
                            Setmikstatus();
                            return;
                        }
                        if (Application.platform == RuntimePlatform.Android)
                        {
                            if (!GeneralTools.CheckAndroidPermission("android.permission.RECORD_AUDIO"))
                            {
                                // The count of denied audio permissions is stored in PlayerPrefs.
                                // After two or more denials, the mic is rolled back and a notice
                                // is shown.
                                if (GetAudioPermissionErrorCount() > 1)
                                {
                                    string txt = LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_10");
                                    GameManager.Instance.infoController.InfoLog(txt, InfoColor.Blue, 10);
                                    GME.I.MicEnabled = false;
                                    Setmikstatus();
                                    return;
                                }
                            }
                            else
                            {
                                SetAudioPermissionErrorCount(0);
                            }

                            CheckPermission();
                        }
                        if (bWaitForBroadcastToOpenMic)
                        {
                            return;
                        }
                        // An audience member cannot send audio, so the mic opening is split in
                        // two. This call requests the broadcaster role and returns, and
                        // OnClientRoleChanged finishes by calling UpdateAudioRecordingState(true).
                        if (nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
                        {
                            bWaitForBroadcastToOpenMic = true;
                            UpdateClientRole(true);
                            return;
                        }
                    }
                    else
                    {
                        if (!mStaticThings.I.isVRApp)
                        {
                            GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
                        }
                    }

                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        // Only when AgoraBroadcastController.MuteLocalAudioStream returns false is
                        // the recording state updated here.
                        if (!AgoraBroadcastController.MuteLocalAudioStream(ismute))
                        {
                            AgoraShareController.UpdateAudioRecordingState(GME.I.MicEnabled);
                        }

                    }
                    if (AgoraVoiceController.nowChanelProfile == CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING)
                    {
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            // Muting does not drop the role at once. UpdateClientRole(false) only
                            // starts the idle timer, and it is skipped entirely while this user is
                            // sharing a screen.
                            if (ismute)
                            {
                                if (!AgoraShareController.CheckUserIsShareScreen(mStaticThings.I.mAvatarID))
                                {
                                    UpdateClientRole(false);
                                }
                            }
                            else
                            {
                                UpdateClientRole(true);
                            }
                        }
                    }
                    MessageDispatcher.SendMessage(HotFixMessageKey.SyncSelfFrameDataToServer.ToString(), 0);
                    bWaitForBroadcastToOpenMic = false;
                }
            });
            // Switches to another channel by id. If the engine was not yet initialised for the
            // current app id, the id is kept in voiceExRoomIDBeforeInitVoice for the init listener
            // to use.
            MessageDispatcher.AddListener(VoiceDispMessageType.VRConnectRoomVoice.ToString(),
                (msg) =>
                {
                    string channelid = (string)msg.Data;
                    if (mStaticThings.I.nowRoomVoiceType == voicemod)
                    {
                        if (nowappid != mStaticThings.I.nowRoomGMEappID)
                        {
                            Debug.LogError("ConnectVoiceExRoom 还未执行VRVoiceInitEvent nowappid = " + nowappid + " mStaticThings.I.nowRoomGMEappID = " + mStaticThings.I.nowRoomGMEappID + " exroomid = " + channelid);
                            //因为顺序问题导致这个在VRVoiceInitEvent执行之前执行 所以先记录房间id 给VRVoiceInitEvent用
                            voiceExRoomIDBeforeInitVoice = channelid;
                            return;
                        }
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                            Debug.Log("ConnectVoiceExRoom LeaveChannel channelid = " + mStaticThings.I.nowRoomGMEroomExID);
                            AppStartConfig.I.mRtcEngine.LeaveChannel();
                            AgoraVoiceController.cmo.clientRoleType.SetValue(nowroleType);
                            AppStartConfig.I.JoinRoomByExid(channelid);
                            nowVoiceroom = mStaticThings.I.nowRoomGMEroomID + channelid;
                            Debug.Log("ConnectVoiceExRoom JoinChannel nowRoomGMEroomID = "
                                      + mStaticThings.I.nowRoomGMEroomID
                                      + " roomid =  "
                                      + channelid
                                      );
                        }
                    }
                }, true);

            // Leaving voice resets the connection flag, the mic, the pending broadcaster request,
            // the deferred channel id and the idle timer, then notifies listeners of
            // GMEleaveroomcb.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceExitEvent.ToString(), (msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    if (mStaticThings.I.nowRoomVoiceType == AgoraVoiceController.voicemod)
                    {
                        AgoraVoiceController.isVoiceConnect = false;
                        GME.I.MicEnabled = false;
                        bWaitForBroadcastToOpenMic = false;
                        voiceExRoomIDBeforeInitVoice = "";
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                            Debug.Log("VRVoiceExitEvent LeaveChannel");
                            AppStartConfig.I.mRtcEngine.LeaveChannel();
                            nowVoiceroom = "";
                            broadcastStartTime = 0;
                        }
                        MessageDispatcher.SendMessage("", VrDispMessageType.GMEleaveroomcb.ToString(), "123", 0.0f);
                        Setmikstatus();
                    }
                }
            });
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceSetVolOffset.ToString(), (msg) =>
            {
                // The stored mic volume runs from 10 to 200, and the engine gets half of it. For
                // example, 100 + 20 gives 120, sent as 60.
                int volume = Mathf.Clamp(GME.I.nowMicVolume + (int)msg.Data, 10, 200);
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        GME.I.nowMicVolume = volume;
                        AppStartConfig.I.mRtcEngine.AdjustRecordingSignalVolume(volume / 2);
                        Setmikstatus();
                    }
                }
            });


            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceSelfVoiceOnState.ToString(), (msg) =>
            {
                bool ismute = (bool)msg.Data;
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            if (ismute)
                            {
                                // Muting everyone remote also clears nowVoiceUser. Unmuting does
                                // not resubscribe anyone here; SubscribeVoiceUser unmutes users
                                // again on its next pass.
                                AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(ismute);
                                nowVoiceUser.Clear();
                            }
                        }
                        GME.I.SpeakEnabled = !ismute;
                        setspekstatus();
                    }
                }
            });


            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceSetSelfVoiceVolOffset.ToString(), (msg) =>
            {
                // The stored speaker volume runs from 10 to 200 and is sent as (volume + 80) / 2.
                // For example, 120 gives 100, 10 gives 45 and 200 gives 140.
                int volume = Mathf.Clamp(GME.I.nowSpeakerVolume + (int)msg.Data, 10, 200);
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        GME.I.nowSpeakerVolume = volume;
                        AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume((volume + 80) / 2);
                        setspekstatus();
                    }
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VRDoRecieveDisconnection.ToString(), (msg) =>
            {
                AgoraVoiceController.isVoiceConnect = false;
                voiceExRoomIDBeforeInitVoice = "";
            });
            StartLisenWhiteBoard();
            SpeakToRobotController.Init();
        }

        /// <summary>
        /// Every SDK error is logged. Only codes listed in relinkerror are also shown to the user,
        /// for 3 seconds.
        /// </summary>
        public static void OnSDKError(int error, string msg)
        {
            Debug.LogError("OnSDKError msg = " + msg + " : " + error);
            Debug.Log("OnSDKError mStaticThings.I.nowRoomGMEroomExID " + mStaticThings.I.nowRoomGMEroomExID);
            if (relinkerror.Contains(error))
            {
                GameManager.Instance.infoController.InfoLog("audio error ： " + error, InfoColor.Red, 3);
            }
        }

        /// <summary>
        /// Returns true, and shows a localized wait message, once the channel holds
        /// MaxBroadCasterLimit (126) or more users.
        /// </summary>
        public static bool CheckMaxBroadcastUser()
        {
            if (nowusers.Count >= MaxBroadCasterLimit)
            {
                string strwait;
                switch (mStaticThings.I.NowLanguageType)
                {
                    case LanguageType.Chinese:
                        strwait = "开麦人数已达上限，请等待。";
                        break;
                    case LanguageType.Japanese:
                        strwait = "The number of speakers has reached the limit, please wait..";
                        break;
                    case LanguageType.Korean:
                        strwait = "발언자 수가 한도에 도달했습니다. 잠시만 기다려 주세요.";
                        break;
                    default:
                        strwait = "The number of speakers has reached the limit, please wait..";
                        break;
                }
                GameManager.Instance.infoController.InfoLog(strwait, InfoColor.Gold, 5);
                return true;
            }
            return false;
        }

        public static void CheckPermission()
        {
            for (int c = 0; c < permissionList.Count; c++)
            {
                GeneralTools.DealAndroidPermission(permissionList[c]);
            }
        }

        /// <summary>
        /// Records the new route and forces the speakerphone back on mobile whenever the engine
        /// routes to the earpiece.
        /// </summary>
        public static void OnaudioRouteChange(AUDIO_ROUTE route)
        {
            nowaudioroute = route;
            if (mStaticThings.I.isAdmin)
            {
                GameManager.Instance.infoController.InfoLog("now AudioRoute： " + route, InfoColor.Red, 3);
            }
            if (AppStartConfig.I.mRtcEngine != null)
            {
                if (mStaticThings.I.ismobile && nowaudioroute == AUDIO_ROUTE.AUDIO_ROUTE_EARPIECE)
                {
                    AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                }
            }
        }

        /// <summary>
        /// Registers the screen-share and whiteboard listeners. Most of them return unless the
        /// room's voice type matches voicemod.
        /// </summary>
        static void StartLisenWhiteBoard()
        {
            MessageDispatcher.AddListener("InitWhightBoad", (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                Debug.Log("StartLisenWhiteBoard InitWhiteScreen");
                AgoraShareController.InitWhiteScreen(msg.Data as string, false, true);
            });

            MessageDispatcher.AddListener(VrDispMessageType.KODGetOneCommonFileFinish.ToString(), (msg) =>
            {
                WsMediaFile file = msg.Data as WsMediaFile;
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                // Only files with ext "screen" that are not updates are fetched. The downloaded
                // text is passed to InitWhiteScreen.
                if (file.ext == "screen")
                {
                    if (!file.isupdate)
                    {
                        WebRequest.GetTxt(file.url, null, (res) =>
                        {
                            if (res.Error == null)
                            {
                                Debug.Log("KODGetOneCommonFile InitWhiteScreen");
                                AgoraShareController.InitWhiteScreen(res.txt, true, true);
                            }
                        });
                    }
                }
            });


            MessageDispatcher.AddListener(VrDispMessageType.VRDoRecieveConnection.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                string newsetting = msg.Data as string;
                // Screen-share setup is started only when the room settings carry a vr_screenshare
                // entry.
                if (mStaticThings.I.nowRoomSettings.ContainsKey("vr_screenshare"))
                {
                    Debug.Log("VRDoRecieveConnection InitWhiteScreen");
                    AgoraShareController.InitWhiteScreen(mStaticThings.I.nowRoomSettings["vr_screenshare"], true, false);
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VRDoRecieveDisconnection.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.ScreenWhiteBoad.SetActive(false);
                    if (AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>())
                    {
                        UnityEngine.Object.Destroy(AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>());
                    }
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.AgoraStopScreenMix.ToString(), (msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    // Sets remote playback to 0. The AgoraStopScreenMixAndReset message restores
                    // the level with the same (nowSpeakerVolume + 80) / 2 formula used by the
                    // speaker volume listener.
                    AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(0);
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.AgoraStopScreenMixAndReset.ToString(), (msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume((GME.I.nowSpeakerVolume + 80) / 2);
                    AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO);
                }
            });
        }

        /// <summary>
        /// Fetches a new token for the channel and renews it. The token is cached under the app id
        /// followed by the channel id only when RenewToken returns 0.
        /// </summary>
        public static void ChannelOnTokenPrivilegeWillExpireHandler(string channelid, string token)
        {
            Debug.Log("Token Will Expire channelid = " + channelid);
            AppStartConfig.I.GetRoomToken(channelid, (ctk) =>
            {
                Debug.Log("Token Will Expire channelid = " + channelid + " token received");
                int retToken = AppStartConfig.I.mRtcEngine.RenewToken(ctk);
                if (retToken == 0)
                {
                    AppStartConfig.I.AddRoomVoiceToken($"{mStaticThings.I.nowRoomGMEappID}{channelid}", ctk);
                }
            });
        }

        public static void OnAudioVolumeIndication(AudioVolumeInfo[] speakers, int speakernum, int totalvol)
        {
            // The entry with uid 0 is the local user. Any positive mic level outside VR while the
            // user is not moving makes the avatar sender use its current frame rate for a while.
            if (speakers.Length > 0)
            {
                if (speakers[0].uid == 0)
                {
                    mStaticThings.I.nowMicVol = (int)speakers[0].volume;
                    if (mStaticThings.I.nowMicVol > 0 && !mStaticThings.I.isVRApp && !mStaticThings.I.isfpsmoving)
                    {
                        GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.nowframesend);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the speaker icons and shows half of the stored speaker volume. For example, 120 is
        /// shown as 60.
        /// </summary>
        public static void setspekstatus()
        {
            if (GME.I.SpeakEnabled)
            {
                GME.I.speakon.SetActive(true);
                GME.I.speakoff.SetActive(false);
            }
            else
            {
                GME.I.speakon.SetActive(false);
                GME.I.speakoff.SetActive(true);
            }
            GME.I.speaktxt.text = (GME.I.nowSpeakerVolume / 2).ToString();
        }

        /// <summary>
        /// Syncs both mic icon pairs and the mic flags from GME.I.MicEnabled, and shows half of the
        /// stored mic volume.
        /// </summary>
        public static void Setmikstatus()
        {
            if (GME.I.MicEnabled)
            {
                GME.I.micon.SetActive(true);
                GME.I.micoff.SetActive(false);

                GME.I.UIMicOn.SetActive(true);
                GME.I.UIMicOff.SetActive(false);

                GME.I.isMicon = true;
                mStaticThings.I.MicEnabled = true;
            }
            else
            {
                GME.I.micon.SetActive(false);
                GME.I.micoff.SetActive(true);

                GME.I.UIMicOn.SetActive(false);
                GME.I.UIMicOff.SetActive(true);

                GME.I.isMicon = false;
                mStaticThings.I.MicEnabled = false;
            }
            GME.I.mictxt.text = (GME.I.nowMicVolume / 2).ToString();
        }

        public static void ScriptUpdate()
        {
            if (AgoraVoiceController.voicemod != mStaticThings.I.nowRoomVoiceType)
            {
                return;
            }
            if (isVoiceConnect)
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    // Subscription, the idle timer and screen-share audio are updated every tenth
                    // frame. SpeakToRobotController updates every frame.
                    if (Time.frameCount % 10 == 0)
                    {
                        UpdateBroadcastTime();
                        SubscribeVoiceUser();
                        SubscribeScreenShareUser();
                    }
                    SpeakToRobotController.Update();
                }
            }
        }

        /// <summary>
        /// For each remote user in the channel, except the local user and users sharing a screen
        /// here, decides whether to hear them, then places heard users in 3D.
        /// </summary>
        static void SubscribeVoiceUser()
        {
            Dictionary<string, CustomAvatarDriver> driverlists = GameManager.Instance.avatarManager.GetAllAvatarDrivers();
            for (int n = 0; n < nowusers.Count; n++)
            {
                string agorauserid = nowusers[n];
                if ((agorauserid != mStaticThings.I.mAvatarID) && !AgoraShareController.CheckUserIsShareScreen(agorauserid, mStaticThings.I.nowRoomGMEroomExID))
                {
                    if (driverlists.ContainsKey(agorauserid) && driverlists[agorauserid] != null)
                    {
                        WsAvatarFrameJian data = driverlists[agorauserid].GetAvatarFrameData();
                        if (data != null && data.vol >= 0)
                        {
                            float distance = driverlists[agorauserid].Get3DMicVol();
                            // The checks run in a fixed priority. Robot-talk muting comes first,
                            // then a user's self-mute, then distance, then subscribing when the
                            // speaker is on, then the blacklist.
                            if (SpeakToRobotController.bMuteRemoteAccRobot)
                            {
                                MuteRemoteUser(agorauserid, true, "与机器人对话 静音别人");
                            }
                            else if (SpeakToRobotController.IsUserMuteSelf(agorauserid))//设置了不允许别人听到自己
                            {
                                MuteRemoteUser(agorauserid, true, "与机器人对话 静音自己");
                            }
                            else if (distance <= 0)
                            {
                                MuteRemoteUser(agorauserid, true, "距离远");
                            }
                            else if (GME.I.SpeakEnabled && !nowVoiceUser.Contains(agorauserid))
                            {
                                // Subscriptions are capped at 50 users. Beyond that, new users
                                // stay muted and a notice is shown.
                                if (nowVoiceUser.Count >= 50)
                                {
                                    Debug.LogError("订阅人数超过50人，订阅失败！");
                                    GameManager.Instance.infoController.InfoLog("The number of subscribers exceeds the limit", InfoColor.Gold, 5);
                                }
                                else
                                {
                                    MuteRemoteUser(agorauserid, false,"");
                                }
                            }
                            else if (nowVoiceUser.Contains(agorauserid) && mStaticThings.I.VoiceBlackList.Contains(agorauserid))
                            {
                                MuteRemoteUser(agorauserid, true, "黑名单");
                            }
                            // Azimuth is the dot product of the camera's right vector with the
                            // direction to the avatar, from -1 for left to 1 for right. Outside VR
                            // it stays 0. The distance value is the avatar's Get3DMicVol.
                            if (nowVoiceUser.Contains(agorauserid))
                            {
                                float azimuth = 0.0f;
                                if (mStaticThings.I.isVRApp)
                                {
                                    azimuth = Vector3.Dot(mStaticThings.I.Maincamera.right, Vector3.Normalize(driverlists[agorauserid].transform.position - mStaticThings.I.Maincamera.position));
                                }
                                AppStartConfig.I.mRtcEngine.SetRemoteVoicePosition(uint.Parse(agorauserid), azimuth, distance);
                            }
                        }
                        else
                        {
                            // An avatar frame that is missing or has a negative vol is treated as
                            // mic disabled, and the user is unsubscribed.
                            MuteRemoteUser(agorauserid, true, "禁麦");
                        }
                    }
                    else
                    {
                        MuteRemoteUser(agorauserid, true, "人物不存在");
                    }
                }
            }
        }

        /// <summary>
        /// Sends a mute or unmute to the engine only when nowVoiceUser membership changes, so
        /// repeated calls each pass are cheap. Blacklisted users are never unmuted.
        /// </summary>
        static void MuteRemoteUser(string agorauserid, bool mute, string loginfo)
        {
            int ret;
            if (mute == false)
            {
                if (!mStaticThings.I.VoiceBlackList.Contains(agorauserid))
                {
                    nowVoiceUser.Add(agorauserid);
                    ret = AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(agorauserid), false);
                    Debug.Log("增加订阅：" + agorauserid + " ret " + ret);
                    Debug.Log("语音频道id ：:" + nowusers.Count + " :" + JsonMapper.ToJson(nowusers));
                    Debug.Log("已订阅 id:" + nowVoiceUser.Count + " :" + JsonMapper.ToJson(nowVoiceUser));
                }
            }
            else
            {
                if (nowVoiceUser.Contains(agorauserid))
                {
                    nowVoiceUser.Remove(agorauserid);
                    ret = AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(agorauserid), true);
                    Debug.Log(loginfo + " 取消订阅：" +agorauserid + " ret = "+ ret);
                    Debug.Log("语音频道id ：:" + nowusers.Count + " :" + JsonMapper.ToJson(nowusers));
                    Debug.Log("已订阅 id:" + nowVoiceUser.Count + " :" + JsonMapper.ToJson(nowVoiceUser));
                }
            }
        }

        /// <summary>
        /// Users sharing a screen in this channel are heard whenever they are present and not
        /// blacklisted. Their voice is placed at their screen, or at their avatar if no screen is
        /// found.
        /// </summary>
        static void SubscribeScreenShareUser()
        {
            int ret;
            List<string> screensharelist = AgoraShareController.GetScreenShareUsers(mStaticThings.I.nowRoomGMEroomExID);
            for (int n = 0; n < screensharelist.Count; n++)//屏幕共享头像需要订阅
            {
                if (IsUserInChannel(screensharelist[n]))
                {
                    if (!nowVoiceUser.Contains(screensharelist[n]) && !mStaticThings.I.VoiceBlackList.Contains(screensharelist[n]))
                    {
                        nowVoiceUser.Add(screensharelist[n]);
                        ret = AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(screensharelist[n]), false);
                        Debug.Log("增加订阅大屏：" + screensharelist[n]);
                    }
                    else
                    {
                        if (nowVoiceUser.Contains(screensharelist[n]) && mStaticThings.I.VoiceBlackList.Contains(screensharelist[n]))
                        {
                            nowVoiceUser.Remove(screensharelist[n]);
                            ret = AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(screensharelist[n]), true);
                        }
                    }
                    
                    float screenrange = AgoraShareController.screenrange;
                    Transform screenroot = null;
                    if (AgoraShareController.bMultiUserShare)
                    {
                        ScreenSharePanel panel = AgoraShareController.GetScreenSharePanelByUser(screensharelist[n]);
                        if (panel != null)
                        {
                            screenroot = panel.transform;
                        }
                    }
                    else
                    {
                        screenroot = GameManager.Instance.bigScreenController.ScreenRoot.transform;
                    }
                    if (screenroot != null)
                    {
                        float dist = Vector3.Distance(screenroot.position, mStaticThings.I.Maincamera.position);
                        // Full level within 40% of screenrange, then a linear fall to 0 at
                        // screenrange. For example, with a range of 10: a distance of 4 or less
                        // gives 100, a distance of 7 gives (10 - 7) / 6 × 100 = 50, and 10 or more
                        // gives 0.
                        float distance = (dist <= (screenrange * 0.4f)) ? 100 : (Mathf.Clamp((screenrange - dist) / (screenrange * 0.6f), 0, 1) * 100);
                        float azimuth = 0.0f;
                        if (mStaticThings.I.isVRApp)
                        {
                            azimuth = Vector3.Dot(mStaticThings.I.Maincamera.right, Vector3.Normalize(screenroot.position - mStaticThings.I.Maincamera.position));
                        }
                        AppStartConfig.I.mRtcEngine.SetRemoteVoicePosition(uint.Parse(screensharelist[n]), azimuth, distance);
                    }
                    else
                    {
                        Dictionary<string, CustomAvatarDriver> driverlists = GameManager.Instance.avatarManager.GetAllAvatarDrivers();
                        if (driverlists.ContainsKey(screensharelist[n]) && driverlists[screensharelist[n]] != null)
                        {
                            CustomAvatarDriver driver = driverlists[screensharelist[n]];
                            float distance = driver.Get3DMicVol();
                            float azimuth = 0.0f;
                            if (mStaticThings.I.isVRApp)
                            {
                                azimuth = Vector3.Dot(mStaticThings.I.Maincamera.right, Vector3.Normalize(driver.transform.position - mStaticThings.I.Maincamera.position));
                            }
                            AppStartConfig.I.mRtcEngine.SetRemoteVoicePosition(uint.Parse(screensharelist[n]), azimuth, distance);
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Returns -1 unless the user is an active avatar with a driver, in which case it returns
        /// that avatar frame's vol.
        /// </summary>
        static int GetUserVoiceVolume(string agorauserid)
        {
            int vol = -1;
            if (mStaticThings.AllActiveAvatarList.Contains(agorauserid))
            {
                Dictionary<string, CustomAvatarDriver> driverlists = GameManager.Instance.avatarManager.GetAllAvatarDrivers();
                if (driverlists.ContainsKey(agorauserid) && driverlists[agorauserid] != null)
                {
                    vol = driverlists[agorauserid].GetAvatarFrame().vol;
                }
                else
                {
                    vol = -1;
                }
            }
            return vol;
        }

        /// <summary>
        /// After a join, all remote audio is muted and nowVoiceUser is cleared, so
        /// SubscribeVoiceUser unmutes users again one by one.
        /// </summary>
        public static void onJoinChannelSuccess(string channelName, uint uid, int elapsed)
        {
            AppStartConfig.I.mRtcEngine.EnableLocalAudio(true);
            nowVoiceUser.Clear();
            AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(true);
            mStaticThings.I.GMEconected = true;
            if (GME.I.isMicon)
            {
                // A mic left on from before is reopened through the mic message with mute = false.
                // This goes through the broadcaster-role request when the user is audience.
                if (nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
                {
                    MessageDispatcher.SendMessageData(VRVoiceModelEventType.VRVoiceMicOnState.ToString(), false);
                }
                else
                {
                    AppStartConfig.I.mRtcEngine.EnableLocalAudio(true);
                    AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(false);
                }
                mStaticThings.I.MicEnabled = true;
            }
            else
            {
                AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(true);
                mStaticThings.I.MicEnabled = false;
            }
            GME.I.SpeakEnabled = true;
            setspekstatus();
            if (AppStartConfig.I.mRtcEngine != null)
            {
                //当设置了话筒等外设，设备会默认路由到外设
                //手机场景：当连接话筒、耳机等外设之后，拔掉外设之后，告诉用户已经自动连接成扬声器播放了，让用户手动切换出来耳机播放
                if ((mStaticThings.I.ismobile && nowaudioroute == AUDIO_ROUTE.AUDIO_ROUTE_EARPIECE) || (!AppStartConfig.I.mRtcEngine.IsSpeakerphoneEnabled() && mStaticThings.I.ismobile))
                {
                    AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                    AppStartConfig.I.mRtcEngine.SetDefaultAudioRouteToSpeakerphone(true);
                }
                // Remote playback is set here to half of nowSpeakerVolume.
                AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(GME.I.nowSpeakerVolume / 2);
            }
            MessageDispatcher.SendMessage("", VrDispMessageType.GMEentryroomcb.ToString(), "123", 0.0f);
            Debug.Log("Agora JoinRoom Success + user = " + uid + " channelName = " + channelName);
            AgoraVoiceController.isVoiceConnect = true;
            nowVoiceroom = channelName;
            // JoinChannelSuccess carries the local uid as a string.
            MessageDispatcher.SendMessage("", JoinChannelSuccess, uid.ToString(), 0.0f);
            bWaitForBroadcastToOpenMic = false;
            voiceExRoomIDBeforeInitVoice = "";
        }


        /// <summary>
        /// Leaves the channel and rejoins the room's own channel with the current role, forcing the
        /// speakerphone on.
        /// </summary>
        public static void ReinitAgora()
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                Debug.Log("ReinitAgora LeaveChannel");
                AppStartConfig.I.mRtcEngine.LeaveChannel();
                if (!AppStartConfig.I.mRtcEngine.IsSpeakerphoneEnabled())
                {
                    AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                }
                Debug.Log("ReinitAgora JoinChannel ");
                AppStartConfig.I.mRtcEngine.SetParameters("{\"che.audio.keep.audiosession\": true}");
                AgoraVoiceController.cmo.clientRoleType.SetValue(nowroleType);
                AppStartConfig.I.JoinRoomByExid(mStaticThings.I.nowRoomGMEroomExID);
                nowVoiceroom = mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID;
            }
        }

        /// <summary>
        /// Acts only on mobile and only when pausing, skipping while a screen-share permission
        /// request is pending. It leaves the channel and clears AlreadyInitGMEonFirstConnect.
        /// </summary>
        public static void ScriptPause(bool pause)
        {
            if (!mStaticThings.I.ismobile || AgoraShareController.bWaitForPermission)
            {
                return;
            }

            if (pause)
            {
                if (isVoiceConnect && AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(true);
                    mStaticThings.I.MicEnabled = false;
                    AppStartConfig.I.mRtcEngine.EnableLocalAudio(false);
                    AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(true);
                    AppStartConfig.I.mRtcEngine.LeaveChannel();
                    AppStartConfig.I.AlreadyInitGMEonFirstConnect = false;
                }
            }
        }

        #region 退出
        /// <summary>
        /// Engine-side leave: silences local and remote audio and resets membership, subscription
        /// and pending-request state.
        /// </summary>
        public static void OnLeaveChannel(RtcStats stats)
        {
            AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(true);
            mStaticThings.I.MicEnabled = false;
            AppStartConfig.I.mRtcEngine.EnableLocalAudio(false);
            AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(true);
            nowusers.Clear();
            nowVoiceUser.Clear();
            nowVoiceroom = "";
            mStaticThings.I.GMEconected = false;
            bWaitForBroadcastToOpenMic = false;
            voiceExRoomIDBeforeInitVoice = "";
        }

        public static void onUserJoined(uint uid, int elapsed)
        {
            Debug.Log("用户加入频道：" + uid);
            // Uids are stored once each, as strings, to match avatar ids.
            if(!nowusers.Contains(uid.ToString()))
            {
                nowusers.Add(uid.ToString());
            }
            // A video observer is registered for every joining user except the room's share
            // avatar.
            if (uid.ToString() != AgoraShareController.roomShareAvatar)
            {
                AgoraShareController.RegisterVideoObserver(uid, false);
            }
            AgoraShareController.onUserJoined(uid, elapsed);
            MessageDispatcher.SendMessageData(AgoraUserJoinChannel, uid.ToString());
        }
        #endregion
        public static void onUserOffline(uint uid, USER_OFFLINE_REASON_TYPE reason)
        {
            Debug.Log("用户退出频道：" + uid);
            if(nowusers.Contains(uid.ToString()))
            {
                nowusers.Remove(uid.ToString());
            }
            // The engine-side mute is sent only if the user had been subscribed.
            if (nowVoiceUser.Contains(uid.ToString()))
            {
                nowVoiceUser.Remove(uid.ToString());
                AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uid, true);
                if (UnityEngine.Application.isEditor)
                {
                    Debug.Log("用户退出 取消订阅：" + uid);
                    Debug.Log("语音频道id ：:" + nowusers.Count + " :" + JsonMapper.ToJson(nowusers));
                    Debug.Log("已订阅 id:" + nowVoiceUser.Count + " :" + JsonMapper.ToJson(nowVoiceUser));
                }
            }
            AgoraShareController.DealAgoraUserLeaveChannel(uid.ToString());
        }

        public static void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole)
        {
            // Only the local connection's role change updates nowroleType. If a mic opening was
            // waiting on the broadcaster role, recording starts now.
            if (connection.localUid.ToString() == mStaticThings.I.mAvatarID)
            {
                nowroleType = newRole;
                if (bWaitForBroadcastToOpenMic && newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                {
                    bWaitForBroadcastToOpenMic = false;
                    AgoraShareController.UpdateAudioRecordingState(true);
                }
                Debug.Log("OnClientRoleChanged oldRole = " + oldRole + " newRole = " + newRole);
            }
        }

        public static bool IsUserInChannel(string userid)
        {
            // The local avatar id counts as in the channel even though nowusers never holds it.
            return nowusers.Contains(userid) || userid == mStaticThings.I.mAvatarID;
        }

        public static int GetChannelUserCount()
        {
            return nowusers.Count;
        }

        /// <summary>
        /// Only for the two SpaAliyun cloud-render platforms. If no recording devices are found, it
        /// logs an error and returns.
        /// </summary>
        public static void CloudRendChangeAudioDevice()
        {
            if (VRPublishSettingController.I.cloudRender_Platform == Cloud_Render.CloudRenderPlatform.CloudRenderPlatform_SpaAliyun_Quanzhan
                    || VRPublishSettingController.I.cloudRender_Platform == Cloud_Render.CloudRenderPlatform.CloudRenderPlatform_SpaAliyun_Segmentation)
            {
                IAudioDeviceManager m_DeviceManager = AppStartConfig.I.mRtcEngine.GetAudioDeviceManager();
                //获取录音设备
                DeviceInfo[] deviceInfo = m_DeviceManager.EnumerateRecordingDevices();
                var devicecount = deviceInfo.Length;
                Debug.Log("CloudRendChangeAudioDevice DeviceCount = " + devicecount);
                if (devicecount <= 0)
                {
                    Debug.LogError("CloudRendChangeAudioDevice DeviceCount = " + devicecount);
                    return;
                }
                // The whole-scene platform takes the first recording and first playback devices.
                // The segmented platform uses the 1-based host id for both: with id 2 and three
                // devices, deviceInfo[1] is chosen, and ids outside 1..count change nothing.
                if (VRPublishSettingController.I.cloudRender_Platform == Cloud_Render.CloudRenderPlatform.CloudRenderPlatform_SpaAliyun_Quanzhan)
                {
                    m_DeviceManager.SetRecordingDevice(deviceInfo[0].deviceId);
                    DeviceInfo[] playbackInfo = m_DeviceManager.EnumeratePlaybackDevices();
                    if (playbackInfo.Length > 0)
                    {
                        m_DeviceManager.SetPlaybackDevice(playbackInfo[0].deviceId);
                    }
                }
                else
                {
                    //主机ID从1开始
                    int multiid = VRPublishSettingController.nowMultiID;
                    if (multiid > 0 && multiid <= devicecount)
                    {
                        string deviceid = deviceInfo[multiid - 1].deviceId;
                        m_DeviceManager.SetRecordingDevice(deviceid);
                        m_DeviceManager.SetPlaybackDevice(deviceid);
                    }
                }
            }
        }

        /// <summary>
        /// Each audio permission denial increments the count stored in PlayerPrefs. The mic
        /// listener refuses to open once the count exceeds 1.
        /// </summary>
        private static void OnPermissionError(int type)
        {
            if(type == (int)PERMISSION_TYPE.RECORD_AUDIO)
            {
                SetAudioPermissionErrorCount(GetAudioPermissionErrorCount() + 1);
                string txt = LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_10");
                GameManager.Instance.infoController.InfoLog(txt, InfoColor.Blue, 10);
            }
        }

        public static int GetAudioPermissionErrorCount()
        {
            return PlayerPrefs.GetInt("PermissionError_Audio", 0);
        }

        public static void SetAudioPermissionErrorCount(int count)
        {
            PlayerPrefs.SetInt("PermissionError_Audio", count);
        }

        public static void ClearNowVoiceUsers()
        {
            nowVoiceUser.Clear();
        }

        /// <summary>
        /// Asking for broadcaster cancels any idle timer and calls SetClientRole only if the role
        /// differs. The local role itself is updated later in OnClientRoleChanged. Asking for
        /// audience does not change the role; it starts the idle timer when the pose is not 1002
        /// and the mic is off.
        /// </summary>
        public static void UpdateClientRole(bool isbroadcast)
        {
            if (isbroadcast)
            {
                broadcastStartTime = 0;
                if (nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                {
                    return;
                }
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                }
            }
            else
            {
                if (nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
                {
                    return;
                }
                if (CommonVREventController.I.nowpose != 1002 && !GME.I.MicEnabled)
                {
                    broadcastStartTime = Time.realtimeSinceStartup;
                }

            }
        }

        /// <summary>
        /// Counts down to dropping back to audience. The wait shrinks as the channel fills: 63
        /// users or fewer wait 300 s, 64 to 84 wait 150 s, and 85 to 114 wait 30 s. Above 114 the
        /// wait stays 0, so the next check drops the role.
        /// </summary>
        private static void UpdateBroadcastTime()
        {
            if(broadcastStartTime > 0)
            {
                float currentTime = Time.realtimeSinceStartup - broadcastStartTime;
                float maxwait = 0;
                if (nowusers.Count <= (MaxBroadCasterLimit / 2))
                {
                    maxwait = MaxWaitBackToAUDIENCEtime;
                }
                else
                {
                    if (nowusers.Count <= (MaxBroadCasterLimit * 2 / 3))
                    {
                        maxwait = MaxWaitBackToAUDIENCEtime / 2;
                    }
                    else
                    {
                        if (nowusers.Count <= (MaxBroadCasterLimit - (MaxBroadCasterLimit / 10)))
                        {
                            maxwait = MaxWaitBackToAUDIENCEtime / 10;
                        }
                    }
                }
                if (currentTime > maxwait)
                {
                    broadcastStartTime = 0;
                    // The drop happens only if no screen share is running, the mic is off and the
                    // engine is connected. Either way, the timer is reset.
                    if (AppStartConfig.I.mRtcEngine != null && !AgoraShareController.CheckUserIsShareScreen(mStaticThings.I.mAvatarID)
                        && !GME.I.isMicon && mStaticThings.I.GMEconected)
                    {
                        nowroleType = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
                        AppStartConfig.I.mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
                    }
                }
            }
        }
    }
}
