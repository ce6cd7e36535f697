/*
 * Shows a receive-only screen share on the whiteboard object through the Agora RTC engine, but
 * only when the room voice type differs from voicemod. Three messages feed a comma-separated share
 * string into InitWhiteScreen: a direct InitWhightBoad message, a new screen media file whose URL
 * text is fetched, and the channel data stored under vr_screenshare. InitWhiteScreen tears down
 * any previous engine, stores the parsed fields in the static fields, builds a new engine and
 * starts a coroutine that joins the channel a moment later. When the user whose uid matches
 * screenid joins, onUserJoined binds a fresh VideoSurface to them, and onClassFinish leaves the
 * channel and hides everything.
 */
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using MELTAVIA.Net;
using Agora.Rtc;
using System.Collections.Generic;
using System.Collections;

namespace HotFix_Project
{
    public class AgoraWhightBoardController
    {
        /// <summary>
        /// Voice type value for which every handler and InitWhiteScreen return at once; screen
        /// sharing runs for any other nowRoomVoiceType.
        /// </summary>
        static string voicemod = "2";
        /// <summary>
        /// These fields hold the last accepted share string. A repeated string can be compared
        /// against them, and join and the event callbacks read them after InitWhiteScreen has
        /// returned.
        /// </summary>
        private static string chanel = "";
        /// <summary>
        /// Uid, as text, of the remote user whose video is shown; onUserJoined and onUserOffline
        /// compare incoming uids against it.
        /// </summary>
        private static string screenid = "";
        private static string appid = "";
        private static string token = "";
        /// <summary>
        /// Playback volume from the fifth field, clamped to 0..100 and applied once the screen
        /// user's video is bound.
        /// </summary>
        private static int scrennvol = 90;
        public static void ScriptStart()
        {
            MessageDispatcher.AddListener("InitWhightBoad", (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }

                InitWhiteScreen(msg.Data as string, msg.Sender as GameObject);
            });

            MessageDispatcher.AddListener(VrDispMessageType.webfilemove.ToString(), (msg) =>
            {
                WsMediaFile tdata = msg.Data as WsMediaFile;
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }

                // Only a new screen file is handled and updates to an existing one are ignored;
                // the text fetched from its URL is used as the share string itself.
                if (tdata.ext == "screen" && !tdata.isupdate)
                {
                    WebRequest.GetTxt(tdata.url, null, res =>
                    {
                        // A failed fetch leaves the current share unchanged.
                        if (res.Error == null)
                        {
                            InitWhiteScreen(res.txt, null);
                        }
                    });
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.initChannelData.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }

                // chdata may be null or lack the key, and in that case nothing is changed.
                ConnectAvatars tData = msg.Data as ConnectAvatars;
                Dictionary<string, string> cdata = tData.chdata;
                if (cdata != null && cdata.ContainsKey("vr_screenshare"))
                {
                    // islog is false here, so restoring a stored state does not post the OFF
                    // notice.
                    InitWhiteScreen(cdata["vr_screenshare"], null, false);
                }
            });
            
            MessageDispatcher.AddListener(VrDispMessageType.onClassFinish.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }

                // Teardown happens only when an engine exists; the whiteboard is hidden and its
                // VideoSurface removed, so a later share starts with a new one.
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.LeaveChannel();
                    AppStartConfig.I.mRtcEngine = null;
                    AppStartConfig.I.ScreenWhiteBoad.SetActive(false);
                    if (AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>())
                    {
                        GameObject.Destroy(AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>());
                    }
                }
            });

        }


        //开启屏幕共享
        private static void InitWhiteScreen(string param, GameObject sender,bool islog=true)
        {
            if (mStaticThings.I.nowRoomVoiceType == voicemod)
            {
                return;
            }

            // The expected form is appid,token,channel,screenUid,volume; for example
            // "a,t,c,123,80" gives appid a, token t, channel c, screenid "123" and volume 80.
            string[] strarr = param.Split(',');
            VRSaveRoomData newdata = new VRSaveRoomData
            {
                sall = false,
                key = "vr_screenshare",
                value = param
            };
            // The raw string is written to room data under vr_screenshare only when the local
            // avatar's sort number is 0. It is written valid or not, so a stored invalid string
            // that later arrives through initChannelData also ends in the OFF branch.
            if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0)
            {
                MessageDispatcher.SendMessage("", WsMessageType.modifyWebRoom.ToString(), newdata);
            }

            // Any other field count, such as an empty string (one field), turns sharing off. The
            // engine leaves the channel and channel is cleared, so the next string can't match the
            // same-session check.
            if (strarr.Length != 5)
            {
                //退出屏幕共享
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.LeaveChannel();
                    AppStartConfig.I.mRtcEngine = null;
                }
                chanel = "";

                
                if (islog)
                {
                    GameManager.Instance.infoController.InfoLog("Screen Format OFF");
                }

                return;
            }

            // The whiteboard stays hidden until onUserJoined binds the screen user's video.
            AppStartConfig.I.ScreenWhiteBoad.SetActive(false);

            // This branch covers the same appid, channel and screen uid as the current session.
            // Even then the engine leaves and is disposed, and a new one is created below either
            // way.
            if (AppStartConfig.I.mRtcEngine != null && strarr[0] + strarr[2] + strarr[3] == appid + chanel + screenid)
            {
                Debug.Log("Engine exists.");
                AppStartConfig.I.mRtcEngine.LeaveChannel();
                AppStartConfig.I.mRtcEngine.Dispose();
            }
            else
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {//关闭请求video资源
                    AppStartConfig.I.mRtcEngine.LeaveChannel();
                    AppStartConfig.I.mRtcEngine.Dispose();
                    AppStartConfig.I.mRtcEngine = null;
                }
            }
            appid = strarr[0];
            token = strarr[1];
            chanel = strarr[2];
            screenid = strarr[3];
            scrennvol = 90;
            int.TryParse(strarr[4],out scrennvol);
            // For example, 150 becomes 100 and -5 becomes 0.
            scrennvol = Mathf.Clamp(scrennvol, 0, 100);


            // The engine uses the shared channel profile from AgoraVoiceController, and the
            // handlers forward only the fields the local callbacks use.
            AppStartConfig.I.mRtcEngine = RtcEngine.CreateAgoraRtcEngine();
            AppStartConfig.I.mRtcEngine.Initialize(new RtcEngineContext(appid, 0, AgoraVoiceController.nowChanelProfile, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT));
            RtcEngineEventHandler handler = new RtcEngineEventHandler();
            handler.EventOnJoinChannelSuccess += (connection, elapsed) => onJoinChannelSuccess(connection.channelId, connection.localUid, elapsed);
            handler.EventOnUserJoined += (connection, uid, elapsed) => onUserJoined(uid, elapsed);
            handler.EventOnUserOffline += (connection, uid, reason) => onUserOffline(uid, reason);
            AppStartConfig.I.mRtcEngine.InitEventHandler(handler);
            // The join runs about 0.1 s later through a coroutine hosted on mStaticThings.
            mStaticThings.I.StartCoroutine(IEWaitJoin());
        }

        private static IEnumerator IEWaitJoin()
        {
            yield return new WaitForSeconds(0.1f);

            join();
        }

        private static void join()
        {
            // The engine may have been cleared during the wait, for example by onClassFinish, and
            // then the join is skipped.
            if (AppStartConfig.I.mRtcEngine == null)
            {
                return;
            }
            // Video is enabled for receiving while local audio and video stay off, so this engine
            // only watches the remote screen.
            AppStartConfig.I.mRtcEngine.EnableVideo();
            AppStartConfig.I.mRtcEngine.EnableLocalAudio(false);
            AppStartConfig.I.mRtcEngine.EnableLocalVideo(false);

            GameManager.Instance.infoController.InfoLog("Connect PC Screen : " + chanel);

            AgoraVoiceController.cmo.clientRoleType.SetValue(AgoraVoiceController.nowroleType);

            // Without an avatar id nothing is joined; the id must parse as an unsigned integer to
            // serve as the local uid.
            if (mStaticThings.I.mAvatarID != "")
            {
                AgoraVoiceController.cmo.clientRoleType.SetValue(AgoraVoiceController.nowroleType);

                // An empty token, or the literal text null, joins with an empty token.
                if (!string.IsNullOrEmpty(token) && token != "null")
                {
                    AppStartConfig.I.mRtcEngine.JoinChannel(token, chanel, 
                        uint.Parse(mStaticThings.I.mAvatarID), AgoraVoiceController.cmo);
                }
                else
                {
                    AppStartConfig.I.mRtcEngine.JoinChannel("", chanel,
                        uint.Parse(mStaticThings.I.mAvatarID), AgoraVoiceController.cmo);
                }
            }
        }

        private static void onJoinChannelSuccess(string channelName, uint uid, int elapsed)
        {
            Debug.Log("JoinChannelSuccessHandler: uid = " + uid);

        }

        private static void onUserJoined(uint uid, int elapsed)
        {
            // Users other than the screen uid are ignored.
            if (uid.ToString() != screenid)
            {
                return;
            }

            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(true);//默认白板方位在大屏幕

            AppStartConfig.I.ScreenWhiteBoad.SetActive(true);
            // The old texture is cleared before the new video is bound.
            AppStartConfig.I.ScreenWhiteBoad.GetComponent<RawImage>().texture = null;

            VideoSurface videoSurface;
            // Any existing VideoSurface is destroyed and a new one added, so the surface is bound
            // to this uid afresh each time the screen user joins.
            if (AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>())
            {
                GameObject.Destroy(AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>());
                videoSurface = AppStartConfig.I.ScreenWhiteBoad.AddComponent<VideoSurface>();
            }
            else
            {
                videoSurface = AppStartConfig.I.ScreenWhiteBoad.AddComponent<VideoSurface>();
            }

            if (videoSurface != null)
            {
                // The surface is bound to the remote uid's primary camera source, then the stored
                // playback volume is applied.
                videoSurface.SetForUser(uid, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                videoSurface.SetEnable(true);

                AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(scrennvol);
            }
        }

        private static void onUserOffline(uint uid, USER_OFFLINE_REASON_TYPE reason)
        {
            // Only the screen user's departure hides the whiteboard; the engine stays in the
            // channel.
            if(uid.ToString() == screenid) {
                AppStartConfig.I.ScreenWhiteBoad.SetActive(false);
            }
        }
    }
}
