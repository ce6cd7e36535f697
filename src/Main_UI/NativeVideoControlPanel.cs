/*
 * Drives a shared big-screen Unity VideoPlayer from a control panel so that clients can follow one
 * video state. Most button handlers do not touch the player: they send a WsChangeInfo order under
 * WsSendOwnChange. The player is mainly changed in RecieveChangeObj when a WsChange message
 * arrives. WsPause, which pauses locally first, and the volume buttons, which update lastvol, are
 * the exceptions. Start must run before anything else, since it resolves every UI reference from
 * index-based extra-data slots, hooks the player's frame and prepare events, and registers the
 * message listeners. A prepare message flows through InitUniPlayer, InitVideoUI and Prepare to
 * prepareCompleted, which leaves the video paused on frame 1.
 */
using com.ootii.Messages;
using FrameWork;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
namespace Main_UI
{
    public class NativeVideoControlPanel : HFGenerateBaseMsg
    {
        /// <summary>
        /// Found in Start by a fixed child path under GameManager and null before that, which is
        /// why SceneChanged, RecieveChangeObj and VideoStop check it.
        /// </summary>
        VideoPlayer univideoPlayer;
        /// <summary>
        /// Hidden from the inspector because Start replaces it with the RawImage from GameManager's
        /// extra-data slot 2.
        /// </summary>
        [HideInInspector]
        public RawImage screenimg;
        /// <summary>
        /// Returned by TextureToTexture2D when the player has no texture, and never destroyed by
        /// VideoStop.
        /// </summary>
        public Texture2D videoimgBlack;
        /// <summary>
        /// Shown on the screen by InitVideoUI until the first frameReady event replaces it with the
        /// live video texture.
        /// </summary>
        public Texture2D videoimgLoading;
        /// <summary>
        /// These arrays are filled by fixed index in Start while the loops below walk their full
        /// Length, so any slot added here must also be filled in Start.
        /// </summary>
        public GameObject[]
                           videocontrols = new GameObject[1];
        /// <summary>
        /// Slot 0 is this panel's own progress bar and slot 1 is on GameManager's extra data; both
        /// show the played fraction as size.
        /// </summary>
        public Scrollbar[] videoscrolls = new Scrollbar[2];
        public Text[]
                           videonames = new Text[1];
        /// <summary>
        /// Shows lastvol as a 0..1 size, so the default 90 gives 0.9.
        /// </summary>
        public Scrollbar[] videovolume = new Scrollbar[1];
        //声音控制
        public GameObject BT_volon;
        /// <summary>
        /// Each on/off pair is toggled so that one button of the pair is active after a click.
        /// </summary>
        public GameObject BT_voloff;
        public GameObject BT_gmeon;
        public GameObject BT_gmeoff;
        Button VMinusButton;
        Button VAddButton;
        //停止倒退暂停前进播放
        Button Stop;
        Button Back1;
        Button Pause;
        Button Forward1;
        Button Play;
        //快退快进
        Button Back2;
        Button Forword2;
        //循环
        Button Loop;
        Button NoLoop;
        Text VolumeText;
        public override void Init() { }
        /// <summary>
        /// Volume in percent; the volume buttons keep it within 10..100, but a received
        /// wsvideoVolume value is stored unclamped.
        /// </summary>
        float lastvol = 90;
        /// <summary>
        /// Copied into player.isLooping on every InitUniPlayer, so a loop choice made before a
        /// video loads still applies to it.
        /// </summary>
        bool isloop = true;
        #region 公共方法
        public override void Awake()
        {
        }
        public override void Start()
        {
            // The extra-data indices used below must match the order of the objects assigned in
            // the scene, or the GetComponent calls return the wrong components or null.
            screenimg = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[2].Target.GetComponent<RawImage>();
            videoimgBlack = BaseMono.ExtralDataObjs[0].Target as Texture2D;
            videoimgLoading = BaseMono.ExtralDataObjs[1].Target as Texture2D;
            videocontrols[0] = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[3].Target.gameObject;
            videoscrolls[0] = BaseMono.ExtralDatas[0].Target.GetComponent<Scrollbar>();
            videoscrolls[1] = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[3].Target.GetComponent<Scrollbar>();
            videonames[0] = BaseMono.ExtralDatas[1].Target.GetComponent<Text>();
            videovolume[0] = BaseMono.ExtralDatas[2].Target.GetComponent<Scrollbar>();
            BT_volon = BaseMono.ExtralDatas[3].Target.gameObject;
            BT_voloff = BaseMono.ExtralDatas[4].Target.gameObject;
            BT_gmeon = BaseMono.ExtralDatas[5].Target.gameObject;
            BT_gmeoff = BaseMono.ExtralDatas[6].Target.gameObject;
            VMinusButton = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            VAddButton = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            Stop = BaseMono.ExtralDatas[9].Target.GetComponent<Button>();
            Back1 = BaseMono.ExtralDatas[10].Target.GetComponent<Button>();
            Pause = BaseMono.ExtralDatas[11].Target.GetComponent<Button>();
            Forward1 = BaseMono.ExtralDatas[12].Target.GetComponent<Button>();
            Play = BaseMono.ExtralDatas[13].Target.GetComponent<Button>();
            Back2 = BaseMono.ExtralDatas[14].Target.GetComponent<Button>();
            Forword2 = BaseMono.ExtralDatas[15].Target.GetComponent<Button>();
            Loop = BaseMono.ExtralDatas[16].Target.GetComponent<Button>();
            NoLoop = BaseMono.ExtralDatas[17].Target.GetComponent<Button>();
            VolumeText = BaseMono.ExtralDatas[18].Target.GetComponent<Text>();
            // The text is written once per volume bar, and each write sets the same value.
            for (int i = 0; i < videovolume.Length; i++)
            {
                videovolume[i].size = lastvol / 100;
                VolumeText.text = lastvol + "%";
            }
            univideoPlayer = GameManager.Instance.gameObject.transform.Find("VRTools/VideoControl/BigScreennativeVideoPlayer").GetComponent<VideoPlayer>();
            // frameReady only fires while this flag is set, and that handler is what pushes frames
            // to the screen and progress bars.
            univideoPlayer.sendFrameReadyEvents = true;
            univideoPlayer.prepareCompleted += prepareCompleted;
            // Once InitUniPlayer resets sendedfirst, the next frame is copied into a Texture2D and
            // sent as DispFrameReceived; later frames send the live texture as DispFrameChange.
            // With frame 150 of 600, the progress bars get size 0.25.
            univideoPlayer.frameReady += (VideoPlayer player, long frame) =>
            {
                screenimg.texture = univideoPlayer.texture;
                if (sendedfirst)
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.DispFrameChange.ToString(), univideoPlayer.texture, 0);
                }
                else
                {
                    firstframe = TextureToTexture2D(univideoPlayer.texture);
                    MessageDispatcher.SendMessage(this, VrDispMessageType.DispFrameReceived.ToString(), firstframe, 0);
                    sendedfirst = true;
                }
                for (int i = 0; i < videoscrolls.Length; i++)
                {
                    videoscrolls[i].size = univideoPlayer.frame / (float)univideoPlayer.frameCount;
                }
            };
            // Audio track 0 takes a 0..1 volume, so 90 becomes 0.9.
            univideoPlayer.SetDirectAudioVolume(0, lastvol / 100);
            //声音
            BT_volon.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsVolon();
                BT_volon.SetActive(false);
                BT_voloff.SetActive(true);
            });
            BT_voloff.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsVoloff();
                BT_volon.SetActive(true);
                BT_voloff.SetActive(false);
            });
            BT_gmeon.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsResetSpeakerandMic();
                BT_gmeon.SetActive(false);
                BT_gmeoff.SetActive(true);
            });
            BT_gmeoff.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsMultSpeakerandMic();
                BT_gmeon.SetActive(true);
                BT_gmeoff.SetActive(false);
            });
            VMinusButton.onClick.AddListener(WsVoldown);
            VAddButton.onClick.AddListener(WsVolup);
            Stop.onClick.AddListener(WsStop);
            Back1.onClick.AddListener(WsBack1);
            Pause.onClick.AddListener(WsPause);
            Forward1.onClick.AddListener(WsForward1);
            Play.onClick.AddListener(WsPlay);
            Back2.onClick.AddListener(WsBack2);
            Forword2.onClick.AddListener(WsForward2);
            // The loop buttons send the order and swap visibility; isloop and the player change
            // only when RecieveChangeObj gets the echoed order.
            Loop.onClick.AddListener(() => { WsSetVideoLoop(); Loop.gameObject.SetActive(false); NoLoop.gameObject.SetActive(true); });
            NoLoop.onClick.AddListener(() => { WsSetVideoNoLoop(); Loop.gameObject.SetActive(true); NoLoop.gameObject.SetActive(false); });
            // Prepare, RTSP, image, room and scene messages all end in VideoStop or a new prepare,
            // so only one source owns the big screen at a time.
            MessageDispatcher.AddListener(VrDispMessageType.PrepareVideo.ToString(), BigScreenPrepareVideo);
            MessageDispatcher.AddListener(VrDispMessageType.RecieveRtsp.ToString(), BigScreenRecieveRTSP);
            MessageDispatcher.AddListener(VrDispMessageType.GetImg.ToString(), BigScreenShowImage);
            MessageDispatcher.AddListener(WsMessageType.WsChange.ToString(), RecieveChangeObj);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenChanged.ToString(), RoomDisConnected);
            MessageDispatcher.AddListener(VrDispMessageType.SceneChanged.ToString(), SceneChanged);
            MessageDispatcher.AddListener("SetDefaultBigScreenImage", SetDefault);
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
        public override void HandleMsg(int msgId, object data)
        {
        }
        #endregion
        #region native播放器
        /// <summary>
        /// Stops any current video first, then clears sendedfirst so the next frame counts as the
        /// first. It sets the url and loop flag and calls done synchronously, before any
        /// preparation starts.
        /// </summary>
        private void InitUniPlayer(string path, UniplayerInitDone done)
        {
            if (univideoPlayer.isPlaying || univideoPlayer.isPrepared)
            {
                VideoStop();
            }
            sendedfirst = false;
            univideoPlayer.url = path;
            univideoPlayer.isLooping = isloop;
            done();
        }
        public delegate void UniplayerInitDone();
        /// <summary>
        /// Casting width to float avoids integer division: 1920x1080 gives about 1.78, where
        /// integer math would give 1. Pausing and seeking to frame 1 leaves a still image until a
        /// wsvideoPlay order arrives.
        /// </summary>
        private void prepareCompleted(VideoPlayer player)
        {
            GameManager.Instance.bigScreenController.SetBigscreenWidth((float)player.width / player.height);
            player.Pause();
            player.frame = 1;
        }

        private Texture2D lastframe;
        private bool sendedfirst;
        private Texture2D firstframe;
        private string lastpath;
        /// <summary>
        /// Copies a GPU texture into a CPU-readable RGBA32 Texture2D by blitting it into a
        /// temporary RenderTexture and reading the pixels back. The caller owns the returned
        /// texture, and VideoStop destroys its previous snapshot.
        /// </summary>
        Texture2D TextureToTexture2D(Texture texture)
        {
            if (texture == null)
            {
                return videoimgBlack;
            }
            Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
            // The active RenderTexture is saved here and restored below, so other rendering that
            // relies on it is not disturbed.
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 32);
            Graphics.Blit(texture, renderTexture);

            // ReadPixels reads from RenderTexture.active, so the temporary texture must be made
            // active before the read.
            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture2D.Apply();

            RenderTexture.active = currentRT;
            RenderTexture.ReleaseTemporary(renderTexture);
            return texture2D;
        }
        /// <summary>
        /// Handles the SetDefaultBigScreenImage message by stopping the video and resetting the
        /// panel UI.
        /// </summary>
        private void SetDefault(IMessage msg)
        {
            Debug.Log("nativeVideo");
            VideoStop();
        }
        /// <summary>
        /// With no player, only the UI is reset; otherwise VideoStop resets the UI and stops the
        /// player.
        /// </summary>
        private void SceneChanged(IMessage msg)
        {
            if (univideoPlayer != null)
            {
                VideoStop();
            }
            else
            {
                ResetAllUI();
            }
        }
        private void RoomDisConnected(IMessage msg)
        {
            VideoStop();
        }
        /// <summary>
        /// Turns the mic off through MultMicTemp(false) only if it is on, and always shows the
        /// "off" button of the pair.
        /// </summary>
        void ResetMic()
        {
            if (GameManager.Instance.GMEController.isMicon)
            {
                GameManager.Instance.GMEController.MultMicTemp(false);
            }
            BT_gmeon.SetActive(false);
            BT_gmeoff.SetActive(true);
        }
        /// <summary>
        /// Calls MultMicTemp(true) unconditionally and shows the "on" button of the pair.
        /// </summary>
        void MultMickTemp()
        {
            GameManager.Instance.GMEController.MultMicTemp(true);
            BT_gmeon.SetActive(true);
            BT_gmeoff.SetActive(false);
        }
        /// <summary>
        /// Mic and loop orders are handled before the player null check, so they take effect even
        /// with no player. isloop is always recorded so later videos pick it up. Frame orders carry
        /// a 0..1 fraction in secname.
        /// </summary>
        private void RecieveChangeObj(IMessage msg)
        {
            WsChangeInfo info = (msg.Data as WsChangeInfo);
            if (info.name == "WsResetSpeakerandMic")
            {
                ResetMic();
            }
            else if (info.name == "WsMultSpeakerandMic")
            {
                MultMickTemp();
            }
            else if (info.name == "WsSetVideoLoop")
            {
                isloop = true;
            }
            else if (info.name == "WsSetVideoNoLoop")
            {
                isloop = false;
            }
            if (univideoPlayer == null)
            {
                return;
            }
            if (info.name == "WsSetVideoLoop")
            {
                univideoPlayer.isLooping = true;
                return;
            }
            else if (info.name == "WsSetVideoNoLoop")
            {
                univideoPlayer.isLooping = false;
                return;
            }
            if (info.name == "wsvideoPlayFrame")
            {
                // The fraction is scaled to a frame index: "0.25" with 600 frames seeks to frame
                // 150, and the bars are updated at once instead of waiting for frameReady.
                univideoPlayer.frame = (long)(univideoPlayer.frameCount * float.Parse(info.secname));
                for (int i = 0; i < videoscrolls.Length; i++)
                {
                    videoscrolls[i].size = univideoPlayer.frame / (float)univideoPlayer.frameCount;
                }
            }
            else if (info.name == "wsvideoPlay")
            {
                // An unprepared player is only prepared here, and prepareCompleted then pauses it
                // on frame 1, so a second wsvideoPlay order is needed to start playback.
                if (!univideoPlayer.isPrepared)
                {
                    univideoPlayer.Prepare();
                }
                else
                {
                    GameManager.Instance.bigScreenController.SetBigscreenWidth((float)univideoPlayer.width / univideoPlayer.height);
                    univideoPlayer.Play();
                    MultMickTemp();
                }
            }
            else if (info.name == "wsvideoPauseFrame")
            {
                // Pausing and then seeking to the sender's fraction makes every receiver stop on
                // the same frame.
                univideoPlayer.Pause();
                univideoPlayer.frame = (long)(univideoPlayer.frameCount * float.Parse(info.secname));
                ResetMic();
            }
            else if (info.name == "wsvideoStop")
            {
                VideoStop();
            }
            else if (info.name == "wsvideoVolume")
            {
                // For example "50" sets track 0 to 0.5, sets the bars to 0.5 and shows "50%".
                lastvol = float.Parse(info.secname);
                univideoPlayer.SetDirectAudioVolume(0, lastvol / 100);
                for (int i = 0; i < videovolume.Length; i++)
                {
                    videovolume[i].size = lastvol / 100;
                    VolumeText.text = lastvol + "%";
                }
            }
            else if (info.name == "wsvideoVolon")
            {
                // Restores the volume saved in lastvol, which wsvideoVoloff leaves unchanged.
                univideoPlayer.SetDirectAudioVolume(0, lastvol / 100);
                BT_voloff.SetActive(true);
                BT_volon.SetActive(false);
                if (univideoPlayer.isPlaying)//是播放状态才管声音 不互锁了 他要播放就播放呗
                {
                    MultMickTemp();
                }
            }
            else if (info.name == "wsvideoVoloff")
            {
                // Sets the track to 0.001 instead of 0 while keeping lastvol, so wsvideoVolon can
                // bring the earlier level back.
                univideoPlayer.SetDirectAudioVolume(0, 0.001f);
                BT_voloff.SetActive(false);
                BT_volon.SetActive(true);
                ResetMic();
            }
        }
        /// <summary>
        /// Sends a seek order whose secname is the target as a 0..1 fraction of the frame count.
        /// </summary>
        private void SendWsFrame(float frame)
        {
            WsChangeInfo msg = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "wsvideoPlayFrame",
                secname = frame.ToString(),
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), msg, 0f);
        }
        private void SendWsOrder(string order)
        {
            WsChangeInfo msg = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = order,
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), msg, 0f);
        }
        /// <summary>
        /// Sets every progress bar to the given fraction.
        /// </summary>
        private void VideoTimeChanged(float f)
        {
            for (int i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = f;
            }
        }
        /// <summary>
        /// Stops the video at its end only when looping is off.
        /// </summary>
        private void VideoEndReach()
        {
            if (!univideoPlayer.isLooping)
            {
                VideoStop();
            }
        }
        /// <summary>
        /// Always resets the UI first. If the player is unprepared, Stop ends any pending
        /// preparation. If it is playing, the current frame is snapshotted into lastframe and kept
        /// on the screen after Stop, so the last image stays visible. If it is prepared but paused,
        /// it just stops.
        /// </summary>
        private void VideoStop(bool resetloading = true)
        {
            ResetAllUI();
            if (univideoPlayer == null)
            {
                return;
            }
            if (!univideoPlayer.isPrepared)
            {
                univideoPlayer.Stop();
                return;
            }
            if (univideoPlayer.isPlaying)
            {
                ResetAllUI();
                // The earlier snapshot is destroyed to free its texture, but videoimgBlack is
                // shared and must survive.
                if (lastframe != null && lastframe != videoimgBlack)
                {
                    UnityEngine.Object.Destroy(lastframe);
                }
                lastframe = TextureToTexture2D(univideoPlayer.texture);
                univideoPlayer.Stop();
                screenimg.texture = lastframe;
            }
            else if (univideoPlayer.isPrepared)
            {
                univideoPlayer.Stop();
            }
        }
        /// <summary>
        /// Zeroes the progress bars, hides the controls, resets the mic, and clears the video
        /// names.
        /// </summary>
        private void ResetAllUI()
        {
            for (int i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = 0;
            }
            for (int i = 0; i < videocontrols.Length; i++)
            {
                videocontrols[i].SetActive(false);
            }
            ResetMic();
            for (int i = 0; i < videonames.Length; i++)
            {
                videonames[i].text = "";
            }
        }
        /// <summary>
        /// Shows the name, zeroes progress, enables the controls and shows the loading image until
        /// the first frame arrives.
        /// </summary>
        private void InitVideoUI(string name)
        {
            for (int i = 0; i < videonames.Length; i++)
            {
                videonames[i].text = name;
            }
            for (int i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = 0;
            }
            for (int i = 0; i < videocontrols.Length; i++)
            {
                videocontrols[i].SetActive(true);
            }
            if (screenimg != null)
            {
                screenimg.texture = videoimgLoading;
            }
        }
        #endregion

        /// <summary>
        /// An incoming RTSP stream takes over the big screen, so the file video is stopped.
        /// </summary>
        private void BigScreenRecieveRTSP(IMessage msg)
        {
            VideoStop();
        }
        /// <summary>
        /// First asks for the native video control panel to be shown, then treats the message data
        /// as the video path.
        /// </summary>
        private void BigScreenPrepareVideo(IMessage msg)
        {
            OneParamMsg.AutoAllocate((int)MsgEnum_ControlPanel.ChooseControlPanelShow, (int)ControlPanelType.NativeVideo);
            string vpath = (string)msg.Data;

            InitUniPlayer(vpath, () =>
                {
                    // The name is the text after the last '/': "media/clips/demo.mp4" gives
                    // "demo.mp4", and a path with no '/' gives the whole string, since LastIndexOf
                    // returns -1.
                    InitVideoUI(vpath.Substring(vpath.LastIndexOf('/') + 1));
                    univideoPlayer.Prepare();
                });
        }
        /// <summary>
        /// Showing an image on the big screen stops the video the same way.
        /// </summary>
        private void BigScreenShowImage(IMessage msg)
        {
            VideoStop();
        }

        #region 向服务器发消息
        /// <summary>
        /// Only sends the order; playback changes when wsvideoPlay comes back through
        /// RecieveChangeObj.
        /// </summary>
        public void WsPlay()
        {
            SendWsOrder("wsvideoPlay");
        }
        public void WsStop()
        {
            SendWsOrder("wsvideoStop");
        }
        /// <summary>
        /// Pauses locally at once, then sends the played fraction so others can seek to it. Frame
        /// 300 of 1200 is sent as "0.25".
        /// </summary>
        public void WsPause()
        {
            univideoPlayer.Pause();
            WsChangeInfo msg = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "wsvideoPauseFrame",
                secname = (univideoPlayer.frame / (float)univideoPlayer.frameCount).ToString(),
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), msg, 0f);
        }
        /// <summary>
        /// Steps back 1% of the video's length, clamped at 0: a fraction of 0.005 becomes 0.
        /// </summary>
        public void WsBack1()
        {
            SendWsFrame(Mathf.Clamp(univideoPlayer.frame / (float)univideoPlayer.frameCount - 0.01f, 0, 1));
        }
        /// <summary>
        /// Steps back 5% of the video's length, clamped at 0, so 0.03 becomes 0.
        /// </summary>
        public void WsBack2()
        {
            SendWsFrame(Mathf.Clamp(univideoPlayer.frame / (float)univideoPlayer.frameCount - 0.05f, 0, 1));
        }
        /// <summary>
        /// Steps forward 1% of the video's length, clamped at 1, so 0.995 becomes 1.
        /// </summary>
        public void WsForward1()
        {
            SendWsFrame(Mathf.Clamp(univideoPlayer.frame / (float)univideoPlayer.frameCount + 0.01f, 0, 1));
        }
        /// <summary>
        /// Steps forward 5% of the video's length, clamped at 1.
        /// </summary>
        public void WsForward2()
        {
            SendWsFrame(Mathf.Clamp(univideoPlayer.frame / (float)univideoPlayer.frameCount + 0.05f, 0, 1));
        }
        /// <summary>
        /// Sends the volume as a percentage string, which RecieveChangeObj parses and divides by
        /// 100.
        /// </summary>
        private void SendWsvol(string vol)
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "wsvideoVolume",
                secname = vol,
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        /// <summary>
        /// Raises lastvol by 5 within 10..100, so 90 becomes 95, then 100, then stays at 100. The
        /// bars and the player update only when the order returns.
        /// </summary>
        public void WsVolup()
        {
            float vol = Mathf.Clamp(lastvol + 5, 10, 100);
            lastvol = vol;
            SendWsvol(vol.ToString());
        }
        /// <summary>
        /// Lowers lastvol by 5 with a floor of 10, so 12 becomes 10 and 10 stays 10.
        /// </summary>
        public void WsVoldown()
        {
            float vol = Mathf.Clamp(lastvol - 5, 10, 100);
            lastvol = vol;
            SendWsvol(vol.ToString());
        }
        /// <summary>
        /// Sends the unmute order; the player volume changes only when RecieveChangeObj handles it.
        /// </summary>
        public void WsVolon()
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "wsvideoVolon",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        /// <summary>
        /// Sends the mute order, which RecieveChangeObj turns into near-silence plus a mic reset.
        /// </summary>
        public void WsVoloff()
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "wsvideoVoloff",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        /// <summary>
        /// Sends the order that RecieveChangeObj maps to ResetMic.
        /// </summary>
        public void WsResetSpeakerandMic()
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "WsResetSpeakerandMic",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        /// <summary>
        /// Sends the order that RecieveChangeObj maps to MultMickTemp.
        /// </summary>
        public void WsMultSpeakerandMic()
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "WsMultSpeakerandMic",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        /// <summary>
        /// Sends the loop-on order, which sets isloop and, when there is a player, its isLooping
        /// flag.
        /// </summary>
        public void WsSetVideoLoop()
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "WsSetVideoLoop",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        /// <summary>
        /// Sends the loop-off order, which clears isloop and, when there is a player, its isLooping
        /// flag.
        /// </summary>
        public void WsSetVideoNoLoop()
        {
            WsChangeInfo info = new WsChangeInfo
            {
                id = mStaticThings.I.mAvatarID,
                name = "WsSetVideoNoLoop",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendOwnChange.ToString(), info, 0f);
        }
        #endregion
    }
}
