/*
 * Runs the big-screen streaming video panel. In Start it gathers its UI references from extra-data
 * slots, wires the buttons and subscribes to dispatcher messages. Playback uses a UMP
 * UniversalMediaPlayer when the scene prefix is "a", and otherwise an FfplayCommand added to the
 * same GameObject, so most methods branch on that prefix. Buttons do not change playback directly:
 * they send a WsChangeInfo order on RnameChagneObj, and playback, volume and mic change when
 * RecieveChangeObj handles an order. lastvol and stoptrigger are state shared by the volume
 * handlers, VideoStop and SetTexture.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using FfmpegUnity;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
namespace Main_UI
{
    public class VideoStreamControlPanel : HFGenerateBaseMsg
    {
        /// <summary>
        /// Set only in the "a" branch of Start; it stays null in other scenes, where FfplayCommand
        /// is used instead.
        /// </summary>
        private UMP.UniversalMediaPlayer univideoPlayer;
        /// <summary>
        /// Added as a component only in the non-"a" branch of Start; it stays null in "a" scenes.
        /// </summary>
        private FfplayCommand FfplayCommand;
        public RawImage screenimg;
        /// <summary>
        /// Start fills slot 0 here, and slots 0 and 1 of videoscrolls. ResetAllUI and InitVideoUI
        /// loop over every slot, so each slot must be filled before those run.
        /// </summary>
        public GameObject[] videocontrols = new GameObject[1];
        public Scrollbar[] videoscrolls = new Scrollbar[2];
        public Text[] videonames = new Text[1];
        public Scrollbar[] videovolume = new Scrollbar[1];

        /// <summary>
        /// Both textures come from this panel's ExtralDataObjs in Start. The loading texture is
        /// shown while a stream is being opened.
        /// </summary>
        public Texture2D videoimgBlack;
        public Texture2D videoimgLoading;

        public GameObject BT_volon, BT_voloff, BT_gmeon, BT_gmeoff;

        /// <summary>
        /// Volume on a 0–100 scale. UMP Volume takes it as is, while AudioSource.volume gets
        /// lastvol / 100, so 90 becomes 0.9.
        /// </summary>
        float lastvol = 90;//音量值
        bool isloop = true;//是否循环播放

        Button VMinusButton,//减音量
            VAddButton,//加音量
            Stop,
            Play,
            Pause;
        Text VolumeText;
        GameObject player;
        /// <summary>
        /// Handle from timerManager.doOnce for the ffplay open timeout. It is cleared before a new
        /// timeout is scheduled and when init completes.
        /// </summary>
        object DelayTime;

        /// <summary>
        /// Callback that InitUniPlayer calls synchronously once the new path has been set.
        /// </summary>
        public delegate void UniplayerInitDone();

        public override void Init()
        {
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
            // The screen and videoscrolls[1] come from GameManager's HFExtralData slots 2 and 3,
            // and the rest from this panel's own BaseMono slots. The indices must match the order
            // set up in those components.
            screenimg = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[2].Target.GetComponent<RawImage>();//屏幕
            videoimgBlack = BaseMono.ExtralDataObjs[0].Target as Texture2D;//默认图片--黑
            videoimgLoading = BaseMono.ExtralDataObjs[1].Target as Texture2D;//默认图片--加载
            
            videocontrols[0] = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[3].Target.gameObject;//视频播放器
            videoscrolls[0] = BaseMono.ExtralDatas[0].Target.GetComponent<Scrollbar>();//播放条-上
            videoscrolls[1] = GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[3].Target.GetComponent<Scrollbar>();//播放条-下
            videonames[0] = BaseMono.ExtralDatas[1].Target.GetComponent<Text>();//视频名称
            videovolume[0] = BaseMono.ExtralDatas[11].Target.GetComponent<Scrollbar>();//视频音量-上
            BT_volon = BaseMono.ExtralDatas[2].Target.gameObject;
            BT_voloff = BaseMono.ExtralDatas[3].Target.gameObject;
            BT_gmeon = BaseMono.ExtralDatas[4].Target.gameObject;
            BT_gmeoff = BaseMono.ExtralDatas[5].Target.gameObject;
            VMinusButton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            VAddButton = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            Stop = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            Play = BaseMono.ExtralDatas[9].Target.GetComponent<Button>();
            VolumeText = BaseMono.ExtralDatas[10].Target.GetComponent<Text>();
            

            // With the default lastvol of 90 and one slider, the slider size becomes 0.9 and the
            // text "90%".
            for (int i=0;i< videovolume.Length;i++)//初始化视频音量
            {
                videovolume[i].size = lastvol / 100;
                VolumeText.text = lastvol.ToString() + "%";
            }

            // Picks the playback backend once, at Start. Later handlers test the same prefix to
            // decide which player to touch.
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                univideoPlayer = VRStreamPlayerInstanceController.I.univideoPlayer;
                univideoPlayer.Volume = lastvol;
                univideoPlayer.Loop = isloop;

                // Frames go to SetTexture, a finished prepare goes to prepareCompleted with the
                // video size, and position updates move the scrollbars.
                univideoPlayer.EventManager.PlayerImageReadyListener += SetTexture;//视频接收事件
                univideoPlayer.EventManager.PlayerPreparedListener += prepareCompleted;
                univideoPlayer.EventManager.PlayerPositionChangedListener += VideoTimeChanged;//视频帧事件
            }
            else
            {
                // The ffmpeg path reuses the UMP player's GameObject. It adds a video texture
                // component, reuses an existing AudioSource or adds one, and hands both to a new
                // FfplayCommand.
                FfmpegPlayerVideoTexture videoTexture = VRStreamPlayerInstanceController.I.univideoPlayer.gameObject.AddComponent<FfmpegPlayerVideoTexture>();
                AudioSource ffaudioSource;
                if (!VRStreamPlayerInstanceController.I.univideoPlayer.gameObject.TryGetComponent<AudioSource>(out ffaudioSource))
                {
                    ffaudioSource = VRStreamPlayerInstanceController.I.univideoPlayer.gameObject.AddComponent<AudioSource>();
                }
                FfplayCommand = VRStreamPlayerInstanceController.I.univideoPlayer.gameObject.AddComponent<FfplayCommand>();
                FfplayCommand.VideoTexture = videoTexture;
                FfplayCommand.AudioSourceComponent = ffaudioSource;
                FfplayCommand.AudioSourceComponent.volume = lastvol / 100;
                FfplayCommand.Loop = isloop;
            }



            // Each toggle hides itself and shows its counterpart at once. The real volume or mic
            // change happens only when the sent order is handled in RecieveChangeObj.
            BT_volon.GetComponent<Button>().onClick.AddListener(() => { WsVolon(); BT_volon.SetActive(false); BT_voloff.SetActive(true); });
            BT_voloff.GetComponent<Button>().onClick.AddListener(() => { WsVoloff(); BT_volon.SetActive(true); BT_voloff.SetActive(false); });
            BT_gmeon.GetComponent<Button>().onClick.AddListener(() => { WsResetSpeakerandMic(); BT_gmeon.SetActive(false); BT_gmeoff.SetActive(true); });
            BT_gmeoff.GetComponent<Button>().onClick.AddListener(() => { WsMultSpeakerandMic(); BT_gmeon.SetActive(true); BT_gmeoff.SetActive(false); });

            VMinusButton.onClick.AddListener(WsVoldown);
            VAddButton.onClick.AddListener(WsVolup);
            Stop.onClick.AddListener(WsStop);
            Play.onClick.AddListener(WsPlay);

            // Scene change, disconnect, SetDefaultBigScreenImage, preparing another video and
            // showing an image all end in VideoStop. An RTSP URL starts a stream.
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenPrepareVideo.ToString(), BigScreenPrepareVideo);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenRecieveRTSP.ToString(), BigScreenRecieveRTSP);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenShowImage.ToString(), BigScreenShowImage);
            MessageDispatcher.AddListener(WsMessageType.RecieveChangeObj.ToString(), RecieveChangeObj);
            MessageDispatcher.AddListener(VrDispMessageType.RoomDisConnected.ToString(), RoomDisConnected);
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
        /// <summary>
        /// 初始化播放器
        /// </summary>
        /// <param name="path"></param>
        void InitUniPlayer(string path, UniplayerInitDone done)
        {
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (univideoPlayer.IsPlaying)
                {
                    // VideoStop sets stoptrigger, so the loading texture shown next is sent as a
                    // BigScreenShowVideoFrame snapshot.
                    VideoStop(false);
                }
                SetTexture(videoimgLoading);
                univideoPlayer.Path = path;
                done();
            }
            else
            {
                if (FfplayCommand.IsRunning)
                {
                    VideoStop(false);
                }
                FfplayCommand.Dispose();
                FfplayCommand.InputPath = path;
                done();
            }

        }

        /// <summary>
        /// 场景变化时重置状态
        /// </summary>
        /// <param name="msg"></param>
        void SceneChanged(IMessage msg)
        {
            VideoStop();
        }
        /// <summary>
        /// 断开连接后重置状态
        /// </summary>
        /// <param name="msg"></param>
        void RoomDisConnected(IMessage msg)
        {
            VideoStop();
        }
        /// <summary>
        /// Calls MultMicTemp(false) only when the mic is on, then shows the gmeoff button.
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
        /// Unlike ResetMic, this calls MultMicTemp(true) without checking the mic state.
        /// </summary>
        void MultMickTemp()
        {
            GameManager.Instance.GMEController.MultMicTemp(true);
            BT_gmeon.SetActive(true);
            BT_gmeoff.SetActive(false);
        }

        /// <summary>
        /// Expects msg.Data to be a WsChangeInfo whose field a names the order. The mic orders are
        /// checked first, in their own chain, and the video orders are checked after them.
        /// </summary>
        void RecieveChangeObj(IMessage msg)
        {
            WsChangeInfo changeinfo = msg.Data as WsChangeInfo;
            if (changeinfo.a == VrObjWsMessageType.sWsResetSpeakerandMic.ToString())
            {
                ResetMic();
            }
            else if (changeinfo.a == VrObjWsMessageType.sWsMultSpeakerandMic.ToString())
            {
                MultMickTemp();
            }
            if (changeinfo.a == VrObjWsMessageType.swsvideoPlay.ToString())
            {
                // In "a" scenes, a play order that arrives before the player is ready only calls
                // Prepare. Playback starts on a later play order, once IsReady is true.
                if (mStaticThings.I.now_ScenePrefix == "a")
                {
                    if (univideoPlayer.IsReady == false)
                    {
                        univideoPlayer.Prepare();
                        return;
                    }
                    // The width is set as an aspect ratio; for example, 1920×1080 gives 1920 /
                    // 1080 ≈ 1.78.
                    GameManager.Instance.bigScreenController.SetBigscreenWidth((float)univideoPlayer.VideoWidth / (float)univideoPlayer.VideoHeight);
                    univideoPlayer.Play();
                    MultMickTemp();
                }
                else
                {
                    // In the ffmpeg path, a command not yet set to execute is initialised and the
                    // order ends there. Once a video texture exists, play sizes the screen, starts
                    // playback and shows the texture. Without a video texture, nothing happens.
                    if (FfplayCommand.ExecuteOnStart == false)
                    {
                        FfplayCommand.Init();
                        return;
                    }
                    if (FfplayCommand.VideoTexture.VideoTexture != null)
                    {
                        GameManager.Instance.bigScreenController.SetBigscreenWidth((float)FfplayCommand.RawVideoFrameSize.x / (float)FfplayCommand.RawVideoFrameSize.y);
                        FfplayCommand.Play();
                        prepareCompleted(FfplayCommand.VideoTexture.VideoTexture.width, FfplayCommand.VideoTexture.VideoTexture.height);
                        SetTexture(FfplayCommand.VideoTexture.VideoTexture);
                        MultMickTemp();
                    }
                }
            }
            else if (changeinfo.a == VrObjWsMessageType.swsvideoStop.ToString())
            {
                VideoStop();
            }
            else if (changeinfo.a == VrObjWsMessageType.swsvideoVolume.ToString())
            {
                // b holds the volume on the 0–100 scale, as sent by SendWsvol, for example "95".
                // It becomes the new lastvol, and the slider and text are updated to match.
                lastvol = float.Parse(changeinfo.b);
                Debug.Log("音量" + lastvol.ToString());
                if (mStaticThings.I.now_ScenePrefix == "a")
                {
                    univideoPlayer.Volume = lastvol;
                }
                else
                {
                    FfplayCommand.AudioSourceComponent.volume = lastvol/100;
                    Debug.Log("音量" + FfplayCommand.AudioSourceComponent.volume.ToString());
                }

                for (int i = 0; i < videovolume.Length; i++)//初始化视频音量
                {
                    videovolume[i].size = lastvol / 100;
                    VolumeText.text = lastvol.ToString() + "%";
                }
            }
            else if (changeinfo.a == VrObjWsMessageType.swsvideoVolon.ToString())
            {
                // Volume on restores lastvol. It also calls MultMickTemp, but only while something
                // is playing.
                BT_voloff.SetActive(true);
                BT_volon.SetActive(false);
                if (mStaticThings.I.now_ScenePrefix == "a")
                {
                    univideoPlayer.Volume = lastvol;
                    if (univideoPlayer.IsPlaying)
                    {
                        MultMickTemp();
                    }
                }
                else
                {
                    FfplayCommand.AudioSourceComponent.volume = lastvol / 100;
                    if (FfplayCommand.IsRunning)
                    {
                        MultMickTemp();
                    }
                }
            }
            else if (changeinfo.a == VrObjWsMessageType.swsvideoVoloff.ToString())
            {
                // Volume off drops the volume to 1 on the UMP scale, or 0.01 on the AudioSource;
                // it does not set zero. It then calls ResetMic.
                if (mStaticThings.I.now_ScenePrefix == "a")
                {
                    univideoPlayer.Volume = 1;
                }
                else
                {
                    FfplayCommand.AudioSourceComponent.volume = 1f / 100;
                }
                BT_voloff.SetActive(false);
                BT_volon.SetActive(true);
                ResetMic();
            }
        }

        /// <summary>
        /// A null texture is ignored. The first texture after a VideoStop is copied into a new
        /// Texture2D and sent as BigScreenShowVideoFrame, which also clears stoptrigger. Every
        /// other texture is sent as is with BigScreenShowVideo.
        /// </summary>
        public void SetTexture(Texture tex)
        {
            if (tex == null)
            {
                return;
            }

            screenimg.texture = tex;
            if (stoptrigger)//如果是停止加载的过程
            {
                Debug.Log("BigScreenShowVideoFrame");
                MessageDispatcher.SendMessage(this, VrDispMessageType.BigScreenShowVideoFrame.ToString(), TextureToTexture2D(tex), 0f);
                stoptrigger = false;
            }
            else
            {
                Debug.Log("BigScreenShowVideo");
                MessageDispatcher.SendMessage(this, VrDispMessageType.BigScreenShowVideo.ToString(), tex, 0f);
            }

        }

        /// <summary>
        /// Fills only id and a; b stays unset, so these orders carry no value.
        /// </summary>
        void SendWsOrder(string order)
        {
            WsChangeInfo chinfo = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = order
            };
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), chinfo, 0);
        }

        /// <summary>
        /// f is written directly as the scrollbar size, so it is expected in the 0–1 range.
        /// </summary>
        void VideoTimeChanged(float f)
        {
            for (int i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = f;
            }
        }

        /// <summary>
        /// A height of 0 makes the float division give infinity or NaN rather than throw.
        /// </summary>
        public void prepareCompleted(int w, int h)
        {
            GameManager.Instance.bigScreenController.SetBigscreenWidth((float)w / (float)h);
            GameManager.Instance.bigScreenController.UnloadScreenTextrue();
        }

        /// <summary>
        /// Set by VideoStop and cleared by the next SetTexture call.
        /// </summary>
        bool stoptrigger = false;
        /// <summary>
        /// The UI is reset before the null check, so stopping with no player still clears the
        /// screen. stoptrigger is set only when a player exists. On the ffmpeg path, Dispose is
        /// called only while the command is running.
        /// </summary>
        void VideoStop(bool resetloading = true)
        {
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                ResetAllUI();
                if (univideoPlayer == null)
                {
                    return;
                }
                stoptrigger = true;
                univideoPlayer.Stop();
            }
            else
            {
                ResetAllUI();
                if (FfplayCommand == null)
                {
                    return;
                }
                stoptrigger = true;
                if (FfplayCommand.IsRunning) { FfplayCommand.Dispose(); }
            }
        }

        /// <summary>
        /// Puts back the splash image, empties the names and scrollbars, hides the controls and
        /// calls ResetMic.
        /// </summary>
        void ResetAllUI()
        {
            for (int i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = 0;
            }
            for (int i = 0; i < videocontrols.Length; i++)
            {
                videocontrols[i].SetActive(false);
            }
            for (int i = 0; i < videonames.Length; i++)
            {
                videonames[i].text = "";
            }
            if (screenimg != null)
            {
                screenimg.texture = VRSetVersionController.I.splashrawimage;
            }
            ResetMic();
        }

        /// <summary>
        /// Opposite of ResetAllUI: it shows the stream name, zeroes the scrollbars, shows the
        /// controls and puts up the loading texture.
        /// </summary>
        void InitVideoUI(string name)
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



        #region   视频播放
        /// <summary>
        /// 接收视频地址
        /// </summary>
        /// <param name="msg"></param>
        void BigScreenRecieveRTSP(IMessage msg)
        {
            FrameWork.OneParamMsg.AutoAllocate((int)MsgEnum_ControlPanel.ChooseControlPanelShow, (int)ControlPanelType.StreamVideo);
            string vurl = (string)msg.Data;

            InitUniPlayer(vurl, () =>
            {
                if (mStaticThings.I.now_ScenePrefix == "a")
                {
                    GameManager.Instance.bigScreenController.UnloadScreenTextrue();
                    InitVideoUI(vurl.Substring(vurl.LastIndexOf('/') + 1));
                    univideoPlayer.Play();
                }   
                else
                {
                    GameManager.Instance.bigScreenController.UnloadScreenTextrue();
                    Debug.Log("打开页面" + vurl);
                    InitVideoUI(vurl.Substring(vurl.LastIndexOf('/') + 1));
                    // The previous texture is destroyed before Init, and earlier FfinitDone
                    // listeners are removed, so an old stream's texture and callbacks are not
                    // reused.
                    if (FfplayCommand.VideoTexture.VideoTexture != null)//如果有缓存 则先销毁之前的材质
                    {
                        UnityEngine.Object.DestroyImmediate(FfplayCommand.VideoTexture.VideoTexture);
                        Debug.Log("videoimgLoading");
                    }
                    SetTexture(videoimgLoading);
                    FfplayCommand.FfinitDone.RemoveAllListeners();
                    FfplayCommand.Init();
                    if (DelayTime != null)
                    {
                        GameManager.Instance.timerManager.clearTimer(DelayTime);
                    }
                    // If FfinitDone has not fired when the doOnce delay of 8000 runs out, the
                    // listeners are dropped and an error naming InputPath is logged.
                    DelayTime = GameManager.Instance.timerManager.doOnce(8000, () =>
                    {
                        FfplayCommand.FfinitDone.RemoveAllListeners();
                        GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("VRController_BigScreen", "BigScreenController_5"), FfplayCommand.InputPath), InfoColor.Red, 3);
                    });

                    // On init, the callback cancels the timeout, sizes the screen to the frame
                    // size, shows the video texture if one exists, and then plays.
                    FfplayCommand.FfinitDone.AddListener(() =>
                    {
                        if (DelayTime != null)
                        {
                            GameManager.Instance.timerManager.clearTimer(DelayTime);
                        }
                        if (FfplayCommand.VideoTexture.VideoTexture != null)
                        {
                            prepareCompleted(FfplayCommand.VideoTexture.VideoTexture.width, FfplayCommand.VideoTexture.VideoTexture.height);
                            Debug.Log("FfinitDone");
                            SetTexture(FfplayCommand.VideoTexture.VideoTexture);
                        }
                        FfplayCommand.Play();
                    });
                }
            
            });
        }

        /// <summary>
        /// Polls every frame while the VideoTexture component exists. Once its texture appears, it
        /// waits 0.2 s and then calls Initdone. After 3 s without a texture, it shows a white
        /// texture and logs an error. If the component is null, it ends without doing either.
        /// </summary>
        IEnumerator SetInitdone(FfplayCommand ffplayCommand, System.Action Initdone)
        {
            float start = Time.time;
            while (ffplayCommand.VideoTexture != null)
            {
                Debug.Log(ffplayCommand.VideoTexture.VideoTexture);
                if (ffplayCommand.VideoTexture.VideoTexture != null)
                {
                    yield return new WaitForSeconds(0.2f);
                    Initdone();
                    yield break;
                }
                if (Time.time - start > 3)
                {
                    SetTexture(Texture2D.whiteTexture);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_BigScreen", "BigScreenController_5"), InfoColor.Red, 3);
                    yield break;
                }
                //0.016秒间隔  或3秒超时
                yield return null;
            }
        }

        /// <summary>
        /// 从其他后台接收到新的信息清除视频资源
        /// </summary>
        /// <param name="rMessage"></param>
        private void SetDefault(IMessage rMessage)
        {
            VideoStop();
        }

        void BigScreenPrepareVideo(IMessage msg)
        {
            VideoStop();
        }

        void BigScreenShowImage(IMessage msg)
        {
            VideoStop();
        }
        #endregion
        #region//视频UI
        public void WsPlay()
        {
            SendWsOrder(VrObjWsMessageType.swsvideoPlay.ToString());
        }

        public void WsStop()
        {
            SendWsOrder(VrObjWsMessageType.swsvideoStop.ToString());
        }

        /// <summary>
        /// Sends the pause-frame order with FfplayCommand.CurrentTime as b.
        /// </summary>
        public void WsPause()
        {
            WsChangeInfo ChangeInfo = new WsChangeInfo();
            ChangeInfo.id = mStaticThings.I.mAvatarID;
            ChangeInfo.a = VrObjWsMessageType.swsvideoPauseFrame.ToString();
            ChangeInfo.b = FfplayCommand.CurrentTime.ToString();
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), ChangeInfo, 0);
        }

        void SendWsvol(string vol)
        {
            WsChangeInfo ChangeInfo = new WsChangeInfo();
            ChangeInfo.id = mStaticThings.I.mAvatarID;
            ChangeInfo.a = VrObjWsMessageType.swsvideoVolume.ToString();
            ChangeInfo.b = vol;
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), ChangeInfo, 0);
        }

        /// <summary>
        /// Steps by 5 within 10–100: 90 becomes 95, and 100 stays 100. lastvol is updated here, and
        /// again when the order comes back.
        /// </summary>
        public void WsVolup()
        {
            float newvol = Mathf.Clamp(lastvol + 5, 10, 100);
            lastvol = newvol;
            SendWsvol(newvol.ToString());
        }

        /// <summary>
        /// 15 becomes 10, and 10 stays 10, because the result is clamped at the minimum of 10.
        /// </summary>
        public void WsVoldown()
        {
            float newvol = Mathf.Clamp(lastvol - 5, 10, 100);
            lastvol = newvol;
            SendWsvol(newvol.ToString());
        }

        public void WsVolon()
        {
            WsChangeInfo ChangeInfo = new WsChangeInfo();
            ChangeInfo.id = mStaticThings.I.mAvatarID;
            ChangeInfo.a = VrObjWsMessageType.swsvideoVolon.ToString();
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), ChangeInfo, 0);
        }

        public void WsVoloff()
        {
            WsChangeInfo ChangeInfo = new WsChangeInfo();
            ChangeInfo.id = mStaticThings.I.mAvatarID;
            ChangeInfo.a = VrObjWsMessageType.swsvideoVoloff.ToString();
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), ChangeInfo, 0);
        }

        public void WsResetSpeakerandMic()
        {
            WsChangeInfo ChangeInfo = new WsChangeInfo();
            ChangeInfo.id = mStaticThings.I.mAvatarID;
            ChangeInfo.a = VrObjWsMessageType.sWsResetSpeakerandMic.ToString();
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), ChangeInfo, 0);
        }

        public void WsMultSpeakerandMic()
        {
            WsChangeInfo ChangeInfo = new WsChangeInfo();
            ChangeInfo.id = mStaticThings.I.mAvatarID;
            ChangeInfo.a = VrObjWsMessageType.sWsMultSpeakerandMic.ToString();
            MessageDispatcher.SendMessage(this, WsMessageType.RnameChagneObj.ToString(), ChangeInfo, 0);
        }

        /// <summary>
        /// Blits the texture into a temporary RenderTexture and reads the pixels back while that
        /// target is active. It then restores the previously active target and releases the
        /// temporary one. Each call returns a new Texture2D.
        /// </summary>
        private Texture2D TextureToTexture2D(Texture texture)
        {
            Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 32);
            Graphics.Blit(texture, renderTexture);

            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture2D.Apply();

            RenderTexture.active = currentRT;
            RenderTexture.ReleaseTemporary(renderTexture);
            return texture2D;
        }
        #endregion
    }
}
