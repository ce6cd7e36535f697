/*
 * Shows PDF pages on the shared big-screen RawImage and keeps the shown document and page in step
 * across a room through MessageDispatcher events. A chosen file arrives in KODGetOnePDF, which
 * builds a signature and requests a cached download. GetCacheFile forwards the local path only
 * when the signature matches, and KODGetPDFPath then opens it and PDFGotoPage renders m_Page.
 * Buttons, the page field and slide events never render directly. changepage broadcasts a
 * SystemChangePDFPage and saves it as the nowroomPDFshowing room attribute, and DoShowPdf renders
 * when such a change comes back. Document, renderer, page and texture are static so ClearPDFCache
 * can release them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using UnityEngine.Events;
using LitJson;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

using Main_UI;
using Debug = UnityEngine.Debug;
using FrameWork;


namespace Main_UI
{
    //pdf控制面板
    public class PDFControllPanel : HFGenerateBaseMsg
    {

        /// <summary>
        /// Taken in Start from slot 2 of the GameManager's HFExtralData, not from this panel's own
        /// data; PDFGotoPage and DelaySetBigScreen both write its texture.
        /// </summary>
        RawImage screenimg;
        //controll
        Transform PDFControls;
        //文档名称
        Text pdfnametxt;
        //页面编号
        Text numtext;

        InputField pageinput;
        public Button gotobutton;
        public Button buttonup;

        public Button buttondown;

        //是否啟用
        bool pdfenalbed = false;

        //当前页面
        public int m_Page = 0;

        /// <summary>
        /// 当前pdf
        /// </summary>
        static public Paroxe.PdfRenderer.PDFDocument pdfDocument;

        /// <summary>
        /// nowurl and nowsign identify the document currently wanted, and nowsign decides whether a
        /// download result or sync message belongs to it.
        /// </summary>
        string nowurl = "";
        string nowsign = "";
        string nowname = "";
        /// <summary>
        /// PDFGotoPage replaces the renderer, page and texture on every render; ClearPDFCache frees
        /// them.
        /// </summary>
        static Paroxe.PdfRenderer.PDFRenderer renderer;
        static Texture2D tex = null;
        static Paroxe.PdfRenderer.PDFPage pdfpageObj = null;
        /// <summary>
        /// Debounce flag for page steps, set after a step and cleared by a timerManager.doOnce
        /// callback (600 for the buttons, 300 for slide events).
        /// </summary>
        bool ClickUpOrDownLock = false;
        public override void Init()
        {
           
        }

        public override void Awake()
        {
           
        }

        public override void Start()
        {
            // Expected slot layout: 0 controls root, 1 previous button, 2 next button, 3 name
            // text, 4 page label, and optionally 5 page input and 6 goto button.
            if(BaseMono.ExtralDatas.Length != 0)
            {
                PDFControls = BaseMono.ExtralDatas[0].Target;

                // The "up" button steps back a page (bUp true) and "down" steps forward.
                buttonup = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
                buttonup.onClick.AddListener(() =>
                {
                    OnClickUpOrDown(true);
                });
                buttondown = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
                buttondown.onClick.AddListener(() =>
                {
                    OnClickUpOrDown(false);
                });

                pdfnametxt = BaseMono.ExtralDatas[3].Target.GetComponent<Text>();
                numtext = BaseMono.ExtralDatas[4].Target.GetComponent<Text>();
            }

            if(BaseMono.ExtralDatas.Length > 5)
            {
                pageinput = BaseMono.ExtralDatas[5].Target.GetComponent<InputField>();
                gotobutton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
                gotobutton.onClick.AddListener(OnClickGotoBtn);
            }

            screenimg = GameManager.Instance.transform.GetComponent<HFExtralData>().ExtralDatas[2].Target.GetComponent<RawImage>();

            MessageDispatcher.AddListener(VrDispMessageType.KodGetPDFPath.ToString(), KODGetPDFPath);
            MessageDispatcher.AddListener(VrDispMessageType.KodGetOnePDF.ToString(), KODGetOnePDF);
            MessageDispatcher.AddListener(VrDispMessageType.GetCacheFile.ToString(), GetCacheFile);

            MessageDispatcher.AddListener(VrDispMessageType.BigScreenImmediatelyPrepareVideo.ToString(), BigScreenPrepareVideo);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenRecieveRTSP.ToString(), BigScreenRecieveRTSP);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenShowImage.ToString(), BigScreenShowImage);

            // Scene changes and video or RTSP preparation stop with sendsave true, so the saved
            // room attribute is also cleared; the room-connect and scene-action events at the end
            // stop without touching it.
            MessageDispatcher.AddListener(VrDispMessageType.ChangeOtherScence.ToString(), (IMessage msg) => { StopPDF(true); });
            MessageDispatcher.AddListener("SetDefaultBigScreenImage", SetDefault);
            //监听消息
            MessageDispatcher.AddListener(WsMessageType.RecieveChangeObj.ToString(), RecieveChangeObj);

            // Slide events act only for isAdmin or sadmin and change pages only while pdfenalbed;
            // the lock is set either way, so repeats within the delay are dropped.
            MessageDispatcher.AddListener(CommonVREventType.BigScreenPreviousSlide.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                {
                    if (ClickUpOrDownLock == false)
                    {
                        if (pdfenalbed)
                        {
                            changepage(m_Page - 1);
                        }
                        ClickUpOrDownLock = true;
                        GameManager.Instance.timerManager.doOnce(300, SetOnClickUpOrDownLockOff);
                    }
                }
            });

            MessageDispatcher.AddListener(CommonVREventType.BigScreenNextSlide.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                {
                    if (ClickUpOrDownLock == false)
                    {
                        if (pdfenalbed)
                        {
                            changepage(m_Page + 1);
                        }
                        ClickUpOrDownLock = true;
                        GameManager.Instance.timerManager.doOnce(300, SetOnClickUpOrDownLockOff);
                    }
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.AVProVideoPrepareVideo.ToString(), (IMessage msg) =>
            {
                string videourl = msg.Data.ToString();

                // Only http URLs containing youtube.com stop the PDF; other AVPro URLs leave it on
                // screen.
                if (videourl.StartsWith("http") && videourl.Contains("youtube.com"))
                {
                    StopPDF(true);
                }
            });
            
            // Replays the saved nowroomPDFshowing attribute through DoShowPdf, rebuilding name, a,
            // b and c. An empty value, as StopPDF writes, is skipped, and bad JSON or missing keys
            // are swallowed by the empty catch.
            MessageDispatcher.AddListener(VrDispMessageType.OnReceiveSocketRoomChangeAttri.ToString(), (IMessage msg) => {
                ConnectAvatars data = msg.Data as ConnectAvatars;
                if (data.chdata != null && data.chdata.ContainsKey("nowroomPDFshowing"))
                {
                    try
                    {
                        if (data.chdata["nowroomPDFshowing"] != null && data.chdata["nowroomPDFshowing"] != "")
                        {
                            JsonData savedpage = JsonMapper.ToObject(data.chdata["nowroomPDFshowing"]);
                            WsChangeInfo senddata = new WsChangeInfo
                            {
                                name = savedpage["name"].ToString(),
                                a = savedpage["a"].ToString(),
                                b = savedpage["b"].ToString(),
                                c = savedpage["c"].ToString()
                            };
                            DoShowPdf(senddata);
                        }
                    }
                    catch
                    {
                    }
                }
            });

            MessageDispatcher.AddListener("MenuConnectWSRoom", (IMessage msg) => { StopPDF(); });

            MessageDispatcher.AddListener(VrDispMessageType.Other_ChangeOtherScenceAction.ToString(), (IMessage msg) => { StopPDF(); });

            MessageDispatcher.AddListener(VrDispMessageType.Self_ChangeOtherScenceAction.ToString(), (IMessage msg) => {StopPDF();});
        }
        /// <summary>
        /// Applies a supplied texture to the big screen after a 0.5 second delay; a null message or
        /// null data does nothing.
        /// </summary>
        private void SetDefault(IMessage rMessage)
        {
            if(rMessage != null && rMessage.Data != null)
            {
                Texture BigTexture = rMessage.Data as Texture;
                BaseMono.StartCoroutine(DelaySetBigScreen(BigTexture));
            }
        }

        IEnumerator DelaySetBigScreen(Texture BigTexture)
        {
            yield return new WaitForSeconds(0.5f);
            screenimg.texture = BigTexture;
        }

        

        //页面上下点击
        void OnClickUpOrDown(bool bUp)
        {
            // While locked, the click is ignored. Otherwise the page changes only with a valid
            // open document, but the 600 lock is set regardless.
            if (ClickUpOrDownLock == false)
            {
                if (pdfDocument != null && pdfDocument.IsValid)
                {
                    int npage = bUp ? m_Page - 1 : m_Page + 1;
                    changepage(npage);
                    
                }
                ClickUpOrDownLock = true;
                GameManager.Instance.timerManager.doOnce(600, SetOnClickUpOrDownLockOff);
            }
        }

        void SetOnClickUpOrDownLockOff()
        {
            ClickUpOrDownLock = false;
        }

        void OnClickGotoBtn()
        {
            // Input is one-based: typing 5 requests index 4. Non-numeric text is ignored, and 0
            // gives index -1, which changepage clamps to 0.
            string str = pageinput.text;
            if(str != "")
            {
                int page;
                if (int.TryParse(str, out page))
                {
                    changepage(page - 1);
                }
            }
        }

        //改变pdf当前页面
        void changepage(int newpage)
        {
            // Needs an open pdfDocument for the page count. Clamping to 0..count-1 means that with
            // 10 pages, 9 + 1 stays 9 and 0 - 1 stays 0. m_Page itself is not changed here, only
            // once DoShowPdf handles the change.
            int pagecount = pdfDocument.GetPageCount();
            newpage = Mathf.Clamp(newpage, 0, pagecount -  1);

            // a carries the url, b the signature and c the zero-based page as text, the shape
            // DoShowPdf reads back.
            WsChangeInfo wschangedata = new WsChangeInfo { name = "SystemChangePDFPage", a = nowurl, b = nowsign, c = newpage.ToString(), id = mStaticThings.I.mAvatarID, kind = "", changenum = "" ,d = "",e=""};

            //通知服务器
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendAFile.ToString(), wschangedata, 0.01f);

            // Saving the same payload as a room attribute lets the room-attribute listener in
            // Start restore this page later.
            VRSaveRoomData datasave = new VRSaveRoomData() { sall = false, key = "nowroomPDFshowing", value = JsonMapper.ToJson(wschangedata) };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendAtri.ToString(), datasave, 0);
            
        }

        //收到修改
        void RecieveChangeObj(IMessage msg)
        {
            WsChangeInfo senddata = msg.Data as WsChangeInfo;
            DoShowPdf(senddata);
        }


        void DoShowPdf(WsChangeInfo newinfo)
        {
            // Only SystemChangePDFPage changes are handled, and int.Parse throws if c is not a
            // number.
            if (newinfo.name == "SystemChangePDFPage")
            {
                m_Page = int.Parse(newinfo.c);
                // && binds tighter than ||, so this reloads when the document is open but invalid,
                // when the signature differs, or when none is open. The page stored above is
                // rendered later by KODGetPDFPath.
                if (pdfDocument != null && pdfDocument.IsValid == false || nowsign != newinfo.b || pdfDocument == null)
                {
                    nowsign = newinfo.b;
                    nowurl = newinfo.a;
                    LocalCacheFile messageobj = new LocalCacheFile() { path = newinfo.a, isURLSign = false, sign = nowsign, hasPrefix = false, isKOD = false };
                    MessageDispatcher.SendMessage(this, VrDispMessageType.DownloadCacheFile.ToString(), messageobj, 0.01f);
                }
                else
                {
                    PDFGotoPage(m_Page);
                }
            }
        }

        void BigScreenPrepareVideo(IMessage msg)
        {
            StopPDF(true);
        }

        void BigScreenRecieveRTSP(IMessage msg)
        {
            StopPDF(true);
        }

        void ReinitGME()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                GME.I.ReInitGME();
            }
        }

        System.Collections.IEnumerator IE_waitReinitGME()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                yield return new WaitForSeconds(2f);
                GME.I.ReInitGME();
            }
        }

        void BigScreenShowImage(IMessage msg)
        {
            msg.Sender.ToString();
        }

        void StopPDF(bool sendsave = false)
        {
            // Needs PDFControls from Start, so this must not run before Start.
            PDFControls.gameObject.SetActive(false);

            pdfenalbed = false;
            if (renderer != null)
            {
                renderer.Dispose();
            }
            ClearPDFCache();

            // The single & evaluates both sides. Only the avatar whose sort number is 0 clears the
            // saved attribute, and only when sendsave is true.
            if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0 & sendsave)
            {
                VRSaveRoomData datasave = new VRSaveRoomData() { sall = false, key = "nowroomPDFshowing", value = "" };
                MessageDispatcher.SendMessage(this, WsMessageType.WsSendAtri.ToString(), datasave, 0);
            }
        }

        void ShowPDF()
        {
            // Asks for the control panel of type PDF to be shown, and pdfenalbed then lets slide
            // events change pages.
            OneParamMsg.AutoAllocate((int)MsgEnum_ControlPanel.ChooseControlPanelShow, (int)ControlPanelType.PDF);
            pdfenalbed = true;
        }


        public override void OnEnable()
        {
           
        }

        public override void OnDisable()
        {
           
        }


        /// <summary>
        /// Frees the texture, page, renderer and document in that order and nulls each one, so a
        /// repeat call does nothing. Asset unloading and GC.Collect run only when a document was
        /// open.
        /// </summary>
        public static void ClearPDFCache()
        {
            if (tex != null)
            {
                GameObject.Destroy(tex);
                tex = null;
            }

            if (pdfpageObj != null)
            {
                pdfpageObj.Dispose();
                pdfpageObj = null;
            }

            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }

            if (pdfDocument != null)
            {
                pdfDocument.Renderer.Dispose();
                pdfDocument.Dispose();
                pdfDocument = null;
                Resources.UnloadUnusedAssets();
                GC.Collect();
            }
        }

        private void GetCacheFile(IMessage msg)
        {
            LocalCacheFile data = msg.Data as LocalCacheFile;
            // Results for any other signature are dropped, so a late download of an earlier
            // document cannot replace the current one.
            if (data.sign == nowsign)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.KodGetPDFPath.ToString(), data.path, 0);
            }
        }

        void KODGetOnePDF(IMessage msg)
        {
            Debug.Log("KODGetOnePDF");
            //upload infomation to server
            m_Page = 0;


            WsMediaFile pdffile = msg.Data as WsMediaFile;

            string sig = "";
            // A 32-character fileMd5 is used as is. Otherwise name and mtime are joined: "a.pdf"
            // with mtime 42 gives "a.pdf_42".
            if (pdffile.fileMd5.Length != 32)
            {
                sig = pdffile.name + "_" + pdffile.mtime;
            }
            else
            {
                sig = pdffile.fileMd5;
            }

            // These are recorded before the download request so that GetCacheFile accepts its
            // result.
            nowurl = pdffile.url;
            nowsign = sig;
            nowname = pdffile.name;
            pdfnametxt.text = nowname;

            //缓存文件
            LocalCacheFile messageobj = new LocalCacheFile() { path = pdffile.url, isURLSign = false, sign = sig, hasPrefix = false, isKOD = false };
            MessageDispatcher.SendMessage(this, VrDispMessageType.DownloadCacheFile.ToString(), messageobj, 0.01f);
          
            // Only sort number 0 saves page 0 here, and unlike changepage nothing is broadcast
            // through WsSendAFile.
            if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0)
            {
                //发送消息至场景同步
                WsChangeInfo wschangedata = new WsChangeInfo { name = "SystemChangePDFPage", a = nowurl, b = nowsign, c = m_Page.ToString(), id = mStaticThings.I.mAvatarID, kind = "", changenum = "", d = "", e = "" };

                VRSaveRoomData datasave = new VRSaveRoomData() { sall = false, key = "nowroomPDFshowing", value = JsonMapper.ToJson(wschangedata) };
                MessageDispatcher.SendMessage(this, WsMessageType.WsSendAtri.ToString(), datasave, 0);
            }
        }

        //跳转到pdf指定页面
        public void PDFGotoPage(int pdfpage)
        {
            // Does nothing without a valid open document. The previous page and renderer are
            // disposed and a fresh renderer draws the clamped page into a new texture.
            if (pdfDocument != null && pdfDocument.IsValid)
            {
                int pagecount = pdfDocument.GetPageCount();

                pdfpage = Mathf.Clamp(pdfpage, 0, pagecount - 1);
         
                if (pdfpageObj != null)
                {
                    pdfpageObj.Dispose();
                    pdfpageObj = null;
                }

                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
   
                tex = null;
                Resources.UnloadUnusedAssets();

                renderer = new Paroxe.PdfRenderer.PDFRenderer();
                // pdfpage is already below pagecount, so the modulo leaves it unchanged.
                pdfpageObj =  pdfDocument.GetPage(pdfpage % pagecount);

                tex = renderer.RenderPageToTexture(pdfpageObj);

                MessageDispatcher.SendMessage("", VrDispMessageType.BigScreenShowImage.ToString(), tex, 0);
                // The big screen's aspect comes from the texture: 1240 by 1754 gives about 0.707.
                GameManager.Instance.bigScreenController.SetBigscreenWidth((float)tex.width/ tex.height);
                tex.filterMode = FilterMode.Bilinear ;
                tex.anisoLevel = 8;
                tex.name = "test666";
                screenimg.texture = tex;

                ShowPDF();


                // The label is one-based: index 2 of 10 shows "3 / 10".
                numtext.text = (pdfpage + 1).ToString() + " / " + pagecount.ToString();

                GameManager.Instance.sceneLoader.CleanCachesAndGC();
            }
        }




        void KODGetPDFPath(IMessage msg)
        {
            string path = msg.Data.ToString();
            // Whatever was open is released first. The page rendered is m_Page, which KODGetOnePDF
            // set to 0 or DoShowPdf set from the sync message.
            ClearPDFCache();
            pdfDocument = new Paroxe.PdfRenderer.PDFDocument(path);
            
            PDFGotoPage(m_Page);
        }

        public override void Update()
        {
        }

        //消息事件
        public override void HandleMsg(int msgId, object data)
        {
           
        }
    }
}
