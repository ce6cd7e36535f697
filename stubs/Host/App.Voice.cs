// Stand-in for the app's voice parts that the hot-fix code reads and calls: the room's voice settings, the GME voice
// object (GME.I, also GameManager's GMEController) with its panel and room, the voice message types, the Android
// permission checks; plain state. Its Agora part rejoins the room's channel when the share code asks (ReJoinRoom).
using System.Collections;
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    /// <summary>"2" Agora, "4" Tencent GME, "1" the old GME.</summary>
    public string nowRoomVoiceType = "2";
    public bool GMEconected;
    public bool MicEnabled;
    public int nowMicVol;
    public string nowRoomGMEroomID = "", nowRoomGMEappKey = "";
    public bool nowRoomGMETxtEnabled;
    public int nowRoomEnable3dSound;
    public Dictionary<string, string> nowRoomSettings = new Dictionary<string, string>();
    public List<string> VoiceBlackList = new List<string>();
    public bool isfpsmoving;
}

/// <summary>The app's voice panel: mic and speaker switches, volumes and their icons.</summary>
public partial class GME
{
    public bool MicEnabled, SpeakEnabled = true, isMicon;
    public int nowMicVolume = 100, nowSpeakerVolume = 100;
    public GameObject micon = new GameObject("micon"), micoff = new GameObject("micoff"),
        UIMicOn = new GameObject("UIMicOn"), UIMicOff = new GameObject("UIMicOff"),
        speakon = new GameObject("speakon"), speakoff = new GameObject("speakoff");
    public Text mictxt = new GameObject("mictxt").AddComponent<Text>(), speaktxt = new GameObject("speaktxt").AddComponent<Text>();
    public int reinits;
    public void ReInitGME() => reinits++;
}

/// <summary>The app's GME voice room: what the code sets through it.</summary>
public partial class GME
{
    public bool inRoom, txtEnabled;
    public string appID, roomID, appKey;
    public int reEnters;
    public void InitGME(string appID, string roomID, string appKey, bool txtEnabled)
    {
        this.appID = appID; this.roomID = roomID; this.appKey = appKey; this.txtEnabled = txtEnabled; inRoom = true;
    }
    public void ReEnterRoom(string roomID) => reEnters++;
    public void SetMICEnabled(bool enabled) => MicEnabled = enabled;

    /// <summary>ReJoinRoom (a sub-room id): leaves and joins the room's channel of that sub-room again on the code's engine.</summary>
    internal static void ListenVoice() => MessageDispatcher.AddListener(VoiceDispMessageType.ReJoinRoom.ToString(), m =>
    {
        var engine = AgoraScreenShareControllerForPC.Instance.AgoraEngine;
        if (engine == null) return;
        engine.LeaveChannel();
        engine.JoinChannel(engine.token, mStaticThings.I.nowRoomGMEroomID + m.Data, uint.Parse(mStaticThings.I.mAvatarID), engine.options);
    });
}

/// <summary>Background music for the room's audio mixing (JSON).</summary>
public class WsMp3File
{
    public string filePath = "";
    public bool loopBack;
    public int cycle, startPos;
}

/// <summary>A channel to switch the room's voice to.</summary>
public class VRRootChanelRoom
{
    public string roomid = "", voiceid = "";
}

/// <summary>The Android permissions: all granted unless a test denies one; requests are recorded.</summary>
public static partial class GeneralTools
{
    public static readonly HashSet<string> denied = new HashSet<string>();
    public static readonly List<string> requested = new List<string>();
    static GeneralTools() { Engine.AddResetHook(() => { denied.Clear(); requested.Clear(); }); }
    public static bool CheckAndroidPermission(string permission) => !denied.Contains(permission);
    public static void DealAndroidPermission(string permission) => requested.Add(permission);
}

public class VRVoiceInitConfig
{
    public string appid = "", appkey = "", roomid = "", userid = "";
    public int vol;
}

public enum CloudRenderMessageType { CloudRenderMode }


public partial class GUIManager
{
    public bool bDisableMicBtn;
}
