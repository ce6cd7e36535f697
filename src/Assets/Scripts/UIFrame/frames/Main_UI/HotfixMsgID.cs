namespace Main_UI
{
    /// <summary>Message ids the room tiles send: a tile's icon opens the space's info page (ChannelPanel's OpenSpaceInfoPage).</summary>
    public enum HotfixMsgID
    {
        roomItemClickInitScenesPanel = MsgEnum_ChannelUI.OpenSpaceInfoPage,
    }
}
