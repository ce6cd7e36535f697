/*
 * Shows web pages on a Vuplex web canvas (the VRWebCanvasMarker on the first ExtralDatas target)
 * in place of the big screen. A page arrives by one of three routes: a link file resolved through
 * LocalFileCache and read in IE_getorder, a JSON OpenBigScreenWeb message, or a load-url message
 * whose sender matches the canvas web id. Each route switches the big screen to LocalWebPage mode.
 * showwebcontent records that this controller loaded a page. StopWeb is reached from stop, reset,
 * disconnect, exit, default-image and close messages; it switches back to BigScreen and loads the
 * blank page only while that flag is set.
 */
using com.ootii.Messages;
using LitJson;
using MELTAVIA.Caches;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Vuplex.WebView;

namespace HotFix_Project
{
    public class WebViewCanvasController : HFGenerateBase
    {
        VRWebCanvasMarker canvasweb;
        private bool showwebcontent = false;
        /// <summary>
        /// Applies Vuplex's process-wide Web settings: false for SetUserAgent selects the
        /// non-mobile agent, and certificate errors are not ignored.
        /// </summary>
        public override void Init()
        {
            Web.SetUserAgent(false);
            Web.SetIgnoreCertificateErrors(false);
        }
        /// <summary>
        /// Without ExtralDatas, canvasweb stays null, and every handler that uses it throws
        /// NullReferenceException.
        /// </summary>
        public override void Awake()
        {
            if (BaseMono.ExtralDatas.Length > 0)
            {
                canvasweb = BaseMono.ExtralDatas[0].Target.GetComponent<VRWebCanvasMarker>();
            }
        }

        public override void Start()
        {
            MessageDispatcher.AddListener(VrDispMessageType.KODGetOneLinkOrder.ToString(), KODGetOneLinkOrder);
            MessageDispatcher.AddListener(VrDispMessageType.StopSceneVideo.ToString(), StopWeb);
            MessageDispatcher.AddListener(VrDispMessageType.ResetOrderALL.ToString(), StopWeb);
            MessageDispatcher.AddListener(VrDispMessageType.NetDisconnect.ToString(), StopWeb);
            MessageDispatcher.AddListener(VrDispMessageType.OnExitScene.ToString(), StopWeb);
            MessageDispatcher.AddListener("SetDefaultBigScreenImage", SetDefault);
            MessageDispatcher.AddListener(VrDispMessageType.WebCanvasPrefabRecieveLoadUrl.ToString(), (msg) =>
            {
                // Reacts only when the sender's text equals this canvas's webid and the data is
                // that exact marker string. It only switches the mode; it loads nothing and leaves
                // showwebcontent unchanged.
                if (msg.Sender.ToString() == canvasweb.webid && msg.Data.ToString() == "WebCanvasPrefabRecieveLoadUrl")
                {
                    GameManager.Instance.bigScreenController.SwitchScreenMode(BigScreenModeType.LocalWebPage);
                }
               
            });
            MessageDispatcher.AddListener(HotFixMessageKey.OpenBigScreenWeb.ToString(), OnOpenBigScreenWeb);
            MessageDispatcher.AddListener(HotFixMessageKey.CloseBigScreenWeb.ToString(), OnCloseBigScreenWeb);
        }

        private void SetDefault(IMessage rMessage)
        {
            StopWeb(rMessage);
        }

        private void StopWeb(IMessage msg)
        {
            GameManager.Instance.bigScreenController.SwitchScreenMode(BigScreenModeType.BigScreen);
            // The flag makes repeated stop messages switch the mode every time but load the blank
            // page only once.
            if (showwebcontent)
            {
                canvasweb.Loadurl("https://www.blankpage.example/blank.html");
                showwebcontent = false;
            }

        }

        void KODGetOneLinkOrder(IMessage msg)
        {
            var newfile = msg.Data as WsMediaFile;
            // A fileMd5 that is not exactly 32 characters is replaced by an MD5 of name, "_" and
            // mtime; for example, name "notes.url" with mtime 12345 hashes "notes.url_12345".
            string md5 = newfile.fileMd5.Length != 32 ? VRUtils.GetMD5(newfile.name + "_" + newfile.mtime.ToString()) : newfile.fileMd5;
            LocalFileCache.GetLocalPath(newfile.url, newfile.name, md5, (res) =>
            {
                if (res.Error == null)
                {
                    // A successful lookup for an update only refreshes the cache and does not
                    // reload the page.
                    if (newfile.isupdate)
                    {
                        return;
                    }

                    mStaticThings.I.StartCoroutine(IE_getorder("File://" + res.localpath));
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("VRController", "VROrderController_0"), newfile.name) + res.Error);
                }
            }, (p) =>
            {

            });
        }

        IEnumerator IE_getorder(string url)
        {
            //下载内容
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Debug.LogWarning("Room Server get /avatars error");
                yield break;
            }
            var body = request.downloadHandler.text;
            if (body.Contains("?"))
            {
                body = body + "&vscavatarid=" + mStaticThings.I.mAvatarID;

            }
            else
            {
                body = body + "?vscavatarid=" + mStaticThings.I.mAvatarID;
            }
            body = body.Replace("\r\n", "");

            if (body.StartsWith("http"))
            {
                canvasweb.Starturl = body;
            }
            else
            {
                canvasweb.Starturl = "http://" + body;
            }

            GameManager.Instance.bigScreenController.SwitchScreenMode(BigScreenModeType.LocalWebPage);
            canvasweb.Loadurl(canvasweb.Starturl);
            showwebcontent = true;
        }

        /// <summary>
        /// The data is a JSON string with sync, adminonly and url. A value above 0 turns sync or
        /// adminonly on, and text that does not parse leaves it at 0.
        /// </summary>
        void OnOpenBigScreenWeb(IMessage msg)
        {
            var data = JsonMapper.ToObject((string)msg.Data);
            int sync = 0;
            int.TryParse(data["sync"].ToString(), out sync);

            int adminOnly = 0;
            int.TryParse(data["adminonly"].ToString(), out adminOnly);

            var url = data["url"].ToString();

            canvasweb.Syn = sync > 0;
            canvasweb.AdminOnly = adminOnly > 0;
            canvasweb.Starturl = url;

            GameManager.Instance.bigScreenController.SwitchScreenMode(BigScreenModeType.LocalWebPage);
            canvasweb.Loadurl(url);
            showwebcontent = true;
        }
        void OnCloseBigScreenWeb(IMessage msg)
        {
            StopWeb(msg);
        }

        public override void Update()
        {
            base.Update();
        }
    }
}
