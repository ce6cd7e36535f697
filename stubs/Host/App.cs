// Stand-in for the app's own singletons and settings that the hot-fix code reads and calls: plain state with the
// defaults the code expects; the info log writes "[Info <colour>] <text>"; timers run on simulated time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    public static mStaticThings I { get; private set; } = new mStaticThings();
    static mStaticThings() { Engine.AddResetHook(Reset); }
    static void Reset()
    {
        I = new mStaticThings();
        serverhttp = "http://"; apiversion = "v1"; apikey = ""; apitoken = ""; urltokenfix = ""; userdata = null;
    }

    public static string serverhttp = "http://";
    public static string apiversion = "v1";
    public static string apikey = "";
    public static string apitoken = "";
    public static string urltokenfix = "";
    public static JsonData userdata;

    public string now_ServerURL = "";
    public string mAvatarID = "";
    public string mNickName = "";
    public int msex;
    public string aid = "";
    public string startaid = "";
    public bool islogedin;
    public bool AutoLogin;
    public bool WsAvatarIsReady;
    public string nowRoomGMEappID = "";
    public bool isVRApp;
    public bool FirstLoadGroupRoom = true;
}

public partial class GameManager
{
    internal static GameManager current;
    static GameManager() { Engine.AddResetHook(() => current = null); }
    public static GameManager Instance => current ??= new GameManager();

    public InfoController infoController = new InfoController();
    public UserLoginController userLoginController = new UserLoginController();
    public TimerManager timerManager = new TimerManager();
    public PlaceporterController playceporterController = new PlaceporterController();
}

public partial class InfoController
{
    public void InfoLog(string text, InfoColor color = InfoColor.Normal, float time = 3f) { UnityEngine.Debug.Log("[Info " + color + "] " + text); HandOverInfoLog(text, color, time); }
}

public partial class UserLoginController
{
    public static string urltokenfix = "";
    public string now_phone = "";
    public string now_pass = "";
    public string nowtoken = "";
    public bool islogedin;
    public bool kickouttrigger;
    public bool KODENALBED;
}

/// <summary>The app's timers, on simulated time.</summary>
public partial class TimerManager
{
    readonly List<(object handle, float at, Action action)> timers = new List<(object, float, Action)>();
    static TimerManager() { Engine.AddFrameHook(() => GameManager.current?.timerManager.Tick()); }
    public object doOnce(int delayMs, Action action)
    {
        var handle = new object();
        timers.Add((handle, Time.time + delayMs / 1000f, action));
        return handle;
    }
    public void clearTimer(object handle) => timers.RemoveAll(t => t.handle == handle);
    void Tick()
    {
        foreach (var t in timers.ToArray())
            if (t.at <= Time.time && timers.Remove(t)) t.action();
    }
}

public partial class PlaceporterController
{
    public bool placePortEnabled;
    public void EnablePlacePort(bool enable) => placePortEnabled = enable;
}

public partial class GUIManager
{
    static GUIManager instance;
    static GUIManager() { Engine.AddResetHook(() => instance = null); }
    public static GUIManager Instance => instance ??= new GUIManager();

    public Dropdown[] languageDropdowns = { new GameObject("LanguageDropdown").AddComponent<Dropdown>() };
    public GameObject LoginPanelbg = new GameObject("LoginPanelbg");
}

public static partial class VRUtils
{
    public static string GetMD5(string text) =>
        string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("x2")));
    public static string GenerateRandomString(int length)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        return new string(Enumerable.Range(0, length).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
    }
}

/// <summary>The app's translations: here every key stands for its own text.</summary>
public partial class LanguageDataBase
{
    public static string GetLanguageString(string sheet, string key) => key;
}

public static partial class VRSetVersionController
{
    public static string nowVersion = "5.0.1";
    public static string nowAppname = "VRMeeting";
}

public partial class KodExplorerVRController
{
    public static KodExplorerVRController I { get; private set; } = new KodExplorerVRController();
    static KodExplorerVRController() { Engine.AddResetHook(() => I = new KodExplorerVRController()); }
    public bool islogin;
    public void KODLogout() => islogin = false;
}

public static partial class MessageDataManager
{
    public static RoomData roomData = new RoomData();
    static MessageDataManager() { Engine.AddResetHook(() => roomData = new RoomData()); }
    public partial class RoomData { public bool isfirstopen = true; }
}

public enum InfoColor { Alert, Blue, Error, Exclamation, Gold, Green, LightPink, Normal, Orange, Red, White, Yellow, black, blue, green, magenta, red, serveralert, white, yellow }

public enum VrDispMessageType { AVProVideoPrepareVideo, ActiveNickName, AddAvatarSelfInOvrRender, AddNewCacheFile, AgoraStopScreenMix, AgoraStopScreenMixAndReset, AgoraconnectedChanel, AgoradisconnectedChanel, AvatarLoaded, AvatarSpeakStatusChange, BSXMSGSHOWONEMODEL, BigScreenChanged, BigScreenImmediatelyPrepareVideo, BigScreenPrepareVideo, BigScreenRecieveRTSP, BigScreenShowImage, BigScreenShowVideo, BigScreenShowVideoFrame, CLOSE_DISP, ChangeOtherScence, CheckFileCache, CheckFile_Recieve, CheckScene_Recieve, ChooseEquip, ConnectChannel, ConnectToNewChanel, ConnectWSRoom, ConnectWSchat, ConnectWSchatFailed, CustomSN_OnLoadVRBundleScenes, DISP_MSG_NEW_AVATAR_LOADED, DISP_MSG_RECONNECTED, DelayShowPreView, DisItemtoplist, DispFrameChange, DispFrameReceived, DownloadCacheFile, DownloadURLIDScene, ENENTERROOM, EnterClassroom, ExitFromServer, ExitRoom, GMEentryroomcb, GMEleaveroomcb, GameDataLoadComplete, General_Scene_Load_ProgressEnd, GetCacheFile, GetImg, GetRoomPermision, HeadMenuClick, INIT_NEW_AVATAR, InitRoom, InitVideoPlayer, KODFILECACHE, KODFILECHECKSIGN_TOUPDATE, KODFILEHTML, KODGetOneCommonFileFinish, KODGetOneLinkOrder, KODGetOneScene, KODPANORAMAMEDIA, KODPDFMEDIA, KODPPTACTION, KODPPTMEDIA, KodGetOnePDF, KodGetPDFPath, LIVEMEDIA, LeaveRoom, LevelLoaded, LoadLocalPathScene, LoadNewLocalPathScene, LoginFail, MENULINECASTMASK, MOVMEDIA, MsgLoadFbxAvatar, MsgServerDisconnect, NET_Snapi_loadingSceneInfo, NET_Socket_AvatarFrames, NET_Socket_LoginFailed, NET_Socket_LoginSucc, NetDisconnect, NoActiveNickName, OnExitScene, OnReceiveSocketRoomChangeAttri, OnSetAgoraIsAudience, OrderCommitVrStartVideo, OrderLocalVrStopVideo, OrderVrStopVideoByCommitOrder, OrderVrStopVideoByVrOrder, Other_ChangeOtherScenceAction, PPTLoadFile, PlayerPlaceTo, PlayerTeleport, PreLoadScene, PrepareVideo, ROOM_DISCONNECT, ROOM_LOGIN_SUCCESS, RecieveRtsp, ResetOrderALL, ReturnHall, RoomDisConnected, Room_VR_JoinRoom, Room_VR_RoleChanged, SCENELOADEOODJECTS, SC_ReconnectSuccess, SEND_CHANGEINFO, SWITCHSCENE, SceneChanged, Self_ChangeOtherScenceAction, SendCacheFile, SendCheckFile, SendCheckScene, SendRoleState, SoloLocalFilesCheck, StopSceneVideo, UI_FadeEnd, UI_Loadingmask_CacheScene, UI_Loadingmask_Hiding, UI_Loadingmask_LoadAsset, UI_Loadingmask_LoadAssetFinished, UI_Loadingmask_LoadAssetingCallBack, UI_Loadingmask_LoadAssetingProgress, UI_Loadingmask_RequestCache, UI_Loadingmask_Showing, UpdateAvatarNamePanel, UpdateDesktop, UserLeftChannel, UserSetAvatarGlb, VRDISP_BCAST_OPEN_SELECTED, VRDISP_LOAD_ASSETBUNDLE_COMMON, VRDISP_LOAD_GLB, VRDISP_OPEN_CACHEORDER, VRDISP_OPEN_LINKDATA, VRDISP_OPEN_PDF, VRDISP_OPEN_PICTURE, VRDISP_OPEN_TXT, VRDISP_OPEN_VIDEO, VRDISP_OPEN_VROrder, VRDISP_PPSPLAY, VRDISP_PPT3D_PLAY, VRDISP_ROOM_DISCONN, VRDoRecieveConnection, VRDoRecieveDisconnection, WSCONNECTLOST, WSDISCONNECT, WS_LEAVECHANNGE, WS_SHOW_ONE_MEDIAFILE, WebCanvasPrefabRecieveLoadUrl, WsAvatarLeaveRoom, WsAvatarOffline, WsAvatarOnline, XMExitRoom, checkVoteRoomSkin, connectWSAvatars, d_Msg_MyEnterRoomSuccess, d_Msg_MyLeaveChannelRsp, d_Msg_VolumeChanged, grabbigscreencon, initChannelData, onClassFinish, openAvatarpackage, openpackage, shownamepanel, showvol, webfilemove }

/// <summary>The login page's messages; GetGroups hands the user's groups to the space selector as its first message (301).</summary>
public enum LoginUIMessageType { showpanel = 1001, showforgetpanel, showhome, showclose, GetGroups = 301, getpw = 1006, getuser }

public static partial class LoginUIMessageTypeExtensions
{
    public static int ToInt(this LoginUIMessageType type) => (int)type;
}


/// <summary>A change the room server passes between the members of a room.</summary>
public partial class WsChangeInfo
{
    public string id, name, secname, kind, changenum, a, b, c, d, e;
}
