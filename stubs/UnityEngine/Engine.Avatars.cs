// Stand-in for the parts of Unity's object model, math, input and system info that the avatar code uses:
// Instantiate (a deep copy of the hierarchy, references inside it re-pointed), FindObjectOfType, Transform
// up/forward, LookRotation/FromToRotation/Slerp, key release, SystemInfo; and, for the frame driver, the
// app's pause and quit (OnApplicationPause, OnApplicationQuit on every behaviour).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)CloneTree(go);
            if (original is Component c)
            {
                var copy = CloneTree(c.gameObject);
                return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
            }
            var asset = original.CloneAsset();
            asset.name = original.name + "(Clone)";
            return (T)asset;
        }
        /// <summary>A copy's own work after its fields are copied, before it wakes (a hot-fix host hosts a new instance of its class).</summary>
        internal virtual void Copied(Component original, Func<object, object> remap) { }
        /// <summary>An asset's copy; assets holding collections copy them.</summary>
        protected internal virtual Object CloneAsset() => (Object)MemberwiseClone();

        /// <summary>Copies a hierarchy as Unity does: components with their fields, references inside it re-pointed, events
        /// without the listeners added at run time, [NonSerialized] fields left as made; Awake after.</summary>
        static GameObject CloneTree(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component from, Component to)>();
            var root = Copy(original, null, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs)
                for (var t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized) continue;
                        var v = f.GetValue(from);
                        f.SetValue(to, v is Events.UnityEventBase ? Activator.CreateInstance(v.GetType()) : v != null && map.TryGetValue(v, out var m) ? m : v);
                    }
            foreach (var (from, to) in pairs) to.Copied(from, v => v != null && map.TryGetValue(v, out var m) ? m : v);
            foreach (var (_, to) in pairs) if (to is Behaviour b) Engine.Register(b);
            root.activeSelfValue = false;
            root.SetActive(original.activeSelf);
            return root;
        }
        static GameObject Copy(GameObject from, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(from.name) { tag = from.tag, layer = from.layer, scene = from.scene };
            go.activeSelfValue = parent is null || from.activeSelf;
            map[from] = go; map[from.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = from.transform.localPosition;
            go.transform.localRotation = from.transform.localRotation;
            go.transform.localScale = from.transform.localScale;
            if (from.transform is RectTransform rf && go.transform is RectTransform rt) { rt.sizeDelta = rf.sizeDelta; rt.anchoredPosition = rf.anchoredPosition; }
            foreach (var c in from.components.Where(c => !(c is Transform) && !c.destroyed).ToArray())
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObjectRef = go;
                go.components.Add(n);
                map[c] = n; pairs.Add((c, n));
            }
            foreach (var child in from.transform.children.ToArray()) Copy(child.gameObject, go.transform, map, pairs);
            return go;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Component>(false)).OfType<T>().FirstOrDefault();
    }

    public partial class Transform
    {
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
    }

    public partial class RectTransform
    {
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); } }
    }

    public partial struct Vector3
    {
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal)
        {
            var n = normal.normalized;
            return v - n * Dot(v, n);
        }
    }

    public partial struct Quaternion
    {
        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var f = forward.normalized;
            if (f == Vector3.zero) return identity;
            var r = Vector3.Cross(up, f).normalized;
            if (r == Vector3.zero) return FromToRotation(Vector3.forward, f);
            var u = Vector3.Cross(f, r);
            // Rotation matrix with columns r, u, f to a quaternion.
            float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4);
            }
            if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
                return new Quaternion(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
                return new Quaternion((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s);
            }
            float s2 = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
            return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, s2 / 4, (m10 - m01) / s2);
        }
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            var a = from.normalized; var b = to.normalized;
            float d = Vector3.Dot(a, b);
            if (d < -0.99999f)
            {
                var axis = Vector3.Cross(Vector3.right, a);
                if (axis.magnitude < 1e-4f) axis = Vector3.Cross(Vector3.up, a);
                return AngleAxis(180, axis);
            }
            var c = Vector3.Cross(a, b);
            var q = new Quaternion(c.x, c.y, c.z, 1 + d);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float wa = 1 - t, wb = t;
            if (dot < 0.9995f)
            {
                double th = Math.Acos(dot), s = Math.Sin(th);
                wa = (float)(Math.Sin((1 - t) * th) / s); wb = (float)(Math.Sin(t * th) / s);
            }
            var q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public static partial class Input
    {
        static readonly Dictionary<KeyCode, int> releasedAt = new Dictionary<KeyCode, int>();
        static Input() { Engine.AddResetHook(releasedAt.Clear); }
        /// <summary>A key a test lets go of: it is up during the next frame.</summary>
        internal static void Release(KeyCode key) => releasedAt[key] = Engine.frameCount;
        public static bool GetKeyUp(KeyCode key) => releasedAt.TryGetValue(key, out var f) && f == Engine.frameCount;
    }

    public static partial class Engine
    {
        /// <summary>A key a test lets go of: it is up during the next frame.</summary>
        public static void ReleaseKey(KeyCode key) => Input.Release(key);
        /// <summary>The app goes to the background or comes back: OnApplicationPause(bool) on every behaviour.</summary>
        public static void Pause(bool paused) => Broadcast("OnApplicationPause", false, paused);
        /// <summary>Calls an app event (OnApplicationPause, OnApplicationQuit) on every behaviour that has it; on quit the last
        /// made first, as a scene is torn down.</summary>
        internal static void Broadcast(string method, bool lastFirst, params object[] args)
        {
            foreach (var b in lastFirst ? behaviours.ToArray().Reverse() : behaviours.ToArray())
            {
                MethodInfo m = null;
                for (var t = b.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args.Select(a => a.GetType()).ToArray(), null);
                if (m != null && !b.destroyed) Guard(() => m.Invoke(b, args));
            }
        }
    }

    public static partial class SystemInfo
    {
        static readonly int machineMemory = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        static SystemInfo() { Engine.AddResetHook(() => systemMemorySize = machineMemory); }
        /// <summary>The machine's memory in MB; a test may set it.</summary>
        public static int systemMemorySize { get; set; } = machineMemory;
    }
}
