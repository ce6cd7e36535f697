namespace Main_UI
{
    /// <summary>Message ids of the login panel; getpw and getuser are the ids the app's LoginUIMessageType sends.</summary>
    public enum MsgEnum_LoginUI
    {
        _Refresh = 1100,
        getispw,
        getpw = LoginUIMessageType.getpw,
        getuser = LoginUIMessageType.getuser,
    }
}
