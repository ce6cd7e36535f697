namespace Main_UI
{
    /// <summary>The outcome of a room connect (ChannelPanel.ConnectWSRoom): data1 true when the room may be entered.</summary>
    public enum MsgEnum_ConnectRoomResult
    {
        ConnectWSRoomInCallBack = 320,
    }
}
