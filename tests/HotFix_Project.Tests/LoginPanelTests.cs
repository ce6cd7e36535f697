/*
 * Drives the login panel end to end: each test hosts it, lets the engine step so it starts up,
 * fills or clicks its linked controls by their ExtralDatas index, and checks logs, saved
 * preferences, shared static state and the test server's requests. The helpers from HostTest reset
 * the engine and server before each test, so every assertion sees only that test's traffic.
 */
using com.ootii.Messages;
using Main_UI;
using FrameWork;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginPanelTests : HostTest
{
    /// <summary>
    /// Hosts the panel, steps once so its start-up runs, then writes phone to field 0, password to
    /// field 1 and the agreement toggle at index 11; the tests below click index 2 to log in.
    /// </summary>
    internal static LoginPanel StartPanel(string phone, string pass, bool agree = true)
    {
        var p = Host<LoginPanel>();
        Engine.Step();
        ED<InputField>(p, 0).text = phone;
        ED<InputField>(p, 1).text = pass;
        ED<Toggle>(p, 11).isOn = agree;
        return p;
    }

    [Fact]
    public void LogsInFetchesGroupsAndSavesCredentials()
    {
        var p = StartPanel("13800000001", "123456");
        Click(p, 2);
        // Login and the group fetch that follows take several steps, so this keeps stepping until
        // group data arrives, failing after 50 steps.
        Assert.True(Engine.RunUntil(() => mStaticData.groupData != null, 50));
        Assert.Equal("Alice", mStaticThings.I.mNickName);
        Assert.Equal("1001", mStaticThings.I.mAvatarID);
        Assert.True(Logged("[Info Green] LoginUIController_2Alice"));
        Assert.Equal("g1", mStaticData.groupData[0]["vr_group_id"].ToString());
        Assert.False(GUIManager.Instance.LoginPanelbg.activeSelf);
        Assert.Equal("123456", PlayerPrefs.GetString("nowpass"));
        Assert.True(ED<Button>(p, 2).enabled);
    }

    /// <summary>
    /// Two cases expect one refusal code and the third expects another, checked against the red log
    /// line the panel writes.
    /// </summary>
    [Theory]
    [InlineData("13800000001", "wrong", "UserLoginController_7")]
    [InlineData("13900000000", "123456", "UserLoginController_7")]
    [InlineData("13800000002", "654321", "UserLoginController_6")]
    public void RefusedLoginShowsTheAnswerAndEnablesTheButton(string phone, string pass, string info)
    {
        bool refused = false;
        MessageDispatcher.AddListener(VrDispMessageType.NoActiveNickName.ToString(), m => refused = true);
        var p = StartPanel(phone, pass);
        // Submitting the password field starts the same login as the button, and the button stays
        // disabled until the server's answer is handled on the next step.
        ED<InputField>(p, 1).onSubmit.Invoke(pass);
        Assert.False(ED<Button>(p, 2).enabled);
        Engine.Step();
        Assert.True(Logged("[Info Red] " + info));
        Assert.True(refused);
        Assert.True(ED<Button>(p, 2).enabled);
        Assert.False(mStaticThings.I.islogedin);
    }

    [Fact]
    public void WithoutAgreementNoRequestIsSent()
    {
        // With the agreement toggle off, the panel logs a red notice and stops before any request
        // reaches the server.
        var p = StartPanel("13800000001", "123456", agree: false);
        Click(p, 2);
        Engine.Step();
        Assert.True(Logged("[Info Red] VSVRUIController_13"));
        Assert.Empty(Server.Requests);
    }

    [Fact]
    public void RestoresSavedLoginAndSwitchesPasswordDisplay()
    {
        // The preferences are set before hosting so the panel finds them when it wakes.
        PlayerPrefs.SetString("nowphone", "13800000001");
        PlayerPrefs.SetString("nowpass", "123456");
        var p = Host<LoginPanel>();
        Engine.Step();
        Assert.Equal("13800000001", ED<InputField>(p, 0).text);
        Assert.Equal("123456", ED<InputField>(p, 1).text);
        Assert.Equal("13800000001", GameManager.Instance.userLoginController.now_phone);
        // Button 13 switches the password to plain text and shows button 12; clicking 12 switches
        // back and hides it again.
        Click(p, 13);
        Assert.Equal(InputField.ContentType.Standard, ED<InputField>(p, 1).contentType);
        Assert.True(ED<Button>(p, 12).gameObject.activeSelf);
        Click(p, 12);
        Assert.Equal(InputField.ContentType.Password, ED<InputField>(p, 1).contentType);
        Assert.False(ED<Button>(p, 12).gameObject.activeSelf);
    }

    [Fact]
    public void LanguagePageSavesTheLanguageAndShowsLogin()
    {
        var p = Host<LoginPanel>();
        Engine.Step();
        // Choosing dropdown entry 2 and confirming with button 8 stores 2 as the language and
        // swaps page 6 out for page 5.
        GUIManager.Instance.languageDropdowns[0].value = 2;
        Click(p, 8);
        Assert.Equal(2, PlayerPrefs.GetInt("NowLanguageType"));
        Assert.False(p.BaseMono.ExtralDatas[6].Target.gameObject.activeSelf);
        Assert.True(p.BaseMono.ExtralDatas[5].Target.gameObject.activeSelf);
    }

    [Fact]
    public void RegisterAndForgetButtonsOpenTheirPanels()
    {
        var got = Recorder.Listen(LoginUIMessageType.showpanel.ToInt(), LoginUIMessageType.showforgetpanel.ToInt());
        var p = Host<LoginPanel>();
        Engine.Step();
        Click(p, 3);
        Click(p, 4);
        // The order of the recorded ids must match the click order, register first and forget
        // second.
        Assert.Equal(new[] { LoginUIMessageType.showpanel.ToInt(), LoginUIMessageType.showforgetpanel.ToInt() }, got.Got.ConvertAll(g => g.id));
    }

    [Fact]
    public void HostMessagesPrefillTheFields()
    {
        // The Autologin value of -1 shows that handling getispw with false clears it to an empty
        // string.
        PlayerPrefs.SetString("Autologin", "-1");
        var p = Host<LoginPanel>();
        OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.getpw, "13800000009");
        OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.getuser, "secret");
        OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.getispw, false);
        Assert.Equal("13800000009", ED<InputField>(p, 0).text);
        Assert.Equal("secret", ED<InputField>(p, 1).text);
        Assert.Equal("", PlayerPrefs.GetString("Autologin"));
    }

    [Fact]
    public void RefreshLogsOut()
    {
        bool disconnected = false;
        MessageDispatcher.AddListener(VrDispMessageType.MsgServerDisconnect.ToString(), m => disconnected = true);
        var got = Recorder.Listen(LoginUIMessageType.showhome.ToInt());
        var p = Host<LoginPanel>();
        mStaticThings.I.islogedin = true;
        // The panel is hidden first, so the assertions show that the refresh message turns it back
        // on and sends exactly one showhome message.
        p.BaseMono.gameObject.SetActive(false);
        OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI._Refresh, null);
        Assert.True(disconnected);
        Assert.True(p.BaseMono.gameObject.activeSelf);
        Assert.False(mStaticThings.I.islogedin);
        Assert.True(GameManager.Instance.playceporterController.placePortEnabled);
        Assert.Single(got.Got);
    }
}
