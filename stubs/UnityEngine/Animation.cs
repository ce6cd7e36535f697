// Stand-in for Unity's legacy Animation and its clip states, the Animator's parameters, and
// Object.FindObjectsOfType. Nothing moves: they keep what is set through them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        readonly HashSet<string> playing = new HashSet<string>();
        /// <summary>A clip the model would hold is made blank on first use.</summary>
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState { name = name };
        public bool Play(string name) { playing.Add(name); return true; }
        public void Stop(string name) => playing.Remove(name);
        public bool IsPlaying(string name) => playing.Contains(name);
    }

    public partial class AnimationState
    {
        public string name;
        public float speed = 1f;
        public static implicit operator bool(AnimationState s) => !(s is null);
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }

    public partial class Object
    {
        /// <summary>The active components of a type in the loaded scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<T>(false)).ToArray();
    }
}
