// Stand-in for Unity's player loop: the frame driver (Engine, not a Unity API), simulated Time, coroutines and
// their yield instructions, Debug writing to the console, PlayerPrefs, Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Runs frames: Start, Update, coroutines, frame hooks (delayed messages, timers), pending destroys, time step.</summary>
    public static partial class Engine
    {
        public const float FrameStep = 0.02f;
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly List<Action> hooks = new List<Action>();
        static readonly List<Action> resets = new List<Action>();
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static readonly List<Func<bool>> pending = new List<Func<bool>>();

        /// <summary>Every line written through Debug (and the app's info log) since the last reset.</summary>
        public static readonly List<string> Log = new List<string>();
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>A subsystem (messages, timers, tweens) asks to run once a frame, after coroutines.</summary>
        public static void AddFrameHook(Action hook) { if (!hooks.Contains(hook)) hooks.Add(hook); }
        /// <summary>A subsystem asks to be cleared by <see cref="Reset"/>.</summary>
        public static void AddResetHook(Action reset) { if (!resets.Contains(reset)) resets.Add(reset); }

        /// <summary>Destroys everything and starts time, prefs, keys and the log anew.</summary>
        public static void Reset()
        {
            WaitForRequests(10); // a request still in flight would reach the server after its reset
            foreach (var r in roots.ToArray()) r.gameObject.DestroyNow();
            roots.Clear(); behaviours.Clear(); routines.Clear(); destroys.Clear(); pressed.Clear(); down.Clear(); pending.Clear();
            foreach (var reset in resets.ToArray()) reset();
            PlayerPrefs.DeleteAll();
            Log.Clear();
            time = 0; frameCount = 0;
        }

        /// <summary>A key a test presses: it is down during the next frame.</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        /// <summary>Runs one frame. Web requests in flight are first let finish (real time), so simulated time never outruns them.</summary>
        public static void Step()
        {
            WaitForRequests(60);
            down.Clear(); down.UnionWith(pressed); pressed.Clear();
            foreach (var b in behaviours.ToArray())
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Invoke(b, "Start"); }
            // Only Start and Update are sent by the frame loop; Unity also calls FixedUpdate and
            // LateUpdate each frame, which never run here.
            foreach (var b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Invoke(b, "Update");
            foreach (var r in routines.ToArray()) if (routines.Contains(r)) r.Resume();
            foreach (var h in hooks.ToArray()) Guard(h);
            foreach (var d in destroys.ToArray())
                if (d.at <= time) { destroys.Remove(d); d.obj.DestroyNow(); }
            behaviours.RemoveAll(b => b.destroyed);
            time += FrameStep; frameCount++;
        }

        static void WaitForRequests(int seconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (pending.Any(p => !p()) && DateTime.UtcNow < deadline) System.Threading.Thread.Sleep(2);
            pending.RemoveAll(p => p());
        }

        /// <summary>Runs frames for a span of simulated seconds.</summary>
        public static void Run(float seconds) { var end = time + seconds; while (time < end - 1e-4f) Step(); }
        /// <summary>Runs frames until the condition holds or the frame limit passes; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Step(); }
            return condition();
        }

        internal static void Register(Behaviour b)
        {
            behaviours.Add(b);
            if (b.gameObject.activeInHierarchy) b.Activated();
        }
        internal static void ScheduleDestroy(Object obj, float t) => destroys.Add((obj, time + t));

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        /// <summary>Calls a Unity message (Awake, Start, ...) as Unity does; an exception is logged and the frame goes on.</summary>
        internal static void Invoke(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m != null) Guard(() => m.Invoke(b, null));
        }
        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            if (e == null) return null;
            var r = new Routine(owner, e);
            routines.Add(r);
            r.Resume();
            return r.handle;
        }
        internal static void StopCoroutine(MonoBehaviour owner, object routine) =>
            routines.RemoveAll(r => r.owner == (object)owner && (r.root == routine || r.handle == routine));
        internal static void StopCoroutines(Behaviour owner) => routines.RemoveAll(r => r.owner == (object)owner);
        internal static bool Running(Coroutine c) => routines.Any(r => r.handle == c);

        sealed class Routine
        {
            public readonly MonoBehaviour owner;
            public readonly IEnumerator root;
            public readonly Coroutine handle = new Coroutine();
            readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            object waitOn;
            public Routine(MonoBehaviour owner, IEnumerator e) { this.owner = owner; root = e; stack.Push(e); }

            bool Waiting()
            {
                switch (waitOn)
                {
                    case WaitForSeconds w: return time < w.until;
                    // WaitForSecondsRealtime counts simulated time like WaitForSeconds, not the
                    // wall clock Unity uses.
                    case WaitForSecondsRealtime w: return time < w.until;
                    case AsyncOperation op: return !op.isDone;
                    case Coroutine c: return Running(c);
                    case CustomYieldInstruction cy: return cy.keepWaiting;
                    // Null, WaitForEndOfFrame and any other value wait a single frame, resuming in
                    // the next Step's coroutine pass; Unity resumes WaitForEndOfFrame at the end
                    // of the same frame.
                    default: return false;
                }
            }

            public void Resume()
            {
                if (Waiting()) return;
                waitOn = null;
                while (stack.Count > 0)
                {
                    bool moved;
                    try { moved = stack.Peek().MoveNext(); }
                    catch (Exception e) { Debug.LogException(e); routines.Remove(this); return; }
                    if (!routines.Contains(this)) return;
                    if (!moved) { stack.Pop(); continue; }
                    var y = stack.Peek().Current;
                    if (y is IEnumerator nested) { stack.Push(nested); continue; }
                    if (y is WaitForSeconds w) w.until = time + w.seconds;
                    if (y is WaitForSecondsRealtime wr) wr.until = time + wr.seconds;
                    waitOn = y;
                    return;
                }
                routines.Remove(this);
            }
        }
    }

    public sealed partial class Coroutine : YieldInstruction { internal Coroutine() { } }
    public partial class YieldInstruction { }
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds; internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed partial class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds; internal float until;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected internal set; }
        /// <summary>
        /// Progress is only 0 or 1 and allowSceneActivation is stored but never read, so operations
        /// report done at once, where Unity reports progress as it goes and, with activation off,
        /// holds a scene load at 0.9 without finishing.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public static partial class Time
    {
        public static float time => Engine.time;
        /// <summary>
        /// Unscaled and real-time values all read the simulated clock, and both delta times give
        /// the fixed FrameStep, whereas Unity measures wall-clock time and each frame's actual
        /// length.
        /// </summary>
        public static float unscaledTime => Engine.time;
        public static float realtimeSinceStartup => Engine.time;
        public static float deltaTime => Engine.FrameStep;
        public static float unscaledDeltaTime => Engine.FrameStep;
        public static int frameCount => Engine.frameCount;
        /// <summary>
        /// timeScale is kept but nothing reads it: time and deltaTime are not scaled as they are in
        /// Unity.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
    }

    public static partial class Debug
    {
        public static void Log(object message) => Write(message?.ToString());
        public static void LogWarning(object message) => Write("[Warning] " + message);
        public static void LogError(object message) => Write("[Error] " + message);
        public static void LogException(Exception e) => Write("[Exception] " + e.GetType().Name + ": " + e.Message + " at " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
        internal static void Write(string line)
        {
            Engine.Log.Add(line);
            Console.WriteLine(line);
        }
    }

    public static partial class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void SetString(string key, string value) => values[key] = value;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Save does nothing and values live only in memory, cleared by Engine.Reset; Unity writes
        /// them to persistent storage.
        /// </summary>
        public static void Save() { }
    }

    public static partial class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.down.Contains(key);
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, K = 107, L = 108, V = 118, LeftShift = 304 }
}
