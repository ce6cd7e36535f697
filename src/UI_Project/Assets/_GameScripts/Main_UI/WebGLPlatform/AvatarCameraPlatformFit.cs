/*
 * Picks a VR or PC camera, taken from ExtralDatas entries 0 and 1 in Init, using mStaticThings
 * flags in Start. Only a mobile VR app activates the VR camera and renders it to both eyes; every
 * other case activates the PC camera. On a non-mobile VR app the VR camera stays inactive, but its
 * target eye is still set to Left.
 */
using UnityEngine;

namespace Main_UI
{
    class AvatarCameraPlatformFit:HFGenerateBase
    {
        GameObject Camera_VR;
        GameObject Camera_PC;
        public override void Init()
        {
            Camera_VR = BaseMono.ExtralDatas[0].Target.gameObject;
            Camera_PC = BaseMono.ExtralDatas[1].Target.gameObject;
            base.Init();
        }

        public override void Start()
        {
            if (mStaticThings.I.ismobile)//移动端
            {
                if (mStaticThings.I.isVRApp)//VR客户端
                {
                    Camera_VR.SetActive(true);
                    Camera_PC.SetActive(false);
                    Camera_VR.GetComponent<Camera>().stereoTargetEye = StereoTargetEyeMask.Both;
                }
                else//移动端
                {
                    Camera_VR.SetActive(false);
                    Camera_PC.SetActive(true);
                }
            }
            else//PC端
            {
                if (mStaticThings.I.isVRApp)
                {
                    Camera_VR.SetActive(false);
                    Camera_PC.SetActive(true);
                    Camera_VR.GetComponent<Camera>().stereoTargetEye = StereoTargetEyeMask.Left;
                }
                else//PC端
                {
                    Camera_VR.SetActive(false);
                    Camera_PC.SetActive(true);
                }
            }
            
            base.Start();
        }
    }
}
