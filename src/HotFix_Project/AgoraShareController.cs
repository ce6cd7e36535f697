/*
 * Runs screen, camera, media-player and device video sharing over an Agora RTC engine for a room.
 * It keeps the share records in mStaticThings.I.screenShareList and a static list of registered
 * display panels in step with messages from other clients. Share starts and stops arrive as
 * SynchroScreenShare broadcasts, which RecieveCChangeObj turns into AddScreenShare or
 * RemoveScreenShare calls, then InitWhiteScreen and UpScreen bind a VideoSurface through
 * OnUserShareScreen. A coroutine per sharer polls until the surface yields a texture, then
 * OnShowScreenShare puts it on the chosen panel. The share set is saved as a comma and pipe
 * separated room value by one elected client, and a joining client reads it back in RecieveGetData
 * to rebuild the shares.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using System.Collections;
using System.Collections.Generic;
using System;
using Agora.Rtc;

namespace HotFix_Project
{
    /// <summary>
    /// All fields are static, so every instance and the static helpers share one set of panels,
    /// flags and pending coroutines. The instance methods are message handlers, added in OnEnable
    /// and removed in OnDisable.
    /// </summary>
    public class AgoraShareController : HFGenerateBase
    {
        /// <summary>
        /// False is single-share mode: shares show on the big white-board screen, and a start from
        /// another user stops the local share and removes the other records. True lets each share
        /// target a named panel. It is set by SetRoomMultiScreenShare and reset to false on
        /// GameDataLoadComplete and ExitFromServer.
        /// </summary>
        public static bool bMultiUserShare = false;
        /// <summary>
        /// Panels join and leave this list through the ScreenSharePanel.RegisterScreenSharePanel
        /// delegate hooked in Awake. Lookups by panel name or sharer id scan it in order and return
        /// the first match.
        /// </summary>
        public static List<ScreenSharePanel> screenSharePanelList = new List<ScreenSharePanel>();
        /// <summary>
        /// Assigned only in InitWhiteScreen when roomshare is true. A record whose user equals it
        /// gets bwebshare set, so DoRemoveScreenShare resets it in place rather than deleting it,
        /// and the single-share cleanup in RecieveCChangeObj skips it.
        /// </summary>
        public static string roomShareAvatar = "";
        /// <summary>
        /// Written into the fifth field of every share string built here and read back by
        /// int.TryParse in InitWhiteScreen. A field that fails to parse sets it to 0, because
        /// TryParse writes its out argument even on failure.
        /// </summary>
        public static int screenrange = 100;
        /// <summary>
        /// Read only by GetDefaultSharePanel, which returns its GameObject name, or an empty string
        /// when it is null.
        /// </summary>
        public static ScreenSharePanel chooseScreenSharePanel = null;
        /// <summary>
        /// Holds Time.realtimeSinceStartup after another client broadcasts SynchroShareOperaPause
        /// with a positive flag, and 0 otherwise. While it is nonzero: joining the channel skips
        /// fetching the saved share data, leaving the room skips stopping the local share, and the
        /// local user's own channel-leave event is ignored.
        /// </summary>
        public static float shareOperaPause = 0;
        /// <summary>
        /// When true, LogToConsole also shows a red on-screen error code. The message text goes to
        /// the Unity error log either way.
        /// </summary>
        public static bool bShowLog = true;
        /// <summary>
        /// Maps a sharer id to its frame-polling coroutine, started on GameManager.Instance by
        /// ShareScreenWaitForSingnal. A new request for the same id stops the old poll first. The
        /// entry is stopped and removed when the texture is shown or the sharer's panels are
        /// cleared. An entry whose poll timed out stays in the dictionary until one of those paths
        /// runs.
        /// </summary>
        private static Dictionary<string, Coroutine> delayShowShareDic = new Dictionary<string, Coroutine>();
        //三联准备分享
        public const string SetRoomMultiScreenShare = "SetRoomMultiScreenShare";
        //某人是否在投屏
        public const string UserShareScreenEvent = "UserShareScreenEvent";
        /// <summary>
        /// Sent with the sharer id by OnShowScreenShare once the share's image is ready to be
        /// shown.
        /// </summary>
        public const string UserShareScreenImageComplete = "UserShareScreenImageComplete";
        //同步某人投屏在某个显示器
        public const string SynchroSetupScreenShareEvent = "SynchroSetupScreenShareEvent";
        //设置三联显示某个投屏
        public const string SetupScreenShareViewEvent = "SetupScreenShareViewEvent";
        //开始预览投屏
        public const string StartPreviewScreenShareView = "StartPreviewScreenShareView";
        //停止预览投屏
        public const string StopPreviewScreenShareView = "StopPreviewScreenShareView";
        //关闭某玩家分享屏幕
        public const string CloseUserScreenShareEvent = "CloseUserScreenShareEvent";
        //分享纹理大小改变
        public const string ScreenShareTextureSizeChange = "ScreenShareTextureSizeChange";
        //检查自己停止所有屏幕分享
        public const string StopSelfAllShare = "Agora_StopSelfAllShare";
        //停止分享
        public const string StopSelfShareByOutSide = "StopSelfShareByOutSide";
        //开始分享
        public const string SynchroScreenShare = "SynchroScreenShare";
        //临时暂时操作分享
        public const string SynchroShareOperaPause = "SynchroShareOperaPause";

        /// <summary>
        /// Parent for the per-sharer panel objects created in multi-share mode. It is assigned from
        /// the first ExtralDatas entry in Start, so it is null before Start runs.
        /// </summary>
        public static Transform screenSharePanelRoot;
        /// <summary>
        /// Instantiated under screenSharePanelRoot and renamed to the sharer id. That name is how
        /// OnUserShareScreen finds and reuses an existing instance with Find.
        /// </summary>
        public static GameObject sharePanelPrefab;

        public override void Init()
        {
            base.Init();
        }

        public override void Awake()
        {
            base.Awake();
            // A panel calls this delegate with a positive state to register and zero or less to
            // unregister. The static delegate points at this instance's handler, so the most
            // recently awakened controller receives the registrations.
            ScreenSharePanel.RegisterScreenSharePanel = OnRegisterScreenSharePanel;
            // Zeroes both size fields on AgoraGameShareController.Instance each time this
            // controller wakes.
            AgoraGameShareController.Instance.maxWidthSize = 0;
            AgoraGameShareController.Instance.maxHeightSize = 0;
        }

        public override void Start()
        {
            base.Start();
            // Both lookups read element 0, so the BaseMono needs at least one entry in ExtralDatas
            // and in ExtralDataObjs. The second cast yields null when that object is not a
            // GameObject.
            screenSharePanelRoot = BaseMono.ExtralDatas[0].Target;
            sharePanelPrefab = BaseMono.ExtralDataObjs[0].Target as GameObject;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Each of the 14 listeners added here is removed by OnDisable, so a disabled
            // controller handles none of these messages. Any listener added here needs a matching
            // removal there.
            MessageDispatcher.AddListener(StopSelfAllShare, OnStopSelfAllShare);
            MessageDispatcher.AddListener(WsMessageType.RecieveCChangeObj.ToString(), RecieveCChangeObj);
            MessageDispatcher.AddListener(WsMessageType.RecieveGetData.ToString(), RecieveGetData);
            MessageDispatcher.AddListener(VrDispMessageType.ExitFromServer.ToString(), OnUserLeaveChannel);
            MessageDispatcher.AddListener("AgoraUserJoinChannel", AgoraUserJoinChannel);
            MessageDispatcher.AddListener("AgoraUserLeaveChannel", AgoraUserLeaveChannel);
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);

            MessageDispatcher.AddListener(CloseUserScreenShareEvent, OnCloseUserScreenShare);
            MessageDispatcher.AddListener(SetRoomMultiScreenShare, OnSetRoomMultiScreenShare);
            MessageDispatcher.AddListener(SetupScreenShareViewEvent, OnSetupScreenShareView);

            MessageDispatcher.AddListener(VrDispMessageType.GameDataLoadComplete.ToString(), OnConnectToNewChannel);
            MessageDispatcher.AddListener(VrDispMessageType.DelayShowPreView.ToString(), FirstConnectToRoom);
            MessageDispatcher.AddListener(StartPreviewScreenShareView, StartPreviewShareView);
            MessageDispatcher.AddListener(StopPreviewScreenShareView, StopPreviewShareView);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(StopSelfAllShare, OnStopSelfAllShare);
            MessageDispatcher.RemoveListener(WsMessageType.RecieveCChangeObj.ToString(), RecieveCChangeObj);
            MessageDispatcher.RemoveListener(WsMessageType.RecieveGetData.ToString(), RecieveGetData);
            MessageDispatcher.RemoveListener(VrDispMessageType.ExitFromServer.ToString(), OnUserLeaveChannel);
            MessageDispatcher.RemoveListener("AgoraUserJoinChannel", AgoraUserJoinChannel);
            MessageDispatcher.RemoveListener("AgoraUserLeaveChannel", AgoraUserLeaveChannel);
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
            MessageDispatcher.RemoveListener(CloseUserScreenShareEvent, OnCloseUserScreenShare);

            MessageDispatcher.RemoveListener(SetRoomMultiScreenShare, OnSetRoomMultiScreenShare);
            MessageDispatcher.RemoveListener(SetupScreenShareViewEvent, OnSetupScreenShareView);

            MessageDispatcher.RemoveListener(VrDispMessageType.GameDataLoadComplete.ToString(), OnConnectToNewChannel);
            MessageDispatcher.RemoveListener(VrDispMessageType.DelayShowPreView.ToString(), FirstConnectToRoom);
            MessageDispatcher.RemoveListener(StartPreviewScreenShareView, StartPreviewShareView);
            MessageDispatcher.RemoveListener(StopPreviewScreenShareView, StopPreviewShareView);
        }

        private void FirstConnectToRoom(IMessage msg)
        {
            ConnectAvatars avatarlist = msg.Data as ConnectAvatars;
            string firstuserkey = "First@Room#Data";
            Debug.Log("FirstConnectToRoom " + mStaticThings.AllStaticAvatarList.Count.ToString());
            // The first client to load a room without the first-user key claims it by saving its
            // own avatar id under that key. A null message payload or null chdata skips the save,
            // and an existing key is never overwritten here.
            if (avatarlist != null && avatarlist.chdata != null && !avatarlist.chdata.ContainsKey(firstuserkey))
            {
                VRSaveRoomData vrsaveroomitem = new VRSaveRoomData();
                vrsaveroomitem.sall = false;
                vrsaveroomitem.key = firstuserkey;
                vrsaveroomitem.value = mStaticThings.I.mAvatarID;
                // sall is false and no forever flag is set, unlike the share save in
                // SaveScreenDataToServer.
                MessageDispatcher.SendMessage("", WsMessageType.SaveData.ToString(), vrsaveroomitem, 0);
            }
        }

        private void OnSetRoomMultiScreenShare(IMessage msg)
        {
            // Unboxing cast: the message data must be a boxed bool or this line throws.
            bMultiUserShare = (bool)msg.Data;
        }

        public static string GetDefaultSharePanel()
        {
            if (chooseScreenSharePanel != null)
            {
                return chooseScreenSharePanel.name;
            }
            return "";
        }

        /// <summary>
        /// Applies nothing locally. It packs the request into a SynchroSetupScreenShareEvent
        /// broadcast, with b as the sharer id, c as the panel name, and d and e as "1"/"0" flags.
        /// The SynchroSetupScreenShareEvent branch of RecieveCChangeObj parses them back with
        /// int.Parse and does the panel work.
        /// </summary>
        private void OnSetupScreenShareView(IMessage msg)
        {
            SetupScreenShareView setview = msg.Data as SetupScreenShareView;
            WsCChangeInfo info = new WsCChangeInfo();
            info.a = SynchroSetupScreenShareEvent;
            info.b = setview.shareuserid;
            info.c = setview.panelname;
            info.d = setview.bforcechange ? "1" : "0";
            info.e = setview.bshow ? "1" : "0";
            MessageDispatcher.SendMessage("", WsMessageType.SendCChangeObj.ToString(), info, 0f);
        }

        /// <summary>
        /// With bobserver true it unmutes uid's remote video and also re-syncs local publishing:
        /// local video goes on only if the local user has a share record. With bobserver false it
        /// only mutes uid's remote video. It does nothing when no RTC engine exists.
        /// </summary>
        public static void RegisterVideoObserver(uint uid, bool bobserver)
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                if (bobserver)
                {
                    if (!CheckUserIsShareScreen(mStaticThings.I.mAvatarID))
                    {
                        AppStartConfig.I.mRtcEngine.EnableLocalVideo(false);
                        AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(true);
                    }
                    else
                    {
                        AppStartConfig.I.mRtcEngine.EnableLocalVideo(true);
                        AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(false);
                    }
                    // The remote unmute runs for any uid, including the local user's own id when a
                    // local share is being bound.
                    AppStartConfig.I.mRtcEngine.MuteRemoteVideoStream(uid, false);
                }
                else
                {
                    AppStartConfig.I.mRtcEngine.MuteRemoteVideoStream(uid, true);
                }
            }
        }

        /// <summary>
        /// Binds a sharer's video to a RawImage through a freshly added VideoSurface, then starts
        /// waiting for its first frame. Binding happens in single-share mode, or in multi-share
        /// mode only when a panel is named or a preview is asked for. Example: multi-share,
        /// viewpanel "", bpreview false, remote sharer: nothing is bound. The same call with
        /// bpreview true creates or reuses that sharer's object under screenSharePanelRoot.
        /// </summary>
        static void OnUserShareScreen(ScreenShareData sharedata, string viewpanel, bool bpreview = false)
        {
            if (sharedata == null)
            {
                LogToConsole(string.Format("显示投屏失败  sharedata = null viewpanel = " + viewpanel), 3);
                return;
            }
            // uint.Parse throws on an id that is not a decimal number fitting in 32 bits, so share
            // user ids must be numeric. For remote users this value is the RTC uid used below.
            uint uid = uint.Parse(sharedata.shareuserid);
            if (bMultiUserShare == false || !string.IsNullOrEmpty(viewpanel) || bpreview)
            {
                RegisterVideoObserver(uid, true);
                // Claims the named panel for this sharer. The lookup matches screenname exactly,
                // so with an empty viewpanel a panel is claimed only if one is registered under an
                // empty name.
                ScreenSharePanel panelctrl = GetScreenSharePanel(viewpanel);
                if (panelctrl != null)
                {
                    panelctrl.configdata.shareuserid = sharedata.shareuserid;
                    panelctrl.configdata.sharetype = sharedata.sharetype;
                    panelctrl.configdata.btaken = true;
                }
                // The display target is resolved once per record and reused on later binds of the
                // same record.
                if (sharedata.screenpanel == null)
                {
                    if (bMultiUserShare)
                    {
                        GameObject screenpanelobj = null;
                        // Looks up an existing object named after the sharer id, so each sharer
                        // reuses one object instead of stacking copies.
                        var userpanel = screenSharePanelRoot.Find(sharedata.shareuserid);
                        if (userpanel == null)
                        {
                            screenpanelobj = UnityEngine.GameObject.Instantiate(sharePanelPrefab, screenSharePanelRoot);
                            screenpanelobj.name = sharedata.shareuserid;
                        }
                        else
                        {
                            screenpanelobj = userpanel.gameObject;
                        }
                        sharedata.panelroot = screenpanelobj.transform;
                        // The image target is the Canvas/Image child of that object. If the object
                        // lacks it, screenpanel stays null and the bind fails below with code 7.
                        sharedata.screenpanel = screenpanelobj.transform.Find("Canvas/Image");
                    }
                    else
                    {
                        // Single-share mode draws directly onto the white-board object.
                        sharedata.screenpanel = AppStartConfig.I.ScreenWhiteBoad.transform;
                    }
                }
                if (sharedata.screenpanel != null)
                {
                    RawImage shareimg = sharedata.screenpanel.GetComponent<RawImage>();
                    if (shareimg == null)
                    {
                        shareimg = sharedata.screenpanel.gameObject.AddComponent<RawImage>();
                    }
                    // Clearing the texture makes DelayShowShareView wait for a fresh frame from
                    // the new surface rather than accept a stale one.
                    shareimg.texture = null;
                    VideoSurface videoSurface = sharedata.screenpanel.GetComponent<VideoSurface>();
                    // Any old VideoSurface is destroyed and a new one added so each bind starts
                    // with a clean component. Destroy is deferred to the end of the frame, so the
                    // old and new components exist together briefly.
                    GameObject.Destroy(videoSurface);
                    videoSurface = sharedata.screenpanel.gameObject.AddComponent<VideoSurface>();
                    // The local user's own stream is bound with uid 0, the local source, except
                    // for a media-player share, which uses the media player id as the uid.
                    if (sharedata.shareuserid == mStaticThings.I.mAvatarID)
                    {
                        uid = 0;
                        if (sharedata.sharetype == (int)AgoraShareType.MediaPlayer)
                        {
                            uid = AgoraMediaPlayerController.GetMediaId();
                        }
                    }
                    else
                    {
                        if (bMultiUserShare == false)
                        {
                            // In single-share mode, showing someone else's share stops the local
                            // user's share.
                            MessageDispatcher.SendMessage(StopSelfShareByOutSide, 0);
                        }
                    }
                    if (videoSurface != null)
                    {
                        // Unlisted share types, such as PhoneWindow, keep the primary-screen
                        // default, the same value PCWindow gets. Camera, VRDevice and MediaPlayer
                        // each select their own source type.
                        VIDEO_SOURCE_TYPE sourcetype = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY;
                        if (sharedata.sharetype == (int)AgoraShareType.PCWindow)
                        {
                            sourcetype = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY;
                        }
                        else if (sharedata.sharetype == (int)AgoraShareType.Camera)
                        {
                            sourcetype = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY;
                        }
                        else if (sharedata.sharetype == (int)AgoraShareType.VRDevice)
                        {
                            sourcetype = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CUSTOM;
                        }
                        else if (sharedata.sharetype == (int)AgoraShareType.MediaPlayer)
                        {
                            sourcetype = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_MEDIA_PLAYER;
                        }
                        // A remote stream is bound by uid and a channel id made of
                        // nowRoomGMEroomID plus the record's shareroomid, with the remote source
                        // type. A local stream uses an empty channel and the source type chosen
                        // above. Media-player shares decide local versus remote by owner; other
                        // types decide by whether uid was set to 0.
                        if (sourcetype == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_MEDIA_PLAYER)
                        {
                            if (sharedata.shareuserid == mStaticThings.I.mAvatarID)
                            {
                                videoSurface.SetForUser(uid, "", sourcetype);
                            }
                            else
                            {
                                videoSurface.SetForUser(uid, mStaticThings.I.nowRoomGMEroomID + sharedata.shareroomid, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                            }
                        }
                        else
                        {
                            if (uid == 0)
                            {
                                videoSurface.SetForUser(uid, "", sourcetype);
                            }
                            else
                            {
                                videoSurface.SetForUser(uid, mStaticThings.I.nowRoomGMEroomID + sharedata.shareroomid, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                            }
                        }
                        // The handler is attached to the newly added component, so handlers do not
                        // pile up across rebinds. In single-share mode it sets the big screen to
                        // the frame's aspect ratio, for example 1920 / 1080f = 1.78. Every size
                        // change is also announced as "viewpanel,width,height".
                        videoSurface.OnTextureSizeModify += (int width, int height) =>
                        {
                            if (bMultiUserShare == false)
                            {
                                GameManager.Instance.bigScreenController.SetBigscreenWidth(width / (float)height);
                            }
                            Debug.Log("OnTextureSizeModify: " + width.ToString() + "  " + height.ToString());
                            string param = string.Format("{0},{1},{2}", viewpanel, width, height);
                            MessageDispatcher.SendMessageData(ScreenShareTextureSizeChange, param, 0);
                        };
                        // Enabling the surface starts rendering into the RawImage on the same
                        // object, which DelayShowShareView watches.
                        videoSurface.SetEnable(true);
                    }
                    else
                    {
                        LogToConsole(string.Format("显示投屏失败 videoSurface = null user = " + sharedata.shareuserid + " panelname = " + viewpanel), 4);
                    }
                    sharedata.screenpanel.gameObject.SetActive(true);
                    // A named panel becomes the record's defaultpanel. SaveScreenDataToServer
                    // writes it out, and OnUserStopShareScreen uses it to hand a freed panel to
                    // another sharer.
                    if (!string.IsNullOrEmpty(viewpanel))
                    {
                        sharedata.defaultpanel = viewpanel;
                    }
                    else
                    {
                        if (bMultiUserShare && !bpreview)
                        {
                            LogToConsole(string.Format("显示投屏失败 画面创建失败 viewpanel == null " + viewpanel), 6);
                        }
                    }
                    // Frame polling starts only after the surface is fully configured.
                    ShareScreenWaitForSingnal(sharedata, viewpanel, bpreview);
                }
                else
                {
                    LogToConsole(string.Format("显示投屏失败 画面创建失败"), 7);
                }
            }
            else
            {
                // Multi-share with no panel and no preview shows nothing. If the sharer is the
                // local user, it still refreshes its own publishing state through
                // RegisterVideoObserver.
                if (sharedata.shareuserid == mStaticThings.I.mAvatarID)
                {
                    RegisterVideoObserver(uid, true);
                }
            }
        }

        /// <summary>
        /// Starts DelayShowShareView only while the sharer is in the voice channel, first stopping
        /// any earlier poll for the same id, so at most one poll per sharer runs. Otherwise it logs
        /// code 5 and nothing is shown.
        /// </summary>
        static void ShareScreenWaitForSingnal(ScreenShareData sharedata, string viewpanel, bool bpreview)
        {
            if (AgoraVoiceController.IsUserInChannel(sharedata.shareuserid))
            {
                if (delayShowShareDic.ContainsKey(sharedata.shareuserid))
                {
                    if (delayShowShareDic[sharedata.shareuserid] != null)
                    {
                        GameManager.Instance.StopCoroutine(delayShowShareDic[sharedata.shareuserid]);
                    }
                }
                var co = GameManager.Instance.StartCoroutine(DelayShowShareView(sharedata, viewpanel, bpreview));
                delayShowShareDic[sharedata.shareuserid] = co;
            }
            else
            {
                string reason = "显示投屏画面 user 不在频道中 id = " + sharedata.shareuserid;
                Debug.LogError(reason);
                LogToConsole(reason, 5, 30);
            }
        }

        /// <summary>
        /// Previews only a sharer that no panel is showing. The empty panel name together with
        /// bpreview true makes OnUserShareScreen bind even in multi-share mode.
        /// </summary>
        void StartPreviewShareView(IMessage msg)
        {
            string user = (string)msg.Data;
            ScreenShareData sharedata = GetScreenShareData(user);
            if (sharedata != null)
            {
                var panel = GetScreenSharePanelByUser(user);
                if (panel == null)
                {
                    OnUserShareScreen(sharedata, "", true);
                }
            }
            else
            {
                Debug.LogError("StartPreviewShareView user = " + user);
            }
        }

        /// <summary>
        /// Tears down only when the sharer has no panel, so ending a preview never removes a share
        /// a panel is showing. OnUserStopShareScreen also saves the share data and may move another
        /// sharer onto a freed panel.
        /// </summary>
        void StopPreviewShareView(IMessage msg)
        {
            string user = (string)msg.Data;
            ScreenShareData sharedata = GetScreenShareData(user);
            if (sharedata != null)
            {
                var panel = GetScreenSharePanelByUser(user);
                if (panel == null)
                {
                    OnUserStopShareScreen(sharedata);
                }
            }
            else
            {
                Debug.LogError("StopPreviewShareView user = " + user);
            }
        }

        /// <summary>
        /// Frees every panel bound to the sharer (texture, owner, type and taken flag) and cancels
        /// that sharer's pending frame poll. The share record itself stays in the list.
        /// </summary>
        static void ClearLastSharePanelView(string shareuserid)
        {
            var panels = GetUserScreenSharePanel(shareuserid);
            for (int i = 0; i < panels.Count; i++)
            {
                if (panels[i].rawImage != null)
                {
                    panels[i].rawImage.texture = null;
                }
                panels[i].configdata.shareuserid = "";
                panels[i].configdata.sharetype = 0;
                panels[i].configdata.btaken = false;
            }
            if (delayShowShareDic.ContainsKey(shareuserid))
            {
                if (delayShowShareDic[shareuserid] != null)
                {
                    GameManager.Instance.StopCoroutine(delayShowShareDic[shareuserid]);
                }
                delayShowShareDic.Remove(shareuserid);
            }
        }

        /// <summary>
        /// Resets the record to not sharing and tears down its video. The owned panel is looked up
        /// before ClearLastSharePanelView wipes its shareuserid; after that it could no longer be
        /// found by user.
        /// </summary>
        static void OnUserStopShareScreen(ScreenShareData sharedata)
        {
            // Parsed before any state changes, so a non-numeric id throws with the record
            // untouched.
            uint uid = uint.Parse(sharedata.shareuserid);
            sharedata.defaultpanel = "";
            sharedata.bsharing = false;
            sharedata.sharestarttime = 0;
            ScreenSharePanel freedpanel = GetScreenSharePanelByUser(sharedata.shareuserid);
            ClearLastSharePanelView(sharedata.shareuserid);
            // Destroys the VideoSurface and, when the record has a per-user object, that whole
            // object. panelroot is assigned only in the multi-share branch of OnUserShareScreen,
            // so the white-board target survives in single-share mode.
            if (sharedata.screenpanel != null)
            {
                UnityEngine.GameObject.Destroy(sharedata.screenpanel.GetComponent<VideoSurface>());
                if (sharedata.panelroot != null)
                {
                    GameObject.Destroy(sharedata.panelroot.gameObject);
                }
            }
            RegisterVideoObserver(uid, false);
            // In multi-share mode the freed panel goes to the first other record whose
            // defaultpanel names it. Example: A and B both list "Left" and A shows there; when A
            // stops, B is bound to "Left".
            if (bMultiUserShare)
            {
                ScreenSharePanel panelctrl = freedpanel;
                if (panelctrl != null)
                {
                    panelctrl.configdata.shareuserid = "";
                    panelctrl.configdata.sharetype = 0;
                    panelctrl.configdata.btaken = false;
                    for (int j = 0; j < mStaticThings.I.screenShareList.Count; j++)
                    {
                        if (mStaticThings.I.screenShareList[j].defaultpanel == panelctrl.configdata.screenname && mStaticThings.I.screenShareList[j].shareuserid != sharedata.shareuserid)
                        {
                            OnUserShareScreen(mStaticThings.I.screenShareList[j], panelctrl.configdata.screenname);
                            break;
                        }
                    }
                }
            }
            // Saved without force, so only the client elected by GetSaveDataUser writes the new
            // state.
            SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId);
        }

        /// <summary>
        /// Polls every 0.2 s, up to 300 times (about 60 seconds), for the RawImage to receive a
        /// texture from the VideoSurface, then hands off to OnShowScreenShare. A timeout only logs
        /// code 11; the surface stays bound.
        /// </summary>
        static IEnumerator DelayShowShareView(ScreenShareData sharedata, string viewpanel, bool bpreview)
        {
            if (sharedata != null && sharedata.screenpanel != null)
            {
                RawImage img = sharedata.screenpanel.GetComponent<RawImage>();
                if (img == null)
                {
                    LogToConsole(string.Format("显示投屏失败 投屏面板没找到 RawImage " + viewpanel), 8);
                    yield break;
                }
                int count = 300;
                int curcount = 0;
                while (curcount < count)
                {
                    yield return new WaitForSeconds(0.2f);
                    curcount++;
                    if (img != null && img.texture != null)
                    {
                        OnShowScreenShare(sharedata.shareuserid, viewpanel, bpreview);
                        yield break;
                    }
                    else
                    {
                        if (curcount >= count)
                        {
                            LogToConsole(string.Format("显示投屏失败 一分钟内没有收到投屏画面 user = " + sharedata.shareuserid + " panelname = " + viewpanel), 11);
                        }
                    }
                }
            }
            else
            {
                string reason = string.Format("显示投屏失败 sharedata = null panelname = " + viewpanel);
                if (sharedata == null)
                {
                    LogToConsole(reason, 9);
                    yield break;
                }
                else
                {
                    reason = string.Format("显示投屏失败 sharedata.screenpanel = null user = " + sharedata.shareuserid + " panelname = " + viewpanel);
                    LogToConsole(reason, 10);
                    yield break;
                }
            }
        }

        /// <summary>
        /// Re-reads the record by id, since the list may have changed during polling. In
        /// multi-share mode it assigns the surface's texture to the target panel's RawImage and
        /// claims the panel. In single-share mode the white-board already shows the surface, so it
        /// only reports completion.
        /// </summary>
        static void OnShowScreenShare(string shareuserid, string viewpanel, bool bpreview)
        {
            ScreenShareData sharedata = GetScreenShareData(shareuserid);
            if (sharedata != null && sharedata.screenpanel != null)
            {
                if (bMultiUserShare)
                {
                    RawImage shareimg = sharedata.screenpanel.GetComponent<RawImage>();
                    ScreenSharePanel panelctrl = GetScreenSharePanel(viewpanel);
                    if (panelctrl != null)
                    {
                        if (shareimg != null && panelctrl.rawImage != null)
                        {
                            panelctrl.rawImage.texture = shareimg.texture;
                            panelctrl.rawImage.gameObject.SetActive(true);
                            panelctrl.gameObject.SetActive(true);
                            panelctrl.configdata.shareuserid = sharedata.shareuserid;
                            panelctrl.configdata.sharetype = sharedata.sharetype;
                            // This runs inside the DelayShowShareView coroutine that called it, so
                            // it stops and forgets that coroutine's own entry; the coroutine also
                            // yield-breaks right after.
                            if (delayShowShareDic.ContainsKey(shareuserid))
                            {
                                if (delayShowShareDic[shareuserid] != null)
                                {
                                    GameManager.Instance.StopCoroutine(delayShowShareDic[shareuserid]);
                                }
                                delayShowShareDic.Remove(shareuserid);
                            }
                            MessageDispatcher.SendMessageData(UserShareScreenImageComplete, shareuserid);
                        }
                        else
                        {
                            string reason = "";
                            if (shareimg == null)
                            {
                                reason = string.Format("显示投屏失败 获取投屏面板失败 shareimg == null user = " + shareuserid + " panelname = " + viewpanel);
                            }
                            else
                            {
                                if (panelctrl.rawImage == null)
                                {
                                    reason = string.Format("显示投屏失败 获取投屏面板失败 panelctrl.rawImage == null user = " + shareuserid + " panelname = " + viewpanel);
                                }
                            }
                            LogToConsole(reason, 12);
                        }

                    }
                    else
                    {
                        // A preview has no panel, so a missing panel still counts as success when
                        // bpreview is set.
                        if (bpreview)
                        {
                            MessageDispatcher.SendMessageData(UserShareScreenImageComplete, shareuserid);
                        }
                        else
                        {
                            LogToConsole(string.Format("显示投屏失败 获取投屏展示面板失败 user = " + shareuserid + " panelname = " + viewpanel), 13);
                        }
                    }
                }
                else
                {
                    MessageDispatcher.SendMessageData(UserShareScreenImageComplete, shareuserid);
                }
            }
            else
            {
                Debug.LogError("OnShowScreenShare no share data user = " + shareuserid);
                string reason = "";
                if (sharedata == null)
                {
                    reason = string.Format("显示投屏失败 获取投屏数据失败 " + shareuserid);
                }
                else
                {
                    if (sharedata.screenpanel == null)
                    {
                        reason = string.Format("显示投屏失败 获取投屏面板失败 " + shareuserid);
                    }
                }
                LogToConsole(reason, 14);
            }
        }

        /// <summary>
        /// param is an AgoraShareParam string. The sender's id and its room ex id are sent with it,
        /// so receivers can ignore starts from other rooms.
        /// </summary>
        public static void BroadcastScreenShare(string param)
        {
            WsCChangeInfo info = new WsCChangeInfo();
            info.a = SynchroScreenShare;
            info.b = param;
            info.c = mStaticThings.I.mAvatarID;
            info.d = mStaticThings.I.nowRoomGMEroomExID;
            MessageDispatcher.SendMessage("", WsMessageType.SendCChangeObj.ToString(), info, 0);
        }

        /// <summary>
        /// Dispatches on info.a. SynchroScreenShare carries param, user and room ex id in b, c and
        /// d. SynchroSetupScreenShareEvent carries sharer, panel and two "1"/"0" flags in b to e.
        /// SynchroShareOperaPause carries time, user and a flag in b to d. A payload that is not a
        /// WsCChangeInfo makes info null.
        /// </summary>
        void RecieveCChangeObj(IMessage msg)
        {
            WsCChangeInfo info = msg.Data as WsCChangeInfo;
            if (info.a == SynchroScreenShare)
            {
                AgoraShareParam param = AgoraShareParam.ParseToShareParam(info.b);
                Debug.Log("Screen Share data = " + info.b + " user = " + info.c + " roomexid = " + info.d + " current roomexid = " + AgoraVoiceController.lastGMERoomExId);
                // Starts from other rooms are ignored, while stops from other rooms still remove
                // every record for that user.
                if (info.d == AgoraVoiceController.lastGMERoomExId)
                {
                    string initparam = "";
                    if (param.bshare)
                    {
                        Debug.Log("开始分享 player = " + info.c + " type =  " + param.type);
                        // The record is first added as not sharing. InitWhiteScreen below re-adds
                        // it as sharing only if the sharer is in the voice channel.
                        AddScreenShare(info.c, param.type, AgoraVoiceController.lastGMERoomExId, false, param.sharepanel);
                        if (bMultiUserShare == false)
                        {
                            if (info.c != mStaticThings.I.mAvatarID)
                            {
                                // Single-share mode: a start by another user stops all local
                                // sharing without broadcasting or saving. The loop then removes
                                // every record except the room-share avatar and the new sharer,
                                // walking backwards because removal shrinks the list.
                                CheckStopSelfAllShare(false, false);
                                MessageDispatcher.SendMessage(StopSelfShareByOutSide);
                            }
                        }
                        if (bMultiUserShare == false)
                        {
                            for (int i = mStaticThings.I.screenShareList.Count - 1; i >= 0; i--)
                            {
                                string user = mStaticThings.I.screenShareList[i].shareuserid;
                                if (user != roomShareAvatar)
                                {
                                    if (user != info.c)
                                    {
                                        DoRemoveScreenShare(mStaticThings.I.screenShareList[i]);
                                    }
                                }
                            }
                        }
                        // Builds the eight-field string that InitWhiteScreen parses. string.Format
                        // prints null as empty, so sharer 1234, range 100, type 2, room R and
                        // panel Left give ",,vsvr,1234,100,2,R,Left".
                        initparam = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", null, null, "vsvr", info.c, screenrange, param.type, AgoraVoiceController.lastGMERoomExId, param.sharepanel);
                    }
                    else
                    {
                        ScreenSharePanel panelctrl = GetScreenSharePanelByUser(info.c);
                        if (panelctrl != null)
                        {
                            // On stop, the sharer's panel name is cut to the text before its first
                            // underscore, so "Left_1" becomes "Left" and CheckScreenPanelLocked no
                            // longer reports it locked.
                            string[] datas = panelctrl.configdata.screenname.Split('_');
                            panelctrl.configdata.screenname = datas[0];
                        }
                        if (info.c == mStaticThings.I.mAvatarID)
                        {
                            MessageDispatcher.SendMessage(StopSelfShareByOutSide);
                        }
                        // For another user with no record, the removal call finds nothing and the
                        // method returns early, skipping the save and the InitWhiteScreen call.
                        if (info.c != mStaticThings.I.mAvatarID && !CheckUserIsShareScreen(info.c))
                        {
                            RemoveScreenShare(info.c, AgoraVoiceController.lastGMERoomExId);
                            return;
                        }
                        RemoveScreenShare(info.c, AgoraVoiceController.lastGMERoomExId);
                    }
                    // The sharer's own client force-saves the share set, whatever GetSaveDataUser
                    // would elect.
                    if (info.c == mStaticThings.I.mAvatarID)
                    {
                        SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId, true);
                    }
                    // Clients listed in excludePlayerIds skip the display step. On a stop,
                    // initparam stays empty; "".Split gives one field, so InitWhiteScreen takes
                    // its fewer-than-five-fields stop path.
                    if (param.excludePlayerIds == null || !param.excludePlayerIds.Contains(mStaticThings.I.mAvatarID))
                    {
                        Debug.Log("RecieveCChangeObj InitWhiteScreen");
                        InitWhiteScreen(initparam, false, true);
                    }
                }
                else
                {
                    if (!param.bshare)
                    {
                        RemoveScreenShare(info.c);
                    }
                }
            }
            else if (info.a == SynchroSetupScreenShareEvent)
            {
                // Applies a panel assignment broadcast by OnSetupScreenShareView. int.Parse throws
                // if d or e is not numeric. An occupied panel is left alone unless bforcechange is
                // set, which logs code 16.
                SetupScreenShareView setview = new SetupScreenShareView();
                setview.shareuserid = info.b;
                setview.panelname = info.c;
                setview.bforcechange = int.Parse(info.d) == 1;
                setview.bshow = int.Parse(info.e) == 1;
                ScreenShareData sharedata = GetScreenShareData(setview.shareuserid);
                if (sharedata != null)
                {
                    ScreenSharePanel panelctrl = GetScreenSharePanel(setview.panelname);
                    if (panelctrl != null)
                    {
                        if (panelctrl.CheckScreenShareOn() && !setview.bforcechange)
                        {
                            Debug.LogError("OnSetupScreenShareView panel = " + setview.panelname);
                            LogToConsole(string.Format("收到三联屏投屏 出错 屏幕被占用 shareuserid = {0} panelname = {1} nowuser = {2} ", setview.shareuserid, setview.panelname, panelctrl.configdata.shareuserid), 16);
                        }
                        else
                        {
                            // The sharer is first removed from every panel it held, so after the
                            // change it shows on at most the one requested panel.
                            ClearLastSharePanelView(sharedata.shareuserid);
                            if (setview.bshow)
                            {
                                panelctrl.configdata.btaken = true;
                                OnUserShareScreen(sharedata, setview.panelname);
                            }
                            else
                            {
                                panelctrl.configdata.btaken = false;
                                // Hiding runs the full stop on the record: the per-user object is
                                // destroyed and remote video is muted, but the record stays in
                                // screenShareList.
                                OnUserStopShareScreen(sharedata);
                            }
                            SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId);
                        }
                    }
                    else
                    {
                        LogToConsole(string.Format("收到三联屏投屏 没有找到三联屏面板 shareuserid = {0} panelname = {1} bshow = {2} ", setview.shareuserid, setview.panelname, setview.bshow.ToString()), 17);
                    }
                }
                else
                {
                    LogToConsole(string.Format("收到三联屏投屏 出错 当前用户没有投屏 shareuserid = {0} panelname = {1}", setview.shareuserid, setview.panelname), 15);
                }
            }
            else if (info.a == SynchroShareOperaPause)
            {
                // Only pauses from other clients are applied; the sender does not pause itself. A
                // positive d stores the local receive time and zero or less clears it. int.Parse
                // throws on a non-numeric d.
                if (info.c != mStaticThings.I.mAvatarID)
                {
                    if (int.Parse(info.d) > 0)
                    {
                        Debug.Log("分享操作被暂停 user = " + info.c);
                        shareOperaPause = Time.realtimeSinceStartup;
                    }
                    else
                    {
                        shareOperaPause = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the start or end of a share pause. Receivers compare c with their own id and
        /// ignore their own broadcast.
        /// </summary>
        public static void BroadcastShareOperaPause(bool bstart)
        {
            WsCChangeInfo info = new WsCChangeInfo();
            info.a = SynchroShareOperaPause;
            info.b = Time.realtimeSinceStartup.ToString();
            info.c = mStaticThings.I.mAvatarID;
            info.d = (bstart ? 1 : 0).ToString();
            MessageDispatcher.SendMessage(null, WsMessageType.SendCChangeObj.ToString(), info, 0);
        }

        /// <summary>
        /// Parses the comma-separated share string: field 3 user, 4 screenrange, 5 share type, 6
        /// room ex id, 7 default panel. Fewer than five fields means stop; five or more means
        /// start. It acts only when the room voice type equals AgoraVoiceController.voicemod, and a
        /// string whose field 6 names another room is ignored.
        /// </summary>
        public static void InitWhiteScreen(string param, bool roomshare = false, bool islog = true)
        {
            Debug.Log("Init ScreenShare  voicemod:" + mStaticThings.I.nowRoomVoiceType + " param = " + param);
            if (mStaticThings.I.nowRoomVoiceType != AgoraVoiceController.voicemod)
            {
                return;
            }
            string[] datas = param.Split(',');
            if (datas.Length >= 7)
            {
                if (datas[6] != mStaticThings.I.nowRoomGMEroomExID)
                {
                    return;
                }
            }
            // Stop path: if the room-share avatar has a record, that avatar is stopped and its
            // video muted; otherwise only the single-share screen is hidden. The "Screen Share
            // OFF" notice shows only in single-share mode when islog is set.
            if (datas.Length < 5)
            {
                Debug.Log("InitWhiteScreen StopScreen ");
                if (CheckUserIsShareScreen(roomShareAvatar))
                {
                    StopShareScreen(roomShareAvatar);
                    // uint.Parse runs only after the record check, so a roomShareAvatar with a
                    // record must be numeric.
                    RegisterVideoObserver(uint.Parse(roomShareAvatar), false);
                }
                else
                {
                    StopShareScreen("");
                }
                if (islog && bMultiUserShare == false)
                {
                    GameManager.Instance.infoController.InfoLog("Screen Share OFF", InfoColor.white, 3);
                }

            }
            else
            {
                int sharetype = 0;
                // Room shares keep share type 0 and store the avatar as roomShareAvatar. Other
                // shares take the type from field 5 when present; int.Parse throws on a
                // non-numeric value there.
                if (!roomshare)
                {
                    if (datas.Length >= 6)
                    {
                        sharetype = int.Parse(datas[5]);
                    }
                }
                else
                {
                    roomShareAvatar = datas[3];
                }
                string avatar = datas[3];
                int.TryParse(datas[4], out screenrange);
                string defaultpanel = "";
                if (datas.Length >= 8)
                {
                    defaultpanel = datas[7];
                }
                // The first call leaves a record with bsharing false. If the user is already in
                // the voice channel, the second call replaces it with a sharing record before
                // UpScreen binds it. Users not yet in the channel are bound later by onUserJoined.
                AddScreenShare(avatar, sharetype, mStaticThings.I.nowRoomGMEroomExID, false, defaultpanel);
                if (AgoraVoiceController.IsUserInChannel(avatar))
                {
                    AddScreenShare(avatar, sharetype, mStaticThings.I.nowRoomGMEroomExID, true, defaultpanel);
                    UpScreen(uint.Parse(avatar));
                    Debug.Log("upscreen 2");
                }
            }

        }

        /// <summary>
        /// Both callers add the record just before calling, so the lookup finds it; the record is
        /// used without a null check. Outside multi-share mode the big screen root and white-board
        /// are also switched on.
        /// </summary>
        static void UpScreen(uint uid)
        {
            ScreenShareData data = GetScreenShareData(uid.ToString());
            Debug.Log("UpScreen shareuserid = " + data.shareuserid + " sharepanel = " + data.defaultpanel + " bshare = " + data.bsharing);
            OnUserShareScreen(data, data.defaultpanel);
            if (bMultiUserShare == false)
            {
                GameManager.Instance.bigScreenController.ScreenRoot.SetActive(true);
                ShowShareScreen(true);
                GameManager.Instance.infoController.InfoLog("Connect Screen", InfoColor.white, 3);
            }
        }

        /// <summary>
        /// Only the local user's own join requests the saved share value for the current room, and
        /// the reply is handled in RecieveGetData. The request is skipped while a share pause is
        /// active.
        /// </summary>
        void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            string joineduser = (string)msg.Data;
            if (joineduser == mStaticThings.I.mAvatarID)
            {
                if (shareOperaPause == 0)
                {
                    string key = "vr_screenshare_" + mStaticThings.I.nowRoomGMEroomExID;
                    VRSaveRoomData roomdataitem = new VRSaveRoomData();
                    roomdataitem.key = key;
                    Debug.Log("OnJoinVoiceChannelSuccess Req server data key = " + key);
                    MessageDispatcher.SendMessageData(WsMessageType.SendGetData.ToString(), roomdataitem, 4);
                }
            }
        }

        /// <summary>
        /// Acts only on a reply holding exactly one entry that is this room's share key, so other
        /// data replies pass through untouched. The value uses the nine-field layout from
        /// SaveScreenDataToServer, with users, types and panels as pipe lists aligned by index.
        /// </summary>
        void RecieveGetData(IMessage msg)
        {
            Dictionary<string, string> roomdata = msg.Data as Dictionary<string, string>;
            string key = "vr_screenshare_" + mStaticThings.I.nowRoomGMEroomExID;
            if (roomdata.ContainsKey(key))
            {
                if (roomdata.Count == 1)
                {
                    string allparam = roomdata[key];
                    Debug.Log("ShareScreen RecieveGetData key = " + key + " value = " + allparam);
                    string[] datas = allparam.Split(',');
                    if (datas.Length >= 5)
                    {
                        string[] avatars = datas[3].Split('|');
                        string[] sharetypes = null;
                        if (datas.Length >= 6)
                        {
                            sharetypes = datas[5].Split('|');
                        }
                        string[] panels = null;
                        if (datas.Length >= 8)
                        {
                            panels = datas[7].Split('|');
                        }
                        if (datas.Length >= 9)
                        {
                            if (!string.IsNullOrEmpty(datas[8]))
                            {
                                // Field 8 lists panels marked taken. Each name marks the first
                                // registered panel with that name, so panels registering after
                                // this reply stay untaken.
                                string[] shareusedpanel = datas[8].Split('|');
                                for (int i = 0; i < shareusedpanel.Length; i++)
                                {
                                    for (int j = 0; j < screenSharePanelList.Count; j++)
                                    {
                                        if (screenSharePanelList[j].configdata.screenname == shareusedpanel[i])
                                        {
                                            screenSharePanelList[j].configdata.btaken = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        for (int i = 0; i < avatars.Length; i++)
                        {
                            // The local user's own saved entry is not restored. In single-share
                            // mode the current list is force-saved over the stored value.
                            if (avatars[i] == mStaticThings.I.mAvatarID)
                            {
                                Debug.Log("ShareScreen RecieveGetData 自己已经离开太久，分享结束");
                                if (bMultiUserShare == false)
                                {
                                    SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId, true);
                                }
                            }
                            else if (datas.Length >= 7 && datas[6] == mStaticThings.I.nowRoomGMEroomExID && (!AgoraVoiceController.IsUserInChannel(avatars[i]) && avatars[i] != roomShareAvatar && GameDataManager.socketIOData.isonline && !mStaticThings.AllActiveAvatarList.Contains(avatars[i])))
                            {
                                // A saved sharer is dropped only when all of these hold: the entry
                                // is for this room, the user is not in the voice channel, is not
                                // the room-share avatar and is not active, and the socket is
                                // online.
                                Debug.Log(string.Format("当前分享屏幕玩家已经离开 user = = " + avatars[i]));
                            }
                            else
                            {
                                // Missing type or panel entries default to "0" and "". For
                                // example, users "11|22" with types "2" give user 22 type 0.
                                string avatartypestr = sharetypes != null && sharetypes.Length > i ? sharetypes[i] : "0";
                                string panelstr = panels != null && panels.Length > i ? panels[i] : "";
                                string initparam = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", null, null, "vsvr", avatars[i], screenrange, avatartypestr, AgoraVoiceController.lastGMERoomExId, panelstr);
                                Debug.Log("RecieveGetData InitWhiteScreen");
                                InitWhiteScreen(initparam, false, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the first existing record for the user with a new one. Fields set on the old
        /// record, such as screenpanel and panelroot, are not carried over. For an in-channel user,
        /// UserShareScreenEvent announces bshare true unless localadddata is set.
        /// </summary>
        public static void AddScreenShare(string shareuser, int sharetype, string shareroomid, bool bsharing, string defaultpanel = "", bool localadddata = false)
        {
            for (int i = 0; i < mStaticThings.I.screenShareList.Count; i++)
            {
                if (mStaticThings.I.screenShareList[i].shareuserid == shareuser)
                {
                    mStaticThings.I.screenShareList.RemoveAt(i);
                    break;
                }
            }
            ScreenShareData sharedata = new ScreenShareData();
            sharedata.shareuserid = shareuser;
            sharedata.sharetype = sharetype;
            sharedata.shareroomid = shareroomid;
            sharedata.bsharing = bsharing;
            sharedata.defaultpanel = defaultpanel;
            // Web-share status is fixed when the record is created, so setting roomShareAvatar
            // later does not change existing records.
            sharedata.bwebshare = shareuser == roomShareAvatar;
            sharedata.sharestarttime = System.DateTime.Now.Ticks;
            mStaticThings.I.screenShareList.Add(sharedata);
            if (AgoraVoiceController.IsUserInChannel(shareuser))
            {
                if (!localadddata)
                {
                    UserScreenShareReqData reqdata = new UserScreenShareReqData();
                    reqdata.shareuserid = shareuser;
                    reqdata.bshare = true;
                    MessageDispatcher.SendMessageData(UserShareScreenEvent, reqdata);
                }
            }
        }

        /// <summary>
        /// Scans backwards and removes only the last record matching both user and room, then
        /// stops.
        /// </summary>
        public static void RemoveScreenShare(string shareuser, string shareroomid)
        {
            for (int i = mStaticThings.I.screenShareList.Count - 1; i >= 0; i--)
            {
                if (mStaticThings.I.screenShareList[i].shareuserid == shareuser && mStaticThings.I.screenShareList[i].shareroomid == shareroomid)
                {
                    DoRemoveScreenShare(mStaticThings.I.screenShareList[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes every record for the user in any room; walking backwards keeps indexes valid as
        /// DoRemoveScreenShare shrinks the list. A web-share record is reset in place rather than
        /// removed, and the loop simply moves past it.
        /// </summary>
        public static void RemoveScreenShare(string shareuser)
        {
            for (int i = mStaticThings.I.screenShareList.Count - 1; i >= 0; i--)
            {
                if (mStaticThings.I.screenShareList[i].shareuserid == shareuser)
                {
                    DoRemoveScreenShare(mStaticThings.I.screenShareList[i]);
                }
            }
        }

        /// <summary>
        /// Deletes a normal record, or resets a web-share record in place (type -1, not sharing, no
        /// panel) so it stays listed. In both cases the visual stop runs and UserShareScreenEvent
        /// announces bshare false.
        /// </summary>
        static void DoRemoveScreenShare(ScreenShareData sharedata)
        {
            if (sharedata != null)
            {
                if (sharedata.bwebshare == false)
                {
                    mStaticThings.I.screenShareList.Remove(sharedata);
                }
                else
                {
                    sharedata.bsharing = false;
                    sharedata.sharestarttime = 0;
                    sharedata.sharetype = -1;
                    sharedata.defaultpanel = "";
                }
                OnUserStopShareScreen(sharedata);
                UserScreenShareReqData reqdata = new UserScreenShareReqData();
                reqdata.shareuserid = sharedata.shareuserid;
                reqdata.bshare = false;
                MessageDispatcher.SendMessageData(UserShareScreenEvent, reqdata);
            }
        }

        public static bool CheckUserIsShareScreen(string user, string roomid)
        {
            for (int i = 0; i < mStaticThings.I.screenShareList.Count; i++)
            {
                if (mStaticThings.I.screenShareList[i].shareuserid == user && mStaticThings.I.screenShareList[i].shareroomid == roomid)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool CheckUserIsShareScreen(string user)
        {
            for (int i = 0; i < mStaticThings.I.screenShareList.Count; i++)
            {
                if (mStaticThings.I.screenShareList[i].shareuserid == user)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists sharer ids of the given room in list order; the result can hold an id twice only
        /// if the list does.
        /// </summary>
        public static List<string> GetScreenShareUsers(string roomid)
        {
            List<string> result = new List<string>();
            int count = mStaticThings.I.screenShareList.Count;
            for (int i = 0; i < count; i++)
            {
                ScreenShareData sdata = mStaticThings.I.screenShareList[i];
                if (sdata.shareroomid == roomid)
                {
                    result.Add(sdata.shareuserid);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first record for the user, or null when there is none.
        /// </summary>
        public static ScreenShareData GetScreenShareData(string user)
        {
            for (int i = 0; i < mStaticThings.I.screenShareList.Count; i++)
            {
                if (mStaticThings.I.screenShareList[i].shareuserid == user)
                {
                    return mStaticThings.I.screenShareList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Switches the big screen to normal mode only when showing. Hiding just deactivates the
        /// white-board, if it exists.
        /// </summary>
        public static void ShowShareScreen(bool bshow = true)
        {
            if (bshow)
            {
                GameManager.Instance.bigScreenController.SwitchScreenMode(BigScreenModeType.Normal);
            }
            if (AppStartConfig.I.ScreenWhiteBoad != null)
            {
                AppStartConfig.I.ScreenWhiteBoad.SetActive(bshow);
            }
        }

        /// <summary>
        /// Broadcasts a stop for the given user with an empty exclusion list. Local teardown
        /// happens in the stop branch of RecieveCChangeObj when the broadcast is received.
        /// </summary>
        void OnCloseUserScreenShare(IMessage msg)
        {
            string user = (string)msg.Data;
            ScreenShareData sdata = GetScreenShareData(user);
            if (sdata != null)
            {
                List<string> excludelist = new List<string>();
                AgoraShareParam param = new AgoraShareParam();
                param.bshare = false;
                param.type = sdata.sharetype;
                param.sharepanel = "";
                param.excludePlayerIds = excludelist;
                WsCChangeInfo cinfo = new WsCChangeInfo();
                cinfo.a = SynchroScreenShare;
                cinfo.b = AgoraShareParam.ParseToString(param);
                cinfo.c = sdata.shareuserid;
                cinfo.d = mStaticThings.I.nowRoomGMEroomExID;
                MessageDispatcher.SendMessage("", WsMessageType.SendCChangeObj.ToString(), cinfo, 0);
            }
        }

        /// <summary>
        /// If the local user has a record: stops every local share source without broadcasting or
        /// saving, hides and removes the record through StopShareScreen, then removes the local
        /// id's records again.
        /// </summary>
        public static void DealSelfStopShareAction()
        {
            if (CheckUserIsShareScreen(mStaticThings.I.mAvatarID))
            {
                CheckStopSelfAllShare(false, false);
                StopShareScreen(mStaticThings.I.mAvatarID);
                RemoveScreenShare(mStaticThings.I.mAvatarID);
            }
        }

        /// <summary>
        /// Local sharing is cleaned up on quit only while an RTC engine exists.
        /// </summary>
        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
            if (AppStartConfig.I.mRtcEngine != null)
            {
                Debug.Log("OnApplicationQuit DealSelfStopShareAction");
                DealSelfStopShareAction();
            }
        }

        /// <summary>
        /// While waiting for permission, a local PhoneWindow share keeps running in the background
        /// untouched. Otherwise, while bWaitForPermission is true, pausing mutes local video (and
        /// local audio if the mic is on) and resuming unmutes them.
        /// </summary>
        public override void OnApplicationPause(bool paused)
        {
            ScreenShareData sharedata = GetScreenShareData(mStaticThings.I.mAvatarID);
            if (bWaitForPermission && sharedata != null && sharedata.sharetype == (int)AgoraShareType.PhoneWindow)
            {
                Debug.Log("手机端分享屏幕 后台执行");
                return;
            }
            if (paused)
            {
                if (bWaitForPermission)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(true);
                        if (GME.I.MicEnabled)
                        {
                            AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(true);
                        }
                    }
                }
            }
            else
            {
                if (bWaitForPermission)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(false);
                        if (GME.I.MicEnabled)
                        {
                            AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all share records and returns to single-share mode when game data loads. Surfaces
        /// and panels are not torn down here.
        /// </summary>
        void OnConnectToNewChannel(IMessage msg)
        {
            bMultiUserShare = false;
            mStaticThings.I.screenShareList.Clear();
        }

        /// <summary>
        /// Stops the local share unless a pause is active, then clears all records, returns to
        /// single-share mode and resets the big screen mode.
        /// </summary>
        void OnUserLeaveChannel(IMessage msg)
        {
            if (shareOperaPause == 0)
            {
                Debug.Log("OnUserLeaveChannel DealSelfStopShareAction");
                DealSelfStopShareAction();
            }
            bMultiUserShare = false;
            mStaticThings.I.screenShareList.Clear();
            GameManager.Instance.bigScreenController.SwitchScreenMode(BigScreenModeType.Normal);
        }

        void AgoraUserJoinChannel(IMessage msg)
        {
            string user = (string)msg.Data;
        }

        public static void AgoraUserLeaveChannel(IMessage msg)
        {
            string leaveuser = (string)msg.Data;
            Debug.Log("AgoraUserLeaveChannel DealAgoraUserLeaveChannel leaveuser = " + leaveuser);
            DealAgoraUserLeaveChannel(leaveuser);
        }

        /// <summary>
        /// The local user's own leave is ignored during a pause. If the leaver shares in the
        /// current room, a local leaver stops every source and a remote leaver's share is stopped.
        /// A local leaver without a share still hides the screen. Each handled local leave clears
        /// bWaitForPermission.
        /// </summary>
        public static void DealAgoraUserLeaveChannel(string leaveuser)
        {
            if (leaveuser == mStaticThings.I.mAvatarID)
            {
                if (shareOperaPause > 0)
                {
                    return;
                }
            }
            if (CheckUserIsShareScreen(leaveuser, mStaticThings.I.nowRoomGMEroomExID))
            {
                Debug.Log("AgoraUserLeaveChannel 分享玩家离开 leaveuser = " + leaveuser);
                if (leaveuser == mStaticThings.I.mAvatarID)
                {
                    Debug.Log("AgoraUserLeaveChannel DealSelfStopShareAction 分享玩家自己离开清理");
                    DealSelfStopShareAction();
                    bWaitForPermission = false;
                }
                else
                {
                    StopShareScreen(leaveuser);
                }
            }
            else
            {
                if (leaveuser == mStaticThings.I.mAvatarID)
                {
                    Debug.Log("AgoraUserLeaveChannel 玩家自己离开 leaveuser = " + leaveuser);
                    StopShareScreen(leaveuser);
                    bWaitForPermission = false;
                }
            }
        }

        /// <summary>
        /// Asks the voice layer to rejoin the current room ex id.
        /// </summary>
        public static void ReconnectVoiceRoom()
        {
            MessageDispatcher.SendMessageData(VoiceDispMessageType.ReJoinRoom.ToString(), mStaticThings.I.nowRoomGMEroomExID);
        }

        /// <summary>
        /// Acts only when the local user has a record. It force-saves first when savedata is set,
        /// then asks the camera, screen and media-player senders to stop; only the first two
        /// receive bbroadcast.
        /// </summary>
        public static void CheckStopSelfAllShare(bool savedata, bool bbroadcast = true)
        {
            if (CheckUserIsShareScreen(mStaticThings.I.mAvatarID))
            {
                Debug.Log("CheckStopSelfAllShare nowroomid = " + AgoraVoiceController.lastGMERoomExId);
                if (savedata)
                {
                    SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId, true);
                }
                MessageDispatcher.SendMessageData("Agora_StopShareCamera", bbroadcast);
                MessageDispatcher.SendMessageData("Agora_StopShareScreen", bbroadcast);
                MessageDispatcher.SendMessageData("StopSelfMediaPlayerByOhter", 0);
            }
        }

        void OnStopSelfAllShare(IMessage msg)
        {
            bool bbroadcast = (bool)msg.Data;
            CheckStopSelfAllShare(true, bbroadcast);
        }

        /// <summary>
        /// Outside multi-share mode the big screen is hidden first. An empty id does only that; the
        /// local id also sends StopSelfShareByOutSide before its records are removed.
        /// </summary>
        public static void StopShareScreen(string stopshareuser)
        {
            if (bMultiUserShare == false)
            {
                ShowShareScreen(false);
            }
            if (!string.IsNullOrEmpty(stopshareuser))
            {
                if (stopshareuser == mStaticThings.I.mAvatarID)
                {
                    MessageDispatcher.SendMessage(StopSelfShareByOutSide);
                }
                RemoveScreenShare(stopshareuser);
            }
        }

        /// <summary>
        /// Runs when an RTC user joins and has a record. In single-share mode a remote sharer's
        /// arrival stops local sharing without broadcast. The record is then replaced by a sharing
        /// one with the same type and panel, and UpScreen binds it.
        /// </summary>
        public static void onUserJoined(uint uid, int elapsed)
        {
            Debug.Log("upscreen onUserJoined user = " + uid.ToString());
            if (CheckUserIsShareScreen(uid.ToString()))
            {
                if (uid.ToString() != mStaticThings.I.mAvatarID)
                {
                    if (bMultiUserShare == false)
                    {
                        MessageDispatcher.SendMessageData(StopSelfAllShare, false);
                    }
                }
                ScreenShareData sdata = GetScreenShareData(uid.ToString());
                AddScreenShare(uid.ToString(), sdata.sharetype, mStaticThings.I.nowRoomGMEroomExID, true, sdata.defaultpanel);
                UpScreen(uid);
                Debug.Log("upscreen onUserJoined user = " + uid.ToString() + " panel = " + sdata.defaultpanel);
            }
        }

        /// <summary>
        /// Elects the saver as the user with the lowest GetSortNumber among the voice users plus
        /// the local user. Example: numbers 7, 3, 9 elect the user with 3. The comparison is
        /// strict, so on a tie the earlier user wins, and the local user, added last, loses every
        /// tie.
        /// </summary>
        public static string GetSaveDataUser()
        {
            string saveusername = "";
            int mincode = -1;
            List<string> saveusers = new List<string>();
            saveusers.AddRange(AgoraVoiceController.nowusers);
            saveusers.Add(mStaticThings.I.mAvatarID);
            for (int i = 0; i < saveusers.Count; i++)
            {
                int code = mStaticThings.I.GetSortNumber(saveusers[i]);
                if (code < mincode || mincode == -1)
                {
                    mincode = code;
                    saveusername = saveusers[i];
                }
            }
            return saveusername;
        }

        /// <summary>
        /// Saves the share list under "vr_screenshare_" plus the room id, stored permanently, as
        /// ",,vsvr,users,range,types,roomExId,panels,taken". Two sharers give e.g.
        /// ",,vsvr,11|22,100,1|2,R,Left|Right,Left". With no sharers in the room the value is
        /// empty. Only the elected client writes unless bforce is set.
        /// </summary>
        public static void SaveScreenDataToServer(string roomvoiceid, bool bforce = false)
        {
            string saveusername = "";
            if (!bforce)
            {
                saveusername = GetSaveDataUser();
            }
            if (bforce || (saveusername != "" && saveusername == mStaticThings.I.mAvatarID))
            {
                string key = "vr_screenshare_" + roomvoiceid;
                string avatardata = "";
                string sharetypevalue = "";
                string panelvalue = "";
                for (int i = 0; i < mStaticThings.I.screenShareList.Count; i++)
                {
                    if (mStaticThings.I.screenShareList[i].shareroomid == roomvoiceid)
                    {
                        // A separator goes before every entry after the first, so the three lists
                        // stay aligned by index even when a panel name is empty.
                        if (avatardata != "")
                        {
                            avatardata += "|";
                            sharetypevalue += "|";
                            panelvalue += "|";
                        }
                        avatardata += mStaticThings.I.screenShareList[i].shareuserid;
                        sharetypevalue += mStaticThings.I.screenShareList[i].sharetype.ToString();
                        panelvalue += mStaticThings.I.screenShareList[i].defaultpanel;
                    }
                }
                string takenpanels = "";
                for (int i = 0; i < screenSharePanelList.Count; i++)
                {
                    if (screenSharePanelList[i].configdata.btaken)
                    {
                        if (takenpanels != "")
                        {
                            takenpanels += "|";
                        }
                        takenpanels += screenSharePanelList[i].configdata.screenname;
                    }
                }
                string param = "";
                if (avatardata != "")
                {
                    // Field 6 takes AgoraVoiceController.lastGMERoomExId, not the roomvoiceid
                    // argument used for the key and the filter.
                    param = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", null, null, "vsvr", avatardata, screenrange, sharetypevalue, AgoraVoiceController.lastGMERoomExId, panelvalue, takenpanels);
                }
                VRSaveRoomData roomdataitem = new VRSaveRoomData();
                roomdataitem.sall = false;
                roomdataitem.key = key;
                roomdataitem.value = param;
                roomdataitem.forever = true;
                MessageDispatcher.SendMessage("", WsMessageType.SaveData.ToString(), roomdataitem, 0);
                Debug.Log("保存分享数据到服务端 param = " + param + " key = " + key);
            }
        }

        /// <summary>
        /// Sets the encoder to the given size and mirror mode at 30 fps with balanced degradation.
        /// AppStartConfig.I.mRtcEngine must already exist.
        /// </summary>
        public static void SetVideoConfig(int width, int height, VIDEO_MIRROR_MODE_TYPE mirrormode, ORIENTATION_MODE orientation = ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE)
        {
            VideoDimensions tempVideoD = new VideoDimensions()
            {
                width = width,
                height = height
            };
            VideoEncoderConfiguration config = new VideoEncoderConfiguration
            {
                degradationPreference = DEGRADATION_PREFERENCE.MAINTAIN_BALANCED,
                dimensions = tempVideoD,
                frameRate = 30,
                orientationMode = orientation,
                mirrorMode = mirrormode
            };
            AppStartConfig.I.mRtcEngine.SetVideoEncoderConfiguration(config);
        }

        /// <summary>
        /// A positive state adds the panel once; zero or less removes it. Duplicate or unknown
        /// panels are ignored.
        /// </summary>
        void OnRegisterScreenSharePanel(ScreenSharePanel panel, int state)
        {
            if (state > 0)
            {
                if (!screenSharePanelList.Contains(panel))
                {
                    screenSharePanelList.Add(panel);
                }
            }
            else
            {
                if (screenSharePanelList.Contains(panel))
                {
                    screenSharePanelList.Remove(panel);
                }
            }
        }

        public static ScreenSharePanel GetScreenSharePanel(string panelname)
        {
            for (int i = 0; i < screenSharePanelList.Count; i++)
            {
                if (screenSharePanelList[i].configdata.screenname == panelname)
                {
                    return screenSharePanelList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every registered panel showing the user, skipping null entries; an empty list
        /// when there is none.
        /// </summary>
        public static List<ScreenSharePanel> GetUserScreenSharePanel(string userid)
        {
            List<ScreenSharePanel> list = new List<ScreenSharePanel>();
            for (int i = 0; i < screenSharePanelList.Count; i++)
            {
                if (screenSharePanelList[i] != null)
                {
                    if (screenSharePanelList[i].configdata.shareuserid == userid)
                    {
                        list.Add(screenSharePanelList[i]);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns only the first panel showing the user. Callers that free panels use
        /// GetUserScreenSharePanel to reach all of them.
        /// </summary>
        public static ScreenSharePanel GetScreenSharePanelByUser(string userid)
        {
            for (int i = 0; i < screenSharePanelList.Count; i++)
            {
                if (screenSharePanelList[i].configdata.shareuserid == userid)
                {
                    return screenSharePanelList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A panel is locked when the second underscore-separated part of its name is "1": "Left_1"
        /// is locked, "Left_0" and "Left" are not.
        /// </summary>
        public static bool CheckScreenPanelLocked(ScreenSharePanel panel)
        {
            if (panel != null)
            {
                string[] strs = panel.configdata.screenname.Split('_');
                if (strs.Length >= 2)
                {
                    if (strs[1] == "1")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds channel publishing for one share type: the microphone stays published, remote
        /// audio is not auto-subscribed, and only the chosen type's tracks follow benable while the
        /// others are switched off. Types without a branch, such as MicAudio, change only the
        /// shared settings. Nothing happens without an engine or a GME connection.
        /// </summary>
        public static void UpdateChannelMediaOptions(AgoraShareType type, bool benable)
        {
            if (AppStartConfig.I.mRtcEngine != null && mStaticThings.I.GMEconected)
            {
                ChannelMediaOptions options = new ChannelMediaOptions();
                options.autoSubscribeAudio.SetValue(false);
                options.publishScreenCaptureAudio.SetValue(false);
                options.publishCustomAudioTrack.SetValue(false);
                options.publishMicrophoneTrack.SetValue(true);

                if (type == AgoraShareType.PhoneWindow)
                {
                    options.publishScreenCaptureVideo.SetValue(benable);
                    options.publishScreenCaptureAudio.SetValue(benable);
                    options.publishCameraTrack.SetValue(false);
                    options.publishScreenTrack.SetValue(false);
                    options.publishMediaPlayerAudioTrack.SetValue(false);
                    options.publishMediaPlayerVideoTrack.SetValue(false);
                }
                else if (type == AgoraShareType.Camera)
                {
                    options.publishCameraTrack.SetValue(benable);
                    options.publishScreenTrack.SetValue(false);
                    options.publishScreenCaptureVideo.SetValue(false);
                    options.publishMediaPlayerAudioTrack.SetValue(false);
                    options.publishMediaPlayerVideoTrack.SetValue(false);
                }
                else if (type == AgoraShareType.ElectronWindow)
                {
                    options.publishScreenCaptureAudio.SetValue(benable);
                    options.publishScreenTrack.SetValue(benable);
                    options.publishScreenCaptureVideo.SetValue(false);
                    options.publishCameraTrack.SetValue(false);
                    options.publishMediaPlayerAudioTrack.SetValue(false);
                    options.publishMediaPlayerVideoTrack.SetValue(false);
                }
                else if (type == AgoraShareType.MediaPlayer)
                {
                    options.publishScreenCaptureVideo.SetValue(false);
                    options.publishCameraTrack.SetValue(false);
                    options.publishScreenTrack.SetValue(false);
                    options.publishMediaPlayerAudioTrack.SetValue(benable);
                    options.publishMediaPlayerVideoTrack.SetValue(benable);
                    options.publishMediaPlayerId.SetValue((int)AgoraMediaPlayerController.GetMediaId());
                }

                // In live broadcasting the client becomes a broadcaster while sharing or with the
                // mic on, and otherwise drops back.
                if (AgoraVoiceController.GetChannelProfile() == CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING)
                {
                    if (benable || GME.I.MicEnabled)
                    {
                        AgoraVoiceController.UpdateClientRole(true);
                    }
                    else
                    {
                        AgoraVoiceController.UpdateClientRole(false);
                    }
                }

                // A negative return is only logged; the steps below still run.
                int ret = AppStartConfig.I.mRtcEngine.UpdateChannelMediaOptions(options);
                if (ret < 0)
                {
                    Debug.LogError("UpdateChannelMediaOptions returns: " + ret);
                }
                // For every type but MicAudio, all remote audio is muted, the current voice-user
                // list is cleared and the recording state is refreshed.
                if (type != AgoraShareType.MicAudio)
                {
                    AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(true);
                    AgoraVoiceController.ClearNowVoiceUsers();
                    UpdateAudioRecordingState(benable);
                }
            }
        }

        /// <summary>
        /// While sharing, recording volume is 0 with the mic off and 100 with it on, and a
        /// broadcaster re-enables and unmutes local audio. When not sharing, a broadcaster gets
        /// volume 100 and a local audio mute that follows the mic state.
        /// </summary>
        public static void UpdateAudioRecordingState(bool benable)
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                if (benable || CheckUserIsShareScreen(mStaticThings.I.mAvatarID))
                {
                    if (!GME.I.MicEnabled)
                    {
                        AppStartConfig.I.mRtcEngine.AdjustRecordingSignalVolume(0);
                    }
                    else
                    {
                        AppStartConfig.I.mRtcEngine.AdjustRecordingSignalVolume(100);
                    }
                    if (AgoraVoiceController.nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                    {
                        AppStartConfig.I.mRtcEngine.EnableLocalAudio(true);
                        AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(false);
                    }
                }
                else
                {
                    if (AgoraVoiceController.nowroleType == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                    {
                        AppStartConfig.I.mRtcEngine.AdjustRecordingSignalVolume(100);
                        AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(!GME.I.MicEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// errorcode marks which failure site logged, and timer is passed to InfoLog with the
        /// on-screen code.
        /// </summary>
        public static void LogToConsole(string str, int errorcode, int timer = 30)
        {
            Debug.LogError(str);
            if (bShowLog)
            {
                string code = string.Format("Screen Share Error Code : {0}", errorcode);
                Debug.LogError(code);
                GameManager.Instance.infoController.InfoLog(code, InfoColor.red, timer);
            }
        }
        /// <summary>
        /// Read by OnApplicationPause and cleared on a local leave in DealAgoraUserLeaveChannel;
        /// nothing in this class sets it true.
        /// </summary>
        public static bool bWaitForPermission = false;
    }
}
