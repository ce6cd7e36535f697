// Stand-in for the app's third-person view and gravity flip: ThirdPersionController (view modes with their change
// handlers, gravity callback the app raises, camera rig, body and agent made blank on first use, joystick and
// jump button), ThirdPersonCameraController's gravity, flip stations. Plain: they keep what is set.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum FlipDir { FD_None, FD_Up, FD_Down, FD_Left, FD_Right }

public partial class FlipPointData
{
    public FlipDir dir;
    public Transform jumpPoint;
}

public partial class FlipStationData
{
    public FlipDir flipto;
    public List<FlipPointData> dicJumpPoint = new List<FlipPointData>();
}

public partial class FlipStationMark : MonoBehaviour
{
    public FlipStationData stationData;
}

public partial class ThirdPersonCameraController
{
    public static Vector3 gravityDirect = -Vector3.up;
    static ThirdPersonCameraController() { Engine.AddResetHook(() => gravityDirect = -Vector3.up); }
}

public partial class ThirdPersionController
{
    public enum PersionViewModeState { vpvms_FirstPerson, vpvms_ThirdPersionParallelism }
    public enum ThirdPersionRotateType { tprt_None }

    static ThirdPersionController instance;
    static ThirdPersionController() { Engine.AddResetHook(() => { instance = null; CurFlipDir = FlipDir.FD_None; }); }
    public static ThirdPersionController Instance => instance ??= new ThirdPersionController();
    public static FlipDir CurFlipDir;

    /// <summary>Raised by the app when the avatar reaches a flip station (data: FlipStationData).</summary>
    public Action<object> OnChangeGravityCallback;
    public bool UseAvatarGravity, thirdPersion, mainCameraOn = true;
    public ThirdPersionRotateType thirdPersionAgentRotType;
    public PersionViewModeState viewMode;
    public Vector3 gravityDirection = -Vector3.up;
    readonly List<Action<int>> viewModeHandles = new List<Action<int>>();
    Transform mainCamera, cameraRig, body, agent;
    ETCJoystick joystick;
    ETCButton jump;

    public ETCJoystick movejoystick => joystick ? joystick : joystick = new GameObject("MoveJoystick").AddComponent<ETCJoystick>();
    public ETCButton jumpbutton => jump ? jump : jump = new GameObject("JumpButton").AddComponent<ETCButton>();

    public void AddViewModeChangeHandle(Action<int> handle) => viewModeHandles.Add(handle);
    public void SetPersionViewMode(PersionViewModeState mode)
    {
        viewMode = mode;
        foreach (var h in viewModeHandles.ToArray()) h((int)mode);
    }
    public bool IsThirdPersionMode() => thirdPersion;
    public void SwitchThirdPersionMode() => thirdPersion = !thirdPersion;
    public void SwitchThirdPersionMode(bool on, bool immediately) => thirdPersion = on;
    public void SwitchMainCamera(bool on) => mainCameraOn = on;
    public Vector3 GetCurrentGravityDirection() => gravityDirection;
    public Transform GetMainCamera() => mainCamera ? mainCamera : mainCamera = new GameObject("MainCamera").transform;
    public Transform GetCameraRigOriginal() => cameraRig ? cameraRig : cameraRig = new GameObject("CameraRigOriginal").transform;
    /// <summary>The avatar body (first person) or the third-person agent.</summary>
    public Transform GetAvatarBody(bool thirdPersionAgent) => thirdPersionAgent
        ? (agent ? agent : agent = new GameObject("ThirdPersionAgent").transform)
        : (body ? body : body = new GameObject("AvatarBody").transform);
}
