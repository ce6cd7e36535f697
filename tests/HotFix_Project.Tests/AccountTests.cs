/*
 * Drives the account, settings and schedule panels through the simulated engine and fake server
 * that HostTest provides. Each test hosts a panel and fills its fields and presses its buttons by
 * index. It then steps or runs simulated time and checks the toasts in the engine log, the
 * server's stored state and requests, PlayerPrefs and the panel's objects. The static helpers keep
 * this short: Kept reads a value the fake server stored, such as a captcha or SMS code, so a test
 * can type it back; Until waits for a log line; HostOf hosts a panel whose type is known only at
 * run time. Toast checks include the colour word, so a changed colour fails a test just as a
 * changed key does.
 */
using System;
using System.Linq;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using Main_UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Account and settings panels: register, reset password, change password, settings, schedule.</summary>
public class AccountTests : HostTest
{
    /// <summary>
    /// Kept("captchas", p.regcode) gives the captcha the server holds for that panel, and
    /// Kept("codes", phone) gives the SMS code sent to that phone. A missing bag gives null through
    /// ?., and a missing key gives a null node that converts to a null string, which is what
    /// Assert.Null checks after a refused request.
    /// </summary>
    static string Kept(string bag, string key) => (string)Server.State[bag]?[key];
    /// <summary>
    /// Runs the engine until the log holds the given text, with a bound of 300 passed to RunUntil.
    /// On failure the assertion message is the awaited text followed by every log entry, one per
    /// line.
    /// </summary>
    static void Until(string log) => Assert.True(Engine.RunUntil(() => Logged(log), 300), log + string.Join("\n", Engine.Log));
    /// <summary>
    /// Writes each (index, text) pair into the InputField at that index, in the order given.
    /// </summary>
    static void Fill(HFGenerateBase s, params (int i, string text)[] fields) { foreach (var (i, t) in fields) ED<InputField>(s, i).text = t; }
    static T Obj<T>(HFGenerateBase s, int i) where T : Component => ED<T>(s, i);
    /// <summary>
    /// Reads activeSelf, not activeInHierarchy, so a target counts as shown even while a parent of
    /// it is hidden.
    /// </summary>
    static bool Active(HFGenerateBase s, int i) => s.BaseMono.ExtralDatas[i].Target.gameObject.activeSelf;
    /// <summary>
    /// Gives the server's first user and the client the same token "tok", both bare and as the
    /// "&amp;apitoken=tok" URL suffix. It also sets avatar ID 1001, which the PlayerPrefs keys
    /// SaveGroup1001 and ChooseAvatarID1001 used below are built on.
    /// </summary>
    static void LoggedIn()
    {
        Server.State["users"][0]["apitoken"] = "tok";
        mStaticThings.apitoken = "tok";
        mStaticThings.urltokenfix = "&apitoken=tok";
        mStaticThings.I.mAvatarID = "1001";
    }
    /// <summary>
    /// Host&lt;T&gt; is generic and not public, so a [Theory] that receives the panel as a Type
    /// must call it by reflection. MakeGenericMethod binds the type, and the single null argument
    /// fills Host's one parameter, the setup callback that Host&lt;T&gt;() leaves out.
    /// </summary>
    static HFGenerateBase HostOf(Type t) =>
        (HFGenerateBase)typeof(HostTest).GetMethod("Host", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            .MakeGenericMethod(t).Invoke(null, new object[] { null });

    // ---- RegisterPanel ----
    RegisterPanel StartRegister(string user = "13700000005", string nick = "Carol", string pass = "abcdef", string pass2 = null, string captcha = null, bool agree = true)
    {
        // The 0.2 s run comes before the form is filled, so the server already holds the captcha
        // for this panel's regcode when Kept reads it. pass2 and captcha default to the password
        // and to that captcha, so each theory row only states the field it breaks.
        var p = Host<RegisterPanel>();
        Engine.Run(0.2f);
        Fill(p, (0, user), (1, nick), (2, pass), (3, pass2 ?? pass), (4, captcha ?? Kept("captchas", p.regcode)));
        // Toggle 9 is ticked for agreement by default; one step follows so the form is in place
        // before the caller clicks.
        ED<Toggle>(p, 9).isOn = agree;
        Engine.Step();
        return p;
    }

    [Fact]
    public void RegistersWithTheCodeAndTheNewUserLogsIn()
    {
        // Records the three messages a successful registration is expected to send; the data check
        // below compares them in arrival order.
        var got = Recorder.Listen((int)VrSendMessageType.CommonPopWinController_On, (int)VrSendMessageType.Siginin_ShowPhoneNum, (int)VrSendMessageType.Siginin_ShowPasswordNum);
        var p = StartRegister();
        // The captcha image is expected to be the 120-pixel-wide picture the server serves.
        Assert.Equal(120, Obj<RawImage>(p, 5).texture.width);
        Click(p, 7);
        Until("[Info green] UserRegisterController_30");
        // After a code request, child 1 of the get-code button is the visible one and shows "30",
        // while child 0 is hidden.
        var label = ED<Button>(p, 7).transform;
        Assert.True(label.GetChild(1).gameObject.activeSelf);
        Assert.False(label.GetChild(0).gameObject.activeSelf);
        Assert.Equal("30", label.GetChild(1).GetComponent<Text>().text);
        // The SMS code is read back from the server, as a user would read it from the phone.
        Fill(p, (6, Kept("codes", "13700000005")));
        Click(p, 8);
        Until("[Info green] UserRegisterController_37");
        // The recorded messages carry true, the phone and the password, in that order; the panel
        // is then hidden with its phone field emptied.
        Assert.Equal(new object[] { true, "13700000005", "abcdef" }, got.Got.Select(g => g.data));
        Assert.False(p.BaseMono.gameObject.activeSelf);
        Assert.Equal("", ED<InputField>(p, 0).text);

        // Logging in with the new account, with toggle 11 ticked, must end with the nickname given
        // at registration, "Carol".
        var login = Host<LoginPanel>();
        Engine.Step();
        Fill(login, (0, "13700000005"), (1, "abcdef"));
        ED<Toggle>(login, 11).isOn = true;
        Click(login, 2);
        Assert.True(Engine.RunUntil(() => mStaticThings.I.mNickName == "Carol", 100));
    }

    [Fact]
    public void ANicknameWithAnAmpersandReachesTheServerWhole()
    {
        // An unescaped ampersand would split a form-encoded value, so the server's stored user
        // must still read "Tom & Jerry" in full.
        var p = StartRegister(nick: "Tom & Jerry");
        Click(p, 7);
        Until("UserRegisterController_30");
        Fill(p, (6, Kept("codes", "13700000005")));
        Click(p, 8);
        Until("[Info green] UserRegisterController_37");
        Assert.Contains(Server.State["users"].AsArray(), u => (string)u["vr_user_nickname"] == "Tom & Jerry");
    }

    [Theory]
    [InlineData("13700000005", "Carol", "abcdef", "abcdef", null, false, "yellow] UserRegisterController_0")]
    [InlineData("12700000005", "Carol", "abcdef", "abcdef", null, true, "red] UserRegisterController_1")]
    [InlineData("13700000005", "Carol", "abcdef", "abcdeg", null, true, "red] UserRegisterController_8")]
    [InlineData("13700000005", "Carol", "abcde", "abcde", null, true, "red] UserRegisterController_9")]
    [InlineData("13700000005", "Carol", "abcdef", "abcdef", "12", true, "red] UserRegisterController_4")]
    [InlineData("13700000005", "Ca ", "abcdef", "abcdef", null, true, "red] UserRegisterController_5")]
    [InlineData("13700000005", "Carol", "abcdef", "abcdef", "zzzz", true, "red] UserRegisterController_28")]
    [InlineData("13800000001", "Carol", "abcdef", "abcdef", null, true, "red] UserRegisterController_23")]
    public void GetCodeChecksTheFormAndShowsTheAnswer(string user, string nick, string pass, string pass2, string captcha, bool agree, string toast)
    {
        // Each row breaks one rule of the default form. They are: agreement unticked (yellow _0),
        // a phone starting 12 (_1), differing passwords (_8), a five-letter password (_9), a
        // two-character captcha (_4), the nickname "Ca " (_5), a wrong captcha "zzzz" (_28), and
        // 13800000001, the phone of the server's first user (_23).
        var p = StartRegister(user, nick, pass, pass2, captcha, agree);
        Click(p, 7);
        // One step must be enough for every answer, local or from the server, and no code may be
        // stored for the phone afterwards.
        Engine.Step();
        Assert.True(Logged("[Info " + toast));
        Assert.Null(Kept("codes", user));
    }

    [Theory]
    [InlineData(false, "123456", "yellow] UserRegisterController_35")]
    [InlineData(true, "000000", "red] UserRegisterController_36")]
    [InlineData(true, "12", "red] UserRegisterController_11")]
    public void SubmitRefusesAMissingOrWrongCode(bool requested, string code, string toast)
    {
        // Rows cover no code requested (yellow _35), a wrong code 000000 after a request (_36),
        // and a two-digit code (_11); in each row the panel stays open.
        var p = StartRegister();
        if (requested) { Click(p, 7); Until("UserRegisterController_30"); }
        Fill(p, (6, code));
        Click(p, 8);
        Engine.Step();
        Assert.True(Logged("[Info " + toast));
        Assert.True(p.BaseMono.gameObject.activeSelf);
    }

    [Fact]
    public void NetworkErrorsReachTheFirstCallbackAndForgetsSecond()
    {
        var reg = StartRegister();
        var fg = Host<ForgetwordPanel>();
        Engine.Run(0.2f);
        Fill(fg, (0, "13800000001"), (1, "newpass"), (2, "newpass"), (3, "abcd"), (4, "123456"));
        // The address has no server behind it, so both requests fail. Both clicks happen before
        // any step, so the two panels' requests are in flight together. Each panel must still show
        // its own error: "Red" _56 from registration and "red" _33 from the reset.
        mStaticThings.I.now_ServerURL = "127.0.0.1:1";
        Click(reg, 7);
        Click(fg, 7);
        Until("[Info Red] UserRegisterController_56");
        Until("[Info red] UserRegisterController_33");
    }

    [Theory]
    [InlineData(typeof(RegisterPanel), 10, 100, "blue")]
    [InlineData(typeof(ForgetwordPanel), 8, 100, "White")]
    public void CaptchaRefreshesOncePerSecondAndCloseOpensTheLogin(Type panel, int close, int msg, string colour)
    {
        // Message id 100 is the one both panels' close buttons are expected to send, with data
        // true.
        var got = Recorder.Listen(msg);
        var p = HostOf(panel);
        Engine.Run(0.2f);
        // The second of two quick clicks falls within the one-second limit and gives toast _22 in
        // the panel's own colour: blue for register, White for reset.
        Click(p, 5);
        Click(p, 5);
        Assert.True(Logged("[Info " + colour + "] UserRegisterController_22"));
        Engine.Run(1.1f);
        Click(p, 5);
        Engine.Step();
        // Three captcha requests are expected: one on opening, the first click, and the click
        // after 1.1 s; the refused click adds none.
        Assert.Equal(3, Server.Requests.Count(r => r.Contains("/usergetregisterimg?")));
        Assert.Equal(120, Obj<RawImage>(p, 5).texture.width);
        Click(p, close);
        Assert.Equal(true, got.Got.Single().data);
        // Hiding and showing the panel again must empty the phone and captcha fields.
        Fill(p, (0, "13700000005"), (3, "abcd"));
        p.BaseMono.gameObject.SetActive(false);
        p.BaseMono.gameObject.SetActive(true);
        Assert.Equal("", ED<InputField>(p, 0).text + ED<InputField>(p, 3).text);
    }

    [Theory]
    [InlineData(typeof(RegisterPanel), 12, 2)]
    [InlineData(typeof(RegisterPanel), 13, 3)]
    [InlineData(typeof(ForgetwordPanel), 9, 1)]
    [InlineData(typeof(ForgetwordPanel), 10, 2)]
    public void TogglesShowOrHideThePasswords(Type panel, int toggle, int field)
    {
        // Each toggle masks one password field: on gives ContentType.Password and hides the
        // toggle's Image, and off gives Standard and shows it again. Register has toggles 12 and
        // 13 for fields 2 and 3; reset has 9 and 10 for fields 1 and 2.
        var p = HostOf(panel);
        Engine.Step();
        var t = ED<Toggle>(p, toggle);
        t.isOn = true;
        Assert.Equal(InputField.ContentType.Password, ED<InputField>(p, field).contentType);
        Assert.False(((Image)t.targetGraphic).enabled);
        t.isOn = false;
        Assert.Equal(InputField.ContentType.Standard, ED<InputField>(p, field).contentType);
        Assert.True(((Image)t.targetGraphic).enabled);
    }

    // ---- UserLoginTools ----
    [Fact]
    public void LoginToolsToastTheUserAndClearTheSavedLogin()
    {
        // Logedin takes the user's JSON as message data; the toast is the key LoginUIController_2
        // directly followed by the nickname.
        UserLoginTools.Logedin(new Message { Data = JsonMapper.ToObject("{\"vr_user_nickname\":\"Alice\"}") });
        Assert.True(Logged("[Info green] LoginUIController_2Alice"));
        Assert.True(mStaticThings.I.islogedin);
        PlayerPrefs.SetString("nowphone", "13800000001");
        PlayerPrefs.SetString("nowpass", "123456");
        // Both saved keys must be removed, not just blanked, since HasKey is what is checked.
        UserLoginTools.CleanLoginCache();
        Assert.False(PlayerPrefs.HasKey("nowphone") || PlayerPrefs.HasKey("nowpass"));
    }

    [Theory]
    [InlineData("local", "", 0, true)]
    [InlineData("room", "gme", 2, true)]
    [InlineData("room", "gme", 1, false)]
    [InlineData("room", "", 2, false)]
    public void ConnectWSRoomEntersWhenTheRoomHasSpace(string server, string gme, int max, bool enters)
    {
        // Room r1 holds one avatar, 1002, so a limit of 2 leaves space and a limit of 1 is full.
        // With the room server an empty GME id is refused too, while the local-server row enters
        // with limit 0 and no GME id.
        var got = Recorder.Listen((int)VrSendMessageType.Update_Nowtemp_Geturl, (int)VrSendMessageType.Enter_ClickEmpty);
        object channel = null;
        // ConnectChannel is expected only when the room cannot be entered, with the room's socket
        // URL as its recipient.
        MessageDispatcher.AddListener(VrDispMessageType.ConnectChannel.ToString(), m => channel = m.Recipient);
        Server.State["roomavatars"] = new System.Text.Json.Nodes.JsonObject { ["r1"] = new System.Text.Json.Nodes.JsonArray("1002") };
        var m = mStaticThings.I;
        (m.nowRoomServerGetUrl, m.nowRoomGMEappID, m.nowRoomMaxCount, m.nowRoomChID, m.nowRoomServerUrl) = (server == "local" ? Server.Url : Server.RoomUrl, gme, max, "r1", "ws://room");
        (m.ismobile, m.nowRoomGMEroomExID) = (true, "ex");
        // Within one step, exitedRoom and exitedPTT must both be set, and the only recorded
        // message is Update_Nowtemp_Geturl.
        UserLoginTools.ReconnectWsRoom();
        Engine.Step();
        Assert.True(GameManager.Instance.GMEController.exitedRoom && GameManager.Instance.GMEController.exitedPTT);
        Assert.Equal((int)VrSendMessageType.Update_Nowtemp_Geturl, got.Got.Single().id);
        // 2.1 s pass before waiting for either outcome: a second recorded message (entered) or a
        // ConnectChannel message (refused).
        Engine.Run(2.1f);
        Assert.True(Engine.RunUntil(() => got.Got.Count > 1 || channel != null, 50));
        Assert.Equal(enters, got.Got.Count > 1);
        // portrait must be set exactly when the room is entered. Enter_ClickEmpty's data is true
        // for the room server and false for the local one.
        Assert.Equal(enters, CommonVREventController.I.portrait);
        if (enters) Assert.Equal(server == "room", got.Got[1].data);
        else Assert.Equal("ws://room", channel);
        // A refusal toasts _0 when the GME id is empty and _21 when the room is full. In every row
        // the voice-room id "ex" stays, unlike with ConnectWSRoom(true).
        Assert.True(enters || Logged(gme == "" ? "UserLoginController_0" : "UserLoginController_21"));
        Assert.Equal("ex", m.nowRoomGMEroomExID);
    }

    [Fact]
    public void ConnectWSRoomWithResetClearsTheVoiceRoomId()
    {
        var got = Recorder.Listen((int)VrSendMessageType.Enter_ClickEmpty);
        var m = mStaticThings.I;
        (m.nowRoomServerGetUrl, m.nowRoomGMEappID, m.nowRoomMaxCount, m.nowRoomChID, m.nowRoomGMEroomExID) = (Server.RoomUrl, "gme", 5, "r1", "ex");
        // With a limit of 5 the room has space. Enter_ClickEmpty's data must be true, the
        // voice-room id must be cleared to "", and the avatars request must name room r1.
        UserLoginTools.ConnectWSRoom(true);
        Assert.True(Engine.RunUntil(() => got.Got.Count > 0, 50));
        Assert.Equal(true, got.Got[0].data);
        Assert.Equal("", m.nowRoomGMEroomExID);
        Assert.Contains(Server.Requests, r => r.StartsWith("/avatars?") && r.EndsWith("&room=r1"));
    }

    // ---- ForgetwordPanel ----
    ForgetwordPanel StartForget(string user = "13800000001", string pass = "newpass", string pass2 = null, string captcha = null)
    {
        // Same pattern as StartRegister: 0.2 s for the captcha, then the phone, both passwords and
        // the kept captcha; unlike it, no step follows.
        var p = Host<ForgetwordPanel>();
        Engine.Run(0.2f);
        Fill(p, (0, user), (1, pass), (2, pass2 ?? pass), (3, captcha ?? Kept("captchas", p.regcode)));
        return p;
    }

    [Fact]
    public void ResetsThePasswordWithTheCodeAndLogsInWithIt()
    {
        var p = StartForget();
        Assert.Equal(120, Obj<RawImage>(p, 5).texture.width);
        // Button 6 asks for the reset code, and its countdown child shows "30" as on the register
        // panel.
        Click(p, 6);
        Until("[Info Green] UserRegisterController_46");
        Assert.Equal("30", ED<Button>(p, 6).transform.GetChild(1).GetComponent<Text>().text);
        Fill(p, (4, Kept("codes", "13800000001")));
        Click(p, 7);
        // A successful reset empties the new-password field and stores the MD5 of "newpass" on the
        // server's first user, the one with phone 13800000001.
        Until("[Info Green] UserRegisterController_53");
        Assert.Equal("", ED<InputField>(p, 1).text);
        Assert.Equal(VRUtils.GetMD5("newpass"), (string)Server.State["users"][0]["passmd5"]);
        // After 31 s the 30-second countdown is over and the button shows child 0 again.
        Engine.Run(31f);
        Assert.True(ED<Button>(p, 6).transform.GetChild(0).gameObject.activeSelf);
        Assert.False(ED<Button>(p, 6).transform.GetChild(1).gameObject.activeSelf);
    }

    [Theory]
    [InlineData("13800000001", "newpass", "newpasz", null, "UserRegisterController_13")]
    [InlineData("13800000001", "new", "new", null, "UserRegisterController_14")]
    [InlineData("13800000001", "newpass", null, "12", "UserRegisterController_15")]
    [InlineData("12800000001", "newpass", null, null, "UserRegisterController_16")]
    [InlineData("16800000001", "newpass", null, null, "UserRegisterController_41")]
    [InlineData("13900000000", "newpass", null, null, "UserRegisterController_41")]
    [InlineData("13800000001", "newpass", null, "zzzz", "UserRegisterController_43")]
    public void ResetCodeChecksTheFormAndShowsTheAnswer(string user, string pass, string pass2, string captcha, string toast)
    {
        // Rows cover differing passwords (_13), a three-letter password (_14), a two-character
        // captcha (_15), a phone starting 12 (_16), two numbers answered with _41, and a wrong
        // captcha (_43). Every answer is a red toast.
        var p = StartForget(user, pass, pass2, captcha);
        Click(p, 6);
        Engine.Step();
        Assert.True(Logged("[Info Red] " + toast));
    }

    [Theory]
    [InlineData(false, "newpass", "123456", "Orange] UserRegisterController_51")]
    [InlineData(true, "newpass", "000000", "Red] UserRegisterController_52")]
    [InlineData(true, "123456", null, "Orange] UserRegisterController_54")]
    [InlineData(true, "newpass", "12", "Red] UserRegisterController_20")]
    public void NewPasswordNeedsTheRightCode(bool requested, string pass, string code, string toast)
    {
        // Rows cover no code requested (Orange _51), a wrong code (_52), and a two-digit code
        // (_20). In the row with null code the kept code is typed, but the new password is 123456,
        // the same as the old one the change test below uses, and it is refused with Orange _54.
        // passmd5 must stay unset in every row.
        var p = StartForget(pass: pass);
        if (requested) { Click(p, 6); Until("UserRegisterController_46"); }
        Fill(p, (4, code ?? Kept("codes", "13800000001")));
        Click(p, 7);
        Engine.Step();
        Assert.True(Logged("[Info " + toast));
        Assert.Null(Server.State["users"][0]["passmd5"]);
    }

    // ---- ChangeSelfPassWordController ----
    [Fact]
    public void ChangesThePasswordOfTheLoggedInUser()
    {
        LoggedIn();
        // A hidden login panel is hosted so that being logged out can be seen as it showing again.
        var login = Host<LoginPanel>(); login.BaseMono.gameObject.SetActive(false);
        mStaticThings.I.islogedin = true;
        var p = Host<ChangeSelfPassWordController>();
        Engine.Step();
        Fill(p, (0, "123456"), (1, "abcdef"), (2, "abcdef"));
        // Of two clicks in a row, the second gives black _0.
        Click(p, 3);
        Click(p, 3);
        Assert.True(Logged("[Info black] ChangeSelfPassWordController_0"));
        Until("[Info white] ChangeSelfPassWordController_9");
        Assert.True(login.BaseMono.gameObject.activeSelf && !mStaticThings.I.islogedin); // logged out to the login page
        Assert.Equal(VRUtils.GetMD5("abcdef"), (string)Server.State["users"][0]["passmd5"]);
        // Right after success a click gives black _1; after 6.1 s a click reaches the server again
        // and is answered with red _10.
        Click(p, 3);
        Assert.True(Logged("[Info black] ChangeSelfPassWordController_1"));
        Engine.Run(6.1f);
        Click(p, 3);
        Until("[Info red] ChangeSelfPassWordController_10");
    }

    [Theory]
    [InlineData("", "abcdef", "abcdef", "_2")]
    [InlineData("123456", "abcdef", "abcdeg", "_3")]
    [InlineData("123456", "abc", "abc", "_14")]
    [InlineData("123456", "abc def", "abc def", "_15")]
    [InlineData("123456", "", "", "_4")]
    public void PasswordChangeGuards(string old, string new1, string new2, string toast)
    {
        // Rows cover an empty old password (_2), differing new ones (_3), three letters (_14), a
        // space inside (_15), and empty new ones (_4). Each is caught without any server request.
        var p = Host<ChangeSelfPassWordController>();
        Engine.Step();
        Fill(p, (0, old), (1, new1), (2, new2));
        Click(p, 3);
        Assert.True(Logged("[Info black] ChangeSelfPassWordController" + toast));
        Assert.Empty(Server.Requests);
    }

    [Fact]
    public void ChangePasswordFieldsShowHideAndFill()
    {
        // The setup callback ticks toggle 5 before the panel starts, so field 1 is already masked
        // at hosting while field 0 is still plain.
        var p = Host<ChangeSelfPassWordController>(m => m.ExtralDatas[5].Target.GetComponent<Toggle>().isOn = true);
        Assert.Equal(InputField.ContentType.Password, ED<InputField>(p, 1).contentType);
        Assert.Equal(InputField.ContentType.Standard, ED<InputField>(p, 0).contentType);
        Engine.Step();
        ED<Toggle>(p, 4).isOn = true;
        Assert.Equal(InputField.ContentType.Password, ED<InputField>(p, 0).contentType);
        Assert.False(((Image)ED<Toggle>(p, 4).targetGraphic).enabled);
        // The three setters write straight into fields 0, 1 and 2; ResetPassword must empty field
        // 2, and reopening the panel empties field 0.
        p.setoldtxt("a"); p.setnew1txt("b"); p.setnew2txt("c");
        Assert.Equal("abc", ED<InputField>(p, 0).text + ED<InputField>(p, 1).text + ED<InputField>(p, 2).text);
        p.ResetPassword();
        Assert.Equal("", ED<InputField>(p, 2).text);
        Fill(p, (0, "x"));
        p.BaseMono.gameObject.SetActive(false);
        p.BaseMono.gameObject.SetActive(true);
        Assert.Equal("", ED<InputField>(p, 0).text);
    }

    // ---- GeneralSettings ----
    [Fact]
    public void SendsFeedbackOnceEveryThreeSeconds()
    {
        LoggedIn();
        var p = Host<GeneralSettings>();
        Engine.Step();
        // With an empty text, send gives red _17.
        Click(p, 4);
        Assert.True(Logged("[Info red] VSVRUIController_17"));
        Fill(p, (3, "hello"));
        // The counter shows length over the 150 limit: "hello" gives 5/150.
        Assert.Equal("5/150", ED<Text>(p, 6).text);
        // A send disables the button until the answer; another click meanwhile gives red _16.
        Click(p, 4);
        Assert.False(ED<Button>(p, 4).interactable);
        Click(p, 4);
        Assert.True(Logged("[Info red] VSVRUIController_16"));
        // On success the button is enabled again and the server's feedback list holds the text.
        Until("[Info white] VSVRUIController_14");
        Assert.True(ED<Button>(p, 4).interactable);
        Assert.Equal("hello", (string)Server.State["feedback"][0]["content"]);
        // With an unreachable server and 3.1 s passed, the next send fails with red _15.
        mStaticThings.I.now_ServerURL = "127.0.0.1:1";
        Engine.Run(3.1f);
        Click(p, 4);
        Until("[Info red] VSVRUIController_15");
    }

    [Fact]
    public void LanguageTogglesSwitchTheLanguageAndShowTheVersion()
    {
        mStaticThings.I.NowLanguageType = LanguageType.Korean;
        var p = Host<GeneralSettings>();
        Engine.Run(0.1f);
        Assert.True(ED<Toggle>(p, 2).isOn);
        Assert.Equal("5.0.1.1b", ED<Text>(p, 5).text);
        Fill(p, (3, "draft"));
        // Ticking toggle 1 switches to English and empties the feedback draft.
        ED<Toggle>(p, 1).isOn = true;
        Assert.Equal(LanguageType.English, mStaticThings.I.NowLanguageType);
        Assert.Equal("", ED<InputField>(p, 3).text);
    }

    // ---- SettingsPanel ----
    SettingsPanel StartSettings(string phone = "13800000001")
    {
        // The phone is set before hosting so it is in place when the panel starts; a guestusr_
        // prefix is what hides the account buttons below.
        GameManager.Instance.userLoginController.now_phone = phone;
        var p = Host<SettingsPanel>(m => { for (int i = 0; i < 7; i++) { m.ExtralDatas[i].Target.GetChild(0).GetComponent<Text>(); m.ExtralDatas[i].Target.GetChild(1).GetComponent<Image>(); } });
        Engine.Step();
        return p;
    }
    /// <summary>
    /// Child 0 of a menu button holds its label Text; child 1 holds its Image.
    /// </summary>
    static Text Label(HFGenerateBase p, int i) => p.BaseMono.ExtralDatas[i].Target.GetChild(0).GetComponent<Text>();

    [Fact]
    public void MenuButtonsHighlightAndResetOnUpdateDesktop()
    {
        var p = StartSettings();
        // The clicked menu button's label and image take DefaultImageColor, and the button clicked
        // before goes back to white.
        Click(p, 1);
        Assert.Equal(mStaticData.DefaultImageColor, Label(p, 1).color);
        Assert.Equal(mStaticData.DefaultImageColor, p.BaseMono.ExtralDatas[1].Target.GetChild(1).GetComponent<Image>().color);
        Click(p, 2);
        Assert.Equal(Color.white, Label(p, 1).color);
        Assert.Equal(mStaticData.DefaultImageColor, Label(p, 2).color);
        // The dispatcher delivers an undelayed message at once, so the reset to white is checked
        // without a step.
        MessageDispatcher.SendMessage(VrDispMessageType.UpdateDesktop.ToString());
        Assert.Equal(Color.white, Label(p, 2).color);
    }

    [Fact]
    public void ControlAndNamePanelButtonsSendTheirMessages()
    {
        var got = Recorder.Listen((int)MsgEnum_SettingPanel.ShowHandleState);
        var p = StartSettings();
        // Button 4 sends ShowHandleState once. Buttons 5 and 6 swap: clicking 5 hides it and shows
        // 6, and clicking 6 does the reverse.
        Click(p, 4);
        Assert.Single(got.Got);
        Click(p, 5);
        Assert.False(Active(p, 5));
        Assert.True(Active(p, 6));
        Click(p, 6);
        Assert.True(Active(p, 5));
        Assert.False(Active(p, 6));
    }

    [Fact]
    public void GuestsAndMessagesHideButtons()
    {
        // A guestusr_ phone hides buttons 2 and 3. Message 902 with true shows them again, and
        // message 901 with false hides button 4.
        var p = StartSettings("guestusr_7");
        Assert.False(Active(p, 2) || Active(p, 3));
        OneParamMsg.AutoAllocate(902, true);
        Assert.True(Active(p, 2) && Active(p, 3));
        OneParamMsg.AutoAllocate(901, false);
        Assert.False(Active(p, 4));
    }

    // ---- RemoveAccount ----
    [Fact]
    public void RemoveAccountShowsTheMaskedPhoneAndForgetsTheLogin()
    {
        // The saved phone, password and Autologin let the login panel fill its fields. The remove
        // panel gets a parent named SettingPanel, which clicking button 0 must hide along with
        // target 1.
        PlayerPrefs.SetString("nowphone", "13800000001"); PlayerPrefs.SetString("nowpass", "123456"); PlayerPrefs.SetString("Autologin", "1");
        var login = Host<LoginPanel>();
        var settings = new GameObject("SettingPanel");
        var p = Host<RemoveAccount>(m => m.transform.SetParent(settings.transform));
        Engine.Step();
        // The phone is masked keeping the first three and last four of its eleven digits:
        // 13800000001 becomes 138****0001.
        Assert.Equal("138****0001", ED<Text>(p, 3).text);
        Assert.Equal("13800000001", ED<InputField>(login, 0).text);
        Click(p, 0);
        Assert.Equal("", ED<InputField>(login, 0).text + ED<InputField>(login, 1).text + PlayerPrefs.GetString("Autologin")); // the login page forgets
        Assert.False(settings.activeSelf || Active(p, 1));
    }

    // ---- MyinfomationPanel ----
    MyinfomationPanel StartMyInfo(bool vr = false, int groups = 2)
    {
        // The group list holds the first `groups` entries of g1 "Demo Group" and g2 "Other". The
        // saved group index for user 1001 is the last of them, groups - 1, so with two groups
        // index 1 is chosen.
        mStaticData.groupData = JsonMapper.ToObject("[" + string.Join(",", new[] { "{\"vr_group_id\":\"g1\",\"vr_group_name\":\"Demo Group\"}", "{\"vr_group_id\":\"g2\",\"vr_group_name\":\"Other\"}" }.Take(groups)) + "]");
        mStaticData.SavedNickName = "Alice";
        mStaticThings.I.isVRApp = vr;
        PlayerPrefs.SetInt("SaveGroup1001", groups - 1);
        LoggedIn();
        var p = Host<MyinfomationPanel>();
        Engine.Step();
        return p;
    }

    [Theory]
    [InlineData(false, 4, 5)]
    [InlineData(true, 6, 7)]
    public void MyInfoShowsTheNicknameAndGroups(bool vr, int template, int item)
    {
        // In the flat UI, targets 4 and 5 must become the dropdown's template and item text; in
        // the VR UI, targets 6 and 7 must. Both show the nickname and both group names, and select
        // the saved index 1, which is also stored in groupIndex.
        var p = StartMyInfo(vr);
        Assert.Equal("Alice", ED<InputField>(p, 0).text);
        var groups = ED<Dropdown>(p, 1);
        Assert.Equal(new[] { "Demo Group", "Other" }, groups.options.Select(o => o.text));
        Assert.Equal(1, groups.value);
        Assert.Equal(1, mStaticData.groupIndex);
        Assert.True(Active(p, 3));
        Assert.Same(p.BaseMono.ExtralDatas[template].Target, groups.template);
        Assert.Same(ED<Text>(p, item), groups.itemText);
    }

    [Fact]
    public void GroupChangeIsSavedAndShowsTheGroupToggleWhenItHasSpaces()
    {
        // Only g1 has a room, so the toggle at target 8 is expected only while g1 is chosen.
        Server.State["rooms"] = JsonNodeOf("[{\"vr_rooms_id\":\"r1\",\"vr_group_id\":\"g1\"}]");
        var p = StartMyInfo();
        var avatars = p.BaseMono.ExtralDatas[3].Target.GetILComponent<AvatarSelect>();
        // Choosing index 0 passes g1 to the avatar selector at once. Saving toasts blue _7, stores
        // index 0 and fetches g1's rooms.
        ED<Dropdown>(p, 1).value = 0;
        Assert.Equal("g1", avatars.groupId);
        Click(p, 2);
        Assert.True(Logged("[Info blue] VSVRUIController_7"));
        Assert.Equal(0, PlayerPrefs.GetInt("SaveGroup1001"));
        Assert.True(Engine.RunUntil(() => Server.Requests.Any(r => r.Contains("getrooms?groupid=g1")), 20));
        Engine.Step();
        Assert.True(Active(p, 8));
        // Going to g2, which has no rooms, and hiding the panel must hide target 8 again.
        ED<Dropdown>(p, 1).value = 1;
        p.BaseMono.gameObject.SetActive(false);
        Engine.Step();
        Assert.False(Active(p, 8));
    }

    [Fact]
    public void MyInfoListsTheGroupsAvatarsOnOpenAndSavesTheOneClicked()
    {
        // Avatar a1 is the saved choice and msex is 1. The list for the one group must give two
        // rows, Suit and Jacket, with the saved one marked.
        PlayerPrefs.SetString("ChooseAvatarID1001", "a1");
        mStaticThings.I.msex = 1;
        var p = StartMyInfo(groups: 1);
        var list = p.BaseMono.ExtralDatas[3].Target.GetILComponent<AvatarSelect>().BaseMono.ExtralDatas[0].Target;
        Assert.True(Engine.RunUntil(() => list.childCount == 2, 20));
        var rows = new[] { list.GetChild(0), list.GetChild(1) };
        Assert.Equal(new[] { "Suit", "Jacket" }, rows.Select(r => r.Find("Name").GetComponent<Text>().text));
        Assert.True(rows[0].Find("Selected").gameObject.activeSelf); // the saved choice
        // Saving with nothing new gives no toast. Picking row 1 and saving gives one toast, and
        // saving the same pick again gives none, so _7 is logged exactly once.
        Click(p, 2); // nothing picked: no toast
        rows[1].GetComponent<Button>().onClick.Invoke();
        Assert.False(rows[0].Find("Selected").gameObject.activeSelf);
        Click(p, 2);
        Click(p, 2); // nothing changed: no toast
        Assert.Equal(1, Engine.Log.Count(l => l.Contains("VSVRUIController_7")));
        // The pick is stored under the user's key and in aid, with the gender saved as the string
        // "1".
        Assert.Equal(("a2", "a2", "1"), (PlayerPrefs.GetString("ChooseAvatarID1001"), mStaticThings.I.aid, PlayerPrefs.GetString("ChooseGlbGender")));
    }

    [Fact]
    public void VrGroupListPagesWithItsButtons()
    {
        var p = StartMyInfo(vr: true);
        // Child 4 of the VR dropdown holds its ScrollRect. Inside it, button 4 moves the scrollbar
        // from 1 to 0.75, and button 3 moves it back to 1.
        var list = ED<Dropdown>(p, 1).transform.GetChild(4).GetComponent<ScrollRect>();
        list.verticalScrollbar.value = 1;
        Engine.Run(0.4f);
        list.transform.GetChild(4).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0.75f, list.verticalScrollbar.value, 3);
        list.transform.GetChild(3).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1f, list.verticalScrollbar.value, 3);
    }

    static System.Text.Json.Nodes.JsonNode JsonNodeOf(string json) => System.Text.Json.Nodes.JsonNode.Parse(json);

    // ---- PassWordCheck ----
    [Theory]
    [InlineData("8888", true)]
    [InlineData("1234", false)]
    public void RoomPasswordIsCheckedAtTheSpaceApi(string password, bool opens)
    {
        // Room r1's password is 8888. Typing it runs the entry callback and hides the panel; 1234
        // keeps the panel open and switches the tip from passwordTip_0 to passwordTip_1.
        Server.State["rooms"] = JsonNodeOf("[{\"vr_rooms_id\":\"r1\",\"vr_rooms_pass\":\"8888\"}]");
        bool entered = false;
        var p = Host<PassWordCheck>();
        Engine.Step();
        p.StartInit(Server.Url + "/space/r1", () => entered = true);
        Assert.Equal("passwordTip_0", ED<Text>(p, 2).text);
        Fill(p, (1, password));
        Click(p, 0);
        Assert.True(Engine.RunUntil(() => Server.Requests.Count > 0, 20));
        Engine.Step();
        Assert.Equal(opens, entered);
        Assert.Equal(!opens, p.BaseMono.gameObject.activeSelf);
        Assert.Equal(opens ? "passwordTip_0" : "passwordTip_1", ED<Text>(p, 2).text);
        // Reopening the panel must empty the password field.
        p.BaseMono.gameObject.SetActive(false);
        p.BaseMono.gameObject.SetActive(true);
        Assert.Equal("", ED<InputField>(p, 1).text);
    }

    // ---- AgreementController ----
    [Theory]
    [InlineData(true, false, null, true)]
    [InlineData(true, false, "true", false)]
    [InlineData(true, true, null, false)]
    [InlineData(false, false, null, false)]
    public void AgreementShowsOnFirstMobileRunInChinese(bool mobile, bool vr, string saved, bool shown)
    {
        (mStaticThings.I.ismobile, mStaticThings.I.isVRApp, mStaticThings.I.NowLanguageType) = (mobile, vr, LanguageType.English);
        // Rows: mobile with nothing saved shows the agreement, while a saved "true", a VR app or a
        // non-mobile device keeps it hidden. In every row the language goes from English to
        // Chinese, texts 7 and 9 are shown, and the content height is 6750.
        if (saved != null) PlayerPrefs.SetString("agreement", saved);
        var p = Host<AgreementController>();
        Engine.Step();
        Assert.Equal(shown, Active(p, 0));
        Assert.Equal(LanguageType.Chinese, mStaticThings.I.NowLanguageType);
        Assert.True(Active(p, 7) && Active(p, 9) && !Active(p, 8) && !Active(p, 10));
        Assert.Equal(6750, ED<RectTransform>(p, 6).sizeDelta.y);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(4)]
    public void AgreeHidesAndRemembers(int button)
    {
        (mStaticThings.I.ismobile, mStaticThings.I.isVRApp) = (true, false);
        var p = Host<AgreementController>();
        Engine.Step();
        // Buttons 1 and 4 agree, which hides the panel and saves "true"; the button after each, 2
        // or 5, requests quitting.
        Click(p, button);
        Assert.False(Active(p, 0));
        Assert.Equal("true", PlayerPrefs.GetString("agreement"));
        Assert.False(Application.quitRequested);
        Click(p, button + 1);
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void AgreementLanguageDropdownSwitchesTheText()
    {
        var p = Host<AgreementController>();
        Engine.Step();
        // Choosing 1 and then 0 must show texts 8 and 10, set the content height to 8000, and put
        // the content, moved to y 500 in between, back at zero.
        ED<Dropdown>(p, 3).value = 1;
        ED<RectTransform>(p, 6).localPosition = new Vector3(0, 500, 0);
        ED<Dropdown>(p, 3).value = 0;
        Assert.True(Active(p, 8) && Active(p, 10) && !Active(p, 7) && !Active(p, 9));
        Assert.Equal(8000, ED<RectTransform>(p, 6).sizeDelta.y);
        Assert.Equal(Vector3.zero, ED<RectTransform>(p, 6).localPosition);
    }

    // ---- Schedule ----
    [Theory]
    [InlineData("/v1/usergetregisterimg?regcode=c", true)]
    [InlineData("/v1/nocover.png", false)]
    [InlineData(null, false)]
    public void ScheduleRowOpensItsDetailWithTheCover(string path, bool cover)
    {
        // A null row gives an empty cover string. The register-image path serves a picture; the
        // png path must show no cover.
        var info = new ScheduleItemInfo { scheduleTitle = "Kick-off", startTime = "09:00", endTime = "10:00", scheduleIntro = "Plans", cover = path == null ? "" : Server.Url + path };
        // The setup callback gives the row its data and a new Detail object as target 3, on which
        // clicking the row must bring up a ScheduleDetailPanel.
        var row = Host<ScheduleItem>(m => { ((ScheduleItem)m.script).scheduleItemInfo = info; m.ExtralDatas[3].Target = new GameObject("Detail").transform; });
        Engine.Step();
        Assert.Equal("09:00Kick-off", ED<Text>(row, 0).text + ED<Text>(row, 1).text);
        Click(row, 2);
        var detail = row.BaseMono.ExtralDatas[3].Target.GetILComponent<ScheduleDetailPanel>();
        var list = ED<ScrollRect>(detail, 5);
        // While the detail is open, the list's ScrollRect and its GeneralScriptBehaviour are
        // disabled; hiding the row hides the detail and enables both again.
        Assert.False(list.enabled || list.GetComponent<GeneralScriptBehaviour>().enabled);
        Assert.Equal("Kick-off09:0010:00Plans", string.Concat(Enumerable.Range(0, 4).Select(i => ED<Text>(detail, i).text)));
        Engine.RunUntil(() => Server.Requests.Count > 0, 20);
        Engine.Step();
        Assert.Equal(cover, Active(detail, 4));
        // The cover is fitted to width 770, keeping the 120 by 40 shape of the served image: 770 /
        // 120 * 40 ≈ 256.67.
        if (cover) Assert.Equal(new Vector2(770, 770f / 120 * 40), ED<RectTransform>(detail, 4).sizeDelta);
        row.BaseMono.gameObject.SetActive(false);
        Assert.False(detail.BaseMono.gameObject.activeSelf);
        Assert.True(list.enabled && list.GetComponent<GeneralScriptBehaviour>().enabled);
    }

    // ---- UIAvatarButtonClick ----
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AvatarRowShowsSelectsAndShowsTheMic(bool ae)
    {
        // The row sits in a list whose Header/All toggle is ticked, so deselecting a row can be
        // seen to untick it.
        var list = new GameObject("AvatarList").transform;
        Child(list, "Header/Title");
        var selectAll = Child(list, "Header/All").gameObject.AddComponent<Toggle>();
        selectAll.isOn = true;
        var row = Host<UIAvatarButtonClick>(m =>
        {
            m.transform.SetParent(list);
            ((UIAvatarButtonClick)m.script).avatar = new WsAvatarFrame { id = "1002", name = "Bob", ae = ae };
            // Child 1 of the row, the one a click shows, starts hidden.
            m.transform.GetChild(1).gameObject.SetActive(false);
        });
        Engine.Step();
        var t = row.BaseMono.transform;
        Assert.Equal("Bob", t.GetChild(0).GetComponent<Text>().text);
        Assert.Equal(ae ? Color.white : Color.red, t.GetChild(0).GetComponent<Text>().color);
        var selected = GameManager.Instance.avatarManager.SelectwsAvatarFrames;
        // A first click shows child 1 and puts 1002 in SelectwsAvatarFrames. A second click
        // empties it, sets CancelAllSelect and unticks All.
        row.BaseMono.GetComponent<Button>().onClick.Invoke();
        Assert.True(t.GetChild(1).gameObject.activeSelf);
        Assert.Equal("1002", selected.Single());
        row.BaseMono.GetComponent<Button>().onClick.Invoke();
        Assert.Empty(selected);
        Assert.True(GameManager.Instance.avatarManager.CancelAllSelect);
        Assert.False(selectAll.isOn);
        // SetMicImage(true) must show child 3 and hide child 2; false does the opposite.
        row.SetMicImage(ae);
        Assert.Equal(ae, t.GetChild(3).gameObject.activeSelf);
        Assert.Equal(!ae, t.GetChild(2).gameObject.activeSelf);
    }

    // ---- VRScrollControl [HW] ----
    [Fact]
    public void LaserStickAndGrabScrollTheList()
    {
        var s = Host<VRScrollControl>();
        var scroll = s.BaseMono.GetComponent<ScrollRect>();
        var laser = mStaticThings.I.LaserPoint;
        Engine.Step();
        // A stick push of (1, 2) must move the scrollbars by 0.001 per unit, giving 0.001 across
        // and 0.002 up.
        MessageDispatcher.SendMessage(null, CommonVREventType.PLAYER_RightStickAxis_AXIS.ToString(), new Vector2(1, 2), 0);
        Assert.Equal(0.001f, scroll.horizontalScrollbar.value, 5);
        Assert.Equal(0.002f, scroll.verticalScrollbar.value, 5);
        // While the first button is down, the content follows the laser point: moving it to (10,
        // 20) puts the content there after a step.
        MessageDispatcher.SendMessage(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_DOWN.ToString());
        laser.position = new Vector3(10, 20, 0);
        Engine.Step();
        Assert.Equal(new Vector3(10, 20, 0), scroll.content.localPosition);
        // After release, moving the laser to x 500 leaves the content in place. A new stick push
        // and press in one frame must leave the content at (10, 20) and the horizontal scrollbar
        // at 0.001.
        MessageDispatcher.SendMessage(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_UP.ToString());
        laser.position = new Vector3(500, 20, 0);
        Engine.Step();
        MessageDispatcher.SendMessage(null, CommonVREventType.PLAYER_RightStickAxis_AXIS.ToString(), new Vector2(1, 2), 0);
        MessageDispatcher.SendMessage(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_DOWN.ToString());
        Engine.Step();
        Assert.Equal(new Vector3(10, 20, 0), scroll.content.localPosition);
        Assert.Equal(0.001f, scroll.horizontalScrollbar.value, 5);
    }

    // ---- SetHight [HW] ----
    [Theory]
    [InlineData(0, 0.01f)]
    [InlineData(1, -0.01f)]
    [InlineData(2, 0.05f)]
    [InlineData(3, -0.05f)]
    public void EyeHeightButtonsMoveTheTrackingOrigin(int button, float dy)
    {
        // Buttons 0 to 3 move trackfix's local y from 0 by 0.01, -0.01, 0.05 and -0.05.
        var p = Host<SetHight>();
        Click(p, button);
        Assert.Equal(dy, mStaticThings.I.trackfix.localPosition.y, 5);
    }
}
