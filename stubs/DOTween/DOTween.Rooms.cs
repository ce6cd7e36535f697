// Small working replacement for DOTween (DG.Tweening), in-room menu part: Transform.DOLocalRotate (added to the
// local rotation with RotateMode.LocalAxisAdd), advanced by the frame driver.
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public static partial class ShortcutExtensions
    {
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var from = Quaternion.identity;
            return new Tweener(duration, () => from = target.localRotation, k =>
            {
                if (!target) return;
                // Every mode but LocalAxisAdd takes the shortest slerp, so FastBeyond360 and
                // WorldAxisAdd act like Fast here, unlike DOTween.
                target.localRotation = mode == RotateMode.LocalAxisAdd ? from * Quaternion.Euler(endValue * k) : Quaternion.Slerp(from, Quaternion.Euler(endValue), k);
            });
        }
    }
}
