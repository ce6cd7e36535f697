namespace Main_UI
{
    /// <summary>The space selector's message ids (ChannelPanel.HandleMsg); SelectMySpace and RoomShare send First, OpenSettingsPanel and OpenSpaceInfoPage.</summary>
    public enum MsgEnum_ChannelUI
    {
        /// <summary>
        /// Later members count up from 301, so OpenSettingsPanel is 307 and OpenMobileMenu is 310.
        /// Inserting a member renumbers every member after it.
        /// </summary>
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
