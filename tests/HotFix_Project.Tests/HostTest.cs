using System.Collections.Generic;
using System.Linq;
using FrameWork;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh engine, app and server, with the app's settings pointed at the server.</summary>
public abstract class HostTest
{
    protected static AppServer Server => AppServer.Current;

    /// <summary>
    /// Engine, server and static app data are shared by every test, so each is reset here and the
    /// tests run one at a time.
    /// </summary>
    protected HostTest()
    {
        Engine.Reset();
        Server.Reset();
        Server.PointAppHere();
        mStaticData.groupData = null;
        mStaticData.SavedNickName = null;
    }

    /// <summary>Hosts a class as the app's scene does; set-up before it wakes goes in <paramref name="beforeAwake"/>.</summary>
    protected static T Host<T>(System.Action<GeneralScriptBehaviour> beforeAwake = null) where T : HFGenerateBase
    {
        var go = new GameObject(typeof(T).Name);
        // Kept inactive while a set-up is pending, so the hosted class does not wake before
        // beforeAwake has filled in its scene data.
        go.SetActive(beforeAwake == null);
        var script = GeneralScriptBehaviour.Host<T>(go);
        if (beforeAwake != null) { beforeAwake(script.BaseMono); go.SetActive(true); }
        return script;
    }

    /// <summary>The children along a path under an object the test made, added where missing as its scene would hold them.</summary>
    protected static Transform Child(Component under, string path)
    {
        var t = under.transform;
        foreach (var part in path.Split('/'))
        {
            var next = t.Find(part);
            // A missing part is made with its local transform kept, as a scene child would have.
            if (next == null) { next = new GameObject(part).transform; next.SetParent(t, false); }
            t = next;
        }
        return t;
    }
    protected static T ED<T>(HFGenerateBase s, int i) => s.BaseMono.ExtralDatas[i].Target.GetComponent<T>();
    protected static bool Logged(string text) => Engine.Log.Any(l => l.Contains(text));
    /// <summary>
    /// Calls the listeners directly, whatever the button's interactable state.
    /// </summary>
    protected static void Click(HFGenerateBase s, int i) => ED<UnityEngine.UI.Button>(s, i).onClick.Invoke();

    /// <summary>Records the FrameWork messages sent to the ids it listens on.</summary>
    protected class Recorder : HFGenerateBaseMsg
    {
        public readonly List<(int id, object data)> Got = new List<(int, object)>();
        /// <summary>
        /// Data that is not a OneParamMsg is recorded as null.
        /// </summary>
        public override void HandleMsg(int msgId, object data) => Got.Add((msgId, (data as OneParamMsg)?.data1));
        public static Recorder Listen(params int[] ids)
        {
            var r = GeneralScriptBehaviour.Host<Recorder>(new GameObject("Recorder"));
            r.BaseMono.InitMsg(ids.ToList());
            return r;
        }
    }
}
