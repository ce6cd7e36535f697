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
}
