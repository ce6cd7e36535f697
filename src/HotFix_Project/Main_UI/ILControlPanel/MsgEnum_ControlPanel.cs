namespace Main_UI
{
    /// <summary>FrameWork message ids of the big-screen control panel: the media panels send 601 with the panel to show.</summary>
    public enum MsgEnum_ControlPanel
    {
        Start = 600,
        ChooseControlPanelShow,
        Connected,
    }
}
