// Stand-in for the app's avatar side as the hot-fix avatar code calls it: the avatar manager (own frame built from
// the VR root and lpose; a frame received is applied through the action controller's sync hook), the avatar
// drivers and their frames, the action controller (the hooks the hot-fix registers, the default animator), the
// model loader, the interpolator, chair and button marks, the local pose. Plain: they keep what is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    Transform mainVRROOT, thirdCamera;
    /// <summary>The scene's VR root and third-person camera, made blank on first use.</summary>
    public Transform MainVRROOT { get => mainVRROOT ? mainVRROOT : mainVRROOT = new GameObject("MainVRROOT").transform; set => mainVRROOT = value; }
    public Transform thirdPersonCamera { get => thirdCamera ? thirdCamera : thirdCamera = new GameObject("ThirdPersonCamera").transform; set => thirdCamera = value; }
    public bool isCloudRenderMobile, bThirdPersonMode, IsFliping;
    public string NowSelectedAvararid = "";
}

public partial class GameManager
{
    public AvatarManager avatarManager = new AvatarManager();
    MonoBehaviour runner;
    MonoBehaviour Runner => runner ? runner : runner = new GameObject("GameManager").AddComponent<MonoBehaviour>();
    public Coroutine StartCoroutine(IEnumerator routine) => Runner.StartCoroutine(routine);
    public void StopCoroutine(Coroutine routine) { if (runner) runner.StopCoroutine(routine); }
}

public partial class HFGenerateBase
{
    public virtual void OnApplicationPause(bool pause) { }
}

public partial class GeneralScriptBehaviour
{
    void OnApplicationPause(bool pause) => script.OnApplicationPause(pause);
    void OnApplicationQuit() => script.OnApplicationQuit();
}

public enum mLocalpose { cp_Normal = 1, cp_Flipping = 0x20000 }
public enum ForceShowAvatarType { HIDE, SHOW, Show = SHOW, show = SHOW, forceShow, forceHide }
public enum AvatarBodyPartType { HTML }
public enum ClientSyncLpose { CS_L_IDLE = 1, CS_L_SEATING = 16, CS_L_SIT = 32, CS_L_JUMP = 1024, CS_L_TELEPORTING = 2048 }
public enum VRPointObjEventType { VPOET_Click }

public partial class HFrameWorkMgr
{
    public enum WsMsgType { E_WsMsg_FrameEvent = 0x327 }
}

/// <summary>The own local pose (lpose) the avatar frame carries.</summary>
public partial class CommonVREventController
{
    public static CommonVREventController I { get; private set; } = new CommonVREventController();
    static CommonVREventController() { Engine.AddResetHook(() => I = new CommonVREventController()); }
    public int lpose = (int)mLocalpose.cp_Normal;
}

public partial class WsAvatarFrame
{
    public string id = "", name = "";
    public bool vr, ae = true;
}

public partial class WsAvatarFrameJian
{
    public string id = "";
    public int lp;
    public Vector3 wp, ws = Vector3.one;
    public Quaternion wr = Quaternion.identity;
}

/// <summary>The app's avatar action controller: keeps the hooks the hot-fix code registers, which the app calls.</summary>
public partial class AvatarActionController
{
    public enum AvatarActionState
    {
        IDLE = 1, IdleAni = 1, WALK = 2, RUN = 4, JUMP = 8, LYING = 16, SITDOWN = 32, SPECIALJUMP = 64, DANCE1 = 128, DANCE2 = 256,
        FLIGHT = 512, ROTATE = 0x800, SlidLeftAni = 0x1000, SlidRightAni = 0x2000, CustomActionAni = 0x4000, FallAni = 0x10000
    }
    static AvatarActionController instance;
    static AvatarActionController() { Engine.AddResetHook(() => instance = null); }
    public static AvatarActionController Instance => instance ??= new AvatarActionController();

    public Func<int, int> preCheck;
    public Action<int, Vector3> doDirectAction;
    public Action<CustomAvatarDriver, WsAvatarFrameJian> doSyncAvatarTransform;
    public readonly Dictionary<CustomAvatarDriver, bool> animatorEnabled = new Dictionary<CustomAvatarDriver, bool>();
    Animator defaultAnimator;

    public void SetPreCheckFun(Func<int, int> fun) => preCheck = fun;
    public void SetDoDirectAction(Action<int, Vector3> action) => doDirectAction = action;
    public void SetDoSyncAvatarTransform(Action<CustomAvatarDriver, WsAvatarFrameJian> action) => doSyncAvatarTransform = action;
    public void SetAvatarAnimatorEnable(CustomAvatarDriver driver, bool enable) => animatorEnabled[driver] = enable;
    /// <summary>The scene's default animator, made blank on first use.</summary>
    public Animator GetDefaultAnimator()
    {
        if (defaultAnimator) return defaultAnimator;
        defaultAnimator = new GameObject("DefaultAnimator").AddComponent<Animator>();
        defaultAnimator.runtimeAnimatorController = new RuntimeAnimatorController { name = "DefaultController" };
        defaultAnimator.avatar = new Avatar { name = "DefaultAvatar", isHuman = true };
        return defaultAnimator;
    }
}

/// <summary>The app's avatar manager: the own frame, frames received (applied to their driver), its settings.</summary>
public partial class AvatarManager
{
    public static AvatarManager Instance => GameManager.Instance.avatarManager;
    public readonly List<WsAvatarFrameJian> received = new List<WsAvatarFrameJian>();
    public Quaternion selfSitRotation = Quaternion.identity;
    public (bool openDefault, int retry, int timeout, string male, string female) downloadConfig;
    public (float interval, int maxShow, int maxPersonal, bool ansys, bool animation) loaderConfig;
    public (int avatarFrame, int checkFrame) timer;

    public CustomAvatarDriver GetAvatarDriver(string id) => drivers.TryGetValue(id ?? "", out var d) && d ? d :
        Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<CustomAvatarDriver>(true)).FirstOrDefault(d => d.avatarId == id);

    public WsAvatarFrameJian GetCurrentAvatarFrameJian()
    {
        var root = mStaticThings.I.MainVRROOT;
        return new WsAvatarFrameJian { id = mStaticThings.I.mAvatarID, lp = CommonVREventController.I.lpose, wp = root.position, wr = root.rotation, ws = root.lossyScale };
    }

    public void RecieveWsAvatar(WsAvatarFrameJian frame)
    {
        received.Add(frame);
        var driver = GetAvatarDriver(frame.id);
        if (driver == null) return;
        AvatarActionController.Instance.doSyncAvatarTransform?.Invoke(driver, frame);
        driver.lastFrame = frame;
    }

    public void SetSelfAvatarSitRotation(Quaternion rotation) => selfSitRotation = rotation;
    public void SetDownloadDefaultConfig(bool openDefault, int retry, int timeout, string male, string female) => downloadConfig = (openDefault, retry, timeout, male, female);
    public void SetModelLoaderDefaultConfig(float interval, int maxShow, int maxPersonal, bool ansys, bool animation) => loaderConfig = (interval, maxShow, maxPersonal, ansys, animation);
    public void SetAvatarManagerTimer(int avatarFrame, int checkFrame) => timer = (avatarFrame, checkFrame);
}

public partial class AvatarModelLoaderMgr
{
    public readonly List<string> destroyedModels = new List<string>();
    public void DestroyModel(string avatarId) => destroyedModels.Add(avatarId);
}

public partial class AvatarBodyMgr
{
    public static AvatarBodyMgr Instance { get; } = new AvatarBodyMgr();
    public Transform GetAvatarModel(string avatarId) => AvatarManager.Instance.GetAvatarDriver(avatarId)?.GetAvatarModel();
}

/// <summary>One avatar in the room: its id, model (child "Model"), gender, modes, shown state and last frame.</summary>
public partial class CustomAvatarDriver : MonoBehaviour
{
    public string avatarId { get => avatarData.id; set => avatarData.id = value; }
    public string aid { get => avatarData.aid; set => avatarData.aid = value; }
    public string gender = "1";
    public bool useAnimation = true, fullBody = true, vrMode;
    public ForceShowAvatarType forceShow = ForceShowAvatarType.SHOW;
    public WsAvatarFrameJian lastFrame;
    Transform model;

    public string GetAvatarGender() => gender;
    public bool CheckAvatarActionUseAnimation() => useAnimation;
    public bool IsFullBody() => fullBody;
    public bool IsVrMode() => vrMode;
    public Transform GetAvatarModel() => model ? model : model = transform.Find("Model");
    public void SetLocalForceAvatarShow(ForceShowAvatarType type) => forceShow = type;
    public Transform GetAvatarBodyPart(AvatarBodyPartType part) => GetAvatarModel().Find(part.ToString());
    public TransformInterpolat GetInterpolatControl() => GetComponent<TransformInterpolat>();
    public Transform GetTransform() => transform;
    public WsAvatarFrameJian GetLastAvatarFrameData() => lastFrame;
}

/// <summary>The app's transform interpolator: keeps the targets it is given per transform.</summary>
public partial class TransformInterpolat : MonoBehaviour
{
    public enum InterpolatType { Avatar_Motion }
    public readonly Dictionary<Transform, Vector3> positions = new Dictionary<Transform, Vector3>(), scales = new Dictionary<Transform, Vector3>();
    public readonly Dictionary<Transform, Quaternion> rotations = new Dictionary<Transform, Quaternion>();
    public void SetInterpolatRotate(Transform t, Quaternion target, float time, InterpolatType type) => rotations[t] = target;
    public void SetInterpolatPosition(Transform t, Vector3 target, float time) => positions[t] = target;
    public void SetInterpolatScale(Transform t, Vector3 target) => scales[t] = target;
    public void RemoveItem(Transform t, InterpolatType type) { rotations.Remove(t); positions.Remove(t); }
}

public partial class CustomAvatarMarker : MonoBehaviour
{
    public Transform LaserStart;
}

/// <summary>The app's animation helpers: the state check reads the animator; walking frames play their own lp; no turn is found.</summary>
public static partial class AvatarAnimationCalulate
{
    public static bool CheckCurPlayState(ref Animator animator, string name) => animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    public static int CalRotateAnimationState(ref WsAvatarFrameJian frame, ref CustomAvatarDriver driver) => 0;
    public static int CalWalkAnimation(ref WsAvatarFrameJian frame, ref CustomAvatarDriver driver) => frame != null && (frame.lp == 2 || frame.lp == 4) ? frame.lp : 0;
}

public static partial class GeneralTools
{
    public static void RemoveDic<TKey, TValue>(Dictionary<TKey, TValue> dic, TKey key) { if (dic != null && key != null) dic.Remove(key); }
}

/// <summary>A chair: where a seated avatar goes (child "ForwardTransform"), how near one must be, who sits.</summary>
public partial class AvatarChairMark : MonoBehaviour
{
    Transform forward;
    public Transform ForwardTransform { get => forward ? forward : forward = transform.Find("ForwardTransform"); set => forward = value; }
    public float SitEnableDistance = 2f;
    public string AvatarID = "";
    public void SetAvatarSitOnChair(string avatarId) => AvatarID = avatarId;
}

/// <summary>A row of the admin avatar list: its name label (child "Name") and avatar.</summary>
public partial class AvartarButtonMark : MonoBehaviour
{
    Text label;
    public Text avatarname { get => label ? label : label = transform.Find("Name").GetComponent<Text>(); set => label = value; }
    public WsAvatarFrame avatar;
    public void Init() { }
}
