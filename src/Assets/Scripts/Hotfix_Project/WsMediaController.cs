/*
 * Routes media files to the local display handlers and keeps the other room members in step. A
 * file chosen from KOD arrives through KODSelectedOneFile. If the user is a host or admin, it is
 * broadcast to everyone as a one-file WS_MEDIA_POST frame. It then gets the KOD address prepended
 * and is dispatched by extension to a picture, scene, video, order, GLB, text, PDF, link, 3D PPT
 * or PPS handler. Frames broadcast by other clients reach RecieveMedia, which picks a URL prefix
 * and runs the same extension dispatch. Init must run before OnEnable and OnDisable, because both
 * use the channel controller it creates.
 */
using UnityEngine;
using FrameWork;
using System.Collections.Generic;
using com.ootii.Messages;
using LitJson;
using Main_UI;
using Dll_Project;

namespace HotFix_Project
{
    public class WsMediaController : HFGenerateBase
    {
        /// <summary>
        /// Handles channel events; it is created in Init and enabled and disabled together with
        /// this controller's listeners.
        /// </summary>
        SwitchChannelController switchChannelCtl;
        public override void Init()
        {
            switchChannelCtl = new SwitchChannelController();
        }
        public override void Awake()
        {
        }

        public override void Start()
        {

        }

        /// <summary>
        /// Handler for VRDISP_BCAST_OPEN_SELECTED; msg.Data must be a WsMediaFile whose url is
        /// relative to the KOD file address. It does nothing unless room media is enabled, the
        /// avatar is ready, more than sendavatarWaitTime seconds have passed since connecting, and
        /// the user is isAdmin or sadmin.
        /// </summary>
        void KODSelectedOneFile(IMessage msg)
        {
            // Set only for picture, video, text and PDF files; it decides whether the PDF cache is
            // cleared at the end.
            bool isopen = false;
            if (!mStaticThings.I.nowRoomMediaEnabled || !mStaticThings.I.WsAvatarIsReady)
            {
                return;
            }

            //加入房间时间不足等待下面过程不执行（等待对方渲染）
            if (Time.realtimeSinceStartup - GameManager.Instance.connectedtime <= GameManager.Instance.sendavatarWaitTime)
            {
                // Example: with connectedtime 10 and sendavatarWaitTime 3, a selection at 13
                // seconds still returns here, while one at 13.1 goes on.
                return;
            }

            //只有主持人和管理员才能操作KOD文件
            if(!mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
            {
                return;
            }

            // The as cast yields null for any other data type, so callers must send a WsMediaFile.
            WsMediaFile getmedia = msg.Data as WsMediaFile;
            // Channel files take their own path: they are prefixed, sent as OpenKodChannelFile and
            // returned from before anything is broadcast to other clients.
            if (getmedia.ext == "channel")
            {
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessageData(HotFixMessageKey.OpenKodChannelFile.ToString(), getmedia);
                return;
            }

            // The frame names the local avatar as sender, is addressed to everyone (forAll with an
            // empty towsid), and carries only this file.
            WsMediaFrame frame = new WsMediaFrame
            {
                wsid = mStaticThings.I.mAvatarID,
                info = "",
                files = new List<WsMediaFile>(),
                pkind = WsMediaPostKind.forAll,
                towsid = ""
            };

            // The post is sent before the local url gets its KOD prefix; receivers build the full
            // address themselves from preurl or their own KOD address.
            frame.files.Add(getmedia);

            //发送媒体文件到其他客户端
            MessageDispatcher.SendMessage(this, WsMessageType.WS_MEDIA_POST.ToString(), frame, 0);

            // The first matching extension wins, in this order. Every branch prepends
            // ThisKODfileUrl before dispatching. All branches except video, VR order, GLB, PDF and
            // link data hide the control panel first.
            if (VRUtils.IsPicture(getmedia.ext))
            {
                isopen = true;
                HideControlPanel();
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_PICTURE.ToString(), getmedia);
            }
            else if (VRUtils.IsSceneBundle(getmedia.ext) || VRUtils.IsXSceneBundle(getmedia.ext))
            {
                //判断是不是关联的引用的文档
                if (GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst && mStaticThings.I.nowRoomLinkScene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                {
                    // When isLinkedSceneCheckFirst is on and a linked scene is set, the scene
                    // bundle is refused with a yellow notice shown for 6 seconds; the broadcast
                    // above has already gone out.
                    GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_16")), InfoColor.Yellow, 6f);
                    return;
                }

                HideControlPanel();
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_LOAD_ASSETBUNDLE_COMMON.ToString(), getmedia);
            }
            else if (VRUtils.IsMOV(getmedia.ext))
            {
                isopen = true;
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_VIDEO.ToString(), getmedia);
            }
            else if (VRUtils.IsVrOrder(getmedia.ext))
            {
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_VROrder.ToString(), getmedia);
            }
            else if (VRUtils.IsGlb(getmedia.ext))
            {
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_LOAD_GLB.ToString(), getmedia);
            }
            else if (VRUtils.IsTxt(getmedia.ext))
            {
                isopen = true;
                HideControlPanel();
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_TXT.ToString(), getmedia);
            }
            else if (VRUtils.IsPDF(getmedia.ext))
            {
                isopen = true;
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_PDF.ToString(), getmedia);
            }
            else if (VRUtils.IsCacheOrder(getmedia.ext))
            {
                HideControlPanel();
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_CACHEORDER.ToString(), getmedia);
            }
            else if (VRUtils.IsLinkOrder(getmedia.ext))
            {
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_LINKDATA.ToString(), getmedia);
            }
            else if (VRUtils.IsPPT3d(getmedia.ext))
            {
                HideControlPanel();
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_PPT3D_PLAY.ToString(), getmedia);
            }
            else
            {
                // Any extension not matched above goes to the PPS player.
                HideControlPanel();
                getmedia.url = mStaticThings.I.ThisKODfileUrl + getmedia.url;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_PPSPLAY.ToString(), getmedia);
            }

            //打开非PDF的图片、视频、文本时清理PDF文件的渲染缓存
            if (!VRUtils.IsPDF(getmedia.ext) && isopen)
            {
                // Reached only for picture, video and text, the isopen cases that are not PDF.
                // Opening a PDF keeps the cache, and the other kinds leave it untouched.
                PDFControllPanel.ClearPDFCache();
            }
        }

        /// <summary>
        /// Handler for WS_MEDIA_BCAST frames; only the room-media flag is checked here, not avatar
        /// readiness, timing or admin rights. A frame is acted on only if another avatar sent it,
        /// it is forAll or forOne addressed to this avatar, and it holds exactly one file. Frames
        /// with zero or several files are ignored.
        /// </summary>
        void RecieveMedia(IMessage msg)
        {
            if (!mStaticThings.I.nowRoomMediaEnabled)
            {
                return;
            }

            WsMediaFrame getframe = msg.Data as WsMediaFrame;

            bool isopen = false;
            //判断消息不是自己发的
            if (getframe.wsid != mStaticThings.I.mAvatarID)
            {
                //消息为全体消息或者为单人
                bool forall = getframe.pkind == WsMediaPostKind.forAll;
                // A forOne frame addressed to another avatar fails both tests and is dropped.
                bool forone = getframe.pkind == WsMediaPostKind.forOne && getframe.towsid == mStaticThings.I.mAvatarID;
                //且仅包含一个文件时
                if (forall || forone)
                {
                    if (getframe.files.Count == 1)
                    {
                        // The sender's preurl is used when the file's roomurl matches this room's
                        // server URL or this client is not a local room server; otherwise this
                        // client's own KOD address is used. Example: on a local room server, a
                        // file whose roomurl differs gets ThisKODfileUrl.
                        string pre;
                        //普通房间播放资源时地址设置为本次用户配置房间地址，本服务器房间设置为本地KOD地址
                        if (getframe.files[0].roomurl == mStaticThings.I.nowRoomServerUrl || (!mStaticThings.I.localroomserver))
                        {
                            pre = getframe.files[0].preurl;
                        }
                        else
                        {
                            pre = mStaticThings.I.ThisKODfileUrl;
                        }

                        if (VRUtils.IsPicture(getframe.files[0].ext))
                        {
                            isopen = true;
                            HideControlPanel();
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_PICTURE.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsSceneBundle(getframe.files[0].ext) || VRUtils.IsXSceneBundle(getframe.files[0].ext))
                        {
                            // Here the panel is hidden before the linked-scene check, so a refused
                            // scene bundle still leaves it hidden.
                            HideControlPanel();
                            //判断是不是关联的引用的文档
                            if (GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst && mStaticThings.I.nowRoomLinkScene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                            {
                                GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_16")), InfoColor.Yellow, 6f);
                                return;
                            }

                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_LOAD_ASSETBUNDLE_COMMON.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsMOV(getframe.files[0].ext))
                        {
                            isopen = true;
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_VIDEO.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsVrOrder(getframe.files[0].ext))
                        {
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_VROrder.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsGlb(getframe.files[0].ext))
                        {
                            // On this receiving path GLB loads hide the control panel, while
                            // KODSelectedOneFile's GLB branch does not.
                            HideControlPanel();
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_LOAD_GLB.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsTxt(getframe.files[0].ext))
                        {
                            isopen = true;
                            HideControlPanel();
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_TXT.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsPDF(getframe.files[0].ext))
                        {
                            isopen = true;
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_PDF.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsCacheOrder(getframe.files[0].ext))
                        {
                            HideControlPanel();
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_CACHEORDER.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsLinkOrder(getframe.files[0].ext))
                        {
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_LINKDATA.ToString(), getframe.files[0]);
                        }
                        else if (VRUtils.IsPPT3d(getframe.files[0].ext))
                        {
                            HideControlPanel();
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_PPT3D_PLAY.ToString(), getframe.files[0]);
                        }
                        else
                        {
                            HideControlPanel();
                            getframe.files[0].url = pre + getframe.files[0].url;
                            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_PPSPLAY.ToString(), getframe.files[0]);
                        }

                        //打开非PDF的图片、视频、文本时清理PDF文件的渲染缓存
                        if (!VRUtils.IsPDF(getframe.files[0].ext) && isopen)
                        {
                            // The same rule as the local path applies: the cache is cleared only
                            // for picture, video and text.
                            PDFControllPanel.ClearPDFCache();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the three handlers and enables channel events; switchChannelCtl must already
        /// exist, so Init has to run first.
        /// </summary>
        public override void OnEnable()
        {
            MessageDispatcher.AddListener(VrDispMessageType.VRDISP_BCAST_OPEN_SELECTED.ToString(), KODSelectedOneFile);
            MessageDispatcher.AddListener(WsMessageType.WS_MEDIA_BCAST.ToString(), RecieveMedia);
            MessageDispatcher.AddListener(VrDispMessageType.VRDISP_ROOM_DISCONN.ToString(), RoomDisconnecte);
            //频道事件
            switchChannelCtl.OnEnable();
        }
        /// <summary>
        /// Removes the same three handlers that OnEnable added and disables channel events.
        /// </summary>
        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(VrDispMessageType.VRDISP_BCAST_OPEN_SELECTED.ToString(), KODSelectedOneFile);
            MessageDispatcher.RemoveListener(WsMessageType.WS_MEDIA_BCAST.ToString(), RecieveMedia);
            MessageDispatcher.RemoveListener(VrDispMessageType.VRDISP_ROOM_DISCONN.ToString(), RoomDisconnecte);
            switchChannelCtl.OnDisable();
        }
        /// <summary>
        /// Leaving the room hides the control panel.
        /// </summary>
        void RoomDisconnecte(IMessage msg)
        {
            HideControlPanel();
        }

        /// <summary>
        /// Sends ChooseControlPanelShow with the value 999 through OneParamMsg; it is called before
        /// most media opens and on disconnect.
        /// </summary>
        void HideControlPanel()
        {
            OneParamMsg.AutoAllocate((int)MsgEnum_ControlPanel.ChooseControlPanelShow, 999);
        }
    }
}
