/*
 * Runs the login screen and the request that signs a user in to the room server. Init binds the
 * widgets from the hosting BaseMono's ExtralDatas slots, and Start restores the saved phone,
 * password, agreement and language from PlayerPrefs, then wires the buttons. Login saves the
 * credentials, makes a fresh token, arms a timeout timer and starts IE_Login, which sends an HTTP
 * GET and branches on the JSON "info" field. On success it fills mStaticThings with the user's
 * identity and api token, then starts IE_GetGroups. Results go out through MessageDispatcher as
 * ActiveNickName or NoActiveNickName, which Logedin and LoginFalse handle, while most login state
 * lives on GameManager's userLoginController through the wrapper properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FrameWork;
using System;
using System.Data;
using com.ootii.Messages;
using LitJson;
using UnityEngine.Networking;
using Main_UI;
using System.Text;

namespace Main_UI
{
public class LoginPanel : HFGenerateBaseMsg
{
    public GameObject LoginShow;
    public GameObject LanguageShow;
    public Dropdown[] LanguageDropdowns;

    public InputField phone;
    public InputField pass;
    public Button LoginBtn;
    Toggle AgreeToggle;
    Button Open;
    Button Close;
    /// <summary>
    /// These wrappers hold no state of their own; every read and write goes to
    /// GameManager.Instance.userLoginController, so other code sees the same values.
    /// </summary>
    public string now_phone { get { return GameManager.Instance.userLoginController.now_phone; } set { GameManager.Instance.userLoginController.now_phone = value; } }
    public string now_pass { get { return GameManager.Instance.userLoginController.now_pass; } set { GameManager.Instance.userLoginController.now_pass = value; } }
    public string nowtoken { get { return GameManager.Instance.userLoginController.nowtoken; } set { GameManager.Instance.userLoginController.nowtoken = value; } }

    public bool islogedin { get { return GameManager.Instance.userLoginController.islogedin; } set { GameManager.Instance.userLoginController.islogedin = value; } }
    public bool kickouttrigger { get { return GameManager.Instance.userLoginController.kickouttrigger; } set { GameManager.Instance.userLoginController.kickouttrigger = value; } }
    public bool KODENALBED { get { return GameManager.Instance.userLoginController.KODENALBED; } set { GameManager.Instance.userLoginController.KODENALBED = value; } }

    /// <summary>
    /// Forwards to UserLoginController.urltokenfix, which is a different static from the
    /// mStaticThings.urltokenfix that Start and IE_Login write.
    /// </summary>
    public static string urltokenfix { get { return UserLoginController.urltokenfix; } set { UserLoginController.urltokenfix = value; } }

    public override void Init()
    {
        // Slot order has to match the hosting object's ExtralDatas list: 0 phone, 1 password, 2
        // login button, 5 and 6 the two views, 11 to 13 the agreement toggle and the show/hide
        // buttons. Start binds slots 3, 4, 8 and 10 itself. Start relies on the fields set here.
        phone = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
        pass = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
        LoginBtn = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();

        LoginShow = BaseMono.ExtralDatas[5].Target.gameObject;
        LanguageShow = BaseMono.ExtralDatas[6].Target.gameObject;

        AgreeToggle = BaseMono.ExtralDatas[11].Target.GetComponent<Toggle>();
        Open = BaseMono.ExtralDatas[12].Target.GetComponent<Button>();
        Close = BaseMono.ExtralDatas[13].Target.GetComponent<Button>();
    }

    /// <summary>
    /// SetValueWithoutNotify keeps the saved language from firing the dropdowns' onValueChanged
    /// listeners. Null entries are skipped. LanguageDropdowns is only assigned in Start.
    /// </summary>
    public void SetLanguageDropdowns(int value)
    {
        for (int i = 0; i < LanguageDropdowns.Length; i++)
        {
            if (LanguageDropdowns[i] != null)
            {
                LanguageDropdowns[i].SetValueWithoutNotify(value);
            }
        }
    }

    /// <summary>
    /// Saves the first dropdown's index under NowLanguageType. On the next launch Start finds that
    /// key and skips the language view.
    /// </summary>
    public void EnterStartPanel()
    {
        LanguageShow.SetActive(false);
        LoginShow.SetActive(true);
        PlayerPrefs.SetInt("NowLanguageType", LanguageDropdowns[0].value);
    }

    public override void Awake()
    {
        // When a login succeeds and guestlogin is set, clears the flag and the saved credentials,
        // then broadcasts empty getpw and getuser so both input fields empty out.
        MessageDispatcher.AddListener(VrDispMessageType.ActiveNickName.ToString(), delegate (IMessage msg) { if (guestlogin) { guestlogin = false;PlayerPrefs.SetString("nowphone", "");PlayerPrefs.SetString("nowpass", "");OneParamMsg.AutoAllocate(LoginUIMessageType.getpw.ToInt(), ""); OneParamMsg.AutoAllocate(LoginUIMessageType.getuser.ToInt(), ""); } });
        // On server disconnect, a guest session has its credentials cleared in memory, in
        // PlayerPrefs and in the input fields, and isguest is reset.
        MessageDispatcher.AddListener(VrDispMessageType.MsgServerDisconnect.ToString(), (IMessage msg) => { if (isguest) { GameManager.Instance.userLoginController.now_phone = "";GameManager.Instance.userLoginController.now_pass = "";OneParamMsg.AutoAllocate(LoginUIMessageType.getpw.ToInt(), ""); OneParamMsg.AutoAllocate(LoginUIMessageType.getuser.ToInt(), ""); PlayerPrefs.SetString("nowphone", "");PlayerPrefs.SetString("nowpass", "");isguest = false; } });
    }

    public void OnClickRegisterBtn()
    {
        OneParamMsg.AutoAllocate(LoginUIMessageType.showpanel.ToInt(), true);
    }

    public void OnClickForgetBtn()
    {
        OneParamMsg.AutoAllocate(LoginUIMessageType.showforgetpanel.ToInt(), true);
    }

    public override void Start()
    {
        // Close shows the password as plain text and Open masks it again. ForceLabelUpdate makes
        // the field redraw at once in the new content type.
        Close.onClick.AddListener(() =>
        {
            Close.gameObject.SetActive(false);
            Open.gameObject.SetActive(true);
            pass.contentType = InputField.ContentType.Standard;
            pass.ForceLabelUpdate();
        });

        // Pressing submit in the password field clicks the login button, so it goes through
        // UserLogin's agreement check.
        pass.onSubmit.AddListener((str) => { LoginBtn.onClick.Invoke(); });

        Open.onClick.AddListener(() =>
        {
            Open.gameObject.SetActive(false);
            Close.gameObject.SetActive(true);
            pass.contentType = InputField.ContentType.Password;
            pass.ForceLabelUpdate();
        });

        // The saved phone and password are restored only when the nowphone key exists. A missing
        // nowpass reads as an empty string.
        if (PlayerPrefs.HasKey("nowphone"))
        {
            now_phone = PlayerPrefs.GetString("nowphone");
            now_pass = PlayerPrefs.GetString("nowpass");
            phone.text = PlayerPrefs.GetString("nowphone");
            pass.text = PlayerPrefs.GetString("nowpass");
        }

        // The agreement flag is stored per avatar ID as 1 or 0 by the listener set further down.
        // No saved key leaves the toggle unchecked.
        if (PlayerPrefs.HasKey("AgreePotocol" + mStaticThings.I.mAvatarID))
        {
            AgreeToggle.isOn = PlayerPrefs.GetInt("AgreePotocol" + mStaticThings.I.mAvatarID).Equals(1);
        }
        else
        {
            AgreeToggle.isOn = false;
        }

        // Builds the query suffix from the current apikey and apitoken. IE_Login rebuilds it after
        // a successful login, without the appname part.
        mStaticThings.urltokenfix = "&apikey=" + mStaticThings.apikey + "&apitoken=" + mStaticThings.apitoken + "&version=" + VRSetVersionController.nowVersion + "&appname=" + VRSetVersionController.nowAppname;

        MessageDispatcher.AddListener(VrDispMessageType.NoActiveNickName.ToString(), LoginFalse, true);//NoactiveNickName Message
        MessageDispatcher.AddListener(VrDispMessageType.ActiveNickName.ToString(), Logedin, true);

        // Both branches show the login view; only a saved language also hides the language view
        // and selects that language on every dropdown.
        LanguageDropdowns = GUIManager.Instance.languageDropdowns;
        if (PlayerPrefs.HasKey("NowLanguageType"))
        {
            SetLanguageDropdowns(PlayerPrefs.GetInt("NowLanguageType"));
            LanguageShow.SetActive(false);
            LoginShow.SetActive(true);
        }
        else
        {
            LoginShow.SetActive(true);
        }

        LoginBtn.onClick.AddListener(() => { UserLogin(); });

        AgreeToggle.onValueChanged.AddListener((bool ison) => { PlayerPrefs.SetInt("AgreePotocol" + mStaticThings.I.mAvatarID, ison ? 1 : 0); });
        BaseMono.ExtralDatas[3].Target.GetComponent<Button>().onClick.AddListener(OnClickRegisterBtn);
        BaseMono.ExtralDatas[4].Target.GetComponent<Button>().onClick.AddListener(OnClickForgetBtn);

        BaseMono.ExtralDatas[8].Target.GetComponent<Button>().onClick.AddListener(EnterStartPanel);
        // The label shows the version with ".1b" appended, so "2.3" is shown as "2.3.1b".
        BaseMono.ExtralDatas[10].Target.GetComponent<Text>().text = VRSetVersionController.nowVersion + ".1b";

    }

    /// <summary>
    /// Manual login path. It clears isguest and refuses to log in, with a red five-second notice,
    /// while the agreement toggle is off.
    /// </summary>
    void UserLogin()
    {
        isguest = false;
        if (!AgreeToggle.isOn)
        {
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_13"), InfoColor.Red, 5f);
            return;
        }

        Login();
    }

    /// <summary>
    /// Re-enables the login button that Login disabled. It runs on every NoActiveNickName, whether
    /// it comes from a failed reply, a request error or CheckTimeOut.
    /// </summary>
    void LoginFalse(IMessage msg)
    {
        LoginBtn.enabled = true;
    }

    /// <summary>
    /// Refills the inputs from PlayerPrefs each time the panel is shown. It passes every
    /// MsgEnum_LoginUI value to BaseMono.InitMsg, and those are the ids HandleMsg switches on.
    /// </summary>
    public override void OnEnable()
    {
        phone.text = PlayerPrefs.GetString("nowphone");
        pass.text = PlayerPrefs.GetString("nowpass");
        BaseMono.InitMsg(Tools.EnumToList(typeof(MsgEnum_LoginUI)));
    }

    /// <summary>
    /// _Refresh logs out. The other cases cast data to OneParamMsg and pass data1 on: getispw to
    /// OnAutoLoginChange, getpw to OnPhoneChange and getuser to OnPassChange.
    /// </summary>
    public override void HandleMsg(int msgId, object data)
    {
        switch (msgId)
        {
            case (int)MsgEnum_LoginUI._Refresh:
                Logout();
                break;
            case (int)MsgEnum_LoginUI.getispw:
                {
                    OneParamMsg o = data as OneParamMsg;
                    OnAutoLoginChange((bool)o.data1);
                    break;

                }
            case (int)MsgEnum_LoginUI.getpw:
                {
                    OneParamMsg o = data as OneParamMsg;
                    OnPhoneChange(o.data1 as string);
                    break;

                }
            case (int)MsgEnum_LoginUI.getuser:
                {
                    OneParamMsg o = data as OneParamMsg;
                    OnPassChange(o.data1 as string);
                    break;

                }

        }
    }


    /// <summary>
    /// Only false does anything. It empties Autologin, and the next autologin success in IE_Login
    /// then writes "-1" there again.
    /// </summary>
    public void OnAutoLoginChange(bool en)
    {
        if (!en)
        {
            PlayerPrefs.SetString("Autologin", "");
        }
    }
    public void OnPhoneChange(string str)
    {
        GameManager.Instance.userLoginController.now_phone = str;
        phone.text = str;
    }
    public void OnPassChange(string str)
    {
        GameManager.Instance.userLoginController.now_pass = str;
        pass.text = str;
    }
    bool guestlogin = false;
    bool isguest = false;
    public override void OnDisable()
    {

    }


    bool IsUnmuntLogout = false;

    /// <summary>
    /// Copies the input text into the shared properties and saves it to PlayerPrefs before any
    /// request is sent. DllMain.isguestlogin follows isguest. AutoLogin is cleared here and set
    /// again only by a successful autologin.
    /// </summary>
    public void Login(bool autologin = false)
    {
        now_phone = phone.text;
        now_pass = pass.text;
        if (isguest)
        {
            HotFix_Project.DllMain.isguestlogin = true;
        }
        else
        {
            HotFix_Project.DllMain.isguestlogin = false;
        }
        PlayerPrefs.SetString("nowphone", now_phone);
        PlayerPrefs.SetString("nowpass", now_pass);

        //生成一個新的登錄token
        nowtoken = VRUtils.GenerateRandomString(8);
        mStaticThings.I.AutoLogin = false;
        // The timer handle is kept so IE_Login can cancel it once a reply arrives, and the
        // coroutine is kept so CheckTimeOut can stop it. The button stays disabled until success
        // or a NoActiveNickName.
        loginTimeoutTimer = GameManager.Instance.timerManager.doOnce(12000, CheckTimeOut);

        loginCoroutine = IE_Login(autologin);
        BaseMono.StartCoroutine(loginCoroutine);
        LoginBtn.enabled = false;
    }
    public float moutwaittime = 7;
    public float checktktime = 16;

    public object check;
    public object dodiswait;
    private System.Collections.IEnumerator loginCoroutine;

    /// <summary>
    /// Fires if no reply came in time. It shows a timeout notice, broadcasts NoActiveNickName
    /// (which re-enables the button through LoginFalse) and stops the pending login coroutine.
    /// </summary>
    void CheckTimeOut()
    {
        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_4"), InfoColor.Red, 6f);
        MessageDispatcher.SendMessage(VrDispMessageType.NoActiveNickName.ToString(), 0f);
        if (loginCoroutine != null)
        {
            BaseMono.StopCoroutine(loginCoroutine);
            loginCoroutine = null;
        }
    }

    /// <summary>
    /// Disconnects with unmount set only when the ws avatar is ready.
    /// </summary>
    void dodisconnect()
    {
        if (mStaticThings.I.WsAvatarIsReady)
        {
            DisConnectWSRoom(true);
        }
    }

    /// <summary>
    /// Records whether the disconnect was an unmount. A plain disconnect also clears the room's GME
    /// app ID.
    /// </summary>
    public void DisConnectWSRoom(bool unmount = false)
    {
        if (unmount)
        {
            IsUnmuntLogout = true;
        }
        else
        {
            IsUnmuntLogout = false;
            mStaticThings.I.nowRoomGMEappID = "";
        }
    }

    object loginTimeoutTimer;

    IEnumerator IE_Login(bool autologin)
    {

        // If the server URL already carries a scheme, the static serverhttp prefix is emptied so
        // it is not doubled. This also changes the URL that IE_GetGroups builds.
        if (mStaticThings.I.now_ServerURL.StartsWith("http"))
        {
            mStaticThings.serverhttp = "";
        }

        // The phone is escaped with Uri.EscapeDataString, so "a b" is sent as "a%20b", and null
        // becomes "". The password goes through VRUtils.GetMD5, and the token is the one Login
        // just made. apikey is the GetMD5 of the phone.
        string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/usertklogin?phone=" + Uri.EscapeDataString(now_phone ?? "") + "&pass=" + VRUtils.GetMD5(now_pass) + "&token=" + nowtoken;
        mStaticThings.apikey = VRUtils.GetMD5(now_phone);
        UnityWebRequest request = UnityWebRequest.Get(url);
        request.timeout = 8;
        yield return request.SendWebRequest();
        // The timer is cancelled as soon as any reply or error arrives, so CheckTimeOut cannot
        // fire after the outcome is known.
        if (loginTimeoutTimer != null)
        {
            GameManager.Instance.timerManager.clearTimer(loginTimeoutTimer);
        }
        // On a transport error, VR builds also send LoginFail. The error text is shown and
        // NoActiveNickName re-enables the button.
        if (request.error != null)
        {
            Debug.Log("Room Server get /userlogin error");
            if (mStaticThings.I.isVRApp)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.LoginFail.ToString(), true, 0f);
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_5") + request.error, InfoColor.Red, 6f);
            MessageDispatcher.SendMessage(VrDispMessageType.NoActiveNickName.ToString(), 0f);
            if (request != null)
            {
                request.Dispose();
            }
            yield break;//return 会报错
        }

        JsonData data = JsonMapper.ToObject(request.downloadHandler.text);
        // Known info values are "pass", "forbidden", "nouser" and "tokenerror". Any other value
        // shows the raw response body. Each failing branch sends LoginFail in VR builds and
        // NoActiveNickName.
        if (data["info"].ToString() == "pass")
        {
            // An autologin success marks AutoLogin. It writes "-1" to Autologin only when the key
            // is missing or empty, so an existing value is kept.
            if (autologin)
            {
                mStaticThings.I.AutoLogin = true;
                if (!PlayerPrefs.HasKey("Autologin") || PlayerPrefs.GetString("Autologin") == "")
                {
                    PlayerPrefs.SetString("Autologin", "-1");
                }
            }

            // The user is the first element of the data array. vr_user_sex goes through int.Parse,
            // which throws on a value that is not a number.
            JsonData user = data["data"][0];
            mStaticThings.I.mNickName = user["vr_user_nickname"].ToString();
            mStaticThings.I.mAvatarID = user["vr_user_id"].ToString();
            mStaticThings.I.msex = int.Parse(user["vr_user_sex"].ToString());
            mStaticThings.userdata = data;
            mStaticThings.apitoken = data["apitoken"].ToString();
            // The suffix now carries the new apitoken. IE_GetGroups appends it to its URL, so
            // GetGroups has to come after this line.
            mStaticThings.urltokenfix = "&apikey=" + mStaticThings.apikey + "&apitoken=" + mStaticThings.apitoken + "&version=" + VRSetVersionController.nowVersion;
            PlayerPrefs.SetString("nowphone", now_phone);
            PlayerPrefs.SetString("nowpass", now_pass);
            GetGroups();

            // The chosen avatar is remembered per user ID. aid and startaid both take the saved
            // value, or "" if there is none.
            string avatarKey = "ChooseAvatarID" + mStaticThings.I.mAvatarID;
            if (PlayerPrefs.HasKey(avatarKey))
            {
                mStaticThings.I.aid = PlayerPrefs.GetString(avatarKey);
                mStaticThings.I.startaid = PlayerPrefs.GetString(avatarKey);
            }
            else
            {
                mStaticThings.I.aid = "";
                mStaticThings.I.startaid = "";
            }

            // ActiveNickName carries the user JSON, and Logedin reads vr_user_nickname from it.
            MessageDispatcher.SendMessage(this, VrDispMessageType.ActiveNickName.ToString(), user, 0f);
            islogedin = true;
            kickouttrigger = false;
            LoginBtn.enabled = true;
        }
        else if (data["info"].ToString() == "forbidden")
        {
            if (mStaticThings.I.isVRApp)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.LoginFail.ToString(), true, 0f);
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_6"), InfoColor.Red, 6f);
            MessageDispatcher.SendMessage(VrDispMessageType.NoActiveNickName.ToString(), 0f);
        }
        else if (data["info"].ToString() == "nouser")
        {
            if (mStaticThings.I.isVRApp)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.LoginFail.ToString(), true, 0f);
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_7"), InfoColor.Red, 6f);
            MessageDispatcher.SendMessage(VrDispMessageType.NoActiveNickName.ToString(), 0f);
        }
        else if (data["info"].ToString() == "tokenerror")
        {
            if (mStaticThings.I.isVRApp)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.LoginFail.ToString(), true, 0f);
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_8"), InfoColor.Red, 6f);
            MessageDispatcher.SendMessage(VrDispMessageType.NoActiveNickName.ToString(), 0f);
        }
        else
        {
            if (mStaticThings.I.isVRApp)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.LoginFail.ToString(), true, 0f);
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_9") + request.downloadHandler.text, InfoColor.Red, 6f);
            MessageDispatcher.SendMessage(VrDispMessageType.NoActiveNickName.ToString(), 0f);
        }
    }





    /// <summary>
    /// The groups request runs as a separate coroutine on BaseMono, so IE_Login finishes without
    /// waiting for it.
    /// </summary>
    void GetGroups()
    {
        BaseMono.StartCoroutine(IE_GetGroups());
    }

    /// <summary>
    /// With the token suffix appended, requests the user's groups. On "ok" it broadcasts showclose,
    /// stores the groups in mStaticData, broadcasts GetGroups and hides the login background. Any
    /// other info value shows a notice and logs out.
    /// </summary>
    IEnumerator IE_GetGroups()
    {
        string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getgroup?userid=" + mStaticThings.I.mAvatarID;
        url += mStaticThings.urltokenfix;

        UnityWebRequest request = UnityWebRequest.Get(url);
        request.timeout = 8;
        yield return request.SendWebRequest();
        if (request.error != null)
        {
            Debug.LogWarning("NoPass On /apiversion/getgroup");
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_13"), InfoColor.Red, 5f);
            request.Dispose();
            yield break;//return 会报错
        }

        JsonData data = JsonMapper.ToObject(request.downloadHandler.text);

        if (data["info"].ToString() == "ok")
        {
            OneParamMsg.AutoAllocate(LoginUIMessageType.showclose.ToInt(), true);
            mStaticData.groupData = data["data"];
            OneParamMsg.AutoAllocate(LoginUIMessageType.GetGroups.ToInt(), data["data"]);
            GUIManager.Instance.LoginPanelbg.SetActive(false);
        }
        else
        {
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_14"), InfoColor.Red, 6f);
            Logout();
        }
        request.Dispose();

    }


    /// <summary>
    /// Runs on ActiveNickName. It saves the nickname, marks mStaticThings as logged in and shows a
    /// green two-second greeting.
    /// </summary>
    void Logedin(IMessage msg)
    {


        JsonData data = msg.Data as JsonData;

        string nickname = data["vr_user_nickname"].ToString();

        mStaticData.SavedNickName = data["vr_user_nickname"].ToString();

        mStaticThings.I.islogedin = true;

        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_2") + nickname, InfoColor.Green, 2f);

        Debug.Log("Login Success!");

    }




    /// <summary>
    /// Logs out of KOD, re-shows the login button and panel, and broadcasts showhome and
    /// MsgServerDisconnect, which also runs Awake's guest cleanup. It then turns place porting back
    /// on and resets the logged-in and first-open flags, so the next group room load counts as a
    /// first open.
    /// </summary>
    public void Logout()
    {
        KodExplorerVRController.I.KODLogout();
        BaseMono.ExtralDatas[2].Target.gameObject.SetActive(true);
        BaseMono.gameObject.SetActive(true);
        OneParamMsg.AutoAllocate(LoginUIMessageType.showhome.ToInt(), true);
        MessageDispatcher.SendMessage(this, VrDispMessageType.MsgServerDisconnect.ToString(), true, 0f);

        GameManager.Instance.playceporterController.EnablePlacePort(true);
        GameManager.Instance.userLoginController.islogedin = false;
        MessageDataManager.roomData.isfirstopen = true;
        mStaticThings.I.FirstLoadGroupRoom = true;
        mStaticThings.I.islogedin = false;
    }
}
}
