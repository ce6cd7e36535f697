using UnityEngine;
using UnityEngine.UI;

public class Hotfix_FaceControl{
    static FaceControl SelfObj;
    public struct Self { public FaceControl SelfObj; }

    public static void DoSetBlendShapeWeight(object self, SkinnedMeshRenderer _skr, int _blendShapeIndex, float weight)
    {
        Self _self = new Self();
        _self.SelfObj = self as FaceControl;
        SelfObj = _self.SelfObj;

        if (_skr != null)
        {
            if (_skr.sharedMesh == null || _skr.sharedMesh.blendShapeCount <= 0 || _blendShapeIndex < 0 || _skr.sharedMesh.blendShapeCount <= _blendShapeIndex)
            {
                return;
            }
            _skr.SetBlendShapeWeight(_blendShapeIndex, weight);
        }
    }
}
