/*
 * Tests ScreenPanel by hosting it, stepping the engine once, clicking its ExtralDatas buttons and
 * sending messages through MessageDispatcher. Each test then reads which buttons are active, the
 * big-screen object, the bigScreenController fields and the messages captured by Hear. The cases
 * cover the show/hide swap and its saved room data, placement stepping, share start and stop
 * buttons, syncing from share and big-screen messages (including a re-read when the panel is
 * re-enabled), and share buttons locked by network and device. A second class checks that
 * WsMediaController switches channel from a channel file only while it is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using HotFix_Project;
using Main_UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The big-screen placement and share buttons (ScreenPanel).</summary>
public class ScreenPanelTests : HostTest
{
    /// <summary>
    /// Holds every message Hear registered for, in arrival order; assertions count and order it, so
    /// a test hears only the types it checks.
    /// </summary>
    readonly List<IMessage> got = new List<IMessage>();
    /// <summary>
    /// Registers under the enum's string name, the same key Send builds with ToString, so the two
    /// always match.
    /// </summary>
    void Hear(object type) => MessageDispatcher.AddListener(type.ToString(), got.Add);
    /// <summary>
    /// Delay 0 with an empty sender, so listeners run before the next assertion.
    /// </summary>
    static void Send(object type, object data = null) => MessageDispatcher.SendMessage("", type.ToString(), data, 0);
    /// <summary>
    /// Controls are addressed by ExtralDatas index: 0 shows the screen, 13 hides it, 1 to 12 step
    /// placement, 14/15 start/stop screen share and 16/17 start/stop camera share, going by what
    /// these tests assert.
    /// </summary>
    static bool On(HFGenerateBase s, int i) => s.BaseMono.ExtralDatas[i].Target.gameObject.activeSelf;
    static void Set(HFGenerateBase s, int i, bool on) => s.BaseMono.ExtralDatas[i].Target.gameObject.SetActive(on);
    /// <summary>
    /// The Step lets the panel's start-up code run before anything is read or clicked.
    /// </summary>
    static ScreenPanel Panel() { var p = Host<ScreenPanel>(); Engine.Step(); return p; }
    /// <summary>
    /// Writes a static field; the camera-share click sends this panel's name, "Panel1", as its
    /// message data.
    /// </summary>
    static void DefaultPanel() => AgoraShareController.chooseScreenSharePanel = new GameObject("Panel1").AddComponent<ScreenSharePanel>();

    [Fact]
    public void ShowAndHideTheScreenSwapTheButtonsAndTellTheRoom()
    {
        var p = Panel();
        Hear(WsMessageType.UpdateRoomData);
        Assert.True(!On(p, 0) && On(p, 13)); // the screen is up
        // Hiding turns off BigscreenObj and swaps which of buttons 0 and 13 is shown.
        Click(p, 13);
        Assert.True(!mStaticThings.I.BigscreenObj.activeSelf && On(p, 0) && !On(p, 13));
        Click(p, 0);
        Assert.True(mStaticThings.I.BigscreenObj.activeSelf && !On(p, 0) && On(p, 13));
        // Each toggle saves BigScreenIsShow once: 0 for the hide, then 1 for the show, with sall
        // false both times so no " all" suffix appears.
        Assert.Equal(new[] { "BigScreenIsShow=0", "BigScreenIsShow=1" },
            got.Select(m => (VRSaveRoomData)m.Data).Select(d => d.key + "=" + d.value + (d.sall ? " all" : "")));
    }

    [Fact]
    public void PlacementButtonsStepTheScreen()
    {
        var p = Panel();
        var s = GameManager.Instance.bigScreenController;
        // One click each on the odd-numbered buttons moves pos from zero to (1,1,1), scale from 1
        // to 1.1, bend from 0 to 20 and rotate from 0 to 10.
        foreach (var i in new[] { 9, 11, 1, 3, 5, 7 }) Click(p, i);
        Assert.Equal((new Vector3(1, 1, 1), 1.1f, 20f, 10f), (s.pos, s.scale, s.bend, s.rotate));
        // The even-numbered partners step back by the same amounts, returning every value to its
        // default.
        foreach (var i in new[] { 10, 12, 2, 4, 6, 8 }) Click(p, i);
        Assert.Equal((Vector3.zero, 1f, 0f, 0f), (s.pos, s.scale, s.bend, s.rotate));
    }

    [Fact]
    public void CameraShareStartsOnTheDefaultPanelAndResetsTheScreenButtons()
    {
        var p = Panel();
        DefaultPanel();
        // Button 14 is hidden first, so the assertion below proves the click re-shows it and hides
        // 15.
        Set(p, 14, false);
        Hear(AgoraMessageType.Agora_StartShareCamera);
        Click(p, 16);
        // Single fails unless exactly one Agora_StartShareCamera was sent; its data is the default
        // panel's name.
        Assert.Equal("Panel1", got.Single().Data);
        Assert.True(On(p, 14) && !On(p, 15));
    }

    [Theory]
    [InlineData(15, AgoraMessageType.Agora_StopShareScreen)]
    [InlineData(17, AgoraMessageType.Agora_StopShareCamera)]
    public void StopButtonsAskTheShareToStop(int button, AgoraMessageType sent)
    {
        var p = Panel();
        Hear(sent);
        Click(p, button);
        // Both stop buttons send true, which in the share tests asks the stop to be announced to
        // the room.
        Assert.Equal(true, got.Single().Data);
    }

    [Fact]
    public void ButtonsFollowTheShareAndScreenState()
    {
        var p = Panel();
        Send(AgoraMessageType.Agora_ShareDefaultScreen);
        // A default-screen share hides its start button (14) and shows its stop button (15).
        Assert.True(!On(p, 14) && On(p, 15));
        Send(WsMessageType.StopSelfShareByOutSide);
        // An outside stop resets both pairs to their start buttons.
        Assert.True(On(p, 16) && !On(p, 17) && On(p, 14) && !On(p, 15));
        Send(WsMessageType.SetBigScreenState, new WsBigScreen { enabled = false });
        Assert.True(On(p, 0) && !On(p, 13));
        // Once the GameObject is inactive the panel no longer reacts, so the enabled=true message
        // below leaves button 0 shown.
        p.BaseMono.gameObject.SetActive(false);
        Send(WsMessageType.SetBigScreenState, new WsBigScreen { enabled = true });
        Assert.True(On(p, 0)); // no longer listened to
        // shown again: the screen is down and I share my camera
        mStaticThings.I.screenShareList.Add(new ScreenShareData { shareuserid = mStaticThings.I.mAvatarID, sharetype = 1 });
        mStaticThings.I.BigscreenObj.SetActive(false);
        p.BaseMono.gameObject.SetActive(true);
        Assert.True(On(p, 0) && !On(p, 13) && On(p, 14) && !On(p, 15) && !On(p, 16) && On(p, 17));
    }

    [Theory]
    [InlineData(NetworkState.OutLine, false, false, true)]
    [InlineData(NetworkState.online, true, true, true)]
    [InlineData(NetworkState.online, true, false, false)]
    public void SharingIsLockedOfflineAndOnMobileVR(NetworkState net, bool vr, bool mobile, bool locked)
    {
        // Only three cases are checked: offline and mobile VR lock the share buttons; online VR
        // that is not mobile leaves them usable.
        VRPublishSettingController.I.publishNetworkState = net;
        (mStaticThings.I.isVRApp, mStaticThings.I.ismobile) = (vr, mobile);
        var p = Panel();
        // All four share buttons, 14 to 17, take the same interactable value.
        Assert.All(new[] { 14, 15, 16, 17 }, i => Assert.Equal(!locked, ED<Button>(p, i).interactable));
    }
}

/// <summary>WsMediaController's channel files: switched through its SwitchChannelController while enabled.</summary>
public class MediaChannelTests : HostTest
{
    [Fact]
    public void ChannelFileSwitchesTheChannelWhileTheControllerIsEnabled()
    {
        var m = mStaticThings.I;
        (m.nowRoomMediaEnabled, m.WsAvatarIsReady, m.isAdmin, m.ThisKODfileUrl) = (true, true, true, Server.Url);
        // The file body "r7,v7,5" is expected to give roomid r7 and voiceid v7 from its first two
        // fields.
        Server.State["pptfiles"]["zone.txt"] = "r7,v7,5";
        var media = Host<WsMediaController>();
        var got = new List<VRRootChanelRoom>();
        MessageDispatcher.AddListener(VrDispMessageType.ConnectToNewChanel.ToString(), x => got.Add((VRRootChanelRoom)x.Data));
        Engine.Step();
        // The "channel" extension is what sends this file down the channel-switch path.
        MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_BCAST_OPEN_SELECTED.ToString(),
            new WsMediaFile { url = "/pptfile?name=zone.txt", name = "zone.txt", ext = "channel", mtime = "7" }, 0);
        // RunUntil stops as soon as the event arrives, with 100 as its bound.
        Engine.RunUntil(() => got.Count > 0, 100);
        Assert.Equal(("r7", "v7"), (got.Single().roomid, got[0].voiceid));
        media.BaseMono.gameObject.SetActive(false);
        MessageDispatcher.SendMessage(this, WsMessageType.RecieveChangeObj.ToString(),
            new WsChangeInfo { a = SwitchChannelController.SwitchChannelByKodFile, b = m.mAvatarID, c = "r8,v8,5", d = "0,0,0,1" }, 0);
        Assert.Single(got);
    }
}
