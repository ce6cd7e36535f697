/*
 * Tests of hosted view features started through StartHostTest: the PC-screen whiteboard on its own
 * Rtc engine, avatar show and hide orders, the speak-to-robot mute list, and the third-person view
 * button with channel switching by file. Each test sends messages through Send and then checks
 * state on M, GM, App, Rtc, the room server or the test server.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agora.Rtc;
using com.ootii.Messages;
using HotFix_Project;
using UnityEngine;
using Xunit;

/// <summary>The PC-screen whiteboard (voice types other than Agora's "2"), started by AppStartConfig.</summary>
public class WhiteboardTests : StartHostTest
{
    /// <summary>
    /// Voice type "4" is one of the non-Agora types the whiteboard runs under, and 1001 is the uid
    /// the tests expect the viewer to join with.
    /// </summary>
    public WhiteboardTests() { M.nowRoomVoiceType = "4"; M.sortedAvatarIDs.Add("1001"); }

    [Fact]
    public void WhiteboardOpensAViewerChannelKeptAsTheRoomsSettingAndClosesOnClassEnd()
    {
        M.nowRoomID = "r1";
        // The parameter's fields, as the assertions show, are app id, token, channel, screen user
        // uid and playback volume.
        Send("InitWhightBoad", "app,tok,chan,scr,50");
        Engine.Run(0.2f);
        Assert.True(Rtc.Called("Initialize(\"app\")") && Rtc.Called("JoinChannel(\"tok\", \"chan\", 1001)") && Logged("Connect PC Screen : chan"));
        // The whole parameter is saved as the room's setting under vr_screenshare, which is how a
        // member who enters later finds the channel.
        Assert.Equal("{\"vr_screenshare\":\"app,tok,chan,scr,50\"}", (string)Server.State["rooms"][0]["vr_rooms_settings"]);
        // The engine is held in a local so that its channel can still be checked after class end
        // clears App.mRtcEngine.
        var rtc = Rtc;
        Send(VrDispMessageType.onClassFinish);
        Assert.True(rtc.channelId == null && App.mRtcEngine == null && !App.ScreenWhiteBoad.activeSelf);
    }

    [Fact]
    public void AMemberWhoEntersLaterHasTheViewerOnTheSameChannel()
    {
        M.nowRoomID = "r1";
        Send("InitWhightBoad", "app,tok,chan,scr,50"); // the first member opens it
        // Engine.Reset starts a fresh app while the server state keeps the saved room setting, and
        // the later member's ids are set before AppStartConfig is hosted.
        Engine.Reset(); // the later member's app
        (M.mAvatarID, M.nowRoomID, M.nowRoomVoiceType, M.nowRoomServerGetUrl) = ("2002", "r1", "4", Server.Url);
        Host<AppStartConfig>();
        Engine.Step();
        Main_UI.ChannelPanel.ConnectWSRoom(false);
        Engine.Run(0.3f);
        // The later member joins the same channel under its own avatar id, 2002.
        Assert.Equal(("chan", 2002u), (Rtc.channelId, Rtc.uid));
    }

    [Theory]
    [InlineData("app,tok,chan,scr,50")]
    [InlineData("app,tok,chan2,scr,50")]
    public void ANewParamReleasesTheEngineInUse(string param)
    {
        Send("InitWhightBoad", "app,tok,chan,scr,50");
        Engine.Run(0.2f);
        var old = Rtc;
        Send("InitWhightBoad", param);
        Engine.Run(0.2f);
        Assert.True(old.disposed && old.channelId == null && Rtc != old);
    }

    [Fact]
    public void RoomDataOpensItAndABadParamTurnsItOff()
    {
        // Room data carrying vr_screenshare opens the viewer just as the InitWhightBoad message
        // does.
        Send(VrDispMessageType.initChannelData, new ConnectAvatars { chdata = { ["vr_screenshare"] = "app,tok,chan2,scr,50" } });
        Engine.Run(0.2f);
        Assert.Equal("chan2", Rtc.channelId);
        Send("InitWhightBoad", "off");
        Assert.True(Logged("Screen Format OFF") && App.mRtcEngine == null);
    }

    [Fact]
    public void ThePCScreenIsShownWhileItsUserIsIn()
    {
        // Empty token, screen user 2002 and volume 50: the viewer shows only user 2002's video and
        // sets playback volume 50.
        Send("InitWhightBoad", "app,,chan,2002,50");
        Engine.Run(0.2f);
        Rtc.RemoteUserJoined(2002);
        Step();
        var surface = App.ScreenWhiteBoad.GetComponent<VideoSurface>();
        Assert.Equal((2002u, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY, true), (surface.uid, surface.sourceType, surface.enabledSurface));
        Assert.True(App.ScreenWhiteBoad.activeSelf && GM.bigScreenController.ScreenRoot.activeSelf && Rtc.Called("AdjustPlaybackSignalVolume(50)"));
        // When the screen user goes offline the whiteboard is hidden again.
        Rtc.RemoteUserOffline(2002);
        Step();
        Assert.False(App.ScreenWhiteBoad.activeSelf);
    }
}

/// <summary>Avatars shown and hidden on the presenter's orders.</summary>
public class AvatarShowHideTests : StartHostTest
{
    /// <summary>
    /// Drivers keyed by avatar id and parented under the avatar root, where the show and hide
    /// orders look for them.
    /// </summary>
    readonly Dictionary<string, CustomAvatarDriver> drivers = new Dictionary<string, CustomAvatarDriver>();
    OvrAvatarWSSender Sender => GM.ovrAvatarWSSender;

    public AvatarShowHideTests()
    {
        foreach (var id in new[] { "9009", "1001", "2002" })
        {
            var d = drivers[id] = new GameObject(id).AddComponent<CustomAvatarDriver>();
            d.avatarId = id;
            d.transform.SetParent(GM.avatarManager.GetAvatarRoot().transform);
        }
        // 9009 is put in AllStaticAvatarList, and the first test expects it to stay shown when all
        // but the admin are hidden.
        mStaticThings.AllStaticAvatarList.Add("9009");
    }
    /// <summary>
    /// The forceShow states of 9009, 1001 and 2002, always in that order.
    /// </summary>
    string Shown => string.Join(",", new[] { "9009", "1001", "2002" }.Select(i => drivers[i].forceShow.ToString()));

    [Fact]
    public void HideAllButAdminThenShowAllRestoresTheDistances()
    {
        Send("HideAvatarsExeptAdmin");
        Assert.Equal("forceShow,forceHide,forceHide", Shown);
        // Hiding sets both hide distances to -1 and the sender's tempFrame to 100; showing all
        // puts back 10, 20 and -1.
        Assert.Equal((-1f, -1f, 100f), (M.MaxHideDistance, M.MaxAvatarMeshHideDistance, Sender.tempFrame));
        Send(VrDispMessageType.OnSetAgoraIsAudience);
        Assert.Equal("SHOW,SHOW,SHOW", Shown);
        Assert.Equal((10f, 20f, -1f), (M.MaxHideDistance, M.MaxAvatarMeshHideDistance, Sender.tempFrame));
    }

    [Fact]
    public void HideAllThenShowAll()
    {
        Send("HideAllAvatars");
        Assert.Equal(("forceHide,forceHide,forceHide", 100f), (Shown, Sender.tempFrame));
        Send("ShowAllAvatars");
        Assert.Equal(("SHOW,SHOW,SHOW", 10f), (Shown, M.MaxHideDistance));
    }

    [Fact]
    public void SelectedAndSingleModels()
    {
        Send("HideSelectAvatar", new List<string> { "1001", "2002" });
        Assert.Equal(("SHOW,forceHide,forceHide", 100f), (Shown, Sender.tempFrame));
        Send("ShowSelectAvatar", new List<string> { "1001" });
        // Showing a selection sets tempFrame back to -1 although 2002 is still hidden.
        Assert.Equal(("SHOW,SHOW,forceHide", -1f), (Shown, Sender.tempFrame));
        Send("ShowLocalAvatarModel", "2002");
        Send("HideLocalAvatarModel", "9009");
        // An id with no driver, here 7777, changes nothing.
        Send("HideLocalAvatarModel", "7777");
        Assert.Equal("forceHide,SHOW,SHOW", Shown);
    }

    [Theory]
    [InlineData(2002, true, 3002, 100f)]
    [InlineData(2002, false, 2002, -1f)]
    [InlineData(1002, true, 1002, -1f)]
    public void ForceHideSelfUnlessAlwaysVisible(int pose, bool hide, int after, float frame)
    {
        CommonVREventController.I.nowpose = pose;
        Send("ForceHideSelfAvatarModel", hide);
        Assert.Equal((after, frame), (CommonVREventController.I.nowpose, Sender.tempFrame));
    }

    [Fact]
    public void AlwaysVisibleSpeaksAndBackIdles()
    {
        JoinVoice();
        Send("SetSelfVisibleAlltime", true);
        Step();
        Assert.Equal((1002, Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER), (CommonVREventController.I.nowpose, Rtc.role));
        Send("SetSelfVisibleAlltime", false);
        // After always-visible is turned off, the test waits 301 seconds of engine time before it
        // expects the idle pose 2002 and the audience role.
        Engine.Run(301f);
        Assert.Equal((2002, Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE), (CommonVREventController.I.nowpose, Rtc.role));
    }
}

/// <summary>Speaking to a robot stand-in, started with the Agora voice listeners.</summary>
public class SpeakToRobotTests : StartHostTest
{
    /// <summary>
    /// The controller's data is static, so it is cleared for each test.
    /// </summary>
    public SpeakToRobotTests() { SpeakToRobotController.ClearData(); }

    [Fact]
    public void StartMutesOthersAndListsMeThroughTheRoom()
    {
        Send(SpeakToRobotController.StartSpeakToRobot, "actor,1,1");
        Step();
        Assert.True(SpeakToRobotController.bMuteRemoteAccRobot && SpeakToRobotController.IsUserMuteSelf("1001"));
        // The room's extra data holds the muted ids as a JSON array, emptied again on stop.
        Assert.Equal("[\"1001\"]", RoomServer.ExtraData[SpeakToRobotController.SpeakRobotServerData]);
        Send(SpeakToRobotController.StopSpeakToRobot);
        Step();
        Assert.False(SpeakToRobotController.bMuteRemoteAccRobot || SpeakToRobotController.IsUserMuteSelf("1001"));
        Assert.Equal("[]", RoomServer.ExtraData[SpeakToRobotController.SpeakRobotServerData]);
    }

    [Fact]
    public void ListIsRestoredWhenAUserJoinsAndClearedOnLeave()
    {
        // A seeded list is read back when a user joins the Agora channel, and a channel change
        // clears it.
        RoomServer.ExtraData[SpeakToRobotController.SpeakRobotServerData] = "[\"2002\"]";
        Send(AgoraVoiceController.AgoraUserJoinChannel, "2002");
        Step();
        Assert.True(SpeakToRobotController.IsUserMuteSelf("2002"));
        Send(VrDispMessageType.ConnectToNewChanel);
        Assert.False(SpeakToRobotController.IsUserMuteSelf("2002"));
    }
}

/// <summary>The view-mode button and the third-person settings around room and scene changes.</summary>
public class SwitchViewModeTests : StartHostTest
{
    readonly SwitchToThirdPersionController View;
    ThirdPersionController Third => ThirdPersionController.Instance;

    object newChannel;
    public SwitchViewModeTests()
    {
        MessageDispatcher.AddListener(VrDispMessageType.ConnectToNewChanel.ToString(), m => newChannel = m.Data);
        // The controller is hosted and stepped once so its start-up runs before each test, and the
        // view-mode requests are recorded in Got.
        View = Host<SwitchToThirdPersionController>();
        Engine.Step();
        Listen("SwitcPersionViewModeReq");
    }

    [Fact]
    public void StartSetsUpTheViewAndTheButtonSwitches()
    {
        Assert.True(M.AutoSwitchtoThirdPerson);
        Assert.Equal(new Vector3(0, 0, -2.6f), Third.cameraOffset);
        // ExtralDatas[1] is shown in first person and ExtralDatas[2] after mode 3 is set.
        Assert.True(View.BaseMono.ExtralDatas[1].Target.gameObject.activeSelf && !View.BaseMono.ExtralDatas[2].Target.gameObject.activeSelf);
        Click(View, 0);
        Assert.True(Third.IsThirdPersionMode());
        Third.SetPersionViewMode((ThirdPersionController.PersionViewModeState)3);
        Assert.True(View.BaseMono.ExtralDatas[2].Target.gameObject.activeSelf && !View.BaseMono.ExtralDatas[1].Target.gameObject.activeSelf);
        Assert.NotNull(GM.bigScreenController.BigscreenCanvas.worldCamera);
    }

    [Theory]
    [InlineData(VrDispMessageType.ROOM_DISCONNECT)]
    [InlineData(VrDispMessageType.WS_LEAVECHANNGE)]
    public void LeavingGoesBackToFirstPerson(VrDispMessageType type)
    {
        Third.SwitchThirdPersionMode(true);
        Send(type);
        Assert.False(Third.IsThirdPersionMode());
    }

    [Fact]
    public void SceneLoadLocksSwitchingUntilLoaded()
    {
        // A self driver is set so the avatar reloads after the scene load can be counted.
        Third.selfDriver = new GameObject("self").AddComponent<CustomAvatarDriver>();
        Send(VrDispMessageType.PreLoadScene);
        Assert.False(Third.CheckCanSwitchThirdPerson());
        Click(View, 0);
        Assert.False(Third.IsThirdPersionMode());
        Send(VrDispMessageType.LevelLoaded);
        // Switching stays locked from PreLoadScene until after LevelLoaded and about two seconds,
        // and then exactly one request with value 10 is sent.
        Engine.Run(2.1f);
        Assert.True(Third.CheckCanSwitchThirdPerson());
        Assert.Equal(2, GM.avatarManager.selfModelLoads);
        Assert.Equal(new[] { "SwitcPersionViewModeReq:10" }, Got);
    }

    [Fact]
    public void CameraOffsetAndLock()
    {
        Send("ThirdPersionChangeCameraOffset", new Vector3(1, 2, 3));
        // An offset message also locks the camera's Y rotation; revert restores the default offset
        // and unlocks it.
        Assert.Equal((true, new Vector3(1, 2, 3)), (Third.lockCameraYRotate, Third.cameraOffset));
        Send("RevertThirdPersionCameraOffset");
        Assert.Equal((false, new Vector3(0, 0, -2.6f)), (Third.lockCameraYRotate, Third.cameraOffset));
        Send("LockThirdPersionChangeModeReq", 1);
        Assert.True(Third.LockThirdPersonMode);
    }

    [Theory]
    [InlineData("ConnectWSRoomBySDK", "Other", 2.1f, false)]
    [InlineData("ConnectWSRoomByMenu", "Hall", 0.1f, true)]
    [InlineData("ConnectWSRoomByCloudRender", "Other", 0f, false)]
    public void RoomConnectShowsTheButtonAndReloadsTheAvatar(string msg, string linked, float wait, bool staysThird)
    {
        Third.SwitchThirdPersionMode(true);
        M.nowRoomLinkScene.scene = linked;
        Send(msg);
        Engine.Run(wait);
        Assert.Equal((1, staysThird), (GM.avatarManager.selfModelLoads, Third.IsThirdPersionMode()));
        Assert.True(ED<UnityEngine.UI.Button>(View, 0).gameObject.activeSelf);
        // The button is anchored with anchorMin at x 1, y 0 of its parent.
        Assert.Equal(new Vector2(1, 0), ED<RectTransform>(View, 0).anchorMin);
    }

    [Fact]
    public void OwnAvatarLoadedAndLocalLoginAskForThirdPerson()
    {
        var other = new GameObject("2002").AddComponent<CustomAvatarDriver>();
        other.avatarId = "2002";
        // Another avatar's load sends no request; the own avatar 1001 does, and a login to a local
        // room server in Hall sends the second.
        Send(VrDispMessageType.AvatarLoaded, other.transform);
        var self = new GameObject("1001").AddComponent<CustomAvatarDriver>();
        self.avatarId = "1001";
        Send(VrDispMessageType.AvatarLoaded, self.transform);
        M.oldRoomServerUrl = "ws://127.0.0.1:3000";
        M.nowRoomLinkScene.scene = "Hall";
        Send(VrDispMessageType.ROOM_LOGIN_SUCCESS);
        Assert.Equal(new[] { "SwitcPersionViewModeReq:10", "SwitcPersionViewModeReq:10" }, Got);
    }

    [Theory]
    [InlineData("0,0,0,1", 5f, true)]
    [InlineData("30,0,0,1", 5f, false)]
    [InlineData("30,0,0,10", 5f, true)]
    public void ChannelSwitchByFileIsFollowedWithinItsRadius(string posScale, float radius, bool follows)
    {
        var ctl = new SwitchChannelController();
        ctl.OnEnable();
        Listen(VrDispMessageType.ConnectToNewChanel);
        // a names the switch kind, b the sender, c is "room,v,radius" and d the sender's position
        // and scale.
        Send(WsMessageType.RecieveChangeObj, new WsChangeInfo { a = SwitchChannelController.SwitchChannelByKodFile, b = "2002", c = "r2,v2," + radius, d = posScale });
        Assert.Equal(follows, Got.Count == 1);
        ctl.OnDisable();
    }

    [Fact]
    public void ChannelFileOpenedSendsTheSwitchAndIsFollowed()
    {
        var ctl = new SwitchChannelController();
        ctl.OnEnable();
        Listen(VrDispMessageType.ConnectToNewChanel);
        Server.State["pptfiles"]["channel.txt"] = "r2,v2,5";
        // The file text "r2,v2,5" is fetched, sent as SendChangeObj with the own id and root
        // position, and followed locally to room r2.
        Send(HotFixMessageKey.OpenKodChannelFile, new WsMediaFile { url = Server.Url + "/pptfile?name=channel.txt", name = "channel.txt", mtime = "1" });
        Engine.RunUntil(() => Got.Count > 0, 100);
        var sent = (WsChangeInfo)RoomServer.Sent.Find(m => m.Type == "SendChangeObj").Data;
        Assert.Equal(("1001", "r2,v2,5", "0,0,0,1"), (sent.b, sent.c, sent.d));
        Assert.Equal("r2", ((VRRootChanelRoom)newChannel).roomid);
        ctl.OnDisable();
    }

    [Fact]
    public void ChannelSwitchWritesAndReadsDotDecimalsOnACommaLocale()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, which would clash with the comma-separated fields,
        // so the sent text must use a dot.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var ctl = new SwitchChannelController();
        ctl.OnEnable();
        try
        {
            Listen(VrDispMessageType.ConnectToNewChanel);
            M.MainVRROOT.position = new Vector3(4.5f, 0, 0);
            Server.State["pptfiles"]["channel.txt"] = "r2,v2,5";
            Send(HotFixMessageKey.OpenKodChannelFile, new WsMediaFile { url = Server.Url + "/pptfile?name=channel.txt", name = "channel.txt", mtime = "1" });
            Engine.RunUntil(() => Got.Count > 0, 100);
            var sent = (WsChangeInfo)RoomServer.Sent.Find(m => m.Type == "SendChangeObj").Data;
            M.MainVRROOT.position = Vector3.zero; // a member 4.5 away reads it and follows
            Send(WsMessageType.RecieveChangeObj, new WsChangeInfo { a = SwitchChannelController.SwitchChannelByKodFile, b = "2002", c = sent.c, d = sent.d });
            // "4.5,0,0,1" is read back correctly, so both the own switch and the received one are
            // followed, giving two.
            Assert.Equal(("4.5,0,0,1", 2), (sent.d, Got.Count));
        }
        finally { CultureInfo.CurrentCulture = culture; ctl.OnDisable(); }
    }
}
