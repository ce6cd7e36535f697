/*
 * Switches the scene for a scene step, doing nothing when the step's URL already names the current
 * scene. An http URL becomes a cache request on KODFILECACHE; when GetCacheFile receives a reply
 * carrying the remembered sign and a non-empty path, it sends SWITCHSCENE with a WsSceneInfo that
 * wraps the cached file. Any other URL is treated as a scene id: the avatar with sort number 0
 * broadcasts it on uploadScene, and then the download is started through sceneAssetManager
 * regardless of rank.
 */
using System;
using System.Linq;
using com.ootii.Messages;
using UnityEngine;

namespace Dll_Project
{
    public class PPTSceneAction : PPTActionBase
    {
        /// <summary>
        /// Sign of the most recent scene step; cache replies for any other sign, including earlier
        /// scene steps, are ignored.
        /// </summary>
        string scenemd5 = "";
        PPTStepAction action;

        public override void Init()
        {
            fileType = PPTFileType.Scene;
        }

        public override void Awake()
        {}

        public override void Start()
        {
            base.Start();
        }
        public override void OnEnable()
        {
            MessageDispatcher.AddListener(VrDispMessageType.GetCacheFile.ToString(), GetCacheFile);
        }

        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(VrDispMessageType.GetCacheFile.ToString(), GetCacheFile);
        }

        public override void ClearData()
        {
            base.ClearData();
        }

        public override void DealStepAction(PPTStepAction action)
        {
            base.DealStepAction(action);
            this.action = action;
            PPTStepContain actioncontain = PPTStepActionData.Ins.GetStepContain(action.fileid);
            scenemd5 = actioncontain.md5sign;
            string url = actioncontain.fileurl;

            // The flag is set before the current-scene check, so it is set even when the method
            // returns early.
            GameDataManager.LoadAssetsData.LoadFromeSDK = true;
            // A URL counts as the current scene if it equals the scene or name field, or contains
            // the scene string.
            if (url == mStaticThings.I.mScene.scene || url == mStaticThings.I.mScene.name || url.Contains(mStaticThings.I.mScene.scene))
            {
                return;
            }

            if(url.StartsWith("http"))
            {
                string start = url.Substring(0, url.LastIndexOf('/') + 1);
                string last = url.Substring(url.LastIndexOf('/') + 1);
                // The file name loses its first character and gains the current scene prefix: with
                // prefix "P" and a URL ending "/Xroom.bundle", the path becomes the same directory
                // plus "Proom.bundle".
                string prefixedName = mStaticThings.I.now_ScenePrefix + last.Substring(1);

                //判断是否已经缓存
                LocalCacheFile file = new LocalCacheFile()
                {
                    path = start + prefixedName,
                    sign = actioncontain.md5sign,
                    isKOD = false
                };
                MessageDispatcher.SendMessage(this, VrDispMessageType.KODFILECACHE.ToString(), file, 0.01f);
            }
            else
            {
                WsSceneInfo info = new WsSceneInfo()
                {
                    id = "",
                    scene = url,
                    version = "",
                    name = url,
                    isremote = true,
                    isupdate = false,
                    icon = "",
                    iskod = false,
                };

                // Only the avatar ranked 0 announces the scene; the download below runs for every
                // rank.
                if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0)
                {
                    MessageDispatcher.SendMessage(this, WsMessageType.uploadScene.ToString(), info, 0);
                }

                GameManager.Instance.sceneAssetManager.DownloadFromUrlIDScene("", url, true);
            }
        }


        void GetCacheFile(IMessage msg)
        {
            LocalCacheFile file = msg.Data as LocalCacheFile;
            // LoadPPTConfigFiles also listens for GetCacheFile; the sign check limits this handler
            // to its own request.
            if (file.sign != scenemd5) return;
            // An empty path means the cache request failed, and no switch happens.
            if (file.path != "")
            {
                string fileName = file.path.Substring(file.path.LastIndexOf('/') + 1);
                WsMediaFile mediaFile = new WsMediaFile()
                {
                    roomurl = mStaticThings.I.nowRoomServerUrl,
                    preurl = mStaticThings.I.ThisKODfileUrl,
                    url = file.path,
                    name = fileName,
                    size = 11111.ToString(),
                    ext = "scene",
                    mtime = file.sign,
                    isupdate = false,
                    fileMd5 = ""
                };
                WsSceneInfo info = new WsSceneInfo()
                {
                    id = fileName,
                    scene = file.path,
                    name = fileName,
                    version = scenemd5,
                    isremote = true,
                    isupdate = false,
                    iskod = true,
                    kod = mediaFile,
                };
                MessageDispatcher.SendMessage(true, VrDispMessageType.SWITCHSCENE.ToString(), info, 0);
            }
        }

    }

}
