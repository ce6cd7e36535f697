// Stand-in for the app's parts that the in-room menus, the space/room panels, the participants panel and the media
// dispatch call: the GUI manager's room panels and CR link, the drawing pen, the exit dialog, the photo taker, the
// screen gamepad, the room's settings and avatars, teleporting, repeating timers, panel messages, media frames and
// file kinds; plain state that keeps what is set and records what is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GUIManager
{
    public GameObject UnderMenuPanel = new GameObject("UnderMenuPanel");
    public GameObject ControlPanel = new GameObject("ControlPanel");
    public GameObject RoomInPanel = new GameObject("RoomInPanel");
    /// <summary>Whether the "CR" link is up; what is sent to it is kept in <see cref="crMessages"/>.</summary>
    public bool bCRConnected;
    public readonly List<string> crMessages = new List<string>();
    public void SendCRMsg(string msg) => crMessages.Add(msg);
    /// <summary>Leaves the room; the last call's arguments are kept.</summary>
    public (bool, bool)? exitedRoom;
    public void ExitRoom(bool a, bool b) => exitedRoom = (a, b);
}

public enum CRMainControlMessageType { StartMove, EndMove }

public partial class SelfDrawLineController
{
    /// <summary>The pen drawn with: "laser", "space" or "" (off).</summary>
    public string pen = "";
    public void DrawSelfLaserLine() => pen = "laser";
    public void DrawSelfSpaceLine() => pen = "space";
    public void SetLaserwidthenable(bool en) { if (!en) pen = ""; }
}

public partial class SceneLoader { public bool isSceneLoading; }

public partial class GameManager
{
    public ShowExitRoomDialog showExitRoomDialog = new GameObject("ShowExitRoomDialog").AddComponent<ShowExitRoomDialog>();
    public TakePhoeoController takePhoeoController = new TakePhoeoController();
}

/// <summary>The yes/no dialog before leaving a room: shown with its text; a test answers through ok/cancel.</summary>
public partial class ShowExitRoomDialog : MonoBehaviour
{
    public string text;
    public Action ok, cancel;
    public void ShowDialog(string text, Action ok, Action cancel) { this.text = text; this.ok = ok; this.cancel = cancel; gameObject.SetActive(true); }
}

public partial class TakePhoeoController
{
    public int photos;
    public void Captrue() => photos++;
}

public partial class mStaticThings { public bool isdrawingon; }

public partial class UserLoginController
{
    /// <summary>The app's loading mask, shown while a room or space is being fetched.</summary>
    public GameObject PanelMask = new GameObject("UserLoginPanelMask");
    public void SetLoadingPanelEnabled(bool en) => PanelMask.SetActive(en);
}

public partial class mStaticThings
{
    public string nowRoomVoiceAPI = "", nowRoomActionAPI = "", nowRoomTBPAPI = "", nowRoomAdminCMD = "", nowRoomExEnabled = "", nowRoomPass = "", nowRoomStartChID = "";
    public int nowRoomGMEroomTeamID, nowRoomAeMaxCount, nowRoomVoiceRange;
    public bool nowRoomMediaEnabled, localroomserver, SendAvatar = true, enhide;
    public List<VRRootChanelRoom> LastIDLinkChanelRoomList = new List<VRRootChanelRoom>();
    /// <summary>The room the user's group links to, and the address of the space platform's first-login tip.</summary>
    public string GrouplinkedroomID = "", spaceMiddlePlatformConfigInfo = "";
    /// <summary>The file service asked for a scene build's size (a fixed host in the code).</summary>
    public string filemetaserver = "https://files.example";
}

public partial class SceneLoader
{
    /// <summary>The scenes asked to load next, in order.</summary>
    public readonly List<WsSceneInfo> nextScenes = new List<WsSceneInfo>();
    public void LoadNextScene(WsSceneInfo scene, bool fromRoom) => nextScenes.Add(scene);
}

public partial class GUIManager
{
    /// <summary>Whether the user shows their avatar to others (the app's setting).</summary>
    public bool uisendavatar = true;
    public void StopCoroutine(System.Collections.IEnumerator routine) { if (runner) runner.StopCoroutine(routine); }
}

/// <summary>The hot-fix runtime's behaviour, on which static hot-fix code runs coroutines.</summary>
public partial class ILManager : MonoBehaviour
{
    static ILManager instance;
    static ILManager() { Engine.AddResetHook(() => instance = null); }
    public static ILManager Instance => instance ? instance : instance = new GameObject("ILManager").AddComponent<ILManager>();
}

public partial class UserLoginController { public string nowfileserver = "", nowfielurl = "", nowkodname = "", nowkodpass = ""; }

public partial class KodExplorerVRController { public int trytime; }

/// <summary>Panel messages by kind; group shows the space selector with the groups (its first message, 301).</summary>
public enum GamePanelMessageKind { group = 301 }

namespace FrameWork
{
    /// <summary>A panel message of a kind (sent with the kind as its id), data1 its data.</summary>
    public partial class GroupPanelMessage : OneParamMsg
    {
        public static GroupPanelMessage AutoAllocate(GamePanelMessageKind kind, object data)
        {
            var m = new GroupPanelMessage { data1 = data };
            MsgCenter.Send((int)kind, m);
            return m;
        }
    }
}

/// <summary>The participants panel's parts: the room's avatars, their voice level, teleporting the selected ones, repeating timers, the page grid's reset.</summary>
public partial class mStaticThings
{
    public static Dictionary<string, WsAvatarFrame> AllStaticAvatarsDic => RoomAvatars.Frames;
    static class RoomAvatars
    {
        static RoomAvatars() { Engine.AddResetHook(Frames.Clear); }
        public static readonly Dictionary<string, WsAvatarFrame> Frames = new Dictionary<string, WsAvatarFrame>();
    }
}

public partial class WsAvatarFrame { public int vol = -1; }

public partial class PlaceporterController
{
    public List<string> teleportSelectedAvatars = new List<string>();
    /// <summary>The avatars last teleported to the user.</summary>
    public readonly List<string> teleported = new List<string>();
    public void TelePortSingle() => teleported.Add(mStaticThings.I.NowSelectedAvararid);
    public void TelePortAll() => teleported.AddRange(teleportSelectedAvatars);
}

public partial class TimerManager
{
    /// <summary>Runs an action every delay, times times (0: until cleared).</summary>
    public object doLoop(int delayMs, int times, Action action)
    {
        var handle = new object();
        int left = times;
        void Arm() => timers.Add((handle, Time.time + delayMs / 1000f, () => { action(); if (times == 0 || --left > 0) Arm(); }));
        Arm();
        return handle;
    }
}

public partial class PageGrid
{
    public int pageIndex;
    public void UpadateUIPageFromHead() => pageIndex = 0;
}

/// <summary>Files shown to the room: a media frame the room server passes on, to all or to one member.</summary>
public enum WsMediaPostKind { forAll, forOne }
public partial class WsMediaFrame
{
    public string wsid = "", info = "", towsid = "";
    public List<WsMediaFile> files = new List<WsMediaFile>();
    public WsMediaPostKind pkind;
}

public partial class GameManager { public float connectedtime = -100; }

/// <summary>The kinds of files the app opens, by extension.</summary>
public static partial class VRUtils
{
    static bool Ext(string ext, params string[] kinds) => System.Array.IndexOf(kinds, (ext ?? "").TrimStart('.').ToLowerInvariant()) >= 0;
    public static bool IsPicture(string ext) => Ext(ext, "jpg", "jpeg", "png", "bmp", "gif");
    public static bool IsMOV(string ext) => Ext(ext, "mp4", "mov", "avi", "mkv", "m3u8", "flv");
    public static bool IsVrOrder(string ext) => Ext(ext, "vrorder");
    public static bool IsGlb(string ext) => Ext(ext, "glb", "gltf");
    public static bool IsTxt(string ext) => Ext(ext, "txt");
    public static bool IsPDF(string ext) => Ext(ext, "pdf");
    public static bool IsCacheOrder(string ext) => Ext(ext, "cacheorder");
    public static bool IsLinkOrder(string ext) => Ext(ext, "linkorder");
    public static bool IsPPT3d(string ext) => Ext(ext, "ppt3d");
}
