/*
 * Main_UI enums: control panel content kinds, custom and channel-UI message ranges, and space-list
 * tabs.
 */
namespace Main_UI
{
    public enum ControlPanelType
    {
        PDF,
        Web,
        NativeVideo,
        StreamVideo,
        Youtube
    }
    public enum CustomMessage
    {
        Start = 200000,
        UserLogOut,

    }
    /// <summary>
    /// Each Start fixes the base of its range (200000, 200100, 200200), and the members that follow
    /// count up from it; for example, SelectGroup here is 200101.
    /// </summary>
    public enum MsgEnum_ChannelUITest
    {
        Start = 200100,
        SelectGroup,
        ChannelTwo,
        SelectAvatarBack,
        LogoutResetUI,
        RefuseUserList,
        SetAdminShow,
        Last,

    }
    public enum MsgEnum_ChannelUITest2
    {
        Start = 200200,
        SelectGroup,
        ChannelTwo,
        SelectAvatarBack,
        LogoutResetUI,
        RefuseUserList,
        SetAdminShow,
        Last,

    }
    /// <summary>
    /// none takes 0, so the tabs follow as 1 to 5.
    /// </summary>
    public enum SelectSpaceState
    {
        none,
        history,//历史
        Collect,//收藏
        organization,//组织
        search,//搜索
        publicSpaces,//公立空间
    }
}
