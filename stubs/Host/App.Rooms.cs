// Stand-in for the app's parts that the in-room menus and the space/room panels call: the GUI manager's room
// panels and CR link, the drawing pen, the exit dialog, the photo taker, the screen gamepad; plain state that
// keeps what is set and records what is sent.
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

public partial class SelfEyeCameraController
{
    static SelfEyeCameraController i;
    static SelfEyeCameraController() { Engine.AddResetHook(() => i = null); }
    public static SelfEyeCameraController I => i ??= new SelfEyeCameraController();
    public GameObject ScreenGamepad = new GameObject("ScreenGamepad");
}

public partial class mStaticThings { public bool isdrawingon; }

public partial class UserLoginController
{
    /// <summary>The app's loading mask, shown while a room or space is being fetched.</summary>
    public GameObject PanelMask = new GameObject("UserLoginPanelMask");
    public void SetLoadingPanelEnabled(bool en) => PanelMask.SetActive(en);
}
