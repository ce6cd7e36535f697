/*
 * Runs the enable step for the MouthControl0 passed as self, storing every result in its private
 * fields by name through ILReflectionTool. It copies the mouth weight limit and takes the
 * SkinnedMeshRenderer from the body mesh, or from the head mesh when there is no body mesh. It
 * looks up the mouth blend shape by name and disables the component when the renderer or the shape
 * is missing. The teeth renderer and teeth blend shape are looked up only on the head-mesh branch.
 * The CustomAvatarDriver is then searched upward from the FaceControl's transform whenever
 * faceControl exists.
 */
using UnityEngine;

public class Hotfix_MouthControl0{
    static MouthControl0 SelfObj;

    public static void OnEnable(object self)
    {
        SelfObj = self as MouthControl0;

        if (faceControl != null)
        {
            mouthMaxWeidth = faceControl.mouthMaxWeidth;

            // The body mesh takes priority; the head and teeth meshes are consulted only when
            // bodymesh is null.
            if (faceControl.bodymesh != null)
            {
                _headSkr = faceControl.bodymesh.GetComponent<SkinnedMeshRenderer>();;
                if (_headSkr != null)
                {
                    if (_headSkr.sharedMesh != null)
                    {
                        _mouthblendShapeIndex = _headSkr.sharedMesh.GetBlendShapeIndex(faceControl.mouthBlendShapeName);
                        // GetBlendShapeIndex returns -1 for an unknown name, which turns the
                        // component off.
                        if (_mouthblendShapeIndex < 0)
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
                // If headmesh is also null, nothing disables the component and the renderer and
                // index fields keep whatever they held before.
                if (faceControl.headmesh != null)
                {
                    _headSkr = faceControl.headmesh.GetComponent<SkinnedMeshRenderer>();
                    if (_headSkr != null)
                    {
                        if (_headSkr.sharedMesh != null)
                        {
                            _mouthblendShapeIndex = _headSkr.sharedMesh.GetBlendShapeIndex(faceControl.mouthBlendShapeName);
                            if (_mouthblendShapeIndex < 0)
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

				// Reached whenever bodymesh is null, even without a head mesh. A missing teeth
				// shape never disables the component, so _teethblendShapeIndex may be left at -1.
				if(faceControl.teethmesh != null)
				{
					_teethSkr = faceControl.teethmesh.GetComponent<SkinnedMeshRenderer>();;
					if(_teethSkr != null)
					{
						 if(_teethSkr.sharedMesh != null)
						{
							_teethblendShapeIndex = _teethSkr.sharedMesh.GetBlendShapeIndex(faceControl.teethBlendShapeName);
						}
					}
				}
            }

            // GetComponentInParent checks the FaceControl's own object first, then its parents,
            // and yields null when none carries a driver.
            customAvatarDriver = faceControl.transform.GetComponentInParent<CustomAvatarDriver>();
        }
    }

    /// <summary>
    /// FaceControl is read directly as a public field, not through reflection.
    /// </summary>
    static FaceControl faceControl { get => SelfObj.faceControl; }

    static float  mouthMaxWeidth
    {
        get => (float)ILReflectionTool.GetPrivateField(SelfObj, "mouthMaxWeidth");
        set => ILReflectionTool.SetPrivateField(SelfObj, "mouthMaxWeidth", value);
    }

    static SkinnedMeshRenderer  _headSkr
    {
        get => ILReflectionTool.GetPrivateField(SelfObj, "_headSkr") as SkinnedMeshRenderer;
        set => ILReflectionTool.SetPrivateField(SelfObj, "_headSkr", value);
    }

    static int  _mouthblendShapeIndex
    {
        get => (int)ILReflectionTool.GetPrivateField(SelfObj, "_mouthblendShapeIndex");
        set => ILReflectionTool.SetPrivateField(SelfObj, "_mouthblendShapeIndex", value);
    }

    static SkinnedMeshRenderer  _teethSkr
    {
        get => ILReflectionTool.GetPrivateField(SelfObj, "_teethSkr") as SkinnedMeshRenderer;
        set => ILReflectionTool.SetPrivateField(SelfObj, "_teethSkr", value);
    }

    static int  _teethblendShapeIndex
    {
        get => (int)ILReflectionTool.GetPrivateField(SelfObj, "_teethblendShapeIndex");
        set => ILReflectionTool.SetPrivateField(SelfObj, "_teethblendShapeIndex", value);
    }

    static CustomAvatarDriver  customAvatarDriver
    {
        get => ILReflectionTool.GetPrivateField(SelfObj, "customAvatarDriver") as CustomAvatarDriver;
        set => ILReflectionTool.SetPrivateField(SelfObj, "customAvatarDriver", value);
    }
}
