/*
 * Drives AppStartConfig through its message-based start-up and room lifecycle under xUnit.
 * StartHostTest resets the static voice, share and media state and seeds mStaticThings with an
 * avatar, app, room, server URL and scene. It then hosts AppStartConfig and steps the engine once,
 * so every test begins from the same state. Tests send dispatcher messages with Send and capture
 * replies through Listen into Got, or through Recorder. They advance time with Engine steps or
 * RunUntil, then assert on statics, GameManager components, logged toasts and the RtcEngine's
 * recorded calls. JoinVoice is the shared setup for tests that need a joined voice channel.
 */
using System.Collections.Generic;
using Agora.Rtc;
using com.ootii.Messages;
using HotFix_Project;
using UnityEngine;
using Xunit;

/// <summary>The room start-up hosted as the app's scene hosts it: AppStartConfig starts the voice, share, avatar and
/// whiteboard listeners. The voice classes keep static state; it is set back here.</summary>
public abstract class StartHostTest : HostTest
{
    /// <summary>
    /// Hosted only after the statics below are reset, so its start-up reads the seeded values
    /// rather than leftovers from an earlier test.
    /// </summary>
    protected readonly AppStartConfig App;
    /// <summary>
    /// Re-read on each access, so it follows the newest engine. Tests that inspect an engine after
    /// it is released copy it into a local first.
    /// </summary>
    protected RtcEngine Rtc => RtcEngine.Last;
    /// <summary>
    /// Holds "Type:Data" strings in arrival order. Tests compare the whole list, so one extra
    /// message fails the assert.
    /// </summary>
    protected readonly List<string> Got = new List<string>();

    /// <summary>
    /// Steps run in a fixed order: reset the statics, seed the data, host the app, then step once.
    /// </summary>
    protected StartHostTest()
    {
        // These voice fields are static and outlive a test instance. The role, user list, connect
        // flag and pending extra room are put back so a previous join cannot leak in.
        AgoraVoiceController.nowroleType = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
        AgoraVoiceController.nowusers.Clear();
        AgoraVoiceController.voicemod = "2";
        AgoraVoiceController.isVoiceConnect = false;
        AgoraVoiceController.voiceExRoomIDBeforeInitVoice = "";
        // nowappid and broadcastChannel are non-public statics, so they are cleared by reflection
        // through SetStatic.
        SetStatic(typeof(AgoraVoiceController), "nowappid", null);
        SetStatic(typeof(AgoraBroadcastController), "broadcastChannel", null);
        AgoraBroadcastController.tokendic.Clear();
        AgoraEngineEventHandler.onPermissionError = null;
        AgoraEngineEventHandler.onAudioStateChange = null;
        // Nulling each singleton makes the newly hosted app create fresh share and player
        // controllers.
        AgoraSharePCScreenController.Instance = null;
        AgoraSharePhoneControllerScreen.Instance = null;
        AgoraShareCameraController.Instance = null;
        AgoraMediaPlayerController.Instance = null;
        AgoraMediaPlayerController.MediaPlayerDispose();
        AgoraShareController.bWaitForPermission = AgoraShareController.bMultiUserShare = false;
        AgoraShareController.screenSharePanelList.Clear();
        (AgoraShareController.roomShareAvatar, AgoraShareController.shareOperaPause, AgoraShareController.screenrange) = ("", 0, 100);
        var m = mStaticThings.I;
        (m.mAvatarID, m.nowRoomGMEappID, m.nowRoomGMEroomID, m.nowRoomServerUrl, m.mScene.scene) = ("1001", "app", "room", "ws://room.test", "Hall");
        App = Host<AppStartConfig>();
        // One step lets the hosted component run its first frame before any test body.
        Engine.Step();
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field fails here with a
    /// NullReferenceException.
    /// </summary>
    static void SetStatic(System.Type type, string name, object value) =>
        type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, value);
    protected static mStaticThings M => mStaticThings.I;
    protected static GameManager GM => GameManager.Instance;
    protected static void Step() { Engine.Step(); Engine.Step(); }
    /// <summary>
    /// Type goes through ToString, so enum members and plain strings share this path. Tests assert
    /// right after Send, relying on delivery within the call.
    /// </summary>
    protected static void Send(object type, object data = null) => MessageDispatcher.SendMessage("", type.ToString(), data, 0);
    protected void Listen(params object[] types)
    {
        // Bool data prints as "True", giving entries such as "checkVoteRoomSkin:True".
        foreach (var t in types) MessageDispatcher.AddListener(t.ToString(), msg => Got.Add(msg.Type + ":" + msg.Data));
    }
    /// <summary>Starts Agora voice as the app does and runs until the channel is joined.</summary>
    protected void JoinVoice()
    {
        // Polls the connect flag for at most 50 steps, so a join that never completes does not
        // hang the test.
        Send(VRVoiceModelEventType.VRVoiceModeIniGME, new VRVoiceInitConfig { roomid = "room" });
        Engine.RunUntil(() => AgoraVoiceController.isVoiceConnect, 50);
    }
}

/// <summary>
/// xUnit builds a new instance per test, so each fact gets its own freshly hosted app.
/// </summary>
public class StartConfigTests : StartHostTest
{
    [Fact]
    public void InitKeepsTheRigInUseAndFillsTheEmptyHands()
    {
        // Drops the app hosted by the constructor, so this test can place a rig in actor slot 1
        // before hosting its own.
        Engine.Reset();
        var other = CommonVRActorController.I.actors[1].actor.MainVRROOT = new GameObject("OtherRig").transform;
        var app = Host<AppStartConfig>();
        // Runs just over a second so time-delayed start-up work has happened before the asserts.
        Engine.Run(1.1f);
        Assert.Same(app, AppStartConfig.I);
        // Unity's overloaded == reports a destroyed Transform as null, so this checks that the
        // placed rig was destroyed and slot 0 was filled.
        Assert.True(other == null && CommonVRActorController.I.actors[0].actor.MainVRROOT != null);
        Assert.Equal("ctl", CommonVRActorController.I.actors[1].actor.MainVRROOT.name);
        Assert.All(VRTipController.I.leftHandModel, h => Assert.Equal("ctl", h.name));
        Assert.NotNull(GM.playceporterController.cc);
    }

    [Fact]
    public void OpeningAPackageFreesMemory()
    {
        Send(VrDispMessageType.openpackage);
        Send(VrDispMessageType.openAvatarpackage);
        // One cleanup per package message, whether scene or avatar.
        Assert.Equal(2, GM.sceneLoader.cleanups);
    }

    [Fact]
    public void StartAppliesTheAppWideSettings()
    {
        var sender = GM.ovrAvatarWSSender;
        // Value tuples compare element by element, which checks several settings in one assert.
        Assert.Equal((5f, 5, 100, 2.5f, 2f), (sender.nowframesend, sender.nowphoneframesend, sender.phoneframe, sender.drawframe, GM.sendavatarWaitTime));
        Assert.True(CommonVREventController.I.IsmountEnabled && M.adminlaseronly && Application.runInBackground);
        Assert.Equal((0.01f, SleepTimeout.NeverSleep, 10f), (Time.fixedDeltaTime, Screen.sleepTimeout, M.MaxDisOfHideNamePanel));
        Assert.True(SelfEyeCameraController.I.jumpmanager.GetComponent<ETCButton>().useFixedUpdate);
        Assert.Equal((60, 600), (MELTAVIA.Caches.LocalFileCache.ImgTimeOutSetting, MELTAVIA.Caches.LocalFileCache.FileTimeOutSetting));
        Assert.True(VRFirstPersonGroundDetectController.I.SetETCSpeed && !GM.sceneLoader.isLinkedSceneCheckFirst);
        Assert.True(M.Maincamera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().renderPostProcessing);
        // ExtralDatas entry 7 must be the whiteboard screen object.
        Assert.Same(App.BaseMono.ExtralDatas[7].Target.gameObject, App.ScreenWhiteBoad);
    }

    [Fact]
    public void DeviceInfoIsFilledAndTheAddressFetched()
    {
        // nowip starts empty and fills only when the address fetch completes.
        Engine.RunUntil(() => M.AppVersionSettings["nowip"] != "", 50);
        var s = M.AppVersionSettings;
        Assert.Equal(("127.0.0.1", "app"), (s["nowip"], s["rendertype"]));
        Assert.StartsWith("PC,Desktop,", s["nowdevice"]);
    }

    [Fact]
    public void MemoryReadoutEveryThirtyFramesWhileOn()
    {
        Send(VrDispMessageType.DisItemtoplist, "gcon");
        // Readouts come every thirty frames, so 31 steps are enough for at least one.
        Engine.RunUntil(() => Logged("VROrderController_8"), 31);
        Assert.True(Logged("[Info white] VROrderController_8"));
        Send(VrDispMessageType.DisItemtoplist, "gcoff");
        // n marks the log length, so only lines written after "gcoff" are searched over a full
        // 31-step window.
        var n = Engine.Log.Count;
        for (int i = 0; i < 31; i++) Engine.Step();
        Assert.DoesNotContain(Engine.Log.GetRange(n, Engine.Log.Count - n), l => l.Contains("VROrderController_8"));
    }

    [Fact]
    public void QuitButtonToastsAndQuits()
    {
        // Button index 6 on the app is the quit button.
        Click(App, 6);
        Assert.True(Logged("[Info white] QuitAPP") && Application.quitRequested);
    }

    [Theory]
    [InlineData(true, 810)]
    [InlineData(false, 0)]
    public void PauseOnMobileLeavesTheRoomAndResumeReconnects(bool online, int left)
    {
        M.ismobile = true;
        GameDataManager.socketIOData.isonline = online;
        // Expected: 810 on pause, then 809 on resume when online; nothing at all when offline.
        var rec = Recorder.Listen(810, 809);
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.Equal(online ? new[] { 810, 809 } : new int[0], rec.Got.ConvertAll(g => g.id));
        // isonline is static and reset so it cannot affect later tests.
        GameDataManager.socketIOData.isonline = false;
    }

    [Fact]
    public void QuitDisposesTheEngineAndLeavesTheRoom()
    {
        JoinVoice();
        var rtc = Rtc;
        // Calls the handler directly, while the next test goes through Application.Quit.
        App.OnApplicationQuit();
        Assert.True(rtc.disposed && App.mRtcEngine == null && AgoraScreenShareControllerForPC.Instance.AgoraEngine == null);
        Assert.Equal(1, GUIManager.Instance.exitRooms);
    }

    [Fact]
    public void QuittingTheAppDisposesTheEngineExitsTheRoomAndClearsTheAvatars()
    {
        JoinVoice();
        var rtc = App.mRtcEngine;
        var avatar = new GameObject("Avatar").AddComponent<CustomAvatarDriver>();
        // After the quit the registered driver is destroyed, so Unity's null comparison holds.
        GM.avatarManager.GetAllAvatarDrivers()["2002"] = avatar;
        Application.Quit();
        Assert.True(((RtcEngine)rtc).disposed && App.mRtcEngine == null && avatar == null);
        Assert.Equal(1, GUIManager.Instance.exitRooms);
    }

    [Theory]
    [InlineData("logout")]
    [InlineData("fullscreenon")]
    [InlineData("fullscreenoff")]
    [InlineData("logsave")]
    public void TopListCommands(string command)
    {
        // Each command has its own outcome: an exit room, a fullscreen change, or the log-save
        // line; the other asserts must stay at their defaults.
        M.ismobile = command == "logsave";
        // Builds Rig/Eyes with the eye camera inside, so a full-screen controller can sit under
        // the rig root that holds the camera.
        var root = new GameObject("Rig").transform;
        var eyes = new GameObject("Eyes").transform;
        eyes.SetParent(root);
        SelfEyeCameraController.I.transform.SetParent(eyes);
        var screen = Child(root, "PC/FullScreenController").gameObject.AddComponent<PCFullScreenController>();
        // fullScreen starts true only for fullscreenoff. "fullscreenon" must turn it on and
        // "fullscreenoff" off, while the other commands leave it false.
        screen.fullScreen = command == "fullscreenoff";
        Send(VrDispMessageType.DisItemtoplist, command);
        Assert.Equal(command == "logout" ? 1 : 0, GUIManager.Instance.exitRooms);
        Assert.Equal(command == "fullscreenon", screen.fullScreen);
        Assert.Equal(command == "logsave", Logged("命令保存"));
    }

    [Fact]
    public void ScenePrefixIsAddedToTheTokenOnce()
    {
        mStaticThings.urltokenfix = "&token=t";
        App.AddRoomVoiceToken("approom", "tk");
        // Sent twice to prove the scene prefix "&prefix=w" is appended once; the cached room
        // tokens are cleared as well.
        Send(VrDispMessageType.AddAvatarSelfInOvrRender);
        Send(VrDispMessageType.AddAvatarSelfInOvrRender);
        Assert.Equal("&token=t&prefix=w", mStaticThings.urltokenfix);
        Assert.Empty(App.roomTokenDic);
    }

    [Theory]
    [InlineData("", 0, "[Info green] LoginUIController_4")]
    [InlineData("", 1, "[Info green] VRRoomShareController_8")]
    [InlineData("ex", 0, "[Info green] VRRoomShareController_6")]
    [InlineData("ex", 1, "[Info green] VRRoomShareController_7")]
    public void VoiceConnectedToastSaysWhichRoom(string exid, int sound3d, string toast)
    {
        (M.nowRoomGMEroomExID, M.nowRoomEnable3dSound) = (exid, sound3d);
        // The toast depends on both inputs. No extra room shows LoginUIController_4, or
        // VRRoomShareController_8 with 3D sound. An extra room shows _6, or _7 with 3D sound.
        Send(VrDispMessageType.AgoraconnectedChanel);
        Assert.True(Logged(toast));
    }

    [Fact]
    public void VoiceLostToastsWhenOfflineAndShowsAKickOut()
    {
        GM.userLoginController.kickouttrigger = true;
        // The kick-out trigger is consumed: a red toast, a server alert, and the flag set back to
        // false.
        Send(VrDispMessageType.AgoradisconnectedChanel);
        Assert.True(Logged("[Info red] LoginUIController_5") && Logged("[Info serveralert] LoginUIController_6"));
        Assert.False(GM.userLoginController.kickouttrigger);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BigScreenGrabSwitchesItsCollider(bool on)
    {
        Send(VrDispMessageType.grabbigscreencon, on);
        Assert.Equal(on, GM.bigScreenController.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void ExitRoomLeavesAndGoesToTheStartScene()
    {
        JoinVoice();
        Listen(VrDispMessageType.checkVoteRoomSkin);
        // Raises the temp frame to 2 so the exit can be seen resetting it to -1.
        GM.ovrAvatarWSSender.SetTempFrameSend(2);
        Send(VrDispMessageType.ExitRoom);
        Assert.True(DllMain.LoadsceneLocked);
        // Each counter must be exactly 1: one disconnect, one stopped asset load, one start-scene
        // load.
        Assert.Equal((1, 1, 1), (GM.userLoginController.disconnects, GM.sceneAssetManager.stopLoads, GM.sceneLoader.startScenes));
        Assert.Equal(new[] { "checkVoteRoomSkin:True" }, Got);
        Assert.True(GM.GMEController.MicEnabled && GM.playceporterController.placePortEnabled);
        Assert.Equal((CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER, SleepTimeout.SystemSetting, -1f), (Rtc.role, Screen.sleepTimeout, GM.ovrAvatarWSSender.tempFrame));
        Assert.False(GM.bigScreenController.ScreenRoot.activeSelf);
    }

    [Theory]
    [InlineData(true, 1, 1)]
    [InlineData(false, 0, 2)]
    public void SceneLoadFailedLeavesOrGoesBack(bool online, int exits, int startScenes)
    {
        // Both branches set pose 2002. Online the room is exited; offline the start scene is
        // loaded again instead.
        GameDataManager.socketIOData.isonline = online;
        Send("VRLoadSceneFaild");
        GameDataManager.socketIOData.isonline = false;
        Assert.Equal((2002, exits, startScenes), (CommonVREventController.I.nowpose, GUIManager.Instance.exitRooms, GM.sceneLoader.startScenes));
    }

    [Fact]
    public void SceneLoadedStartsVoiceForALinkedSceneAndSetsTheBigScreen()
    {
        M.nowRoomLinkScene.scene = "Hall";
        M.nowRoomGMEroomExID = "ex";
        // The later wsshowBigscreen disabled overrides BigScreenIsShow "1", so the screen is
        // hidden and its grab handle off after the scene loads.
        Send(VrDispMessageType.connectWSAvatars, new ConnectAvatars { chdata = { ["BigScreenIsShow"] = "1" } });
        Send(WsMessageType.wsshowBigscreen, new WsBigScreen { enabled = false });
        Send("SceneAssetLoadEnd");
        // The linked scene equals the current scene "Hall", so GME starts with the seeded IDs
        // within half a second.
        Engine.Run(0.5f);
        var gme = GM.GMEController;
        Assert.Equal(("app", "room", true), (gme.appID, gme.roomID, App.AlreadyInitGMEonFirstConnect));
        Assert.False(GM.bigScreenController.ScreenRoot.activeSelf || GM.bigScreenController.grabhandel.enabled);
    }

    [Fact]
    public void SceneLoadedOnALocalServerShowsTheSavedShare()
    {
        M.nowRoomServerUrl = "ws://127.0.0.1:3000";
        // Only the fourth field, "2002", is asserted; it becomes the sharing avatar on a local
        // server.
        M.nowRoomSettings["vr_screenshare"] = "0,0,0,2002,5";
        Send("SceneAssetLoadEnd");
        Assert.Equal("2002", AgoraShareController.roomShareAvatar);
        Assert.True(AgoraShareController.CheckUserIsShareScreen("2002"));
    }

    [Theory]
    [InlineData("w", null, 200)]
    [InlineData("i", null, 70)]
    [InlineData("m", "30", 30)]
    [InlineData("x", "40", 40)]
    public void AvatarsConnectedAsksForChatAndSetsTheMeshLimit(string prefix, string setting, int max)
    {
        Listen(VrDispMessageType.ConnectWSchat);
        M.now_ScenePrefix = prefix;
        // Prefix "x" reads the plain "maxmeshavatar" key, others read "maxmeshavatar_" plus the
        // prefix. Without a setting, "w" gives 200 and "i" gives 70.
        if (setting != null) M.nowRoomSettings[prefix == "x" ? "maxmeshavatar" : "maxmeshavatar_" + prefix] = setting;
        // Fixing the reported memory keeps the limit computed from the same input in every case.
        SystemInfo.systemMemorySize = 16000;
        Send(VrDispMessageType.connectWSAvatars, new ConnectAvatars());
        Assert.Equal(max, M.MaxAvatarMeshNumber);
        Assert.Equal(new[] { "ConnectWSchat:ws://room.test" }, Got);
    }

    [Fact]
    public void FirstAvatarSentStartsVoiceOnceUntilChatFails()
    {
        var gme = GM.GMEController;
        Send("SendNewAvatarSelfToServer");
        // Clearing roomID shows that the second send does not restart voice; only a chat failure
        // re-arms it.
        gme.roomID = null;
        Send("SendNewAvatarSelfToServer");
        Assert.Null(gme.roomID);
        Send(VrDispMessageType.ConnectWSchatFailed);
        Send("SendNewAvatarSelfToServer");
        Assert.Equal("room", gme.roomID);
    }

    [Fact]
    public void MenuConnectCachesTheTokenAndResetsTheMic()
    {
        M.nowRoomGMEappKey = "key";
        M.nowRoomLinkScene.scene = "Hall";
        M.nowSceneLoadName = "Hall";
        Listen(VRVoiceModelEventType.VOICEMUTE);
        Send("ConnectWSRoomByMenu");
        // The token is cached under app plus room ("approom"). The mic is enabled but left off,
        // one mute message is sent, and the pending scene name is cleared.
        Send("MenuConnectWSRoom");
        Assert.Equal("key", App.roomTokenDic["approom"]);
        var gme = GM.GMEController;
        Assert.True(!DllMain.LoadsceneLocked && gme.MicEnabled && !gme.isMicon);
        Assert.Equal(new[] { "VOICEMUTE:True" }, Got);
        Assert.Equal("", M.nowSceneLoadName);
    }

    [Theory]
    [InlineData("MenuConnectWSRoomFaild")]
    [InlineData("ConnectNewChannelFaild")]
    public void MenuConnectFailedLeavesTheRoom(string msg)
    {
        // Both failure messages take the same exit-room path.
        Send(msg);
        Assert.Equal(1, GUIManager.Instance.exitRooms);
    }

    [Fact]
    public void SdkConnectOnALocalServerAsksForPermissionAndStartsVoice()
    {
        M.nowRoomServerUrl = "ws://127.0.0.1:3000";
        M.nowRoomGMEroomExID = "ex";
        Listen(VrDispMessageType.GetRoomPermision);
        var rec = Recorder.Listen(809);
        Send("ConnectWSRoomBySDK");
        // On a local server the SDK connect asks for "cadmin" permission and sends 809 with true.
        // The extra room is cleared, so voice starts on the plain room.
        Assert.Equal(new[] { "GetRoomPermision:cadmin" }, Got);
        Assert.Equal(true, rec.Got[0].data);
        Assert.Equal(("room", ""), (GM.GMEController.roomID, M.nowRoomGMEroomExID));
    }

    [Fact]
    public void ChannelSwitchLeavesVoiceAndConnectsTheNewChannel()
    {
        var rec = Recorder.Listen(810);
        App.AlreadyInitGMEonFirstConnect = true;
        // Voice is left with one 810 and the new pair is requested as "r2,v2". The first-connect
        // flag is cleared so voice starts again for the new channel.
        Send(VrDispMessageType.ConnectWSRoom, new VRRootChanelRoom { roomid = "r2", voiceid = "v2" });
        Assert.Single(rec.Got);
        Assert.Equal(new[] { "r2,v2" }, GM.userLoginController.channelsAsked);
        Assert.True(GM.GMEController.exitedRoom && GM.sceneLoader.isLinkedSceneCheckFirst);
        Assert.False(App.AlreadyInitGMEonFirstConnect || DllMain.LoadsceneLocked);
    }

    [Fact]
    public void StreamVideoStopStopsThePlayer()
    {
        var ff = VRStreamPlayerInstanceController.I.univideoPlayer.gameObject.AddComponent<FfmpegUnity.FfplayCommand>();
        ff.Play();
        // "swsvideoStop" inside a statechanged message must stop the running ffplay command.
        Send(WsMessageType.statechanged, new WsChangeInfo { a = "swsvideoStop" });
        Assert.False(ff.IsRunning);
    }

    [Theory]
    [InlineData("4", 1, 0)]
    [InlineData("2", 0, 1)]
    public void ResetVoiceReinitsTheVoiceInUse(string type, int gmeReinits, int agoraJoins)
    {
        // Type "4" reinits GME without rejoining Agora; type "2" rejoins Agora once. Joins are
        // counted as the difference from before the reset.
        JoinVoice();
        M.nowRoomVoiceType = type;
        var joins = Rtc.Calls.FindAll(c => c.StartsWith("JoinChannel")).Count;
        Send("VRResetVoice");
        Assert.Equal((gmeReinits, agoraJoins), (GME.I.reinits, Rtc.Calls.FindAll(c => c.StartsWith("JoinChannel")).Count - joins));
    }

    [Fact]
    public void PanelsFrameRateAndOwnFrame()
    {
        var rec = Recorder.Listen(807);
        Send(VrDispMessageType.shownamepanel, false);
        Send(VrDispMessageType.showvol, false);
        // Raising the frame rate marks movingmarklist[1]; setting it back clears the mark and
        // returns tempFrame to -1.
        Send("ChangeAvatarWsSendFrame", 2f);
        Assert.False(M.shownamepanel || M.showvol);
        Assert.Equal((true, 2f), (M.movingmarklist[1], GM.ovrAvatarWSSender.tempFrame));
        Send("SetBackAvatarWsSendFrame");
        Assert.Equal((false, -1f), (M.movingmarklist[1], GM.ovrAvatarWSSender.tempFrame));
        Send(HotFixMessageKey.SyncSelfFrameDataToServer);
        // The self frame sent on 807 carries the seeded avatar ID.
        Assert.Equal("1001", ((WsAvatarFrameJian)rec.Got[0].data).id);
    }

    [Fact]
    public void SubRoomJoinFetchesATokenThenUsesTheCachedOne()
    {
        M.nowRoomGMEappKey = "key";
        JoinVoice();
        Assert.True(Rtc.Called("JoinChannel(\"rtc-room-1001-1\", \"room\", 1001)"));
        Send(VoiceDispMessageType.VRConnectRoomVoice, "ex");
        // The extra room joins channel "roomex" with a freshly fetched token, cached under
        // "approomex".
        Engine.RunUntil(() => Rtc.channelId == "roomex", 50);
        Send(VoiceDispMessageType.VRConnectRoomVoice, "");
        // Returning to the main room reuses the cached "rtc-room-1001-1" token. The different
        // trailing number on the extra-room token shows it was fetched separately.
        Assert.True(Rtc.Called("JoinChannel(\"rtc-room-1001-1\", \"room\", 1001)"));
        Assert.Equal(("rtc-roomex-1001-2", ""), (App.roomTokenDic["approomex"], AgoraVoiceController.lastGMERoomExId));
    }

    [Fact]
    public void TokenRefusedShowsTheServerAlert()
    {
        // An empty avatar ID gets the token refused: a server alert is logged and the callback
        // never runs, so token stays null.
        M.mAvatarID = "";
        string token = null;
        App.GetRoomToken("roomex", t => token = t);
        Engine.RunUntil(() => Logged("UserLoginController_0"), 50);
        Assert.True(Logged("[Info serveralert] UserLoginController_0"));
        Assert.Null(token);
    }
}
