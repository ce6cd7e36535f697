using System.Collections.Generic;
using Agora.Rtc;
using com.ootii.Messages;
using HotFix_Project;
using UnityEngine;
using Xunit;

/// <summary>Screen sharing: the share controller hosted beside the start-up, voice joined; shares pass the room server.</summary>
public abstract class ShareHostTest : StartHostTest
{
    protected readonly AgoraShareController Share;

    protected ShareHostTest()
    {
        Share = Host<AgoraShareController>();
        Engine.Step();
        JoinVoice();
    }

    protected static ScreenSharePanel Panel(string name)
    {
        var p = new GameObject(name).AddComponent<ScreenSharePanel>();
        p.configdata.screenname = name;
        p.rawImage = new GameObject("Image").AddComponent<UnityEngine.UI.RawImage>();
        ScreenSharePanel.RegisterScreenSharePanel(p, 1);
        return p;
    }
    protected void Remote(uint id) { Rtc.RemoteUserJoined(id); Engine.Step(); Engine.Step(); }
    /// <summary>A user's share start/stop as the room server passes it on.</summary>
    protected static void ShareFrom(string user, string param)
    {
        Send(WsMessageType.SendCChangeObj, new WsCChangeInfo { a = AgoraShareController.SynchroScreenShare, b = param, c = user, d = "" });
        Engine.Step(); Engine.Step();
    }
    protected static List<string> Sharers => AgoraShareController.GetScreenShareUsers("");
    protected static WsCChangeInfo LastSent => (WsCChangeInfo)RoomServer.Sent.FindLast(m => m.Data is WsCChangeInfo).Data;
}

public class ShareTests : ShareHostTest
{
    [Fact]
    public void PanelsRegisterAndAreFound()
    {
        Assert.Equal((0, 0), (AgoraGameShareController.Instance.maxWidthSize, AgoraGameShareController.Instance.maxHeightSize));
        var p = Panel("P1_1");
        p.configdata.shareuserid = "2002";
        Assert.Same(p, AgoraShareController.GetScreenSharePanel("P1_1"));
        Assert.Same(p, AgoraShareController.GetScreenSharePanelByUser("2002"));
        Assert.Equal(new[] { p }, AgoraShareController.GetUserScreenSharePanel("2002"));
        Assert.True(AgoraShareController.CheckScreenPanelLocked(p));
        Assert.False(AgoraShareController.CheckScreenPanelLocked(Panel("P2")));
        Assert.Equal("", AgoraShareController.GetDefaultSharePanel());
        ScreenSharePanel.RegisterScreenSharePanel(p, 0);
        Assert.Null(AgoraShareController.GetScreenSharePanel("P1_1"));
    }

    [Fact]
    public void LocalShareListTellsTheUi()
    {
        Remote(2002);
        Listen(AgoraShareController.UserShareScreenEvent);
        AgoraShareController.AddScreenShare("2002", 1, "", false, "P1");
        AgoraShareController.AddScreenShare("3003", 0, "ex", false);
        Assert.Equal(new[] { "2002" }, Sharers);
        Assert.True(AgoraShareController.CheckUserIsShareScreen("3003") && !AgoraShareController.CheckUserIsShareScreen("3003", ""));
        Assert.Equal((1, "P1"), (AgoraShareController.GetScreenShareData("2002").sharetype, AgoraShareController.GetScreenShareData("2002").defaultpanel));
        AgoraShareController.RemoveScreenShare("2002", "");
        Assert.Empty(Sharers);
        Assert.Equal(2, Got.Count);
    }

    [Fact]
    public void OwnShareIsBroadcastToTheRoom()
    {
        AgoraShareController.BroadcastScreenShare("1,0,,P1");
        var info = LastSent;
        Assert.Equal((AgoraShareController.SynchroScreenShare, "1,0,,P1", "1001", ""), (info.a, info.b, info.c, info.d));
    }

    [Fact]
    public void ReceivedShareReplacesOthersInSingleModeAndShowsIt()
    {
        Remote(2002);
        Listen("Agora_StopShareScreen");
        AgoraShareController.AddScreenShare("1001", 0, "", true);
        ShareFrom("2002", "1,0,,");
        Assert.Equal(new[] { "2002" }, Sharers);
        Assert.Equal(new[] { "Agora_StopShareScreen:False" }, Got);
        Engine.Step();
        var surface = App.ScreenWhiteBoad.GetComponent<VideoSurface>();
        Assert.Equal((2002u, "room", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE), (surface.uid, surface.channelId, surface.sourceType));
        Assert.True(App.ScreenWhiteBoad.activeSelf && Logged("[Info white] Connect Screen"));
        ShareFrom("2002", "0,0,,");
        Assert.Empty(Sharers);
        Assert.False(App.ScreenWhiteBoad.activeSelf);
    }

    [Fact]
    public void ShareParamWithTooFewFieldsStopsTheScreen()
    {
        AgoraShareController.InitWhiteScreen("0,0");
        Assert.True(Logged("[Info white] Screen Share OFF"));
        Assert.False(App.ScreenWhiteBoad.activeSelf);
    }

    [Fact]
    public void PreviewShowsAShareWithoutAPanel()
    {
        Remote(2002);
        AgoraShareController.AddScreenShare("2002", 1, "", true);
        Send(AgoraShareController.StartPreviewScreenShareView, "2002");
        Engine.Step();
        var surface = App.ScreenWhiteBoad.GetComponent<VideoSurface>();
        Assert.Equal((2002u, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE), (surface.uid, surface.sourceType));
        Send(AgoraShareController.StopPreviewScreenShareView, "2002");
        Engine.Step();
        Assert.True(surface == null);
    }

    [Fact]
    public void SetupViewRoutesAShareToAFreePanelOnly()
    {
        Remote(2002);
        AgoraShareController.AddScreenShare("2002", 0, "", true);
        var p1 = Panel("P1");
        Send(AgoraShareController.SetupScreenShareViewEvent, new SetupScreenShareView { shareuserid = "2002", panelname = "P1", bshow = true });
        Engine.Step(); Engine.Step();
        Assert.Equal(("2002", true), (p1.configdata.shareuserid, p1.configdata.btaken));
        p1.configdata.shareuserid = "3003";
        Send(AgoraShareController.SetupScreenShareViewEvent, new SetupScreenShareView { shareuserid = "2002", panelname = "P1", bshow = true });
        Engine.Step(); Engine.Step();
        Assert.True(Logged("[Info red] Screen Share Error Code : 16"));
    }

    [Theory]
    [InlineData("2002", "1", true)]
    [InlineData("2002", "0", false)]
    [InlineData("1001", "1", false)]
    public void OthersPauseIsKept(string user, string on, bool paused)
    {
        Send(WsMessageType.RecieveCChangeObj, new WsCChangeInfo { a = AgoraShareController.SynchroShareOperaPause, c = user, d = on });
        Assert.Equal(paused, AgoraShareController.shareOperaPause > 0);
    }

    [Fact]
    public void LowestSortedUserSavesTheSharesAndTheyComeBackOnJoin()
    {
        AgoraShareController.AddScreenShare("2002", 1, "", true, "P1");
        Panel("P1").configdata.btaken = true;
        AgoraShareController.SaveScreenDataToServer("");
        Assert.Equal(",,vsvr,2002,100,1,,P1,P1", RoomServer.Kept["vr_screenshare_"]);
        mStaticThings.I.screenShareList.Clear();
        Remote(2002);
        Send(AgoraVoiceController.JoinChannelSuccess, "1001");
        Engine.Run(4.1f);
        Assert.Equal(new[] { "2002" }, Sharers);
        Assert.Equal("vr_screenshare_", ((VRSaveRoomData)RoomServer.Sent.FindLast(m => m.Type == "SendGetData").Data).key);
    }

    [Fact]
    public void ASharerJoiningIsShownAndLeavingIsStopped()
    {
        AgoraShareController.AddScreenShare("2002", 0, "", false);
        Listen(AgoraShareController.StopSelfAllShare);
        Remote(2002);
        Assert.True(AgoraShareController.GetScreenShareData("2002").bsharing && App.ScreenWhiteBoad.activeSelf);
        Assert.Equal(new[] { "Agora_StopSelfAllShare:False" }, Got);
        Rtc.RemoteUserOffline(2002);
        Engine.Step(); Engine.Step();
        Assert.Empty(Sharers);
    }

    [Theory]
    [InlineData(VrDispMessageType.ExitFromServer)]
    [InlineData(VrDispMessageType.GameDataLoadComplete)]
    public void RoomChangeClearsTheShares(VrDispMessageType type)
    {
        Send(AgoraShareController.SetRoomMultiScreenShare, true);
        Assert.True(AgoraShareController.bMultiUserShare);
        AgoraShareController.AddScreenShare("2002", 0, "", true);
        Send(type);
        Assert.False(AgoraShareController.bMultiUserShare);
        Assert.Empty(mStaticThings.I.screenShareList);
    }

    [Fact]
    public void StopAllOwnSharesSavesAndStopsEachKind()
    {
        Listen("Agora_StopShareCamera", "Agora_StopShareScreen", "StopSelfMediaPlayerByOhter");
        Send(AgoraShareController.StopSelfAllShare, true);
        Assert.Empty(Got);
        AgoraShareController.AddScreenShare("1001", 1, "", true);
        Send(AgoraShareController.StopSelfAllShare, true);
        Assert.Equal(new[] { "Agora_StopShareCamera:True", "Agora_StopShareScreen:True", "StopSelfMediaPlayerByOhter:0" }, Got);
        Assert.Equal(",,vsvr,1001,100,1,,,", RoomServer.Kept["vr_screenshare_"]);
    }

    [Fact]
    public void ClosingSomeonesShareBroadcastsItsStop()
    {
        AgoraShareController.AddScreenShare("2002", 1, "", true);
        Send(AgoraShareController.CloseUserScreenShareEvent, "2002");
        Assert.Equal(("0,1,,", "2002"), (LastSent.b, LastSent.c));
        Engine.Step(); Engine.Step();
        Assert.Empty(Sharers);
    }

    [Fact]
    public void FirstInRoomIsMarked()
    {
        Send(VrDispMessageType.DelayShowPreView, new ConnectAvatars { chdata = { ["First@Room#Data"] = "3003" } });
        Assert.False(RoomServer.Kept.ContainsKey("First@Room#Data"));
        Send(VrDispMessageType.DelayShowPreView, new ConnectAvatars());
        Assert.Equal("1001", RoomServer.Kept["First@Room#Data"]);
    }

    [Fact]
    public void PublishSettingsReachTheEngine()
    {
        Listen(VoiceDispMessageType.ReJoinRoom);
        AgoraShareController.SetVideoConfig(1280, 720, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED);
        Assert.Equal("SetVideoEncoderConfiguration(1280, 720, 30, VIDEO_MIRROR_MODE_DISABLED)", Rtc.Calls[^1]);
        AgoraShareController.UpdateChannelMediaOptions(AgoraShareType.Camera, true);
        Assert.True(Rtc.options.publishCameraTrack.GetValue() && Rtc.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
        AgoraShareController.ReconnectVoiceRoom();
        Assert.Equal(new[] { "ReJoinRoom:" }, Got);
    }

    [Fact]
    public void PauseWhileWaitingForPermissionMutesTheLocalVideo()
    {
        AgoraShareController.bWaitForPermission = true;
        Engine.Pause(true);
        Assert.True(Rtc.Called("MuteLocalVideoStream(True)"));
        Engine.Pause(false);
        Assert.Equal("MuteLocalVideoStream(False)", Rtc.Calls[^1]);
    }

    [Fact]
    public void ErrorsAreToastedWhenShown()
    {
        AgoraShareController.LogToConsole("x", 7, 3);
        Assert.True(Logged("[Info red] Screen Share Error Code : 7"));
        AgoraShareController.bShowLog = false;
        AgoraShareController.LogToConsole("x", 8, 3);
        AgoraShareController.bShowLog = true;
        Assert.False(Logged("Error Code : 8"));
    }

    [Fact]
    public void InMultiModeAStoppedSharersPanelGoesToTheNextSharer()
    {
        Send(AgoraShareController.SetRoomMultiScreenShare, true);
        Remote(2002); Remote(3003);
        var p1 = Panel("P1");
        AgoraShareController.AddScreenShare("2002", 0, "", true, "P1");
        AgoraShareController.AddScreenShare("3003", 0, "", true, "P1");
        p1.configdata.shareuserid = "2002";
        AgoraShareController.RemoveScreenShare("2002");
        Assert.Equal("3003", p1.configdata.shareuserid);
    }
}
