/*
 * Tests for the big-screen media panels, each hosted through HostTest. Most tests drive a panel
 * with dispatcher messages or button clicks, then advance engine time. They assert on the
 * big-screen RawImage, the players, and the messages heard locally or sent to the room. Sections
 * cover the control panel and its five strips, YouTube orders, PDF display and the PDF plug-in
 * service, the web panel, stream and native video panels, VideoPlayControl, the video plug-in
 * service and the web-view controller. Every test starts as an admin with avatar id "1001" and an
 * empty PDF cache, because that shared static state would otherwise carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.ootii.Messages;
using FfmpegUnity;
using FrameWork;
using HotFix_Project;
using LitJson;
using Main_UI;
using RenderHeads.Media.AVProVideo;
using UglyToad.PdfPig.Writer;
using UMP;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuplex.WebView;
using Xunit;

/// <summary>The big-screen panels: control panel, PDF, web, stream and native video, YouTube orders.</summary>
public class BigScreenTests : HostTest
{
    /// <summary>
    /// Sign serves as the file md5 and is expected back as the cache sign. Rtsp and Mp4 are the
    /// stream and file URLs that the video tests play.
    /// </summary>
    const string Sign = "0123456789abcdef0123456789abcdef", Rtsp = "rtsp://cam.example/live/hall", Mp4 = "http://media.example/talks/intro.mp4";

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset of the static PDF cache and of the
    /// user flags runs before every test.
    /// </summary>
    public BigScreenTests()
    {
        PDFControllPanel.ClearPDFCache();
        mStaticThings.I.isAdmin = true;
        mStaticThings.I.mAvatarID = "1001";
    }

    /// <summary>
    /// The listener appends every message of that type from the moment of registration, so
    /// assertions see everything the code under test dispatched afterwards.
    /// </summary>
    static List<IMessage> Hear(object type) { var got = new List<IMessage>(); MessageDispatcher.AddListener(type.ToString(), got.Add); return got; }
    /// <summary>
    /// type.ToString() lets enum members and plain strings share one path. A delay of 0 asks for
    /// immediate delivery.
    /// </summary>
    static void Send(object type, object data = null, object sender = null) => MessageDispatcher.SendMessage(sender, type.ToString(), data, 0f);
    /// <summary>
    /// Gives null when no room message of that type was sent, or when its data is not a
    /// WsChangeInfo. Tests use the null to show that a click sent nothing.
    /// </summary>
    static WsChangeInfo LastSent(object type) => RoomServer.Sent.LastOrDefault(m => m.Type == type.ToString())?.Data as WsChangeInfo;
    /// <summary>
    /// Extra-data slots on the GameManager. Slot 2 holds the big-screen RawImage, and slot 3 is
    /// expected to go inactive when a video stops.
    /// </summary>
    static Transform Rig(int i) => GameManager.Instance.GetComponent<HFExtralData>().ExtralDatas[i].Target;
    static RawImage Screen => Rig(2).GetComponent<RawImage>();
    static BigScreenController BigScreen => GameManager.Instance.bigScreenController;
    /// <summary>
    /// Concatenates the indices of the active strips. For example, only strip 2 active gives "2",
    /// and none active gives "".
    /// </summary>
    static string Shown(HFGenerateBase s) => string.Concat(Enumerable.Range(0, 5).Where(i => s.BaseMono.ExtralDatas[i].Target.gameObject.activeSelf));
    /// <summary>
    /// Slots 0 and 1 get textures named "black" and "loading", so tests can tell which one the
    /// screen shows by its name.
    /// </summary>
    static void Textures(GeneralScriptBehaviour m)
    {
        m.ExtralDataObjs[0].Target = new Texture2D(4, 4) { name = "black" };
        m.ExtralDataObjs[1].Target = new Texture2D(4, 4) { name = "loading" };
    }

    // ---- ControlPanel ----
    /// <summary>The control panel with its five strips, each under its own panel object, as the scene holds them.</summary>
    static ControlPanel Panels()
    {
        var cp = Host<ControlPanel>(m =>
        {
            for (int i = 0; i < 5; i++)
            {
                m.ExtralDatas[i].Target = new GameObject("strip" + i).transform;
                m.ExtralDatas[i].Target.SetParent(new GameObject("panel" + i).transform);
            }
        });
        Textures(cp.nativeVideoControlPanel.BaseMono);
        Engine.Step();
        return cp;
    }

    [Fact]
    public void ControlPanelWiresTheSubPanelsOnItsStripsParents()
    {
        var cp = Panels();
        var panels = new HFGenerateBase[] { cp.pDFControllPanel, cp.webControlPanel, cp.nativeVideoControlPanel, cp.videoStreamControlPanel, cp.iLYoutubeController };
        // Expected order of the sub-panels by strip index: PDF, web, native video, stream,
        // YouTube.
        Assert.Equal(panels, Enumerable.Range(0, 5).Select(i => cp.BaseMono.ExtralDatas[i].Target.parent.GetComponent<GeneralScriptBehaviour>().script));
        Assert.Same(cp, cp.iLYoutubeController.controlPanel);
    }

    [Theory]
    [InlineData(true, "2")]
    [InlineData(false, "01234")]
    public void ControlPanelShowsThePanelAMediaPanelAsksForToAdminsOnly(bool admin, string shown)
    {
        mStaticThings.I.isAdmin = admin;
        var cp = Panels();
        // Message 601 with 2 names strip 2. Admins are left with only that strip, while non-admins
        // keep all five.
        OneParamMsg.AutoAllocate(601, 2);
        Assert.Equal(shown, Shown(cp));
    }

    [Fact]
    public void ControlPanelShowsItsPanelAgainAfterReconnecting()
    {
        var cp = Panels();
        OneParamMsg.AutoAllocate(601, 3);
        cp.BaseMono.ExtralDatas[3].Target.gameObject.SetActive(false);
        // After strip 3 is hidden by hand, the Connected message must show again the strip last
        // asked for.
        OneParamMsg.AutoAllocate((int)MsgEnum_ControlPanel.Connected, null);
        Assert.Equal("3", Shown(cp));
    }

    [Theory]
    [InlineData("CLOSE_DISP")]
    [InlineData("SetDefaultBigScreenImage")]
    public void ControlPanelHidesEveryPanel(string message)
    {
        var cp = Panels();
        Send(message);
        Assert.Equal("", Shown(cp));
    }

    // ---- ILYoutubeController ----
    const string YtUrl = "https://www.youtube.com/watch?v=abc";

    static ILYoutubeController Youtube(out VideoPlayer player)
    {
        // Slot 4 is the VideoPlayer and slot 5 the YoutubePlayer that feeds it. The wiring matches
        // the scene, so the player can be checked directly.
        var yt = Panels().iLYoutubeController;
        player = ED<VideoPlayer>(yt, 4);
        ED<YoutubePlayer>(yt, 5).videoPlayer = player;
        return yt;
    }

    [Fact]
    public void YoutubeUrlPlaysOnTheBigScreen()
    {
        var yt = Youtube(out var player);
        var shown = Recorder.Listen(601);
        ED<Transform>(yt, 7).gameObject.SetActive(false);
        // A YouTube URL shows slot 7, puts up the loading texture, gives the URL to both players
        // and records 601 with 4. Playback starts only after one step.
        Send(VrDispMessageType.OrderCommitVrStartVideo, YtUrl);
        Assert.True(ED<Transform>(yt, 7).gameObject.activeSelf);
        Assert.Equal("loading", Screen.texture.name);
        Assert.Equal((YtUrl, YtUrl), (ED<YoutubePlayer>(yt, 5).youtubeUrl, player.url));
        Assert.Contains((601, (object)4), shown.Got);
        Engine.Step();
        Assert.True(player.isPlaying);
    }

    [Theory]
    [InlineData(Rtsp, true)]
    [InlineData("http://cdn.example/live/index.m3u8", true)]
    [InlineData(Mp4, false)]
    public void StreamAndMp4UrlsAreHandedToTheVideoPanels(string url, bool toast)
    {
        Youtube(out _);
        var handed = Hear(VrDispMessageType.OrderVrStopVideoByCommitOrder);
        Send(VrDispMessageType.OrderCommitVrStartVideo, url);
        Assert.Equal(url, handed.Single().Data);
        Assert.Equal(toast, Logged("[Info yellow] VROrderController_3" + url));
    }

    [Fact]
    public void OrderUrlsRunSystemOrdersLinkRoomsAndChangeAvatars()
    {
        Youtube(out _);
        var avatar = Hear(WsMessageType.DownLoadOSSAvartar);
        // Three order forms. "systemorder?" commits the text after '?'. "linkroom," asks for the
        // channel with the rest of the text. "changeavatar?" sets aid and triggers one avatar
        // download.
        foreach (var url in new[] { "systemorder?openmenu", "linkroom,r7,pw", "changeavatar?a42" })
            Send(VrDispMessageType.OrderCommitVrStartVideo, url);
        Assert.Equal(new[] { "openmenu" }, GameManager.Instance.orderController.committedOrders);
        Assert.Equal(new[] { "r7,pw" }, GameManager.Instance.userLoginController.channelsAsked);
        Assert.Equal("a42", mStaticThings.I.aid);
        Assert.Single(avatar);
    }

    [Theory]
    [InlineData("OrderLocalVrStopVideo")]
    [InlineData("OrderVrStopVideoByCommitOrder")]
    [InlineData("OrderVrStopVideoByVrOrder")]
    [InlineData("ChooseEquip")]
    [InlineData("SetDefaultBigScreenImage")]
    public void StopMessagesStopYoutube(string message)
    {
        var yt = Youtube(out var player);
        Send(VrDispMessageType.OrderCommitVrStartVideo, YtUrl);
        Engine.Step();
        Send(message);
        Assert.False(player.isPlaying);
        Assert.False(ED<Transform>(yt, 6).gameObject.activeSelf);
        // After a stop, the play button sends nothing, which shows the known URL was dropped along
        // with the playback.
        Click(yt, 1);
        Assert.Null(LastSent(WsMessageType.SendToWs));
    }

    [Fact]
    public void YoutubeButtonsSendPlayOnceAUrlIsKnownAndStop()
    {
        var yt = Youtube(out _);
        // Before any URL is known, play is a no-op. Afterwards play and stop send their orders
        // tagged with the local avatar id.
        Click(yt, 1);
        Assert.Null(LastSent(WsMessageType.SendToWs));
        Send(VrDispMessageType.OrderCommitVrStartVideo, YtUrl);
        Click(yt, 1);
        Assert.Equal(("WsYoutubePlay", "1001"), (LastSent(WsMessageType.SendToWs).a, LastSent(WsMessageType.SendToWs).id));
        Click(yt, 2);
        Assert.Equal("WsYoutubeStop", LastSent(WsMessageType.SendToWs).a);
    }

    [Fact]
    public void YoutubePlayAndStopFromTheRoomApply()
    {
        var yt = Youtube(out var player);
        Send(VrDispMessageType.OrderCommitVrStartVideo, YtUrl);
        Engine.Step();
        // The texture is cleared so that the later name checks prove that play put up "loading"
        // and stop put up "black".
        Screen.texture = null;
        Click(yt, 1);
        Engine.Run(0.1f);
        Assert.Equal("loading", Screen.texture.name);
        Click(yt, 2);
        Engine.Run(0.1f);
        Assert.Equal("black", Screen.texture.name);
        Assert.False(player.isPlaying);
    }

    // ---- PDFControllPanel ----
    static byte[] Pdf()
    {
        var b = new PdfDocumentBuilder();
        // Three pages with distinct sizes. The assertions identify pages by width: 600, 300 and
        // 200.
        b.AddPage(600, 400); b.AddPage(300, 500); b.AddPage(200, 200);
        return b.Build();
    }
    /// <summary>
    /// Serves the bytes from the test server. With an empty md5 the cache sign becomes name_mtime,
    /// "deck.pdf_7".
    /// </summary>
    static WsMediaFile Deck(string md5 = Sign) => new WsMediaFile { url = Server.AddMediaFile("deck.pdf", Pdf()), name = "deck.pdf", fileMd5 = md5, mtime = "7" };
    static PDFControllPanel PdfPanel() { var p = Host<PDFControllPanel>(); Engine.Step(); return p; }
    static string Page(PDFControllPanel p) => ED<Text>(p, 4).text;
    /// <summary>
    /// Waits until the page counter has text, then 0.1 s more so the first page texture is in
    /// place.
    /// </summary>
    static PDFControllPanel OpenDeck()
    {
        var p = PdfPanel();
        Send(VrDispMessageType.KodGetOnePDF, Deck());
        Engine.RunUntil(() => Page(p) != "");
        Engine.Run(0.1f);
        return p;
    }

    [Theory]
    [InlineData(Sign, 0, Sign)]
    [InlineData("", 0, "deck.pdf_7")]
    [InlineData(Sign, 1, null)]
    public void KodPdfIsCachedAndTheFirstRankedSavesItAsTheRoomsPdf(string md5, int rank, string saved)
    {
        // With "1000" ranked ahead of the local "1001", the deck is still cached under its md5 but
        // is not saved as the room's PDF.
        if (rank > 0) mStaticThings.I.sortedAvatarIDs = new List<string> { "1000", "1001" };
        var p = PdfPanel();
        var asked = Hear(VrDispMessageType.DownloadCacheFile);
        Send(VrDispMessageType.KodGetOnePDF, Deck(md5));
        Assert.Equal("deck.pdf", ED<Text>(p, 3).text);
        Engine.Run(0.05f);
        // An unranked user is the first ranked, so the expected sign equals the saved value.
        // Otherwise the sign is the md5.
        Assert.Equal(saved ?? md5, ((LocalCacheFile)asked[0].Data).sign);
        Assert.Equal(saved, RoomServer.Attributes.TryGetValue("nowroomPDFshowing", out var json) ? (string)JsonMapper.ToObject(json)["b"] : null);
    }

    [Fact]
    public void CachedPdfRendersItsFirstPageOnTheBigScreen()
    {
        var shown = Recorder.Listen(601);
        var images = Hear(VrDispMessageType.BigScreenShowImage);
        var p = OpenDeck();
        Assert.Equal("1 / 3", Page(p));
        Assert.Equal((600, 400), (Screen.texture.width, Screen.texture.height));
        // The 600 x 400 first page gives a width of 600 / 400 = 1.5.
        Assert.Equal(1.5f, BigScreen.width);
        Assert.Same(Screen.texture, images.Last().Data);
        Assert.Contains((601, (object)0), shown.Got);
        Assert.Contains("/media/file?name=deck.pdf", Server.Requests);
    }

    [Fact]
    public void PageControlsSendThePageAndRenderItWhenTheRoomEchoesIt()
    {
        var p = OpenDeck();
        // A click changes nothing locally at first. The page moves only after the room echo that
        // follows 0.1 s later. Field c is zero-based, so "1" shows as "2 / 3".
        Click(p, 2);
        Assert.Equal("1 / 3", Page(p));
        Engine.Run(0.1f);
        Assert.Equal(("2 / 3", "1"), (Page(p), LastSent(WsMessageType.WsSendAFile).c));
        Click(p, 2);
        Engine.Run(0.1f);
        Assert.Equal("2 / 3", Page(p));
        // Entering 9 in a 3-page deck lands on the last page, "3 / 3".
        ED<InputField>(p, 5).text = "9";
        Click(p, 6);
        Engine.Run(0.1f);
        Assert.Equal("3 / 3", Page(p));
        Engine.Run(0.6f);
        Send(CommonVREventType.BigScreenPreviousSlide);
        Engine.Run(0.1f);
        Assert.Equal("2 / 3", Page(p));
        // After admin rights are dropped, the next-slide event leaves the page where it is.
        mStaticThings.I.isAdmin = false;
        Engine.Run(0.6f);
        Send(CommonVREventType.BigScreenNextSlide);
        Engine.Run(0.1f);
        Assert.Equal("2 / 3", Page(p));
    }

    [Fact]
    public void RoomPdfPageIsFetchedAndShownOnAMemberThatJoins()
    {
        var p = PdfPanel();
        var url = Deck().url;
        var saved = JsonMapper.ToJson(new WsChangeInfo { name = "SystemChangePDFPage", a = url, b = Sign, c = "2" });
        // A joining member reads the saved room attribute. Here c "2" fetches the deck and shows
        // page "3 / 3", which is 200 wide.
        Send(VrDispMessageType.OnReceiveSocketRoomChangeAttri, new ConnectAvatars { chdata = { ["nowroomPDFshowing"] = saved } });
        Engine.RunUntil(() => Page(p) != "");
        Assert.Equal(("3 / 3", 200), (Page(p), Screen.texture.width));
        var fetched = Server.Requests.Count;
        Send(WsMessageType.RecieveChangeObj, new WsChangeInfo { name = "SystemChangePDFPage", a = url, b = Sign, c = "1" });
        // Changing page within the same deck must reuse the open document, so the server request
        // count stays the same.
        Assert.Equal(("2 / 3", fetched), (Page(p), Server.Requests.Count));
        Send(WsMessageType.RecieveChangeObj, new WsChangeInfo { name = "SystemChangePDFPage", a = url, b = Sign, c = "3" });
        Assert.Equal("3 / 3", Page(p));
        Click(p, 1);
        Engine.Run(0.1f);
        Assert.Equal(url, LastSent(WsMessageType.WsSendAFile).a);
    }

    [Theory]
    [InlineData("BigScreenImmediatelyPrepareVideo", true)]
    [InlineData("BigScreenRecieveRTSP", true)]
    [InlineData("ChangeOtherScence", true)]
    [InlineData("AVProVideoPrepareVideo", true)]
    [InlineData("MenuConnectWSRoom", false)]
    [InlineData("Other_ChangeOtherScenceAction", false)]
    [InlineData("Self_ChangeOtherScenceAction", false)]
    public void StopMessagesCloseThePdf(string message, bool clearsRoomPdf)
    {
        var p = OpenDeck();
        Send(message, YtUrl);
        Assert.False(ED<Transform>(p, 0).gameObject.activeSelf);
        Assert.Null(PDFControllPanel.pdfDocument);
        Assert.Equal(clearsRoomPdf, RoomServer.Attributes["nowroomPDFshowing"] == "");
    }

    [Fact]
    public void ClearPdfCacheDropsTheDocumentAndItsPage()
    {
        OpenDeck();
        var page = Screen.texture;
        PDFControllPanel.ClearPDFCache();
        Engine.Step();
        Assert.Null(PDFControllPanel.pdfDocument);
        // Unity's == reports true for a destroyed object, which shows that the page texture was
        // destroyed and not merely let go.
        Assert.True(page == null);
    }

    [Fact]
    public void DefaultImageGoesOnTheBigScreenAfterHalfASecond()
    {
        PdfPanel();
        var image = new Texture2D(8, 8);
        Send("SetDefaultBigScreenImage", image);
        // The image must not be on screen at 0.4 s and must be there by 0.6 s.
        Engine.Run(0.4f);
        Assert.NotSame(image, Screen.texture);
        Engine.Run(0.2f);
        Assert.Same(image, Screen.texture);
    }

    // ---- VRSDKPDFPlayerController ----
    static GameObject PdfService(out GameObject board, out List<IMessage> textures, out List<IMessage> counts)
    {
        var service = Host<VRSDKPDFPlayerController>();
        Engine.Step();
        // A unique temporary path for each test, so parallel or repeated runs never share the
        // file.
        var path = Path.Combine(Path.GetTempPath(), "deck-" + Guid.NewGuid() + ".pdf");
        File.WriteAllBytes(path, Pdf());
        board = new GameObject("board");
        textures = Hear(PDFPlugingOrder.PDF_GetTextureResult);
        counts = Hear(PDFPlugingOrder.PDF_GetPageCountResult);
        // The board is the sender. Later requests and their answers are matched to a document by
        // that object.
        Send(PDFPlugingOrder.PDF_Init, path, board);
        return service.BaseMono.gameObject;
    }

    [Fact]
    public void PdfPlayerOpensADocumentForAnObjectAndAnswersPageTextures()
    {
        PdfService(out var board, out var textures, out _);
        Send(PDFPlugingOrder.PDF_GetTexture, "1", board);
        Send(PDFPlugingOrder.PDF_GetTexture, "3", board);
        Assert.Equal(new[] { 600, 300, 200 }, textures.Select(m => ((Texture2D)m.Data).width));
        // Every texture answer comes back addressed to the board that asked for it.
        Assert.All(textures, m => Assert.Same(board, m.Sender));
    }

    [Fact]
    public void PdfPlayerAnswersThePageCount()
    {
        PdfService(out var board, out _, out var counts);
        Send(PDFPlugingOrder.PDF_GetPageCount, null, board);
        Assert.Equal(3, counts.Single().Data);
    }

    [Fact]
    public void PdfPlayerDropsItsDocumentsWhenDestroyed()
    {
        var service = PdfService(out var board, out _, out var counts);
        // Once the service is destroyed, a later request gets no answer and must not throw a
        // missing-key error.
        UnityEngine.Object.Destroy(service);
        Engine.Step();
        Send(PDFPlugingOrder.PDF_GetPageCount, null, board);
        Assert.Empty(counts);
        Assert.False(Logged("KeyNotFoundException"));
    }

    // ---- WebControlPanel ----
    [Fact]
    public void WebPanelButtonsDriveTheBigScreenBrowser()
    {
        var p = Host<WebControlPanel>();
        Engine.Step();
        var web = GameManager.Instance.VRWebCanvas;
        web.Loadurl("https://a.example");
        web.Loadurl("https://b.example");
        // Button 0 goes back and button 1 forward. Button 2 reloads once, leaving the URL
        // unchanged.
        Click(p, 0);
        Assert.Equal("https://a.example", web.url);
        Click(p, 1);
        Click(p, 2);
        Assert.Equal(("https://b.example", 1), (web.url, web.reloads));
        // The scroll buttons move in steps of 800. Buttons 3 and 5 reach (-800, -800), while two
        // presses of 4 and one of 6 reach (0, 800).
        Click(p, 3); Click(p, 5);
        Assert.Equal(new Vector2(-800, -800), web.scroll);
        Click(p, 4); Click(p, 4); Click(p, 6);
        Assert.Equal(new Vector2(0, 800), web.scroll);
    }

    // ---- VideoStreamControlPanel ----
    static UniversalMediaPlayer Ump => VRStreamPlayerInstanceController.I.univideoPlayer;
    static FfplayCommand Ffplay => Ump.GetComponent<FfplayCommand>();
    /// <summary>
    /// Scene prefix "a" selects the UMP player, whose volume runs from 0 to 100, so dividing by 100
    /// puts it on the same scale as the ffplay AudioSource.
    /// </summary>
    static float StreamVolume(string prefix) => prefix == "a" ? Ump.Volume / 100 : Ffplay.AudioSourceComponent.volume;
    static bool StreamPlaying(string prefix) => prefix == "a" ? Ump.IsPlaying : Ffplay.IsRunning && !Ffplay.IsPaused;
    static VideoStreamControlPanel Stream(string prefix)
    {
        // The prefix must be set before hosting, because the panel picks its player when it
        // starts.
        mStaticThings.I.now_ScenePrefix = prefix;
        var p = Host<VideoStreamControlPanel>(Textures);
        Engine.Step();
        return p;
    }

    [Theory]
    [InlineData("a")]
    [InlineData("")]
    public void StreamPanelSetsUpThePlayerOfItsScene(string prefix)
    {
        var p = Stream(prefix);
        // Both players start at 90% volume: a bar of 0.9, the text "90%", and 90 on the UMP scale.
        Assert.Equal((0.9f, "90%", 0.9f), (ED<Scrollbar>(p, 11).size, ED<Text>(p, 10).text, StreamVolume(prefix)));
        Assert.Equal(prefix != "a", Ump.TryGetComponent<FfplayCommand>(out var ff));
        if (prefix == "a") Assert.Equal((90f, true), (Ump.Volume, Ump.Loop));
        else Assert.Equal((Ump.GetComponent<FfmpegPlayerVideoTexture>(), true), (ff.VideoTexture, ff.Loop));
    }

    [Theory]
    [InlineData("a")]
    [InlineData("")]
    public void StreamUrlPlaysOnTheBigScreen(string prefix)
    {
        var p = Stream(prefix);
        var shown = Recorder.Listen(601);
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        Assert.Contains((601, (object)3), shown.Got);
        // The title is the last path segment of the RTSP URL, and the screen shows the loading
        // texture until frames arrive.
        Assert.Equal(("hall", "loading"), (ED<Text>(p, 1).text, Screen.texture.name));
        Engine.Run(0.1f);
        Assert.True(StreamPlaying(prefix));
        Assert.Equal(Rtsp, prefix == "a" ? Ump.Path : Ffplay.InputPath);
    }

    [Fact]
    public void StreamVolumeAndProgressKeepTheirOwnBars()
    {
        var p = Stream("a");
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        Engine.Run(0.2f);
        Click(p, 6);
        Engine.Run(0.1f);
        // Button 6 lowers the volume by 0.05, from 0.9 to 0.85, without touching the progress bar,
        // which keeps following the playback position.
        Assert.Equal((Ump.Position, 0.85f), (ED<Scrollbar>(p, 0).size, ED<Scrollbar>(p, 11).size));
    }

    [Fact]
    public void SecondStreamWithinEightSecondsPlaysWithoutAnError()
    {
        Stream("");
        // The player object is inactive, so the first stream cannot start.
        Ump.gameObject.SetActive(false);
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        Engine.Run(5f);
        Ump.gameObject.SetActive(true);
        // The second URL comes about 5 s after the first. With the player active it plays, and no
        // error is logged by about 9 s.
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp + "2");
        Engine.Run(4f);
        Assert.Equal((true, false), (StreamPlaying(""), Logged("BigScreenController_5")));
    }

    [Fact]
    public void StreamThatNeverStartsIsReportedAfterEightSeconds()
    {
        Stream("");
        Ump.gameObject.SetActive(false);
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        // No error at 7.9 s, an error by 8.1 s: the start check fires at 8 s.
        Engine.Run(7.9f);
        Assert.False(Logged("BigScreenController_5"));
        Engine.Run(0.2f);
        Assert.True(Logged("[Info Red] BigScreenController_5"));
    }

    [Theory]
    [InlineData("a")]
    [InlineData("")]
    public void StreamFramesShowOnTheBigScreen(string prefix)
    {
        var p = Stream(prefix);
        var shown = Hear(VrDispMessageType.BigScreenShowVideo);
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        Engine.Run(0.2f);
        Assert.Equal(Rtsp, Screen.texture.name);
        Assert.Same(Screen.texture, shown.Last().Data);
        // Width follows the stream's aspect ratio, 1280 / 720, to three decimals.
        Assert.Equal(1280f / 720, BigScreen.width, 3);
        if (prefix == "a") Assert.Equal(Ump.Position, ED<Scrollbar>(p, 0).size);
    }

    /// <summary>
    /// Button order mapping. The volume buttons send 90 ± 5 as "85" and "95", always with the local
    /// id "1001".
    /// </summary>
    [Theory]
    [InlineData(9, "swsvideoPlay", null)]
    [InlineData(8, "swsvideoStop", null)]
    [InlineData(6, "swsvideoVolume", "85")]
    [InlineData(7, "swsvideoVolume", "95")]
    [InlineData(2, "swsvideoVolon", null)]
    [InlineData(3, "swsvideoVoloff", null)]
    [InlineData(4, "sWsResetSpeakerandMic", null)]
    [InlineData(5, "sWsMultSpeakerandMic", null)]
    public void StreamButtonsSendOrdersToTheRoom(int button, string order, string value)
    {
        var p = Stream("a");
        Click(p, button);
        var sent = LastSent(WsMessageType.RnameChagneObj);
        Assert.Equal((order, value, "1001"), (sent.a, sent.b, sent.id));
    }

    [Theory]
    [InlineData("a")]
    [InlineData("")]
    public void StreamOrdersFromTheRoomApplyOnEveryMember(string prefix)
    {
        var p = Stream(prefix);
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        Engine.Run(0.1f);
        Click(p, 6);
        Engine.Run(0.1f);
        Assert.Equal(("85%", 0.85f), (ED<Text>(p, 10).text, StreamVolume(prefix)));
        Click(p, 3);
        Engine.Run(0.1f);
        Assert.Equal(0.01f, StreamVolume(prefix), 3);
        var held = Hear(VRVoiceModelEventType.VOICEMUTEMULTOFFTEMP);
        Click(p, 5);
        Engine.Run(0.1f);
        // The mute-hold button sends VOICEMUTEMULTOFFTEMP with true.
        Assert.Equal(true, held.Single().Data);
        Click(p, 8);
        Engine.Run(0.1f);
        Assert.False(StreamPlaying(prefix));
    }

    [Theory]
    [InlineData("BigScreenPrepareVideo")]
    [InlineData("BigScreenShowImage")]
    [InlineData("RoomDisConnected")]
    [InlineData("SceneChanged")]
    [InlineData("SetDefaultBigScreenImage")]
    public void StreamStopsWhenTheBigScreenChanges(string message)
    {
        var p = Stream("a");
        Send(VrDispMessageType.BigScreenRecieveRTSP, Rtsp);
        Engine.Run(0.1f);
        Send(message);
        Assert.False(Ump.IsPlaying);
        Assert.False(Rig(3).gameObject.activeSelf);
        // A stop clears the title and shows the "splash" texture on the big screen.
        Assert.Equal(("", "splash"), (ED<Text>(p, 1).text, Screen.texture.name));
    }

    // ---- NativeVideoControlPanel ----
    static VideoPlayer BigPlayer => GameManager.Instance.transform.Find("VRTools/VideoControl/BigScreennativeVideoPlayer").GetComponent<VideoPlayer>();
    /// <summary>
    /// Prepares the MP4. With play set, it sends the room play order and waits 0.1 s so frames are
    /// flowing.
    /// </summary>
    static NativeVideoControlPanel Native(bool play = false)
    {
        var p = Host<NativeVideoControlPanel>(Textures);
        Engine.Step();
        Send(VrDispMessageType.PrepareVideo, Mp4);
        Engine.Step();
        if (play) { Send(WsMessageType.WsChange, new WsChangeInfo { name = "wsvideoPlay" }); Engine.Run(0.1f); }
        return p;
    }

    [Fact]
    public void PreparedVideoWaitsOnItsFirstFrame()
    {
        var shown = Recorder.Listen(601);
        var p = Native();
        Assert.Equal((Mp4, true, "intro.mp4", "loading"), (BigPlayer.url, BigPlayer.isLooping, ED<Text>(p, 1).text, Screen.texture.name));
        Assert.Contains((601, (object)2), shown.Got);
        // A prepared video holds at frame 1 without playing.
        Assert.Equal((true, false, 1L), (BigPlayer.isPrepared, BigPlayer.isPlaying, BigPlayer.frame));
        Assert.Equal(1280f / 720, BigScreen.width, 3);
    }

    [Fact]
    public void PlayingVideoFramesShowOnTheBigScreen()
    {
        var first = Hear(VrDispMessageType.DispFrameReceived);
        var later = Hear(VrDispMessageType.DispFrameChange);
        var p = Native(play: true);
        Assert.Same(BigPlayer.texture, Screen.texture);
        Assert.IsType<Texture2D>(first.Single().Data);
        Assert.NotEmpty(later);
        // The progress bar is the frame count over 250.
        Assert.Equal(BigPlayer.frame / 250f, ED<Scrollbar>(p, 0).size, 3);
    }

    [Theory]
    [InlineData(3, "wsvideoVolon", null)]
    [InlineData(4, "wsvideoVoloff", null)]
    [InlineData(5, "WsResetSpeakerandMic", null)]
    [InlineData(6, "WsMultSpeakerandMic", null)]
    [InlineData(7, "wsvideoVolume", "85")]
    [InlineData(8, "wsvideoVolume", "95")]
    [InlineData(9, "wsvideoStop", null)]
    [InlineData(10, "wsvideoPlayFrame", "0")]
    [InlineData(11, "wsvideoPauseFrame", "0.004")]
    [InlineData(12, "wsvideoPlayFrame", "0.014")]
    [InlineData(13, "wsvideoPlay", null)]
    [InlineData(14, "wsvideoPlayFrame", "0")]
    [InlineData(15, "wsvideoPlayFrame", "0.054")]
    [InlineData(16, "WsSetVideoLoop", null)]
    [InlineData(17, "WsSetVideoNoLoop", null)]
    public void NativeVideoButtonsSendOrdersToTheRoom(int button, string order, string value)
    {
        var p = Native();
        Click(p, button);
        var sent = LastSent(WsMessageType.WsSendOwnChange);
        Assert.Equal((order, value, "1001"), (sent.name, sent.secname, sent.id));
    }

    [Fact]
    public void NativeVideoOrdersFromTheRoomApplyOnEveryMember()
    {
        var p = Native();
        // Sends an order as if it came from the room, with an optional value in secname.
        void Order(string name, string value = null) => Send(WsMessageType.WsChange, new WsChangeInfo { name = name, secname = value });
        var held = Hear(VRVoiceModelEventType.VOICEMUTEMULTOFFTEMP);
        Order("wsvideoPlay");
        Assert.True(BigPlayer.isPlaying && (bool)held.Single().Data);
        GME.I.isMicon = mStaticThings.I.isAdmin = true;
        Order("wsvideoPauseFrame", "0.5");
        // Pausing at 0.5 seeks to frame 125. With the mic on and admin rights, the last mute-hold
        // message carries false.
        Assert.Equal((false, 125L, false), (BigPlayer.isPlaying, BigPlayer.frame, held[^1].Data));
        Order("wsvideoVolume", "40");
        Assert.Equal((0.4f, "40%", 0.4f), (BigPlayer.directAudioVolume[0], ED<Text>(p, 18).text, ED<Scrollbar>(p, 2).size));
        Order("wsvideoVoloff");
        // Voloff sets volume to 0.001 rather than 0.
        Assert.Equal(0.001f, BigPlayer.directAudioVolume[0]);
        Order("WsSetVideoNoLoop");
        Assert.False(BigPlayer.isLooping);
        Order("wsvideoStop");
        Assert.False(BigPlayer.isPrepared);
    }

    [Theory]
    [InlineData("RecieveRtsp")]
    [InlineData("GetImg")]
    [InlineData("BigScreenChanged")]
    [InlineData("SceneChanged")]
    [InlineData("SetDefaultBigScreenImage")]
    public void NativeVideoStopsOnItsLastFrameWhenTheBigScreenChanges(string message)
    {
        Native(play: true);
        Send(message);
        Assert.False(BigPlayer.isPlaying);
        Assert.False(Rig(3).gameObject.activeSelf);
        // Stopping leaves a 1280 x 720 Texture2D on screen: a still of the last frame, not the
        // player's own texture.
        Assert.Equal((1280, 720), (Screen.texture.width, Screen.texture.height));
        Assert.IsType<Texture2D>(Screen.texture);
    }

    // ---- VideoPlayControl ----
    [Theory]
    [InlineData(7, "wsvideoPlay")]
    [InlineData(5, "wsvideoStop")]
    public void VideoPlayControlSendsPlayAndStop(int button, string order)
    {
        var p = Host<VideoPlayControl>();
        var sent = Hear(WsMessageType.WsScript);
        Click(p, button);
        var info = (WsChangeInfo)sent.Single().Data;
        Assert.Equal((order, "1001"), (info.a, info.id));
    }

    [Fact]
    public void VideoPlayControlPausesAndStepsTheBigScreenPlayer()
    {
        Native(play: true);
        var p = Host<VideoPlayControl>();
        // Buttons 4 and 8 leave the video playing, and button 6 pauses it.
        Click(p, 4); Click(p, 8);
        Assert.True(BigPlayer.isPlaying);
        Click(p, 6);
        Assert.False(BigPlayer.isPlaying);
    }

    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 2)]
    public void VideoPlayControlScrollsItsWebPageOnceSetUp(bool isinit, int synced)
    {
        var p = Host<VideoPlayControl>();
        p.isinit = isinit;
        p.Syn = true;
        p.WebCanvasPrefab = new GameObject("web").AddComponent<CanvasWebViewPrefab>();
        var sent = Hear(WsMessageType.Sdkobj_CanvasWebview);
        Click(p, 0); Click(p, 3);
        // Scrolling happens only once isinit is set. With Syn on, each of the two clicks is also
        // sent out.
        Assert.Equal(isinit ? new Vector2(800, -800) : Vector2.zero, p.WebCanvasPrefab.WebView.ScrollPosition);
        Assert.Equal(synced, sent.Count);
    }

    // ---- VRSDKVideoPlayerController ----
    static CustomVideoPlayer VideoService(string prefix = "", bool autostart = true)
    {
        mStaticThings.I.now_ScenePrefix = prefix;
        Host<VRSDKVideoPlayerController>();
        Engine.Step();
        // Render object 0 is a UGUI RawImage and object 1 a plain object. The AVPro test expects a
        // different display component on each.
        var screen = new GameObject("screen").AddComponent<RawImage>().gameObject;
        screen.AddComponent<CanvasRenderer>();
        return new CustomVideoPlayer
        {
            ContorlObj = new GameObject("tv"), url = Mp4, RenderObj = new[] { screen, new GameObject("mesh") },
            isloop = true, vol = 50, autostart = autostart,
        };
    }

    [Theory]
    [InlineData("a", "InitVideoPlayer")]
    [InlineData("", "InitVideoPlayer")]
    [InlineData("", "InitShowDefaultPic")]
    public void VideoServiceStartsThePlayerOfItsScene(string prefix, string message)
    {
        var cvp = VideoService(prefix);
        var done = Hear(VideoPlugingOrder.OnInitshowDefaultPicDone);
        // Both init messages answer OnInitshowDefaultPicDone exactly once.
        Send(message, cvp);
        Engine.Run(0.1f);
        Assert.Single(done);
        if (prefix == "a")
        {
            var ump = cvp.ContorlObj.GetComponent<UniversalMediaPlayer>();
            Assert.Equal((Mp4, true, 50f, true, cvp.RenderObj), (ump.Path, ump.Loop, ump.Volume, ump.IsPlaying, ump.RenderingObjects));
        }
        else
        {
            var ff = cvp.ContorlObj.GetComponent<FfplayCommand>();
            Assert.Equal((Mp4, 0.5f, true, true), (ff.InputPath, ff.AudioSourceComponent.volume, ff.Loop, ff.IsRunning && !ff.IsPaused));
            Assert.Same(ff.VideoTexture.VideoTexture, cvp.RenderObj[0].GetComponent<RawImage>().texture);
        }
    }

    [Theory]
    [InlineData("a")]
    [InlineData("")]
    public void VideoServiceControlsAndAnswersForTheSendersPlayer(string prefix)
    {
        var cvp = VideoService(prefix);
        var tv = cvp.ContorlObj;
        Send(VrDispMessageType.InitVideoPlayer, cvp);
        Engine.Run(0.1f);
        var durations = Hear(VideoPlugingOrder.OnSendDurationVideo);
        var times = Hear(VideoPlugingOrder.OnSendCurrentTimeVideo);
        // Every order is routed by its sender, tv. After a seek to 30 the player reports 30 of a
        // 60 s duration.
        Send(VideoPlugingOrder.PauseVideo, null, tv);
        Send(VideoPlugingOrder.MuteVideo, true, tv);
        Send(VideoPlugingOrder.SeekVideo, 30f, tv);
        Send(VideoPlugingOrder.SetVolumeVideo, 30f, tv);
        Send(VideoPlugingOrder.SendVideoDuration, null, tv);
        Send(VideoPlugingOrder.SendVideoCurrentTime, null, tv);
        Assert.Equal((60f, 30f), ((float)durations.Single().Data, (float)times.Single().Data));
        Assert.False(StreamPlaying(prefix, tv));
        if (prefix == "a") Assert.Equal((true, 30f), (tv.GetComponent<UniversalMediaPlayer>().Mute, tv.GetComponent<UniversalMediaPlayer>().Volume));
        else Assert.Equal((true, 0.3f), (tv.GetComponent<AudioSource>().mute, tv.GetComponent<AudioSource>().volume));
        Send(VideoPlugingOrder.PlayVideo, null, tv);
        Assert.True(StreamPlaying(prefix, tv));
        Send(VideoPlugingOrder.StopVideo, null, tv);
        Assert.False(StreamPlaying(prefix, tv));
    }
    static bool StreamPlaying(string prefix, GameObject tv) =>
        prefix == "a" ? tv.GetComponent<UniversalMediaPlayer>().IsPlaying : tv.GetComponent<FfplayCommand>().IsRunning && !tv.GetComponent<FfplayCommand>().IsPaused;

    [Fact]
    public void VideoServiceAnswersWhetherAndWhatTheFfplayPlayerPlays()
    {
        var cvp = VideoService();
        Send(VrDispMessageType.InitVideoPlayer, cvp);
        var playing = Hear(VideoPlugingOrder.OnSendVideoIsPlay);
        var textures = Hear(VideoPlugingOrder.OnGetVideoTexture);
        Send(VideoPlugingOrder.GetVideoTexture, null, cvp.ContorlObj);
        // A texture request before any frame is rendered gets no answer. After one step the same
        // request is answered.
        Assert.Empty(textures);
        Engine.Step();
        Send(VideoPlugingOrder.SendVideoIsPlay, null, cvp.ContorlObj);
        Assert.Equal(true, playing.Single().Data);
        Assert.Same(cvp.ContorlObj.GetComponent<FfmpegPlayerVideoTexture>().VideoTexture, textures.Single().Data);
    }

    [Fact]
    public void AvProPlayerOpensTheUrlForEachRenderObject()
    {
        var cvp = VideoService(autostart: false);
        var done = Hear(VideoPlugingOrder.OnInitAVProVideoPlayerDone);
        Send(VideoPlugingOrder.InitAVProVideoPlayer, cvp);
        var mp = cvp.ContorlObj.GetComponent<MediaPlayer>();
        Assert.Equal((Mp4, true, 0.5f), (mp.MediaPath.Path, mp.Loop, mp.Volume));
        Assert.Same(mp, cvp.RenderObj[0].GetComponent<DisplayUGUI>().Player);
        Assert.Same(mp, cvp.RenderObj[1].GetComponent<ApplyToMesh>().Player);
        Assert.Null(cvp.RenderObj[1].GetComponent<DisplayUGUI>());
        Assert.Single(done);
    }

    [Fact]
    public void AvProPlayerIsControlledAndQueriedThroughItsSender()
    {
        var cvp = VideoService();
        var tv = cvp.ContorlObj;
        Send(VideoPlugingOrder.InitAVProVideoPlayer, cvp);
        var mp = tv.GetComponent<MediaPlayer>();
        var answers = new[] { VideoPlugingOrder.OnSendAVProDurationVideo, VideoPlugingOrder.OnSendAVProCurrentTimeVideo, VideoPlugingOrder.OnSendAVProVideoIsPlay }.Select(o => Hear(o)).ToArray();
        Send(VideoPlugingOrder.PausedAVProVideo, null, tv);
        Send(VideoPlugingOrder.SeekedAVProVideo, 12f, tv);
        Send(VideoPlugingOrder.MutedAVProVideo, true, tv);
        Send(VideoPlugingOrder.SetVolumeAVProVideo, 0.2f, tv);
        foreach (var q in new[] { VideoPlugingOrder.SendAVProVideoDuration, VideoPlugingOrder.SendAvProVideoTime, VideoPlugingOrder.SendAVProVideoIsPlay }) Send(q, null, tv);
        // The AVPro answers are doubles, 60.0 and 12.0, while the other player's answers are
        // floats.
        Assert.Equal(new object[] { 60.0, 12.0, false }, answers.Select(a => a.Single().Data));
        Assert.Equal((true, 0.2f), (mp.AudioMuted, mp.Volume));
        Send(VideoPlugingOrder.PlaydAVProVideo, null, tv);
        Assert.True(mp.Control.IsPlaying());
        // A play order with no sender must be ignored without logging an exception.
        Send(VideoPlugingOrder.PlaydAVProVideo, null, null);
        Send(VideoPlugingOrder.StopdAVProVideo, null, tv);
        Assert.Null(mp.MediaPath);
        Assert.DoesNotContain(Engine.Log, l => l.StartsWith("[Exception]"));
    }

    [Fact]
    public void VideoServiceDisposesEveryFfplayPlayerWhenDisabled()
    {
        var service = Host<VRSDKVideoPlayerController>();
        var players = new[] { new GameObject("a").AddComponent<FfplayCommand>(), new GameObject("b").AddComponent<FfplayCommand>() };
        // The players are created outside the service. Disabling the service must still stop every
        // running FfplayCommand.
        foreach (var ff in players) ff.Play();
        service.BaseMono.gameObject.SetActive(false);
        Assert.All(players, ff => Assert.False(ff.IsRunning));
    }

    // ---- WebViewCanvasController ----
    static VRWebCanvasMarker Canvas(HFGenerateBase w) => ED<VRWebCanvasMarker>(w, 0);
    static WebViewCanvasController WebView() { var w = Host<WebViewCanvasController>(); Engine.Step(); return w; }

    [Fact]
    public void WebViewControllerConfiguresTheWebEngine()
    {
        WebView();
        // The web engine uses a desktop user agent and rejects certificate errors.
        Assert.Equal((false, false), (Web.UserAgentMobile, Web.IgnoreCertificateErrors));
    }

    /// <summary>
    /// The file body is trimmed of CR/LF, gets an http scheme when none is given, and has
    /// vscavatarid with the local id appended.
    /// </summary>
    [Theory]
    [InlineData("https://docs.example/meeting\r\n", "https://docs.example/meeting?vscavatarid=1001")]
    [InlineData("docs.example/meeting", "http://docs.example/meeting?vscavatarid=1001")]
    public void LinkOrderFileOpensItsPageOnTheBigScreen(string body, string page)
    {
        var w = WebView();
        var url = Server.AddMediaFile("meeting.url", Encoding.UTF8.GetBytes(body));
        Send(VrDispMessageType.KODGetOneLinkOrder, new WsMediaFile { url = url, name = "meeting.url", mtime = "5" });
        Assert.True(Engine.RunUntil(() => Canvas(w).url != "", 100));
        Assert.Equal((page, BigScreenModeType.LocalWebPage), (Canvas(w).url, BigScreen.mode));
    }

    [Fact]
    public void LinkOrderFileThatCannotBeFetchedIsReported()
    {
        WebView();
        Send(VrDispMessageType.KODGetOneLinkOrder, new WsMediaFile { url = Server.Url + "/media/file?name=gone.url", name = "gone.url" });
        // A failed fetch logs the HTTP status line. The run gives up after 100 tries.
        Assert.True(Engine.RunUntil(() => Logged("[Info Normal] VROrderController_0HTTP/1.1 404"), 100));
    }

    [Fact]
    public void OpenBigScreenWebLoadsThePageWithItsSettings()
    {
        var w = WebView();
        // sync 1 sets Syn, adminonly 0 clears AdminOnly, and the URL becomes both the start URL
        // and the current page.
        Send(HotFixMessageKey.OpenBigScreenWeb, "{\"sync\":1,\"adminonly\":0,\"url\":\"https://a.example\"}");
        var c = Canvas(w);
        Assert.Equal((true, false, "https://a.example", "https://a.example"), (c.Syn, c.AdminOnly, c.Starturl, c.url));
        Assert.Equal(BigScreenModeType.LocalWebPage, BigScreen.mode);
    }

    [Theory]
    [InlineData("StopSceneVideo")]
    [InlineData("ResetOrderALL")]
    [InlineData("NetDisconnect")]
    [InlineData("OnExitScene")]
    [InlineData("SetDefaultBigScreenImage")]
    [InlineData("CloseBigScreenWeb")]
    public void CloseMessagesBlankTheWebPage(string message)
    {
        var w = WebView();
        Send(HotFixMessageKey.OpenBigScreenWeb, "{\"sync\":0,\"adminonly\":1,\"url\":\"https://a.example\"}");
        Send(message);
        // Each close message loads the blank page and returns the big screen to BigScreen mode.
        Assert.Equal(("https://www.blankpage.example/blank.html", BigScreenModeType.BigScreen), (Canvas(w).url, BigScreen.mode));
    }

    [Theory]
    [InlineData("web1", BigScreenModeType.LocalWebPage)]
    [InlineData("web2", BigScreenModeType.BigScreen)]
    public void LoadedWebCanvasSwitchesTheBigScreenToIt(string sender, BigScreenModeType mode)
    {
        var w = WebView();
        Canvas(w).webid = "web1";
        // Only a load reported by the canvas whose webid matches the sender switches the big
        // screen to the web page.
        Send(VrDispMessageType.WebCanvasPrefabRecieveLoadUrl, "WebCanvasPrefabRecieveLoadUrl", sender);
        Assert.Equal(mode, BigScreen.mode);
    }
}
