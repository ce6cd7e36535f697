// Small working replacement for DOTween (DG.Tweening): Transform.DOMove / DORotate tweens that the frame driver
// advances on simulated time, with their ease, onUpdate and onComplete callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Moves and rotates Transforms on simulated time: a frame hook steps each running tween by
    /// Time.deltaTime, and a reset hook drops them.
    /// </summary>
    public delegate void TweenCallback();
    public enum Ease { Linear, InOutSine, OutCubic }
    public enum UpdateType { Normal, Late, Fixed, Manual }

    public partial class Tween
    {
        static readonly List<Tween> running = new List<Tween>();
        static Tween()
        {
            Engine.AddFrameHook(Advance);
            Engine.AddResetHook(running.Clear);
        }

        public TweenCallback onUpdate, onComplete;
        internal Ease ease;
        internal UpdateType updateType;
        readonly float duration;
        float elapsed;
        readonly Action begin;
        readonly Action<float> apply;

        internal Tween(float duration, Action begin, Action<float> apply)
        {
            this.duration = duration; this.begin = begin; this.apply = apply;
            running.Add(this);
        }

        /// <summary>The start values are read on the first step, as DOTween does.</summary>
        static void Advance()
        {
            foreach (var t in running.ToArray())
            {
                if (t.elapsed == 0) t.begin();
                t.elapsed += Time.deltaTime;
                float k = t.duration <= 0 ? 1 : Mathf.Clamp01(t.elapsed / t.duration);
                // Only InOutSine is eased here; OutCubic, and a tween that never had SetEase
                // called, run linear, unlike DOTween, whose default ease is OutQuad.
                t.apply(t.ease == Ease.InOutSine ? -(float)(Math.Cos(Math.PI * k) - 1) / 2 : k);
                t.onUpdate?.Invoke();
                if (k < 1) continue;
                running.Remove(t);
                t.onComplete?.Invoke();
            }
        }
    }

    public partial class Tweener : Tween
    {
        internal Tweener(float duration, Action begin, Action<float> apply) : base(duration, begin, apply) { }
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween { t.updateType = updateType; return t; }
    }

    public static partial class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            return new Tweener(duration, () => from = target.position, k => { if (target) target.position = from + (endValue - from) * k; });
        }
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            var from = Quaternion.identity; var to = Quaternion.Euler(endValue);
            return new Tweener(duration, () => from = target.rotation, k => { if (target) target.rotation = Quaternion.Slerp(from, to, k); });
        }
    }
}
