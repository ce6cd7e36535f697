/*
 * Drives the voice and broadcast controllers through dispatched messages and the recording engine
 * Rtc, then checks the engine calls it logged, static state in the controllers and the model M,
 * and the messages heard by Listen. Most tests call JoinVoice first, which puts the own user 1001
 * in channel "room". Engine callbacks are then fired through Rtc.handler or by stepping frames.
 * Calls are compared as formatted strings: Rtc.Calls[^1] is the latest call, and Count tallies
 * calls by prefix. The three classes cover the voice itself, the routing of engine events by
 * channel name, and the "_RADIO" broadcast channel.
 */
using Agora.Rtc;
using HotFix_Project;
using UnityEngine;
using Xunit;

/// <summary>Agora voice (voice type "2"), started by AppStartConfig; the engine's callbacks come on the next frame.</summary>
public class AgoraVoiceTests : StartHostTest
{
    /// <summary>
    /// Counts logged calls whose text starts with the prefix. A prefix also matches longer names,
    /// so "LeaveChannel" would count "LeaveChannelEx" too. Tests take a count before a message so
    /// that calls made while joining are ignored.
    /// </summary>
    int Count(string prefix) => Rtc.Calls.FindAll(c => c.StartsWith(prefix)).Count;

    [Fact]
    public void StartVoiceCreatesTheEngineAndJoinsTheRoom()
    {
        // Listening starts before JoinVoice so both the room-entry callback and the join-success
        // message are caught; Got keeps them in arrival order as "type:payload".
        Listen(VrDispMessageType.GMEentryroomcb, AgoraVoiceController.JoinChannelSuccess);
        JoinVoice();
        // Engine setup is checked by exact call text: the app id, the audio profile and scenario,
        // and later a join with an empty token to "room" as uid 1001.
        Assert.True(Rtc.Called("Initialize(\"app\")") && Rtc.Called("SetAudioProfile(AUDIO_PROFILE_DEFAULT, AUDIO_SCENARIO_GAME_STREAMING)"));
        Assert.True(Rtc.Called("EnableAudioVolumeIndication(200, 3, False)") && Rtc.Called("JoinChannel(\"\", \"room\", 1001)"));
        Assert.Same(Rtc, App.mRtcEngine);
        // After joining, the user is connected and the speaker is on, but the local microphone
        // stream starts muted.
        Assert.True(M.GMEconected && GME.I.SpeakEnabled && Rtc.Called("MuteLocalAudioStream(True)"));
        // The order matters: the room-entry callback comes before the join-success message.
        Assert.Equal(new[] { "GMEentryroomcb:123", "JoinChannelSuccess:1001" }, Got);
    }

    [Fact]
    public void StartVoiceForANullRoomDoesNothing()
    {
        // A room id of "null1" counts as a null room, so no engine is ever stored in
        // App.mRtcEngine.
        Send(VRVoiceModelEventType.VRVoiceModeIniGME, new VRVoiceInitConfig { roomid = "null1" });
        Assert.Null(App.mRtcEngine);
    }

    [Fact]
    public void SubRoomAskedBeforeVoiceStartsIsJoinedAtStart()
    {
        // A sub-room asked for before voice starts is kept and joined at start. The channel is the
        // room name plus the sub-room, so "room" and "ex" give "roomex".
        M.nowRoomGMEappID = "app2";
        Send(VoiceDispMessageType.VRConnectRoomVoice, "ex");
        JoinVoice();
        Assert.Equal(("roomex", "ex"), (Rtc.channelId, M.nowRoomGMEroomExID));
        // A later switch completes over several frames, so frames run until the channel becomes
        // "roomex2" (50 at most). Exactly one LeaveChannel is then expected, the one made for the
        // switch.
        Send(VoiceDispMessageType.VRConnectRoomVoice, "ex2");
        Engine.RunUntil(() => Rtc.channelId == "roomex2", 50);
        Assert.Equal(1, Count("LeaveChannel"));
    }

    [Fact]
    public void LeaveVoiceLeavesTheChannel()
    {
        JoinVoice();
        Listen(VrDispMessageType.GMEleaveroomcb);
        // The leave is acknowledged a frame later, so Step must run before the flags are checked.
        // Afterwards the mic icon shows off and local audio is disabled.
        Send(VRVoiceModelEventType.VRVoiceExitEvent);
        Step();
        Assert.False(AgoraVoiceController.isVoiceConnect || GME.I.MicEnabled || M.GMEconected);
        Assert.Equal(new[] { "GMEleaveroomcb:123" }, Got);
        Assert.True(GME.I.micoff.activeSelf && Rtc.Called("EnableLocalAudio(False)"));
    }

    [Fact]
    public void MicOnWaitsForTheBroadcasterRoleThenRecords()
    {
        JoinVoice();
        // Passing false means unmute. The first step only asks for the broadcaster role. The
        // unmute and the record volume of 100 wait for the role-change callback, which arrives
        // after Step.
        Send(VRVoiceModelEventType.VRVoiceMicOnState, false);
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER, Rtc.role);
        Assert.False(Rtc.Called("MuteLocalAudioStream(False)"));
        Step();
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER, AgoraVoiceController.nowroleType);
        Assert.True(Rtc.Called("MuteLocalAudioStream(False)") && Rtc.Called("AdjustRecordingSignalVolume(100)"));
        Assert.True(M.MicEnabled && GME.I.micon.activeSelf);
        // Passing true mutes again: the latest call re-mutes the stream and MicEnabled falls.
        Send(VRVoiceModelEventType.VRVoiceMicOnState, true);
        Assert.Equal("MuteLocalAudioStream(True)", Rtc.Calls[^1]);
        Assert.False(M.MicEnabled);
    }

    [Fact]
    public void MicOnIsRefusedWhenTheSpeakersAreFull()
    {
        JoinVoice();
        // Adding 126 users to nowusers fills the speaker list. The role request is refused, logged
        // as a gold info line, and the role stays audience.
        for (int i = 0; i < 126; i++) AgoraVoiceController.nowusers.Add("u" + i);
        Send(VRVoiceModelEventType.VRVoiceMicOnState, false);
        Assert.True(Logged("[Info Gold] "));
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE, Rtc.role);
    }

    [Fact]
    public void ARefusedMicStaysShownOff()
    {
        JoinVoice();
        for (int i = 0; i < 126; i++) AgoraVoiceController.nowusers.Add("u" + i);
        Send(VRVoiceModelEventType.VRVoiceMicOnState, false);
        // A refused mic leaves the GME flag, the model flag and the on icon all off.
        Assert.False(GME.I.MicEnabled || M.MicEnabled || GME.I.micon.activeSelf);
    }

    /// <summary>
    /// The offset changes the stored mic volume, which is clamped, so both rows end at 200 or 10.
    /// The engine call and the label each get half of that value: 100 and 5.
    /// </summary>
    [Theory]
    [InlineData(150, 200, "AdjustRecordingSignalVolume(100)")]
    [InlineData(-150, 10, "AdjustRecordingSignalVolume(5)")]
    public void MicGainIsClamped(int offset, int volume, string call)
    {
        JoinVoice();
        Send(VRVoiceModelEventType.VRVoiceSetVolOffset, offset);
        Assert.Equal((volume, call, (volume / 2).ToString()), (GME.I.nowMicVolume, Rtc.Calls[^1], GME.I.mictxt.text));
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void SpeakerSwitch(bool mute, bool speakerOn)
    {
        JoinVoice();
        // Taking the mute count before the message makes the check independent of any mute call
        // made while joining. Only mute = true adds one more call.
        var muted = Count("MuteAllRemoteAudioStreams(True)");
        Send(VRVoiceModelEventType.VRVoiceSelfVoiceOnState, mute);
        Assert.Equal((speakerOn, speakerOn, mute ? muted + 1 : muted), (GME.I.SpeakEnabled, GME.I.speakon.activeSelf, Count("MuteAllRemoteAudioStreams(True)")));
    }

    /// <summary>
    /// The stored speaker volume is clamped to 150 or 10. The playback call is not the raw value:
    /// both rows fit 40 + volume / 2, giving 115 and 45.
    /// </summary>
    [Theory]
    [InlineData(50, 150, "AdjustPlaybackSignalVolume(115)")]
    [InlineData(-200, 10, "AdjustPlaybackSignalVolume(45)")]
    public void SpeakerVolumeIsClamped(int offset, int volume, string call)
    {
        JoinVoice();
        Send(VRVoiceModelEventType.VRVoiceSetSelfVoiceVolOffset, offset);
        Assert.Equal((volume, call), (GME.I.nowSpeakerVolume, Rtc.Calls[^1]));
    }

    /// <summary>
    /// Each mixing message ends in one engine call. The start JSON fields map in order to path,
    /// loopback, cycle and start position. A +30 offset lands at 100 and -30 at 70. Dual mono value
    /// 2 selects the right channel. Reverb with no data uses room size 50.
    /// </summary>
    [Theory]
    [InlineData(VRAudioMixingEventType.VRAudioStartMixing, "{\"filePath\":\"a.mp3\",\"loopBack\":true,\"cycle\":2,\"startPos\":5}", "StartAudioMixing(\"a.mp3\", True, 2, 5)")]
    [InlineData(VRAudioMixingEventType.VRAudioPauseMixing, null, "PauseAudioMixing()")]
    [InlineData(VRAudioMixingEventType.VRAudioResumeMixing, null, "ResumeAudioMixing()")]
    [InlineData(VRAudioMixingEventType.VRAudioStopMxing, null, "StopAudioMixing()")]
    [InlineData(VRAudioMixingEventType.VRAudioAdjustMixingVol, 30, "AdjustAudioMixingVolume(100)")]
    [InlineData(VRAudioMixingEventType.VRAudioAdjustMixingVol, -30, "AdjustAudioMixingVolume(70)")]
    [InlineData(VRAudioMixingEventType.VRAudioSetMixingPosition, 9, "SetAudioMixingPosition(9)")]
    [InlineData(VRAudioMixingEventType.VRAudioVoiceReverb, null, "SetLocalVoiceReverb(AUDIO_REVERB_ROOM_SIZE, 50)")]
    [InlineData(VRAudioMixingEventType.VRAudioSetDualMonoMode, 2, "SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_R)")]
    public void BackgroundMusicReachesTheEngine(VRAudioMixingEventType type, object data, string call)
    {
        JoinVoice();
        Send(type, data);
        Assert.Equal(call, Rtc.Calls[^1]);
    }

    [Fact]
    public void CloudRenderOffTurnsTheVoiceHandlersOff()
    {
        JoinVoice();
        Send(CloudRenderMessageType.CloudRenderMode, false);
        // n is taken after cloud render is turned off, so it counts only later calls. With
        // voicemod set to "x", neither a volume message nor a mixing message reaches the engine.
        var n = Rtc.Calls.Count;
        Send(VRVoiceModelEventType.VRVoiceSetVolOffset, 20);
        Send(VRAudioMixingEventType.VRAudioPauseMixing);
        Assert.Equal(("x", n), (AgoraVoiceController.voicemod, Rtc.Calls.Count));
    }

    [Fact]
    public void WhiteboardAndRoomShareAreRelayedToTheShareController()
    {
        // Share state arrives as comma-separated text whose fourth field is the sharing user id,
        // so "0,0,0,2002,5,1" marks 2002 as sharing the screen.
        Send("InitWhightBoad", "0,0,0,2002,5,1");
        Assert.True(AgoraShareController.CheckUserIsShareScreen("2002"));
        // On reconnection the room setting "vr_screenshare" is read the same way, which gives a
        // roomShareAvatar of 2003.
        M.nowRoomSettings["vr_screenshare"] = "0,0,0,2003,5";
        Send(VrDispMessageType.VRDoRecieveConnection, "");
        Assert.Equal("2003", AgoraShareController.roomShareAvatar);
    }

    [Fact]
    public void DisconnectionHidesTheWhiteboardAndDropsTheVoice()
    {
        JoinVoice();
        var surface = App.ScreenWhiteBoad.AddComponent<VideoSurface>();
        AgoraVoiceController.voiceExRoomIDBeforeInitVoice = "ex";
        Send(VrDispMessageType.VRDoRecieveDisconnection);
        // The VideoSurface is destroyed only after Engine.Step, so Unity's null comparison on
        // surface holds only after that step. The sub-room id saved before voice started is
        // cleared as well.
        Engine.Step();
        Assert.False(App.ScreenWhiteBoad.activeSelf || AgoraVoiceController.isVoiceConnect);
        Assert.True(surface == null && AgoraVoiceController.voiceExRoomIDBeforeInitVoice == "");
    }

    [Fact]
    public void ScreenMixSilencesThenRestoresPlayback()
    {
        JoinVoice();
        Send(VrDispMessageType.AgoraStopScreenMix);
        // Stopping the screen mix silences playback. Stop-and-reset then restores volume 90 and
        // sets dual mono to auto; these are checked as the last two calls, in that order.
        Assert.Equal("AdjustPlaybackSignalVolume(0)", Rtc.Calls[^1]);
        Send(VrDispMessageType.AgoraStopScreenMixAndReset);
        Assert.Equal(new[] { "AdjustPlaybackSignalVolume(90)", "SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_AUTO)" }, Rtc.Calls.GetRange(Rtc.Calls.Count - 2, 2));
    }

    [Theory]
    [InlineData(50, 0f)]
    [InlineData(-1, 1f)]
    public void NearSpeakingUsersAreHeardEveryTenthFrame(int vol, float micVol3D)
    {
        JoinVoice();
        var driver = new GameObject("2002").AddComponent<CustomAvatarDriver>();
        (driver.avatarId, driver.lastFrame) = ("2002", new WsAvatarFrameJian { vol = 50 });
        GM.avatarManager.GetAllAvatarDrivers()["2002"] = driver;
        Rtc.RemoteUserJoined(2002);
        // Remote voice is refreshed every tenth frame, so 11 steps after the join include one
        // refresh. The frame's vol of 50 unmutes user 2002 and places it in space.
        for (int i = 0; i < 11; i++) Engine.Step();
        Assert.True(Rtc.Called("MuteRemoteAudioStream(2002, False)") && Rtc.Called("SetRemoteVoicePosition(2002, 0, 1)"));
        (driver.lastFrame.vol, driver.micVol3D) = (vol, micVol3D);
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.True(Rtc.Called("MuteRemoteAudioStream(2002, True)"));
    }

    [Fact]
    public void IdleBroadcasterBecomesAudienceAfterFiveMinutes()
    {
        JoinVoice();
        Send(VRVoiceModelEventType.VRVoiceMicOnState, false);
        Step();
        Send(VRVoiceModelEventType.VRVoiceMicOnState, true);
        // After the mic is unmuted and muted again, the broadcaster role holds at 290 s and has
        // turned to audience by 305 s; together these bracket the five-minute limit.
        Engine.Run(290f);
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER, Rtc.role);
        Engine.Run(15f);
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE, Rtc.role);
    }

    [Fact]
    public void RemoteUsersJoinAndLeave()
    {
        JoinVoice();
        Listen(AgoraVoiceController.AgoraUserJoinChannel);
        Rtc.RemoteUserJoined(2002);
        Step();
        // The own uid 1001 counts as in the channel, yet GetChannelUserCount is 0 once 2002
        // leaves, so the own user is not part of that count.
        Assert.True(AgoraVoiceController.IsUserInChannel("2002") && AgoraVoiceController.IsUserInChannel("1001"));
        Assert.Equal(new[] { "AgoraUserJoinChannel:2002" }, Got);
        Rtc.RemoteUserOffline(2002);
        Step();
        Assert.Equal(0, AgoraVoiceController.GetChannelUserCount());
    }

    [Fact]
    public void RouteVolumeAndErrorEvents()
    {
        JoinVoice();
        (M.ismobile, M.isAdmin) = (true, true);
        // On mobile with admin set, a route change to the earpiece is logged and speakerphone is
        // switched on.
        Rtc.handler.EventOnAudioRoutingChanged((int)AUDIO_ROUTE.AUDIO_ROUTE_EARPIECE);
        Assert.True(Logged("[Info Red] now AudioRoute： AUDIO_ROUTE_EARPIECE") && Rtc.speakerphone);
        // In a volume report, uid 0 is the local user. Its volume of 77 is stored as nowMicVol,
        // and tempFrame is set to 5.
        Rtc.handler.EventOnAudioVolumeIndication(new RtcConnection("room", 1001), new[] { new AudioVolumeInfo { uid = 0, volume = 77 } }, 1, 77);
        Assert.Equal((77, 5f), (M.nowMicVol, GM.ovrAvatarWSSender.tempFrame));
        Rtc.handler.EventOnError(1033, "lost");
        Rtc.handler.EventOnError(17, "other");
        // Only error 1033 is logged; error 17 passes silently.
        Assert.True(Logged("[Info Red] audio error ： 1033") && !Logged("audio error ： 17"));
    }

    [Fact]
    public void TokenNearExpiryIsRenewedAndPermissionErrorsCounted()
    {
        JoinVoice();
        Rtc.TokenWillExpire();
        // Renewal completes over several frames, so frames run until the engine holds the new
        // token. The token is also cached under app id plus room, "approom".
        Engine.RunUntil(() => Rtc.token == "rtc-room-1001-1", 50);
        Assert.Equal("rtc-room-1001-1", App.roomTokenDic["approom"]);
        Rtc.handler.EventOnPermissionError(PERMISSION_TYPE.RECORD_AUDIO);
        // A record-audio permission error raises the PlayerPrefs counter to 1 and logs a blue info
        // line.
        Assert.Equal(1, PlayerPrefs.GetInt("PermissionError_Audio"));
        Assert.True(Logged("[Info Blue] VRRoomShareController_10"));
    }

    [Fact]
    public void PauseOnMobileLeavesTheChannel()
    {
        JoinVoice();
        (M.ismobile, App.AlreadyInitGMEonFirstConnect) = (true, true);
        Engine.Pause(true);
        // Pausing on mobile leaves the channel (channelId becomes null), clears the first-connect
        // flag and turns the mic off.
        Assert.True(Rtc.channelId == null && !App.AlreadyInitGMEonFirstConnect && !M.MicEnabled);
    }

    [Fact]
    public void HelpersAnswerFromTheVoiceState()
    {
        // The helpers work before voice starts: the profile is live broadcasting and nobody is in
        // the channel.
        Assert.Equal(CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING, AgoraVoiceController.GetChannelProfile());
        Assert.False(AgoraVoiceController.IsUserInChannel("2002"));
        JoinVoice();
        AgoraVoiceController.UpdateClientRole(true);
        Assert.Equal(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER, Rtc.role);
    }
}

/// <summary>The engine's events go to the voice or to the broadcast channel ("RADIO").</summary>
public class AgoraEngineEventTests : StartHostTest
{
    [Fact]
    public void EventsAreRoutedByChannel()
    {
        JoinVoice();
        // Connections named "room_RADIO" belong to the broadcast. A user joining there is not
        // added to the voice users, and leaving it keeps GMEconected. Only leaving "room" clears
        // that flag.
        Rtc.handler.EventOnUserJoined(new RtcConnection("room_RADIO", 1001), 2002, 0);
        Assert.False(AgoraVoiceController.IsUserInChannel("2002"));
        Rtc.handler.EventOnLeaveChannel(new RtcConnection("room_RADIO", 1001), new RtcStats());
        Assert.True(M.GMEconected);
        Rtc.handler.EventOnLeaveChannel(new RtcConnection("room", 1001), new RtcStats());
        Assert.False(M.GMEconected);
    }

    [Fact]
    public void PermissionErrorsAndDeviceChangesReachTheirSubscribers()
    {
        JoinVoice();
        int type = -1; string device = null;
        // onPermissionError is subscribed with += while onAudioStateChange is assigned. CAMERA
        // reaches the subscriber as the int 1.
        AgoraEngineEventHandler.onPermissionError += t => type = t;
        AgoraEngineEventHandler.onAudioStateChange = (d, t, s) => device = d;
        Rtc.handler.EventOnPermissionError(PERMISSION_TYPE.CAMERA);
        Rtc.handler.EventOnAudioDeviceStateChanged("mic1", default, default);
        Assert.Equal((1, "mic1"), (type, device));
    }

    /// <summary>
    /// The flag is cleared only by a leave-channel reason on the own uid 1001. The same reason for
    /// uid 2002, or a rejoin, keeps it set.
    /// </summary>
    [Theory]
    [InlineData(CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_REJOIN_SUCCESS, 1001u, true)]
    [InlineData(CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_LEAVE_CHANNEL, 1001u, false)]
    [InlineData(CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_LEAVE_CHANNEL, 2002u, true)]
    public void ConnectionStateSetsTheVoiceFlagForTheOwnUser(CONNECTION_CHANGED_REASON_TYPE reason, uint uid, bool connected)
    {
        JoinVoice();
        Rtc.handler.EventOnConnectionStateChanged(new RtcConnection("room", uid), CONNECTION_STATE_TYPE.CONNECTION_STATE_CONNECTED, reason);
        Assert.Equal(connected, M.GMEconected);
    }
}

/// <summary>The broadcast channel ("&lt;room&gt;_RADIO") joined beside the voice on the same engine.</summary>
public class AgoraBroadcastTests : StartHostTest
{
    /// <summary>
    /// The broadcast channel is the voice room name followed by "_RADIO".
    /// </summary>
    const string Channel = "room_RADIO";

    /// <summary>
    /// Joins voice, asks for a broadcast and runs frames until the engine holds the radio channel
    /// (50 at most), then steps once more for its callbacks. The default parameter publishes the
    /// mic; "RADIO_1_0_0" joins listen-only.
    /// </summary>
    void StartBroadcast(string param = "RADIO_1_0_1")
    {
        JoinVoice();
        Send("StartBroadcastVoice", param);
        Engine.RunUntil(() => Rtc.exChannels.ContainsKey(Channel), 50);
        Step();
    }

    [Fact]
    public void StartJoinsTheRadioChannelAsPublisherAndSavesIt()
    {
        Listen(VRVoiceModelEventType.Mic);
        StartBroadcast();
        // The radio join uses the first token issued for room_RADIO and uid 1001, and it publishes
        // the microphone track.
        Assert.True(Rtc.Called("JoinChannelEx(\"rtc-room_RADIO-1001-1\", \"room_RADIO\", 1001)"));
        Assert.True(Rtc.exChannels[Channel].publishMicrophoneTrack.GetValue());
        Assert.Equal(new[] { "Mic:True" }, Got);
        // The channel id is saved in SpaceData, which is what lets a later room entry rejoin it.
        Assert.Equal(Channel, RoomServer.SpaceData["BroadcastSaveDataChannelID"]);
        Assert.True(GME.I.MicEnabled && GME.I.SpeakEnabled && Rtc.Called("SetAudioEffectPreset(ROOM_ACOUSTICS_KTV)"));
    }

    [Theory]
    [InlineData("EndBroadcastVoice")]
    [InlineData("Close")]
    public void EndLeavesTheChannelAndClearsTheSavedState(string msg)
    {
        StartBroadcast();
        Listen(VRVoiceModelEventType.Mic);
        // Both messages leave only the radio channel: the effect preset goes off, the saved id is
        // dropped and Mic:False is reported, while the main voice stays connected.
        Send(msg);
        Step();
        Assert.True(Rtc.Called("LeaveChannelEx(\"room_RADIO\", 1001)") && Rtc.Called("SetAudioEffectPreset(AUDIO_EFFECT_OFF)"));
        Assert.False(RoomServer.SpaceData.ContainsKey("BroadcastSaveDataChannelID"));
        Assert.Equal(new[] { "Mic:False" }, Got);
        Assert.True(M.GMEconected);
    }

    [Theory]
    [InlineData("room_RADIO", true)]
    [InlineData("other_RADIO", false)]
    public void EnteringTheRoomRejoinsItsSavedBroadcastListenOnly(string saved, bool joined)
    {
        JoinVoice();
        // A saved broadcast is rejoined only when it names this room's radio channel, and then
        // without publishing the mic. The 0.5 s run covers the delayed join.
        RoomServer.SpaceData["BroadcastSaveDataChannelID"] = saved;
        Send(VrDispMessageType.InitRoom);
        Engine.Run(0.5f);
        Assert.Equal(joined, Rtc.exChannels.ContainsKey(Channel));
        if (joined) Assert.False(Rtc.exChannels[Channel].publishMicrophoneTrack.GetValue());
    }

    [Fact]
    public void MuteHelpersUpdateTheRadioChannel()
    {
        StartBroadcast();
        Assert.True(AgoraBroadcastController.IsBroadcastChannel(Channel) && !AgoraBroadcastController.IsBroadcastChannel("room"));
        // The mute helpers return true and push new media options to the radio channel. Muting
        // local audio clears publishMicrophoneTrack.
        Assert.True(AgoraBroadcastController.MuteLocalAudioStream(true));
        Assert.False(Rtc.exChannels[Channel].publishMicrophoneTrack.GetValue());
        Assert.True(AgoraBroadcastController.MuteAllRemoteAudioStreams(false));
        Assert.Equal("UpdateChannelMediaOptionsEx(\"room_RADIO\", 1001)", Rtc.Calls[^1]);
    }

    [Fact]
    public void RejoinWithTheCachedTokenKeepsTheChannelRecord()
    {
        StartBroadcast();
        Send("EndBroadcastVoice"); Step();
        // A restart within ten seconds of ending reuses the cached token, so the channel record
        // stays and the mute helper still succeeds.
        Send("StartBroadcastVoice", "RADIO_1_0_1"); Step(); // within ten seconds: the cached token
        Assert.True(AgoraBroadcastController.MuteLocalAudioStream(true));
        Send("StartBroadcastVoice", "RADIO_1_0_0"); Step(); // listen-only: the old record is dropped
        // After the listen-only restart, a renewal request leads to the second token issued for
        // the radio channel.
        Rtc.handler.EventOnTokenPrivilegeWillExpire(new RtcConnection(Channel, 1001), "old");
        Engine.RunUntil(() => Rtc.token == "rtc-room_RADIO-1001-2", 50);
        Assert.Equal("rtc-room_RADIO-1001-2", Rtc.token);
    }

    [Fact]
    public void RadioTokenNearExpiryIsRenewed()
    {
        StartBroadcast();
        Rtc.handler.EventOnTokenPrivilegeWillExpire(new RtcConnection(Channel, 1001), "old");
        Engine.RunUntil(() => Rtc.token == "rtc-room_RADIO-1001-2", 50);
        // The renewed radio token is stored in BroadcatToken.
        Assert.Equal("rtc-room_RADIO-1001-2", AgoraBroadcastController.BroadcatToken);
    }
}
