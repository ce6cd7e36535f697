// Stand-in for the app's hot-fix host: the behaviours that host a hot-fix class on a GameObject
// (GeneralScriptBehaviour, MsgHandler) with their scene data (ExtralDatas, ExtralDataObjs, ExtralDataInfos),
// the hot-fix base classes, and the FrameWork message centre behind OneParamMsg and HandleMsg.
using System;
using System.Collections.Generic;
using System.Linq;
using FrameWork;
using UnityEngine;

public partial class HFGenerateBase
{
    public GeneralScriptBehaviour BaseMono;
    public virtual void Init() { }
    public virtual void Awake() { }
    public virtual void Start() { }
    public virtual void Update() { }
    public virtual void OnEnable() { }
    public virtual void OnDisable() { }
    public virtual void OnDestroy() { }
}

public partial class HFGenerateBaseMsg : HFGenerateBase
{
    public new MsgHandler BaseMono => (MsgHandler)base.BaseMono;
    public virtual void HandleMsg(int msgId, object data) { }
}

/// <summary>Hosts one hot-fix class on a GameObject and hands it the Unity lifecycle.</summary>
public partial class GeneralScriptBehaviour : MonoBehaviour
{
    [NonSerialized] public HFGenerateBase script;
    [NonSerialized] public readonly ExtralDataList<ExtralData> ExtralDatas;
    [NonSerialized] public readonly ExtralDataList<ExtralDataObj> ExtralDataObjs;
    [NonSerialized] public readonly ExtralDataList<ExtralDataInfo> ExtralDataInfos;

    /// <summary>Hosting a hot-fix class brings the app's room connection, file cache, voice and PC capture up; the voice and
    /// capture listen again after each reset (their hooks come after the dispatcher's own, which clears listeners).</summary>
    static GeneralScriptBehaviour()
    {
        RoomServer.Start(); FileCache.Start();
        foreach (var listen in new Action[] { GME.ListenVoice, AgoraScreenShareControllerForPC.Listen }) { listen(); Engine.AddResetHook(listen); }
    }

    public GeneralScriptBehaviour()
    {
        ExtralDatas = new ExtralDataList<ExtralData>(i => new ExtralData { owner = this, index = i });
        ExtralDataObjs = new ExtralDataList<ExtralDataObj>(i => new ExtralDataObj { owner = this, index = i });
        ExtralDataInfos = new ExtralDataList<ExtralDataInfo>(i => new ExtralDataInfo());
    }

    /// <summary>Hosts a hot-fix class on a GameObject, as the app's scenes do; it starts as Unity would start it. Its scene
    /// holds (at least) eight ExtralDatas entries, blank, so that a class that counts them before reading finds them.</summary>
    public static HFGenerateBase Host(GameObject go, Type type)
    {
        var script = (HFGenerateBase)Activator.CreateInstance(type, true);
        go.scene = true;
        var hostType = typeof(HFGenerateBaseMsg).IsAssignableFrom(type) ? typeof(MsgHandler) : typeof(GeneralScriptBehaviour);
        go.AddComponent(hostType, c => { ((GeneralScriptBehaviour)c).script = script; script.BaseMono = (GeneralScriptBehaviour)c; _ = script.BaseMono.ExtralDatas[7]; });
        return script;
    }
    public static T Host<T>(GameObject go) where T : HFGenerateBase => (T)Host(go, typeof(T));

    /// <summary>A copy hosts a new instance of the class, its scene data pointing into the copy, as the app's host does.</summary>
    internal override void Copied(Component original, Func<object, object> remap)
    {
        var o = (GeneralScriptBehaviour)original;
        for (int i = 0; i < o.ExtralDatas.Length; i++) o.ExtralDatas[i].CopyTo(ExtralDatas[i], remap);
        for (int i = 0; i < o.ExtralDataObjs.Length; i++) ExtralDataObjs[i].Target = (UnityEngine.Object)remap(o.ExtralDataObjs[i].target);
        for (int i = 0; i < o.ExtralDataInfos.Length; i++) ExtralDataInfos[i] = o.ExtralDataInfos[i];
        if (o.script != null) { script = (HFGenerateBase)Activator.CreateInstance(o.script.GetType(), true); script.BaseMono = this; }
    }

    void Awake() { script?.Init(); script?.Awake(); }
    void OnEnable() => script?.OnEnable();
    void Start() => script?.Start();
    void Update() => script?.Update();
    void OnDisable() => script?.OnDisable();
    protected virtual void OnDestroy() => script?.OnDestroy();
}

/// <summary>A host whose class takes FrameWork messages: InitMsg registers the ids routed to its HandleMsg.</summary>
public partial class MsgHandler : GeneralScriptBehaviour
{
    public void InitMsg(List<int> msgIds) { foreach (var id in msgIds) MsgCenter.Register(id, this); }
    internal void Handle(int msgId, object data) => ((HFGenerateBaseMsg)script).HandleMsg(msgId, data);
    protected override void OnDestroy() { MsgCenter.Unregister(this); base.OnDestroy(); }
}

/// <summary>Scene data of a host, made blank on first use as the scene would have held it.</summary>
public partial class ExtralDataList<T>
{
    readonly List<T> items = new List<T>();
    readonly Func<int, T> make;
    internal ExtralDataList(Func<int, T> make) { this.make = make; }
    public int Length => items.Count;
    /// <summary>Nested entries (Info) are read as arrays and set from them, as in the app's scenes.</summary>
    public static implicit operator T[](ExtralDataList<T> list) => list.items.ToArray();
    public static implicit operator ExtralDataList<T>(T[] array)
    {
        var list = new ExtralDataList<T>(null);
        list.items.AddRange(array);
        return list;
    }
    public T this[int index]
    {
        get { while (items.Count <= index) items.Add(make(items.Count)); return items[index]; }
        set { var _ = this[index]; items[index] = value; }
    }
}

public partial class ExtralData
{
    internal GeneralScriptBehaviour owner;
    internal ExtralData parent;
    internal int index;
    Transform target;
    public string OtherData;
    public ExtralDataList<ExtralData> Info;
    public ExtralData() { Info = new ExtralDataList<ExtralData>(i => new ExtralData { parent = this, index = i }); }
    internal void CopyTo(ExtralData copy, Func<object, object> remap)
    {
        (copy.target, copy.OtherData) = ((Transform)remap(target), OtherData);
        for (int i = 0; i < Info.Length; i++) Info[i].CopyTo(copy.Info[i], remap);
    }
    public Transform Target
    {
        get
        {
            var under = owner != null ? owner.transform : parent?.Target;
            if (target is null && under != null)
            {
                target = new GameObject(under.name + (owner != null ? ".ExtralDatas" : ".Info") + index).transform;
                target.SetParent(under, false);
            }
            return target;
        }
        set => target = value;
    }
}

public partial class ExtralDataObj
{
    internal GeneralScriptBehaviour owner;
    internal int index;
    internal UnityEngine.Object target;
    public ExtralDataObj[] Info = new ExtralDataObj[0];
    public UnityEngine.Object Target
    {
        get => target ??= owner == null ? null : new GameObject(owner.name + ".ExtralDataObjs" + index);
        set => target = value;
    }
}

public partial class ExtralDataInfo
{
    public Vector3[] vector3Data = new Vector3[0];
}

public static partial class Tools
{
    public static List<int> EnumToList(Type enumType) => Enum.GetValues(enumType).Cast<object>().Select(Convert.ToInt32).ToList();
}

namespace FrameWork
{
    /// <summary>The app's message centre: ids registered by MsgHandler.InitMsg, delivered at once to HandleMsg.</summary>
    public static partial class MsgCenter
    {
        static readonly Dictionary<int, List<MsgHandler>> handlers = new Dictionary<int, List<MsgHandler>>();
        static MsgCenter() { Engine.AddResetHook(handlers.Clear); }

        internal static void Register(int id, MsgHandler h)
        {
            if (!handlers.TryGetValue(id, out var list)) handlers[id] = list = new List<MsgHandler>();
            if (!list.Contains(h)) list.Add(h);
        }
        internal static void Unregister(MsgHandler h) { foreach (var list in handlers.Values) list.Remove(h); }

        public static void Send(int id, object msg)
        {
            if (!handlers.TryGetValue(id, out var list)) return;
            foreach (var h in list.ToArray()) if (h) Engine.Guard(() => h.Handle(id, msg));
        }
    }

    public partial class OneParamMsg
    {
        public object data1;
        public static OneParamMsg AutoAllocate(int msgId, object data1) { var m = new OneParamMsg { data1 = data1 }; MsgCenter.Send(msgId, m); return m; }
    }
}

/// <summary>Finds the hot-fix class hosted on an object; one the scene would have held is hosted there on first use.</summary>
public static partial class ILGameObjectTool
{
    public static T GetILComponent<T>(this GameObject go) where T : HFGenerateBase
    {
        foreach (var host in go.GetComponents<GeneralScriptBehaviour>())
            if (host.script is T found) return found;
        return GeneralScriptBehaviour.Host<T>(go);
    }
    public static T GetILComponent<T>(this Transform t) where T : HFGenerateBase => t.gameObject.GetILComponent<T>();
}
