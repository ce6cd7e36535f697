/// <summary>
/// Runs the enable step for the EyeControl0 passed as self. It copies the eye weight limit from its
/// FaceControl and takes the SkinnedMeshRenderer from the body mesh, or from the head mesh when
/// there is no body mesh. It looks up the left and right eye blend shape indices by name and
/// disables the component when the renderer or the shapes are missing. All results go into
/// EyeControl0's private fields, which the static properties read and write by name through
/// ILReflectionTool. SelfObj must therefore be assigned before any of those properties is touched.
/// </summary>
public class Hotfix_EyeControl0{
    static EyeControl0 SelfObj;

    public static void OnEnable(object self)
    {
        // Overwritten on every call, so the properties below always act on the instance passed
        // most recently.
        SelfObj = self as EyeControl0;

        if (faceControl != null)
        {
            eyeMaxWeidth = faceControl.eyeMaxWeidth;

            // The body mesh takes priority; the head mesh is checked only when bodymesh is null.
            if (faceControl.bodymesh != null)
            {
                _headSkr = faceControl.bodymesh.GetComponent<UnityEngine.SkinnedMeshRenderer>();
                if (_headSkr != null)
                {
                    // A null sharedMesh leaves the indices unchanged and the component enabled.
                    if (_headSkr.sharedMesh != null)
                    {
                        _leftEyeblendShapeIndex = _headSkr.sharedMesh.GetBlendShapeIndex(faceControl.leftEyeBlendShapeName);
                        _rightEyeblendShapeIndex = _headSkr.sharedMesh.GetBlendShapeIndex(faceControl.rightEyeBlendShapeName);
                        // GetBlendShapeIndex returns -1 for an unknown name; on the body mesh a
                        // single missing eye is enough to disable the component.
                        if (_leftEyeblendShapeIndex < 0 || _rightEyeblendShapeIndex <0)
                        {
                            SelfObj.enabled = false;
                        }
                    }
                }
                else
                {
                    SelfObj.enabled = false;
                }
            }
            else
            {
                if (faceControl.headmesh != null)
                {
                    _headSkr = faceControl.headmesh.GetComponent<UnityEngine.SkinnedMeshRenderer>();
                    if (_headSkr != null)
                    {
                        if (_headSkr.sharedMesh != null)
                        {
                            _leftEyeblendShapeIndex = _headSkr.sharedMesh.GetBlendShapeIndex(faceControl.leftEyeBlendShapeName);
                            _rightEyeblendShapeIndex = _headSkr.sharedMesh.GetBlendShapeIndex(faceControl.rightEyeBlendShapeName);
                            // On the head mesh the component is disabled only when both eyes are
                            // missing, so one found eye keeps it running.
                            if (_leftEyeblendShapeIndex < 0 && _rightEyeblendShapeIndex < 0)
                            {
                                SelfObj.enabled = false;
                            }
                        }
                    }
                    else
                    {
                        SelfObj.enabled = false;
                    }
                }
            }
        }

        // The wait time is drawn from the private GetRandomWaitTime even when the component was
        // just disabled or faceControl is null.
        waitTime = (float)ILReflectionTool.CallPrivateMethod(SelfObj, "GetRandomWaitTime");
    }

    /// <summary>
    /// FaceControl is a public field on the component and is read directly, without reflection.
    /// </summary>
    static FaceControl faceControl { get => SelfObj.faceControl; }

    static float  eyeMaxWeidth
    {
        get => (float)ILReflectionTool.GetPrivateField(SelfObj, "eyeMaxWeidth");
        set => ILReflectionTool.SetPrivateField(SelfObj, "eyeMaxWeidth", value);
    }

    static UnityEngine.SkinnedMeshRenderer  _headSkr
    {
        get => ILReflectionTool.GetPrivateField(SelfObj, "_headSkr") as UnityEngine.SkinnedMeshRenderer;
        set => ILReflectionTool.SetPrivateField(SelfObj, "_headSkr", value);
    }

    static int  _rightEyeblendShapeIndex
    {
        get => (int)ILReflectionTool.GetPrivateField(SelfObj, "_rightEyeblendShapeIndex");
        set => ILReflectionTool.SetPrivateField(SelfObj, "_rightEyeblendShapeIndex", value);
    }

    static float  waitTime
    {
        get => (float)ILReflectionTool.GetPrivateField(SelfObj, "waitTime");
        set => ILReflectionTool.SetPrivateField(SelfObj, "waitTime", value);
    }

    static int  _leftEyeblendShapeIndex
    {
        get => (int)ILReflectionTool.GetPrivateField(SelfObj, "_leftEyeblendShapeIndex");
        set => ILReflectionTool.SetPrivateField(SelfObj, "_leftEyeblendShapeIndex", value);
    }
}
