// Stand-in for what the big-screen placement panel (ScreenPanel) calls on the app: the big screen shown or hidden
// and its placement steps, the app's PC platform check, the app's Agora share message ids and room-data key.
// Plain state: each keeps what is set through it.
using UnityEngine;

public partial class mStaticThings
{
    GameObject bigscreenObj;
    /// <summary>The room's big screen; shown or hidden by BigScreenController.EnableBigscreen.</summary>
    public GameObject BigscreenObj => bigscreenObj ? bigscreenObj : bigscreenObj = new GameObject("BigscreenObj");
}

public partial class BigScreenController
{
    /// <summary>Placement steps added up: position offset, scale, bend, rotation.</summary>
    public Vector3 pos;
    public float scale = 1, bend, rotate;
    public void EnableBigscreen(bool on) => mStaticThings.I.BigscreenObj.SetActive(on);
    public void SetBigscreenPosX(float d) => pos.x += d;
    public void SetBigscreenPosY(float d) => pos.y += d;
    public void SetBigscreenPosZ(float d) => pos.z += d;
    public void SetBigscreenScale(float d) => scale += d;
    public void SetAddBigscreenBend(float d) => bend += d;
    public void SetBigscreenRotate(float d) => rotate += d;
}

public partial class AgoraScreenShareControllerForPC
{
    public static bool IsApplicationRunInPC() => Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor
        || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
}

public enum AgoraMessageType { Agora_ShareDefaultScreen, Agora_StartShareCamera, Agora_StartShareScreen, Agora_StopShareCamera, Agora_StopShareScreen }

public enum VRControllerKeyName { BigScreenIsShow }
