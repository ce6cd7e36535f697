// Stand-in for the app's screen-share parts that the hot-fix code reads and calls: the local share list, the
// share panels (ScreenSharePanel) that register themselves with the hot-fix share controller, and the PC capture
// that takes Agora_StartShareScreen on PC.
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    public List<ScreenShareData> screenShareList = new List<ScreenShareData>();
}

/// <summary>One user's share: who, what kind, in which sub-room, on which panel.</summary>
public partial class ScreenShareData
{
    public string shareuserid = "", shareroomid = "", defaultpanel = "";
    public int sharetype;
    public bool bsharing, bwebshare;
    public long sharestarttime;
    public Transform screenpanel, panelroot;
}

/// <summary>A panel in the scene that shows a share; it registers itself through RegisterScreenSharePanel.</summary>
public partial class ScreenSharePanel : MonoBehaviour
{
    public static Action<ScreenSharePanel, int> RegisterScreenSharePanel;
    public ScreenSharePanelConfig configdata = new ScreenSharePanelConfig();
    public RawImage rawImage;
    public bool CheckScreenShareOn() => !string.IsNullOrEmpty(configdata.shareuserid);
}

public partial class ScreenSharePanelConfig
{
    public string screenname = "", shareuserid = "";
    public int sharetype, screenwidth = 1920, screenheight = 1080;
    public bool btaken;
}

/// <summary>The app's PC screen capture: the hot-fix code wires its callbacks and reads the chosen window's size.</summary>
public partial class AgoraScreenShareControllerForPC
{
    static AgoraScreenShareControllerForPC instance;
    static AgoraScreenShareControllerForPC() { Engine.AddResetHook(() => instance = null); }
    public static AgoraScreenShareControllerForPC Instance => instance ??= new AgoraScreenShareControllerForPC();

    public Agora.Rtc.IRtcEngine AgoraEngine;
    public int FrameRate = 15, DefaultShareScreenIndex = -1, ShareScreenWidth = 1920, ShareScreenHeight = 1080;
    public string ScreenSharePanelName = "";
    public Func<string, bool> onStartShareScreen, checkWindowCanShare;
    public Action<int> StartShareScreenSuccess;
    /// <summary>The titles of the windows that can be shared.</summary>
    public List<string> windows = new List<string>();
    public int GetWindowIndexByName(string title) => windows.IndexOf(title);

    internal static void Listen() => MessageDispatcher.AddListener("Agora_StartShareScreen", m => { if (IsApplicationRunInPC()) Instance.StartShareScreen((string)m.Data); });

    /// <summary>A share asked for on a panel: the window at DefaultShareScreenIndex (none chosen: the app's full screen) is
    /// offered to onStartShareScreen, whose answer says what to capture: true the whole screen, false that window. A user
    /// not yet a broadcaster when asked gets no capture: the code asks for the role and asks again once it has it. The
    /// panel asked for is kept past the code's answer (which stops the user's earlier shares).</summary>
    void StartShareScreen(string panel)
    {
        ScreenSharePanelName = panel;
        var title = DefaultShareScreenIndex >= 0 && DefaultShareScreenIndex < windows.Count ? windows[DefaultShareScreenIndex] : Application.productName;
        if (AgoraEngine == null || onStartShareScreen == null) return;
        var broadcaster = AgoraEngine.role == Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER;
        var wholeScreen = onStartShareScreen(title);
        ScreenSharePanelName = panel;
        if (!broadcaster) return;
        var parameters = new Agora.Rtc.ScreenCaptureParameters { dimensions = new Agora.Rtc.VideoDimensions(ShareScreenWidth, ShareScreenHeight), frameRate = FrameRate };
        StartShareScreenSuccess?.Invoke(wholeScreen ? AgoraEngine.StartScreenCaptureByDisplayId(0, new Agora.Rtc.Rectangle(), parameters)
            : AgoraEngine.StartScreenCaptureByWindowId(GetWindowIndexByName(title), new Agora.Rtc.Rectangle(), parameters));
    }
}

/// <summary>The app's VR/game view capture that pushes frames to the external video source.</summary>
public partial class AgoraGameShareController
{
    static AgoraGameShareController instance;
    static AgoraGameShareController() { Engine.AddResetHook(() => instance = null); }
    public static AgoraGameShareController Instance => instance ??= new AgoraGameShareController();

    public int maxWidthSize = 1280, maxHeightSize = 720;
    public bool sharing;
    public void StartShareVideo() => sharing = true;
    public void StopShareVideo() => sharing = false;
}

/// <summary>Which share a panel shows.</summary>
public class SetupScreenShareView
{
    public string shareuserid = "", panelname = "";
    public bool bforcechange, bshow;
}

/// <summary>A user's share starting or stopping, told to the app's UI.</summary>
public class UserScreenShareReqData
{
    public string shareuserid = "";
    public bool bshare;
}

/// <summary>A value saved in the room's data store (SaveData / SetServerSpaceDataReq).</summary>
public partial class VRSaveRoomData
{
    public string key = "", value = "";
    public bool sall, forever, isclear;
}
