// Stand-in for the app's big-screen rig and what the big-screen panels read and call on the app: GameManager's
// scene object with its HFExtralData (2 = big-screen RawImage, 3 = video controls), the big screen, the web canvas,
// the stream player, voice mic, orders, room rank; the panels' message ids and data. Plain state: each keeps what
// is set through it.
using System;
using System.Collections;
using System.Collections.Generic;
using UMP;
using UnityEngine;
using UnityEngine.Networking;

public partial class GameManager
{
    GameObject host;
    /// <summary>The app's scene object "GameManager"; it carries the big-screen rig.</summary>
    public GameObject gameObject => host ? host : host = new GameObject("GameManager");
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public BigScreenController bigScreenController => GetComponent<BigScreenController>();
    public VRWebCanvasMarker VRWebCanvas => transform.Find("VRTools/VRWebCanvas").GetComponent<VRWebCanvasMarker>();
}

public partial class UserLoginController
{
    public readonly List<string> channelsAsked = new List<string>();
    public void ConnectNewChanel(string roomId, string password) => channelsAsked.Add(roomId + "," + password);
}

/// <summary>Scene data the app's own objects carry, as the hot-fix hosts do; made blank on first use.</summary>
public partial class HFExtralData : MonoBehaviour
{
    public readonly ExtralDataList<ExtralData> ExtralDatas;
    public HFExtralData()
    {
        ExtralDatas = new ExtralDataList<ExtralData>(i =>
        {
            var t = new GameObject(name + ".ExtralDatas" + i).transform;
            t.SetParent(transform, false);
            return new ExtralData { Target = t };
        });
    }
}

public partial class BigScreenController : MonoBehaviour
{
    public float width = 16f / 9f;
    public BigScreenModeType mode = BigScreenModeType.BigScreen;
    public int unloads;
    public void SetBigscreenWidth(float aspect) => width = aspect;
    public void SwitchScreenMode(BigScreenModeType type) => mode = type;
    public void UnloadScreenTextrue() => unloads++;
}

/// <summary>The app's big-screen web canvas: it keeps the page loaded, the history and the scroll position.</summary>
public partial class VRWebCanvasMarker : MonoBehaviour
{
    public string webid = "";
    public string Starturl = "";
    public bool Syn;
    public bool AdminOnly;
    public readonly List<string> history = new List<string>();
    public int current = -1;
    public int reloads;
    public Vector2 scroll;
    public string url => current < 0 ? "" : history[current];
    public void Loadurl(string u) { history.RemoveRange(current + 1, history.Count - current - 1); history.Add(u); current++; scroll = default; }
    public void GoBack() => current = Math.Max(current - 1, Math.Min(0, history.Count - 1));
    public void GoForward() => current = Math.Min(current + 1, history.Count - 1);
    public void Refresh() => reloads++;
    public void ScrollUpdown(float amount) => scroll.y += amount;
    public void ScrollLeftright(float amount) => scroll.x += amount;
}

public partial class VRStreamPlayerInstanceController
{
    static VRStreamPlayerInstanceController instance;
    static VRStreamPlayerInstanceController() { Engine.AddResetHook(() => instance = null); }
    public static VRStreamPlayerInstanceController I => instance ??= new VRStreamPlayerInstanceController();
    public UniversalMediaPlayer univideoPlayer = new GameObject("BigScreenStreamPlayer").AddComponent<UniversalMediaPlayer>();
}

public static partial class VRSetVersionController
{
    public partial class Settings { public Texture splashrawimage = new Texture2D(1920, 1080) { name = "splash" }; public string appnameset = nowAppname; }
    static Settings settings;
    public static Settings I => settings ??= new Settings();
}

public partial class OrderController
{
    public readonly List<string> committedOrders = new List<string>();
    public void DoCommitOrder(string order) => committedOrders.Add(order);
}

public partial class SceneLoader
{
    public int cleanups;
    public void CleanCachesAndGC() => cleanups++;
}

public partial class ConnectAvatars
{
    public Dictionary<string, string> chdata = new Dictionary<string, string>();
}

public partial class CustomVideoPlayer
{
    public GameObject ContorlObj;
    public string url = "";
    public GameObject[] RenderObj = new GameObject[0];
    public bool isloop, autostart, InitShowDefaultPIC;
    public float vol = 100;
    public string texturePropertyName = "_MainTex";
}

public partial class CanvasWebviewActionFrame
{
    public string id;
    public CanvasWebviewActionType type;
    public Vector2 v2;
}

public static partial class ILGameObjectTool
{
    public static T GetILMsgComponent<T>(this Transform t) where T : HFGenerateBaseMsg => t.gameObject.GetILComponent<T>();
}

public enum VrObjWsMessageType { sWsMultSpeakerandMic, sWsResetSpeakerandMic, swsvideoPauseFrame, swsvideoPlay, swsvideoStop, swsvideoVoloff, swsvideoVolon, swsvideoVolume }

public enum VideoPlugingOrder { GetVideoTexture, InitAVProVideoPlayer, InitShowDefaultPic, MuteVideo, MutedAVProVideo, OnGetVideoTexture, OnInitAVProVideoPlayerDone, OnInitshowDefaultPicDone, OnSendAVProCurrentTimeVideo, OnSendAVProDurationVideo, OnSendAVProVideoIsPlay, OnSendCurrentTimeVideo, OnSendDurationVideo, OnSendVideoIsPlay, PauseVideo, PausedAVProVideo, PlayVideo, PlaydAVProVideo, SeekVideo, SeekedAVProVideo, SendAVProVideoDuration, SendAVProVideoIsPlay, SendAvProVideoTime, SendVideoCurrentTime, SendVideoDuration, SendVideoIsPlay, SetVolumeAVProVideo, SetVolumeVideo, StopVideo, StopdAVProVideo }

public enum PDFPlugingOrder { PDF_GetPageCount, PDF_GetPageCountResult, PDF_GetTexture, PDF_GetTextureResult, PDF_Init }

public enum BigScreenModeType { BigScreen, LocalWebPage, Normal }

public enum CanvasWebviewActionType { Scroll }
