// Stand-in for the Agora RTC SDK for Unity (Agora.Rtc): a plain engine. It records each call as "Name(arg, ...)",
// keeps what is set through it (channel, uid, role, token, options) and raises, on the next frame, the callbacks the
// code waits for: connection state and join success, leave, client role changed, media player open; a remote user
// joining or leaving and the token nearing expiry are raised when a test says so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Agora.Rtc
{
    /// <summary>
    /// Imitates the Agora RTC engine: each call is added as text to Calls and returns 0, and the
    /// values set through it are kept in public fields. The callbacks the SDK would raise are
    /// queued by Later with the current frame. RtcEngine's frame hook runs them once
    /// Engine.frameCount has passed that frame, so they fire on the next frame, on the handler held
    /// when the call was made. The reset hook clears the last engine, the player ids and the queue.
    /// </summary>
    public abstract class IRtcEngine
    {
        /// <summary>Every call that reached the engine, "Name(arg, ...)", oldest first.</summary>
        public readonly List<string> Calls = new List<string>();
        public RtcEngineEventHandler handler;
        public RtcEngineContext context;
        /// <summary>The main channel's media options, as last joined or updated with.</summary>
        public ChannelMediaOptions options;
        public string channelId, token;
        public uint uid;
        public CLIENT_ROLE_TYPE role = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
        public bool speakerphone, disposed;
        public readonly Dictionary<string, ChannelMediaOptions> exChannels = new Dictionary<string, ChannelMediaOptions>();

        protected int Call(object[] args, [CallerMemberName] string name = "")
        {
            Calls.Add(name + "(" + string.Join(", ", args.Select(a => a is string s ? "\"" + s + "\"" : a is null ? "null" : a.ToString())) + ")");
            // Every call returns 0 in this stub, unlike the Agora SDK, which returns a negative
            // error code when a call fails.
            return 0;
        }
        /// <summary>Whether a call with this text reached the engine.</summary>
        public bool Called(string call) => Calls.Contains(call);
        RtcConnection Main => new RtcConnection(channelId, uid);
        protected void Later(Action<RtcEngineEventHandler> raise) { var h = handler; RtcEngine.Later(() => { if (h != null) raise(h); }); }

        /// <summary>
        /// The app id is not checked here, while the SDK's Initialize fails on an invalid one.
        /// </summary>
        public int Initialize(RtcEngineContext context) { this.context = context; return Call(new object[] { context.appId }); }
        public int InitEventHandler(RtcEngineEventHandler handler) { this.handler = handler; return Call(new object[] { handler }); }
        public void Dispose() { disposed = true; Call(new object[0]); }
        public int JoinChannel(string token, string channelId, uint uid, ChannelMediaOptions options)
        {
            this.token = token; this.channelId = channelId; this.uid = uid; this.options = options;
            if (options.clientRoleType.HasValue()) role = options.clientRoleType.GetValue();
            var con = Main;
            // Joining always succeeds here, with no token or network check, whereas the SDK can
            // report a failed connection or a rejected token.
            Later(h => { h.EventOnConnectionStateChanged?.Invoke(con, CONNECTION_STATE_TYPE.CONNECTION_STATE_CONNECTED, CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_JOIN_SUCCESS); h.EventOnJoinChannelSuccess?.Invoke(con, 0); });
            return Call(new object[] { token, channelId, uid });
        }
        public int LeaveChannel()
        {
            if (channelId != null)
            {
                var con = Main;
                Later(h => { h.EventOnLeaveChannel?.Invoke(con, new RtcStats()); h.EventOnConnectionStateChanged?.Invoke(con, CONNECTION_STATE_TYPE.CONNECTION_STATE_DISCONNECTED, CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_LEAVE_CHANNEL); });
                channelId = null;
            }
            return Call(new object[0]);
        }
        public int RenewToken(string token) { this.token = token; return Call(new object[] { token }); }
        public int SetClientRole(CLIENT_ROLE_TYPE newRole)
        {
            var old = role; role = newRole;
            if (old != newRole && channelId != null) { var con = Main; Later(h => h.EventOnClientRoleChanged?.Invoke(con, old, newRole)); }
            return Call(new object[] { newRole });
        }
        public int UpdateChannelMediaOptions(ChannelMediaOptions options)
        {
            this.options = options;
            if (options.clientRoleType.HasValue()) SetClientRole(options.clientRoleType.GetValue());
            return Call(new object[] { options });
        }
        public int SetChannelProfile(CHANNEL_PROFILE_TYPE profile) => Call(new object[] { profile });
        public int SetAudioProfile(AUDIO_PROFILE_TYPE profile, AUDIO_SCENARIO_TYPE scenario) => Call(new object[] { profile, scenario });
        public int SetRecordingAudioFrameParameters(int sampleRate, int channel, RAW_AUDIO_FRAME_OP_MODE_TYPE mode, int samplesPerCall) => Call(new object[] { sampleRate, channel, mode, samplesPerCall });
        public int EnableAudioVolumeIndication(int interval, int smooth, bool reportVad) => Call(new object[] { interval, smooth, reportVad });
        public int EnableSoundPositionIndication(bool enabled) => Call(new object[] { enabled });
        public bool IsSpeakerphoneEnabled() => speakerphone;
        public int SetEnableSpeakerphone(bool speakerOn) { speakerphone = speakerOn; return Call(new object[] { speakerOn }); }
        public int SetDefaultAudioRouteToSpeakerphone(bool speakerOn) => Call(new object[] { speakerOn });
        public int SetParameters(string parameters) => Call(new object[] { parameters });
        public int StartAudioMixing(string filePath, bool loopback, int cycle, int startPos) => Call(new object[] { filePath, loopback, cycle, startPos });
        public int PauseAudioMixing() => Call(new object[0]);
        public int ResumeAudioMixing() => Call(new object[0]);
        public int StopAudioMixing() => Call(new object[0]);
        public int mixingVolume = 100;
        public int GetAudioMixingPlayoutVolume() => mixingVolume;
        public int AdjustAudioMixingVolume(int volume) { mixingVolume = volume; return Call(new object[] { volume }); }
        public int SetAudioMixingPosition(int pos) => Call(new object[] { pos });
        public int SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE mode) => Call(new object[] { mode });
        public int SetLocalVoiceReverb(AUDIO_REVERB_TYPE reverbKey, int value) => Call(new object[] { reverbKey, value });
        public int SetAudioEffectPreset(AUDIO_EFFECT_PRESET preset) => Call(new object[] { preset });
        public int MuteAllRemoteAudioStreams(bool mute) => Call(new object[] { mute });
        public int MuteRemoteAudioStream(uint uid, bool mute) => Call(new object[] { uid, mute });
        public int MuteRemoteVideoStream(uint uid, bool mute) => Call(new object[] { uid, mute });
        public int MuteLocalAudioStream(bool mute) => Call(new object[] { mute });
        public int MuteLocalVideoStream(bool mute) => Call(new object[] { mute });
        public int EnableLocalAudio(bool enabled) => Call(new object[] { enabled });
        public int EnableLocalVideo(bool enabled) => Call(new object[] { enabled });
        public int EnableVideo() => Call(new object[0]);
        public int DisableVideo() => Call(new object[0]);
        public int AdjustRecordingSignalVolume(int volume) => Call(new object[] { volume });
        public int AdjustPlaybackSignalVolume(int volume) => Call(new object[] { volume });
        public int SetRemoteVoicePosition(uint uid, double pan, double gain) => Call(new object[] { uid, pan, gain });
        public IAudioDeviceManager GetAudioDeviceManager() => new IAudioDeviceManager { engine = this };
        public IVideoDeviceManager GetVideoDeviceManager() => new IVideoDeviceManager { engine = this };
        public int SetExternalVideoSource(bool enabled, bool useTexture, EXTERNAL_VIDEO_SOURCE_TYPE sourceType, SenderOptions options) => Call(new object[] { enabled, useTexture, sourceType });
        public int StartScreenCapture(ScreenCaptureParameters2 parameters) => Call(new object[] { parameters.videoParams.dimensions.width, parameters.videoParams.dimensions.height, parameters.videoParams.frameRate });
        public int StartScreenCaptureByDisplayId(uint displayId, Rectangle regionRect, ScreenCaptureParameters captureParams) => Call(new object[] { displayId, captureParams.dimensions.width, captureParams.dimensions.height, captureParams.frameRate });
        public int StartScreenCaptureByWindowId(long windowId, Rectangle regionRect, ScreenCaptureParameters captureParams) => Call(new object[] { windowId, captureParams.dimensions.width, captureParams.dimensions.height, captureParams.frameRate });
        public int StopScreenCapture() => Call(new object[0]);
        public int UpdateScreenCaptureParameters(ScreenCaptureParameters parameters) => Call(new object[] { parameters.dimensions.width, parameters.dimensions.height, parameters.frameRate });
        public int SetScreenCaptureContentHint(VIDEO_CONTENT_HINT contentHint) => Call(new object[] { contentHint });
        public int EnableLoopbackRecording(bool enabled, string deviceName) => Call(new object[] { enabled, deviceName });
        public int SetVideoEncoderConfiguration(VideoEncoderConfiguration config) => Call(new object[] { config.dimensions.width, config.dimensions.height, config.frameRate, config.mirrorMode });
        public int SwitchCamera() => Call(new object[0]);
        public IMediaPlayer CreateMediaPlayer() { Call(new object[0]); return new IMediaPlayer { engine = this, id = RtcEngine.nextPlayerId++ }; }
        public int DestroyMediaPlayer(IMediaPlayer player) => Call(new object[] { player.GetId() });

        // IRtcEngineEx: a second connection (the broadcast channel) on the same engine.
        public int JoinChannelEx(string token, RtcConnection connection, ChannelMediaOptions options)
        {
            exChannels[connection.channelId] = options;
            Later(h => h.EventOnJoinChannelSuccess?.Invoke(connection, 0));
            return Call(new object[] { token, connection.channelId, connection.localUid });
        }
        public int LeaveChannelEx(RtcConnection connection)
        {
            if (exChannels.Remove(connection.channelId)) Later(h => h.EventOnLeaveChannel?.Invoke(connection, new RtcStats()));
            return Call(new object[] { connection.channelId, connection.localUid });
        }
        public int UpdateChannelMediaOptionsEx(ChannelMediaOptions options, RtcConnection connection)
        {
            exChannels[connection.channelId] = options;
            return Call(new object[] { connection.channelId, connection.localUid });
        }

        // What other parties do, raised when a test says so.
        public void RemoteUserJoined(uint remoteUid) { var con = Main; Later(h => h.EventOnUserJoined?.Invoke(con, remoteUid, 0)); }
        public void RemoteUserOffline(uint remoteUid) { var con = Main; Later(h => h.EventOnUserOffline?.Invoke(con, remoteUid, USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT)); }
        public void TokenWillExpire() { var con = Main; Later(h => h.EventOnTokenPrivilegeWillExpire?.Invoke(con, token)); }
    }

    public abstract class IRtcEngineEx : IRtcEngine { }

    public sealed class RtcEngine : IRtcEngineEx
    {
        /// <summary>The engine made last (the one the code holds).</summary>
        public static RtcEngine Last { get; private set; }
        internal static int nextPlayerId = 1;
        static readonly List<(int frame, Action raise)> pending = new List<(int, Action)>();
        static RtcEngine()
        {
            Engine.AddResetHook(() => { Last = null; nextPlayerId = 1; pending.Clear(); });
            Engine.AddFrameHook(() =>
            {
                var due = pending.Where(p => p.frame < Engine.frameCount).ToList();
                pending.RemoveAll(due.Contains);
                foreach (var p in due) p.raise();
            });
        }
        internal static void Later(Action raise) => pending.Add((Engine.frameCount, raise));
        public static IRtcEngine CreateAgoraRtcEngine() => Last = new RtcEngine();
    }

    /// <summary>The SDK's event helper: the code adds its handlers to these.</summary>
    public class RtcEngineEventHandler
    {
        public Action<RtcConnection, int> EventOnJoinChannelSuccess, EventOnRejoinChannelSuccess;
        public Action<RtcConnection, uint, int> EventOnUserJoined;
        public Action<RtcConnection, uint, USER_OFFLINE_REASON_TYPE> EventOnUserOffline;
        public Action<int> EventOnAudioRoutingChanged;
        public Action<RtcConnection, RtcStats> EventOnLeaveChannel;
        public Action<RtcConnection, string> EventOnTokenPrivilegeWillExpire;
        public Action<int, string> EventOnError;
        public Action<RtcConnection, AudioVolumeInfo[], uint, int> EventOnAudioVolumeIndication;
        public Action<PERMISSION_TYPE> EventOnPermissionError;
        public Action<RtcConnection, CONNECTION_STATE_TYPE, CONNECTION_CHANGED_REASON_TYPE> EventOnConnectionStateChanged;
        public Action<RtcConnection, CLIENT_ROLE_TYPE, CLIENT_ROLE_TYPE> EventOnClientRoleChanged;
        public Action<string, MEDIA_DEVICE_TYPE, MEDIA_DEVICE_STATE_TYPE> EventOnAudioDeviceStateChanged;
    }

    public class IAudioDeviceManager
    {
        internal IRtcEngine engine;
        /// <summary>
        /// A single fixed device is listed here, where the SDK lists the machine's real devices.
        /// </summary>
        public DeviceInfo[] EnumerateRecordingDevices() => new[] { new DeviceInfo { deviceId = "mic0", deviceName = "Microphone" } };
        public DeviceInfo[] EnumeratePlaybackDevices() => new[] { new DeviceInfo { deviceId = "spk0", deviceName = "Speakers" } };
        public int SetRecordingDevice(string deviceId) { engine.Calls.Add("SetRecordingDevice(\"" + deviceId + "\")"); return 0; }
        public int SetPlaybackDevice(string deviceId) { engine.Calls.Add("SetPlaybackDevice(\"" + deviceId + "\")"); return 0; }
        public int FollowSystemRecordingDevice(bool enable) { engine.Calls.Add("FollowSystemRecordingDevice(" + enable + ")"); return 0; }
        public int GetRecordingDeviceInfo(ref string deviceName, ref string deviceId) { deviceName = "Microphone"; deviceId = "mic0"; return 0; }
    }

    public class IVideoDeviceManager
    {
        internal IRtcEngine engine;
        public DeviceInfo[] EnumerateVideoDevices() => new[] { new DeviceInfo { deviceId = "cam0", deviceName = "Camera" } };
    }

    /// <summary>A media player: Open raises OPEN_COMPLETED on the next frame.</summary>
    public class IMediaPlayer
    {
        internal IRtcEngine engine;
        internal int id;
        IMediaPlayerSourceObserver observer;
        public string url;
        public bool playing;
        public int playoutVolume = 100, publishVolume = 100;
        int Call(object[] args, [CallerMemberName] string name = "")
        {
            engine.Calls.Add("MediaPlayer." + name + "(" + string.Join(", ", args) + ")");
            return 0;
        }
        public int GetId() => id;
        public int InitEventHandler(IMediaPlayerSourceObserver observer) { this.observer = observer; return 0; }
        public int Open(string url, long startPos)
        {
            this.url = url;
            var o = observer;
            // Opening always completes here, whatever the url, whereas the SDK reports a failed
            // open through this same callback with an error code.
            RtcEngine.Later(() => o?.OnPlayerSourceStateChanged(MEDIA_PLAYER_STATE.PLAYER_STATE_OPEN_COMPLETED, MEDIA_PLAYER_ERROR.PLAYER_ERROR_NONE));
            return Call(new object[] { url, startPos });
        }
        public int Play() { playing = true; return Call(new object[0]); }
        public int Pause() { playing = false; return Call(new object[0]); }
        public int Resume() { playing = true; return Call(new object[0]); }
        public int Stop() { playing = false; return Call(new object[0]); }
        public int Seek(long newPos) => Call(new object[] { newPos });
        public int SetLoopCount(int loopCount) => Call(new object[] { loopCount });
        public int SetAudioDualMonoMode(AUDIO_DUAL_MONO_MODE mode) => Call(new object[] { mode });
        public int SelectAudioTrack(int index) => Call(new object[] { index });
        public int AdjustPlayoutVolume(int volume) { playoutVolume = volume; return Call(new object[] { volume }); }
        public int AdjustPublishSignalVolume(int volume) { publishVolume = volume; return Call(new object[] { volume }); }
        public int GetPlayoutVolume(ref int volume) { volume = playoutVolume; return 0; }
        public int GetPublishSignalVolume(ref int volume) { volume = publishVolume; return 0; }
        /// <summary>
        /// The duration is always 0 here, not the opened media's length as in the SDK.
        /// </summary>
        public int GetDuration(ref long duration) { duration = 0; return 0; }
        public void Dispose() { observer = null; Call(new object[0]); }
    }

    public class IMediaPlayerSourceObserver
    {
        public virtual void OnPlayerSourceStateChanged(MEDIA_PLAYER_STATE state, MEDIA_PLAYER_ERROR ec) { }
        public virtual void OnPlayerEvent(MEDIA_PLAYER_EVENT eventCode, long elapsedTime, string message) { }
        public virtual void OnMetaData(byte[] data, int length) { }
        public virtual void OnPlayBufferUpdated(long playCachedBuffer) { }
        public virtual void OnPreloadEvent(string src, PLAYER_PRELOAD_EVENT @event) { }
        public virtual void OnCompleted() { }
        public virtual void OnPlayerInfoUpdated(PlayerUpdatedInfo info) { }
        public virtual void OnAudioVolumeIndication(int volume) { }
    }

    /// <summary>Shows a user's video on its object: given a source and enabled, its RawImage gets a (blank) texture.</summary>
    public class VideoSurface : MonoBehaviour
    {
        public uint uid;
        public string channelId;
        public VIDEO_SOURCE_TYPE sourceType;
        public bool enabledSurface;
        public Action<int, int> OnTextureSizeModify;
        public void SetForUser(uint uid, string channelId, VIDEO_SOURCE_TYPE sourceType)
        {
            this.uid = uid; this.channelId = channelId; this.sourceType = sourceType;
        }
        public void SetEnable(bool enable)
        {
            enabledSurface = enable;
            if (!enable) return;
            var image = GetComponent<UnityEngine.UI.RawImage>();
            // The texture gets no video here, unlike the SDK's surface, which draws the user's
            // frames; its size is always 1920 by 1080.
            image.texture = new Texture2D(1920, 1080);
            RtcEngine.Later(() => { if (this != null) OnTextureSizeModify?.Invoke(1920, 1080); });
        }
    }
}
