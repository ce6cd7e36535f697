// Stand-in for Unity's object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
// A real hierarchy with names and paths, activation with OnEnable/OnDisable, Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj, float t = 0f) { if (!(obj is null)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!(obj is null)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }
        /// <summary>
        /// Returns the bare name, while Unity's Object.ToString adds the type in parentheses, as in
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        /// <summary>What the scene would have held: an object the stand-ins make (the app's own objects, blank scene data,
        /// objects found by name, what is looked up under them) or host a hot-fix class on. One made with new GameObject
        /// by the project's code, a run or a test is not: as in Unity, a missing component or child of it is null.</summary>
        internal bool scene;
        /// <summary>Components that the project's code adds and sets up itself where it finds none: never made blank.</summary>
        static readonly HashSet<Type> addedByCode = new HashSet<Type> { typeof(Rigidbody), typeof(CapsuleCollider) };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject() : this("New Game Object", Assembly.GetCallingAssembly()) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject(string name) : this(name, Assembly.GetCallingAssembly()) { }
        GameObject(string name, Assembly maker)
        {
            this.name = name;
            scene = maker == typeof(GameObject).Assembly;
            // Every object gets a RectTransform here, while in Unity a plain GameObject has a
            // Transform and GetComponent<RectTransform> on it gives null.
            transform = new RectTransform();
            transform.gameObjectRef = this;
            components.Add(transform);
            Engine.roots.Add(transform);
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) transform.ActivationChanged(!was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponent(type, null);
        /// <summary>Adds a component; <paramref name="beforeAwake"/> runs before its Awake, as serialized fields are set in Unity.</summary>
        internal Component AddComponent(Type type, Action<Component> beforeAwake)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            beforeAwake?.Invoke(c);
            if (c is Behaviour b) Engine.Register(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>A component asked for on a scene object is made blank on first use, unless the code adds it itself.</summary>
        public Component GetComponent(Type type)
        {
            var found = FindComponent(type);
            // Unity returns null for a missing component, but here a scene object gets a fresh one
            // through AddComponent, so a later call finds that same instance.
            if (found is null && scene && !addedByCode.Contains(type) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Component)) found = AddComponent(type);
            return found;
        }
        internal Component FindComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public bool TryGetComponent<T>(out T component)
        {
            component = (T)(object)FindComponent(typeof(T));
            return component != null;
        }
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Finds an active object by name or path; one the scene would have held is made blank.</summary>
        public static GameObject Find(string name)
        {
            foreach (var r in Engine.roots.ToArray())
            {
                if (r.destroyed) continue;
                if (r.name == name && r.gameObject.activeInHierarchy) return r.gameObject;
                var t = name.Contains('/') && name.StartsWith(r.name + "/") ? r.FindPath(name.Substring(r.name.Length + 1), false) : null;
                if (!(t is null)) return t.gameObject;
            }
            // Unity returns null when nothing matches, but this makes a new active root named
            // after the last path part, so "UI/Panel" gives a root "Panel" that a later
            // Find("UI/Panel") misses, which makes yet another one. Because it is made from this
            // assembly, it counts as a scene object.
            return new GameObject(name.Split('/').Last());
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) transform.ActivationChanged(false);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) { if (c is Behaviour b) b.CallDestroy(); c.destroyed = true; }
            transform.SetParent(null);
            Engine.roots.Remove(transform);
            destroyed = true;
        }
    }

    public partial class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef.transform;
        public override string name { get => gameObjectRef?.name; set { if (gameObjectRef != null) gameObjectRef.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        internal override void DestroyNow()
        {
            // Destroying a Transform destroys its whole GameObject here, while Unity refuses and
            // logs an error instead.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            if (this is Behaviour b && gameObject.activeInHierarchy && b.enabled) b.CallDisable();
            if (this is Behaviour bb) bb.CallDestroy();
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Transform parent { get => parentValue; set => SetParent(value); }
        public int childCount => children.Count;
        /// <summary>
        /// Past the end on a scene object, blank children named like "Panel.Child2" are added until
        /// the index exists. Otherwise the list index throws, much as Unity throws for a bad index.
        /// </summary>
        public Transform GetChild(int index) { while (children.Count <= index && gameObject.scene) new GameObject(name + ".Child" + children.Count).transform.SetParent(this, false); return children[index]; }
        public Transform root => parentValue is null ? this : parentValue.root;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentValue is null ? localPosition : parentValue.position + parentValue.rotation * Vector3.Scale(parentValue.lossyScale, localPosition);
            set => localPosition = parentValue is null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue is null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue is null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentValue is null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// worldPositionStays is ignored, so local position, rotation and scale are kept and the
        /// world values shift with the new parent. Unity, given true, adjusts the local values to
        /// keep the world ones.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentValue)) return;
            bool was = gameObject.activeInHierarchy;
            if (parentValue is null) Engine.roots.Remove(this); else parentValue.children.Remove(this);
            parentValue = p;
            if (p is null) Engine.roots.Add(this); else p.children.Add(this);
            bool now = gameObject.activeInHierarchy;
            if (was != now) ActivationChanged(now);
        }
        public void SetAsLastSibling() { if (!(parentValue is null)) { parentValue.children.Remove(this); parentValue.children.Add(this); } }
        public void SetAsFirstSibling() { if (!(parentValue is null)) { parentValue.children.Remove(this); parentValue.children.Insert(0, this); } }
        /// <summary>
        /// A root gives 0 here, while Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentValue is null ? 0 : parentValue.children.IndexOf(this);

        /// <summary>Finds a child by name or path; one under a scene object is made blank on first use.</summary>
        public Transform Find(string path) => FindPath(path, true);
        internal Transform FindPath(string path, bool make)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (next is null)
                {
                    if (!make || !t.gameObject.scene) return null;
                    next = new GameObject(part).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t;
        }

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var c in t.children) Collect(c, includeInactive, list);
        }

        internal void ActivationChanged(bool nowActive)
        {
            foreach (var c in gameObject.components.ToArray())
                if (c is Behaviour b) { if (nowActive) b.Activated(); else b.Deactivated(); }
            foreach (var ch in children.ToArray())
                if (ch.gameObject.activeSelf) ch.ActivationChanged(nowActive);
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public partial class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, started, disabledCalled = true;
        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (!gameObject.activeInHierarchy || !awoken) return;
                if (value) CallEnable(); else CallDisable();
            }
        }

        internal void Activated()
        {
            if (!awoken) { awoken = true; Engine.Invoke(this, "Awake"); }
            if (enabledValue && !destroyed) CallEnable();
        }
        internal void Deactivated() { if (enabledValue && awoken) CallDisable(); }
        internal void CallEnable() { disabledCalled = false; Engine.Invoke(this, "OnEnable"); }
        internal void CallDisable()
        {
            if (disabledCalled) return;
            disabledCalled = true;
            Engine.StopCoroutines(this);
            Engine.Invoke(this, "OnDisable");
        }
        internal void CallDestroy() { if (awoken && !destroyed) { CallDisable(); Engine.Invoke(this, "OnDestroy"); } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
        public static void print(object message) => Debug.Log(message);
    }
}
