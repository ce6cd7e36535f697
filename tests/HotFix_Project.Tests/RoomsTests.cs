/*
 * Drives the in-room bottom bar, the right tool menu and the CR move notice by hosting each panel,
 * clicking its buttons and sending dispatcher messages. It then checks the GameObjects bound to
 * the panel's ExtralDatas slots and the shared singletons GUIManager, GameManager and
 * mStaticThings. Most tests call Engine.Step once after hosting and before the first click. The
 * constructor registers a SettingButtonClick listener, and both the setting-button test and the
 * close-button test read the payloads it collects.
 */
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using Main_UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>In-room menus: the bottom bar (RoomInPanel), the right tool menu (RightMenuPanel), the CR move notice.</summary>
public class InRoomMenuTests : HostTest
{
    /// <summary>
    /// Holds the Data of each SettingButtonClick message in send order. xUnit builds a new
    /// test-class instance for each test, so this list starts empty every time.
    /// </summary>
    readonly List<object> settingClicks = new List<object>();
    public InRoomMenuTests() => MessageDispatcher.AddListener("SettingButtonClick", m => settingClicks.Add(m.Data));

    /// <summary>
    /// Before the panel is hosted, slot 5's Info is filled with three new GameObjects named fps0 to
    /// fps2. The jump-button test later checks each of them.
    /// </summary>
    static RoomInPanel RoomIn() => Host<RoomInPanel>(m =>
        m.ExtralDatas[5].Info = Enumerable.Range(0, 3).Select(i => new ExtralData { Target = new GameObject("fps" + i).transform }).ToArray());
    /// <summary>
    /// Every assertion addresses panel parts by these slot numbers, so renumbering a panel's
    /// ExtralDatas breaks the tests that use them.
    /// </summary>
    static GameObject Go(HFGenerateBase s, int i) => s.BaseMono.ExtralDatas[i].Target.gameObject;

    [Fact]
    public void RoomInPanelShowsTheFpsToolWhileEnabled()
    {
        var p = RoomIn();
        // Slot 5 is visible while the panel is enabled, and the next two lines show that disabling
        // the panel hides it.
        Assert.True(Go(p, 5).activeSelf);
        p.BaseMono.gameObject.SetActive(false);
        Assert.False(Go(p, 5).activeSelf);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void RoomInMenuButtonTogglesTheUnderMenu(bool open, bool sent)
    {
        var p = RoomIn(); var rec = Recorder.Listen(104);
        // The under-menu's current state decides the payload. If it is open, the click sends
        // false; if it is closed, it sends true. Exactly one 104 message is expected.
        GUIManager.Instance.UnderMenuPanel.SetActive(open);
        Engine.Step(); Click(p, 0);
        Assert.Equal((104, (object)sent), rec.Got.Single());
    }

    [Fact]
    public void ControlPanelButtonPlacesThePanelAndSends602()
    {
        var p = RoomIn(); var rec = Recorder.Listen(602);
        Engine.Step(); Click(p, 1);
        // One click both moves the control panel to local position (1409, -114, 0) and sends a
        // single 602.
        Assert.Equal(new Vector3(1409, -114, 0), GUIManager.Instance.ControlPanel.transform.localPosition);
        Assert.Equal(602, rec.Got.Single().id);
    }

    [Fact]
    public void SettingButtonTogglesTheUnderPanelAndTurnsTheButton()
    {
        var p = RoomIn();
        Engine.Step();
        // Slot 3 is forced off so that the click is what turns it on, while slots 4 and 5 are
        // expected to go off at the same time.
        Go(p, 3).SetActive(false);
        Click(p, 2);
        Assert.True(Go(p, 3).activeSelf);
        Assert.False(Go(p, 4).activeSelf); Assert.False(Go(p, 5).activeSelf);
        // Advancing 1.5 seconds lets the slot-2 button finish turning. The z check allows either
        // side of 0/360 because Euler angles wrap.
        Engine.Run(1.5f);
        var z = Go(p, 2).transform.localEulerAngles.z;
        Assert.True(z < 1 || z > 359); // a full turn
        Click(p, 2);
        // The second click reverses the first: slot 3 closes, slots 4 and 5 return, and the
        // broadcasts read true then false.
        Assert.False(Go(p, 3).activeSelf);
        Assert.True(Go(p, 4).activeSelf && Go(p, 5).activeSelf);
        Assert.Equal(new object[] { true, false }, settingClicks);
    }

    [Fact]
    public void RoomMessagesShowTheMicRootAndJumpButtons()
    {
        var p = RoomIn();
        Engine.Step();
        // Both slots are switched off first, so only the room-enter message can bring them back.
        Go(p, 4).SetActive(false); Go(p, 5).SetActive(false);
        MessageDispatcher.SendMessage(VrDispMessageType.ENENTERROOM.ToString());
        Assert.True(Go(p, 4).activeSelf && Go(p, 5).activeSelf);
        // ShowMicRoot with false hides slot 4 only. ShowThirdPersonJumpBtn with false hides each
        // of the three fps objects in slot 5's Info.
        MessageDispatcher.SendMessageData("ShowMicRoot", false);
        Assert.False(Go(p, 4).activeSelf);
        MessageDispatcher.SendMessageData("ShowThirdPersonJumpBtn", false);
        Assert.All(p.BaseMono.ExtralDatas[5].Info, e => Assert.False(e.Target.gameObject.activeSelf));
    }

    /// <summary>
    /// Hosts the right menu, steps once, and then closes sub-panels 7, 8 and 11 so that every test
    /// starts with none of them open.
    /// </summary>
    static RightMenuPanel Menu()
    {
        var p = Host<RightMenuPanel>();
        Engine.Step();
        foreach (var i in new[] { 7, 8, 11 }) Go(p, i).SetActive(false); // the sub-panels start closed
        return p;
    }
    /// <summary>
    /// ClickGo fires the slot's own Button. ClickChild fires the Button on child c of the slot,
    /// which is how the font, hand and pen panels offer their choices.
    /// </summary>
    static void ClickGo(HFGenerateBase s, int i) => Go(s, i).GetComponent<Button>().onClick.Invoke();
    static void ClickChild(HFGenerateBase s, int i, int c) => Go(s, i).transform.GetChild(c).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void MenuButtonsOpenOnePanelAtATimeAndActOnce()
    {
        // Opening a sub-panel closes the one opened before it. Button 10 toggles the pen panel,
        // setting the pen to laser when it opens and to an empty string when it closes.
        var p = Menu();
        ClickGo(p, 1); // Font: added in Start and OnEnable, it opened and closed again at once
        Assert.True(Go(p, 7).activeSelf);
        ClickGo(p, 2);
        Assert.True(Go(p, 8).activeSelf); Assert.False(Go(p, 7).activeSelf);
        ClickGo(p, 10);
        Assert.True(Go(p, 11).activeSelf); Assert.False(Go(p, 8).activeSelf);
        Assert.Equal("laser", GameManager.Instance.SelfDrawLineController.pen);
        ClickGo(p, 10);
        Assert.False(Go(p, 11).activeSelf);
        Assert.Equal("", GameManager.Instance.SelfDrawLineController.pen);
        // Disabling and then re-enabling the panel must not leave duplicate handlers. If it did,
        // the next click on 2 would toggle panel 8 twice and leave it closed.
        p.BaseMono.gameObject.SetActive(false); p.BaseMono.gameObject.SetActive(true);
        ClickGo(p, 2);
        Assert.True(Go(p, 8).activeSelf);
    }

    [Theory]
    [InlineData(0, LanguageType.CN)]
    [InlineData(1, LanguageType.EN)]
    public void FontPanelSwitchesTheLanguage(int child, LanguageType lang)
    {
        var p = Menu();
        ClickChild(p, 7, child);
        Assert.Equal(lang, mStaticThings.I.NowLanguageType);
        // 1 - child picks the other of the two choices. The chosen label gets DefaultTextColor and
        // the other label does not.
        Assert.Equal(mStaticData.DefaultTextColor, Go(p, 7).transform.GetChild(child).GetChild(0).GetComponent<Text>().color);
        Assert.NotEqual(mStaticData.DefaultTextColor, Go(p, 7).transform.GetChild(1 - child).GetChild(0).GetComponent<Text>().color);
    }

    [Fact]
    public void HandPanelHighlightsTheChosenGesture()
    {
        var p = Menu();
        // Choosing gesture 1 tints its icon (child 1 of that entry) with DefaultImageColor and
        // resets gesture 0's icon to white.
        ClickChild(p, 8, 1);
        Assert.Equal(mStaticData.DefaultImageColor, Go(p, 8).transform.GetChild(1).GetChild(1).GetComponent<Image>().color);
        Assert.Equal(Color.white, Go(p, 8).transform.GetChild(0).GetChild(1).GetComponent<Image>().color);
    }

    [Theory]
    [InlineData(0, "laser", true)]
    [InlineData(1, "space", true)]
    [InlineData(2, "", false)]
    public void PenPanelPicksThePen(int child, string pen, bool open)
    {
        // Children 0 and 1 set laser and space and keep the pen panel open. Child 2 clears the pen
        // to an empty string and closes the panel.
        var p = Menu();
        ClickGo(p, 10);
        ClickChild(p, 11, child);
        Assert.Equal(pen, GameManager.Instance.SelfDrawLineController.pen);
        Assert.Equal(open, Go(p, 11).activeSelf);
    }

    [Fact]
    public void MeasureGaugeHidesTheBadges()
    {
        var p = Menu();
        // The measure button hides the badge (child 2) on buttons 1 and 2.
        ClickGo(p, 0);
        Assert.False(Go(p, 1).transform.GetChild(2).gameObject.activeSelf);
        Assert.False(Go(p, 2).transform.GetChild(2).gameObject.activeSelf);
    }

    [Fact]
    public void ExitAsksOnceThenLeavesTheRoom()
    {
        VRPublishSettingController.I.PublishNetworkState = NetworkState.OutLine;
        var p = Menu(); var rec = Recorder.Listen(104, 200001);
        var dialog = GameManager.Instance.showExitRoomDialog;
        // The dialog is hidden first so that clicking exit is what shows it.
        int asked = 0; dialog.gameObject.SetActive(false);
        ClickGo(p, 3);
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Equal("exitTips", dialog.text);
        dialog.cancel();
        // After the dialog opens and is cancelled, the recorder holds 104 false followed by 104
        // true.
        Assert.Equal(new[] { (104, (object)false), (104, (object)true) }, rec.Got);
        // Confirming sends 200001 false last, marks exitedRoom (true, true), hides the dialog, and
        // swaps slot 15 for slot 14.
        dialog.ok();
        Assert.Equal((200001, (object)false), rec.Got.Last());
        Assert.Equal((true, true), GUIManager.Instance.exitedRoom);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.True(Go(p, 14).activeSelf); Assert.False(Go(p, 15).activeSelf);
    }

    [Fact]
    public void ExitIsRefusedWhileASceneLoadsAndOffWhenOnline()
    {
        VRPublishSettingController.I.PublishNetworkState = NetworkState.OutLine;
        // While a scene loads, the exit click only logs Sceneisloading and leaves the dialog's ok
        // callback null.
        GameManager.Instance.sceneLoader.isSceneLoading = true;
        var p = Menu();
        ClickGo(p, 3);
        Assert.True(Logged("[Info white] Sceneisloading"));
        Assert.Null(GameManager.Instance.showExitRoomDialog.ok);
        VRPublishSettingController.I.PublishNetworkState = NetworkState.online;
        Assert.False(Go(Menu(), 3).GetComponent<Button>().interactable);
    }

    [Fact]
    public void CloseMicCameraButtonsReachTheApp()
    {
        var p = Menu();
        var muted = new List<object>();
        MessageDispatcher.AddListener(VRVoiceModelEventType.VOICEMUTE.ToString(), m => muted.Add(m.Data));
        // Slot 17 broadcasts SettingButtonClick false.
        Click(p, 17);
        Assert.Equal(new object[] { false }, settingClicks);
        Click(p, 4);
        Click(p, 9); // a plain user in a room without voice-up may not unmute
        // After the first slot-9 click adds nothing, granting admin lets the second click send
        // false. Together with slot 4's true, this gives the expected list.
        mStaticThings.I.isAdmin = true;
        Click(p, 9);
        Assert.Equal(new object[] { true, false }, muted);
        // Slot 6 takes exactly one photo.
        Click(p, 6);
        Assert.Equal(1, GameManager.Instance.takePhoeoController.photos);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MicIconsFollowTheMicState(bool micOn)
    {
        // MicEnabled is set before hosting so the first icons reflect it: slot 4 shows when the
        // mic is on and slot 9 when it is off.
        mStaticThings.I.MicEnabled = micOn;
        var p = Menu();
        Assert.Equal(micOn, Go(p, 4).activeSelf); Assert.Equal(!micOn, Go(p, 9).activeSelf);
        // After OPENRECORD with the same value, both icons are the reverse of their start-up
        // state.
        MessageDispatcher.SendMessageData(VRVoiceModelEventType.OPENRECORD.ToString(), micOn);
        Assert.Equal(!micOn, Go(p, 4).activeSelf); Assert.Equal(micOn, Go(p, 9).activeSelf);
    }

    [Theory]
    [InlineData(NetworkState.online, true, 2)]
    [InlineData(NetworkState.OutLine, true, 0)]
    [InlineData(NetworkState.online, false, 0)]
    public void CrMoveNoticeIsSentOnEnableAndDisableWhenLinked(NetworkState state, bool linked, int sent)
    {
        VRPublishSettingController.I.publishNetworkState = state;
        GUIManager.Instance.bCRConnected = linked;
        // Hosting enables the control and the next line disables it. Each transition adds one
        // message (ids 0 then 1), but only when the state is online and CR is linked; if either is
        // missing, nothing is added.
        var p = Host<CRMoveControl>();
        p.BaseMono.gameObject.SetActive(false);
        Assert.Equal(sent, GUIManager.Instance.crMessages.Count);
        if (sent > 0) Assert.Equal(new[] { "{\"messageId\": 0}", "{\"messageId\": 1}" }, GUIManager.Instance.crMessages);
    }
}
