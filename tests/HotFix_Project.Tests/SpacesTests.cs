/*
 * Xunit tests of the space selector hot-fix UI, run against a test server whose State JSON each
 * test edits before acting. The constructor signs in a fixed user, installs one group, clears the
 * static selection fields, records dispatched connection messages in sent and hosts
 * AppStartConfig; helpers then build the hub (Hub), a room's info page (Page), a room tile (Tile)
 * or the search panel (Search). Tests drive the UI through button clicks, toggles and numbered
 * OneParamMsg codes, run the Engine clock, and assert on which objects are active, their texts,
 * the server's requests and the log. Scene objects are reached by ExtralDatas slot index through
 * Go.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using com.ootii.Messages;
using FrameWork;
using HotFix_Project;
using LitJson;
using Main_UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The space selector: the hub (ChannelPanel), its sub-panels, the room tiles and the space info page, signed in as Alice.</summary>
public class SpacesTests : HostTest
{
    /// <summary>
    /// GroupsApplyTheSavedGroupAndItsAvatar expects vr_group_fileserver back with the '@' replaced
    /// by the server's host. Being a property, every read parses a fresh copy, so a test that edits
    /// groupData leaves the next test's group untouched.
    /// </summary>
    protected static JsonData Groups => JsonMapper.ToObject("[{\"vr_group_id\":\"g1\",\"vr_group_name\":\"Demo Group\",\"vr_group_fileserver\":\"http://@/kod\",\"vr_group_fileurl\":\"http://@/kod/\",\"vr_group_filekind\":\"1\",\"user_group_enabled\":\"1\",\"vr_group_linkroomid\":\"r1\",\"user_group_name\":\"alice\",\"user_group_pass\":\"kodpass\",\"user_group_enhide\":\"1\"}]");
    /// <summary>
    /// Types of the connection messages seen, in dispatch order; tests compare it with the expected
    /// sequence or check that it stays empty.
    /// </summary>
    protected readonly List<string> sent = new List<string>();

    public SpacesTests()
    {
        // The same token goes to the server's first user and to the client, so the client's
        // requests carry a token the server accepts.
        Server.State["users"][0]["apitoken"] = mStaticThings.apitoken = "tok";
        (mStaticThings.urltokenfix, mStaticThings.apikey) = ("&apitoken=tok", "key");
        (mStaticThings.I.mAvatarID, mStaticThings.I.mNickName, mStaticThings.I.msex) = ("1001", "Alice", 1);
        // These static fields outlive a test, so each is reset here before AppStartConfig is
        // hosted.
        mStaticData.groupData = Groups;
        (mStaticData.groupIndex, mStaticData.AvatarInfo, mStaticData.SpaceDetailInfo) = (0, null, null);
        (mStaticData.channelPanel, mStaticData.RoomButtonItem, mStaticData.RoomData) = (null, null, null);
        // Listening on these types lets a test see whether a connection attempt was started,
        // refused or handed on.
        foreach (var type in new[] { "MenuConnectWSRoom", "MenuConnectWSRoomFaild", "ConnectWSRoomByMenu", VrDispMessageType.LeaveRoom.ToString() })
            MessageDispatcher.AddListener(type, m => sent.Add(m.Type));
        Host<AppStartConfig>();
    }

    /// <summary>
    /// Runs the engine until the condition holds and fails the test if it does not within the limit
    /// of 200 passed to RunUntil.
    /// </summary>
    protected static void Wait(System.Func<bool> done) => Assert.True(Engine.RunUntil(done, 200));
    /// <summary>
    /// Tests name panels and buttons by these slot indexes, so a slot's meaning is fixed by the
    /// hosted script's ExtralDatas order.
    /// </summary>
    protected static GameObject Go(HFGenerateBase s, int i) => s.BaseMono.ExtralDatas[i].Target.gameObject;
    /// <summary>
    /// First throws when no room has that id, so a wrong id fails the test at once.
    /// </summary>
    protected static JsonObject Room(string id) => Server.State["rooms"].AsArray().First(r => (string)r["vr_rooms_id"] == id).AsObject();
    /// <summary>
    /// Round-trips the server's room JSON into UI_RoomInfo, the type the client's connect and page
    /// calls take.
    /// </summary>
    protected static UI_RoomInfo Info(string id) => JsonMapper.ToObject<UI_RoomInfo>(Room(id).ToJsonString());
    /// <summary>Puts a room on the room server at 127.0.0.2 with the given avatars in it.</summary>
    protected static void Remote(string id, params string[] avatars)
    {
        // The room's socket server becomes the room server's URL with the ws scheme in place of
        // http.
        Room(id)["vr_rooms_socketioserver"] = Server.RoomUrl.Replace("http://", "ws://");
        // The avatar bag is created on first use and keyed by room id; calling Remote again
        // replaces that room's list, which tests use to change a room's head count mid-run. Each
        // name is "N" plus the id, e.g. 1002 gives N1002.
        var bag = (Server.State["roomavatars"] ??= new JsonObject()).AsObject();
        bag[id] = new JsonArray(avatars.Select(a => (JsonNode)new JsonObject { ["id"] = a, ["name"] = "N" + a }).ToArray());
    }

    /// <summary>The hub with its sub-panels on their scene objects, woken; the space info page is then hidden.</summary>
    protected static ChannelPanel Hub()
    {
        // Slot 0's list is replaced by two new children of the manager, named MySpacePanel and
        // ShowSecletAllSpacePanel, each wrapped in an ExtralData.
        var hub = Host<ChannelPanel>(m =>
        {
            var manager = m.ExtralDatas[0].Target;
            m.ExtralDatas[0].Info = new[] { "MySpacePanel", "ShowSecletAllSpacePanel" }.Select(n =>
            {
                var t = new GameObject(n).transform; t.SetParent(manager, false);
                return new ExtralData { Target = t };
            }).ToArray();
        });
        var page = hub.spaceInfoPanel.BaseMono.ExtralDatas; // the schedule rows and the size have a parent of their own
        // The schedule row template (slot 24) moves into the content of the scroll view at slot
        // 27, so the rows made from it are its siblings there.
        page[24].Target.SetParent(page[27].Target.GetComponent<ScrollRect>().content, false);
        var row = new GameObject("SizeRow").transform; row.SetParent(hub.spaceInfoPanel.BaseMono.transform, false);
        page[4].Target.SetParent(row, false);
        // One step wakes the hub and its sub-panels; the info page at hub slot 2 is hidden only
        // afterwards, so tests start from the selector.
        Engine.Step();
        Go(hub, 2).SetActive(false);
        return hub;
    }

    [Fact]
    public void HubWiresItsSubPanels()
    {
        var hub = Hub();
        // Besides registering itself in mStaticData, the hub hands itself to each of its five
        // sub-panels.
        Assert.Same(hub, mStaticData.channelPanel);
        Assert.Same(hub, hub.selectMySpace.getRoomSelectController);
        Assert.Same(hub, hub.roomShare.getRoomSelectController);
        Assert.Same(hub, hub.showSecletAllSpacePanel.getRoomSelectController);
        Assert.Same(hub, hub.setControl.getRoomSelectController);
        Assert.Same(hub, hub.spaceInfoPanel.getRoomSelectController);
        Assert.Same(hub.selectMySpace.BaseMono.gameObject, Go(hub, 0));
    }

    [Fact]
    public void FirstShowsTheSpaceSelectorWithTheGroupsLists()
    {
        // The user has one history room (r2) and one kept room (r1), so each list should end with
        // one tile.
        Server.State["myrooms"] = JsonNode.Parse("{\"1001\":{\"history\":[\"r2\"],\"collect\":[\"r1\"]}}");
        var hub = Hub();
        Engine.Run(0.1f);
        // The settings panel (slot 1) is shown first so the assert can see code 301 hide it.
        Go(hub, 1).SetActive(true);
        OneParamMsg.AutoAllocate(301, mStaticData.groupData);
        Assert.True(hub.selectMySpace.mySpace.isOn);
        Assert.False(Go(hub, 1).activeSelf);
        Wait(() => hub.selectMySpace.historyListParent.content.childCount == 1 && hub.selectMySpace.collectListParent.content.childCount == 1);
        // The history tile is named after room r2's name.
        Assert.Equal("Design Lab", hub.selectMySpace.historyListParent.content.GetChild(0).name);
        Engine.Run(0.6f);
        Assert.False(Go(hub, 4).activeSelf);
        // The group's spaces are asked for with group id g1.
        Assert.Contains(Server.Requests, r => r.StartsWith("/v1/getrooms?groupid=g1"));
    }

    [Fact]
    public void LoginShowsTheSelectorWithTheUsersGroups()
    {
        var hub = Hub(); var sel = hub.selectMySpace;
        // The selector and the organization tab are hidden first, so the wait below proves login
        // turned them back on.
        hub.SetEnableSelectRoomPanel(false); sel.organizationSpace.gameObject.SetActive(false);
        // The start panel is filled with a phone number and password and its slot 2 is clicked to
        // sign in.
        Click(LoginPanelTests.StartPanel("13800000001", "123456"), 2);
        Wait(() => sel.organizationSpace.gameObject.activeSelf); // the group's spaces tab: its group has spaces
        Assert.True(Go(hub, 0).activeSelf && sel.mySpace.isOn);
    }

    [Fact]
    public void LoginAppliesTheUsersGroup()
    {
        Hub();
        Click(LoginPanelTests.StartPanel("13800000001", "123456"), 2);
        Wait(() => KodExplorerVRController.I.isKODonline); // the group's cloud drive
        // Login applies group g1: its id, its linked room r1 and its cloud drive account name.
        Assert.Equal(("g1", "r1", "alice"), (mStaticThings.I.now_groupid, mStaticThings.I.GrouplinkedroomID, GameManager.Instance.userLoginController.nowkodname));
    }

    [Fact]
    public void RefreshOrganizationReloadsTheGroupsSpacesWhenItsTabIsOn()
    {
        var hub = Hub();
        // SetIsOnWithoutNotify turns the tab on without running its handlers, so only code 302 can
        // start the reload.
        hub.selectMySpace.organizationSpace.SetIsOnWithoutNotify(true);
        OneParamMsg.AutoAllocate(302, mStaticData.groupData);
        // Slot 3 is the loading mask, shown while the list reloads.
        Assert.True(Go(hub, 3).activeSelf);
        var grid = hub.showSecletAllSpacePanel;
        // At least two getrooms requests for g1 means the reload sent its own request after the
        // first load.
        Wait(() => Server.Requests.Count(r => r.StartsWith("/v1/getrooms?groupid=g1")) >= 2);
    }

    [Fact]
    public void LogOutHidesTheRoomPanel()
    {
        Hub();
        // Code 303 with no data logs out and hides the room panel.
        OneParamMsg.AutoAllocate(303, null);
        Assert.False(GUIManager.Instance.RoomInPanel.activeSelf);
    }

    [Fact]
    public void OpenSettingsShowsTheSettingsPanelAfterHalfASecond()
    {
        var hub = Hub();
        // Code 307 opens settings; the switch waits half a second, hence the 0.6 s run.
        OneParamMsg.AutoAllocate(307, true);
        Engine.Run(0.6f);
        Assert.True(Go(hub, 1).activeSelf);
        Assert.False(Go(hub, 0).activeSelf);
        Assert.False(Go(hub, 2).activeSelf);
    }

    [Fact]
    public void OpenSpaceInfoShowsTheRoomsPage()
    {
        var hub = Hub();
        // Code 308 carries a tile: its info page (slot 2) shows, the selector (slot 0) hides, the
        // mask (slot 3) shows and the room lands in mStaticData.RoomData.
        OneParamMsg.AutoAllocate(308, new RoomButtonItem { roomInfo = Info("r1") });
        Assert.True(Go(hub, 2).activeSelf);
        Assert.False(Go(hub, 0).activeSelf);
        Assert.True(Go(hub, 3).activeSelf);
        // Page slot 3 holds the room name.
        Assert.Equal("Meeting Hall", Go(hub.spaceInfoPanel, 3).GetComponent<Text>().text);
        Assert.Equal("r1", mStaticData.RoomData.vr_rooms_id);
    }

    [Fact]
    public void RefreshAllRerunsTheListShown()
    {
        var hub = Hub();
        // Code 309 reruns the list being shown, here the history list, behind the mask that hides
        // again after about 0.6 s.
        OneParamMsg.AutoAllocate(309, mStaticData.groupData);
        Assert.True(Go(hub, 3).activeSelf);
        Wait(() => Server.Requests.Any(r => r.StartsWith("/v1/historylist")));
        Engine.Run(0.6f);
        Assert.False(Go(hub, 3).activeSelf);
    }

    [Fact]
    public void LoadingMaskHidesItselfAfterThreeSeconds()
    {
        var hub = Hub();
        // Turning the mask on shows slot 3 and hides slot 4; after 3.1 s slot 3 has hidden itself.
        hub.SetLoadingPanelEnabled(true);
        Assert.True(Go(hub, 3).activeSelf); Assert.False(Go(hub, 4).activeSelf);
        Engine.Run(3.1f);
        Assert.False(Go(hub, 3).activeSelf);
        // OpenPanel by name shows settings (slot 1) and hides the selector;
        // SetEnableSelectRoomPanel(true) brings the selector back.
        hub.OpenPanel("SetPanel");
        Assert.True(Go(hub, 1).activeSelf); Assert.False(Go(hub, 0).activeSelf);
        hub.SetEnableSelectRoomPanel(true);
        Assert.True(Go(hub, 0).activeSelf);
    }

    [Fact]
    public void MenuConnectTakesTheRoomsSettingsAndEntersALocalRoom()
    {
        var hub = Hub();
        // The first argument lists the avatars in the room; 1002 is not the signed-in 1001, so the
        // connection goes ahead.
        hub.MenuConnectWSRoom(new List<string> { "1002" }, Info("r1"));
        // Right after the call only the start message is out; ConnectWSRoomByMenu follows once the
        // room's settings have come back.
        Assert.Equal("MenuConnectWSRoom", sent.Single());
        Wait(() => RoomServer.InRoom != null);
        var m = mStaticThings.I;
        // r1's settings fill the connection fields: room id, nowRoomGMEroomID, max counts 20 and
        // 10, and start channel.
        Assert.Equal(("r1", "gme-r1", 20, 10, "r1"), (m.nowRoomID, m.nowRoomGMEroomID, m.nowRoomMaxCount, m.nowRoomAeMaxCount, m.nowRoomStartChID));
        // A socket server on the test server's own host gives localroomserver true, with the http
        // form used for gets.
        Assert.Equal(("ws://" + Server.Host, "http://" + Server.Host, true), (m.nowRoomServerUrl, m.nowRoomServerGetUrl, m.localroomserver));
        Assert.Equal("s1", m.nowRoomLinkScene.scene);
        Assert.Equal("r1", m.LastIDLinkChanelRoomList.Single().roomid);
        Assert.True(m.SendAvatar);
        Assert.Equal(2, ChannelPanel.vipNumber);
        Assert.Equal(new[] { "MenuConnectWSRoom", "ConnectWSRoomByMenu" }, sent);
        Assert.Equal(("ws://" + Server.Host, "r1"), RoomServer.InRoom);
        // Running past the 8 s timeout checks that no failure path fired: the mask is down and the
        // failure log is absent.
        Engine.Run(8.1f);
        Assert.False(GameManager.Instance.userLoginController.PanelMask.activeSelf || Logged("VRRoomInfoController_4")); // no failure toast
    }

    [Theory]
    [InlineData("r9", "tok", "VRMenuController_1")]
    [InlineData("r1", "bad", "VRMenuController_1")]
    public void MenuConnectRefusedSaysSo(string room, string token, string log)
    {
        var hub = Hub();
        var info = Info("r1"); info.vr_rooms_id = room;
        // r9 is a room the server does not know and "bad" a token it rejects; both end in
        // MenuConnectWSRoomFaild, the same notice and a lowered mask.
        hub.MenuConnectWSRoom(new List<string>(), info, token);
        Wait(() => sent.Contains("MenuConnectWSRoomFaild"));
        Assert.True(Logged("[Info Exclamation] " + log));
        Assert.False(GameManager.Instance.userLoginController.PanelMask.activeSelf);
    }

    [Fact]
    public void MenuConnectWhenAlreadyInTheRoomOnlySaysSo()
    {
        var hub = Hub();
        // 1001 is the signed-in avatar, so the user is already in the room: only a notice is
        // logged and nothing is dispatched.
        hub.MenuConnectWSRoom(new List<string> { "1001" }, Info("r1"));
        Assert.True(Logged("[Info Exclamation] VRMenuController_0"));
        Assert.Empty(sent);
        // The mask is raised by hand to show that the 8 s timeout still lowers it.
        GameManager.Instance.userLoginController.PanelMask.SetActive(true);
        Engine.Run(8.1f);
        Assert.False(GameManager.Instance.userLoginController.PanelMask.activeSelf); // the 8 s timeout
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(20, false)]
    public void ConnectToARemoteRoomChecksItsCapacity(int inRoom, bool enters)
    {
        // r1's max count is 20, so with 1 avatar inside the user enters, while with 20 the room is
        // full, the capacity notice is logged and LeaveRoom leaves the user in no room.
        Remote("r1", Enumerable.Range(0, inRoom).Select(i => "u" + i).ToArray());
        // A previous room is set so the wait can see any change, including a change to no room.
        RoomServer.InRoom = ("ws://old", "r0");
        Hub().MenuConnectWSRoom(new List<string>(), Info("r1"));
        Wait(() => RoomServer.InRoom?.room != "r0");
        Assert.Equal(enters ? "r1" : null, RoomServer.InRoom?.room); // full: LeaveRoom leaves the room
        Assert.Equal(!enters, Logged("UserLoginController_2"));
        // For a remote room the gets go to the room server's http URL.
        Assert.Equal(Server.RoomUrl, mStaticThings.I.nowRoomServerGetUrl);
    }

    // ---- SpaceInfoPanel ----
    /// <summary>The hub showing a room's info page, its details loaded.</summary>
    protected static SpaceInfoPanel Page(string room, out ChannelPanel hub)
    {
        hub = Hub();
        OneParamMsg.AutoAllocate(308, new RoomButtonItem { roomInfo = Info(room) });
        // The page is ready once its details arrive; 0.2 s more lets it draw them.
        Wait(() => mStaticData.SpaceDetailInfo != null);
        Engine.Run(0.2f);
        return hub.spaceInfoPanel;
    }
    static Text PageText(SpaceInfoPanel p, int i) => Go(p, i).GetComponent<Text>();

    [Fact]
    public void SpaceInfoShowsTheRoomsDetails()
    {
        var p = Page("r1", out var hub);
        var badges = Go(p, 26).transform;
        for (int i = 0; i < 8; i++) badges.GetChild(i).gameObject.SetActive(true); // the scene's eight platform badges
        // Clearing the details lets the wait below see the result of the second load.
        mStaticData.SpaceDetailInfo = null;
        p.GetSpaceInfoPanel(mStaticData.RoomButtonItem);
        Wait(() => mStaticData.SpaceDetailInfo != null);
        // Group name, intro, scene size and an empty share code.
        Assert.Equal(("Demo Group", "Hall intro", "50MB", ""), (PageText(p, 22).text, PageText(p, 8).text, PageText(p, 4).text, PageText(p, 5).text));
        Assert.False(Go(p, 6).activeSelf); // no share code to copy
        Assert.False(Go(p, 11).GetComponent<Toggle>().isOn);
        // After the reload only badges 0, 3, 6 and 7 are on for r1's platforms.
        Assert.Equal(new[] { 0, 3, 6, 7 }, Enumerable.Range(0, badges.childCount).Where(i => badges.GetChild(i).gameObject.activeSelf));
        // Opening the page puts the room at the head of the user's history on the server.
        Assert.Equal("r1", (string)Server.State["myrooms"]["1001"]["history"][0]);
        // The scene bundle's size is asked for by the file name s1_windows.bundle.
        Assert.Contains(Server.Requests, r => r.StartsWith("/api/public/get_file_meta?filename=s1_windows.bundle"));
    }

    [Fact]
    public void SpaceInfoOfAnotherRoomWithACachedIconReplacesTheDetails()
    {
        var p = Page("r1", out var hub);
        Room("r3")["vr_rooms_icon"] = Server.Url + "/icon.png";
        // The cache key is the MD5 of the icon URL with its image_process query followed by the
        // room name; a hit lets the page take the icon from the cache.
        VRLoadAssetsData.CachedFileDic[VRUtils.GetMD5(Server.Url + "/icon.png?image_process=resize,s_256/crop,mid,w_256,h_256Public Plaza")] = "cached";
        mStaticData.SpaceDetailInfo = null;
        p.GetSpaceInfoPanel(new RoomButtonItem { roomInfo = Info("r3") });
        Wait(() => mStaticData.SpaceDetailInfo != null);
        Engine.Run(0.2f);
        // The cache is static, so it is emptied for the tests after this one.
        VRLoadAssetsData.CachedFileDic.Clear();
        Assert.Equal(("Public Plaza", "Open Group", "Lab intro"), (PageText(p, 3).text, PageText(p, 22).text, PageText(p, 8).text));
    }

    [Fact]
    public void SpaceInfoShowsACachedIcon()
    {
        var p = Page("r1", out var hub);
        Room("r3")["vr_rooms_icon"] = Server.Url + "/v1/usergetregisterimg"; // a 120×40 PNG
        VRLoadAssetsData.CachedFileDic[VRUtils.GetMD5(Server.Url + "/v1/usergetregisterimg?image_process=resize,s_256/crop,mid,w_256,h_256Public Plaza")] = "cached";
        Go(p, 1).GetComponent<RawImage>().texture = new Texture2D(1, 1); // the icon shown before
        p.GetSpaceInfoPanel(new RoomButtonItem { roomInfo = Info("r3") });
        // Width 120 shows the new icon replaced the 1×1 texture set before.
        Wait(() => Go(p, 1).GetComponent<RawImage>().texture.width == 120);
        VRLoadAssetsData.CachedFileDic.Clear();
    }

    [Fact]
    public void SpaceInfoShownAgainAsksTheScheduleOfTheRoomChosen()
    {
        var p = Page("r1", out var hub);
        // Re-enabling the page reads mStaticData.RoomButtonItem, so the schedule asked for is
        // r2's, not that of r1 shown before.
        Go(hub, 2).SetActive(false);
        mStaticData.RoomButtonItem = new RoomButtonItem { roomInfo = Info("r2") }; // chosen meanwhile (a tile's fast entry)
        Go(hub, 2).SetActive(true);
        Wait(() => Server.Requests.Any(r => r.StartsWith("/space/r2/schedule")));
    }

    [Fact]
    public void SpaceInfoListsThePeopleInARemoteRoom()
    {
        Remote("r1", "1002", "1003");
        var p = Page("r1", out var hub);
        // The text is the head count over r1's max count, 2 of 20.
        Wait(() => PageText(p, 2).text == "2/20");
        var heads = Go(p, 23).GetComponent<ScrollRect>().content;
        // Child 1 of each head holds the avatar's name.
        Assert.Equal(new[] { "N1002", "N1003" }, Enumerable.Range(0, 2).Select(i => heads.GetChild(i).GetChild(1).GetComponent<Text>().text));
        // After one avatar leaves, within 3.2 s the count reads 1/20 and the second head is
        // hidden; slot 21 is the join button.
        Remote("r1", "1002");
        Engine.Run(3.2f);
        Assert.Equal("1/20", PageText(p, 2).text);
        Assert.False(heads.GetChild(1).gameObject.activeSelf);
        Go(p, 21).GetComponent<Button>().onClick.Invoke();
        Assert.Equal("MenuConnectWSRoom", sent.Single());
    }

    [Fact]
    public void JoinALockedSpaceAsksForItsPassword()
    {
        var p = Page("r2", out var hub);
        // r2 is locked, so joining opens the password box at slot 29 and dispatches nothing.
        Assert.True(Go(p, 28).activeSelf); // the lock icon
        Go(p, 21).GetComponent<Button>().onClick.Invoke();
        Assert.True(Go(p, 29).activeSelf);
        Assert.Equal("", string.Join(",", sent));
        // With a scene prefix set and details listing only an android build, joining logs a
        // platform notice.
        mStaticThings.I.now_ScenePrefix = "x";
        mStaticData.SpaceDetailInfo = JsonMapper.ToObject("{\"vr_scenes_urls\":[{\"type\":\"android\"}]}");
        Go(p, 21).GetComponent<Button>().onClick.Invoke();
        Assert.True(Logged("[Info Blue] Platform"));
    }

    [Fact]
    public void CollectToggleKeepsTheSpaceAndCountsIt()
    {
        var p = Page("r1", out var hub);
        var collect = Go(p, 11).GetComponent<Toggle>();
        // Keeping the room counts it: slot 7 and the toggle's label both show 1, and dropping it
        // goes back to 0.
        collect.isOn = true;
        Wait(() => PageText(p, 7).text == "1");
        Assert.True(Logged("[Info Blue] VSVRUIController_8"));
        Assert.Equal("1", collect.transform.Find("Label").GetComponent<Text>().text);
        collect.isOn = false;
        Wait(() => PageText(p, 7).text == "0");
        Assert.True(Logged("[Info Blue] VSVRUIController_10"));
        // The server already lists r1 as kept, so turning the toggle on is refused and it turns
        // itself off.
        Server.State["myrooms"]["1001"]["collect"] = new JsonArray("r1");
        collect.isOn = true; // already kept: refused
        Wait(() => Logged("[Info Red] VSVRUIController_9"));
        Assert.False(collect.isOn);
    }

    [Fact]
    public void ShareToggleMakesAndDropsAShareCode()
    {
        var p = Page("r1", out var hub);
        // Sharing makes a six-character code, shown at slot 5 and stored as the room's token on
        // the server.
        Go(p, 12).GetComponent<Toggle>().isOn = true;
        Wait(() => PageText(p, 5).text.Length == 6);
        Assert.Equal(PageText(p, 5).text, (string)Room("r1")["vr_rooms_token"]);
        // Slot 6 copies the code to the clipboard.
        Go(p, 6).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(PageText(p, 5).text, GUIUtility.systemCopyBuffer);
        Assert.True(Logged("[Info Blue] VSVRUIController_19"));
        // Turning sharing off clears both the shown code and the server's token.
        Go(p, 12).GetComponent<Toggle>().isOn = false;
        Wait(() => PageText(p, 5).text == "");
        Assert.Equal("", (string)Room("r1")["vr_rooms_token"]);
        Assert.True(Logged("[Info Blue] VRRoomInfoController_6"));
    }

    [Fact]
    public void SpaceInfoButtonsOpenItsPanelsAndGoBack()
    {
        var p = Page("r1", out var hub);
        // Each pair is a button slot and the panel slot it opens; the panel is hidden first so its
        // opening can be seen.
        foreach (var (button, panel) in new[] { (9, 14), (10, 15), (13, 18) })
        {
            Go(p, panel).SetActive(false);
            Go(p, button).GetComponent<Button>().onClick.Invoke();
            Assert.True(Go(p, panel).activeSelf);
        }
        var people = Go(p, 23).GetComponent<ScrollRect>().horizontalScrollbar;
        // The scroll buttons move the people bar by 0.1: slot 20 takes 0.5 to 0.6 and slot 19
        // takes it back to 0.5.
        people.value = 0.5f;
        Go(p, 20).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0.6f, people.value, 3);
        Go(p, 19).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0.5f, people.value, 3);
        // Slot 0 leaves the page and goes back to my spaces.
        Go(p, 0).GetComponent<Button>().onClick.Invoke();
        Assert.False(Go(hub, 2).activeSelf);
        Assert.True(Go(hub, 0).activeSelf && hub.selectMySpace.mySpace.isOn); // the selector again
    }

    [Theory]
    [InlineData("r1", "Weekly meeting,Review")]
    [InlineData("r2", "")]
    public void SpaceInfoListsTheSpacesSchedule(string room, string titles)
    {
        // r1 gets a second schedule, copied from its first and titled Review, so two rows are
        // expected; r2 has none and shows the empty marker at slot 25.
        var second = Server.State["schedules"]["r1"][0].DeepClone();
        second["scheduleTitle"] = "Review";
        Server.State["schedules"]["r1"].AsArray().Add(second);
        var p = Page(room, out var hub);
        Wait(() => Server.Requests.Any(r => r.StartsWith("/space/" + room + "/schedule")));
        Engine.Run(0.2f);
        Assert.Equal(titles == "", Go(p, 25).activeSelf);
        // Rows are the active siblings of the template at slot 24, which Hub placed in the scroll
        // content; slot 1 of each row is its title.
        var rows = Go(p, 24).transform.parent.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetILComponent<ScheduleItem>().BaseMono);
        Assert.Equal(titles, string.Join(",", rows.Select(r => r.ExtralDatas[1].Target.GetComponent<Text>().text)));
    }

    // ---- RoomButtonItem ----
    /// <summary>A room tile as CreatRoomList makes it, set up for a room.</summary>
    protected static RoomButtonItem Tile(string room, System.Action done = null)
    {
        var tile = Host<RoomButtonItem>();
        // The tile takes the room as LitJson data, as CreatRoomList would hand it, and is started
        // with the done callback and the list name history.
        tile.roominfo = JsonMapper.ToObject(Room(room).ToJsonString());
        tile.initStart(done, "history");
        return tile;
    }
    /// <summary>
    /// The full, outline and local markers are children of tile slot 4, found by name.
    /// </summary>
    static GameObject State(RoomButtonItem t, string name) => t.BaseMono.ExtralDatas[4].Target.Find(name).gameObject;

    [Fact]
    public void TileShowsItsRoomAndCount()
    {
        int done = 0;
        // With two avatars in remote r1 the count reads 2, no marker shows, and done fires once
        // within 0.6 s.
        Remote("r1", "1002", "1003");
        var t = Tile("r1", () => done++);
        Assert.Equal(("Meeting Hall", "Meeting Hall"), (t.BaseMono.name, Go(t, 1).GetComponent<Text>().text));
        Wait(() => Go(t, 2).GetComponent<Text>().text == "2");
        Assert.False(State(t, "full").activeSelf || State(t, "outline").activeSelf || State(t, "local").activeSelf);
        Engine.Run(0.6f);
        Assert.Equal(1, done);
        // With 18 avatars the count reads 18 and the full marker shows within 4.5 s.
        Remote("r1", Enumerable.Range(0, 18).Select(i => "u" + i).ToArray());
        Engine.Run(4.5f);
        Assert.Equal("18", Go(t, 2).GetComponent<Text>().text);
        Assert.True(State(t, "full").activeSelf);
    }

    [Fact]
    public void TileOfAnUnreachableRoomTurnsGrey()
    {
        // Pointing the socket server at port 1 on the room server's host makes the tile grey, show
        // its outline and disable entry.
        Room("r1")["vr_rooms_socketioserver"] = "ws://127.0.0.2:1";
        var t = Tile("r1");
        Wait(() => Go(t, 0).GetComponent<RawImage>().color == Color.grey);
        Assert.True(State(t, "outline").activeSelf);
        Assert.False(Go(t, 3).GetComponent<Button>().enabled);
    }

    [Fact]
    public void TileOfALocalRoomEntersWithoutACount()
    {
        var hub = Hub();
        Room("r1")["vr_rooms_socketioserver"] = "ws://127.0.0.1:1";
        var t = Tile("r1");
        Engine.Run(0.5f);
        Assert.True(State(t, "local").activeSelf && !State(t, "outline").activeSelf);
        Assert.True(Go(t, 3).GetComponent<Button>().enabled);
        Click(t, 3);
        Wait(() => sent.Count > 0);
        Engine.Run(0.2f);
        Assert.Single(sent, "MenuConnectWSRoom"); // once
    }

    [Fact]
    public void TileIconOpensTheSpaceInfoPage()
    {
        var hub = Hub(); var t = Tile("r1");
        // Slot 0, the icon, opens the info page and records the tile as the chosen one.
        Go(t, 0).GetComponent<Button>().onClick.Invoke();
        Assert.Same(t, mStaticData.RoomButtonItem);
        Assert.True(Go(hub, 2).activeSelf);
        Assert.Equal("Meeting Hall", Go(hub.spaceInfoPanel, 3).GetComponent<Text>().text);
    }

    [Fact]
    public void FastEntryKeepsTheHistoryAndConnects()
    {
        Remote("r1", "1002");
        var hub = Hub(); var t = Tile("r1");
        Wait(() => Go(t, 3).GetComponent<Button>().enabled);
        // Fast entry (slot 3) puts r1 at the head of the history and then connects.
        Click(t, 3);
        Wait(() => sent.Contains("MenuConnectWSRoom"));
        Assert.Equal("r1", (string)Server.State["myrooms"]["1001"]["history"][0]);
        Assert.Same(t, mStaticData.RoomButtonItem);
    }

    [Fact]
    public void FastEntryToALockedRoomAsksForThePassword()
    {
        var hub = Hub(); var t = Tile("r2");
        // The password box (slot 7) is hidden first; after the lock state request the lock mark
        // (slot 5) shows.
        Go(t, 7).SetActive(false);
        Wait(() => Go(t, 3).GetComponent<Button>().enabled && Server.Requests.Any(r => r.StartsWith("/space/r2/lockstate")));
        Engine.Step();
        Assert.True(Go(t, 5).activeSelf);
        // Entering a locked room shows the password box and dispatches nothing.
        Click(t, 3);
        Wait(() => Go(t, 7).activeSelf);
        Assert.Empty(sent);
    }

    [Fact]
    public void ResetTileStopsItsCountAndGreysIt()
    {
        Remote("r1", "1002");
        var t = Tile("r1");
        Wait(() => Go(t, 2).GetComponent<Text>().text == "1");
        // After ResetItem the count stops: a second avatar and 5 s leave it at 1, and the name
        // turns grey.
        t.ResetItem();
        Remote("r1", "1002", "1003");
        Engine.Run(5);
        Assert.Equal("1", Go(t, 2).GetComponent<Text>().text);
        Assert.Equal(Color.grey, Go(t, 1).GetComponent<Text>().color);
        // InitAddButClick wires the icon again, so a click still chooses the tile.
        t.InitAddButClick();
        Go(t, 0).GetComponent<Button>().onClick.Invoke();
        Assert.Same(t, mStaticData.RoomButtonItem);
    }

    [Fact]
    public void DisabledTileDropsItsPendingCallbacks()
    {
        int done = 0;
        var t = Tile("r1", () => done++);
        // Disabled before its callbacks run, the tile never calls done.
        t.BaseMono.gameObject.SetActive(false);
        Engine.Run(1);
        Assert.Equal(0, done);
    }

    [Fact]
    public void TileWhoseIconFailsToLoadStillEnds()
    {
        int done = 0;
        // The icon URL points to a path the server does not serve; the tile still has to call
        // done.
        Room("r1")["vr_rooms_icon"] = Server.Url + "/v1/noicon.png";
        Tile("r1", () => done++);
        Wait(() => done == 1);
    }

    [Fact]
    public void ListWithMoreRoomsThanTilesCopiesTheFirstTile()
    {
        // The first tile keeps its default texture in ExtralDataObjs slot 0; the list has one tile
        // for two rooms, so CreatRoomList copies the first for r3.
        var first = Host<RoomButtonItem>(m => m.ExtralDataObjs[0].Target = new Texture2D(1, 1));
        var list = new GameObject("List").transform;
        first.BaseMono.transform.SetParent(list, false);
        mStaticDataFunc.CreatRoomList(JsonMapper.ToObject("{\"data\":[" + Room("r1").ToJsonString() + "," + Room("r3").ToJsonString() + "]}"), list, null);
        var second = list.GetChild(1).GetILComponent<RoomButtonItem>();
        Assert.Equal(("Public Plaza", first.DefaultTexture), (second.roomname.text, second.roomicon.texture)); // a tile as the first
    }

    // ---- RoomShare ----
    /// <summary>The hub's search panel, its dropdown holding the two modes (code, keyword).</summary>
    protected static RoomShare Search(out ChannelPanel hub, int mode = 0)
    {
        hub = Hub();
        var share = hub.roomShare;
        // The dropdown starts empty, so both modes are added; turning the panel off and on reruns
        // its enable step with the chosen mode.
        var dd = Go(share, 2).GetComponent<Dropdown>();
        dd.options.AddRange(new[] { new Dropdown.OptionData("code"), new Dropdown.OptionData("keyword") });
        dd.value = mode;
        share.BaseMono.gameObject.SetActive(false); share.BaseMono.gameObject.SetActive(true);
        return share;
    }

    [Theory]
    [InlineData(0, "t0", "code")]
    [InlineData(1, "t1", "keyword")]
    public void SearchModeSetsThePlaceholderAndLoadsTheTip(int mode, string placeholder, string caption)
    {
        var share = Search(out var hub, mode);
        var field = Go(share, 0).GetComponent<InputField>();
        // Changing mode clears the field and sets placeholder t0 or t1 and the mode's caption.
        Assert.Equal(("", placeholder, caption), (field.text, field.placeholder.GetComponent<Text>().text, Go(share, 2).GetComponent<Dropdown>().captionText.text));
        // English is set before the tip (slot 8) is loaded; its text, code and caption come from
        // the server, and slot 13 copies the code.
        mStaticThings.I.NowLanguageType = LanguageType.en;
        Click(share, 8);
        Wait(() => Go(share, 10).GetComponent<Text>().text != "");
        Assert.Equal(("DEMO01", "Enter a space code to join a space.", "Demo space code"), (Go(share, 12).GetComponent<Text>().text, Go(share, 10).GetComponent<Text>().text, Go(share, 11).GetComponent<Text>().text));
        Click(share, 13);
        Assert.Equal("DEMO01", GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void SearchByShareCodeOpensTheSpace()
    {
        Room("r3")["vr_rooms_token"] = "abc123";
        var share = Search(out var hub);
        // abc12 is one character short of the six-character code, and searching it logs a notice.
        Go(share, 7).GetComponent<InputField>().text = "abc12";
        Click(share, 6);
        Assert.True(Logged("[Info magenta] VSVRUIController_12"));
        Go(share, 0).GetComponent<InputField>().text = "abc123";
        // Submitting the full code from the slot 0 field opens that room's info page.
        Go(share, 0).GetComponent<InputField>().onSubmit.Invoke("abc123");
        Wait(() => Go(hub, 2).activeSelf);
        Assert.Equal("Public Plaza", Go(hub.spaceInfoPanel, 3).GetComponent<Text>().text);
    }

    [Fact]
    public void SearchByUnknownCodeSaysSo()
    {
        var share = Search(out var hub);
        Go(share, 7).GetComponent<InputField>().text = "zzzzzz";
        Go(share, 7).GetComponent<InputField>().onSubmit.Invoke("zzzzzz");
        Wait(() => Logged("[Info magenta] VRRoomShareController_3"));
        // A second submit right after logs a wait notice instead of searching again.
        Go(share, 7).GetComponent<InputField>().onSubmit.Invoke("zzzzzz");
        Assert.True(Logged("[Info white] VRRoomShareController_1")); // once in 3 s
    }

    [Theory]
    [InlineData("plaza", 1)]
    [InlineData("nowhere", 0)]
    public void SearchByKeywordListsTheSpaces(string word, int found)
    {
        var share = Search(out var hub, 1);
        Go(share, 0).GetComponent<InputField>().text = word;
        Click(share, 1);
        // No match logs the not-found notice; a match opens the grid in search state with that
        // room's tile.
        if (found == 0) { Wait(() => Logged("[Info magenta] VRRoomShareController_3")); return; }
        var grid = share.ShowSecletAllSpacePanel;
        Wait(() => grid.BaseMono.gameObject.activeSelf && Tiles(grid).Any());
        Assert.Equal(SelectSpaceState.search, grid.SpaceState);
        Assert.Equal(new[] { "Public Plaza" }, Tiles(grid));
    }

    // ---- ShowSecletAllSpacePanel ----
    /// <summary>The names of the tiles shown in the grid (large or small).</summary>
    protected static IEnumerable<string> Tiles(ShowSecletAllSpacePanel grid) =>
        new[] { 0, 6 }.SelectMany(i => Go(grid, i).GetComponent<ScrollRect>().content.GetComponentsInChildren<GeneralScriptBehaviour>())
            .Where(h => h.script is RoomButtonItem && h.gameObject.activeSelf).Select(h => h.name);

    [Fact]
    public void OrganizationGridListsTheGroupsSpaces()
    {
        var hub = Hub(); var grid = hub.showSecletAllSpacePanel;
        // GetGroup lists group g1's two rooms, writes the group name at slot 7 and sets
        // organization state.
        grid.GetGroup();
        Wait(() => Tiles(grid).Count() == 2);
        Assert.Equal(new[] { "Meeting Hall", "Design Lab" }, Tiles(grid));
        Assert.Equal(("Demo Group", SelectSpaceState.organization), (Go(grid, 7).GetComponent<Text>().text, grid.SpaceState));
        // An id the server has no rooms for empties the grid and shows the empty marker at slot 5.
        mStaticData.groupData[0]["vr_group_id"] = "g9";
        grid.GetGroup();
        Wait(() => !Tiles(grid).Any());
        Assert.True(Go(grid, 5).activeSelf); // nothing in it
    }

    [Theory]
    [InlineData("history", "VSVRUISpaceShowPanel_0", SelectSpaceState.history, "Design Lab")]
    [InlineData("collect", "VSVRUISpaceShowPanel_1", SelectSpaceState.Collect, "Meeting Hall")]
    [InlineData("public", "VRSelectRoomController_0", SelectSpaceState.publicSpaces, "Meeting Hall,Public Plaza")]
    public void GridListsTheUsersSpaces(string list, string title, SelectSpaceState state, string rooms)
    {
        Server.State["myrooms"] = JsonNode.Parse("{\"1001\":{\"history\":[\"r2\"],\"collect\":[\"r1\"]}}");
        var hub = Hub(); var grid = hub.showSecletAllSpacePanel;
        // Each list sets its title (slot 1) and state, hides slot 4 and shows the grid before the
        // tiles arrive.
        if (list == "history") grid.GetHistorySpaceList(); else if (list == "collect") grid.GetCollectSpaceList(); else grid.GetPublicSpaceList();
        Assert.Equal((title, state, false, true), (Go(grid, 1).GetComponent<Text>().text, grid.SpaceState, Go(grid, 4).activeSelf, grid.BaseMono.gameObject.activeSelf));
        Wait(() => Tiles(grid).Any());
        Assert.Equal(rooms, string.Join(",", Tiles(grid)));
        // Changing the server's lists and calling Refresh reruns the current list; the mask at
        // slot 8 hides again after about 0.6 s.
        Server.State["myrooms"] = JsonNode.Parse("{\"1001\":{\"history\":[\"r1\",\"r2\"],\"collect\":[\"r2\",\"r1\"]}}");
        Go(grid, 8).SetActive(true);
        grid.Refresh();
        Wait(() => Tiles(grid).Count() == 2);
        Engine.Run(0.6f);
        Assert.False(Go(grid, 8).activeSelf); // the mask is off again
    }

    [Fact]
    public void GridArrowsScrollInVr()
    {
        // The arrows act in VR: slot 2 moves the bar right by 1/4.8 and shows slot 3, which moves
        // it back to 0.
        mStaticThings.I.isVRApp = true;
        var hub = Hub(); var grid = hub.showSecletAllSpacePanel;
        var bar = Go(grid, 0).GetComponent<ScrollRect>().horizontalScrollbar;
        Click(grid, 2);
        Assert.Equal(1 / 4.8f, bar.value, 3);
        Assert.True(Go(grid, 3).activeSelf);
        Click(grid, 3);
        Assert.Equal(0f, bar.value, 3);
        Engine.Run(0.5f);
        Assert.False(Go(grid, 2).activeSelf); // few spaces: no arrows
    }

    // ---- SettingPanel ----
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SettingsOpenOnMyInfoAndGoBack(bool fromSpaceInfo)
    {
        // rec records OpenPanel messages; leaving settings sends one only when settings were not
        // opened from the info page.
        var hub = Hub(); var set = hub.setControl; var rec = Recorder.Listen(OneMsgCode.OpenPanel);
        mStaticThings.I.now_groupid = "g1"; // applied at login
        // The flag tells settings whether it was opened from the space info page.
        OneParamMsg.AutoAllocate(307, fromSpaceInfo);
        Engine.Run(0.6f);
        Assert.True(set.BaseMono.gameObject.activeSelf && Go(set, 5).activeSelf);
        // The label of the first tab (child 1 of slot 1) is in the default text colour.
        Assert.Equal(mStaticData.DefaultTextColor, Go(set, 1).transform.GetChild(1).GetComponent<Text>().color);
        // The toggle at slot 2 shows and hides slot 6.
        Go(set, 2).GetComponent<Toggle>().isOn = true;
        Assert.True(Go(set, 6).activeSelf);
        Go(set, 2).GetComponent<Toggle>().isOn = false;
        Assert.False(Go(set, 6).activeSelf);
        Click(set, 0);
        Assert.False(set.BaseMono.gameObject.activeSelf);
        Assert.Equal(fromSpaceInfo, Go(hub, 2).activeSelf);
        Assert.Equal(fromSpaceInfo ? 0 : 1, rec.Got.Count);
        // Going back to the info page also leaves aid set to a1 from the server.
        if (fromSpaceInfo) Wait(() => mStaticThings.I.aid == "a1");
    }

    // ---- ComplaintPanelCtrl ----
    static ComplaintPanelCtrl Complaint()
    {
        // The complaint is about the room in RoomData, r1.
        mStaticData.RoomData = Info("r1");
        // Three kind toggles are added to the first three children of slot 1.
        var c = Host<ComplaintPanelCtrl>(m => { for (int i = 0; i < 3; i++) m.ExtralDatas[1].Target.GetChild(i).gameObject.AddComponent<Toggle>(); });
        Engine.Step();
        return c;
    }
    static Toggle Kind(ComplaintPanelCtrl c, int i) => Go(c, 1).transform.GetChild(i).GetComponent<Toggle>();

    [Fact]
    public void ComplaintIsSentForTheChosenKind()
    {
        var c = Complaint();
        // Sending with no kind chosen logs a notice.
        Click(c, 0);
        Assert.True(Logged("[Info Red] VSVRUIController_3")); // no kind chosen
        Kind(c, 2).isOn = true;
        Assert.Equal(mStaticData.DefaultTextColor, Kind(c, 2).transform.GetChild(1).GetComponent<Text>().color);
        Click(c, 0);
        Wait(() => Logged("VSVRUIController_5"));
        Assert.False(c.BaseMono.gameObject.activeSelf);
        // Choosing the third toggle sends type 2 for user 1001 and room r1, then the panel closes.
        Assert.Equal(("1001", "r1", "2"), ((string)Server.State["representations"][0]["user_id"], (string)Server.State["representations"][0]["room_id"], (string)Server.State["representations"][0]["type"]));
    }

    [Fact]
    public void EarlierComplaintIsShownAndNotSentAgain()
    {
        // An earlier complaint by this user about r1 is on the server: its time is logged on open,
        // and sending again is refused with no new record.
        Server.State["representations"] = JsonNode.Parse("[{\"user_id\":\"1001\",\"room_id\":\"r1\",\"type\":\"1\",\"create_time\":\"2026-12-01 10:20:30\"}]");
        var c = Complaint();
        Wait(() => Logged("[Info Yellow] VSVRUIController_12026-12-01 10:20"));
        Kind(c, 0).isOn = true;
        Click(c, 0);
        Assert.True(Logged("[Info Yellow] VSVRUIController_2"));
        Assert.Single(Server.State["representations"].AsArray());
    }

    [Fact]
    public void ComplaintCloseClearsTheChoice()
    {
        var c = Complaint();
        Kind(c, 1).isOn = true;
        // Close (slot 2) clears the chosen kind and hides the panel.
        Click(c, 2);
        Assert.False(Kind(c, 1).isOn);
        Assert.False(c.BaseMono.gameObject.activeSelf);
    }

    // ---- SelectMySpace ----
    [Fact]
    public void MySpacesTurnToPublicSpacesWhenTheUserHasNone()
    {
        // The user has no history or kept rooms here, so after 1.1 s the public tab is on, the
        // grid shows, the middle area is offset by 95 and slots 4 and 9 show.
        mStaticThings.I.isVRApp = true;
        var sel = Hub().selectMySpace;
        Engine.Run(1.1f);
        Assert.True(sel.PublicSpace.isOn);
        Assert.True(sel.organizationSpaceCtrl.BaseMono.gameObject.activeSelf);
        Assert.Equal(new Vector2(95, 0), sel.MidRectTransform.offsetMin);
        Assert.True(Go(sel, 4).activeSelf && Go(sel, 9).activeSelf);
    }

    [Fact]
    public void MySpaceButtonsScrollAndOpenTheSettings()
    {
        // rec listens on codes 307, 103, 100, 201 and 301; slots 6, 4 and 9 scroll by 0.2, and
        // slots 3 and 27 open settings with false and then true.
        var sel = Hub().selectMySpace; var rec = Recorder.Listen(307, 103, 100, 201, 301);
        var bar = sel.historyListParent.horizontalScrollbar;
        Click(sel, 6); Assert.Equal(0.2f, bar.value, 3);
        Click(sel, 4); Assert.Equal(0f, bar.value, 3);
        Click(sel, 9); Assert.Equal(0.2f, sel.collectListParent.horizontalScrollbar.value, 3);
        Click(sel, 3); Click(sel, 27);
        Assert.Equal(new object[] { false, true }, rec.Got.Select(g => g.data));
        rec.Got.Clear();
        Click(sel, 0); // on my spaces: leaves the selector
        // On my spaces, back sends 103, 100 and 201 in that order; elsewhere it sends only 301 and
        // shows slot 14 again.
        Assert.Equal(new[] { 103, 100, 201 }, rec.Got.Select(g => g.id));
        rec.Got.Clear(); Go(sel, 14).SetActive(false);
        Click(sel, 0); // elsewhere: back to my spaces
        Assert.All(rec.Got, g => Assert.Equal(301, g.id));
        Assert.True(Go(sel, 14).activeSelf);
    }

    [Fact]
    public void MySpaceTabsSwitchTheirPanels()
    {
        var hub = Hub(); var sel = hub.selectMySpace; var rec = Recorder.Listen(301);
        // The organization tab shows slot 15, colours its label and lists the group's two rooms.
        sel.organizationSpace.isOn = true;
        Assert.True(Go(sel, 15).activeSelf);
        Assert.Equal(mStaticData.DefaultTextColor, sel.organizationSpace.transform.Find("MySpace").GetComponent<Text>().color);
        Wait(() => Tiles(sel.organizationSpaceCtrl).Count() == 2);
        // Going back to my spaces sends 301 with the group data and hides the grid.
        sel.mySpace.isOn = true; sel.organizationSpace.isOn = false;
        Assert.Same(mStaticData.groupData, rec.Got.Single().data);
        Assert.False(sel.organizationSpaceCtrl.BaseMono.gameObject.activeSelf);
        // Hiding the grid through ShowOrHideSecletAllSpacePanel(false) shows slot 14 again and
        // hides slot 15.
        Go(sel, 14).SetActive(false); sel.ShowOrHideSecletAllSpacePanel(false);
        Assert.True(Go(sel, 14).activeSelf); Assert.False(Go(sel, 15).activeSelf);
        // The public tab turns on its icon and hub slot 4 and sets public state; slots 11 and 10
        // then switch the grid to kept and history.
        sel.PublicSpace.isOn = true;
        Assert.True(sel.PublicSpace.transform.Find("iconon").gameObject.activeSelf && Go(hub, 4).activeSelf);
        Assert.Equal(SelectSpaceState.publicSpaces, sel.organizationSpaceCtrl.SpaceState);
        Click(sel, 11);
        Assert.Equal(SelectSpaceState.Collect, sel.organizationSpaceCtrl.SpaceState);
        Click(sel, 10);
        Assert.Equal(SelectSpaceState.history, sel.organizationSpaceCtrl.SpaceState);
    }

    [Fact]
    public void GroupsApplyTheSavedGroupAndItsAvatar()
    {
        var sel = Hub().selectMySpace;
        // The saved index is stored under SaveGroup plus the avatar id; index 0 picks group g1.
        PlayerPrefs.SetInt("SaveGroup1001", 0);
        sel.organizationSpace.gameObject.SetActive(false);
        sel.GetGroups(mStaticData.groupData);
        var m = mStaticThings.I; var login = GameManager.Instance.userLoginController;
        Assert.Equal(("g1", "r1", true), (m.now_groupid, m.GrouplinkedroomID, m.enhide));
        // The file server's '@' becomes the test server's host; the cloud drive name and password
        // come from the group.
        Assert.Equal(("http://" + Server.Host + "/kod", "alice", "kodpass"), (login.nowfileserver, login.nowkodname, login.nowkodpass));
        Wait(() => sel.organizationSpace.gameObject.activeSelf && m.aid == "a1");
        // The avatar config from the server gives a1 as the start avatar and gender 1.
        Assert.Equal(("a1", "1"), (m.startaid, PlayerPrefs.GetString("ChooseGlbGender")));
        // A saved avatar choice for this user wins when the config is loaded again.
        PlayerPrefs.SetString("ChooseAvatarID1001", "a2");
        sel.LoadAvatarConfig();
        Wait(() => m.aid == "a2");
    }

    [Fact]
    public void GroupsTakeTheFirstWhenTheSavedOneIsGone()
    {
        var sel = Hub().selectMySpace;
        // Index 3 is past the only group, so the first is taken and 0 is saved back.
        PlayerPrefs.SetInt("SaveGroup1001", 3);
        sel.GetGroups(mStaticData.groupData);
        Assert.Equal(("g1", 0), (mStaticThings.I.now_groupid, PlayerPrefs.GetInt("SaveGroup1001")));
    }

    // ---- AvatorPanel ----
    /// <summary>The participants panel of an admin, with Bob, Carol (mic open) and Dan in the room.</summary>
    static AvatorPanel People()
    {
        // An admin with four avatars in the room, the signed-in one among them; only 1003 has a
        // mic status, and the selection starts empty.
        mStaticThings.I.isAdmin = true;
        foreach (var (id, name) in new[] { ("1001", "Alice"), ("1002", "Bob"), ("1003", "Carol"), ("1004", "Dan") })
        {
            mStaticThings.AllStaticAvatarList.Add(id); mStaticThings.AllActiveAvatarList.Add(id);
            mStaticThings.AllStaticAvatarsDic[id] = new WsAvatarFrame { id = id, name = name };
        }
        GameDataManager.avatarData.AvatarMicStatusDic.Clear();
        GameDataManager.avatarData.AvatarMicStatusDic["1003"] = 0;
        GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();
        var p = Host<AvatorPanel>(m =>
        {
            m.ExtralDatas[9].Target.GetChild(0); // the list's header row
            ((GameObject)m.ExtralDataObjs[0].Target).transform.GetChild(1).gameObject.SetActive(false); // a row's selection mark
            var row = new GameObject("ShareRow").transform; row.SetParent(m.transform, false);
            m.ExtralDatas[13].Target.SetParent(row, false); // the share code has a row of its own
        });
        // Two steps let the panel start and build its rows.
        Engine.Step(); Engine.Step();
        return p;
    }
    /// <summary>
    /// Child 0 is the header row, so avatar rows start at 1.
    /// </summary>
    static IEnumerable<WsAvatarFrame> Rows(AvatorPanel p) => Enumerable.Range(1, p.avatarspanel.childCount - 1)
        .Select(i => p.avatarspanel.GetChild(i).GetILComponent<UIAvatarButtonClick>().avatar);
    /// <summary>
    /// Steps once so the list is rebuilt before it is read.
    /// </summary>
    static string Names(AvatorPanel p) { Engine.Step(); return string.Join(",", Rows(p).Select(a => a.name)); }

    [Fact]
    public void ParticipantsListOthersAndSearchAndFilterThem()
    {
        var p = People();
        // The signed-in avatar is not listed, and one page holds all three.
        Assert.Equal("Bob,Carol,Dan", Names(p));
        Assert.Equal(1, Go(p, 10).GetComponent<PageGrid>().maxPageIndex);
        // Searching "Ca" with slot 15 keeps only the matching row; slot 16 clears the search.
        Go(p, 14).GetComponent<InputField>().text = "Ca";
        Click(p, 15);
        Assert.Equal("Carol", Names(p));
        Assert.True(Go(p, 16).activeSelf);
        Click(p, 16);
        Assert.Equal("Bob,Carol,Dan", Names(p));
        // Slot 23 keeps only avatars with a mic status, here 1003.
        Go(p, 23).GetComponent<Toggle>().isOn = true;
        Assert.Equal("Carol", Names(p));
        Go(p, 23).GetComponent<Toggle>().isOn = false;
        Assert.Equal("Bob,Carol,Dan", Names(p));
        // A speak status change for 1002 sets its row's vol to 0.
        MessageDispatcher.SendMessage("1002", VrDispMessageType.AvatarSpeakStatusChange.ToString(), true, 0);
        Assert.Equal(0, Rows(p).First().vol);
    }

    [Fact]
    public void ParticipantsPageFallsBackWhenAvatarsLeave()
    {
        var p = People();
        // 22 more avatars make 25 others; page 1 shows 5, so a page holds 20. When 10 leave, 15
        // others fit on one page and the panel falls back to it.
        var ids = Enumerable.Range(2000, 22).Select(i => i.ToString()).ToList();
        foreach (var id in ids) mStaticThings.AllStaticAvatarsDic[id] = new WsAvatarFrame { id = id, name = "U" + id };
        mStaticThings.AllStaticAvatarList.AddRange(ids); mStaticThings.AllActiveAvatarList.AddRange(ids);
        var drivers = GameManager.Instance.avatarManager.GetAllAvatarDrivers(); // everyone in the room, me too
        foreach (var id in mStaticThings.AllStaticAvatarList) drivers[id] = null;
        Engine.Step();
        Go(p, 10).GetComponent<PageGrid>().action(1);
        Assert.Equal(5, Names(p).Split(',').Length);
        foreach (var id in ids.Take(10)) { mStaticThings.AllStaticAvatarList.Remove(id); mStaticThings.AllActiveAvatarList.Remove(id); drivers.Remove(id); }
        Engine.Step();
        Assert.Equal(15, Names(p).Split(',').Length);
    }

    [Theory]
    [InlineData(1, VROrderName.offFreeMove, 17)]
    [InlineData(17, VROrderName.onfreeMove, 1)]
    [InlineData(2, VROrderName.offLaserPen, 18)]
    [InlineData(3, VROrderName.SetOtherLockTrue, 19)]
    [InlineData(4, VROrderName.muteoff, 20)]
    [InlineData(20, VROrderName.muteon, 4)]
    [InlineData(5, VROrderName.SetAudioCapcityMute, 21)]
    [InlineData(6, VROrderName.setStatureUp, 6)]
    [InlineData(7, VROrderName.setStatureDown, 7)]
    [InlineData(8, VROrderName.logout, 8)]
    public void AdminOrdersGoToEachSelectedAvatar(int button, VROrderName order, int shown)
    {
        var p = People();
        // Slot 11 selects all three; slot 22 shows 3 and slot 1 becomes interactable.
        Go(p, 11).GetComponent<Toggle>().isOn = true;
        Engine.Step();
        Assert.Equal(("3", true), (Go(p, 22).GetComponent<Text>().text, Go(p, 1).GetComponent<Button>().interactable));
        // Each button commits its order once per selected avatar and then shows the button paired
        // with it, e.g. 1 shows 17 and 17 shows 1.
        Click(p, button);
        Assert.Equal(Enumerable.Repeat(order, 3), GameManager.Instance.orderController.committed.Select(c => c.order));
        Assert.True(Go(p, shown).activeSelf);
        // Muting all sets every row's vol to -1, and logout clears the selection.
        if (order == VROrderName.muteon) Assert.All(Rows(p), a => Assert.Equal(-1, a.vol));
        if (order == VROrderName.logout) Assert.Empty(GameManager.Instance.avatarManager.SelectwsAvatarFrames);
    }

    [Fact]
    public void SelectionTeleportsToTheUserAndClears()
    {
        mStaticThings.I.isVRApp = true;
        var p = People();
        // With the mic filter on, selecting all picks only 1003; slot 0 teleports to it and
        // unselecting clears the selection.
        Go(p, 23).GetComponent<Toggle>().isOn = true;
        Go(p, 11).GetComponent<Toggle>().isOn = true;
        Assert.Equal(new[] { "1003" }, GameManager.Instance.avatarManager.SelectwsAvatarFrames);
        Click(p, 0);
        Assert.Equal(new[] { "1003" }, GameManager.Instance.playceporterController.teleported);
        Go(p, 11).GetComponent<Toggle>().isOn = false;
        Assert.Empty(GameManager.Instance.avatarManager.SelectwsAvatarFrames);
    }

    [Fact]
    public void ParticipantRowClickSelectsThatAvatarAlone()
    {
        var p = People();
        var selected = GameManager.Instance.avatarManager.SelectwsAvatarFrames;
        Engine.Step();
        // A row click selects that row's avatar; after the search button, clicking another row
        // adds 1002 after 1003.
        p.avatarspanel.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new[] { "1003" }, selected);
        Click(p, 15);
        Engine.Step();
        p.avatarspanel.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new[] { "1003", "1002" }, selected);
    }

    [Fact]
    public void ParticipantsPanelSharesTheRoomByCode()
    {
        var p = People();
        // An empty nowtoken means the room is not shared yet; slot 12 makes a six-character code
        // shown at slot 13 and stored on the server, and a second click after 1.1 s drops it.
        mStaticData.RoomButtonItem = new RoomButtonItem { roominfo = JsonMapper.ToObject(Room("r1").ToJsonString()), roomInfo = Info("r1"), nowtoken = "" };
        p.InitShareButton();
        Click(p, 12);
        Wait(() => Go(p, 13).GetComponent<Text>().text.Length == 6);
        Assert.Equal(Go(p, 13).GetComponent<Text>().text, (string)Room("r1")["vr_rooms_token"]);
        Engine.Run(1.1f);
        Click(p, 12);
        Wait(() => Go(p, 13).GetComponent<Text>().text == "");
        Assert.Equal("", (string)Room("r1")["vr_rooms_token"]);
    }

    [Fact]
    public void RefusedRoomShareTurnsTheShareButtonBack()
    {
        var p = People();
        // The server does not know room "none" and answers noroom, so the share button's label
        // goes back to its text.
        var info = Info("r1"); info.vr_rooms_id = "none";
        mStaticData.RoomButtonItem = new RoomButtonItem { roominfo = JsonMapper.ToObject(Room("r1").ToJsonString()), roomInfo = info, nowtoken = "" };
        p.InitShareButton();
        var label = Go(p, 12).transform.GetChild(0).GetComponent<Text>();
        var share = label.text;
        Click(p, 12);
        Wait(() => Logged("noroom"));
        Assert.Equal(share, label.text);
    }

    // ---- WsMediaController ----
    [Theory]
    [InlineData("png", "VRDISP_OPEN_PICTURE", true)]
    [InlineData("mp4", "VRDISP_OPEN_VIDEO", false)]
    [InlineData("pdf", "VRDISP_OPEN_PDF", false)]
    [InlineData("glb", "VRDISP_LOAD_GLB", false)]
    [InlineData("zip", "VRDISP_PPSPLAY", true)]
    public void MediaFileIsSentToTheRoomAndOpenedHere(string ext, string opened, bool hidesPanel)
    {
        var m = mStaticThings.I;
        (m.nowRoomMediaEnabled, m.WsAvatarIsReady, m.isAdmin, m.ThisKODfileUrl) = (true, true, true, "http://kod/");
        Host<WsMediaController>(); var rec = Recorder.Listen(601);
        var got = new List<IMessage>();
        MessageDispatcher.AddListener(opened, got.Add);
        // Selecting a file sends the broadcast open message with the cloud drive URL as prefix.
        void Pick(string url) => MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_BCAST_OPEN_SELECTED.ToString(), new WsMediaFile { url = url, ext = ext, preurl = "http://kod/" }, 0);
        Pick("a." + ext);
        Assert.Equal(WsMediaPostKind.forAll, ((WsMediaFrame)RoomServer.Sent.Single().Data).pkind);
        Engine.Step(); Engine.Step(); // the room's echo of my own post is not opened again
        Assert.Equal("http://kod/a." + ext, ((WsMediaFile)got.Single().Data).url);
        // Only the png and zip cases post 601 with 999.
        Assert.Equal(hidesPanel, rec.Got.Contains((601, 999)));
        Pick("b." + ext);
        m.mAvatarID = "1002"; // another member takes the room's echo
        Engine.Step(); Engine.Step();
        // The other member's echo of b opens it once more, so b appears twice.
        Assert.Equal(new[] { "http://kod/a." + ext, "http://kod/b." + ext, "http://kod/b." + ext }, got.Select(g => ((WsMediaFile)g.Data).url));
        rec.Got.Clear();
        // A room disconnect posts 601 with 999 once.
        MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_ROOM_DISCONN.ToString(), null, 0);
        Assert.Equal((601, (object)999), rec.Got.Single());
    }
}
