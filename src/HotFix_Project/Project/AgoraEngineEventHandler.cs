/*
 * Subscribes static handlers to the Agora engine's event object and routes each callback by
 * channel id: ids that AgoraBroadcastController.IsBroadcastChannel accepts go to the broadcast
 * controller, all others to AgoraVoiceController. Volume, routing and error events skip that test
 * and always reach the voice controller. Device-state and permission events are re-raised through
 * public static actions, so other code can listen without touching the engine. Connection-state
 * changes for the local avatar's uid keep mStaticThings.I.GMEconected current.
 */
using Agora.Rtc;
using HotFix_Project;
using System;
using UnityEngine;
using com.ootii.Messages;
namespace HotFix_Project
{
    public class AgoraEngineEventHandler
    {
        /// <summary>
        /// Arguments are device id, device type and device state, the enums cast to int; the action
        /// is null until someone subscribes.
        /// </summary>
        public static Action<string, int, int> onAudioStateChange;
        public static Action<int> onPermissionError;
        /// <summary>
        /// Uses +=, so calling this twice on the same handler subscribes every method twice and
        /// each event is then handled twice.
        /// </summary>
        public static void InitHandler(RtcEngineEventHandler evhandle)
        {

            evhandle.EventOnJoinChannelSuccess += OnJoinChannelSuccess;
            evhandle.EventOnRejoinChannelSuccess += OnRejoinChannelSuccess;
            evhandle.EventOnUserJoined += OnUserJoined;
            evhandle.EventOnUserOffline += OnUserOffline;
            evhandle.EventOnAudioRoutingChanged += OnAudioRoutingChanged;
            evhandle.EventOnLeaveChannel += OnLeaveChannel;
            evhandle.EventOnTokenPrivilegeWillExpire += OnTokenPrivilegeWillExpire;
            evhandle.EventOnError += OnError;
            evhandle.EventOnAudioVolumeIndication += OnAudioVolumeIndication;
            evhandle.EventOnPermissionError += OnPermissionErrorHandler;
            evhandle.EventOnConnectionStateChanged += OnConnectionStateHandle;
            evhandle.EventOnClientRoleChanged += OnClientRoleChanged;
            evhandle.EventOnAudioDeviceStateChanged += OnAudioDeviceStateChanged;
        }

        #region Event Handle
        public static void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
        {
            if(!AgoraBroadcastController.IsBroadcastChannel(connection.channelId))
                AgoraVoiceController.onJoinChannelSuccess(connection.channelId, connection.localUid, elapsed);
            else
                AgoraBroadcastController.onJoinChannelSuccess(connection.channelId, connection.localUid, elapsed);
        }

        /// <summary>
        /// Rejoins are routed exactly like first joins, so the broadcast audio setup is reapplied
        /// after a reconnect.
        /// </summary>
        public static void OnRejoinChannelSuccess(RtcConnection connection, int elapsed)
        {
            if (!AgoraBroadcastController.IsBroadcastChannel(connection.channelId))
                AgoraVoiceController.onJoinChannelSuccess(connection.channelId, connection.localUid, elapsed);
            else
                AgoraBroadcastController.onJoinChannelSuccess(connection.channelId, connection.localUid, elapsed);
        }

        /// <summary>
        /// Remote join and offline events from broadcast channels are not forwarded anywhere.
        /// </summary>
        public static void OnUserJoined(RtcConnection connection, uint remoteUid, int elapsed)
        {
            if (!AgoraBroadcastController.IsBroadcastChannel(connection.channelId))
            {
                AgoraVoiceController.onUserJoined(remoteUid, elapsed);
            }
        }
        public static void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason)
        {
            if (!AgoraBroadcastController.IsBroadcastChannel(connection.channelId))
            {
                AgoraVoiceController.onUserOffline(remoteUid, reason);
            }
        }

        /// <summary>
        /// The raw routing int is cast straight to AUDIO_ROUTE without range checking.
        /// </summary>
        public static void OnAudioRoutingChanged(int routing)
        {
            AgoraVoiceController.OnaudioRouteChange((AUDIO_ROUTE)routing);
        }
        public static void OnLeaveChannel(RtcConnection connection, RtcStats stats)
        {
            if(!AgoraBroadcastController.IsBroadcastChannel(connection.channelId))
                AgoraVoiceController.OnLeaveChannel(stats);
            else
                AgoraBroadcastController.onLeaveChannel(connection.channelId, stats);
        }

        /// <summary>
        /// Volume reports from every connection, broadcast included, go to the voice controller.
        /// </summary>
        public static void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber, int totalVolume)
        {
            AgoraVoiceController.OnAudioVolumeIndication(speakers, (int)speakerNumber, totalVolume);
        }

        public static void OnTokenPrivilegeWillExpire(RtcConnection connection, string token)
        {
            if (!AgoraBroadcastController.IsBroadcastChannel(connection.channelId))
            {
                AgoraVoiceController.ChannelOnTokenPrivilegeWillExpireHandler(connection.channelId, token);
            }
            else
            {
                AgoraBroadcastController.ChannelOnTokenPrivilegeWillExpire(connection.channelId, token);
            }
        }

        public static void OnError(int err, string msg)
        {
            AgoraVoiceController.OnSDKError(err, msg);
        }

        public static void OnAudioDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType, MEDIA_DEVICE_STATE_TYPE deviceState)
        {
            onAudioStateChange?.Invoke(deviceId, (int)deviceType, (int)deviceState);
        }
        public static void OnPermissionErrorHandler(PERMISSION_TYPE permissionType)
        {
            onPermissionError?.Invoke((int)permissionType);
        }

        /// <summary>
        /// Role changes go to the voice controller and then to each share or player controller
        /// whose Instance is currently non-null.
        /// </summary>
        public static void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole)
        {
            AgoraVoiceController.OnClientRoleChanged(connection, oldRole, newRole);
            if (AgoraSharePCScreenController.Instance != null)
            {
                AgoraSharePCScreenController.Instance.OnClientRoleChanged(connection, oldRole, newRole);
            }

            if (AgoraShareCameraController.Instance != null)
            {
                AgoraShareCameraController.Instance.OnClientRoleChanged(connection, oldRole, newRole);
            }

            if (AgoraSharePhoneControllerScreen.Instance !=null)
            {
                AgoraSharePhoneControllerScreen.Instance.OnClientRoleChanged(connection, oldRole, newRole);
            }
            if (AgoraMediaPlayerController.Instance != null)
            {
                AgoraMediaPlayerController.Instance.OnClientRoleChanged(connection, oldRole, newRole);
            }
        }

        public static void OnConnectionStateHandle(RtcConnection connection, CONNECTION_STATE_TYPE state, CONNECTION_CHANGED_REASON_TYPE reason)
        {
            Debug.Log("OnConnectionState uid = " + connection.localUid + " channelid = " + connection.channelId + " state = " + state.ToString() + " reason = " + reason.ToString());
            // Only the connection whose local uid string equals mAvatarID updates the flag. Any
            // reason other than join or rejoin success, for example
            // CONNECTION_CHANGED_INTERRUPTED, sets it to false.
            if(connection.localUid.ToString() == mStaticThings.I.mAvatarID)
            {
                if(reason == CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_JOIN_SUCCESS ||
                    reason == CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_REJOIN_SUCCESS)
                {
                    mStaticThings.I.GMEconected = true;
                }
                else
                {
                    mStaticThings.I.GMEconected = false;
                }
            }
        }
        #endregion
    }
}
