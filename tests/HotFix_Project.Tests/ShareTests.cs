/*
 * Tests AgoraShareController and the capture controllers for PC screen, phone screen, game view,
 * media player and camera, each hosted by ShareHostTest beside the start-up with voice already
 * joined. Tests drive them with messages and clicks, then check calls recorded by the fake Rtc
 * engine, messages kept or sent by RoomServer, the share list through the controller's static
 * helpers, and App.ScreenWhiteBoad. A share is announced as a WsCChangeInfo whose a is
 * SynchroScreenShare, b a comma-separated param whose first field is 1 to start and 0 to stop, and
 * c the user; ShareFrom replays such a message as if relayed by the room server. The local user is
 * 1001, and remote users must join through Remote before their shares are shown.
 */
using System.Collections.Generic;
using Agora.Rtc;
using com.ootii.Messages;
using HotFix_Project;
using static HotFix_Project.AgoraShareController;
using UnityEngine;
using Xunit;

/// <summary>Screen sharing: the share controller hosted beside the start-up, voice joined; shares pass the room server.</summary>
public abstract class ShareHostTest : StartHostTest
{
    protected readonly AgoraShareController Share;

    /// <summary>
    /// Order matters: the controller is hosted and stepped so its listeners exist before JoinVoice.
    /// Tests that expect a role change assume the joined user starts as audience.
    /// </summary>
    protected ShareHostTest()
    {
        Share = Host<AgoraShareController>();
        Engine.Step();
        JoinVoice();
    }

    /// <summary>
    /// Makes a panel whose screenname matches its GameObject name, gives it a RawImage, and
    /// registers it with 1; registering with 0 removes it again, as PanelsRegisterAndAreFound
    /// shows.
    /// </summary>
    protected static ScreenSharePanel Panel(string name)
    {
        var p = new GameObject(name).AddComponent<ScreenSharePanel>();
        p.configdata.screenname = name;
        p.rawImage = new GameObject("Image").AddComponent<UnityEngine.UI.RawImage>();
        ScreenSharePanel.RegisterScreenSharePanel(p, 1);
        return p;
    }
    /// <summary>
    /// Fires the engine's remote-join callback, then steps so the controller can show any share
    /// that user already has.
    /// </summary>
    protected void Remote(uint id) { Rtc.RemoteUserJoined(id); Step(); }
    /// <summary>A user's share start/stop as the room server passes it on.</summary>
    protected static void ShareFrom(string user, string param)
    {
        // d is left empty; Step lets the handling that runs after the message finish before the
        // test asserts.
        Send(WsMessageType.SendCChangeObj, new WsCChangeInfo { a = SynchroScreenShare, b = param, c = user, d = "" });
        Step();
    }
    /// <summary>
    /// Scoped to "", so shares added with another room tag such as "ex" are left out.
    /// </summary>
    protected static List<string> Sharers => GetScreenShareUsers("");
    /// <summary>
    /// Takes the most recent room-server message carrying a WsCChangeInfo, whichever broadcast
    /// produced it.
    /// </summary>
    protected static WsCChangeInfo LastSent => (WsCChangeInfo)RoomServer.Sent.FindLast(m => m.Data is WsCChangeInfo).Data;
}

public class ShareTests : ShareHostTest
{
    [Fact]
    public void PanelsRegisterAndAreFound()
    {
        // Both maximum sizes are 0 before any share is set up.
        Assert.Equal((0, 0), (AgoraGameShareController.Instance.maxWidthSize, AgoraGameShareController.Instance.maxHeightSize));
        var p = Panel("P1_1");
        p.configdata.shareuserid = "2002";
        Assert.Same(p, GetScreenSharePanel("P1_1"));
        Assert.Same(p, GetScreenSharePanelByUser("2002"));
        Assert.Equal(new[] { p }, GetUserScreenSharePanel("2002"));
        // The two panels differ in name and in having a shareuserid; only the first is expected to
        // count as locked.
        Assert.True(CheckScreenPanelLocked(p));
        Assert.False(CheckScreenPanelLocked(Panel("P2")));
        // No default panel has been chosen, so the result is "".
        Assert.Equal("", GetDefaultSharePanel());
        ScreenSharePanel.RegisterScreenSharePanel(p, 0);
        Assert.Null(GetScreenSharePanel("P1_1"));
    }

    [Fact]
    public void LocalShareListTellsTheUi()
    {
        Remote(2002);
        Listen(UserShareScreenEvent);
        // 3003's share carries the tag "ex", so lookups scoped to "" skip it, while the check
        // without a second argument still finds it.
        AddScreenShare("2002", 1, "", false, "P1");
        AddScreenShare("3003", 0, "ex", false);
        Assert.Equal(new[] { "2002" }, Sharers);
        Assert.True(CheckUserIsShareScreen("3003") && !CheckUserIsShareScreen("3003", ""));
        Assert.Equal((1, "P1"), (GetScreenShareData("2002").sharetype, GetScreenShareData("2002").defaultpanel));
        RemoveScreenShare("2002", "");
        Assert.Empty(Sharers);
        // The three list changes yield two UserShareScreenEvent messages.
        Assert.Equal(2, Got.Count);
    }

    [Fact]
    public void QuittingTheAppStopsTheOwnShares()
    {
        // The fourth argument true marks this as the local user's share; quitting is expected to
        // remove it.
        AddScreenShare("1001", 0, "", true);
        Application.Quit();
        Assert.Empty(Sharers);
    }

    [Fact]
    public void OwnShareIsBroadcastToTheRoom()
    {
        BroadcastScreenShare("1,0,,P1");
        var info = LastSent;
        // The param goes out unchanged, with the local id 1001 in c and d empty.
        Assert.Equal((SynchroScreenShare, "1,0,,P1", "1001", ""), (info.a, info.b, info.c, info.d));
    }

    [Fact]
    public void ReceivedShareReplacesOthersInSingleModeAndShowsIt()
    {
        Remote(2002);
        Listen("Agora_StopShareScreen");
        AddScreenShare("1001", 0, "", true);
        // In single-screen mode a remote start replaces the local share, and the local screen
        // share is stopped with false, so it is not announced back.
        ShareFrom("2002", "1,0,,");
        Assert.Equal(new[] { "2002" }, Sharers);
        Assert.Equal(new[] { "Agora_StopShareScreen:False" }, Got);
        // The white board's VideoSurface is bound one step later, to remote uid 2002 in channel
        // "room".
        Engine.Step();
        var surface = App.ScreenWhiteBoad.GetComponent<VideoSurface>();
        Assert.Equal((2002u, "room", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE), (surface.uid, surface.channelId, surface.sourceType));
        Assert.True(App.ScreenWhiteBoad.activeSelf && Logged("[Info white] Connect Screen"));
        // A stop param from the same user clears the list and hides the board.
        ShareFrom("2002", "0,0,,");
        Assert.Empty(Sharers);
        Assert.False(App.ScreenWhiteBoad.activeSelf);
    }

    [Fact]
    public void ASingleModeShareStopsCleanlyAfterTheRoomTurnsMultiScreen()
    {
        Remote(2002);
        ShareFrom("2002", "1,0,,");
        Send(SetRoomMultiScreenShare, true);
        ShareFrom("2002", "0,0,,");
        Assert.Empty(Sharers);
        // After the room turns multi-screen, the stop of a share begun in single mode still
        // removes it, and the last engine call mutes 2002's remote video.
        Assert.Equal("MuteRemoteVideoStream(2002, True)", Rtc.Calls[^1]);
    }

    [Fact]
    public void ShareParamWithTooFewFieldsStopsTheScreen()
    {
        // The param has only two fields, not the four-field form used elsewhere, and is treated as
        // a screen-off.
        InitWhiteScreen("0,0");
        Assert.True(Logged("[Info white] Screen Share OFF"));
        Assert.False(App.ScreenWhiteBoad.activeSelf);
    }

    [Fact]
    public void PreviewShowsAShareWithoutAPanel()
    {
        Remote(2002);
        AddScreenShare("2002", 1, "", true);
        // Preview binds the board to 2002's remote stream without any panel.
        Send(StartPreviewScreenShareView, "2002");
        Engine.Step();
        var surface = App.ScreenWhiteBoad.GetComponent<VideoSurface>();
        Assert.Equal((2002u, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE), (surface.uid, surface.sourceType));
        Send(StopPreviewScreenShareView, "2002");
        Engine.Step();
        // Unity's overloaded == reports the destroyed component as null once the preview stops.
        Assert.True(surface == null);
    }

    [Fact]
    public void SetupViewRoutesAShareToAFreePanelOnly()
    {
        Remote(2002);
        AddScreenShare("2002", 0, "", true);
        var p1 = Panel("P1");
        Send(SetupScreenShareViewEvent, new SetupScreenShareView { shareuserid = "2002", panelname = "P1", bshow = true });
        Step();
        // The free panel is claimed for 2002 and marked taken.
        Assert.Equal(("2002", true), (p1.configdata.shareuserid, p1.configdata.btaken));
        p1.configdata.shareuserid = "3003";
        Send(SetupScreenShareViewEvent, new SetupScreenShareView { shareuserid = "2002", panelname = "P1", bshow = true });
        Step();
        // With P1 now held by 3003, the same request logs error code 16 instead of reassigning the
        // panel.
        Assert.True(Logged("[Info red] Screen Share Error Code : 16"));
    }

    [Theory]
    [InlineData("2002", "1", true)]
    [InlineData("2002", "0", false)]
    [InlineData("1001", "1", false)]
    public void OthersPauseIsKept(string user, string on, bool paused)
    {
        BroadcastShareOperaPause(on == "1");
        // Own pause broadcasts carry the local id in c and "1" or "0" in d.
        Assert.Equal((SynchroShareOperaPause, "1001", on), (LastSent.a, LastSent.c, LastSent.d));
        Step();
        // The local user's own pause message is not applied to shareOperaPause.
        Assert.Equal(0f, shareOperaPause);
        Send(WsMessageType.RecieveCChangeObj, new WsCChangeInfo { a = SynchroShareOperaPause, c = user, d = on });
        // Only a "1" from another user sets the pause; a "0" or the local id's own echo leaves it
        // at 0.
        Assert.Equal(paused, shareOperaPause > 0);
    }

    [Fact]
    public void LowestSortedUserSavesTheSharesAndTheyComeBackOnJoin()
    {
        AddScreenShare("2002", 1, "", true, "P1");
        Panel("P1").configdata.btaken = true;
        // Here the local user 1001 is the one that saves; the record goes to the room server under
        // the key "vr_screenshare_".
        SaveScreenDataToServer("");
        Assert.Equal(",,vsvr,2002,100,1,,P1,P1", RoomServer.Kept["vr_screenshare_"]);
        M.screenShareList.Clear();
        Remote(2002);
        Send(AgoraVoiceController.JoinChannelSuccess, "1001");
        // Joining the channel makes the controller request that key (checked below); running 4.1
        // gives the delayed restore time to bring 2002's share back.
        Engine.Run(4.1f);
        Assert.Equal(new[] { "2002" }, Sharers);
        Assert.Equal("vr_screenshare_", ((VRSaveRoomData)RoomServer.Sent.FindLast(m => m.Type == "SendGetData").Data).key);
    }

    [Fact]
    public void ASharerJoiningIsShownAndLeavingIsStopped()
    {
        AddScreenShare("2002", 0, "", false);
        Listen(StopSelfAllShare);
        Remote(2002);
        // A share recorded before its user joined is shown on join and flagged bsharing, and the
        // local user's shares are stopped with false.
        Assert.True(GetScreenShareData("2002").bsharing && App.ScreenWhiteBoad.activeSelf);
        Assert.Equal(new[] { "Agora_StopSelfAllShare:False" }, Got);
        // The remote user going offline removes its share after a step.
        Rtc.RemoteUserOffline(2002);
        Step();
        Assert.Empty(Sharers);
    }

    [Theory]
    [InlineData(VrDispMessageType.ExitFromServer)]
    [InlineData(VrDispMessageType.GameDataLoadComplete)]
    public void RoomChangeClearsTheShares(VrDispMessageType type)
    {
        Send(SetRoomMultiScreenShare, true);
        Assert.True(bMultiUserShare);
        AddScreenShare("2002", 0, "", true);
        // Leaving the server and loading new game data both turn multi-screen off and empty the
        // list.
        Send(type);
        Assert.False(bMultiUserShare);
        Assert.Empty(M.screenShareList);
    }

    [Fact]
    public void StopAllOwnSharesSavesAndStopsEachKind()
    {
        Listen("Agora_StopShareCamera", "Agora_StopShareScreen", "StopSelfMediaPlayerByOhter");
        Send(StopSelfAllShare, true);
        // With no local share, stop-all sends nothing.
        Assert.Empty(Got);
        AddScreenShare("1001", 1, "", true);
        Send(StopSelfAllShare, true);
        // With a local type 1 share, stop-all stops camera and screen with true and the media
        // player with 0, in that order.
        Assert.Equal(new[] { "Agora_StopShareCamera:True", "Agora_StopShareScreen:True", "StopSelfMediaPlayerByOhter:0" }, Got);
        // The saved record still lists 1001's share, with empty panel fields.
        Assert.Equal(",,vsvr,1001,100,1,,,", RoomServer.Kept["vr_screenshare_"]);
    }

    [Fact]
    public void ClosingSomeonesShareBroadcastsItsStop()
    {
        AddScreenShare("2002", 1, "", true);
        Send(CloseUserScreenShareEvent, "2002");
        // Closing another user's share broadcasts a stop ("0,1,," for its type 1) with c set to
        // that user's id, not the local one.
        Assert.Equal(("0,1,,", "2002"), (LastSent.b, LastSent.c));
        Step();
        Assert.Empty(Sharers);
    }

    [Fact]
    public void FirstInRoomIsMarked()
    {
        // An existing First@Room#Data entry in the avatars' data keeps the local id from being
        // stored.
        Send(VrDispMessageType.DelayShowPreView, new ConnectAvatars { chdata = { ["First@Room#Data"] = "3003" } });
        Assert.False(RoomServer.Kept.ContainsKey("First@Room#Data"));
        Send(VrDispMessageType.DelayShowPreView, new ConnectAvatars());
        // With no entry present, the local id 1001 is kept as the room's first user.
        Assert.Equal("1001", RoomServer.Kept["First@Room#Data"]);
    }

    [Fact]
    public void PublishSettingsReachTheEngine()
    {
        // The encoder is set with the given size and mirror mode and a frame rate of 30.
        SetVideoConfig(1280, 720, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED);
        Assert.Equal("SetVideoEncoderConfiguration(1280, 720, 30, VIDEO_MIRROR_MODE_DISABLED)", Rtc.Calls[^1]);
        UpdateChannelMediaOptions(AgoraShareType.Camera, true);
        // Publishing the camera also switches the client role to broadcaster.
        Assert.True(Rtc.options.publishCameraTrack.GetValue() && Rtc.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
        Listen(AgoraVoiceController.JoinChannelSuccess);
        M.nowRoomGMEroomExID = "ex";
        // Reconnecting joins a channel named "room" plus the ex id, "roomex", and passes on
        // JoinChannelSuccess with the local id.
        ReconnectVoiceRoom();
        Step();
        Assert.Equal(("roomex", "JoinChannelSuccess:1001"), (Rtc.channelId, Got[^1]));
    }

    [Fact]
    public void PauseWhileWaitingForPermissionMutesTheLocalVideo()
    {
        bWaitForPermission = true;
        // While bWaitForPermission is set, pausing mutes local video and resuming unmutes it.
        Engine.Pause(true);
        Assert.True(Rtc.Called("MuteLocalVideoStream(True)"));
        Engine.Pause(false);
        Assert.Equal("MuteLocalVideoStream(False)", Rtc.Calls[^1]);
    }

    [Fact]
    public void ErrorsAreToastedWhenShown()
    {
        LogToConsole("x", 7, 3);
        // The second argument is the error code shown in the red toast.
        Assert.True(Logged("[Info red] Screen Share Error Code : 7"));
        bShowLog = false;
        LogToConsole("x", 8, 3);
        // bShowLog is static, so it is set back before asserting; left false, it would hide toasts
        // in later tests.
        bShowLog = true;
        Assert.False(Logged("Error Code : 8"));
    }

    [Fact]
    public void InMultiModeAStoppedSharersPanelGoesToTheNextSharer()
    {
        Send(SetRoomMultiScreenShare, true);
        Remote(2002); Remote(3003);
        var p1 = Panel("P1");
        AddScreenShare("2002", 0, "", true, "P1");
        AddScreenShare("3003", 0, "", true, "P1");
        p1.configdata.shareuserid = "2002";
        // In multi-screen mode, removing the sharer that holds P1 hands the panel to the other
        // sharer whose default panel is P1.
        RemoveScreenShare("2002");
        Assert.Equal("3003", p1.configdata.shareuserid);
    }
}

/// <summary>The PC screen share wired into the app's capture controller.</summary>
public class PCShareTests : ShareHostTest
{
    readonly AgoraSharePCScreenController PC;
    AgoraScreenShareControllerForPC Host => AgoraScreenShareControllerForPC.Instance;
    /// <summary>
    /// Hosted after the base constructor, so the share controller and voice are already running;
    /// Host reads the capture singleton.
    /// </summary>
    public PCShareTests() { PC = Host<AgoraSharePCScreenController>(); Engine.Step(); }

    /// <summary>
    /// Sets the panel, makes the user broadcaster, and invokes the capture-success callback
    /// directly.
    /// </summary>
    void StartCapture()
    {
        Host.ScreenSharePanelName = "P1";
        AgoraVoiceController.UpdateClientRole(true);
        Step();
        Host.StartShareScreenSuccess(0);
    }

    [Fact]
    public void StartWiresTheHostCapture()
    {
        // Start-up sets a frame rate of 25, wires the three capture callbacks, and hooks audio
        // state changes.
        Assert.Equal(25, Host.FrameRate);
        Assert.True(Host.onStartShareScreen != null && Host.StartShareScreenSuccess != null && Host.checkWindowCanShare != null);
        Assert.NotNull(AgoraEngineEventHandler.onAudioStateChange);
    }

    [Fact]
    public void CancelHidesTheScreenChoice()
    {
        Listen("StopSelfShareByOutSide", "ShowMicRoot");
        // Cancel hides the choice (ExtralDatas[0]), then sends StopSelfShareByOutSide with no data
        // and ShowMicRoot with true.
        Click(PC, 1);
        Assert.False(PC.BaseMono.ExtralDatas[0].Target.gameObject.activeSelf);
        Assert.Equal(new[] { "StopSelfShareByOutSide:", "ShowMicRoot:True" }, Got);
    }

    [Fact]
    public void BroadcasterSharesTheWholeScreenThenAListedWindowOnThePanelsChosen()
    {
        AgoraVoiceController.UpdateClientRole(true);
        Step();
        Send(AgoraSharePCScreenController.ShareDefaultScreen, "P1"); // no window listed: the whole screen
        // With no window listed, display 0 is captured at 1920x1080, 25 fps.
        Assert.True(Rtc.Called("StartScreenCaptureByDisplayId(0, 1920, 1080, 25)"));
        Assert.Equal(("P1", "1,0,,P1"), (GetScreenShareData("1001").defaultpanel, LastSent.b));
        Host.windows.AddRange(new[] { "Mail", "Slides" });
        Host.DefaultShareScreenIndex = 1;
        Send("Agora_StartShareScreen", "P2");
        // Once windows are listed, DefaultShareScreenIndex 1 selects capture by window id 1.
        Assert.Equal("StartScreenCaptureByWindowId(1, 1920, 1080, 25)", Rtc.Calls.FindLast(c => c.StartsWith("StartScreenCapture")));
        // Each start records its panel as defaultpanel and broadcasts "1,0,,<panel>".
        Assert.Equal(("P2", "1,0,,P2"), (GetScreenShareData("1001").defaultpanel, LastSent.b));
    }

    [Fact]
    public void AudienceShareStartsOnceOnThePanelAfterTheRoleChange()
    {
        Send(AgoraSharePCScreenController.ShareDefaultScreen, "P1");
        // As audience, nothing is captured until a step completes the role change.
        Assert.DoesNotContain(Rtc.Calls, c => c.StartsWith("StartScreenCapture"));
        Step();
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER, AgoraVoiceController.nowroleType);
        // Exactly one capture starts after the role change.
        Assert.Single(Rtc.Calls, c => c.StartsWith("StartScreenCapture"));
        Assert.Equal(("P1", "1,0,,P1"), (GetScreenShareData("1001").defaultpanel, LastSent.b));
        Assert.True(AgoraSharePCScreenController.IsPCWindowShare() && Rtc.options.publishScreenTrack.GetValue());
    }

    [Fact]
    public void ScreenPanelShareOnPCCapturesOnTheDefaultPanelAndHidesTheMenu()
    {
        AgoraVoiceController.UpdateClientRole(true);
        Step();
        var p = Host<Main_UI.ScreenPanel>();
        Engine.Step();
        chooseScreenSharePanel = Panel("P1");
        // On PC, button 14 captures on the chosen default panel and hides UnderMenuPanel.
        Click(p, 14);
        Assert.Equal(("P1", "1,0,,P1"), (GetScreenShareData("1001").defaultpanel, LastSent.b));
        Assert.False(GUIManager.Instance.UnderMenuPanel.activeSelf);
    }

    [Fact]
    public void CaptureStartedPublishesAnnouncesAndRecordsTheSound()
    {
        StartCapture();
        // On success the encoder is set to 1920x1080 at 30 fps and loopback recording starts on
        // "Microphone".
        Assert.True(Rtc.Called("SetVideoEncoderConfiguration(1920, 1080, 30, VIDEO_MIRROR_MODE_DISABLED)") && Rtc.Called("EnableLoopbackRecording(True, \"Microphone\")"));
        Assert.Equal(("1,0,,P1", true), (LastSent.b, AgoraSharePCScreenController.IsPCWindowShare()));
        Assert.True(Rtc.options.publishScreenTrack.GetValue() && Rtc.options.publishScreenCaptureAudio.GetValue());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StopEndsTheCaptureAndTellsTheRoomWhenAsked(bool broadcast)
    {
        StartCapture();
        // Sent is cleared so the check below sees only what the stop sent.
        RoomServer.Sent.Clear();
        Send("Agora_StopShareScreen", broadcast);
        Assert.True(Rtc.Called("EnableLoopbackRecording(False, \"Microphone\")") && !AgoraSharePCScreenController.IsPCWindowShare());
        // Only a stop sent with true broadcasts "0,0,,P1"; either way loopback ends and the panel
        // name is reset to "".
        Assert.Equal(broadcast, RoomServer.Sent.Exists(m => m.Data is WsCChangeInfo i && i.b == "0,0,,P1"));
        Assert.Equal("", Host.ScreenSharePanelName);
    }

    [Fact]
    public void StopOfAVrViewShareGoesToTheGameShare()
    {
        AddScreenShare("1001", (int)AgoraShareType.VRDevice, "", true);
        Listen(AgoraShareGameScreenController.StopShareGameScreen);
        // When the local share is typed VRDevice, the screen stop is passed to the game share's
        // stop with the same flag.
        Send("Agora_StopShareScreen", true);
        Assert.Equal(new[] { "Agora_StopShareGameScreen:True" }, Got);
    }

    [Fact]
    public void LoopbackFollowsTheSoundSwitchAndTheDevice()
    {
        StartCapture();
        Send(AgoraSharePCScreenController.RecordScreenShareSound, false);
        Assert.Equal("EnableLoopbackRecording(False, \"Microphone\")", Rtc.Calls[^1]);
        Send(AgoraSharePCScreenController.RecordScreenShareSound, true);
        // Turning the sound back on takes effect after a step.
        Engine.Step();
        Assert.Equal("EnableLoopbackRecording(True, \"Microphone\")", Rtc.Calls[^1]);
        Rtc.handler.EventOnAudioDeviceStateChanged("mic1", MEDIA_DEVICE_TYPE.AUDIO_RECORDING_DEVICE, MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED);
        // Unplugging a recording device disables loopback; the device going idle re-enables it
        // after a delay that Run(2.1f) covers.
        Assert.Equal("EnableLoopbackRecording(False, \"Microphone\")", Rtc.Calls[^1]);
        Rtc.handler.EventOnAudioDeviceStateChanged("mic1", MEDIA_DEVICE_TYPE.AUDIO_RECORDING_DEVICE, MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_IDLE);
        Engine.Run(2.1f);
        Assert.Equal("EnableLoopbackRecording(True, \"Microphone\")", Rtc.Calls.FindLast(c => c.StartsWith("EnableLoopback")));
    }

    [Fact]
    public void Helpers()
    {
        // A window string is accepted only when it has two fields and the first is 1.
        Assert.True(Host.checkWindowCanShare("1,Slides") && !Host.checkWindowCanShare("0,Desk") && !Host.checkWindowCanShare("1"));
        Assert.True(AgoraSharePCScreenController.IsApplicationRunInPC());
        PC.UpdateScreenCaptureParameters();
        // Capture parameters are updated with 1920x1080 at 30 fps.
        Assert.Equal("UpdateScreenCaptureParameters(1920, 1080, 30)", Rtc.Calls[^1]);
    }
}

/// <summary>Phone screen share (mobile): capture through the engine.</summary>
public class PhoneShareTests : ShareHostTest
{
    /// <summary>
    /// ismobile is set before hosting, so the phone controller starts in mobile mode.
    /// </summary>
    public PhoneShareTests() { M.ismobile = true; Host<AgoraSharePhoneControllerScreen>(); Engine.Step(); }

    void Start()
    {
        // The panel's screenwidth, 1280, becomes the capture width.
        Panel("P1").configdata.screenwidth = 1280;
        Send("Agora_StartShareScreen", "P1");
        // The step completes the change from audience to broadcaster that the capture waits for.
        Step();
    }

    [Fact]
    public void AudienceBecomesBroadcasterThenCaptures()
    {
        Start();
        Assert.True(Rtc.Called("StartScreenCapture(1280, 1080, 25)") && Rtc.options.publishScreenCaptureVideo.GetValue());
        // bWaitForPermission stays set while capturing; the test below expects the broadcast
        // "1,3,,P1".
        Assert.True(bWaitForPermission && CheckUserIsShareScreen("1001"));
        Assert.Equal("1,3,,P1", LastSent.b);
    }

    [Fact]
    public void StopEndsTheCaptureAndReconnectReannounces()
    {
        Start();
        // A reconnect announces the running share again.
        Send(VrDispMessageType.SC_ReconnectSuccess);
        Assert.Equal("1,3,,P1", LastSent.b);
        Send("Agora_StopShareScreen", true);
        Assert.Equal("0,3,,P1", LastSent.b);
        Assert.Equal("StopScreenCapture()", Rtc.Calls[^1]);
        // The stop ends with StopScreenCapture, clears the wait flag and removes the local share.
        Assert.False(bWaitForPermission || CheckUserIsShareScreen("1001"));
    }
}

/// <summary>The VR/game view pushed as an external video source.</summary>
public class GameShareTests : ShareHostTest
{
    public GameShareTests() { Host<AgoraShareGameScreenController>(); Engine.Step(); }

    [Fact]
    public void StartPushesTheViewAndAnnouncesAfterTheRejoin()
    {
        Send(AgoraShareGameScreenController.StartShareGameScreen, "P1");
        // Start registers an external video source, enables video, marks sharing and sets
        // shareOperaPause above 0.
        Assert.True(Rtc.Called("SetExternalVideoSource(True, False, VIDEO_FRAME)") && Rtc.Called("EnableVideo()"));
        Assert.True(AgoraGameShareController.Instance.sharing && shareOperaPause > 0);
        // The channel is rejoined as 1001; the announcement waits for the next step.
        Assert.Equal("JoinChannel(\"\", \"room\", 1001)", Rtc.Calls.FindLast(c => c.StartsWith("JoinChannel")));
        Step();
        // After that step the share goes out as "1,2,,P1" and the pause returns to 0.
        Assert.Equal(("1,2,,P1", 0f), (LastSent.b, shareOperaPause));
        Step();
        var surface = App.ScreenWhiteBoad.GetComponent<VideoSurface>();
        // One more step binds the board to the custom source, with uid 0.
        Assert.Equal((0u, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CUSTOM), (surface.uid, surface.sourceType));
    }

    [Fact]
    public void StopTakesTheSourceOffAndTheVoiceComesBack()
    {
        Send(AgoraShareGameScreenController.StartShareGameScreen, "P1");
        Send(AgoraShareGameScreenController.StopShareGameScreen, true);
        // Unlike the other stop params, this one carries the local id in its third field.
        Assert.Equal("0,2,1001,P1", LastSent.b);
        Assert.True(Rtc.Called("SetExternalVideoSource(False, False, VIDEO_FRAME)") && Rtc.Calls[^1] == "DisableVideo()");
        Assert.False(AgoraGameShareController.Instance.sharing || CheckUserIsShareScreen("1001"));
        Listen(AgoraVoiceController.JoinChannelSuccess);
        // The voice channel is rejoined on the next step and JoinChannelSuccess is passed on with
        // 1001.
        Step();
        Assert.Equal(("room", "JoinChannelSuccess:1001"), (Rtc.channelId, Got[^1]));
    }
}

/// <summary>A media file played by the engine's media player and shared.</summary>
public class MediaPlayerShareTests : ShareHostTest
{
    public MediaPlayerShareTests() { Host<AgoraMediaPlayerController>(); Engine.Step(); }

    void Play()
    {
        // The request is JSON with a url and a loop flag; four steps let the player open, play and
        // publish.
        Send(AgoraMediaPlayerController.PlayMediaPlayer, "{\"url\":\"http://files.test/a.mp4\",\"loop\":1}");
        for (int i = 0; i < 4; i++) Engine.Step();
    }

    [Fact]
    public void PlayOpensPlaysAndShares()
    {
        Play();
        Assert.True(Rtc.Called("CreateMediaPlayer()") && Rtc.Called("MediaPlayer.Open(http://files.test/a.mp4, 0)") && Rtc.Called("MediaPlayer.Play()"));
        // The created player has id 1, which is also published, and the share goes out as "1,4,,".
        Assert.Equal((1u, "1,4,,"), (AgoraMediaPlayerController.GetMediaId(), LastSent.b));
        Assert.Equal(1, Rtc.options.publishMediaPlayerId.GetValue());
    }

    [Theory]
    [InlineData(AgoraMediaPlayerController.PauseMediaPlayer, null, "MediaPlayer.Pause()")]
    [InlineData(AgoraMediaPlayerController.ResumeMediaPlayer, null, "MediaPlayer.Resume()")]
    [InlineData(AgoraMediaPlayerController.SeekMediaPlayerPosition, 30L, "MediaPlayer.Seek(30)")]
    [InlineData(AgoraMediaPlayerController.AdjustMediaLocalVol, 40, "MediaPlayer.AdjustPlayoutVolume(40)")]
    [InlineData(AgoraMediaPlayerController.AdjustMediaRemoteVol, 60, "MediaPlayer.AdjustPublishSignalVolume(60)")]
    [InlineData(AgoraMediaPlayerController.SetAudioDualMonoMode, 1, "MediaPlayer.SetAudioDualMonoMode(AUDIO_DUAL_MONO_L)")]
    [InlineData(AgoraMediaPlayerController.SetAudioTrackMode, 2, "MediaPlayer.SelectAudioTrack(2)")]
    public void ControlsReachThePlayer(string msg, object data, string call)
    {
        Play();
        Send(msg, data);
        // Each control message maps to exactly one player call, which is the last call recorded.
        Assert.Equal(call, Rtc.Calls[^1]);
    }

    [Fact]
    public void InfoIsAnsweredAndPausePausesThePlayer()
    {
        Play();
        Listen(AgoraMediaPlayerController.Res_AgoraMediaPlayerInfo);
        Send(AgoraMediaPlayerController.Req_AgoraMediaPlayerInfo);
        // The info reply is JSON holding local and remote volume, both 100 here, and a file length
        // of 0.
        Assert.Equal("Res_AgoraMediaPlayerInfo:{\"localvol\":100,\"remotevol\":100,\"filelength\":0}", Got[0]);
        Engine.Pause(true);
        // Pausing the app pauses the player.
        Assert.Equal("MediaPlayer.Pause()", Rtc.Calls[^1]);
    }

    [Theory]
    [InlineData(AgoraMediaPlayerController.StopMediaPlayer, true)]
    [InlineData(AgoraMediaPlayerController.StopSelfMediaPlayerByOhter, false)]
    public void StopEndsTheShare(string msg, bool broadcast)
    {
        Play();
        RoomServer.Sent.Clear();
        Send(msg, 0);
        // Both stops stop and destroy player 1, reset the id to 0 and remove the local share.
        Assert.True(Rtc.Called("MediaPlayer.Stop()") && Rtc.Called("DestroyMediaPlayer(1)"));
        Assert.Equal((0u, false), (AgoraMediaPlayerController.GetMediaId(), CheckUserIsShareScreen("1001")));
        // Only StopMediaPlayer broadcasts "0,4,,"; Sent was cleared so earlier messages don't
        // count.
        Assert.Equal(broadcast, RoomServer.Sent.Exists(m => m.Data is WsCChangeInfo i && i.b == "0,4,,"));
    }
}

/// <summary>The camera shared on a panel.</summary>
public class CameraShareTests : ShareHostTest
{
    readonly AgoraShareCameraController Cam;
    public CameraShareTests() { Cam = Host<AgoraShareCameraController>(); Engine.Step(); }

    /// <summary>
    /// The step completes the role change before the camera is shared.
    /// </summary>
    void Start() { Send(AgoraShareCameraController.StartShareCamera, "P1"); Step(); }

    [Fact]
    public void AudienceBecomesBroadcasterThenSharesTheCamera()
    {
        Start();
        // The camera is shared with a 1280x720 encoder at 30 fps and local video turned on.
        Assert.True(Rtc.Called("SetVideoEncoderConfiguration(1280, 720, 30, VIDEO_MIRROR_MODE_DISABLED)") && Rtc.Called("EnableLocalVideo(True)"));
        Assert.True(Rtc.options.publishCameraTrack.GetValue() && CheckUserIsShareScreen("1001"));
        Assert.Equal("1,1,,P1", LastSent.b);
        // The share is announced as "1,1,,P1", and button 0 is hidden.
        Assert.False(ED<UnityEngine.UI.Button>(Cam, 0).gameObject.activeSelf);
    }

    [Fact]
    public void BadNetworkSharesNothing()
    {
        VRPublishSettingController.I.publishNetworkState = NetworkState.Bad;
        Start();
        // With a bad network no share is recorded.
        Assert.False(CheckUserIsShareScreen("1001"));
    }

    [Fact]
    public void StopReannounceAndSwitch()
    {
        Start();
        Send(VrDispMessageType.ReturnHall);
        // Returning to the hall announces the camera share again.
        Assert.Equal("1,1,,P1", LastSent.b);
        Click(Cam, 0);
        // Button 0 switches the camera.
        Assert.Equal("SwitchCamera()", Rtc.Calls[^1]);
        Send(AgoraShareCameraController.StopShareCamera, true);
        // The stop param drops the panel name, unlike the start.
        Assert.Equal("0,1,,", LastSent.b);
        Assert.True(Rtc.Called("EnableLocalVideo(False)") && !CheckUserIsShareScreen("1001"));
    }
}
