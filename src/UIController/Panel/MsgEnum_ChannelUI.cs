namespace Main_UI
{
    /// <summary>The space selector's message ids (ChannelPanel.HandleMsg); the senders use the raw numbers 301..309.</summary>
    public enum MsgEnum_ChannelUI
    {
        First = 301,
        RefreshOrganizationSpaceInfo,
        LogOut,
        OpenPanel,
        HIde,
        RefreshCheckBox,
        OpenSettingsPanel,
        OpenSpaceInfoPage,
        RefreshAllSpaceInfo,
        OpenMobileMenu,
    }
}
