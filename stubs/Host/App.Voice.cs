// Stand-in for the app's voice and screen-share parts that the hot-fix code reads and calls: the room's voice
// settings, the GME voice panel (GME.I), the voice message types; plain state with the defaults the code expects.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    /// <summary>"2" Agora, "4" Tencent GME, "1" the old GME.</summary>
    public string nowRoomVoiceType = "2";
    public bool GMEconected;
    public bool MicEnabled;
    public int nowMicVol;

    sealed class VoiceRunner : MonoBehaviour { }
    VoiceRunner voiceRunner;
    /// <summary>The app's settings object is a behaviour: coroutines run on it.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) =>
        (voiceRunner ? voiceRunner : voiceRunner = new GameObject("mStaticThings").AddComponent<VoiceRunner>()).StartCoroutine(routine);
}

/// <summary>The app's voice panel: mic and speaker switches, volumes and their icons.</summary>
public partial class GME
{
    static GME instance;
    static GME() { Engine.AddResetHook(() => instance = null); }
    public static GME I => instance ??= new GME();

    public bool MicEnabled, SpeakEnabled = true, isMicon;
    public int nowMicVolume = 100, nowSpeakerVolume = 100;
    public GameObject micon = new GameObject("micon"), micoff = new GameObject("micoff"),
        UIMicOn = new GameObject("UIMicOn"), UIMicOff = new GameObject("UIMicOff");
    public Text mictxt = new GameObject("mictxt").AddComponent<Text>();
}

public class VRVoiceInitConfig
{
    public string appid = "", appkey = "", roomid = "", userid = "";
    public int vol;
}

public enum VRVoiceModelEventType { Close, Mic, OPENRECORD, TXCreateEngine, TXExitRoom, TXSelfMicEvent, TXVoiceIncre, VOICEMUTE, VOICEMUTEMULTOFFTEMP, VRVoiceExitEvent, VRVoiceMicOnState, VRVoiceModeIniGME, VRVoiceSelfVoiceOnState, VRVoiceSetSelfVoiceVolOffset, VRVoiceSetVolOffset, WorkRoomElectReq }
public enum VoiceDispMessageType { ReJoinRoom, VRConnectRoomVoice, VoiceResult }
public enum CloudRenderMessageType { CloudRenderMode }
