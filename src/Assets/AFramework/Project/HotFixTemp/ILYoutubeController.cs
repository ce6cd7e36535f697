/*
 * Routes video-start orders by the form of their URL. Stream links and plain-http mp4 links become
 * a stop message, YouTube links are played through the YouTube player, and the systemorder,
 * linkroom and changeavatar prefixes are forwarded as commands. Start takes UI references from the
 * host's extra data and then registers the dispatcher listeners and button handlers. The play and
 * stop buttons only send a WsChangeInfo, and the WsChange listener carries out the play or stop
 * when such a change arrives. youtubeurl is the shared state: a YouTube link sets it, VideoStop
 * clears it, and the play button sends only while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;
using Main_UI;
using UnityEngine.Video;

namespace HotFix_Project
{
    public class ILYoutubeController : HFGenerateBase
    {

        /// <summary>
        /// This is not assigned here, and the YouTube and WsChange paths dereference it, so it must
        /// be set before those messages arrive.
        /// </summary>
        public ControlPanel controlPanel = null;
        Button Playbutton, Stopbutton;
        Text nametext;
        string youtubeurl = "";
        VideoPlayer univideoPlayer;
        YoutubePlayer youtubevideoplayer;
        List<GameObject> othercontrol = new List<GameObject>();
        RawImage screenimg;
        GameObject videocontrol, vdplayer;


        public override void Init()
        {
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
            // Entries 1 to 7 are read, and Playbutton and Stopbutton are used unconditionally
            // further down, so at least eight extra-data entries are required.
            if (BaseMono.ExtralDatas.Length != 0)
            {
                Playbutton = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
                Stopbutton = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
                nametext = BaseMono.ExtralDatas[3].Target.GetComponent<Text>();
                univideoPlayer = BaseMono.ExtralDatas[4].Target.GetComponent<VideoPlayer>();
                youtubevideoplayer = BaseMono.ExtralDatas[5].Target.GetComponent<YoutubePlayer>();
                videocontrol = BaseMono.ExtralDatas[6].Target.gameObject;
                vdplayer = BaseMono.ExtralDatas[7].Target.gameObject;
            }

            // The big-screen image is taken from entry 2 of the GameManager's own extra data.
            screenimg = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[2].Target.GetComponent<RawImage>();

            MessageDispatcher.AddListener(VrDispMessageType.OrderCommitVrStartVideo.ToString(), (IMessage msg) =>
            {
                string url = msg.Data.ToString();

                // Catches rtsp, rtmp, and http links that end in m3u8. Links without youtube.com
                // get a stop message and a yellow info line, while YouTube links in this branch
                // return without playing.
                if (url.StartsWith("rtsp") || url.StartsWith("rtmp") || (url.StartsWith("http") && url.EndsWith("m3u8")))
                {
                    if (!url.Contains("youtube.com"))
                    {
                        MessageDispatcher.SendMessage(this, VrDispMessageType.OrderVrStopVideoByCommitOrder.ToString(), url, 0);
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController", "VROrderController_3") + url, InfoColor.yellow, 3f);
                        return;
                    }
                    return;
                }
                else if ((url.StartsWith("http") && !url.StartsWith("https")) && (url.EndsWith("mp4") || url.EndsWith("m4v")))
                {
                    // This covers plain http only, so an https link ending in mp4 falls through to
                    // the checks below.
                    MessageDispatcher.SendMessage(this, VrDispMessageType.OrderVrStopVideoByCommitOrder.ToString(), url, 0);
                    return;
                }

                // Stops the native player, shows the loading image, remembers the URL for later
                // replays, plays it, and asks for the Youtube control panel to be shown.
                if (url.StartsWith("http") && url.Contains("youtube.com"))
                {
                    univideoPlayer.Stop();
                    vdplayer.SetActive(true);
                    controlPanel.nativeVideoControlPanel.screenimg.texture = controlPanel.nativeVideoControlPanel.videoimgLoading;
                    youtubeurl = url;
                    youtubevideoplayer.youtubeUrl = url;
                    youtubevideoplayer.Play(url);
                    FrameWork.OneParamMsg.AutoAllocate((int)MsgEnum_ControlPanel.ChooseControlPanelShow, (int)ControlPanelType.Youtube);
                }
                else if (url.StartsWith("systemorder"))
                {
                    // The prefix is 11 characters, and Substring(12) also drops one separator, so
                    // "systemorder:abc" passes "abc". The URL needs at least 12 characters.
                    GameManager.Instance.orderController.DoCommitOrder(url.Substring(12, url.Length - 12));
                }
                else if (url.StartsWith("linkroom"))
                {
                    // Fields 1 and 2 of the comma split are passed on, so "linkroom,A,B" calls
                    // ConnectNewChanel("A", "B"), and at least three fields are needed.
                    string[] strs = url.Split(',');
                    GameManager.Instance.userLoginController.ConnectNewChanel(strs[1], strs[2]);
                }
                else if (url.StartsWith("changeavatar"))
                {
                    // The prefix is 12 characters plus one separator, so "changeavatar:42" sets
                    // aid to "42" before the download message is sent.
                    mStaticThings.I.aid = url.Substring(13, url.Length - 13);
                    MessageDispatcher.SendMessage(WsMessageType.DownLoadOSSAvartar.ToString(), 0);
                }
            });
            // Three stop orders and ChooseEquip all end in VideoStop.
            MessageDispatcher.AddListener(VrDispMessageType.OrderLocalVrStopVideo.ToString(), (IMessage msg) =>
            {
                VideoStop();
            });
            MessageDispatcher.AddListener(VrDispMessageType.OrderVrStopVideoByCommitOrder.ToString(), (IMessage msg) =>
            {
                VideoStop();
            });
            MessageDispatcher.AddListener(VrDispMessageType.OrderVrStopVideoByVrOrder.ToString(), (IMessage msg) =>
            {
                VideoStop();
            });
            MessageDispatcher.AddListener("SetDefaultBigScreenImage", SetDefault);
            MessageDispatcher.AddListener(VrDispMessageType.ChooseEquip.ToString(), (IMessage msg) =>
            {
                VideoStop();
            });
            MessageDispatcher.AddListener(WsMessageType.WsChange.ToString(), (IMessage msg) =>
            {
                // Data must be a WsChangeInfo, because the as-cast gives null otherwise and info.a
                // is then dereferenced.
                WsChangeInfo info = msg.Data as WsChangeInfo;

                if (info.a == "WsYoutubeStop")
                {
                    VideoStop();
                    controlPanel.nativeVideoControlPanel.screenimg.texture = controlPanel.nativeVideoControlPanel.videoimgBlack;
                }
                else if (info.a == "WsYoutubePlay")
                {
                    controlPanel.nativeVideoControlPanel.screenimg.texture = controlPanel.nativeVideoControlPanel.videoimgLoading;
                    // Replays the remembered URL, which is an empty string if VideoStop has run
                    // since the last YouTube link.
                    youtubevideoplayer.youtubeUrl = youtubeurl;
                    youtubevideoplayer.Play(youtubeurl);
                }
            });

            Playbutton.onClick.AddListener(() =>
            {
                // A play request is sent only after a YouTube link has started and has not been
                // stopped since.
                if (youtubeurl != "")
                {
                    WsChangeInfo cinfo = new WsChangeInfo();
                    cinfo.id = mStaticThings.I.mAvatarID;
                    cinfo.a = "WsYoutubePlay";
                    MessageDispatcher.SendMessage(this, WsMessageType.SendToWs.ToString(), cinfo, 0);
                }
            });
            Stopbutton.onClick.AddListener(() =>
            {
                WsChangeInfo cinfo = new WsChangeInfo();
                cinfo.id = mStaticThings.I.mAvatarID;
                cinfo.a = "WsYoutubeStop";
                MessageDispatcher.SendMessage(this, WsMessageType.SendToWs.ToString(), cinfo, 0);
            });
        }

        private void SetDefault(IMessage rMessage)
        {
            Debug.Log("ilYoutobe");
            VideoStop();
        }

        private void VideoStop()
        {
            // The YouTube player's Stop depends on the native VideoPlayer's isPlaying state, while
            // the URL and the video controls are reset either way.
            if (univideoPlayer.isPlaying)
            {
                youtubevideoplayer.Stop();
            }
            youtubeurl = "";
            videocontrol.SetActive(false);
        }

        /// <summary>
        /// Copies any Texture into a readable RGBA32 Texture2D by blitting it into a temporary
        /// render texture and reading the pixels back. The previously active render texture is
        /// restored and the temporary one released, so the caller's render state is unchanged.
        /// </summary>
        private Texture2D TextureToTexture2D(Texture texture)
        {
            Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 32);
            Graphics.Blit(texture, renderTexture);

            // ReadPixels reads from RenderTexture.active, so the temporary texture has to be made
            // active first.
            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture2D.Apply();

            RenderTexture.active = currentRT;
            RenderTexture.ReleaseTemporary(renderTexture);
            return texture2D;
        }

        public override void OnEnable()
        {

        }

        public override void OnDisable()
        {
        }

        public override void Update()
        {
        }
    }
}
