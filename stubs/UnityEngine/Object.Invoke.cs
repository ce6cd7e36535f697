// Stand-in for MonoBehaviour.Invoke/CancelInvoke (a method called by name after a delay, on simulated time)
// and Component.GetComponentInParent.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour
    {
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static MonoBehaviour()
        {
            Engine.AddResetHook(invokes.Clear);
            Engine.AddFrameHook(() =>
            {
                foreach (var i in invokes.ToArray())
                    if (i.at <= Time.time && invokes.Remove(i) && !i.owner.destroyed)
                        Engine.Guard(() => i.owner.GetType().GetMethod(i.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(i.owner, null));
            });
        }
        public void Invoke(string methodName, float time) => invokes.Add((this, methodName, Time.time + time));
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        public bool IsInvoking(string methodName) => invokes.Any(i => i.owner == (object)this && i.method == methodName);
    }

    public partial class Component
    {
        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched here too, while Unity's overload without
            // includeInactive skips inactive objects.
            for (var t = transform; !(t is null); t = t.parent)
                if (t.gameObject.FindComponent(typeof(T)) is T found) return found;
            return default;
        }
    }
}
