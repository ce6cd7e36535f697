// Stand-in for the app's members that the loading-scene controller (SceneLoadingController) reads and calls: the
// boot flags, the device's SN and the SN service's address, the PC and VR cameras, the update check and the loading
// progress bar (counted), the socket's avatar frame list, the UI switch and the login call (counted), the loading
// progress data; the download progress of a cached file (all or nothing: the stand-in downloads at once).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class mStaticThings
{
    public static string nowAppname => VRSetVersionController.nowAppname;
    public bool IsUpdateDone, IsAvatarVisibleOnLoading, UseDefaultLoadingScene = true;
    public string DeviceSNnumber = "";
    /// <summary>The SN service's address (the code's own host); runs and tests point it at the server stand-in.</summary>
    public string snApiServer = "https://vr-api.classroom-sn.example";
    public Transform PCCamra = new GameObject("PCCamra").transform;
    public Camera[] VRCameras = { new GameObject("VRCamera").AddComponent<Camera>() };
}

public partial class ChckAppUpdateController
{
    static ChckAppUpdateController instance;
    static ChckAppUpdateController() { Engine.AddResetHook(() => instance = null); }
    public static ChckAppUpdateController I => instance ??= new ChckAppUpdateController();
    public int checks;
    public void CheckVersion() => checks++;
}

public static partial class VRSetVersionController
{
    static readonly bool settingsReset = AddSettingsReset();
    static bool AddSettingsReset() { Engine.AddResetHook(() => settings = null); return true; }
}

/// <summary>The loading scene's progress bar.</summary>
public partial class VRSceneLoadingProgressController : MonoBehaviour
{
    public int reinits;
    public void Reinit() => reinits++;
}

public partial class UserLoginController
{
    /// <summary>The login calls, by their auto-login flag.</summary>
    public readonly List<bool> logins = new List<bool>();
    public void Login(bool auto) => logins.Add(auto);
}

public partial class GUIManager
{
    public int uiEnables;
    public void SetUIEnable() => uiEnables++;
}

public partial class WsAvatarFrameList { public List<WsAvatarFrame> alist = new List<WsAvatarFrame>(); }

public partial class WsProgressInfo
{
    public string wsid, name, sign;
    public float progress;
    public bool issceneload;
}

public static partial class ExceptionExtensions
{
    public static string ExtractAllStackTrace(this Exception e) => e.ToString();
}

namespace MELTAVIA.Net
{
    public partial class WebResponse { public float DownloadProgress => Error == null && localpath != null ? 1f : 0f; }
}
