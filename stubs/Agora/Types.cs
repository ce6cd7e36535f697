// Stand-in for the Agora RTC SDK's data types, option classes and enums (Agora.Rtc): plain holders of what is set.
namespace Agora.Rtc
{
    /// <summary>An option that is either unset or holds a value.</summary>
    public class Optional<T>
    {
        T value;
        bool has;
        public bool HasValue() => has;
        public T GetValue() => value;
        public void SetValue(T v) { value = v; has = true; }
    }

    /// <summary>
    /// Only these options exist in this stub; the SDK's ChannelMediaOptions offers many more, such
    /// as the token and custom video track publishing.
    /// </summary>
    public class ChannelMediaOptions
    {
        public Optional<bool> autoSubscribeAudio = new Optional<bool>(), autoSubscribeVideo = new Optional<bool>(),
            publishMicrophoneTrack = new Optional<bool>(), publishCameraTrack = new Optional<bool>(),
            publishScreenTrack = new Optional<bool>(), publishScreenCaptureVideo = new Optional<bool>(),
            publishScreenCaptureAudio = new Optional<bool>(), publishCustomAudioTrack = new Optional<bool>(),
            publishMediaPlayerAudioTrack = new Optional<bool>(), publishMediaPlayerVideoTrack = new Optional<bool>();
        public Optional<int> publishMediaPlayerId = new Optional<int>();
        public Optional<CLIENT_ROLE_TYPE> clientRoleType = new Optional<CLIENT_ROLE_TYPE>();
    }

    public class RtcEngineContext
    {
        public string appId;
        public ulong context;
        public CHANNEL_PROFILE_TYPE channelProfile;
        public AUDIO_SCENARIO_TYPE audioScenario;
        public AREA_CODE areaCode;
        public RtcEngineContext(string appId, ulong context, CHANNEL_PROFILE_TYPE channelProfile, AUDIO_SCENARIO_TYPE audioScenario, AREA_CODE areaCode = AREA_CODE.AREA_CODE_GLOB)
        {
            this.appId = appId; this.context = context; this.channelProfile = channelProfile; this.audioScenario = audioScenario; this.areaCode = areaCode;
        }
    }

    public class RtcConnection
    {
        public string channelId;
        public uint localUid;
        public RtcConnection() { }
        public RtcConnection(string channelId, uint localUid) { this.channelId = channelId; this.localUid = localUid; }
    }

    /// <summary>
    /// Empty in this stub, unlike the Agora SDK, whose RtcStats carries call statistics such as
    /// duration, bytes sent and received, and user count.
    /// </summary>
    public class RtcStats { }
    public class AudioVolumeInfo { public uint uid; public uint volume; }
    public class DeviceInfo { public string deviceId, deviceName; }
    /// <summary>
    /// SenderOptions, PlayerUpdatedInfo and ScreenAudioParameters are empty here, while the SDK's
    /// classes hold fields: a sender's codec and target bitrate, a player's ids, and screen audio's
    /// sample rate and channels.
    /// </summary>
    public class SenderOptions { }
    public class PlayerUpdatedInfo { }
    public class ScreenAudioParameters { }
    public class Rectangle { public int x, y, width, height; }

    public class VideoDimensions
    {
        public int width, height;
        public VideoDimensions() { }
        public VideoDimensions(int width, int height) { this.width = width; this.height = height; }
    }

    public class VideoEncoderConfiguration
    {
        public VideoDimensions dimensions = new VideoDimensions();
        public int frameRate;
        public DEGRADATION_PREFERENCE degradationPreference;
        public ORIENTATION_MODE orientationMode;
        public VIDEO_MIRROR_MODE_TYPE mirrorMode;
    }

    public class ScreenCaptureParameters
    {
        public VideoDimensions dimensions = new VideoDimensions();
        public int frameRate, bitrate, excludeWindowCount;
        public long[] excludeWindowList;
        public bool windowFocus, captureMouseCursor;
    }

    public class ScreenVideoParameters { public VideoDimensions dimensions = new VideoDimensions(); public int frameRate; }

    public class ScreenCaptureParameters2
    {
        public bool captureAudio, captureVideo;
        public ScreenAudioParameters audioParams = new ScreenAudioParameters();
        public ScreenVideoParameters videoParams = new ScreenVideoParameters();
    }

    public enum CHANNEL_PROFILE_TYPE { CHANNEL_PROFILE_COMMUNICATION, CHANNEL_PROFILE_LIVE_BROADCASTING, CHANNEL_PROFILE_GAME, CHANNEL_PROFILE_CLOUD_GAMING }
    public enum CLIENT_ROLE_TYPE { CLIENT_ROLE_BROADCASTER = 1, CLIENT_ROLE_AUDIENCE = 2 }
    public enum AUDIO_SCENARIO_TYPE { AUDIO_SCENARIO_DEFAULT = 0, AUDIO_SCENARIO_GAME_STREAMING = 3, AUDIO_SCENARIO_CHATROOM = 5 }
    public enum AREA_CODE : uint { AREA_CODE_CN = 1, AREA_CODE_GLOB = 0xFFFFFFFF }
    public enum AUDIO_PROFILE_TYPE { AUDIO_PROFILE_DEFAULT }
    public enum RAW_AUDIO_FRAME_OP_MODE_TYPE { RAW_AUDIO_FRAME_OP_MODE_READ_ONLY, RAW_AUDIO_FRAME_OP_MODE_READ_WRITE = 2 }
    public enum AUDIO_REVERB_TYPE { AUDIO_REVERB_DRY_LEVEL, AUDIO_REVERB_WET_LEVEL, AUDIO_REVERB_ROOM_SIZE }
    public enum AUDIO_EFFECT_PRESET { AUDIO_EFFECT_OFF = 0, ROOM_ACOUSTICS_KTV = 0x02010100 }
    public enum AUDIO_MIXING_DUAL_MONO_MODE { AUDIO_MIXING_DUAL_MONO_AUTO, AUDIO_MIXING_DUAL_MONO_L, AUDIO_MIXING_DUAL_MONO_R, AUDIO_MIXING_DUAL_MONO_MIX }
    public enum AUDIO_DUAL_MONO_MODE { AUDIO_DUAL_MONO_STEREO, AUDIO_DUAL_MONO_L, AUDIO_DUAL_MONO_R, AUDIO_DUAL_MONO_MIX }
    public enum USER_OFFLINE_REASON_TYPE { USER_OFFLINE_QUIT, USER_OFFLINE_DROPPED, USER_OFFLINE_BECOME_AUDIENCE }
    public enum CONNECTION_STATE_TYPE { CONNECTION_STATE_DISCONNECTED = 1, CONNECTION_STATE_CONNECTING, CONNECTION_STATE_CONNECTED, CONNECTION_STATE_RECONNECTING, CONNECTION_STATE_FAILED }
    public enum CONNECTION_CHANGED_REASON_TYPE { CONNECTION_CHANGED_CONNECTING, CONNECTION_CHANGED_JOIN_SUCCESS, CONNECTION_CHANGED_INTERRUPTED, CONNECTION_CHANGED_LEAVE_CHANNEL = 5, CONNECTION_CHANGED_REJOIN_SUCCESS = 13 }
    public enum PERMISSION_TYPE { RECORD_AUDIO, CAMERA, SCREEN_CAPTURE }
    public enum MEDIA_DEVICE_TYPE { UNKNOWN_AUDIO_DEVICE = -1, AUDIO_PLAYOUT_DEVICE, AUDIO_RECORDING_DEVICE }
    public enum MEDIA_DEVICE_STATE_TYPE { MEDIA_DEVICE_STATE_IDLE, MEDIA_DEVICE_STATE_ACTIVE, MEDIA_DEVICE_STATE_DISABLED, MEDIA_DEVICE_STATE_NOT_PRESENT = 4, MEDIA_DEVICE_STATE_UNPLUGGED = 8 }
    public enum EXTERNAL_VIDEO_SOURCE_TYPE { VIDEO_FRAME, ENCODED_VIDEO_FRAME }
    public enum VIDEO_CONTENT_HINT { CONTENT_HINT_NONE, CONTENT_HINT_MOTION, CONTENT_HINT_DETAILS }
    public enum VIDEO_MIRROR_MODE_TYPE { VIDEO_MIRROR_MODE_AUTO, VIDEO_MIRROR_MODE_ENABLED, VIDEO_MIRROR_MODE_DISABLED }
    public enum ORIENTATION_MODE { ORIENTATION_MODE_ADAPTIVE, ORIENTATION_MODE_FIXED_LANDSCAPE, ORIENTATION_MODE_FIXED_PORTRAIT }
    public enum DEGRADATION_PREFERENCE { MAINTAIN_QUALITY, MAINTAIN_FRAMERATE, MAINTAIN_BALANCED }
    public enum VIDEO_SOURCE_TYPE { VIDEO_SOURCE_CAMERA_PRIMARY, VIDEO_SOURCE_SCREEN_PRIMARY = 2, VIDEO_SOURCE_CUSTOM = 4, VIDEO_SOURCE_MEDIA_PLAYER = 5, VIDEO_SOURCE_REMOTE = 9 }
    public enum MEDIA_PLAYER_STATE { PLAYER_STATE_IDLE, PLAYER_STATE_OPENING, PLAYER_STATE_OPEN_COMPLETED, PLAYER_STATE_PLAYING }
    public enum MEDIA_PLAYER_ERROR { PLAYER_ERROR_NONE }
    public enum MEDIA_PLAYER_EVENT { PLAYER_EVENT_SEEK_BEGIN }
    public enum PLAYER_PRELOAD_EVENT { PLAYER_PRELOAD_EVENT_BEGIN }
}
