/*
 * Manages a second Agora connection used for broadcasting, kept apart from the ordinary voice
 * channel. Message-bus events trigger joins and leaves. The requested channel string carries
 * subscribe and publish flags, and tokens are fetched through a coroutine, then cached per app id
 * and channel for 10 seconds. One static ChannelParam, broadcastChannel, holds the current
 * connection and is shared by the mute helpers, the SDK callbacks routed from
 * AgoraEngineEventHandler, and the server-save routine. While publishing, the joined channel is
 * stored in server space data, so after room init the stored value is requested and RecieveGetData
 * rejoins it as an audio-only listener.
 */
using Agora.Rtc;
using HotFix_Project;
using com.ootii.Messages;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project
{
    public class AgoraBroadcastController : HFGenerateBase
    {
        /// <summary>
        /// Holds everything needed to rebuild the same RtcConnection for leaving and rejoining.
        /// bleavechannel records whether LeaveChannel was the last call, and the mute helpers
        /// refuse to act while it is true.
        /// </summary>
        public class ChannelParam
        {
            public IRtcEngineEx channel;
            public uint uid;
            public ChannelMediaOptions options;
            public string channelid;
            public bool bleavechannel;
            public string token;
            public bool bpublisher;

            public void JoinChannel()
            {
                bleavechannel = false;
                channel.JoinChannelEx(token, new RtcConnection(channelid, uid), options);
            }

            public void LeaveChannel()
            {
                bleavechannel = true;
                channel.LeaveChannelEx(new RtcConnection(channelid, uid));
            }
        }
        /// <summary>
        /// A plain substring test, so any channel id that contains BroadcastChannelId anywhere (by
        /// default "RADIO"), such as "room7_RADIO", is treated as broadcast. The event handler
        /// relies on this to route every callback.
        /// </summary>
        public static bool IsBroadcastChannel(string channelid)
        {
            return channelid.Contains(BroadcastChannelId);
        }

        /// <summary>
        /// Wires bus messages to this controller: start/end messages join or leave, closing the
        /// voice model leaves, and room init asks the server for the saved channel, whose reply is
        /// handled by RecieveGetData.
        /// </summary>
        public static void AddEventListener()
        {
            MessageDispatcher.AddListener("StartBroadcastVoice", (IMessage msg) =>
             {
                 // msg.Data must be the encoded channel string that JoinBroadcastChannel parses.
                 string channelid = (string)msg.Data;
                 if (AppStartConfig.I.mRtcEngine != null)
                 {
                     JoinBroadcastChannel(channelid);
                 }
             }, true);

            MessageDispatcher.AddListener("EndBroadcastVoice", (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    LeaveBroadcastChannel(true);
                }
            });

            MessageDispatcher.AddListener(VRVoiceModelEventType.WorkRoomElectReq.ToString(), (IMessage msg) =>
            {
                bool bminisize = (bool)msg.Data;

            });

            MessageDispatcher.AddListener(VRVoiceModelEventType.Close.ToString(), (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    LeaveBroadcastChannel(false);
                }
            });

            MessageDispatcher.AddListener(VRVoiceModelEventType.WorkRoomElectReq.ToString(), (IMessage msg) =>
            {
                
            });

            //记录频道状态
            MessageDispatcher.AddListener(VrDispMessageType.InitRoom.ToString(), (IMessage msg) =>
            {
                // Only the key is set, so this asks for the stored value rather than writing one;
                // the reply comes back as GetServerSpaceDataRsp.
                VRSaveRoomData roomdata = new VRSaveRoomData()
                {
                    key = BroadcastSaveDataChannelID,
                };
                MessageDispatcher.SendMessageData(WsMessageType.GetServerSpaceDataReq.ToString(), roomdata);
            });

            MessageDispatcher.AddListener(WsMessageType.GetServerSpaceDataRsp.ToString(), RecieveGetData);
        }

        static string BroadcastSaveDataChannelID = "BroadcastSaveDataChannelID";

        /// <summary>
        /// Input format is
        /// "&lt;channel&gt;_&lt;subVoice&gt;_&lt;subVideo&gt;_&lt;publisher&gt;_&lt;screenshare&gt;",
        /// each flag an integer where &gt;0 means on. Missing trailing fields default to subscribe
        /// voice, no video, publisher, no screen share. For example, "RADIO_1_0_0" gives channelstr
        /// "RADIO", audio subscribed, no video, audience role and no screen share. A non-numeric
        /// flag makes int.Parse throw.
        /// </summary>
        public static void JoinBroadcastChannel(string channelid)
        {
            if (AppStartConfig.I.mRtcEngine == null)
            {
                return;
            }

            string[] channelparam = channelid.Split('_');
            string channelstr = channelparam[0];
            bool bsubVoice = true;
            bool bsubVideo = false;
            bool bpublisher = true;
            bool bscreenshare = false;
            if (channelparam.Length > 1)
            {
                bsubVoice = int.Parse(channelparam[1]) > 0;
            }
            if (channelparam.Length > 2)
            {
                bsubVideo = int.Parse(channelparam[2]) > 0;
            }
            if (channelparam.Length > 3)
            {
                bpublisher = int.Parse(channelparam[3]) > 0;
            }
            if (channelparam.Length > 4)
            {
                bscreenshare = int.Parse(channelparam[4]) > 0;
            }
            if (bpublisher)
            {
                MessageDispatcher.SendMessageData(VRVoiceModelEventType.Mic.ToString(), true);
            }
            if (broadcastChannel != null)
            {
                // An existing connection is discarded entirely when the room, app id or publisher
                // role differs from the previous join. Otherwise it is kept and rejoined below
                // with the new options.
                if (newchannelid != mStaticThings.I.nowRoomGMEroomID +"_" + channelstr
                    || newappid != mStaticThings.I.nowRoomGMEappID || bpublisher != broadcastChannel.bpublisher)
                {
                    AppStartConfig.I.mRtcEngine.LeaveChannel();
                    broadcastChannel = null;
                }
            }
            // Updated only after the comparison above, so that comparison always sees the values
            // from the previous join.
            newappid = mStaticThings.I.nowRoomGMEappID;
            newchannelid = mStaticThings.I.nowRoomGMEroomID + "_" + channelstr;
            ChannelMediaOptions ChanelOption = new ChannelMediaOptions();
            ChanelOption.autoSubscribeAudio.SetValue(bsubVoice);
            ChanelOption.autoSubscribeVideo.SetValue(bsubVideo);
            ChanelOption.publishMicrophoneTrack.SetValue(bpublisher);
            ChanelOption.publishScreenCaptureVideo.SetValue(bscreenshare);
            // The one screen-share flag drives both screen-capture and camera-track publishing.
            ChanelOption.publishCameraTrack.SetValue(bscreenshare);
            if (bpublisher)
                ChanelOption.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            else
                ChanelOption.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);

            IRtcEngineEx channel;
            // When reusing, the old connection is left first, which sets bleavechannel, and its
            // options are replaced before rejoining. broadcastChannel is only replaced after a
            // successful join, so a failed join leaves this updated object in place.
            if (broadcastChannel != null)
            {
                broadcastChannel.LeaveChannel();
                broadcastChannel.options = ChanelOption;
                broadcastChannel.bpublisher = bpublisher;
                channel = broadcastChannel.channel;
            }
            else
            {
                channel = (IRtcEngineEx)AppStartConfig.I.mRtcEngine;
            }
            // mAvatarID must be a decimal string within uint range or Parse throws; the same uid
            // is used for every connection built here.
            uint uid = uint.Parse(mStaticThings.I.mAvatarID);

            // Cancels any token fetch still pending from an earlier call before a new one may
            // start.
            if (getVoiceTokenCorou != null)
            {
                GameManager.Instance.StopCoroutine(getVoiceTokenCorou);
                getVoiceTokenCorou = null;
            }
            // The literal string "null" as app key selects tokenless mode, handled in the else
            // branch with an empty token.
            if (mStaticThings.I.nowRoomGMEappKey != "null")
            {
                // Cached tokens are keyed by app id + full channel id and reused only within 10
                // seconds of storage. For example, a token stored at realtimeSinceStartup 100.0 is
                // reused up to 109.99, and from 110 a fresh one is fetched. ContainsKey is checked
                // first because the tokentimedic indexer would throw on a missing key.
                if (tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID+newchannelid) && Time.realtimeSinceStartup - tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid] < 10)
                {
                    BroadcatToken = tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid];
                    int jn_ret = channel.JoinChannelEx(BroadcatToken, new RtcConnection(newchannelid, uid), ChanelOption);
                    UnityEngine.Debug.Log("广播 CacheToken 加入 channelid = " + newchannelid + " ret = " + jn_ret);
                    if (jn_ret == 0)
                    {
                        broadcastChannel = new ChannelParam
                        {
                            channel = channel,
                            uid = uid,
                            options = ChanelOption,
                            bleavechannel = false,
                            channelid = newchannelid,
                            token = BroadcatToken,
                            bpublisher = bpublisher,
                        };
                    }
                }
                else
                {
                    // The callback runs later. It captures channel, uid and ChanelOption, but
                    // newchannelid is a static field, so it reads whatever value that field holds
                    // when the callback runs.
                    getVoiceTokenCorou = AppStartConfig.I.GetRoomToken(newchannelid, (string rtk) =>
                    {
                        BroadcatToken = rtk;
                        int jn_ret = channel.JoinChannelEx(BroadcatToken, new RtcConnection(newchannelid, uid), ChanelOption);
                        UnityEngine.Debug.Log("广播 Token 加入 channelid = " + newchannelid + " ret = " + jn_ret);
                        if (jn_ret == 0)
                        {
                            broadcastChannel = new ChannelParam
                            {
                                channel = channel,
                                uid = uid,
                                options = ChanelOption,
                                bleavechannel = false,
                                channelid = newchannelid,
                                token = BroadcatToken,
                                bpublisher = bpublisher,
                            };
                            // Both dictionaries are written together and only after a successful
                            // join, keeping their keys in step.
                            if (tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid))
                            {
                                tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid] = BroadcatToken;
                                tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid] = Time.realtimeSinceStartup;
                            }
                            else
                            {
                                tokendic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, BroadcatToken);
                                tokentimedic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, Time.realtimeSinceStartup);
                            }
                            SaveBroadcastChannelToServer(newchannelid);
                        }
                    });
                }
            }
            else
            {
                BroadcatToken = "";
                int jn_ret = channel.JoinChannelEx(BroadcatToken, new RtcConnection(newchannelid, uid), ChanelOption);
                UnityEngine.Debug.Log("广播 创建新频道并加入 channelid = " + newchannelid + " ret = " + jn_ret);
                if (jn_ret == 0)
                {
                    broadcastChannel = new ChannelParam
                    {
                        channel = channel,
                        uid = uid,
                        options = ChanelOption,
                        bleavechannel = false,
                        channelid = newchannelid,
                        token = "",
                        bpublisher = bpublisher,
                    };
                }
            }
            // SaveBroadcastChannelToServer writes only when broadcastChannel is set and publishing
            // the microphone, so whether this call stores anything depends on which branch above
            // ran.
            SaveBroadcastChannelToServer(newchannelid);
        }

        /// <summary>
        /// Clears the server record before leaving. The ChannelParam object is kept with
        /// bleavechannel set, so a later join can reuse it.
        /// </summary>
        public static void LeaveBroadcastChannel(bool reconnectnormal)
        {
            if (broadcastChannel != null)
            {
                SaveBroadcastChannelToServer("", true);
                broadcastChannel.LeaveChannel();
            }
        }

        /// <summary>
        /// Called for both first joins and rejoins. isInBroadCastChanel is set for any broadcast
        /// channel, but speaker, mic and the KTV preset with reverb room size 50 are applied only
        /// when the name matches the current connection and it publishes the microphone;
        /// onLeaveChannel undoes the effects.
        /// </summary>
        public static void onJoinChannelSuccess(string channelName, uint uid, int elapsed)
        {
            UnityEngine.Debug.Log("加入广播频道成功 channelname = " + channelName);
            isInBroadCastChanel = true;
            if(broadcastChannel != null && broadcastChannel.channel!= null && broadcastChannel.channelid == channelName && broadcastChannel.options.publishMicrophoneTrack.GetValue())
            {
                GME.I.SpeakEnabled = true;
                AgoraVoiceController.setspekstatus();
                GME.I.MicEnabled = true;
                AgoraVoiceController.Setmikstatus();
                AppStartConfig.I.mRtcEngine.SetAudioEffectPreset(AUDIO_EFFECT_PRESET.ROOM_ACOUSTICS_KTV);
                AppStartConfig.I.mRtcEngine.SetLocalVoiceReverb(AUDIO_REVERB_TYPE.AUDIO_REVERB_ROOM_SIZE, 50);
            }
        }

        /// <summary>
        /// Returns the SDK result (0 on success), or -1 when there is no connection. The client
        /// role always follows the publish flag: publishing means broadcaster, otherwise audience.
        /// </summary>
        public static int UpdateChannelMediaOption(bool publish, bool subscribe)
        {
            int updateRes = -1;
            if (broadcastChannel != null && broadcastChannel.channel != null)
            {
                UnityEngine.Debug.Log("UpdateChannelMediaOption bpublish " + publish + " bsubscribe " + subscribe);
                broadcastChannel.options.publishMicrophoneTrack.SetValue(publish);
                broadcastChannel.options.autoSubscribeAudio.SetValue(subscribe);
                if (broadcastChannel.options.publishMicrophoneTrack.GetValue())
                    broadcastChannel.options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                else
                    broadcastChannel.options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
                updateRes = broadcastChannel.channel.UpdateChannelMediaOptionsEx(broadcastChannel.options, new RtcConnection(broadcastChannel.channelid, broadcastChannel.uid));
            }
            return updateRes;
        }

        public static string BroadcatToken = "";

        public static Dictionary<string, string> tokendic = new Dictionary<string, string>();
        public static Dictionary<string, float> tokentimedic = new Dictionary<string, float>();
        public static string BroadcastChannelId = "RADIO"; //广播频道，用于广播或者大屏幕
        private static bool isInBroadCastChanel = false;
        private static Coroutine getVoiceTokenCorou = null;

        /// <summary>
        /// Ignored when not in a broadcast channel or in tokenless mode. The new token is fetched
        /// for newchannelid rather than the channelId argument, then applied with RenewToken and
        /// cached only if renewal returns 0.
        /// </summary>
        public static void ChannelOnTokenPrivilegeWillExpire(string channelId, string token)
        {
            if (!isInBroadCastChanel || mStaticThings.I.nowRoomGMEappKey == "null")
                return;
            AppStartConfig.I.GetRoomToken(newchannelid, (string rtk) =>
            {
                BroadcatToken = rtk;
                // broadcastChannel is dereferenced without a check, so this relies on a connection
                // object existing by the time the token arrives.
                if (broadcastChannel.channel.RenewToken(BroadcatToken) == 0)
                {
                    Debug.Log("BroadCastToken refreshed");
                    broadcastChannel.token = BroadcatToken;
                    if (tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid))
                    {
                        tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid] = BroadcatToken;
                        tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid] = Time.realtimeSinceStartup;
                    }
                    else
                    {
                        tokendic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, BroadcatToken);
                        tokentimedic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, Time.realtimeSinceStartup);
                    }
                }
            });
        }

        public static void onUserJoinedChannel(string channelId, uint uid, int elapsed)
        {
        }

        public static void onUserOffLineChannel(string channelId, uint uid, USER_OFFLINE_REASON_TYPE reason)
        {
        }

        /// <summary>
        /// Only the matching current connection restores effects (publishers only) and sends the
        /// inverted MicEnabled to the mic model. isInBroadCastChanel is cleared for any broadcast
        /// leave.
        /// </summary>
        public static void onLeaveChannel(string channelId, RtcStats rtcStats)
        {
            if (broadcastChannel != null && broadcastChannel.channel != null && broadcastChannel.channelid == channelId)
            {
                if (broadcastChannel.bpublisher)
                {
                    AppStartConfig.I.mRtcEngine.SetAudioEffectPreset(AUDIO_EFFECT_PRESET.AUDIO_EFFECT_OFF);
                    AppStartConfig.I.mRtcEngine.SetLocalVoiceReverb(AUDIO_REVERB_TYPE.AUDIO_REVERB_ROOM_SIZE, 0);
                }
                MessageDispatcher.SendMessageData(VRVoiceModelEventType.Mic.ToString(), !GME.I.MicEnabled);
            }
            isInBroadCastChanel = false;
        }

        #region 大屏静音
        /// <summary>
        /// Acts only for a joined publisher. It flips publishing while keeping the current
        /// subscribe flag, so muting also switches the role to audience, and returns true only when
        /// the SDK returns 0.
        /// </summary>
        public static bool MuteLocalAudioStream(bool mute)
        {
            bool res = false;
            if(broadcastChannel != null)
            {
                UnityEngine.Debug.Log("MuteLocalAudioStream leavechannel = "+broadcastChannel.bleavechannel + " bpublisher = " + broadcastChannel.bpublisher);
            }
            if (broadcastChannel != null && !broadcastChannel.bleavechannel && broadcastChannel.bpublisher)
                res = (UpdateChannelMediaOption(!mute, broadcastChannel.options.autoSubscribeAudio.GetValue()) == 0);
            return res;
        }

        /// <summary>
        /// Keeps the current publish flag and passes mute through unchanged as the subscribe
        /// argument of UpdateChannelMediaOption; it returns true only on an SDK result of 0.
        /// </summary>
        public static bool MuteAllRemoteAudioStreams(bool mute)
        {
            bool res = false;
            if (broadcastChannel != null && !broadcastChannel.bleavechannel)
            {
                res = UpdateChannelMediaOption(broadcastChannel.options.publishMicrophoneTrack.GetValue(), mute) == 0;
            }
            return res;
        }
        #endregion

        #region ClientRoleBroadcaster权限通话
        /// <summary>
        /// Null until the first successful join; afterwards it is set to null only when the join
        /// parameters change.
        /// </summary>
        private static ChannelParam broadcastChannel;
        /// <summary>
        /// Full id "&lt;roomID&gt;_&lt;channelstr&gt;" of the most recent join request, also used
        /// for token renewal and cache keys.
        /// </summary>
        public static string newchannelid;
        public static string newappid;
        #endregion

        #region 服务器频道状态记录
        /// <summary>
        /// Only a connection publishing the microphone writes the record. The value is the full
        /// channel id, or "" with isclear set when leaving.
        /// </summary>
        private static void SaveBroadcastChannelToServer(string channelid,bool bclear = false)
        {
            if(broadcastChannel != null && broadcastChannel.options.publishMicrophoneTrack.GetValue())
            {
                VRSaveRoomData roomdata = new VRSaveRoomData()
                {
                    sall = false,
                    key = BroadcastSaveDataChannelID,
                    value = channelid,
                    isclear = bclear
                };
                MessageDispatcher.SendMessage("", WsMessageType.SetServerSpaceDataReq.ToString(), roomdata);
            }
        }

        /// <summary>
        /// Expects a Dictionary&lt;string,string&gt; and uses only the first non-empty entry under
        /// the save key. The value must split into exactly two parts whose first equals the current
        /// room id. For example, "room7_RADIO" in room7 becomes
        /// JoinBroadcastChannel("RADIO_1_0_0_0"), an audio-subscribed audience join; a room id
        /// containing "_" never matches.
        /// </summary>
        private static void RecieveGetData(IMessage msg)
        {
            Dictionary<string, string> dicmsg = msg.Data as Dictionary<string, string>;
            foreach (var item in dicmsg)
            {
                if (item.Key == BroadcastSaveDataChannelID && item.Value != "")
                {
                    string[] roomchannel = item.Value.Split('_');
                    if(roomchannel.Length == 2 && roomchannel[0] == mStaticThings.I.nowRoomGMEroomID)
                    {
                        JoinBroadcastChannel(roomchannel[1] + "_1_0_0_0");
                    }
                    break;
                }
            }
        }

        #endregion
    }
}
