/*
 * Loads VR scenes and manages the loading mask around each scene change. On start, one device and
 * app pairing posts the device SN to an SN service and downloads the scene that the service
 * assigns. When that finishes, the user logs in automatically and the room and admin order are
 * applied. Other app names go straight to the default start scene. A remote scene request picks
 * the URL and version for the platform prefix, may fetch a room-bound loading-scene bundle through
 * the cache messages, and downloads the target scene through LocalFileCache while relaying
 * progress. Fields such as isloadingscene, scenesign, maskTimer and the now* values carry state
 * between these message handlers and callbacks.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Video;

using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using Paroxe.PdfRenderer;
using UnityEngine.UI;
using System.Collections.Generic;

namespace HotFix_Project
{
    /// <summary>
    /// Every listener is registered in Awake, Start or OnEnable, so all later work runs from
    /// MessageDispatcher messages, web callbacks or coroutines started on BaseMono or
    /// mStaticThings.
    /// </summary>
    public class SceneLoadingController : HFGenerateBase {

        /// <summary>
        /// Id of the remote scene whose download is running, or "" when none is.
        /// OnLoadVRBundleScenes uses it to drop a repeated request, and StopDownloadScene acts only
        /// while it is set. It is cleared by the download callback, by StopDownloadScene and by
        /// every UI_Loadingmask_Showing message.
        /// </summary>
        private string isloadingscene = "";
        /// <summary>
        /// Taken from the first ExtralDatas entry in Awake. It is shown while a loading-scene
        /// bundle loads and hidden on each fallback path, by the delayed HideLoadingMask, or by the
        /// maskTimer timeout.
        /// </summary>
        private GameObject LoadingMask;

        private GameObject PCUIObject;

        /// <summary>
        /// Handle of the running IE_GotoLoadingServerScene coroutine, kept so that
        /// StopDownloadScene can stop it before a new download starts.
        /// </summary>
        Coroutine cacheDownloadCt;
        /// <summary>
        /// Version of the loading-scene bundle last requested from the cache; GetCacheFile ignores
        /// cache replies whose sign does not match it.
        /// </summary>
        string scenesign;
        /// <summary>
        /// Handle returned by timerManager.doOnce. It is cleared before each re-arm so that only
        /// one hide-mask timeout is pending at a time.
        /// </summary>
        object maskTimer;
        /// <summary>
        /// Decode method for the loading-scene bundle, set in WaitLoadRoomInfo and read in
        /// IE_LoadLoadingScene; see the comment above that coroutine for the values.
        /// </summary>
        int loadingCkind;
        /// <summary>
        /// Parameter for loadingCkind: an offset for method 1, an AES key for method 2, a seed for
        /// method 3.
        /// </summary>
        string loadingCrypt="";
        /// <summary>
        /// URL of the scene being downloaded; it is reset to "" when the download callback fires.
        /// </summary>
        string nowloadingurl = "";
        /// <summary>
        /// Request returned by LocalFileCache.GetLocalPath for the remote scene, kept so
        /// StopDownloadScene can cancel it.
        /// </summary>
        WebRequest uwr;
        /// <summary>
        /// Set once the UI_FadeEnd handler has broadcast the SN scene, so that broadcast happens
        /// only once.
        /// </summary>
        bool issended;
        /// <summary>
        /// Set once the automatic socket login after SN setup has been started, so a later mask
        /// message does not log in again.
        /// </summary>
        bool isloaded;
        /// <summary>
        /// Set once the admin order has been committed for this avatar, so the avatar-frames
        /// handler runs its body only once.
        /// </summary>
        bool sendedadmin;
        int sex;
        /// <summary>
        /// Set only after the SN-assigned scene has downloaded. It gates the fade, login,
        /// avatar-frame and login-success handlers that finish the SN flow.
        /// </summary>
        bool isSNAPILogin;
        /// <summary>
        /// Media-file record of the SN scene. The fade and loadingSceneInfo handlers reuse it to
        /// load or broadcast the scene again.
        /// </summary>
        WsMediaFile nowkod;
        WsRemoteScene nowscene;
        int nowkind;
        string nowkey;
        string nowurl;
        /// <summary>
        /// Download of the SN scene, cancelled in OnDestroy.
        /// </summary>
        WebRequest GetLocalWebRequest;
        /// <summary>
        /// Loading-scene bundle kept loaded while its scene is in use; the next IE_LoadLoadingScene
        /// unloads it with Unload(false), which leaves objects already created from it alive.
        /// </summary>
        AssetBundle assetBundle;
        /// <summary>
        /// Account, teacher code, room, voice channel and nickname from the SN response. They stay
        /// "" until PostUrl fills them.
        /// </summary>
        string tempname = "";
        string temppass = "";
        string tempadmin = "";
        string temproomid = "";
        string tempvoiceid = "";
        string nickname = "";
        /// <summary>
        /// Avatar id used when the SN response supplies none before login; PostUrl overwrites it
        /// with the response value.
        /// </summary>
        string aid = "01";

        public override void Awake()
        {
            // ExtralDatas must have at least one entry whose Target is set; every later mask
            // toggle relies on this reference.
            LoadingMask = BaseMono.ExtralDatas[0].Target.gameObject;
            //加载开始时遮罩显示 透明显示avatar
            MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_Hiding.ToString(), (msg) =>
            {
                // Unless avatars should stay visible during loading, clearing bit 0 removes layer
                // 0 from the main, PC and every VR camera; a mask of 0b100001 becomes 0b100000.
                if (!mStaticThings.I.IsAvatarVisibleOnLoading)
                {
                    mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask &= ~(1 << 0);
                    mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask &= ~(1 << 0);
                    for (int i = 0; i < mStaticThings.I.VRCameras.Length; i++)
                    {
                        mStaticThings.I.VRCameras[i].cullingMask &= ~(1 << 0);
                    }
                }
                // The sender must be a boxed bool. IE_GotoLoadingServerScene sends true, which
                // also removes layer 5 from the same cameras.
                if ((bool)msg.Sender)
                {
                    mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask &= ~(1 << 5);
                    mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask &= ~(1 << 5);
                    for (int i = 0; i < mStaticThings.I.VRCameras.Length; i++)
                    {
                        mStaticThings.I.VRCameras[i].cullingMask &= ~(1 << 5);
                    }
                }
                });

            //加载完成时遮罩隐藏 不透明显示avatar
            MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_Showing.ToString(), (msg) =>
            {
                Debug.Log("Loading场景加载完成");
                // The matching restore: bits 0 and 5 are ORed back on all cameras whether or not
                // they were cleared, and the scene loader's busy flag is reset.
                GameManager.Instance.sceneLoader.isSceneLoading = false;
                mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask |= (1 << 0);
                mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask |= (1 << 5);
                for (int i = 0; i < mStaticThings.I.VRCameras.Length; i++)
                {
                    mStaticThings.I.VRCameras[i].cullingMask |= (1 << 0);
                    mStaticThings.I.VRCameras[i].cullingMask |= (1 << 5);
                }
                mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask |= (1 << 0);
                mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask |= (1 << 5);
            });
        }
        public override void Start()
        {
            // Marks the update step as done before the version check starts.
            mStaticThings.I.IsUpdateDone = true;
            ChckAppUpdateController.I.CheckVersion();
            // Expects a scene object named PCUI_sys with a child LoginUICanvas; Find returns null
            // otherwise.
            PCUIObject = GameObject.Find("PCUI_sys").transform.Find("LoginUICanvas").gameObject;
#region 检查是否配置SNID 发起跳转
            // Only this device type with this app name goes through the SN service; any other app
            // name except "vallery" loads the default start scene at once, and "vallery" starts
            // neither path here.
            if (VRPublishSettingController.I.PublishDeviceType == PublishVRDevice.Hwd_Vive && VRSetVersionController.I.appnameset == "helloclass")
            {
                SetUIEnabled(false);
                var snid = mStaticThings.I.DeviceSNnumber;
                // The JSON body is built by string concatenation from the device SN and fixed
                // version and app values; PostUrl decides what happens from the response.
                mStaticThings.I.StartCoroutine(PostUrl(mStaticThings.I.snApiServer + "/api/open/sn/getSnInfo", "{\"sn\":\"" + snid + "\",\"version\":\"1.7.7\",\"appname\":\"helloclass\"}"));
            }
            else if (VRSetVersionController.I.appnameset != "vallery")
            {
                LoadDefaltStartScene();
            }
#endregion

            // Runs the first fade end after SN login, once issended guards it. When fewer than two
            // avatars are known, the SN file record becomes the current scene file with its url
            // set to the remote URL before it is broadcast.
            MessageDispatcher.AddListener(VrDispMessageType.UI_FadeEnd.ToString(), (msg) => 
            {
                if (isSNAPILogin && !issended)
                {
                    SetUIEnabled(true); GUIManager.Instance.SystemMemuEnable(false, false);

                    if (mStaticThings.AllStaticAvatarList.Count < 2)
                    {
                        mStaticThings.I.mScene.kod = nowkod;
                        mStaticThings.I.mScene.kod.url = nowurl;
                        MessageDispatcher.SendMessage(this, WsMessageType.SCENEDATAINFO.ToString(), mStaticThings.I.mScene.kod, 0);
                    }

                    issended = true;
                    // Marks this start as an SN scene load; LoadDefaltStartScene writes "" to the
                    // same key.
                    PlayerPrefs.SetString("DefaultLoadStartScene", "sceneload");
                }
            });

            //加载场景
            MessageDispatcher.AddListener(VrDispMessageType.NET_Snapi_loadingSceneInfo.ToString(), (msg) =>
            {
                // The condition is true when the current scene is not a file scene, or when its
                // md5 differs from the SN file. Only then is the stored scene, file, key and kind
                // sent for download or load again.
                if (!(mStaticThings.I.mScene.iskod && mStaticThings.I.mScene.kod.fileMd5 == nowkod.fileMd5))//如果场景文件不同则重新加载
                {
                    FiveParamMsg.AutoAllocate((int)Main_UI.MsgEnum_LoadAsset.Recieve_DowenloadorLoad, nowscene, true, nowkod, nowkey, nowkind);
                    mStaticThings.I.IsSelfJoinScene = true;
                    GameDataManager.LoadAssetsData.LoadFromeSDK = true;
                }
                // The broadcast does not depend on the reload above, so other clients receive
                // nowkod even when this client kept its scene.
                if ((mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0 || mStaticThings.I.isAdmin))//只有房主发送场景
                {
                    MessageDispatcher.SendMessage(this, WsMessageType.SCENEDATAINFO.ToString(), nowkod, 0);
                }
                GME.I.ReInitGME();
            });
            //身份
            MessageDispatcher.AddListener(VrDispMessageType.NET_Socket_AvatarFrames.ToString(), (msg) =>
            {
                // Waits until the SN scene has been broadcast, then finds this client's own avatar
                // in the frame list. A non-empty teacher code from the SN response is committed as
                // an order, and sendedadmin stops any repeat.
                if (isSNAPILogin && !sendedadmin && issended)
                {
                    WsAvatarFrameList frames = msg.Data as WsAvatarFrameList;
                    for (int i = 0; i < frames.alist.Count; i++)
                    {
                        WsAvatarFrame avatar = frames.alist[i];
                        if (avatar.id == mStaticThings.I.mAvatarID)
                        {
                            if (tempadmin != "" && tempadmin != null)
                            {
                                GameManager.Instance.orderController.DoCommitOrder(tempadmin);
                            }
                            sendedadmin = true;
                        }
                    }
                }
            });

            //设置用户信息
            MessageDispatcher.AddListener(VrDispMessageType.NET_Socket_LoginSucc.ToString(), (msg) =>
            {
                // On socket login after SN setup, the SN user data is copied into the shared
                // statics, the avatar id is stored under a key suffixed with this avatar id, and
                // the SN room and voice channel are joined.
                if (isSNAPILogin)
                {
                    PlayerPrefs.SetString("UserStartAid" + mStaticThings.I.mAvatarID, aid);
                    mStaticThings.I.mNickName = nickname;
                    mStaticThings.I.aid = aid;
                    mStaticThings.I.startaid = aid;
                    mStaticThings.I.msex = sex;
                    GameManager.Instance.userLoginController.ConnectNewChanel(temproomid, tempvoiceid);
                }
            });

            //自动登陆获取playerinfo不成功
            MessageDispatcher.AddListener(VrDispMessageType.NET_Socket_LoginFailed.ToString(), (msg) => {
                // Turns the UI back on when the automatic login fails.
                SetUIEnabled(true);
            });

            //自动登录
            MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_Showing.ToString(), (msg) =>
            {
                // The first mask-showing message after SN setup starts the socket login. Every
                // mask-showing message clears isloadingscene, which lets the same scene id be
                // requested again.
                if (!isloaded&&isSNAPILogin)
                {
                    GameManager.Instance.userLoginController.Login(false);//userlogin to sockettown
                    isloaded = true;
                }
                isloadingscene = "";
            });

            //检查当前sn
            MessageDispatcher.AddListener(VrDispMessageType.HeadMenuClick.ToString(), (msg) =>
            {
                // The "psn" head-menu entry displays the device SN in an info message.
                if (msg.Data.ToString() == "psn")
                {
                    GameManager.Instance.infoController.InfoLog("SN  :  " + mStaticThings.I.DeviceSNnumber, InfoColor.Normal, 10);
                }
            });

            //CustomSN
            MessageDispatcher.AddListener(VrDispMessageType.CustomSN_OnLoadVRBundleScenes.ToString(), OnLoadVRBundleScenes);
        }
        /// <summary>
        /// The cache listener exists only while this component is enabled; OnDisable removes it
        /// with the same delegate.
        /// </summary>
        public override void OnEnable()
        {
            MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_CacheScene.ToString(), GetCacheFile);
        }

        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(VrDispMessageType.UI_Loadingmask_CacheScene.ToString(), GetCacheFile);
        }
        /// <summary>
        /// Handles a cache reply for a loading-scene bundle. A reply whose sign differs from
        /// scenesign is ignored. A matching reply cancels the hide-mask timeout and starts
        /// IE_LoadLoadingScene when the cached file exists.
        /// </summary>
        void GetCacheFile(IMessage msg)
        {
            LocalCacheFile cachefile = msg.Data as LocalCacheFile;
            if (scenesign == cachefile.sign)
            {
                if (maskTimer != null)
                {
                    GameManager.Instance.timerManager.clearTimer(maskTimer);
                }
                if (File.Exists(cachefile.path))
                {
                    BaseMono.StartCoroutine(IE_LoadLoadingScene(cachefile.path));
                }
            }
        }
        /// <summary>
        /// Entry point for a remote scene request. msg.Data is the scene's JsonData and msg.Sender
        /// a boxed bool. When the bool is true, the scene is only downloaded, with no scene switch.
        /// </summary>
        void OnLoadVRBundleScenes(IMessage msg)
        {
            JsonData jd = msg.Data as JsonData;
            Debug.Log("remotescene:" + jd.ToJson());
            string id = jd["vr_scenes_id"].ToString();//sceneid
            bool update = (bool)msg.Sender;//是否上报
            string mname = jd["vr_scenes_name"].ToString();
            string scneicon = jd["vr_scenes_loadicon"].ToString();//loadingicon
            // A load icon starting with "http" is used as the icon; any other value falls back to
            // vr_scenes_icon.
            string icon = scneicon.StartsWith("http") ? scneicon : jd["vr_scenes_icon"].ToString();
            string crypt = jd["vr_scenes_crypt"].ToString();//加密字符
            string urls = jd["vr_scenes_urls"].ToString();//获取urls
            // int.Parse throws if vr_scenes_ckind is not an integer string.
            int ckind = int.Parse(jd["vr_scenes_ckind"].ToString());//加密方法

            string sign = "";
            string url = "";
            string type = "";
            // The platform prefix selects the urls entry type. An unknown prefix leaves type "",
            // and unless the list has an entry of that type, sign stays "" and the request is
            // rejected below.
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                type = "android";
            }
            else if (mStaticThings.I.now_ScenePrefix == "w")
            {
                type = "windows";
            }
            else if (mStaticThings.I.now_ScenePrefix == "i")
            {
                type = "ios";
            }
            else if (mStaticThings.I.now_ScenePrefix == "m")
            {
                type = "macos";
            }
            else if (mStaticThings.I.now_ScenePrefix == "b")
            {
                type = "android_typeb";
            }
            JsonData urldatas = JsonMapper.ToObject(urls);
            // If several entries share the type, the last one wins.
            foreach (JsonData urldata in urldatas)
            {
                if (urldata["type"].ToString() == type)
                {
                    sign = urldata["version"].ToString();
                    url = urldata["fileUrl"].ToString();
                }
            }
            // With no build for this platform, the loading panel is closed and an error is shown.
            if (sign == "")
            {
                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                GameManager.Instance.infoController.InfoLog(("Load Scene Type  " + type+ " Faild"), InfoColor.Error, 3);
                return;
            }
            // The same scene at the same version is already loaded, so there is nothing to do.
            if (mStaticThings.I.mScene.scene == id && mStaticThings.I.mScene.version == sign)//相同场景不加载
            {
                return;
            }
            // The same id is already downloading; the version is not compared here.
            if (isloadingscene == id)//相同场景不加载
            {
                return;
            }
            WsRemoteScene rscene = new WsRemoteScene { id = id, name = mname, path = "", version = sign, intro = "", icon = icon, bundle = "" };
            // When online and alone in the room, this client announces the scene as its room
            // scene, marked remote.
            if (GameDataManager.socketIOData.isonline && mStaticThings.AllStaticAvatarsDic.Count == 1)
            {
                WsSceneInfo info = new WsSceneInfo();
                info.id = mStaticThings.I.mAvatarID;
                info.scene = id;
                info.name = mname;
                info.version = sign;
                info.isremote = true;
                info.isupdate = false;
                info.iskod = false;
                info.ckind = ckind;
                info.cryptAPI = crypt;
                MessageDispatcher.SendMessage(this, WsMessageType.ROOMONLINEAVATAR.ToString(), info, 0);
            }

            // Room info already cached on the room button decides the loading scene without a
            // request. A null loading_scenes_id means the default Loading scene is used.
            if(mStaticData.RoomButtonItem != null && mStaticData.RoomButtonItem.roomInfo != null)
            {
                if(mStaticData.RoomButtonItem.roomInfo.loading_scenes_id != null)
                {
                    LoadingMask.SetActive(true);
                    Debug.Log("直接获取到当前频道是否有绑定加载场景：" + mStaticData.RoomButtonItem.roomInfo.loading_scenes_id);
                    WaitLoadRoomInfo(mStaticData.RoomButtonItem.roomInfo.loading_scenes_id, rscene, url, sign, crypt, ckind, update, mname);
                    return;
                }
                else
                {
                    Debug.Log("没有获取到当前频道绑定加载场景,使用工程默认loading");
                    WaitLoadRoomInfo(null , rscene, url, sign, crypt, ckind, update, mname);
                    return;
                }
            }

            // Assigned only inside the response callback, because the room info is fetched
            // asynchronously.
            string loadingSceneId = null;
            {
                var roomInfoUrl = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsingleroom";

                Debug.Log("获取频道Info URL:" + roomInfoUrl);
                WebRequest.GetTxt(roomInfoUrl, new Dictionary<string, object>
                {
                    { "apikey", mStaticThings.apikey },
                    { "apitoken", mStaticThings.apitoken },
                    { "roomid", mStaticThings.I.nowRoomID },
                    { "userid", mStaticThings.I.mAvatarID },
                    { "gmeroomid", mStaticThings.I.nowRoomGMEroomID },
                }, (WebResponse res) =>
                {
                    // Every failure here (transport error, an info value other than the literal
                    // compared, a missing field) falls back to WaitLoadRoomInfo with null, which
                    // means the default Loading scene.
                    if (res.Error == null)
                    {
                        var d = JsonMapper.ToObject(res.txt);
                        if (d["info"].ToString() == "sucess")
                        {
                            var roomdatas = d["data"][0];
                            Debug.Log("获取到当前频道数据：" + roomdatas.ToJson());
                            if (roomdatas["loading_scenes_id"] != null)
                            {
                                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(true);
                                loadingSceneId = roomdatas["loading_scenes_id"].ToString();//拉平接口
                                WaitLoadRoomInfo(loadingSceneId, rscene, url, sign, crypt, ckind, update, mname);
                            }
                            else
                            {
                                WaitLoadRoomInfo(null, rscene, url, sign, crypt, ckind, update, mname);
                            }
                        }
                        else
                        {
                            WaitLoadRoomInfo(null, rscene, url, sign, crypt, ckind, update, mname);
                        }
                    }
                    else
                    {
                        WaitLoadRoomInfo(null, rscene, url, sign, crypt, ckind, update, mname);
                    }
                });
            }



        }

        /// <summary>
        /// A non-null loadingSceneId fetches that scene's bundle info and shows it as the loading
        /// scene; otherwise, or on any failure, LoadDefaultLoadingScene runs. In the custom path
        /// the target download starts at once, in parallel with the cache request.
        /// </summary>
        void WaitLoadRoomInfo(string loadingSceneId,WsRemoteScene rscene, string url, string sign, string crypt, int ckind, bool update, string mname)
        {
            if (loadingSceneId != null)//获取到了loadingsceneid
            {
                // False here makes IE_GotoLoadingServerScene skip switching to the built-in
                // Loading scene.
                mStaticThings.I.UseDefaultLoadingScene = false;
                //加载loading场景
                var sceneInfoUrl = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getscenebyid";
                WebRequest.GetTxt(sceneInfoUrl, new Dictionary<string, object>
                    {
                        { "sceneid", loadingSceneId },
                        { "appname", mStaticThings.nowAppname },
                        { "apitoken", mStaticThings.apitoken },
                        { "apikey", mStaticThings.apikey }

                    }, (WebResponse res) =>
                    {
                        if (res.Error == null)
                        {
                            JsonData d = JsonMapper.ToObject(res.txt);
                            if (d["info"].ToString() == "ok")
                            {
                                Debug.Log("获取到场景详情" + d["data"][0].ToJson());
                                string urls = d["data"][0]["vr_scenes_urls"].ToString();
                                int ckindnew = int.Parse(d["data"][0]["vr_scenes_ckind"].ToString());
                                string cryptnew = d["data"][0]["vr_scenes_crypt"].ToString();
                                string signnew = "";
                                string urlnew = "";
                                string typenew = "";
                                // The same prefix-to-type mapping as in OnLoadVRBundleScenes,
                                // applied to the loading scene's own urls list.
                                if (mStaticThings.I.now_ScenePrefix == "a")
                                {
                                    typenew = "android";
                                }
                                else if (mStaticThings.I.now_ScenePrefix == "w")
                                {
                                    typenew = "windows";
                                }
                                else if (mStaticThings.I.now_ScenePrefix == "i")
                                {
                                    typenew = "ios";
                                }
                                else if (mStaticThings.I.now_ScenePrefix == "m")
                                {
                                    typenew = "macos";
                                }
                                else if (mStaticThings.I.now_ScenePrefix == "b")
                                {
                                    typenew = "android_typeb";
                                }
                                JsonData urldatas = JsonMapper.ToObject(urls);
                                foreach (JsonData urldata in urldatas)
                                {
                                    if (urldata["type"].ToString() == typenew)
                                    {
                                        signnew = urldata["version"].ToString();
                                        urlnew = urldata["fileUrl"].ToString();
                                    }
                                }

                                // No build of the loading scene for this platform falls back to
                                // the default Loading scene.
                                if (signnew == "" || urlnew == "")
                                {
                                    Debug.Log("当前平台未上传场景 使用默认场景");
                                    LoadDefaultLoadingScene(rscene, url, sign, crypt, ckind, update, mname);
                                }
                                else
                                {
                                    // Asks the cache for the bundle. GetCacheFile receives the
                                    // reply and matches it by sign, and loadingCkind and
                                    // loadingCrypt tell IE_LoadLoadingScene how to open the file.
                                    LocalCacheFile cache = new LocalCacheFile { path = urlnew, isURLSign = false, sign = signnew, hasPrefix = false, isKOD = false };
                                    scenesign = signnew;
                                    loadingCkind = ckindnew;
                                    loadingCrypt = cryptnew;
                                    MessageDispatcher.SendMessage(this, VrDispMessageType.UI_Loadingmask_RequestCache.ToString(), cache, 0.01f);
                                    if (maskTimer != null)
                                    {
                                        GameManager.Instance.timerManager.clearTimer(maskTimer);
                                    }
                                    // If no matching cache reply arrives before the 8000 timeout,
                                    // the mask hides itself. GetCacheFile cancels this timer on a
                                    // match.
                                    maskTimer = GameManager.Instance.timerManager.doOnce(8000, () =>
                                    {
                                        LoadingMask.SetActive(false);
                                    });
                                    // Any running download is cancelled before the target scene
                                    // download starts.
                                    StopDownloadScene();
                                    cacheDownloadCt = BaseMono.StartCoroutine(IE_GotoLoadingServerScene(rscene, url, sign, crypt, ckind, update, mname));
                                }
                            }
                            else
                            {
                                Debug.LogWarning("NoPass On /apiversion/getscenebyid");
                                LoadDefaultLoadingScene(rscene, url, sign, crypt, ckind, update, mname);
                            }
                        }
                        else LoadDefaultLoadingScene(rscene, url, sign, crypt, ckind, update, mname);
                    }, (WebResponse res) =>
                    {
                    });
            }
            else
            {
                LoadDefaultLoadingScene(rscene, url, sign, crypt, ckind, update, mname);
            }
        }
        /// <summary>
        /// Switches to the built-in Loading scene path and hides the custom mask. A new download
        /// starts unless one for the same scene id is already running. A different id is cancelled
        /// first.
        /// </summary>
        void LoadDefaultLoadingScene(WsRemoteScene rscene, string url, string sign, string crypt, int ckind, bool update, string mname)
        {
            mStaticThings.I.UseDefaultLoadingScene = true;
            Debug.Log("LoadingMask.SetActive(false) 1");
            LoadingMask.SetActive(false);
            if (isloadingscene != "")
            {
                if (rscene.id != isloadingscene)
                {
                    StopDownloadScene();
                    cacheDownloadCt = BaseMono.StartCoroutine(IE_GotoLoadingServerScene(rscene, url, sign, crypt, ckind, update, mname));
                }
            }
            else
            {
                StopDownloadScene();
                cacheDownloadCt = BaseMono.StartCoroutine(IE_GotoLoadingServerScene(rscene, url, sign, crypt, ckind, update, mname));
            }
        }
        /// <summary>
        /// Does nothing while no download is marked. Otherwise it stops the coroutine and cancels
        /// the request, logs any exception from Cancel, and clears the marker in all cases.
        /// </summary>
        void StopDownloadScene()
        {
            if (isloadingscene != "")
            {
                if (cacheDownloadCt != null)
                {
                    BaseMono.StopCoroutine(cacheDownloadCt);
                    cacheDownloadCt = null;
                }
                try
                {
                    if (uwr != null)
                    {
                        uwr.Cancel();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ExtractAllStackTrace());
                }
                finally
                {
                    isloadingscene = "";
                }
            }
        }
        /// <summary>
        /// Loads the built-in Loading scene in the default single mode, replacing the loaded
        /// scenes; it is used by the SN flow.
        /// </summary>
        IEnumerator IE_GotoLoadingScene()
        {
            Debug.LogError("IE_GotoLoadingScene Loading");
            yield return SceneManager.LoadSceneAsync("Loading");
        }

        /// <summary>
        /// Downloads a remote scene. When update is false it first marks the scene as loading,
        /// prepares the loading screen and loads the scene on success. When update is true it only
        /// downloads and reports.
        /// </summary>
        IEnumerator IE_GotoLoadingServerScene(WsRemoteScene rscene, string url, string sign, string crypt, int ckind, bool update, string mname)
        {
            if (!update)
            {
                isloadingscene = rscene.id;
                if (mStaticThings.I.UseDefaultLoadingScene)
                {
                    //记录相关数据 退出登录后要注释
                    if (rscene.icon != null)
                    {
                        // The icon and name are kept for the built-in Loading scene to show.
                        mStaticThings.I.nowSceneLoadIcon = rscene.icon;
                    }
                    if (rscene.name != null)
                    {
                        mStaticThings.I.nowSceneLoadName = rscene.name;
                    }

                    //加载界面重置
                    if (SceneManager.GetActiveScene().name != "Loading")
                    {
                        // The active scene is unloaded unless it is already Loading or Start.
                        if (SceneManager.GetActiveScene().name != "Start")
                        {
                            yield return SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName(SceneManager.GetActiveScene().name));
                        }
                    }

                    yield return new WaitForEndOfFrame();
                    // Either loads the Loading scene or, when it is already active, resets its
                    // progress controller so the bar starts again.
                    if (SceneManager.GetActiveScene().name != "Loading")
                    {
                        yield return SceneManager.LoadSceneAsync("Loading");//加载场景
                    }
                    else if (UnityEngine.Object.FindObjectOfType<VRSceneLoadingProgressController>())
                    {
                        VRSceneLoadingProgressController currentController = UnityEngine.Object.FindObjectOfType<VRSceneLoadingProgressController>();
                        if (currentController != null)
                        {
                            currentController.Reinit();
                        }
                    }
                }

                // The sender true makes the Hiding handler in Awake also clear layer 5 on the
                // cameras.
                MessageDispatcher.SendMessage(true, VrDispMessageType.UI_Loadingmask_Hiding.ToString(), rscene, 0);
            }
            nowloadingurl = url;
            yield return new WaitForEndOfFrame();
            // nowloadingurl is read one frame after being set. The LoadAsset message is sent only
            // for a non-empty URL.
            if (nowloadingurl != "")
            {
                MessageDispatcher.SendMessage(url, VrDispMessageType.UI_Loadingmask_LoadAsset.ToString(), false, 0);
            }

            // The cache looks up or downloads url with sign as version; the first callback runs on
            // completion, the second on progress.
            uwr=LocalFileCache.GetLocalPath(url, sign, sign, (WebResponse lres) =>
            {
                // The finished message name is suffixed with the scene id, so only listeners for
                // this scene receive it. The state is cleared before the outcome is checked.
                MessageDispatcher.SendMessage(this, VrDispMessageType.UI_Loadingmask_LoadAssetFinished.ToString() + rscene.id, rscene, 0);
                rscene.localpath = lres.localpath;
                nowloadingurl = "";
                isloadingscene = "";
                if (lres.Error == null)
                {
                    if (!update)
                    {
                        // Loads the downloaded bundle with the scene's crypt and ckind.
                        GameManager.Instance.sceneAssetManager.LoadLoacalScene(rscene, false, null, crypt, ckind, true);
                    }
                    else
                    {
                        GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_6"), mname), InfoColor.Normal, 3);
                    }
                }
                else if (lres.Error != "cancel")
                {
                    GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_15"), mname), InfoColor.LightPink, 6);
                    if (!update)
                    {
                        GameManager.Instance.sceneLoader.LoadStartScene();
                    }
                }
            }, (WebResponse p) =>
            {
                // The raw progress goes to the per-scene listeners and to the network as this
                // avatar's progress. The loading bar is scaled by 0.4 for a real load: a download
                // at 0.5 shows 0.2, and a finished download shows 0.4.
                MessageDispatcher.SendMessage(this, VrDispMessageType.UI_Loadingmask_LoadAssetingProgress.ToString() + rscene.id, p.DownloadProgress, 0);
                WsProgressInfo selfProgress = new WsProgressInfo
                {
                    wsid = mStaticThings.I.mAvatarID,
                    name = rscene.name,
                    progress = p.DownloadProgress,
                    sign = rscene.id,
                    issceneload = true
                };
                MessageDispatcher.SendMessage(null, WsMessageType.PROGRESS.ToString(), selfProgress, 0);//自己进度
                WsProgressInfo info = new WsProgressInfo
                {
                    wsid = mStaticThings.I.mAvatarID,
                    name = rscene.name,
                    progress = !update ? p.DownloadProgress * 0.4f : p.DownloadProgress,
                    sign = rscene.id,
                    issceneload = true
                };

                MessageDispatcher.SendMessage(this, VrDispMessageType.UI_Loadingmask_LoadAssetingCallBack.ToString(), info, 0);
            }, true, false, false, true);
        }

        #region SN Login
        //设置UI可用性
        void SetUIEnabled(bool  en)
        {
            // Delegates to GUIManager's SetUIEnable.
            GUIManager.Instance.SetUIEnable();
        }

        void LoadDefaltStartScene()
        {
            // Fallback used by every SN failure: it enables the UI, loads the start scene and
            // clears the SN load marker.
            SetUIEnabled(true);
            GameManager.Instance.sceneLoader.LoadStartScene();
            PlayerPrefs.SetString("DefaultLoadStartScene", "");
        }

        IEnumerator PostUrl(string url, string postData)
        {
            // Sends postData as a raw UTF-8 JSON body and buffers the response text.
            UnityWebRequest webRequest = new UnityWebRequest(url, "POST");
            byte[] postBytes = Encoding.UTF8.GetBytes(postData);
            webRequest.uploadHandler = new UploadHandlerRaw(postBytes);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            yield return webRequest.SendWebRequest();
            // A network or HTTP error falls back to the default start scene.
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                LoadDefaltStartScene();
                Debug.LogError(webRequest.error);
            }
            else
            {
                try
                {
                    // Any parse failure or missing field throws into the catch below, which also
                    // falls back to the default start scene. A status other than 0 does the same.
                    SNAllData alldata = JsonMapper.ToObject<SNAllData>(webRequest.downloadHandler.text);
                    if (alldata.status == 0)
                    {
                        var sceneurl = alldata.data.scene.url;
                        // The file name's first character is replaced by the platform prefix. With
                        // prefix "a", "host/dir/wscene.ab" gives last "wscene.ab", first
                        // "host/dir/" and remoteurl "host/dir/ascene.ab".
                        var lastsceneurl = sceneurl.Substring(sceneurl.LastIndexOf('/') + 1);
                        var firstsceneurl = sceneurl.Substring(0, sceneurl.LastIndexOf('/') + 1);
                        var futurl = mStaticThings.I.now_ScenePrefix + lastsceneurl.Substring(1, lastsceneurl.Length - 1);
                        var remoteurl = firstsceneurl + futurl;
                        var md5sign = alldata.data.scene.md5;
                        var scneicon = alldata.data.scene.iconwait;
                        tempname = alldata.data.user.username;
                        temppass = alldata.data.user.password;
                        tempadmin = alldata.data.user.teachercode;
                        nickname = alldata.data.user.nickname;
                        temproomid = alldata.data.user.roomid;
                        tempvoiceid = alldata.data.user.voiceid;
                        aid = alldata.data.user.avatarid;
                        sex = alldata.data.user.gender;
                        nowurl = remoteurl;

                        int ecryption = alldata.data.scene.encryption;
                        var key = alldata.data.scene.key;
                        mStaticThings.I.nowSceneLoadIcon = scneicon;
                        mStaticThings.I.nowSceneLoadName = "";

                        //加载界面重置
                        mStaticThings.I.StartCoroutine(IE_GotoLoadingScene());
                        //调用本地缓存
                        GetLocalWebRequest = LocalFileCache.GetLocalPath(remoteurl, md5sign, md5sign, (WebResponse res) =>
                        {
                            if (res.Error != null)
                            {
                                // A failed download restores the UI and goes to the start scene
                                // without setting isSNAPILogin, so the SN handlers in Start stay
                                // inactive.
                                SetUIEnabled(true);
                                GameManager.Instance.sceneLoader.LoadStartScene();
                            }
                            else
                            {
                                WsRemoteScene RemoteScenedata = new WsRemoteScene
                                {
                                    id = sceneurl.Substring(sceneurl.LastIndexOf('/') + 1),
                                    name = "",
                                    path = res.localpath,
                                    version = md5sign,
                                    intro = md5sign,
                                    icon = scneicon,
                                    bundle = md5sign,
                                    localpath = res.localpath
                                };
                                // The file record reuses the md5 as its time and checksum, so the
                                // loadingSceneInfo handler can compare fileMd5 values to detect a
                                // scene change.
                                WsMediaFile RemoteSceneKodFile = new WsMediaFile
                                {
                                    roomurl = mStaticThings.I.nowRoomServerUrl,
                                    preurl = mStaticThings.I.ThisKODfileUrl,
                                    url = res.localpath,
                                    name = sceneurl.Substring(sceneurl.LastIndexOf('/') + 1),
                                    size = "11111",
                                    ext = sceneurl.Substring(sceneurl.LastIndexOf('.') + 1),
                                    mtime = md5sign,
                                    isupdate = false,
                                    fileMd5 = md5sign
                                };

                                // These values are kept for the UI_FadeEnd and loadingSceneInfo
                                // handlers, which load or broadcast the same scene later.
                                nowkod = RemoteSceneKodFile;
                                nowscene = RemoteScenedata;
                                nowkey = key;
                                nowkind = ecryption;
                                // Clears the room's linked scene so it does not replace the SN
                                // scene.
                                mStaticThings.I.nowRoomLinkScene.id = string.Empty;
                                mStaticThings.I.nowRoomLinkScene.scene = string.Empty;
                                mStaticThings.I.nowRoomLinkScene.name = string.Empty;

                                mStaticThings.I.IsSelfJoinScene = true;
                                //顶部进度条
                                WsProgressInfo progressInfo = new WsProgressInfo
                                {
                                    wsid = mStaticThings.I.mAvatarID,
                                    name = string.Empty,
                                    progress = 0.4f,
                                    sign = string.Empty,
                                    issceneload = true
                                };

                                // Reports 0.4, matching the end of the scaled download progress
                                // below.
                                MessageDispatcher.SendMessage(this, VrDispMessageType.UI_Loadingmask_LoadAssetingCallBack.ToString(), progressInfo, 0);

                                // Dispatches the load of the downloaded scene with its key and
                                // encryption kind.
                                FiveParamMsg.AutoAllocate((int)Main_UI.MsgEnum_LoadAsset.Recieve_DowenloadorLoad, RemoteScenedata, true, RemoteSceneKodFile, key, ecryption);

                                // From here the Start handlers finish the SN flow: fade-end
                                // broadcast, automatic login, user data and admin order.
                                isSNAPILogin = true;

                                GameManager.Instance.userLoginController.now_pass = temppass;
                                GameManager.Instance.userLoginController.now_phone = tempname;

                            }
                        }, (WebResponse res) =>
                        {
                            // The download fills the first 40% of the bar, so 0.5 downloaded shows
                            // 0.2.
                            WsProgressInfo info = new WsProgressInfo
                            {
                                wsid = mStaticThings.I.mAvatarID,
                                name = string.Empty,
                                progress = res.DownloadProgress * 0.4f,
                                sign = string.Empty,
                                issceneload = true
                            };
                            MessageDispatcher.SendMessage(this, VrDispMessageType.UI_Loadingmask_LoadAssetingCallBack.ToString(), info, 0);
                        }, false, false, false, false);
                    }
                    else
                    {
                        LoadDefaltStartScene();                
                    }
                }
                catch
                {
                    LoadDefaltStartScene();
                }

            }
        }


        #endregion

        //0=正常读取AssetBundle文件，1=256位固定Key隐写，2=256位固定Key AES加密，3=128位动态Key 流隐写
        IEnumerator IE_LoadLoadingScene(string path, float delaytime = 0f)
        {
            // Shows the mask at once. Any previous loading bundle is unloaded, because a bundle
            // cannot be loaded twice at the same time.
            LoadingMask.SetActive(true);
            if(assetBundle != null)
            {
                ///这个AB包为服务器下载到本地的1000电影院，没有这个if判断会报错：NullReferenceException: Object reference not set to an instance of an object Loading_Controller.IE_LoadLoadingScene
                assetBundle.Unload(false);
                assetBundle = null;
            }

            yield return new WaitForSeconds(delaytime);

            // An empty path only hides the mask.
            if (string.IsNullOrEmpty(path))
            {
                Debug.Log("path is null!");
                Debug.Log("LoadingMask.SetActive(false) 2");
                LoadingMask.SetActive(false);
            }
            else
            {
                AssetBundleCreateRequest bundleLoadRequest = new AssetBundleCreateRequest() ;
                if (loadingCkind == 0)
                {
                    try
                    {
                        bundleLoadRequest = AssetBundle.LoadFromFileAsync(path);
                    }
                    catch
                    {
                        Debug.Log(loadingCkind.ToString() + "  LoadAssetBundlesFaild");
                        yield break;
                    }
                }
                else if (loadingCkind == 1)
                {
                    try
                    {
                        // loadingCrypt must parse as an unsigned integer. The bundle is read from
                        // that offset plus 16 bytes, so "100" starts at byte 116.
                        var offset = ulong.Parse(loadingCrypt);
                        bundleLoadRequest = AssetBundle.LoadFromFileAsync(path, 0, offset + 16);
                    }
                    catch
                    {
                        Debug.Log(loadingCkind.ToString() + "  LoadAssetBundlesFaild");
                        yield break;
                    }
                }
                else if (loadingCkind == 2)
                {
                    // The whole file is read through a local file request and decrypted in memory
                    // with loadingCrypt as the key.
                    var wq = UnityWebRequest.Get("File://" + path);
                    yield return wq.SendWebRequest();
                    var data = wq.downloadHandler.data; 
                    data = AES.AESDecrypt(data, loadingCrypt);
                    try
                    {
                        bundleLoadRequest = AssetBundle.LoadFromMemoryAsync(data);
                    }
                    catch
                    {
                        Debug.Log(loadingCkind.ToString() + "  LoadAssetBundlesFaild");
                        yield break;
                    }
                }
                else if (loadingCkind == 3)
                {
                    yield return new WaitForSeconds(0.2f);
                    try
                    {
                        // loadingCrypt must parse as a UInt32. The stream is opened with that seed
                        // plus StreamEncryption.shift.
                        var seed = Convert.ToUInt32(loadingCrypt);
                        EncryptionStream encryptionStream = new EncryptionStream(path, FileMode.Open, FileAccess.Read, seed + StreamEncryption.shift);
                        bundleLoadRequest = AssetBundle.LoadFromStreamAsync(encryptionStream);
                    }
                    catch
                    {
                        Debug.Log(loadingCkind.ToString() + "  LoadAssetBundlesFaild");
                        yield break;
                    }
                }
                // Re-arms the hide-mask timeout for the bundle load. It is cleared as soon as the
                // load returns, whatever the result.
                if (maskTimer != null)
                {
                    GameManager.Instance.timerManager.clearTimer(maskTimer);
                }
                maskTimer = GameManager.Instance.timerManager.doOnce(8000, () =>
                {
                    LoadingMask.SetActive(false);
                });
                yield return bundleLoadRequest;
                if (maskTimer != null)
                {
                    GameManager.Instance.timerManager.clearTimer(maskTimer);
                }
                assetBundle = bundleLoadRequest.assetBundle;
                // Only a scene bundle is used. Its first scene is loaded by file name without
                // extension ("Assets/X/Lobby.unity" loads "Lobby"), in single mode.
                if (assetBundle != null && assetBundle.isStreamedSceneAssetBundle)//加载场景
                {
                    SceneManager.LoadScene(Path.GetFileNameWithoutExtension(assetBundle.GetAllScenePaths()[0]));
                    //用来解决场景切换时出现的loading界面无法消失的bug(需要再修改)
                    BaseMono.StartCoroutine(HideLoadingMask(0.5f));
                }
                else
                {
                    Debug.Log("error:asset.isStreamedSceneAssetBundle");
                    LoadingMask.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hides the mask after the delay; it runs as its own coroutine so the scene switch can
        /// happen first.
        /// </summary>
        IEnumerator HideLoadingMask(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);

            LoadingMask.SetActive(false);
        }

        /// <summary>
        /// Cancels the SN scene download if it was started and hides the mask before the base
        /// cleanup.
        /// </summary>
        public override void OnDestroy()
        {
            if (GetLocalWebRequest != null)
            {
                GetLocalWebRequest.Cancel();
            }
            Debug.Log("LoadingMask.SetActive(false) 5");
            LoadingMask.SetActive(false);
            base.OnDestroy();
        }
    }
}
