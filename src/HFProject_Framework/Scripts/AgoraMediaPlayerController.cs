/*
 * Drives a single shared Agora media player that plays a file or URL into the RTC channel as the
 * local user's media share. It is controlled only through ootii message names, which are
 * registered while the component is enabled. When an audience member asks to play, the JSON
 * parameters are kept and the broadcaster role is requested, and OnClientRoleChanged replays the
 * request once the switch is reported. As broadcaster, the player is created and opened, and
 * MediaPlayerHandler starts playback and the share broadcast once opening completes. Stopping
 * tears down the player and the share record together, and other handlers touch the player only
 * while it exists.
 */
namespace HotFix_Project
{
    using System;
    using System.Collections.Generic;
    using com.ootii.Messages;
    using UnityEngine;
    using UnityEngine.UI;
    using LitJson;
    using Agora.Rtc;

    public class AgoraMediaPlayerController : HFGenerateBase
    {
        /// <summary>
        /// Set in Awake to the most recently awakened component, while the static player below is
        /// shared by every instance.
        /// </summary>
        public static AgoraMediaPlayerController Instance;

        /// <summary>
        /// Created lazily by InitMediaPlayer and set back to null by DealStopMediaPlayer or
        /// MediaPlayerDispose; the command handlers check it for null and do nothing while no
        /// player exists.
        /// </summary>
        private static IMediaPlayer MediaPlayer;

        //程序发给媒体的 发送媒体信息
        public const string Req_AgoraMediaPlayerInfo = "Req_AgoraMediaPlayerInfo";
        //媒体发给程序的 发送媒体信息
        public const string Res_AgoraMediaPlayerInfo = "Res_AgoraMediaPlayerInfo";
        //APP发给媒体 设置音轨类型 值
        public const string SetAudioDualMonoMode = "SetAudioDualMonoMode";
        //APP发给媒体 设置声道 值
        public const string SetAudioTrackMode = "SetAudioTrackMode";
        //APP发给媒体 暂停播放
        public const string PauseMediaPlayer = "PauseMediaPlayer";
        //APP发给媒体 恢复播放
        public const string ResumeMediaPlayer = "ResumeMediaPlayer";
        //APP发给媒体 停止播放
        public const string StopMediaPlayer = "StopMediaPlayer";
        //APP发给媒体 开始播放
        public const string PlayMediaPlayer = "PlayMediaPlayer";
        //APP发给媒体 调节媒体本地音量
        public const string AdjustMediaLocalVol = "AdjustMediaLocalVol";
        //APP发给媒体 调节媒体远端音量
        public const string AdjustMediaRemoteVol = "AdjustMediaRemoteVol";
        //APP发给媒体 停止分享
        public const string StopSelfMediaPlayerByOhter = "StopSelfMediaPlayerByOhter";
        //APP发给媒体 拖动进度
        public const string SeekMediaPlayerPosition = "SeekMediaPlayerPosition";

        /// <summary>
        /// True between an audience-side play request and the role change that resumes it; consumed
        /// in OnClientRoleChanged and cleared by a broadcaster play or by DealStopMediaPlayer.
        /// </summary>
        bool bWaitForBroadcastToShare = false;
        public override void Awake()
        {
            base.Awake();
            Instance = this;

        }

        public override void Start()
        {
            base.Start();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Each message name maps to one handler; handlers unbox msg.Data directly, so senders
            // must box exactly the expected type (long for seek, int for modes, track and volumes,
            // string for play), or the cast throws InvalidCastException.
            MessageDispatcher.AddListener(Req_AgoraMediaPlayerInfo, OnReqMediaPlayerInfo);
            MessageDispatcher.AddListener(SetAudioDualMonoMode, OnSetAudioDualMonoMode);
            MessageDispatcher.AddListener(SetAudioTrackMode, OnSetAudioTrackMode);
            MessageDispatcher.AddListener(PauseMediaPlayer, OnPauseMediaPlayer);
            MessageDispatcher.AddListener(ResumeMediaPlayer, OnResumeMediaPlayer);
            MessageDispatcher.AddListener(StopMediaPlayer, OnStopMediaPlayer);
            MessageDispatcher.AddListener(PlayMediaPlayer, OnPlayMediaPlayer);
            MessageDispatcher.AddListener(AdjustMediaLocalVol, OnAdjustMediaLocalVol);
            MessageDispatcher.AddListener(AdjustMediaRemoteVol, OnAdjustMediaRemoteVol);
            MessageDispatcher.AddListener(StopSelfMediaPlayerByOhter, OnStopSelfMediaPlayerByOhter);
            MessageDispatcher.AddListener(SeekMediaPlayerPosition, OnSeekMediaPlayerPosition);
        }
        public override void OnDisable()
        {
            base.OnDisable();
            // Mirrors OnEnable handler for handler, so a disabled component receives none of these
            // commands.
            MessageDispatcher.RemoveListener(Req_AgoraMediaPlayerInfo, OnReqMediaPlayerInfo);
            MessageDispatcher.RemoveListener(SetAudioDualMonoMode, OnSetAudioDualMonoMode);
            MessageDispatcher.RemoveListener(SetAudioTrackMode, OnSetAudioTrackMode);
            MessageDispatcher.RemoveListener(PauseMediaPlayer, OnPauseMediaPlayer);
            MessageDispatcher.RemoveListener(ResumeMediaPlayer, OnResumeMediaPlayer);
            MessageDispatcher.RemoveListener(StopMediaPlayer, OnStopMediaPlayer);
            MessageDispatcher.RemoveListener(PlayMediaPlayer, OnPlayMediaPlayer);
            MessageDispatcher.RemoveListener(AdjustMediaLocalVol, OnAdjustMediaLocalVol);
            MessageDispatcher.RemoveListener(AdjustMediaRemoteVol, OnAdjustMediaRemoteVol);
            MessageDispatcher.RemoveListener(StopSelfMediaPlayerByOhter, OnStopSelfMediaPlayerByOhter);
            MessageDispatcher.RemoveListener(SeekMediaPlayerPosition, OnSeekMediaPlayerPosition);
        }


        public override void Update()
        {
            base.Update();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
        void InitMediaPlayer()
        {
            // Reuses an existing player; a new one comes from the engine held by AppStartConfig
            // and gets a MediaPlayerHandler bound to this component, whose open-completed callback
            // starts playback.
            if (MediaPlayer == null)
            {
                MediaPlayer = AppStartConfig.I.mRtcEngine.CreateMediaPlayer();
                if (MediaPlayer == null)
                {
                    // On failure the field stays null, so the caller's null check skips opening.
                    Debug.LogError("InitMediaPlayer == NULL");
                    return;
                }
                MediaPlayer.InitEventHandler(new MediaPlayerHandler(this));
            }
        }

        void OnSeekMediaPlayerPosition(IMessage msg)
        {
            if(MediaPlayer != null)
            {
                long pos = (long)msg.Data;
                MediaPlayer.Seek(pos);
            }
        }

        void OnReqMediaPlayerInfo(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                // Fills the info object through ref parameters, then sends it as JSON on the
                // response name with keys localvol, remotevol and filelength taken from its public
                // fields.
                MediaPlayerInfo info = new MediaPlayerInfo();
                MediaPlayer.GetPlayoutVolume(ref info.localvol);
                MediaPlayer.GetPublishSignalVolume(ref info.remotevol);
                MediaPlayer.GetDuration(ref info.filelength);
                MessageDispatcher.SendMessageData(Res_AgoraMediaPlayerInfo, LitJson.JsonMapper.ToJson(info));
            }
        }
        void OnSetAudioDualMonoMode(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                int value = (int)msg.Data;
                // The int is cast to AUDIO_DUAL_MONO_MODE without a range check, so the sender
                // chooses the enum value by its number.
                MediaPlayer.SetAudioDualMonoMode((AUDIO_DUAL_MONO_MODE)value);
            }
        }
        void OnSetAudioTrackMode(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                int audioTrackIndex = (int)msg.Data;
                MediaPlayer.SelectAudioTrack(audioTrackIndex);
            }
        }

        void OnPauseMediaPlayer(IMessage msg)
        {
            if(MediaPlayer != null)
            {
                MediaPlayer.Pause();
            }
        }
        void OnResumeMediaPlayer(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                MediaPlayer.Resume();
            }
        }
        void OnStopMediaPlayer(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                // Passes true so the stop is broadcast to others; the stop itself still requires
                // the local share record to be of media player type.
                DealStopMediaPlayer(true);
            }
        }

        /// <summary>
        /// Raw JSON play parameters, kept across the audience-to-broadcaster switch so the replayed
        /// request can reuse them, and cleared once opened or on stop.
        /// </summary>
        string mediaPlayerParams = "";
        void OnPlayMediaPlayer(IMessage msg)
        {
            mediaPlayerParams = (string)msg.Data;
            // An audience member cannot publish, so the request is parked: the flag and the stored
            // parameters let OnClientRoleChanged resend PlayMediaPlayer after the role change.
            if(AgoraVoiceController.nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
            {//观众
                bWaitForBroadcastToShare = true;
                AgoraVoiceController.UpdateClientRole(true);
                Debug.Log("媒体视频分享 当前是观众 设置主播模式");
            }
            else
            {//主播
                bWaitForBroadcastToShare = false;
                InitMediaPlayer();
                if (MediaPlayer != null)
                {
                    // Expects a JSON object with url and loop keys; loop goes through ToString and
                    // int.Parse, so both 3 and "3" give a loop count of 3, while a non-numeric
                    // value throws FormatException.
                    JsonData jb = JsonMapper.ToObject(mediaPlayerParams);
                    string url = jb["url"].ToString();
                    int loop = int.Parse(jb["loop"].ToString());
                    MediaPlayer.SetLoopCount(loop);
                    // Open only starts loading from position 0; playback and the share broadcast
                    // begin later in DelayPlayMedia, when the handler reports that opening has
                    // completed.
                    MediaPlayer.Open(url, 0);
                }
                mediaPlayerParams = "";
            }
                
        }
        /// <summary>
        /// Called from MediaPlayerHandler on PLAYER_STATE_OPEN_COMPLETED; starts playback first,
        /// then registers and announces the share.
        /// </summary>
        public void DelayPlayMedia()
        {
            MediaPlayer.Play();
            DealStartMediaPlayer();
        }



        void OnAdjustMediaLocalVol(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                int value = (int)msg.Data;
                MediaPlayer.AdjustPlayoutVolume(value);
            }
        }
        void OnAdjustMediaRemoteVol(IMessage msg)
        {
            if (MediaPlayer != null)
            {
                int value = (int)msg.Data;
                MediaPlayer.AdjustPublishSignalVolume(value);
            }
        }
        /// <summary>
        /// Returns 0 while no player exists; otherwise returns the player's id cast to uint.
        /// </summary>
        public static uint GetMediaId()
        {
            uint id = 0;
            if (MediaPlayer != null)
            {
                id = (uint)MediaPlayer.GetId();
            }
            return id;
        }

        /// <summary>
        /// Disposes and clears the static player without calling Stop or DestroyMediaPlayer and
        /// without touching the share record, unlike DealStopMediaPlayer.
        /// </summary>
        public static void MediaPlayerDispose()
        {
            if (MediaPlayer != null)
            {
                MediaPlayer.Dispose();
                MediaPlayer = null;
            }

        }


        public void DealStartMediaPlayer()
        {
            Debug.Log("开始分享媒体文件 " + mStaticThings.I.mAvatarID);

            // Registers the local avatar as sharing type MediaPlayer, sets bWaitForPermission,
            // broadcasts a share-on parameter with an empty exclude list, and enables media player
            // publishing in the channel options.
            AgoraShareController.AddScreenShare(mStaticThings.I.mAvatarID, (int)AgoraShareType.MediaPlayer, mStaticThings.I.nowRoomGMEroomExID, false);
            AgoraShareController.bWaitForPermission = true;
            List<string> ids = new List<string>();
            AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam { bshare = true, type = (int)AgoraShareType.MediaPlayer, sharepanel = "", excludePlayerIds = ids }));
            AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.MediaPlayer, true);
        }

        public void DealStopMediaPlayer(bool broadcast)
        {
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            // Acts only when the engine exists and the local avatar's current share is of media
            // player type; otherwise nothing is reset and any existing player is left as it is.
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && shareData.sharetype == (int)AgoraShareType.MediaPlayer)
            {
                Debug.Log("结束分享媒体文件 " + mStaticThings.I.mAvatarID);
                AgoraShareController.bWaitForPermission = false;
                bWaitForBroadcastToShare = false;
                mediaPlayerParams = "";

                // Stops the player, destroys it through the engine and nulls the field, so the
                // next play request creates a fresh player through InitMediaPlayer.
                if (MediaPlayer != null)
                {
                    MediaPlayer.Stop();
                    AppStartConfig.I.mRtcEngine.DestroyMediaPlayer(MediaPlayer);
                    MediaPlayer = null;
                }

                AgoraShareController.RemoveScreenShare(mStaticThings.I.mAvatarID);
                AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.MediaPlayer, false);
                // OnStopMediaPlayer passes true and OnStopSelfMediaPlayerByOhter passes false, so
                // only the former sends the share-off broadcast.
                if (broadcast)
                {
                    AgoraShareController.BroadcastScreenShare(AgoraShareParam.ParseToString(new AgoraShareParam { bshare = false, type = (int)AgoraShareType.MediaPlayer }));
                }
            }
        }


        void OnStopSelfMediaPlayerByOhter(IMessage msg)
        {
            DealStopMediaPlayer(false);
        }

        public void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole)
        {
            // Compares the connection's local uid as text with the avatar ID, so only the local
            // user's own role changes count.
            if (connection.localUid.ToString() == mStaticThings.I.mAvatarID)
            {//属于自己
                if (newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                {//主播切换成功
                    if (bWaitForBroadcastToShare)
                    {
                        bWaitForBroadcastToShare = false;
                        // Resends the stored parameters through the dispatcher; since the role is
                        // now broadcaster, OnPlayMediaPlayer takes the opening branch.
                        MessageDispatcher.SendMessageData(PlayMediaPlayer, mediaPlayerParams);
                        Debug.Log("媒体视频分享 主播模式回复 开始分享");
                    }
                }
            }
        }

        public override void OnApplicationPause(bool paused)
        {
            ScreenShareData shareData = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            // Pauses and resumes playback with the application only while a media share of the
            // local avatar is active and the player exists.
            if (AppStartConfig.I.mRtcEngine != null && shareData != null && MediaPlayer != null && shareData.sharetype == (int)AgoraShareType.MediaPlayer)
            {
                if (paused)
                {
                    MediaPlayer.Pause();
                }else
                {
                    MediaPlayer.Resume();
                }
            }
        }

        /// <summary>
        /// Serialized by LitJson for the info response; the volume fields come from the player's
        /// volume getters and filelength from GetDuration.
        /// </summary>
        public class MediaPlayerInfo
        {
            public int localvol;
            public int remotevol;
            //媒体文档的长度
            public Int64 filelength;
        }

    }

    /// <summary>
    /// Event observer for the player; only the source-state callback acts, and every other callback
    /// is empty.
    /// </summary>
    public class MediaPlayerHandler : IMediaPlayerSourceObserver
    {
        private AgoraMediaPlayerController playercontroller;
        public MediaPlayerHandler(AgoraMediaPlayerController player)
        {
            playercontroller = player;
        }

        public override void OnPlayerSourceStateChanged(MEDIA_PLAYER_STATE state, MEDIA_PLAYER_ERROR ec)
        {
            // Opening is asynchronous, so playback and the share announcement wait for this state;
            // all other states are ignored, whatever error code ec carries.
            if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_OPEN_COMPLETED)
            {
                playercontroller.DelayPlayMedia();
            }
        }

        public override void OnPlayerEvent(MEDIA_PLAYER_EVENT @event, long elapsedTime, string message)
        {
        }

        public override void OnMetaData(byte[] data, int length)
        {
        }

        public override void OnPlayBufferUpdated(long playCachedBuffer)
        {
        }

        public override void OnPreloadEvent(string src, PLAYER_PRELOAD_EVENT @event)
        {
        }

        public override void OnCompleted()
        {
        }

        public override void OnPlayerInfoUpdated(PlayerUpdatedInfo info)
        {
        }

        public override void OnAudioVolumeIndication(int volume)
        {
        }
    }

}
