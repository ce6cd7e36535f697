// Stand-in for the app's members that the room start-up (AppStartConfig), the Agora share and voice classes, the
// avatar show/hide and the view-mode code read and set: avatar frame sender rates, room pose, the big screen's
// root/canvas/grab handle, the eye camera's gamepad, exit-room and start-scene calls (counted), avatar lists,
// third-person settings. Plain state with the defaults the code expects; calls are kept.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    public static List<string> AllStaticAvatarList = new List<string>(), AllActiveAvatarList = new List<string>();
    static readonly bool avatarListsReset = AddAvatarListsReset();
    static bool AddAvatarListsReset() { Engine.AddResetHook(() => { AllStaticAvatarList.Clear(); AllActiveAvatarList.Clear(); }); return true; }
    public int MaxAvatarMeshNumber = 100;
    public float MaxHideDistance = 10f, MaxAvatarMeshHideDistance = 20f;
    public string nowSceneLoadIcon, nowRoomID = "";
}

public partial class GameManager
{
    public OvrAvatarWSSender ovrAvatarWSSender = new OvrAvatarWSSender();
}

/// <summary>The app's avatar frame sender: its rates; a temporary rate set and taken back.</summary>
public partial class OvrAvatarWSSender
{
    public float nowframesend = 10f, drawframe = 1f, tempFrame = -1f;
    public int nowphoneframesend = 10, phoneframe = 50;
    public void SetTempFrameSend(float frame) => tempFrame = frame;
    public void SetBackFrameSend() => tempFrame = -1f;
}

public partial class CommonVREventController
{
    public int nowpose = 2002;
    public bool IsmountEnabled;
}

public partial class UserLoginController
{
    public float moutwaittime = 1000f;
    public int disconnects;
    public void DisConnectWSRoom() => disconnects++;
}

public partial class SceneAssetManager
{
    public int stopLoads;
    public void StopLoading() => stopLoads++;
}

public partial class SceneLoader
{
    public int startScenes;
    public void LoadStartScene() => startScenes++;
}

public partial class GUIManager
{
    public int exitRooms;
    public void ExitRoom() => exitRooms++;
}

public partial class PlaceporterController
{
    public CharacterController cc;
}

public partial class BigScreenController
{
    GameObject screenRoot, grab;
    RawImage img;
    Canvas canvas;
    public GameObject ScreenRoot => screenRoot ? screenRoot : screenRoot = Child("ScreenRoot");
    public RawImage screenimg => img ? img : img = Child("screenimg").AddComponent<RawImage>();
    public Canvas BigscreenCanvas => canvas ? canvas : canvas = Child("BigscreenCanvas").AddComponent<Canvas>();
    public Behaviour grabhandel => (grab ? grab : grab = Child("grabhandel")).GetComponent<Behaviour>();
    GameObject Child(string name) { var go = new GameObject(name); go.transform.SetParent(transform, false); return go; }
}

/// <summary>The eye camera rig: its jump button and on-screen gamepad, made blank on first use.</summary>
public partial class SelfEyeCameraController : MonoBehaviour
{
    static SelfEyeCameraController instance;
    static SelfEyeCameraController() { Engine.AddResetHook(() => instance = null); }
    public static SelfEyeCameraController I => instance ? instance : instance = new GameObject("SelfEyeCameraController").AddComponent<SelfEyeCameraController>();
    GameObject jump, pad;
    public GameObject jumpmanager => jump ? jump : jump = new GameObject("jumpmanager");
    public GameObject ScreenGamepad => pad ? pad : pad = new GameObject("ScreenGamepad");
}

/// <summary>The PC window's full-screen switch.</summary>
public partial class PCFullScreenController : MonoBehaviour
{
    public bool fullScreen;
    public void ToFullScreen() => fullScreen = true;
    public void ToWindowScreen() => fullScreen = false;
}

/// <summary>The room's big-screen state as the room server sends it.</summary>
public class WsBigScreen { public bool enabled; }

namespace MELTAVIA.Caches
{
    public static partial class LocalFileCache { public static int ImgTimeOutSetting = 30, FileTimeOutSetting = 300; }
}

public partial class WsAvatarFrameJian { public int vol = -1; }

public partial class CustomAvatarDriver
{
    public float micVol3D = 1f;
    public WsAvatarFrameJian GetAvatarFrameData() => lastFrame;
    public WsAvatarFrameJian GetAvatarFrame() => lastFrame ?? new WsAvatarFrameJian();
    public float Get3DMicVol() => micVol3D;
}

public partial class AvatarManager
{
    GameObject avatarRoot;
    public int selfModelLoads;
    public GameObject GetAvatarRoot() => avatarRoot ? avatarRoot : avatarRoot = new GameObject("AvatarRoot");
    public void LoadSelfAvatarModel() => selfModelLoads++;
}

public partial class ThirdPersionController
{
    public Func<bool> CheckCanSwitchThirdPerson;
    public bool LockThirdPersonMode, lockCameraYRotate;
    public Vector3 cameraOffset;
    public CustomAvatarDriver selfDriver;
    public void SwitchThirdPersionMode(bool on) => thirdPersion = on;
    public void SetThirdPersionConfig(Vector3 offset, float a, float b, float c, float d, float e) => cameraOffset = offset;
    public void SetLockCameraYRotate(bool on) => lockCameraYRotate = on;
    public void SetCameraOffset(Vector3 offset) => cameraOffset = offset;
    public void DoSwitchToFirstPersion() => thirdPersion = false;
    public CustomAvatarDriver GetSelfAvatarDriver() => selfDriver;
}

public partial class ETCButton { public bool useFixedUpdate; }
public partial class ETCJoystick { public bool useFixedUpdate; }
