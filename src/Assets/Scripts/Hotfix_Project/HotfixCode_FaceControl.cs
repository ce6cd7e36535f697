/*
 * Sets one blend shape weight for a FaceControl, and returns silently when the renderer is null,
 * has no mesh or blend shapes, or the index is out of range.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hotfix_FaceControl{
    static FaceControl SelfObj;

    public static void DoSetBlendShapeWeight(object self, SkinnedMeshRenderer _skr, int _blendShapeIndex, float weight)
    {
        SelfObj = self as FaceControl;

        if (_skr != null)
        {
            // Valid indices run from 0 to blendShapeCount - 1; with 5 shapes, index 5 or -1
            // returns without any change.
            if (_skr.sharedMesh == null || _skr.sharedMesh.blendShapeCount <= 0 || _blendShapeIndex < 0 || _skr.sharedMesh.blendShapeCount <= _blendShapeIndex)
            {
                return;
            }
            _skr.SetBlendShapeWeight(_blendShapeIndex, weight);
        }
    }
}
