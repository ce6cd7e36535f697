/// <summary>Ids of the parameterless FrameWork messages.</summary>
public static class SingleMsgCode
{
    /// <summary>Password changed: open the re-login panel.</summary>
    public const int SetOpenRePanel = (int)Main_UI.MsgEnum_LoginUI._Refresh;
}
