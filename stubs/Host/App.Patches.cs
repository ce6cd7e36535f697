// Stand-in for the app's classes that the hot-fix code patches (GUIManager.SystemMemuEnable, InfoController.InfoLog,
// Reporter.SaveLogsToDevice, SocketIOConnect.DisConnectSocketIO, GME.MultMic/MultMicTemp) and for the injected
// hand-over: with the hot-fix assembly loaded, the patched method calls the static method of the same name in its
// patch class, with itself as `self`. ILReflectionTool reads and writes the private fields the patches name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SocketIO;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable CS0169, CS0414 // private fields read and written by the patches through ILReflectionTool

/// <summary>The app's injected hand-over to a static patch of the hot-fix assembly.</summary>
public static partial class HotfixPatch
{
    static readonly Dictionary<(string, string), MethodInfo> found = new Dictionary<(string, string), MethodInfo>();

    /// <summary>Runs <paramref name="patchClass"/>.<paramref name="method"/>(self, args...) where the hot-fix assembly has it; null where not.</summary>
    public static object Call(string patchClass, string method, params object[] args)
    {
        return Method(patchClass, method)?.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    /// <summary>Runs the patch with self first; false where the hot-fix assembly has none.</summary>
    public static bool Run(string patchClass, string method, object self, params object[] args)
    {
        var m = Method(patchClass, method);
        m?.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new[] { self }.Concat(args).ToArray(), null);
        return m != null;
    }

    static MethodInfo Method(string patchClass, string method)
    {
        if (!found.TryGetValue((patchClass, method), out var m))
            found[(patchClass, method)] = m = HotfixAssembly()?.GetType(patchClass)?.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        return m;
    }

    static Assembly HotfixAssembly()
    {
        try { return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "HotFix_Project") ?? Assembly.Load("HotFix_Project"); }
        catch (IOException) { return null; }
    }
}

/// <summary>The app's reflection helper: private fields and methods by name, up the base types.</summary>
public static partial class ILReflectionTool
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static T Find<T>(object obj, string name, Func<Type, T> get) where T : MemberInfo
    {
        for (var t = obj.GetType(); t != null; t = t.BaseType) { var m = get(t); if (m != null) return m; }
        throw new MissingMemberException(obj.GetType().Name, name);
    }
    public static object GetPrivateField(object obj, string name) => Find(obj, name, t => t.GetField(name, Any)).GetValue(obj);
    public static void SetPrivateField(object obj, string name, object value) => Find(obj, name, t => t.GetField(name, Any)).SetValue(obj, value);
    public static object CallPrivateMethod(object obj, string name, params object[] args) =>
        Find(obj, name, t => t.GetMethod(name, Any)).Invoke(obj, BindingFlags.DoNotWrapExceptions, null, args, null);
}

public partial class mStaticThings
{
    public string nowRoomChID = "";
    public bool nowRoomVoiceUpEnabled;
}

public partial class GameManager
{
    public List<string> CheckAvatarList = new List<string>();
}

public partial class GUIManager
{
    public GameObject UICanvasMain = new GameObject("UICanvasMain");
    /// <summary>Set when the menu root is placed in front of the user.</summary>
    public bool menuRootPlaced;
    public void SetMenuRoot() => menuRootPlaced = true;
    public void SystemMemuEnable(bool en, bool mask = false) => HotfixPatch.Call("HotfixCode_GUIManager", nameof(SystemMemuEnable), this, en, mask);
}

/// <summary>The app's toast: panels, texts and kind icons, hidden again by mHidePanel.</summary>
public partial class InfoController : MonoBehaviour
{
    public List<GameObject> infopanels = new List<GameObject>();
    public List<Text> infotxts = new List<Text>();
    public List<Image> LogKindImage = new List<Image>();
    public List<Sprite> TipKindSprites = new[] { "Yellow", "Red", "Green", "White" }.Select(n => new Sprite { name = n }).ToList();

    public InfoController()
    {
        var panel = new GameObject("InfoPanel");
        panel.SetActive(false);
        infopanels.Add(panel);
        infotxts.Add(new GameObject("InfoText").AddComponent<Text>());
        LogKindImage.Add(new GameObject("InfoKind").AddComponent<Image>());
        infotxts[0].transform.SetParent(panel.transform, false);
        LogKindImage[0].transform.SetParent(panel.transform, false);
    }

    void HandOverInfoLog(string info, InfoColor infocol, float showtime) => HotfixPatch.Call("Hotfixlog", nameof(InfoLog), this, info, infocol, showtime);
    void mHidePanel() { foreach (var p in infopanels) p.SetActive(false); }
}

/// <summary>The "Log Viewer" asset: keeps what Debug writes (read from the engine's log each frame).</summary>
public partial class Reporter : MonoBehaviour
{
    public enum _LogType { Assert, Error, Exception, Log, Warning }
    public partial class Log { public _LogType logType; public string condition = "", stacktrace = ""; }

    List<Log> logs = new List<Log>();
    int seen;

    void Update()
    {
        for (; seen < Engine.Log.Count; seen++)
        {
            var line = Engine.Log[seen];
            var kind = new[] { _LogType.Error, _LogType.Warning, _LogType.Exception }.FirstOrDefault(k => line.StartsWith("[" + k + "] "), _LogType.Log);
            logs.Add(new Log { logType = kind, condition = kind == _LogType.Log ? line : line.Substring(kind.ToString().Length + 3) });
        }
    }

    public void SaveLogsToDevice() => HotfixPatch.Call("Hotfixdebug", nameof(SaveLogsToDevice), this);
}

/// <summary>The app's room socket: its private session flags; DisConeectTemp closes the socket object.</summary>
public partial class SocketIOConnect : MonoBehaviour
{
    bool sendedready;
    bool SocketConnectionMark;
    GameObject socketObj;
    SocketIOComponent socket;

    void ClearWsAvatar() => GameManager.Instance.avatarManager.ClearAvatars();
    public void DisConeectTemp()
    {
        if (socketObj) Destroy(socketObj);
        socketObj = null;
        socket = null;
    }
    public void DisConnectSocketIO() => HotfixPatch.Call("HotfixSocketIoConnet", nameof(DisConnectSocketIO), this);
}

/// <summary>The app's GME voice component; its mic buttons hand over to the patch.</summary>
public partial class GME : MonoBehaviour
{
    static GME i;
    static GME() { Engine.AddResetHook(() => i = null); }
    public static GME I => i ? i : (i = new GameObject("GME").AddComponent<GME>());

    public void MultMic(bool mul) => HotfixPatch.Call("Hotfix_GME", nameof(MultMic), this, mul);
    public void MultMicTemp(bool mul) => HotfixPatch.Call("Hotfix_GME", nameof(MultMicTemp), this, mul);
}
