/// <summary>Message ids of the login page's saved-login state (sent by RemoveAccount).</summary>
public enum EventName
{
    LoggedAccount = 2001,
    nowPassword,
    autoLogin,
    expressLoginEvents,
}
