// Stand-in for the app's start-up settings that the room start-up and view-mode code read and set: the publish
// settings, the VR rigs, the hand tips, app-wide flags; plain state with the defaults the code expects.
using System.Collections.Generic;
using UnityEngine;

public partial class mStaticThings
{
    public Dictionary<string, string> AppVersionSettings = new Dictionary<string, string>();
    public bool adminlaseronly, shownamepanel = true, showvol = true, AutoSwitchtoThirdPerson;
    public float MaxDisOfHideNamePanel = 5f, Playwaittime = 1f;
    public bool[] movingmarklist = new bool[4];
    public string oldRoomServerUrl = "";
    public Transform Maincamera = new GameObject("Maincamera").transform;
    public Transform GetCurrentMainCamera() => Maincamera;
}

public partial class GameManager
{
    public float sendavatarWaitTime = 1f;
    public bool isAuthFaild, ConnectSpaceVoice = true;
    public QualitySettingController qualitySettingController = new QualitySettingController();
}

public partial class QualitySettingController
{
    public int quality = 2;
    public void SetQuality(int level) => quality = level;
}

/// <summary>The app's log handler, set at start (it logs more in test and dev builds).</summary>
public class LogHandler
{
    public readonly bool testApp;
    public LogHandler(bool testApp) { this.testApp = testApp; }
}

public static partial class GeneralTools
{
    public static LogHandler logHandler;
    public static void SetUnityLogHandler(LogHandler handler) => logHandler = handler;
}

public enum PublishVRDevice { Hwd_Vive, voice }
public enum CustomVRDevice { Maincamera, Voice }

namespace Cloud_Render
{
    public enum CloudRenderPlatform { NULL, CloudRenderPlatform_SpaAliyun_Quanzhan, CloudRenderPlatform_SpaAliyun_Segmentation }
}

/// <summary>How the app was published: device, network, cloud rendering.</summary>
public partial class VRPublishSettingController
{
    static VRPublishSettingController instance;
    static VRPublishSettingController() { Engine.AddResetHook(() => { instance = null; nowMultiID = 0; }); }
    public static VRPublishSettingController I => instance ??= new VRPublishSettingController();
    public static int nowMultiID;
    public PublishVRDevice PublishDeviceType = PublishVRDevice.Hwd_Vive;
    public NetworkState publishNetworkState = NetworkState.online;
    public Cloud_Render.CloudRenderPlatform cloudRender_Platform = Cloud_Render.CloudRenderPlatform.NULL;
}

/// <summary>The app's VR rigs, one per device; the one in use is nowDevice.</summary>
public partial class CommonVRActorController
{
    static CommonVRActorController instance;
    static CommonVRActorController() { Engine.AddResetHook(() => instance = null); }
    public static CommonVRActorController I => instance ??= new CommonVRActorController();

    public sealed class Actor { public Transform MainVRROOT; }
    public sealed class DeviceActor { public CustomVRDevice name; public Actor actor = new Actor(); }
    public List<DeviceActor> actors = new List<DeviceActor>
    {
        new DeviceActor { name = CustomVRDevice.Maincamera, actor = new Actor { MainVRROOT = new GameObject("MainVRROOT").transform } },
        new DeviceActor { name = CustomVRDevice.Voice },
    };
    public DeviceActor nowDevice => actors[0];
}

/// <summary>The app's controller hints: hand models per controller slot.</summary>
public partial class VRTipController : MonoBehaviour
{
    static VRTipController instance;
    static VRTipController() { Engine.AddResetHook(() => instance = null); }
    public static VRTipController I => instance ? instance : instance = new GameObject("VRTipController").AddComponent<VRTipController>();
    public GameObject[] leftHandModel = new GameObject[2], rightHandModel = new GameObject[2];
}

public partial class VRFirstPersonGroundDetectController
{
    static VRFirstPersonGroundDetectController instance;
    static VRFirstPersonGroundDetectController() { Engine.AddResetHook(() => instance = null); }
    public static VRFirstPersonGroundDetectController I => instance ??= new VRFirstPersonGroundDetectController();
    public bool SetETCSpeed;
}

public partial class HFGenerateBase
{
    public virtual void OnApplicationQuit() { }
}
