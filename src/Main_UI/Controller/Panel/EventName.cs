/// <summary>Message ids of the login page's saved-login state (sent by RemoveAccount, read by LoginPanel).</summary>
public enum EventName
{
    LoggedAccount = Main_UI.MsgEnum_LoginUI.getpw,
    nowPassword = Main_UI.MsgEnum_LoginUI.getuser,
    autoLogin = Main_UI.MsgEnum_LoginUI.getispw,
    expressLoginEvents = 2004,
}
