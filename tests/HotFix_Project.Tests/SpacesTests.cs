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
    protected static JsonData Groups => JsonMapper.ToObject("[{\"vr_group_id\":\"g1\",\"vr_group_name\":\"Demo Group\",\"vr_group_fileserver\":\"http://@/kod\",\"vr_group_fileurl\":\"http://@/kod/\",\"vr_group_filekind\":\"1\",\"user_group_enabled\":\"1\",\"vr_group_linkroomid\":\"r1\",\"user_group_name\":\"alice\",\"user_group_pass\":\"kodpass\",\"user_group_enhide\":\"1\"}]");
    protected readonly List<string> sent = new List<string>();

    public SpacesTests()
    {
        Server.State["users"][0]["apitoken"] = mStaticThings.apitoken = "tok";
        (mStaticThings.urltokenfix, mStaticThings.apikey) = ("&apitoken=tok", "key");
        (mStaticThings.I.mAvatarID, mStaticThings.I.mNickName, mStaticThings.I.filemetaserver) = ("1001", "Alice", Server.Url);
        mStaticData.groupData = Groups;
        (mStaticData.groupIndex, mStaticData.AvatarInfo, mStaticData.SpaceDetailInfo) = (0, null, null);
        (mStaticData.channelPanel, mStaticData.RoomButtonItem, mStaticData.RoomData) = (null, null, null);
        foreach (var type in new[] { "MenuConnectWSRoom", "MenuConnectWSRoomFaild", "ConnectWSRoomByMenu", VrDispMessageType.LeaveRoom.ToString() })
            MessageDispatcher.AddListener(type, m => sent.Add(m.Type));
        Host<AppStartConfig>();
    }

    protected static void Wait(System.Func<bool> done) => Assert.True(Engine.RunUntil(done, 200));
    protected static GameObject Go(HFGenerateBase s, int i) => s.BaseMono.ExtralDatas[i].Target.gameObject;
    protected static JsonObject Room(string id) => Server.State["rooms"].AsArray().First(r => (string)r["vr_rooms_id"] == id).AsObject();
    protected static UI_RoomInfo Info(string id) => JsonMapper.ToObject<UI_RoomInfo>(Room(id).ToJsonString());
    /// <summary>Puts a room on the room server at 127.0.0.2 with the given avatars in it.</summary>
    protected static void Remote(string id, params string[] avatars)
    {
        Room(id)["vr_rooms_socketioserver"] = Server.RoomUrl.Replace("http://", "ws://");
        var bag = (Server.State["roomavatars"] ??= new JsonObject()).AsObject();
        bag[id] = new JsonArray(avatars.Select(a => (JsonNode)new JsonObject { ["id"] = a, ["name"] = "N" + a }).ToArray());
    }

    /// <summary>The hub with its sub-panels on their scene objects, woken; the space info page is then hidden.</summary>
    protected static ChannelPanel Hub()
    {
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
        page[24].Target.SetParent(page[27].Target.GetComponent<ScrollRect>().content, false);
        var row = new GameObject("SizeRow").transform; row.SetParent(hub.spaceInfoPanel.BaseMono.transform, false);
        page[4].Target.SetParent(row, false);
        Engine.Step();
        Go(hub, 2).SetActive(false);
        return hub;
    }

    [Fact]
    public void HubWiresItsSubPanels()
    {
        var hub = Hub();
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
        Server.State["myrooms"] = JsonNode.Parse("{\"1001\":{\"history\":[\"r2\"],\"collect\":[\"r1\"]}}");
        var hub = Hub();
        Engine.Run(0.1f);
        Go(hub, 1).SetActive(true);
        OneParamMsg.AutoAllocate(301, mStaticData.groupData);
        Assert.True(hub.selectMySpace.mySpace.isOn);
        Assert.False(Go(hub, 1).activeSelf);
        Wait(() => hub.selectMySpace.historyListParent.content.childCount == 1 && hub.selectMySpace.collectListParent.content.childCount == 1);
        Assert.Equal("Design Lab", hub.selectMySpace.historyListParent.content.GetChild(0).name);
        Engine.Run(0.6f);
        Assert.False(Go(hub, 4).activeSelf);
        Assert.Contains(Server.Requests, r => r.StartsWith("/v1/getrooms?groupid=g1"));
    }

    [Fact]
    public void RefreshOrganizationReloadsTheGroupsSpacesWhenItsTabIsOn()
    {
        var hub = Hub();
        hub.selectMySpace.organizationSpace.SetIsOnWithoutNotify(true);
        OneParamMsg.AutoAllocate(302, mStaticData.groupData);
        Assert.True(Go(hub, 3).activeSelf);
        var grid = hub.showSecletAllSpacePanel;
        Wait(() => Server.Requests.Count(r => r.StartsWith("/v1/getrooms?groupid=g1")) >= 2);
    }

    [Fact]
    public void LogOutHidesTheRoomPanel()
    {
        Hub();
        OneParamMsg.AutoAllocate(303, null);
        Assert.False(GUIManager.Instance.RoomInPanel.activeSelf);
    }

    [Fact]
    public void OpenSettingsShowsTheSettingsPanelAfterHalfASecond()
    {
        var hub = Hub();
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
        OneParamMsg.AutoAllocate(308, new RoomButtonItem { roomInfo = Info("r1") });
        Assert.True(Go(hub, 2).activeSelf);
        Assert.False(Go(hub, 0).activeSelf);
        Assert.True(Go(hub, 3).activeSelf);
        Assert.Equal("Meeting Hall", Go(hub.spaceInfoPanel, 3).GetComponent<Text>().text);
        Assert.Equal("r1", mStaticData.RoomData.vr_rooms_id);
    }

    [Fact]
    public void RefreshAllRerunsTheListShown()
    {
        var hub = Hub();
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
        hub.SetLoadingPanelEnabled(true);
        Assert.True(Go(hub, 3).activeSelf); Assert.False(Go(hub, 4).activeSelf);
        Engine.Run(3.1f);
        Assert.False(Go(hub, 3).activeSelf);
        hub.OpenPanel("SetPanel");
        Assert.True(Go(hub, 1).activeSelf); Assert.False(Go(hub, 0).activeSelf);
        hub.SetEnableSelectRoomPanel(true);
        Assert.True(Go(hub, 0).activeSelf);
    }

    [Fact]
    public void MenuConnectTakesTheRoomsSettingsAndEntersALocalRoom()
    {
        var hub = Hub(); var rec = Recorder.Listen((int)MsgEnum_ConnectRoomResult.ConnectWSRoomInCallBack);
        hub.MenuConnectWSRoom(new List<string> { "1002" }, Info("r1"));
        Assert.Equal("MenuConnectWSRoom", sent.Single());
        Wait(() => rec.Got.Count > 0);
        var m = mStaticThings.I;
        Assert.Equal(("r1", "gme-r1", 20, 10, "r1"), (m.nowRoomID, m.nowRoomGMEroomID, m.nowRoomMaxCount, m.nowRoomAeMaxCount, m.nowRoomStartChID));
        Assert.Equal(("ws://" + Server.Host, "http://" + Server.Host, true), (m.nowRoomServerUrl, m.nowRoomServerGetUrl, m.localroomserver));
        Assert.Equal("s1", m.nowRoomLinkScene.scene);
        Assert.Equal("r1", m.LastIDLinkChanelRoomList.Single().roomid);
        Assert.True(m.SendAvatar);
        Assert.Equal(2, ChannelPanel.vipNumber);
        Assert.Equal(new[] { "MenuConnectWSRoom", "ConnectWSRoomByMenu" }, sent);
        Assert.Equal(true, rec.Got.Single().data);
    }

    [Theory]
    [InlineData("r9", "tok", "VRMenuController_1")]
    [InlineData("r1", "bad", "VRMenuController_1")]
    public void MenuConnectRefusedSaysSo(string room, string token, string log)
    {
        var hub = Hub();
        var info = Info("r1"); info.vr_rooms_id = room;
        hub.MenuConnectWSRoom(new List<string>(), info, token);
        Wait(() => sent.Contains("MenuConnectWSRoomFaild"));
        Assert.True(Logged("[Info Exclamation] " + log));
        Assert.False(GameManager.Instance.userLoginController.PanelMask.activeSelf);
    }

    [Fact]
    public void MenuConnectWhenAlreadyInTheRoomOnlySaysSo()
    {
        var hub = Hub();
        hub.MenuConnectWSRoom(new List<string> { "1001" }, Info("r1"));
        Assert.True(Logged("[Info Exclamation] VRMenuController_0"));
        Assert.Empty(sent);
        GameManager.Instance.userLoginController.PanelMask.SetActive(true);
        Engine.Run(8.1f);
        Assert.False(GameManager.Instance.userLoginController.PanelMask.activeSelf); // the 8 s timeout
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(20, false)]
    public void ConnectToARemoteRoomChecksItsCapacity(int inRoom, bool enters)
    {
        var rec = Recorder.Listen((int)MsgEnum_ConnectRoomResult.ConnectWSRoomInCallBack);
        Remote("r1", Enumerable.Range(0, inRoom).Select(i => "u" + i).ToArray());
        Hub().MenuConnectWSRoom(new List<string>(), Info("r1"));
        Wait(() => rec.Got.Count > 0 || sent.Contains(VrDispMessageType.LeaveRoom.ToString()));
        Assert.Equal(enters, rec.Got.Count > 0);
        Assert.Equal(!enters, Logged("UserLoginController_2"));
        Assert.Equal(Server.RoomUrl, mStaticThings.I.nowRoomServerGetUrl);
    }

    // ---- SpaceInfoPanel ----
    /// <summary>The hub showing a room's info page, its details loaded.</summary>
    protected static SpaceInfoPanel Page(string room, out ChannelPanel hub)
    {
        hub = Hub();
        OneParamMsg.AutoAllocate(308, new RoomButtonItem { roomInfo = Info(room) });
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
        mStaticData.SpaceDetailInfo = null;
        p.GetSpaceInfoPanel(mStaticData.RoomButtonItem);
        Wait(() => mStaticData.SpaceDetailInfo != null);
        Assert.Equal(("Demo Group", "Hall intro", "50MB", ""), (PageText(p, 22).text, PageText(p, 8).text, PageText(p, 4).text, PageText(p, 5).text));
        Assert.False(Go(p, 6).activeSelf); // no share code to copy
        Assert.False(Go(p, 11).GetComponent<Toggle>().isOn);
        Assert.Equal(new[] { 0, 3, 6, 7 }, Enumerable.Range(0, badges.childCount).Where(i => badges.GetChild(i).gameObject.activeSelf));
        Assert.Equal("r1", (string)Server.State["myrooms"]["1001"]["history"][0]);
        Assert.Contains(Server.Requests, r => r.StartsWith("/api/public/get_file_meta?filename=s1_windows.bundle"));
    }

    [Fact]
    public void SpaceInfoOfAnotherRoomWithACachedIconReplacesTheDetails()
    {
        var p = Page("r1", out var hub);
        Room("r3")["vr_rooms_icon"] = Server.Url + "/icon.png";
        VRLoadAssetsData.CachedFileDic[VRUtils.GetMD5(Server.Url + "/icon.png?image_process=resize,s_256/crop,mid,w_256,h_256Public Plaza")] = "cached";
        mStaticData.SpaceDetailInfo = null;
        p.GetSpaceInfoPanel(new RoomButtonItem { roomInfo = Info("r3") });
        Wait(() => mStaticData.SpaceDetailInfo != null);
        Engine.Run(0.2f);
        VRLoadAssetsData.CachedFileDic.Clear();
        Assert.Equal(("Public Plaza", "Open Group", "Lab intro"), (PageText(p, 3).text, PageText(p, 22).text, PageText(p, 8).text));
    }

    [Fact]
    public void SpaceInfoListsThePeopleInARemoteRoom()
    {
        Remote("r1", "1002", "1003");
        var p = Page("r1", out var hub);
        Wait(() => PageText(p, 2).text == "2/20");
        var heads = Go(p, 23).GetComponent<ScrollRect>().content;
        Assert.Equal(new[] { "N1002", "N1003" }, Enumerable.Range(0, 2).Select(i => heads.GetChild(i).GetChild(1).GetComponent<Text>().text));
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
        mStaticThings.I.spaceMiddlePlatform = Server.Url + "/space";
        Room("r2")["vr_rooms_actionapi"] = Server.Url + "/space/r2";
        var p = Page("r2", out var hub);
        Assert.True(Go(p, 28).activeSelf); // the lock icon
        Go(p, 21).GetComponent<Button>().onClick.Invoke();
        Assert.True(Go(p, 29).activeSelf);
        Assert.Equal("", string.Join(",", sent));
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
        collect.isOn = true;
        Wait(() => PageText(p, 7).text == "1");
        Assert.True(Logged("[Info Blue] VSVRUIController_8"));
        Assert.Equal("1", collect.transform.Find("Label").GetComponent<Text>().text);
        collect.isOn = false;
        Wait(() => PageText(p, 7).text == "0");
        Assert.True(Logged("[Info Blue] VSVRUIController_10"));
        Server.State["myrooms"]["1001"]["collect"] = new JsonArray("r1");
        collect.isOn = true; // already kept: refused
        Wait(() => Logged("[Info Red] VSVRUIController_9"));
        Assert.False(collect.isOn);
    }

    [Fact]
    public void ShareToggleMakesAndDropsAShareCode()
    {
        var p = Page("r1", out var hub);
        Go(p, 12).GetComponent<Toggle>().isOn = true;
        Wait(() => PageText(p, 5).text.Length == 6);
        Assert.Equal(PageText(p, 5).text, (string)Room("r1")["vr_rooms_token"]);
        Go(p, 6).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(PageText(p, 5).text, GUIUtility.systemCopyBuffer);
        Assert.True(Logged("[Info Blue] VSVRUIController_19"));
        Go(p, 12).GetComponent<Toggle>().isOn = false;
        Wait(() => PageText(p, 5).text == "");
        Assert.Equal("", (string)Room("r1")["vr_rooms_token"]);
        Assert.True(Logged("[Info Blue] VRRoomInfoController_6"));
    }

    [Fact]
    public void SpaceInfoButtonsOpenItsPanelsAndGoBack()
    {
        var p = Page("r1", out var hub); var rec = Recorder.Listen((int)GamePanelMessageKind.group);
        foreach (var (button, panel) in new[] { (9, 14), (10, 15), (13, 18) })
        {
            Go(p, panel).SetActive(false);
            Go(p, button).GetComponent<Button>().onClick.Invoke();
            Assert.True(Go(p, panel).activeSelf);
        }
        var people = Go(p, 23).GetComponent<ScrollRect>().horizontalScrollbar;
        people.value = 0.5f;
        Go(p, 20).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0.6f, people.value, 3);
        Go(p, 19).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0.5f, people.value, 3);
        Go(p, 0).GetComponent<Button>().onClick.Invoke();
        Assert.False(Go(hub, 2).activeSelf);
        Assert.Same(mStaticData.groupData, rec.Got.Single().data);
    }

    [Theory]
    [InlineData("r1", 1)]
    [InlineData("r2", 0)]
    public void SpaceInfoListsTheSpacesSchedule(string room, int rows)
    {
        mStaticThings.I.spaceMiddlePlatform = Server.Url + "/space";
        Room(room)["vr_rooms_actionapi"] = Server.Url + "/space/" + room;
        var p = Page(room, out var hub);
        Wait(() => Server.Requests.Any(r => r.StartsWith("/space/" + room + "/schedule")));
        Engine.Run(0.2f);
        Assert.Equal(rows == 0, Go(p, 25).activeSelf);
        if (rows > 0) Assert.Equal("Weekly meeting", Go(p, 24).transform.parent.GetChild(0).GetILComponent<ScheduleItem>().scheduleItemInfo.scheduleTitle);
    }
}
