namespace Main_UI
{
    /// <summary>Message ids sent with one parameter: OpenPanel (data1 = the groups) shows the space selector again.</summary>
    public static class OneMsgCode
    {
        public const int OpenPanel = (int)MsgEnum_ChannelUI.First;
    }
}
