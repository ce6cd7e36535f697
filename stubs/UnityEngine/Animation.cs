// Stand-in for Unity's animation: Animator (keeps its controller, avatar, parameters, triggers and the state it
// was told to play), RuntimeAnimatorController / AnimatorOverrideController (clips and overrides by name),
// AnimationClip (name, length), Avatar, legacy Animation and its clip states, Object.FindObjectsOfType.
// Nothing is animated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps what callers set on animators and legacy animations so later reads return it; an
    /// override controller maps clip names to replacement clips and copies that map when cloned.
    /// </summary>
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public partial class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public partial class Avatar : Object
    {
        public bool isHuman { get; set; }
    }

    public partial class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// <summary>A controller whose clips are swapped by name; reads give the override or the original clip.</summary>
    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
        public AnimationClip this[string name]
        {
            get => overrides.TryGetValue(name, out var c) ? c : base.animationClips.FirstOrDefault(c => c != null && c.name == name);
            set => overrides[name] = value;
        }
        public override AnimationClip[] animationClips
        {
            get => base.animationClips.Select(c => c != null && overrides.TryGetValue(c.name, out var o) ? o : c).ToArray();
            set => base.animationClips = value;
        }
        protected internal override Object CloneAsset()
        {
            var copy = (AnimatorOverrideController)base.CloneAsset();
            copy.overrides = new Dictionary<string, AnimationClip>(overrides);
            return copy;
        }
    }

    public partial struct AnimatorStateInfo
    {
        internal string name;
        public float speed { get; internal set; }
        public float length { get; internal set; }
        /// <summary>
        /// Only the exact string last given to Play matches, unlike Unity, which also accepts the
        /// state name with its layer path in front.
        /// </summary>
        public bool IsName(string n) => name == n;
    }

    public partial class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>The state last played and where in it (normalised time).</summary>
        public string stateName { get; private set; } = "";
        public float normalizedTime { get; private set; }
        public readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void Play(string state, int layer = -1, float normalizedTime = 0f) { stateName = state; this.normalizedTime = normalizedTime; }
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        /// <summary>
        /// Triggers stay in the set until something removes them, whereas Unity clears a trigger
        /// when a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo
        {
            name = stateName, speed = speed,
            length = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == stateName)?.length ?? 0f,
        };
    }

    public partial class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        readonly HashSet<string> playing = new HashSet<string>();
        /// <summary>A clip the model would hold is made blank on first use.</summary>
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState { name = name };
        /// <summary>
        /// Always returns true and needs no clip, where Unity returns false when the name has no
        /// clip.
        /// </summary>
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

    public partial class Animator
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }

    public partial class Object
    {
        /// <summary>The active components of a type in the loaded scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<T>(false)).ToArray();
    }
}
