/*
 * Tests the Tencent GME voice set up by AppStartConfig, driven through MessageDispatcher voice
 * events and checked on the ITMGContext instance's recorded fields, GME.I and mStaticThings.I.
 * Creating the engine inits the context, and the room is entered over the following engine steps
 * as Update polls. It also round-trips AgoraShareParam's text form.
 */
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using HotFix_Project;
using TencentMobileGaming;
using UnityEngine;
using Xunit;

/// <summary>Tencent GME voice (voice type "4"), started by AppStartConfig.Start; its Update polls the engine.</summary>
public class GmeVoiceTests : StartHostTest
{
    /// <summary>
    /// Static because each test gets a new class instance; every CreateEngine call moves to a new
    /// app id and room.
    /// </summary>
    static int room;
    readonly List<string> sent = new List<string>();
    ITMGContext Ctx => ITMGContext.GetInstance();
    ITMGAudioCtrl Audio => Ctx.GetAudioCtrl();

    public GmeVoiceTests()
    {
        mStaticThings.I.nowRoomVoiceType = "4";
        // EnterClassroom and XMExitRoom messages are recorded as "Type:Data".
        foreach (var type in new[] { VrDispMessageType.EnterClassroom, VrDispMessageType.XMExitRoom })
            MessageDispatcher.AddListener(type.ToString(), m => sent.Add(m.Type + ":" + m.Data));
    }

    /// <summary>Sends the voice set-up as the app does; each test uses ids of its own (the class keeps the last ones).</summary>
    void CreateEngine()
    {
        room++;
        var config = new VRVoiceInitConfig { appid = "1400" + room, userid = "1001", roomid = "room" + room, appkey = Convert.ToBase64String(new byte[] { 1, 2, 3 }) };
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.TXCreateEngine.ToString(), config, 0);
    }

    [Fact]
    public void CreateEngineInitsEntersTheRoomAndTurnsTheDevicesOn()
    {
        CreateEngine();
        Assert.Equal(("1400" + room, "1001", "room" + room, ITMGRangeAudioMode.RANGE_AUDIO_MODE_WORLD), (Ctx.appId, Ctx.openId, Ctx.roomId, Ctx.rangeMode));
        Assert.False(mStaticThings.I.GMEconected);
        // Connection comes only after two steps, since entering the room completes through the
        // polling in Update.
        Engine.Step(); Engine.Step();
        Assert.True(mStaticThings.I.GMEconected);
        Assert.True(Audio.mic && Audio.speaker && Audio.playDevice && Audio.captureDevice && !Audio.loopBack);
        Assert.False(Audio.audioSend); // the mic was off
        Assert.Contains("EnterClassroom:123", sent);
    }

    [Fact]
    public void AFailedInitIsRetriedWhenTheSameConfigComesAgain()
    {
        Ctx.initResult = 7015;
        CreateEngine();
        Ctx.initResult = 0;
        // Stepping room back sends the same config again, which the code must retry after the
        // failed init.
        room--; CreateEngine();
        Engine.Step(); Engine.Step();
        Assert.True(Ctx.inited && mStaticThings.I.GMEconected);
    }

    [Fact]
    public void RoomRefusedShowsTheErrorAndLeaves()
    {
        // A refused enter shows its error text in red and sends XMExitRoom.
        Ctx.enterResult = 7006; Ctx.enterError = "bad auth";
        CreateEngine();
        Engine.Step(); Engine.Step();
        Assert.False(mStaticThings.I.GMEconected);
        Assert.True(Logged("[Info Red] bad auth"));
        Assert.Equal(new[] { "XMExitRoom:123" }, sent);
    }

    [Theory]
    [InlineData(false, true, true, "on")]
    [InlineData(true, false, false, "off")]
    public void MicEventSwitchesSendingAndTheMicIcons(bool mute, bool enabled, bool sending, string icon)
    {
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.TXSelfMicEvent.ToString(), mute, 0);
        Assert.Equal((enabled, enabled, sending, true), (GME.I.MicEnabled, mStaticThings.I.MicEnabled, Audio.audioSend, Audio.playDevice));
        Assert.Equal(!mute, Audio.captureDevice);
        Assert.Equal(icon == "on", GME.I.micon.activeSelf);
        Assert.Equal(icon == "off", GME.I.UIMicOff.activeSelf);
        Assert.Equal("50", GME.I.mictxt.text);
    }

    [Fact]
    public void OldGmeOn177StopsSendingAfterATenthOfASecond()
    {
        mStaticThings.I.nowRoomVoiceType = "1";
        // On voice type "1" with version 1.7.7, sending stays on right after muting and is off
        // within 0.2 seconds; the version is static, so it is restored.
        VRSetVersionController.nowVersion = "1.7.7";
        Audio.EnableAudioSend(true);
        try
        {
            MessageDispatcher.SendMessage(this, VRVoiceModelEventType.TXSelfMicEvent.ToString(), true, 0);
            Assert.True(Audio.audioSend && Audio.playDevice);
            Engine.Run(0.2f);
            Assert.False(Audio.audioSend);
        }
        finally { VRSetVersionController.nowVersion = "5.0.1"; }
    }

    [Fact]
    public void EnterClassroomTurnsTheDevicesOn()
    {
        MessageDispatcher.SendMessage(this, VrDispMessageType.EnterClassroom.ToString(), "123", 0);
        Assert.True(Audio.captureDevice && Audio.playDevice);
    }

    [Fact]
    public void ExitRoomLeavesAndTurnsMicAndSpeakerOff()
    {
        CreateEngine();
        Engine.Step(); Engine.Step();
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.TXExitRoom.ToString(), null, 0);
        Assert.False(Ctx.inRoom || mStaticThings.I.GMEconected || GME.I.MicEnabled || GME.I.SpeakEnabled);
        Assert.Contains("XMExitRoom:123", sent);
        Assert.True(GME.I.micoff.activeSelf);
    }

    [Theory]
    [InlineData(150, 200, "100")]
    [InlineData(-95, 10, "5")]
    public void MicGainIsClampedAndSet(int offset, int volume, string shown)
    {
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.TXVoiceIncre.ToString(), offset, 0);
        Assert.Equal((volume, volume, shown), (GME.I.nowMicVolume, Audio.micVolume, GME.I.mictxt.text));
    }

    [Fact]
    public void UpdatePollsAndReadsTheMicLevelWhileTheMicIsOn()
    {
        CreateEngine();
        Engine.Step(); Engine.Step();
        // Each step polls once; the mic level is read only while the mic is on, and under voice
        // type "2" polling stops.
        var polls = Ctx.polls;
        Engine.Step();
        Assert.Equal((polls + 1, 0), (Ctx.polls, mStaticThings.I.nowMicVol));
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.TXSelfMicEvent.ToString(), false, 0);
        Engine.Step();
        Assert.Equal((polls + 2, Audio.micLevel), (Ctx.polls, mStaticThings.I.nowMicVol));
        mStaticThings.I.nowRoomVoiceType = "2";
        Engine.Step();
        Assert.Equal(polls + 2, Ctx.polls);
    }
}

public class ShareParamTests : HostTest
{
    [Theory]
    [InlineData(true, 2, new[] { "11", "12" }, "Screen1", "1,2,11-12,Screen1")]
    [InlineData(false, 0, null, "", "0,0,,")]
    public void ShareParamRoundTrips(bool share, int type, string[] ids, string panel, string text)
    {
        var p = new AgoraShareParam { bshare = share, type = type, excludePlayerIds = ids == null ? null : new List<string>(ids), sharepanel = panel };
        Assert.Equal(text, AgoraShareParam.ParseToString(p));
        var back = AgoraShareParam.ParseToShareParam(text);
        Assert.Equal((share, type, panel), (back.bshare, back.type, back.sharepanel));
        Assert.Null(AgoraShareParam.ParseToShareParam("1,2"));
    }
}
