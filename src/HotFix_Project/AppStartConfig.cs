/*
 * Sets up the hot-fix layer of the app at startup. Init removes device rigs that the active
 * publish device does not use. Start applies runtime settings and registers MessageDispatcher
 * listeners for entering and leaving rooms, scene loading, voice and big-screen events. The
 * listeners share private state (lastsceneid, isgcon, the big-screen flags and
 * AlreadyInitGMEonFirstConnect) so that voice is set up once per room connection and a screen
 * state received before a scene finishes loading can be applied again afterwards. Voice
 * sub-channels are joined through JoinRoomByExid, which reuses a token cached in
 * roomTokenDic/tokenTimeDic or fetches one in a coroutine that BreakRequestVoiceToken can cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELTAVIA;
using Agora.Rtc;
using com.ootii.Messages;
using CurvedUI;
using FfmpegUnity;
using FrameWork;
using LitJson;
using RootMotion.FinalIK;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UMP;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using UnityEngine.Video;
using UnityEngine.UI;
using Cloud_Render;

namespace HotFix_Project
{
    /// <summary>
    /// Other hot-fix code reaches the single instance through I, which is only set when Init runs
    /// and returns null before that.
    /// </summary>
    public class AppStartConfig : HFGenerateBase
    {
        /// <summary>
        /// Taken from BaseMono.ExtralDatas[7] near the end of Start, so it is null until Start has
        /// run.
        /// </summary>
        public GameObject ScreenWhiteBoad;
        private IRtcEngine agoraEngineIns;
        /// <summary>
        /// Wraps agoraEngineIns so that every assignment also goes to
        /// AgoraScreenShareControllerForPC.Instance.AgoraEngine. Assigning null in
        /// OnApplicationQuit therefore clears both references together.
        /// </summary>
        public IRtcEngine mRtcEngine
        {
            get
            {
                return agoraEngineIns;
            }
            set
            {
                agoraEngineIns = value;
                AgoraScreenShareControllerForPC.Instance.AgoraEngine = value;
            }
        }

        /// <summary>
        /// Assigned at the top of Init, before any other work, so callbacks started from Init can
        /// already use I.
        /// </summary>
        private static AppStartConfig instance;
        public static AppStartConfig I
        {
            get
            {
                return instance;
            }
        }

        private string chanel;
        private string screenid;
        private string appid;
        private string token;
        /// <summary>
        /// Turned on and off by the "gcon" and "gcoff" commands in the DisItemtoplist listener;
        /// Update shows the memory readout only while it is true.
        /// </summary>
        bool isgcon;
        private int scrennvol = 90;
        /// <summary>
        /// Id of the last scene whose assets finished loading. It is reset to "" on ExitRoom and
        /// set on ConnectWSRoom and SceneAssetLoadEnd. SendNewAvatarSelfToServer compares it with
        /// the linked scene to decide whether voice can start yet.
        /// </summary>
        private string lastsceneid = "";
        
        /// <summary>
        /// Set only when the connectWSAvatars data carries a non-empty BigScreenIsShow value. It
        /// tells SceneAssetLoadEnd to apply isNowScreenEnabled to the big screen again after the
        /// load.
        /// </summary>
        private bool IsNowSceneHasSeeting;
        private bool isNowScreenEnabled;
    
        /// <summary>
        /// Makes sure GMEController.InitGME runs at most once per room connection, even though
        /// SceneAssetLoadEnd, SendNewAvatarSelfToServer and ConnectWSRoomBySDK can all reach it. It
        /// is cleared again by ConnectWSchatFailed and ConnectWSRoom.
        /// </summary>
        public bool AlreadyInitGMEonFirstConnect;
        /// <summary>
        /// Holds the running token request started by JoinRoomByExid so that BreakRequestVoiceToken
        /// can stop it on GameManager.Instance, the object that started it.
        /// </summary>
        public Coroutine getVoiceTokenCorou;
        /// <summary>
        /// Runs before Start. It keeps the rig of the current device, except that a voice-only
        /// publish keeps the Maincamera and Voice actors, and destroys the MainVRROOT of every
        /// other actor to free memory.
        /// </summary>
        public override void Init()
        {
            instance = this;
            
            // Non-voice branch: any actor whose name differs from nowDevice.name loses its root
            // object. Actors with a null actor or null MainVRROOT are skipped.
            if (VRPublishSettingController.I.PublishDeviceType != PublishVRDevice.voice)
            {
                for (int i = 0; i < CommonVRActorController.I.actors.Count; i++)
                {
                    if (CommonVRActorController.I.nowDevice.name != CommonVRActorController.I.actors[i].name)
                    {
                        if (CommonVRActorController.I.actors[i].actor != null)
                        {
                            if (CommonVRActorController.I.actors[i].actor.MainVRROOT != null)
                            {
                                UnityEngine.Object.Destroy(CommonVRActorController.I.actors[i].actor.MainVRROOT.gameObject);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < CommonVRActorController.I.actors.Count; i++)
                {
                    // In voice mode both Maincamera and Voice are kept whatever nowDevice is. The
                    // empty block stands for "keep this one".
                    if (CommonVRActorController.I.actors[i].name == CustomVRDevice.Maincamera || CommonVRActorController.I.actors[i].name == CustomVRDevice.Voice)
                    {
                       
                    }
                    else
                    {
                        if (CommonVRActorController.I.actors[i].actor != null)
                        {
                            if (CommonVRActorController.I.actors[i].actor.MainVRROOT != null)
                            {
                                UnityEngine.Object.Destroy(CommonVRActorController.I.actors[i].actor.MainVRROOT.gameObject);
                            }
                        }
                    }
                   
                }
            }
           
            // Runs after the Destroy calls so the assets used only by the destroyed rigs can be
            // released. Destroy takes effect at the end of the frame, so some assets may only be
            // released by a later unload.
            Resources.UnloadUnusedAssets();
            // Fills the references the destroyed rigs may have left null; see
            // CleanVRTipController.
            CleanVRTipController();
        }

        /// <summary>
        /// Creates an inactive object named "ctl" under VRTipController, placed far below the
        /// scene. It puts that object into every null left- and right-hand model slot and, when
        /// needed, into actors[1]'s MainVRROOT. This way code that reads these references finds an
        /// object instead of null. Each call makes a new "ctl" object, and Start calls this method
        /// again through timerManager.doOnce.
        /// </summary>
        void CleanVRTipController()
        {
            GameObject l_ctrl = new GameObject("ctl");
            l_ctrl.transform.parent = VRTipController.I.transform;
            l_ctrl.SetActive(false);
            // Keeps the object at y = -1000, far out of view; it is also inactive.
            l_ctrl.transform.position = new Vector3(0f, -1000f, 0f);
            for (int i = 0; i < VRTipController.I.leftHandModel.Length; i++)
            {
                if (VRTipController.I.leftHandModel[i] == null)
                {
                    VRTipController.I.leftHandModel[i] = l_ctrl;
                }
            }

            for (int i = 0; i < VRTipController.I.rightHandModel.Length; i++)
            {
                if (VRTipController.I.rightHandModel[i] == null)
                {
                    VRTipController.I.rightHandModel[i] = l_ctrl;
                }
            }

            // Indexes actors[1] directly, so the actors list needs at least two entries. When that
            // root is missing, the filler object also gets a CharacterController, which is handed
            // to playceporterController.cc so the teleport code has a controller to drive.
            if (CommonVRActorController.I.actors[1].actor.MainVRROOT == null)
            {
                CommonVRActorController.I.actors[1].actor.MainVRROOT = l_ctrl.transform;
                GameManager.Instance.playceporterController.cc = l_ctrl.AddComponent<CharacterController>();
            }
        }

        /// <summary>
        /// Loads the scene named "Loading" asynchronously. It is started on mStaticThings.I by the
        /// MenuConnectWSRoom and ConnectWSRoomBySDK listeners when a linked scene has to be loaded.
        /// </summary>
        IEnumerator IE_GotoLoadingScene()
        {
            yield return SceneManager.LoadSceneAsync("Loading");
        }

        /// <summary>
        /// Listener for AgoradisconnectedChanel. It shows a disconnect warning only when the mic
        /// button is enabled, the socket is offline and the room server is not the local loopback
        /// host.
        /// </summary>
        private void GMEdisconnected(IMessage msg)
        {
            
            if (!GUIManager.Instance.bDisableMicBtn)
            {
                if (!GameDataManager.socketIOData.isonline)
                {
                    if (!mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1"))
                    {
                        GameManager.Instance.infoController.InfoLog(
                            LanguageDataBase.GetLanguageString("UIController", "LoginUIController_5"),
                            InfoColor.red, 2);
                    }
                }
            }
            
            // kickouttrigger works as a one-shot flag: the kick-out notice is shown once and the
            // flag is reset, so later disconnects do not repeat it.
            if (GameManager.Instance.userLoginController.kickouttrigger == true)
            {
                GameManager.Instance.infoController.InfoLog(
                    LanguageDataBase.GetLanguageString("UIController", "LoginUIController_6"),
                    InfoColor.serveralert, 4);
                GameManager.Instance.userLoginController.kickouttrigger = false;
            }
        }

        /// <summary>
        /// Listener for AgoraconnectedChanel. Nothing is shown while the mic button is disabled.
        /// Otherwise one of four green notices is picked from two conditions: whether a sub-room
        /// ExID is set and whether nowRoomEnable3dSound equals 1.
        /// </summary>
        private void GMEconnected(IMessage msg)
        {
            
            if (GUIManager.Instance.bDisableMicBtn)
            {
                return;
            }
            // An empty nowRoomGMEroomExID means the base voice room. A non-empty one means a
            // sub-area joined through JoinRoomByExid.
            if (mStaticThings.I.nowRoomGMEroomExID == "")
            {
                if (mStaticThings.I.nowRoomEnable3dSound != 1)
                {
                    GameManager.Instance.infoController.InfoLog(
                        LanguageDataBase.GetLanguageString("UIController", "LoginUIController_4"), InfoColor.green, 2);
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(
                        LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_8"),
                        InfoColor.green, 2);
                }
            }
            else
            {
                if (mStaticThings.I.nowRoomEnable3dSound != 1)
                {
                    GameManager.Instance.infoController.InfoLog(
                        LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_6"),
                        InfoColor.green, 2);
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(
                        LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_7"),
                        InfoColor.green, 2);
                }
            }
        }
        
        /// <summary>
        /// Fixes the avatar network send rates and timers for this app, and switches the on-screen
        /// jump button and every joystick under ScreenGamepad to FixedUpdate. With
        /// Time.fixedDeltaTime set to 0.01 in Start, they then run about 100 times per second.
        /// </summary>
        void SetAvatarSetting()
        {
            GameManager.Instance.ovrAvatarWSSender.nowframesend = 5f;
            GameManager.Instance.ovrAvatarWSSender.nowphoneframesend = 5;
            GameManager.Instance.ovrAvatarWSSender.phoneframe = 100;
            GameManager.Instance.ovrAvatarWSSender.drawframe = 2.5f;
            
            CommonVREventController.I.IsmountEnabled = true;
            // A very long mount wait.
            GameManager.Instance.userLoginController.moutwaittime = 200000f;
            GameManager.Instance.sendavatarWaitTime = 2f;
            GameManager.Instance.avatarManager.SetAvatarManagerTimer(5, 60);
            SelfEyeCameraController.I.jumpmanager.GetComponent<ETCButton>().useFixedUpdate = true;
            
            foreach (var etc in SelfEyeCameraController.I.ScreenGamepad.GetComponentsInChildren<ETCJoystick>())
            {
                etc.useFixedUpdate = true;
            }
        }
        
        /// <summary>
        /// Turns off the linked-scene-first check at startup. The ConnectWSRoom listener turns it
        /// back on when moving to a new channel.
        /// </summary>
        void SetSceneLoadingSetting()
        {
            GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = false;
        }

        /// <summary>
        /// Keeps the screen awake while in a room. It is called again on avatar connect, on scene
        /// load end and on SendNewAvatarSelfToServer, because ExitRoom hands control back to the
        /// system setting.
        /// </summary>
        void SetSseepTimeOutNeverSleep()
        {
            Screen.sleepTimeout = 0;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        
        /// <summary>
        /// Returns sleep control to the OS setting; used by the ExitRoom listener.
        /// </summary>
        void SetSleepTimeOutsystem()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// Hides the big screen and clears its texture so the next room does not show the last
        /// frame; used by ExitRoom.
        /// </summary>
        void SetDefaultScreenTexture()
        {
            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(false);
            GameManager.Instance.bigScreenController.screenimg.texture = null;
        }
        
        /// <summary>
        /// Applies global settings and registers every listener this class depends on. The
        /// listeners only fire after this method has run, so messages sent before Start are not
        /// handled here. The order matters in a few places: ScreenWhiteBoad is set before the
        /// sub-controllers' ScriptStart calls, and SetDeviceInfo runs last.
        /// </summary>
        public override void Start()
        {
            // Post-processing is enabled only on non-VR builds.
            if (!mStaticThings.I.isVRApp)
            {
                mStaticThings.I.Maincamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
            }
            
            SetAvatarSetting();
            SetSceneLoadingSetting();
            SetSseepTimeOutNeverSleep();
           
            // App names containing "test" or "dev" get a LogHandler built with true. Any other
            // name gets false.
            bool IsInLogTestApp = false;
            
            if (VRSetVersionController.I.appnameset.Contains("test") ||
                VRSetVersionController.I.appnameset.Contains("dev"))
                IsInLogTestApp = true;
            GeneralTools.SetUnityLogHandler(new LogHandler(IsInLogTestApp));
            if (mStaticThings.I.ismobile && (!mStaticThings.I.isVRApp))
                GameManager.Instance.qualitySettingController.SetQuality(1);
            // Runs the filler-object pass again after a delay, so rig references that became null
            // after Init also get the "ctl" object.
            GameManager.Instance.timerManager.doOnce(1000, CleanVRTipController);
            Application.runInBackground = true;
            Time.fixedDeltaTime = 0.01f;
            mStaticThings.I.adminlaseronly = true;
            mStaticThings.I.MaxDisOfHideNamePanel = 10f;
            // Clears both token caches so tokens from the previous server are not reused. It then
            // appends the scene prefix to the shared urltokenfix query string, once only: the
            // Contains check stops a second append. Note that the check matches "prefix" anywhere
            // in the string.
            MessageDispatcher.AddListener(VrDispMessageType.AddAvatarSelfInOvrRender.ToString(), msg =>
            {
                
                roomTokenDic.Clear();
                tokenTimeDic.Clear();
                if (!mStaticThings.urltokenfix.Contains("prefix"))
                {
                    mStaticThings.urltokenfix += "&prefix=" + mStaticThings.I.now_ScenePrefix;
                }
            });
            // Handles text commands. "gcon"/"gcoff" toggle the memory readout, "logout" leaves the
            // room, "fullscreenon"/"fullscreenoff" switch window mode on desktop only, and
            // "logsave" writes logs. Any other command is ignored.
            MessageDispatcher.AddListener(VrDispMessageType.DisItemtoplist.ToString(), msg =>
            {
                string command = (string) msg.Data;
                if (command == "gcon")
                {
                    isgcon = true;
                }
                else if (command == "gcoff")
                {
                    isgcon = false;
                }
                else if (command == "logout")
                {
                    GUIManager.Instance.ExitRoom();
                    GameManager.Instance.avatarManager.ClearAvatars();
                }
                else if (command == "fullscreenon")
                {
                    if (!mStaticThings.I.ismobile)
                    {
                        // Finds the fullscreen controller by a fixed path two parents above the
                        // eye camera. If the hierarchy changes, Find returns null and this line
                        // throws.
                        SelfEyeCameraController.I.transform.parent.parent.Find("PC/FullScreenController").GetComponent<PCFullScreenController>()
                            .ToFullScreen();
                    }
                }
                else if (command == "fullscreenoff")
                {
                    if (!mStaticThings.I.ismobile)
                    {
                        SelfEyeCameraController.I.transform.parent.parent.Find("PC/FullScreenController").GetComponent<PCFullScreenController>()
                            .ToWindowScreen();
                    }
                }
                else if (command == "logsave")
                {
                    // Saves logs only when an object named "Reporter" with a Reporter component
                    // exists. The debug log line is written either way.
                    GameObject reporterObject = GameObject.Find("Reporter");
                    if (reporterObject != null)
                    {
                        Reporter reporter = reporterObject.GetComponent<Reporter>();
                        if (reporter != null)
                        {
                            reporter.SaveLogsToDevice();
                        }
                    }

                    Debug.Log("命令保存");
                    if (!mStaticThings.I.ismobile)
                    {
                        // On desktop, opens the persistent data folder in the OS file browser
                        // after a short timer, so the user can find the saved log files.
                        GameManager.Instance.timerManager.doOnce(2, () =>
                        {
                            System.Diagnostics.Process.Start(Application.persistentDataPath);
                        });
                    }
                }
            });

            // Both voice connection listeners are registered with the extra true argument that the
            // dispatcher provides.
            MessageDispatcher.AddListener(VrDispMessageType.AgoraconnectedChanel.ToString(), GMEconnected,true);
            MessageDispatcher.AddListener(VrDispMessageType.AgoradisconnectedChanel.ToString(), GMEdisconnected,true);
            // The big screen starts without a collider, so it cannot be grabbed until
            // grabbigscreencon sends true.
            GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = false;//pc
            MessageDispatcher.AddListener(VrDispMessageType.grabbigscreencon.ToString(), msg =>
            {
                if ((bool) msg.Data)
                {
                    GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = true;
                }
                else
                {
                    GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = false;
                }
            });
            // On phones (not VR), the curved big-screen canvas neither takes input nor blocks
            // raycasts, so touches pass through to the scene.
            if (mStaticThings.I.ismobile && (!mStaticThings.I.isVRApp))
            {
                GameManager.Instance.bigScreenController.BigscreenCanvas.GetComponent<CurvedUISettings>()
                    .Interactable = false;
                GameManager.Instance.bigScreenController.BigscreenCanvas.GetComponent<CurvedUISettings>()
                    .BlocksRaycasts = false;
            }

            // Full room exit. It clears the scene and voice state and locks scene loading. It
            // removes avatars, closes the room socket, stops scene downloads and then loads the
            // start scene. After that it restores the mic, the broadcaster role, sleep, teleport,
            // the screen and the frame rate, and finally cancels any pending token request.
            MessageDispatcher.AddListener(VrDispMessageType.ExitRoom.ToString(), msg =>
            {
                lastsceneid = "";
                CommonVREventController.I.nowpose = 2002;
                
                // Stays locked until MenuConnectWSRoom or ConnectWSRoom sets it back to false.
                DllMain.LoadsceneLocked = true;
                GameManager.Instance.avatarManager.ClearAvatars();
                GameManager.Instance.userLoginController.DisConnectWSRoom();
                GameManager.Instance.sceneAssetManager.StopDownloadScene();
                GameManager.Instance.sceneAssetManager.StopLoading();
                MessageDispatcher.SendMessage("", VrDispMessageType.checkVoteRoomSkin.ToString(), true, 0f);
                GameManager.Instance.sceneLoader.LoadStartScene();
                GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = false;//pc
                GameManager.Instance.GMEController.SetMICEnabled(true);
                // The engine may not exist yet. When it does, the client role is set back to
                // broadcaster so the next room starts with the mic able to publish.
                if (mRtcEngine != null)
                {
                    if (AgoraVoiceController.nowroleType != CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                    {
                        mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                    }
                }

                SetSleepTimeOutsystem();
                GameManager.Instance.playceporterController.EnablePlacePort(true);
                SetDefaultScreenTexture();
                GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
                BreakRequestVoiceToken();
            });

            // After a failed scene load: when online, leaves the room (unless publishing to an
            // ARServer network) and clears avatars; when offline, goes back to the start scene.
            MessageDispatcher.AddListener("VRLoadSceneFaild", msg =>
            {
                CommonVREventController.I.nowpose = 2002;
                if (GameDataManager.socketIOData.isonline)
                {
                    if (VRPublishSettingController.I != null)
                    {
                        if (VRPublishSettingController.I.publishNetworkState != NetworkState.ARServer)
                        {
                            GUIManager.Instance.ExitRoom();
                        }
                    }

                    GameManager.Instance.avatarManager.ClearAvatars();
                }
                else
                {
                    GameManager.Instance.sceneLoader.LoadStartScene();
                }
            });
            
            // Runs after a scene's assets finish loading. It records the scene, starts or resets
            // voice depending on the link and auth state, and applies again any big-screen state
            // received while the load was running.
            MessageDispatcher.AddListener("SceneAssetLoadEnd", msg =>
            {
                lastsceneid = mStaticThings.I.mScene.scene;
                Debug.Log("SceneAssetLoadEnd, "+ GameManager.Instance.ConnectSpaceVoice+", scene:" +mStaticThings.I.nowRoomLinkScene.scene+" ,auth:"+GameManager.Instance.isAuthFaild);
                // Voice is handled only when space voice is wanted, authentication did not fail
                // and the server is not the local loopback host.
                if (GameManager.Instance.ConnectSpaceVoice && !GameManager.Instance.isAuthFaild&& (!mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1")))
                {
                    if (mStaticThings.I.nowRoomLinkScene != null && !String.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                    {
                        Debug.Log("SceneAssetLoadEnd Init Voice");
                        // With a linked scene, voice starts through InitGME after a timer delay;
                        // InitGME resets the sub-room and respects AlreadyInitGMEonFirstConnect.
                        GameManager.Instance.timerManager.doOnce(400,InitGME);
                        
                    }
                    else
                    {
                        
                        // Without a linked scene, a leftover sub-room ExID is cleared and the base
                        // room is entered again, unless assets were loaded from the SDK. The mic
                        // is also turned off if it was on.
                        if (mStaticThings.I.nowRoomGMEroomExID != "" && !GameDataManager.LoadAssetsData.LoadFromeSDK)
                        {
                            mStaticThings.I.nowRoomGMEroomExID = "";
                            AgoraVoiceController.lastGMERoomExId = "";
                            GameManager.Instance.GMEController.ReEnterRoom("");
                        }

                        if (GameManager.Instance.GMEController.isMicon == true)
                        {
                            GameManager.Instance.GMEController.MultMicTemp(false);
                        }
                    }
                }
                else
                {
                    // Offline rooms on the loopback server only set up the whiteboard screen
                    // share, and only when the room settings carry vr_screenshare.
                    if (mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1"))
                    {
                        Debug.Log("SceneAssetLoadEnd,  offline Chanel InitWhiteScreen");
                        if (mStaticThings.I.nowRoomSettings.ContainsKey("vr_screenshare"))
                        {
                            AgoraShareController.InitWhiteScreen(mStaticThings.I.nowRoomSettings["vr_screenshare"], true);
                        }
                    }
                }

                // Waits 0.2 s in IEWaitSetScreenEnabled before applying the saved state, so it is
                // set on the freshly loaded screen and is not overwritten during the load.
                if (IsNowSceneHasSeeting)
                {
                    BaseMono.StartCoroutine(IEWaitSetScreenEnabled(isNowScreenEnabled));
                }
                SetSseepTimeOutNeverSleep();
            });
            // Remembers the latest big-screen state from the server so SceneAssetLoadEnd can apply
            // it again. It does not change IsNowSceneHasSeeting.
            MessageDispatcher.AddListener(WsMessageType.wsshowBigscreen.ToString(), msg =>
            {
                WsBigScreen bigScreen = msg.Data as WsBigScreen;
                isNowScreenEnabled = bigScreen.enabled;
                Debug.Log("Recieve BigScreen :" + bigScreen.enabled);
            });
            // When avatars connect: clears the reconnect flag, connects chat unless auth failed,
            // and reads BigScreenIsShow from chdata. Only "1" shows the screen, any other
            // non-empty value hides it, and a missing, null or empty value leaves the screen alone
            // and IsNowSceneHasSeeting false.
            MessageDispatcher.AddListener(VrDispMessageType.connectWSAvatars.ToString(), msg =>
            {
                GameDataManager.socketIOData.isReconect = false;
                if (!GameManager.Instance.isAuthFaild)
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.ConnectWSchat.ToString(),
                                                  mStaticThings.I.nowRoomServerUrl, 0f);
                }
                
                SetSseepTimeOutNeverSleep();
                ConnectAvatars ca = msg.Data as ConnectAvatars;
                IsNowSceneHasSeeting = false;
                if (ca.chdata != null)
                {
                    if (ca.chdata.ContainsKey("BigScreenIsShow"))
                    {
                        if (ca.chdata["BigScreenIsShow"] != null)
                        {
                            if (ca.chdata["BigScreenIsShow"] != "")
                            {
                                bool isShow = ca.chdata["BigScreenIsShow"] == "1";
                                GameManager.Instance.bigScreenController.ScreenRoot.SetActive(isShow);
                                IsNowSceneHasSeeting = true;
                                isNowScreenEnabled = isShow;
                            }
                        }
                    }
                }
                
            });

            
            // Starts voice the first time our avatar is sent. With no linked scene it starts at
            // once. With a linked scene it starts only if lastsceneid already equals that scene,
            // meaning its load has finished. Otherwise the InitGME scheduled by SceneAssetLoadEnd
            // covers it.
            MessageDispatcher.AddListener("SendNewAvatarSelfToServer", msg =>
            {
                if (mStaticThings.I.nowRoomLinkScene ==null || String.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                {
                    if (!AlreadyInitGMEonFirstConnect)
                    {
                        AlreadyInitGMEonFirstConnect = true;
                        GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID,
                                                                   mStaticThings.I.nowRoomGMEroomID +
                                                                   mStaticThings.I.nowRoomGMEroomExID,
                                                                   mStaticThings.I.nowRoomGMEappKey,
                                                                   mStaticThings.I.nowRoomGMETxtEnabled);
                    }
                }
                else
                {
                    if (mStaticThings.I.nowRoomLinkScene.scene != null &&
                        !String.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                    {
                        if (lastsceneid == mStaticThings.I.nowRoomLinkScene.scene)
                        {
                            if (!AlreadyInitGMEonFirstConnect)
                            {
                                AlreadyInitGMEonFirstConnect = true;
                                GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
                            }
                        }
                    }
                }
                SetSseepTimeOutNeverSleep();
            });
            // A failed chat connection clears the flag so the next successful connect can set up
            // voice again.
            MessageDispatcher.AddListener(VrDispMessageType.ConnectWSchatFailed.ToString(), msg =>
            {

                AlreadyInitGMEonFirstConnect = false;
            });
            // Caches the room app key as the token for the base voice room, keyed by appID +
            // roomID with an empty ExID. AddRoomVoiceToken ignores an empty key or the literal
            // "null".
            MessageDispatcher.AddListener("ConnectWSRoomByMenu", msg =>
            {
                Debug.Log("xxx ConnectWSRoomByMenu voice id = "+mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID);
                AddRoomVoiceToken(mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID,mStaticThings.I.nowRoomGMEappKey);
            });

            // Entering a room from the menu unlocks scene loading and resets the mic to enabled
            // and muted. It switches to the Loading scene only when a linked scene id is set.
            MessageDispatcher.AddListener("MenuConnectWSRoom", msg =>
            {
                DllMain.LoadsceneLocked = false;
                CommonVREventController.I.nowpose = 2002;
                
                GameManager.Instance.GMEController.MicEnabled = false;
                GameManager.Instance.GMEController.SetMICEnabled(true);
                GameManager.Instance.GMEController.MultMic(true);
                GameManager.Instance.GMEController.isMicon = false;
                Debug.Log("MenuConnectWSRoom : " + mStaticThings.I.nowRoomLinkScene?.scene + " " +
                          string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene?.scene));
                if (mStaticThings.I.nowRoomLinkScene != null)
                {
                    if (!string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                    {
                        mStaticThings.I.nowSceneLoadIcon = null;
                        mStaticThings.I.nowSceneLoadName = "";
                        mStaticThings.I.StartCoroutine(IE_GotoLoadingScene());
                    }
                }
            });
            MessageDispatcher.AddListener("MenuConnectWSRoomFaild", msg =>
            {
                GUIManager.Instance.ExitRoom();
                GameManager.Instance.avatarManager.ClearAvatars();
            });
            MessageDispatcher.AddListener("ConnectNewChannelFaild", msg =>
            {
                GUIManager.Instance.ExitRoom();
                GameManager.Instance.avatarManager.ClearAvatars();
            });

            // Same token caching as ConnectWSRoomByMenu. It also loads the linked scene only when
            // it differs from the current one, asks for "cadmin" permission and sends message 809.
            MessageDispatcher.AddListener("ConnectWSRoomBySDK", msg =>
            {
                Debug.Log("xxx ConnectWSRoomBySDK voice id = "+mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID);
                AddRoomVoiceToken(mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID,mStaticThings.I.nowRoomGMEappKey);
                if (mStaticThings.I.nowRoomLinkScene != null)
                {
                    if (!string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                    {
                        if (mStaticThings.I.nowRoomLinkScene.scene != mStaticThings.I.mScene.scene)
                        {
                            mStaticThings.I.nowSceneLoadIcon = null;
                            mStaticThings.I.nowSceneLoadName = "";
                            mStaticThings.I.StartCoroutine(IE_GotoLoadingScene());
                        }
                    }
                }
                CommonVREventController.I.nowpose = 2002;
                MessageDispatcher.SendMessage("",VrDispMessageType.GetRoomPermision.ToString(),"cadmin",0);
                OneParamMsg.AutoAllocate(809, true);
                // On the local loopback server no scene-load voice path runs, so voice is set up
                // here directly with the sub-room cleared. The whiteboard is also set up when
                // vr_screenshare is present.
                if (mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1"))
                {
                    if (mStaticThings.I.nowRoomSettings.ContainsKey("vr_screenshare"))
                    {
                        Debug.Log("ConnectWSRoomBySDK InitWhiteScreen");
                        AgoraShareController.InitWhiteScreen(mStaticThings.I.nowRoomSettings["vr_screenshare"], true);
                    }
                    mStaticThings.I.nowRoomGMEroomExID = "";
                    AgoraVoiceController.lastGMERoomExId = "";
                    GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID,
                                                               mStaticThings.I.nowRoomGMEroomID +
                                                               mStaticThings.I.nowRoomGMEroomExID,
                                                               mStaticThings.I.nowRoomGMEappKey,
                                                               mStaticThings.I.nowRoomGMETxtEnabled);
                }


            });
            
            // Switching to another channel: unlocks loading, marks the current scene as the last
            // loaded one, sends message 810, and resets avatars, online state and the mic. It
            // leaves the current voice room, restores the broadcaster role, clears the voice-init
            // flag and then connects to the new room and voice ids.
            MessageDispatcher.AddListener(VrDispMessageType.ConnectWSRoom.ToString(), msg =>
            {
                DllMain.LoadsceneLocked = false;
                lastsceneid = mStaticThings.I.mScene.scene;
                OneParamMsg.AutoAllocate(810, true);
                GameManager.Instance.avatarManager.ClearAvatars();
                GameDataManager.socketIOData.isonline = false;
                mStaticThings.I.WsAvatarIsReady = false;
                GameManager.Instance.GMEController.MicEnabled = false;
                GameManager.Instance.GMEController.SetMICEnabled(true);
                GameManager.Instance.GMEController.MultMic(true);
                
                // Leaves the old voice room before the new channel connects. Clearing
                // AlreadyInitGMEonFirstConnect below then lets the next connect set up voice
                // again.
                GameManager.Instance.GMEController.ExitRoom();
                
                if (mRtcEngine != null)
                {
                    if (AgoraVoiceController.nowroleType != CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                    {
                        mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                    }
                }
                
				AlreadyInitGMEonFirstConnect = false;
                VRRootChanelRoom vrchanelData = msg.Data as VRRootChanelRoom;
                // msg.Data must be a VRRootChanelRoom. Any other type makes the cast null and this
                // line throws.
                GameManager.Instance.userLoginController.ConnectNewChanel(vrchanelData.roomid,vrchanelData.voiceid);
                 
                // Turns the linked-scene-first check back on for the new channel; it was turned
                // off at startup.
                GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = true;
                BreakRequestVoiceToken();
            });
            // Outside VR, every collider on the main UI canvas and its children is turned off.
            if (!mStaticThings.I.isVRApp)
            {
                GUIManager.Instance.UICanvasMain.GetComponent<Collider>().enabled = false;
                foreach (var item in GUIManager.Instance.UICanvasMain.GetComponentsInChildren<Collider>())
                {
                    item.enabled = false;
                }
            }
            // Cache time-outs for images and for other files.
            LocalFileCache.ImgTimeOutSetting = 60;
            LocalFileCache.FileTimeOutSetting = 600;
            // ExtralDatas[6] must hold a Button. Its click shows "QuitAPP" and quits the
            // application.
            BaseMono.ExtralDatas[6].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameManager.Instance.infoController.InfoLog("QuitAPP", InfoColor.white, 3);
                Application.Quit();
            });

            // A "swsvideoStop" state change first disposes any FfplayCommand on the stream player
            // and then stops the player itself. Both steps are skipped when there is no player.
            MessageDispatcher.AddListener(WsMessageType.statechanged.ToString(), msg =>
            {
                if ((msg.Data as WsChangeInfo).a == "swsvideoStop")
                {
                    if (VRStreamPlayerInstanceController.I.univideoPlayer != null && VRStreamPlayerInstanceController.I.univideoPlayer.gameObject.TryGetComponent<FfplayCommand>(out var command))
                    {
                        command.Dispose();
                    }

                    if (VRStreamPlayerInstanceController.I.univideoPlayer != null)
                    {
                        VRStreamPlayerInstanceController.I.univideoPlayer.Stop();
                    }
                }
            });

            // Opening a package or an avatar package clears caches and runs garbage collection
            // first, to free memory for the new content.
            MessageDispatcher.AddListener(VrDispMessageType.openpackage.ToString(), msg =>
            {
                GameManager.Instance.sceneLoader.CleanCachesAndGC();
            });
            
            MessageDispatcher.AddListener(VrDispMessageType.openAvatarpackage.ToString(), msg =>
            {
                GameManager.Instance.sceneLoader.CleanCachesAndGC();
            });
            
            // Taken before the whiteboard and voice controllers start, so they can already use it.
            ScreenWhiteBoad = BaseMono.ExtralDatas[7].Target.gameObject;
            AvatarShowAndHideController.ScriptStart();
            AgoraWhightBoardController.ScriptStart();
            AgoraBroadcastController.AddEventListener();
            AgoraVoiceController.ScriptStart();
            GMESecondController.ScriptStart();
            // A second connectWSAvatars listener that sets the avatar mesh limit. A
            // prefix-specific room setting wins over the general "maxmeshavatar", which wins over
            // built-in defaults (i 70, a 50 or 20 in VR, w 200, m 150, else 100). Example: prefix
            // "w" with maxmeshavatar_w = "120" gives 120.
            MessageDispatcher.AddListener(VrDispMessageType.connectWSAvatars.ToString(), msg =>
            {
                if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_a") && mStaticThings.I.now_ScenePrefix == "a")
                {
                    string settingText = mStaticThings.I.nowRoomSettings["maxmeshavatar_a"];
                    int maxMeshAvatars = 20;
                    // int.TryParse writes 0 to its output when parsing fails, so a non-numeric
                    // setting gives 0, not the 20 it was set to just before.
                    int.TryParse(settingText, out maxMeshAvatars);
                    // For prefix "a" in a VR app, the setting is parsed but the limit is always
                    // 20.
                    if (mStaticThings.I.isVRApp)
                    {
                        mStaticThings.I.MaxAvatarMeshNumber = 20;
                    }
                    else
                    {
                        mStaticThings.I.MaxAvatarMeshNumber = maxMeshAvatars;
                    }
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_w") && mStaticThings.I.now_ScenePrefix == "w")
                {
                    string settingText = mStaticThings.I.nowRoomSettings["maxmeshavatar_w"];
                    int maxMeshAvatars = 20;
                    int.TryParse(settingText, out maxMeshAvatars);
                    mStaticThings.I.MaxAvatarMeshNumber = maxMeshAvatars;
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_i") && mStaticThings.I.now_ScenePrefix == "i")
                {
                    string settingText = mStaticThings.I.nowRoomSettings["maxmeshavatar_i"];
                    int maxMeshAvatars = 20;
                    int.TryParse(settingText, out maxMeshAvatars);
                    mStaticThings.I.MaxAvatarMeshNumber = maxMeshAvatars;
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_m") && mStaticThings.I.now_ScenePrefix == "m")
                {
                    string settingText = mStaticThings.I.nowRoomSettings["maxmeshavatar_m"];
                    int maxMeshAvatars = 20;
                    int.TryParse(settingText, out maxMeshAvatars);
                    mStaticThings.I.MaxAvatarMeshNumber = maxMeshAvatars;
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar"))
                {
                    string settingText = mStaticThings.I.nowRoomSettings["maxmeshavatar"];
                    int maxMeshAvatars = 20;
                    int.TryParse(settingText, out maxMeshAvatars);
                    mStaticThings.I.MaxAvatarMeshNumber = maxMeshAvatars;
                }
                else
                {
                    if (mStaticThings.I.now_ScenePrefix == "i")
                    {
                        mStaticThings.I.MaxAvatarMeshNumber = 70;
                    }
                    else if(mStaticThings.I.now_ScenePrefix == "a")
                    {
                        if (mStaticThings.I.isVRApp)
                        {
                            mStaticThings.I.MaxAvatarMeshNumber = 20;
                        }
                        else
                        {
                            mStaticThings.I.MaxAvatarMeshNumber = 50;
                        }
                    }
                    else if (mStaticThings.I.now_ScenePrefix == "w")
                    {
                        mStaticThings.I.MaxAvatarMeshNumber = 200;
                    }
                    else if (mStaticThings.I.now_ScenePrefix == "m")
                    {
                        mStaticThings.I.MaxAvatarMeshNumber = 150;
                    }
                    else
                    {
                        mStaticThings.I.MaxAvatarMeshNumber = 100;
                    }
                }


                // For prefix "i", whichever value was chosen is passed through
                // GetMaxAvatarCountAccMemory, which returns the final limit.
                if (mStaticThings.I.now_ScenePrefix == "i")
                {
                    mStaticThings.I.MaxAvatarMeshNumber = AvatarManagerConfigController.GetMaxAvatarCountAccMemory(mStaticThings.I.MaxAvatarMeshNumber);
                }
            });
            // Re-initialises voice for the current backend: voice type "1" or "4" uses GME, "2"
            // uses Agora, and any other type does nothing.
            MessageDispatcher.AddListener("VRResetVoice", msg =>
            {
                if (mStaticThings.I.nowRoomVoiceType == "1" || mStaticThings.I.nowRoomVoiceType == "4")
                {
                    GME.I.ReInitGME();
                }
                else if (mStaticThings.I.nowRoomVoiceType == "2")
                {
                    AgoraVoiceController.ReinitAgora();
                }
            });
            VRFirstPersonGroundDetectController.I.SetETCSpeed = true;
            // This listener also reacts to VRLoadSceneFaild and always loads the start scene after
            // setting the pose.
            MessageDispatcher.AddListener("VRLoadSceneFaild", msg =>
            {
                CommonVREventController.I.nowpose = 2002;
                GameManager.Instance.sceneLoader.LoadStartScene();
            });
            
            MessageDispatcher.AddListener(VrDispMessageType.shownamepanel.ToString(), msg =>
            {
                mStaticThings.I.shownamepanel = (bool) msg.Data;
            });
            MessageDispatcher.AddListener(VrDispMessageType.showvol.ToString(), msg =>
            {
                mStaticThings.I.showvol=(bool)msg.Data;
            });
            
            // Slot 1 of movingmarklist is set while a temporary send rate is active;
            // SetBackAvatarWsSendFrame clears it and restores the normal rate. msg.Data must be a
            // float.
            MessageDispatcher.AddListener("ChangeAvatarWsSendFrame", msg =>
            {
                float frame = (float) msg.Data;
                mStaticThings.I.movingmarklist[1] = true;
                GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(frame);
            });
            
            MessageDispatcher.AddListener("SetBackAvatarWsSendFrame", msg =>
            {
                mStaticThings.I.movingmarklist[1] = false;
                GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            });
            
            // Sends the current avatar frame data to the server as a frame-event message.
            MessageDispatcher.AddListener(HotFixMessageKey.SyncSelfFrameDataToServer.ToString(), msg =>
            {
                OneParamMsg.AutoAllocate((int)HFrameWorkMgr.WsMsgType.E_WsMsg_FrameEvent, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            });

            // Runs last, after all listeners are registered; see SetDeviceInfo.
            SetDeviceInfo();
        }
        /// <summary>
        /// Starts voice in the base room: the sub-room ExID is cleared first, so the room id passed
        /// is nowRoomGMEroomID alone. The flag check stops a second start after
        /// SendNewAvatarSelfToServer or an earlier call.
        /// </summary>
        private void InitGME()
        {
            mStaticThings.I.nowRoomGMEroomExID = "";
            AgoraVoiceController.lastGMERoomExId = "";
            if (!AlreadyInitGMEonFirstConnect)
            {
                GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID,
                    mStaticThings.I.nowRoomGMEroomID +
                    mStaticThings.I.nowRoomGMEroomExID,
                    mStaticThings.I.nowRoomGMEappKey,
                    mStaticThings.I.nowRoomGMETxtEnabled);
                AlreadyInitGMEonFirstConnect = true;
            }
        }
        
        /// <summary>
        /// Applies a saved big-screen state after a short delay. Users who are neither admin nor
        /// sadmin also have the grab handle turned off.
        /// </summary>
        IEnumerator IEWaitSetScreenEnabled(bool en)
        {
            yield return new WaitForSeconds(0.2f);
            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(en);
            if (mStaticThings.I.isAdmin == false && mStaticThings.I.sadmin == false)
            {
                GameManager.Instance.bigScreenController.grabhandel.enabled = false;
            }
        }
        
        /// <summary>
        /// Runs the per-frame updates of the voice controllers. While isgcon is on, it shows the
        /// managed heap size every 30 frames. The value is divided by 100000 with integer division,
        /// so 25,000,000 bytes shows as 250.
        /// </summary>
        public override void Update()
        {
            AgoraVoiceController.ScriptUpdate();
            GMESecondController.ScriptUpdate();

            if (isgcon)
            {
                if (Time.frameCount % 30 == 0)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController", "VROrderController_8")+(GC.GetTotalMemory(false) / 100000), InfoColor.white, 1);
                }
            }
        }

        /// <summary>
        /// Passes pause events to Agora. On mobile, and not while screen share waits for a
        /// permission prompt, pausing while online sends message 810 and remembers it. Resuming
        /// then sends 809 once and clears the flag.
        /// </summary>
        public override void OnApplicationPause(bool paused)
        {
            Debug.Log("OnApplicationPause paused = "+paused);
            AgoraVoiceController.ScriptPause(paused);
            if (mStaticThings.I.ismobile&&(!AgoraShareController.bWaitForPermission))
            {
                if (paused)
                {
                    if (GameDataManager.socketIOData.isonline)
                    {
                        SingleMsg.AutoAllocate(810);
                        ReConnecttrigger = true;
                    }
                }
                else
                {
                    if (ReConnecttrigger)
                    {
                        ReConnecttrigger = false;
                        OneParamMsg.AutoAllocate(809, true);
                    }
                }
            }
        }
        /// <summary>
        /// Set only when a pause took the app offline, so that a resume without an earlier
        /// disconnect sends nothing.
        /// </summary>
        private bool ReConnecttrigger;
        /// <summary>
        /// Disposes the RTC engine. Setting it to null through the property also clears the
        /// screen-share controller's reference. It then leaves the room and clears avatars.
        /// </summary>
        public override void OnApplicationQuit()
        {
            if (mRtcEngine != null)
            {
                mRtcEngine.Dispose();
                mRtcEngine = null;
            }
            GUIManager.Instance.ExitRoom();
            GameManager.Instance.avatarManager.ClearAvatars();
        }

        /// <summary>
        /// Stops a pending token fetch so its callback cannot join a voice channel after the user
        /// has left or switched rooms. Does nothing when no request is running.
        /// </summary>
        public void BreakRequestVoiceToken()
        {
            if (getVoiceTokenCorou != null)
            {
                GameManager.Instance.StopCoroutine(getVoiceTokenCorou);
                getVoiceTokenCorou = null;
            }
        }

        /// <summary>
        /// Joins the voice channel roomID + RoomExID. With an app key, it uses a cached token
        /// younger than TokenExpirTime or fetches a new one. Without a key, it joins with an empty
        /// token. mRtcEngine must be set, and mAvatarID must parse as a uint, or uint.Parse throws.
        /// </summary>
        public void JoinRoomByExid(string RoomExID)
        {
            BreakRequestVoiceToken();
            
            // An app key that is empty or the literal text "null" means the channel needs no
            // token.
            bool hastoken = false;
            if (!string.IsNullOrEmpty(mStaticThings.I.nowRoomGMEappKey))
            {
                if (mStaticThings.I.nowRoomGMEappKey != "null")
                {
                    hastoken = true;
                }
            }
            
            if (hastoken)
            {
                // The cache key is appID + roomID + ExID. Example with TokenExpirTime 3000: a
                // token stored at 100 s is reused at 2000 s (1900 < 3000) and fetched again at
                // 3200 s (3100 ≥ 3000).
                if (roomTokenDic.ContainsKey(mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID) &&
                                        Time.realtimeSinceStartup - tokenTimeDic[mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID] < TokenExpirTime)
                {
                    mStaticThings.I.nowRoomGMEroomExID = RoomExID;
                    AgoraVoiceController.lastGMERoomExId = RoomExID;
                    string rtk = roomTokenDic[mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID];
                    // The current client role is copied into the channel options before joining,
                    // so the role survives the channel change.
                    AgoraVoiceController.cmo.clientRoleType.SetValue(AgoraVoiceController.nowroleType);
                   
                    mRtcEngine.JoinChannel(rtk, mStaticThings.I.nowRoomGMEroomID + RoomExID, uint.Parse(mStaticThings.I.mAvatarID), AgoraVoiceController.cmo);
                    Debug.Log("Joinchannel by CacheToken voiceareaid = "+mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID);
                    
                }
                else
                {
                    // The fetch asks for roomID + RoomExID. The ExID is set only when the callback
                    // runs, so a cancelled request leaves the previous sub-room id in place.
                    getVoiceTokenCorou = GetRoomToken(mStaticThings.I.nowRoomGMEroomID + RoomExID, rtk =>
                    {
                        mStaticThings.I.nowRoomGMEroomExID = RoomExID;
                        AgoraVoiceController.lastGMERoomExId = RoomExID;
                        string channel = mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID;
                        AgoraVoiceController.cmo.clientRoleType.SetValue(AgoraVoiceController.nowroleType);
                        
                        // A return value of 0 from JoinChannel is taken as success; only then is
                        // the token cached, under appID + channel, the same key the lookup above
                        // uses.
                        if (mRtcEngine.JoinChannel(rtk, channel, uint.Parse(mStaticThings.I.mAvatarID), AgoraVoiceController.cmo) == 0)
                        {
                            AddRoomVoiceToken(mStaticThings.I.nowRoomGMEappID + channel,rtk);
                        }
        
                        Debug.Log("Joinchannel GetRoomToken voiceareaid = "+channel);
                    });
                }
            }
            else
            {
                mStaticThings.I.nowRoomGMEroomExID = RoomExID;
                AgoraVoiceController.lastGMERoomExId = RoomExID;
                mRtcEngine.JoinChannel("", mStaticThings.I.nowRoomGMEroomID + RoomExID, uint.Parse(mStaticThings.I.mAvatarID), AgoraVoiceController.cmo);
            }
           
        }

        /// <summary>
        /// Maximum age of a cached token in seconds, compared with Time.realtimeSinceStartup.
        /// </summary>
        public float TokenExpirTime = 3000;
        /// <summary>
        /// Both dictionaries share keys: roomTokenDic holds the token and tokenTimeDic the time it
        /// was stored. AddRoomVoiceToken writes both, and the AddAvatarSelfInOvrRender listener
        /// clears both.
        /// </summary>
        public Dictionary<string, string> roomTokenDic = new Dictionary<string, string>();
        public Dictionary<string, float> tokenTimeDic = new Dictionary<string, float>();

        /// <summary>
        /// Adds or updates the token for a voice area and stamps the time, which restarts its
        /// expiry window. An empty token or the literal "null" is ignored and leaves any existing
        /// entry unchanged.
        /// </summary>
        public void AddRoomVoiceToken(string voiceareaid,string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                if (token != "null")
                {
                    // The check uses roomTokenDic only. Both dictionaries are always written
                    // together, so tokenTimeDic has the same keys.
                    if (!roomTokenDic.ContainsKey(voiceareaid))
                    {
                        tokenTimeDic.Add(voiceareaid, Time.realtimeSinceStartup);
                        roomTokenDic.Add(voiceareaid, token);
                    }
                    else
                    {
                        tokenTimeDic[voiceareaid] = Time.realtimeSinceStartup;
                        roomTokenDic[voiceareaid] = token;
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts the request on GameManager.Instance and returns the Coroutine so the caller can
        /// stop it on the same object.
        /// </summary>
        public Coroutine GetRoomToken(string fullroomid, Action<string> callback)
        {
            return GameManager.Instance.StartCoroutine(IE_GetRoomToken(fullroomid, callback));
        }

        /// <summary>
        /// Requests a token for one voice room, passing user id, room id and full room id plus
        /// urltokenfix. The callback runs only when the JSON "info" field equals "sucess" and
        /// receives "data". A server or network error shows an alert and skips the callback.
        /// </summary>
        IEnumerator IE_GetRoomToken(string fullroomid, Action<string> callback)
        {
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/api2/getsingleroomkey?userid="+ mStaticThings.I.mAvatarID + "&roomid=" + mStaticThings.I.nowRoomID + "&fullroomind=" + fullroomid;
            url += mStaticThings.urltokenfix;
            Debug.Log("获取语音接口信息url"+url);
            UnityWebRequest uwr = UnityWebRequest.Get(url);
            yield return uwr.SendWebRequest();
            if (uwr.error == null)
            {
                JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
                Debug.Log("获取语音接口信息失败"+uwr.downloadHandler.text);
                if (jd["info"].ToString() == "sucess")
                {
                    callback(jd["data"].ToString());
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(
                                LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"),
                                InfoColor.serveralert, 5);
                }
            }
            else
            {
                Debug.LogWarning(uwr.error);
                GameManager.Instance.infoController.InfoLog(
                                LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0")
                               ,InfoColor.serveralert, 5);
            }
           
            // Releases the request once the response has been handled.
            uwr.Dispose();
        }

        /// <summary>
        /// Makes sure the device-info keys exist in AppVersionSettings, then fills in the device
        /// string and render type right away. "nowip" is filled later, when the server answer
        /// arrives. Cloud-render builds skip the whole method.
        /// </summary>
        public void SetDeviceInfo()
        {
            if (VRPublishSettingController.I.cloudRender_Platform != CloudRenderPlatform.NULL)
            {
                return;
            }
            if (!mStaticThings.I.AppVersionSettings.ContainsKey("nowip"))
            {
                mStaticThings.I.AppVersionSettings.Add("nowip","");
            }
            
            if (!mStaticThings.I.AppVersionSettings.ContainsKey("rendertype"))
            {
                mStaticThings.I.AppVersionSettings.Add("rendertype","");
            }
            
            if (!mStaticThings.I.AppVersionSettings.ContainsKey("nowdevice"))
            {
                mStaticThings.I.AppVersionSettings.Add("nowdevice","");
            }
            if (!mStaticThings.I.AppVersionSettings.ContainsKey("cloudentry"))
            {
                mStaticThings.I.AppVersionSettings.Add("cloudentry","");
            }
            if (!mStaticThings.I.AppVersionSettings.ContainsKey("cloudcode"))
            {
                mStaticThings.I.AppVersionSettings.Add("cloudcode","");
            }
            
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" +
                         mStaticThings.apiversion + "/" + "getselfip";
            Debug.Log(url);
            // Writes "data" to "nowip" on success. A non-success reply writes one fixed value, and
            // a parse exception or request error writes another, so the reason can be told apart.
            // The error callback does nothing.
            WebRequest.GetTxt(url, new Dictionary<string, object>(), (res) =>
            {
                if (res.Error == null)
                {
                    try
                    {
                        JsonData jd = JsonMapper.ToObject(res.txt);
                        if (jd["info"].ToString() == "sucess")
                        {
                            mStaticThings.I.AppVersionSettings["nowip"] = jd["data"].ToString();
                        }
                        else
                        {
                            mStaticThings.I.AppVersionSettings["nowip"] = "0.0.0.0";
                        }
                    }
                    catch
                    {
                        mStaticThings.I.AppVersionSettings["nowip"] = "0.0.0.1";
                    }
                }
                else
                {
                    mStaticThings.I.AppVersionSettings["nowip"] = "0.0.0.1";
                }
            }, (err) => { });
            // Model, device type, operating system and GPU name, joined with commas.
            string devicestr = SystemInfo.deviceModel + "," + SystemInfo.deviceType.ToString() + "," +
                               SystemInfo.operatingSystem + "," +
                               SystemInfo.graphicsDeviceName;
            mStaticThings.I.AppVersionSettings["nowdevice"] = devicestr;
            mStaticThings.I.AppVersionSettings["rendertype"] = "app";
        }
    }
}
