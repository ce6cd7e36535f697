// Stand-in for the app's avatar classes that the hot-fix code patches (AvatarModelLoaderMgr, CustomAvatarDriver,
// FaceControl, EyeControl0, MouthControl0) with the private fields the patches read and write by name, their state
// names (MELTAVIA.AvatarStateMachine.States), and the avatar manager's driver list. Each patched method hands over
// to its patch (HotfixPatch); the rest is plain state.
using System.Collections.Generic;
using MELTAVIA.AvatarStateMachine.States;
using UnityEngine;
#pragma warning disable CS0169, CS0414 // private fields read and written by the patches through ILReflectionTool

namespace MELTAVIA.AvatarStateMachine.States
{
    public enum AvatarStateType { None, JustMove, AddDefaultAvatar, RemoteAvatar }
}

public enum AvatarModelLoadState { None, Loading }

/// <summary>The avatars in the room, by avatar id.</summary>
public partial class AvatarManager
{
    readonly Dictionary<string, CustomAvatarDriver> drivers = new Dictionary<string, CustomAvatarDriver>();
    public Dictionary<string, CustomAvatarDriver> GetAllAvatarDrivers() => drivers;
    public void ClearAvatars()
    {
        foreach (var d in drivers.Values) if (d) Object.DestroyImmediate(d.gameObject);
        drivers.Clear();
    }
}

/// <summary>The model loader: tasks waiting for an instance, parse tasks and asset-bundle requests by avatar.</summary>
public partial class AvatarModelLoaderMgr
{
    public static AvatarModelLoaderMgr Instance { get; } = new AvatarModelLoaderMgr();
    static AvatarModelLoaderMgr()
    {
        Engine.AddResetHook(() => { Instance.waitforInstanceModel.Clear(); Instance.dicModelParseCache.Clear(); Instance.assetbundleReqCache.Clear(); Instance.destroyedModels.Clear(); });
    }

    Dictionary<string, CustomAvatarDriver> waitforInstanceModel = new Dictionary<string, CustomAvatarDriver>();
    Dictionary<string, AvatarModelLoaderBase> dicModelParseCache = new Dictionary<string, AvatarModelLoaderBase>();
    Dictionary<string, AssetBundleCreateRequest> assetbundleReqCache = new Dictionary<string, AssetBundleCreateRequest>();

    public AssetBundleCreateRequest GetAssetbundleReqCache(string aid) => assetbundleReqCache.TryGetValue(aid ?? "", out var r) ? r : null;
    public void StopLoadModel(CustomAvatarDriver driver)
    {
        waitforInstanceModel.Remove(driver.GetAvatarId());
        if (dicModelParseCache.TryGetValue(driver.GetAvatarId(), out var task)) task.StopLoadModel();
    }

    public void OnAvatarStateChange(string avatarid, AvatarStateType oldtype) =>
        HotfixPatch.Call("HotfixAvatarModelLoaderMgr", nameof(OnAvatarStateChange), this, avatarid, oldtype);
    public bool CheckCondition_WaitParseModel(CustomAvatarDriver driver) =>
        HotfixPatch.Call("HotfixAvatarModelLoaderMgr", nameof(CheckCondition_WaitParseModel), this, driver) as bool? ?? true;
}

/// <summary>One model's load-and-parse task.</summary>
public partial class AvatarModelLoaderBase
{
    public string aid = "";
    public AvatarModelLoadState state;
    public CustomAvatarDriver driver;
    public void SetDriver(CustomAvatarDriver d) => driver = d;
    public void StopLoadModel() => state = AvatarModelLoadState.None;
    public AvatarModelLoadState GetModelLoadState() => state;
    public string GetAvatarAid() => aid;
}

public partial class CustomAvatarData
{
    public string id = "";
    public string aid = "";
    public bool blockaid;
    public bool isAvatarPublic;
}

/// <summary>One avatar: its data, its state and its model.</summary>
public partial class CustomAvatarDriver : MonoBehaviour
{
    CustomAvatarData avatarData = new CustomAvatarData();
    public AvatarStateType currentStateType;
    public GameObject avatarModel;

    public AvatarStateType GetCurrentStateType() => currentStateType;
    public string GetAvatarId() => avatarData.id;
    public string GetAvatarAid() => avatarData.aid;
    public void DestroyAvatarModel(bool immediate)
    {
        if (avatarModel) { if (immediate) DestroyImmediate(avatarModel); else Destroy(avatarModel); }
        avatarModel = null;
    }
    public void SetAvatarAid(string aid, bool block, bool ispublic) =>
        HotfixPatch.Call("HotfixCustomAvatarDriver", nameof(SetAvatarAid), this, aid, block, ispublic);
}

/// <summary>The avatar's face: its meshes, blend-shape names and maximum weights.</summary>
public partial class FaceControl : MonoBehaviour
{
    public float eyeMaxWeidth = 100f;
    public float mouthMaxWeidth = 100f;
    public GameObject bodymesh, headmesh, teethmesh;
    public string leftEyeBlendShapeName = "", rightEyeBlendShapeName = "", mouthBlendShapeName = "", teethBlendShapeName = "";

    public void DoSetBlendShapeWeight(SkinnedMeshRenderer skr, int index, float weight) =>
        HotfixPatch.Call("Hotfix_FaceControl", nameof(DoSetBlendShapeWeight), this, skr, index, weight);
}

/// <summary>Eye blinking; its set-up on enable is patched.</summary>
public partial class EyeControl0 : MonoBehaviour
{
    public FaceControl faceControl;
    float eyeMaxWeidth;
    SkinnedMeshRenderer _headSkr;
    int _leftEyeblendShapeIndex = -1, _rightEyeblendShapeIndex = -1;
    float waitTime;

    float GetRandomWaitTime() => 2f + (float)System.Random.Shared.NextDouble() * 3f;
    void OnEnable() => HotfixPatch.Call("Hotfix_EyeControl0", nameof(OnEnable), this);
}

/// <summary>Lip sync; its set-up on enable is patched.</summary>
public partial class MouthControl0 : MonoBehaviour
{
    public FaceControl faceControl;
    float mouthMaxWeidth;
    SkinnedMeshRenderer _headSkr, _teethSkr;
    int _mouthblendShapeIndex = -1, _teethblendShapeIndex = -1;
    CustomAvatarDriver customAvatarDriver;

    void OnEnable() => HotfixPatch.Call("Hotfix_MouthControl0", nameof(OnEnable), this);
}
