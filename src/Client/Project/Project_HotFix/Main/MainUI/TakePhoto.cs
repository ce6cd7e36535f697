/*
 * Takes a snapshot from one of the scene cameras and passes it on as a JPEG for upload to a cloud
 * file store. Captrue checks that the user's file service flag is on, that photos were allowed
 * through SetPhotoEnable, and that no earlier photo is still uploading, then starts IE_Capture.
 * IE_Capture renders the chosen camera into rttex at end of frame, encodes the result, restores
 * the cameras and starts IE_UploadPhoto. That coroutine sends the bytes in a TakePhoto message
 * and, when the file kind is "1", also posts them over HTTP. The isuploading flag blocks new
 * captures until that path clears it.
 */
using com.ootii.Messages;
using HotFix_Project;
using LitJson;
using MELTAVIA.KodFileSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Main_UI
{
    public class TakePhoto : HFGenerateBase
    {
        /// <summary>
        /// Used as the capture camera whenever it, or the PC render-texture camera, is enabled.
        /// </summary>
        public Camera ThirdCamera;
        /// <summary>
        /// Every capture renders into this texture, so its width and height set the photo size.
        /// </summary>
        public RenderTexture rttex;
        public GameObject photobutton;

        /// <summary>
        /// Set only by SetPhotoEnable, and only while the file service flag is on. It starts false,
        /// so Captrue refuses photos until it is enabled.
        /// </summary>
        private bool IsTakeEnabled;
        /// <summary>
        /// True from the moment Captrue starts a capture until IE_UploadPhoto clears it; while
        /// true, Captrue refuses new photos.
        /// </summary>
        private bool isuploading = false;
        public override void Init()
        {
            
        }
        public override void Awake()
        {
           
        }
        public override void Start()
        {
          
        }

        public override void OnDisable()
        {
           
        }

        /// <summary>
        /// Does nothing while the file service flag is off, so both the button and IsTakeEnabled
        /// keep their previous values.
        /// </summary>
        public void SetPhotoEnable(bool en)
        {
            if(GameManager.Instance.userLoginController.KODENALBED)
            {
                photobutton.SetActive(en);
                IsTakeEnabled = en;
            }
        }

        //操作者设置拍照功能是否可用
        public void AdminSetOtherPhotoEnable(bool en)
        {
            // Commits the true or false variant of the same order. This call does not itself
            // change this client's IsTakeEnabled.
            GameManager.Instance.orderController.CommitWsEnumOrder(
                en
                ? VROrderName.TakePhotoUnableStateChange_True
                : VROrderName.TakePhotoUnableStateChange_False
                , true);
        }

        public void Captrue()
        {
            //先判断是否登录了网盘
            if(!GameManager.Instance.userLoginController.KODENALBED)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo", 
                    "VRTakePhoeoController_0"), InfoColor.Yellow);
                return;
            }

            //判断是否可以拍照
            if(!IsTakeEnabled)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo", 
                    "VRTakePhoeoController_1"), InfoColor.Yellow);
                return;
            }

            //检测上次拍照的图片是否上传成功
            if (!isuploading)
            {
                // The flag is set before the coroutine starts, so a second click before the
                // capture runs is already refused.
                isuploading = true;
                BaseMono.StartCoroutine(IE_Capture());
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo", 
                    "VRTakePhoeoController_2"), InfoColor.White);

            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo", 
                    "VRTakePhoeoController_3"), InfoColor.Red);
            }

        }

        private IEnumerator IE_Capture()
        {
            // Waiting for end of frame makes the render and read-back run after the current frame
            // has been drawn.
            yield return new WaitForEndOfFrame();
            //是否有第三方相机
            Camera cam;
            // Remembered so ThirdCamera can be put back in its earlier enabled state after the
            // shot on non-mobile builds.
            bool thirdCameraWasEnabled = ThirdCamera.enabled;
            // ThirdCamera is used when either it or the PC render-texture camera is enabled;
            // otherwise the photo camera is used.
            if (GameManager.Instance.pcScreenCameraControler.RendertextureCamera.enabled)
            {
                cam = ThirdCamera;
                cam.focalLength = ThirdCamera.focalLength;
            }
            else if (ThirdCamera.enabled)
            {
                cam = ThirdCamera;
                cam.focalLength = ThirdCamera.focalLength;
            }
            else
            {
                cam = mStaticThings.I.Photocamera;
                cam.focalLength = mStaticThings.I.Photocamera.focalLength;
            }

            cam.enabled = true;

            cam.targetTexture = rttex;
            // ReadPixels reads from the active render texture, so the current one is saved here
            // and restored once the pixels are copied.
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture.active = cam.targetTexture;
            cam.Render();
            // The texture is created with linear set to true, so the read-back values are kept as
            // stored.
            Texture2D image = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.ARGB32, false, true);
            image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
            // In linear color space the read-back pixels are linear values. Converting each one to
            // gamma makes the JPEG colors match what sRGB viewers expect.
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                Color[] pixels = image.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = pixels[i].gamma;
                }

                image.SetPixels(pixels);
            }

            image.Apply(false);

            RenderTexture.active = currentRT;
            // Encoding happens before the texture is destroyed, so only the byte array survives
            // the capture.
            var bytes = image.EncodeToJPG();
            Object.Destroy(image);
            cam.targetTexture = null;
            mStaticThings.I.Photocamera.enabled = false;
            // On mobile VR the third camera is always turned off after a shot. Elsewhere it
            // returns to its state from before the capture, and the photo camera is turned off in
            // every case.
            if(mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
            {
                ThirdCamera.enabled = false;
            }
            else
            {
                ThirdCamera.enabled = thirdCameraWasEnabled;

            }
            // The upload runs as a separate coroutine, and isuploading stays true until that
            // coroutine decides.
            BaseMono.StartCoroutine(IE_UploadPhoto(bytes));
        }

        /// <summary>
        /// 上传图片到kod
        /// </summary>
        private IEnumerator IE_UploadPhoto(byte[] bytes)
        {
            //文件名：照片-->年月日时分秒
            string sname = "Photo_" + System.DateTime.Now.Year.ToString() + "_"
               + System.DateTime.Now.Month.ToString().PadLeft(2, '0') + "_"
               + System.DateTime.Now.Day.ToString().PadLeft(2, '0') + "_"
               + System.DateTime.Now.Hour.ToString().PadLeft(2, '0')
               + System.DateTime.Now.Minute.ToString().PadLeft(2, '0')
               + System.DateTime.Now.Second.ToString().PadLeft(2, '0') + ".jpg";
            // The name built above pads month, day, hour, minute and second to two digits. For
            // example, a shot at 9:05:02 on the third day of the fourth month ends with
            // _04_03_090502.jpg. The bytes then go out as a TakePhoto message whatever the file
            // kind.
            KodCloudVRFileParames sfileparames = new KodCloudVRFileParames();
            sfileparames.bytes = bytes;
            sfileparames.filename = sname;
            sfileparames.ext = "image/jpeg";
            MessageDispatcher.SendMessage(this, KodCloudVRLoginEvents.TakePhoto.ToString(), sfileparames, 0);

            // For any file kind other than "1", the flag is cleared at once and no HTTP request is
            // made. For "1" it stays true until the request below returns or the service is found
            // offline.
            isuploading = GameManager.Instance.userLoginController.nowfilekind == "1";
            if (GameManager.Instance.userLoginController.nowfilekind == "1")
            {
                if (KodExplorerVRController.I.isKODonline)
                {
                    // The file goes into the /VRPhoto/ folder and the raw JPEG bytes form the
                    // whole body. The file name appears in both the query and the
                    // Content-Disposition header.
                    UnityWebRequest wwwr = new UnityWebRequest(KodFileService.gateway + "?explorer/fileUpload&upload_to=/VRPhoto/&name=" + sname, "POST");
                    wwwr.uploadHandler = new UploadHandlerRaw(bytes);
                    wwwr.downloadHandler = new DownloadHandlerBuffer();
                    wwwr.SetRequestHeader("Content-Disposition", "form-data; name='" + "file" + "'; filename='" + sname + "'");
                    wwwr.SetRequestHeader("Content-Type", "image/jpeg");
                    wwwr.SetRequestHeader("accessToken", KodFileService.token);
                    yield return wwwr.SendWebRequest();
                    // Cleared as soon as the request returns, before the result is checked, so a
                    // failed upload also allows a new photo.
                    isuploading = false;
                    if (wwwr.isDone)
                    {
                        if (string.IsNullOrEmpty(wwwr.error))
                        {
                            // The response's code field is read as a bool: true logs a green
                            // success message and false a yellow warning. A non-empty request
                            // error logs nothing.
                            if ((bool)JsonMapper.ToObject(wwwr.downloadHandler.text)["code"])
                            {
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo",
                                    "VRTakePhoeoController_4"), InfoColor.Green);
                            }
                            else
                            {

                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo", 
                                    "VRTakePhoeoController_5"), InfoColor.Yellow);
                            }
                        }
                    }
                    wwwr.Dispose();

                }
                else
                {
                    // When the service is offline the photo is not posted here, but the TakePhoto
                    // message was already sent above.
                    isuploading = false;
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_TakePhoeo", 
                        "VRTakePhoeoController_6"), InfoColor.Red);
                }
            }


        }


    }


}
