/// <summary>Message ids of the in-room settings menu (SettingsPanel.HandleMsg).</summary>
public enum MsgEnum_SettingPanel
{
    ShowHandleState = 900,
    /// <summary>bool: show the Control button.</summary>
    ShowControlBtn = 901,
    /// <summary>bool: show the cloud-drive asset buttons.</summary>
    ShowKodBtn = 902,
}
