using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using com.ootii.Messages;
using HotFix_Project;
using Main_UI;
using MELTAVIA.KodFileSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Cloud-drive tests start from fresh scene data; KodLogin logs in to the server's KOD as alice.</summary>
public abstract class FilesTest : HostTest
{
    /// <summary>
    /// Load-assets data and its cached file table are static, so each test starts them empty;
    /// otherwise files cached by an earlier test would still be found.
    /// </summary>
    protected FilesTest()
    {
        GameDataManager.LoadAssetsData = new VRLoadAssetsData();
        VRLoadAssetsData.CachedFileDic.Clear();
    }

    protected static void KodLogin(string pass = "kodpass", string user = "alice", string server = "/kod")
    {
        // The drive login and the file-download base are both on the test server; one step lets
        // the login answer be handled before the test goes on.
        KodExplorerVRController.I.KODLogin(Server.Url + server, Server.Url + "/kodfile", user, pass);
        Engine.Step();
    }

    /// <summary>Collects the Data of an ootii message type (from any thread).</summary>
    protected static ConcurrentQueue<IMessage> Catch(string type)
    {
        // A concurrent queue, because listeners may be called from a worker thread while the test
        // reads on its own.
        var got = new ConcurrentQueue<IMessage>();
        MessageDispatcher.AddListener(type, got.Enqueue);
        return got;
    }
}

public class CloudDriveTests : FilesTest
{
    /// <summary>
    /// Throws when a message carries anything but a KodListData.
    /// </summary>
    static string[] Names(IMessage m) => ((KodListData)m.Data).AllFiles.Select(f => f.name).ToArray();

    [Fact]
    public void RootButtonsListMyAndPublicAssetsAndHighlightTheChoice()
    {
        KodLogin();
        var lists = Catch("perviewFiles");
        var p = Host<LoadFileControll>();
        Sprite on = new Sprite(), off = new Sprite();
        // Both root buttons share one sprite state, so the asserts below can tell the chosen
        // button (highlighted sprite) from the other (disabled sprite).
        ED<Button>(p, 1).spriteState = ED<Button>(p, 2).spriteState = new SpriteState { highlightedSprite = on, disabledSprite = off };
        Click(p, 1);
        Engine.Step();
        Assert.Equal(new[] { "Docs", "w_hall.scene", "a_lab.scene", "w_lab.scene" }, Names(lists.Last()));
        Assert.Equal("/", ED<Text>(p, 3).text);
        Assert.Same(on, ED<Image>(p, 1).sprite);
        Click(p, 2);
        Engine.Step();
        Assert.Equal(new[] { "notice.txt" }, Names(lists.Last()));
        Assert.Same(off, ED<Image>(p, 1).sprite);
        Assert.Same(on, ED<Image>(p, 2).sprite);
    }

    [Fact]
    public void FoldersOpenGoUpAndRefresh()
    {
        KodLogin();
        var lists = Catch("perviewFiles");
        var p = Host<LoadFileControll>();
        // Selecting the folder lists it; back then goes up one level, from /Docs/Old/ to /Docs/.
        MessageDispatcher.SendMessage(null, "selectFile", new KodFolder { path = "/Docs/Old/" });
        Click(p, 0);
        Engine.Step();
        Assert.Equal("/Docs/", ED<Text>(p, 3).text);
        Assert.Equal(new[] { "Old", "plan.pdf" }, Names(lists.Last()));
        // Picking a file lists nothing, so the three listings are the folder, the back and the
        // refresh, each one pathList request.
        MessageDispatcher.SendMessage(null, "selectFile", new KodFile { path = "/Docs/plan.pdf", ext = "pdf" });
        p.Refresh();
        Engine.Step();
        Assert.Equal(3, lists.Count);
        Assert.Equal(3, Server.Requests.Count(r => r.Contains("pathList")));
    }

    [Fact] // mended: back before any folder was listed goes up from nothing, as from the top
    public void BackBeforeAnyListingDoesNotFail()
    {
        KodLogin();
        var p = Host<LoadFileControll>();
        Click(p, 0);
        Engine.Step();
        // With no listing yet, back leaves the path label empty and asks for the empty path, as
        // from the top.
        Assert.Equal("", ED<Text>(p, 3).text);
        Assert.Contains(Server.Requests, r => r.Contains("pathList") && r.EndsWith("&path="));
    }

    [Fact]
    public void ListErrorShowsTheErrorAndLogsInAgain()
    {
        // Credentials are set by hand with no KodLogin, so the listing is refused; the controller
        // logs in again once and is online a frame later.
        var p = Host<LoadFileControll>();
        mStaticThings.I.ThisKODfileServer = Server.Url + "/kod";
        ILReflectionTool.SetPrivateField(KodExplorerVRController.I, "_username", "alice");
        ILReflectionTool.SetPrivateField(KodExplorerVRController.I, "_pass", "kodpass");
        KodFileService.Init(Server.Url + "/kod", "alice", "kodpass");
        Click(p, 1);
        Engine.Step();
        Assert.True(Logged("[Info red] KodExplorer"));
        Assert.Equal(1, KodExplorerVRController.I.relogins);
        Engine.Step();
        Assert.True(KodExplorerVRController.I.isKODonline);
    }

    ResourceListControll Grid(out KodFilePerview[] slots)
    {
        KodFilePerview[] made = null;
        // The slots are placed under the grid's first target before it wakes, so it pages by two.
        var p = Host<ResourceListControll>(m => made = Enumerable.Range(0, 2)
            .Select(i => { var go = new GameObject("slot" + i); go.transform.SetParent(m.ExtralDatas[0].Target); return go.AddComponent<KodFilePerview>(); }).ToArray());
        slots = made;
        return p;
    }

    [Fact]
    public void ListingIsShownInPages()
    {
        var p = Grid(out var slots);
        var files = Enumerable.Range(0, 5).Select(i => (KodFileBase)new KodFile { name = "f" + i }).ToArray();
        MessageDispatcher.SendMessage(null, "perviewFiles", new KodListData { AllFiles = files });
        // Five files at two a page make ceil(5/2) = 3 pages; on the first page the back button is
        // hidden.
        Assert.Equal("1/3", ED<Text>(p, 2).text);
        Assert.Equal(new[] { files[0], files[1] }, slots.Select(s => s.file));
        Assert.False(ED<Button>(p, 1).gameObject.activeSelf);
        Click(p, 3);
        Click(p, 3);
        Assert.Equal("3/3", ED<Text>(p, 2).text);
        // The last page holds only f4, so the second slot is emptied and the next button hidden.
        Assert.Equal(new[] { files[4], null }, slots.Select(s => s.file));
        Assert.False(ED<Button>(p, 3).gameObject.activeSelf);
        Click(p, 1);
        Assert.Equal("2/3", ED<Text>(p, 2).text);
        Assert.True(ED<Button>(p, 1).gameObject.activeSelf && ED<Button>(p, 3).gameObject.activeSelf);
        // An empty listing still counts as one page, while null data blanks the label and empties
        // every slot.
        MessageDispatcher.SendMessage(null, "perviewFiles", new KodListData());
        Assert.Equal("1/1", ED<Text>(p, 2).text);
        MessageDispatcher.SendMessage(null, "perviewFiles", null);
        Assert.Equal("", ED<Text>(p, 2).text);
        Assert.All(slots, s => Assert.Null(s.file));
    }

    [Fact]
    public void SelectingAPreviewClearsTheLastOne()
    {
        Grid(out var slots);
        MessageDispatcher.SendMessage(slots[0], "selectFile", new KodFile());
        // Marked after its own select message, so only the select sent by the other slot can clear
        // it.
        slots[0].Selected = true;
        MessageDispatcher.SendMessage(slots[1], "selectFile", new KodFile());
        Assert.False(slots[0].Selected);
    }

    [Fact]
    public void KodLoginTakesTheTokenAndSavesTheUser()
    {
        // Listened to before logging in, so the login request itself is caught.
        var requests = Catch(KodCloudVRLoginEvents.REQUEST.ToString());
        KodLogin();
        Assert.Equal("alice", ((KodCloudVRLoginParames)requests.Single().Data).username);
        Assert.True(Logged("[Info Green] KodExplorerVRController_1KodExplorerVRController_2"));
        Assert.True(KodExplorerVRController.I.isKODonline);
        // The token kept is the one the server stored for its first user.
        Assert.Equal((string)Server.State["kod"]["users"][0]["token"], KodFileService.token);
        Assert.Equal("alice", ILReflectionTool.GetPrivateField(KodExplorerVRController.I, "_username"));
        Assert.Equal(Server.Url + "/kodfile", mStaticThings.I.ThisKODfileUrl);
    }

    [Theory]
    [InlineData("wrong", "alice", "/kod")]
    [InlineData("kodpass", "nobody", "/kod")]
    [InlineData("kodpass", "alice", "/v1/scenefile?id=s1&")]
    public void RefusedKodLoginLogsOutAndStopsOpeningFiles(string pass, string user, string server)
    {
        KodLogin();
        // Forced on so the refusal can be seen to turn it off.
        KodExplorerVRController.I.islogin = true;
        var shown = Catch(VrDispMessageType.WS_SHOW_ONE_MEDIAFILE.ToString());
        // Cases: wrong password, unknown user, and a login address that is not the drive.
        KodLogin(pass, user, server);
        Assert.True(Logged("[Info Red] KodExplorerVRController_1KodExplorerVRController_3"));
        Assert.False(KodExplorerVRController.I.isKODonline || KodExplorerVRController.I.islogin);
        // After a refusal the gateway is emptied and a picked file is no longer shown.
        Assert.Equal("", KodFileService.gateway);
        MessageDispatcher.SendMessage(null, "selectFile", new KodFile { path = "/Docs/plan.pdf" });
        Assert.Empty(shown);
    }

    [Theory]
    [InlineData("/Docs/plan.pdf", "pdf", false, false, "/data/User/alice/home/Docs/plan.pdf")]
    [InlineData("{groupPath}:1/notice.txt", "txt", false, true, "/data/Group/public/home/notice.txt")]
    [InlineData("/Docs/plan.pdf", "pdf", true, false, "http://real/plan.pdf")]
    [InlineData("/w_hall.scene", "scene", true, false, "/data/User/alice/home/w_hall.scene")]
    public void PickedFileIsShownWithItsUrl(string path, string ext, bool realUrl, bool update, string url)
    {
        KodLogin();
        // With the real URL on, a file uses its downloadPath, but a scene keeps its drive path.
        KodExplorerVRController.I.UseKODRealURL = realUrl;
        var shown = Catch(VrDispMessageType.WS_SHOW_ONE_MEDIAFILE.ToString());
        var md5 = new string('a', 32);
        MessageDispatcher.SendMessage(null, update ? "updateFile" : "selectFile",
            new KodFile { path = path, ext = ext, name = "n", size = 5, mtime = 7, downloadPath = "http://real/plan.pdf", fileMd5 = update ? "short" : md5 });
        var f = (WsMediaFile)shown.Single().Data;
        Assert.Equal((url, ext, "5", "7", update, update ? "" : md5, Server.Url + "/kodfile"), (f.url, f.ext, f.size, f.mtime, f.isupdate, f.fileMd5, f.preurl));
    }

    [Fact]
    public void PickedPdfOpensOnTheBigScreen()
    {
        KodLogin();
        var m = mStaticThings.I;
        (m.nowRoomMediaEnabled, m.WsAvatarIsReady, m.isAdmin) = (true, true, true);
        Host<WsMediaController>();
        var opened = Catch(VrDispMessageType.VRDISP_OPEN_PDF.ToString());
        MessageDispatcher.SendMessage(null, "selectFile", new KodFile { path = "/Docs/plan.pdf", ext = "pdf", name = "plan.pdf" });
        Assert.Equal(Server.Url + "/kodfile/data/User/alice/home/Docs/plan.pdf", ((WsMediaFile)opened.Single().Data).url);
    }

    [Fact]
    public void PickedPictureOpensForAnotherMemberAtItsOwnAddress()
    {
        KodLogin();
        var m = mStaticThings.I;
        (m.nowRoomMediaEnabled, m.WsAvatarIsReady, m.isAdmin, m.mAvatarID) = (true, true, true, "1001");
        Host<WsMediaController>();
        var opened = Catch(VrDispMessageType.VRDISP_OPEN_PICTURE.ToString());
        MessageDispatcher.SendMessage(null, "selectFile", new KodFile { path = "/Docs/site.jpg", ext = "jpg", name = "site.jpg" });
        // Changed after sending, so the room's echo of the pick is handled as if by another
        // member; both opens use the same address.
        m.mAvatarID = "1002"; // another member takes the room's echo
        Engine.Step(); Engine.Step();
        var url = Server.Url + "/kodfile/data/User/alice/home/Docs/site.jpg";
        Assert.Equal(new[] { url, url }, opened.Select(o => ((WsMediaFile)o.Data).url)); // here, then there
    }

    [Fact]
    public void HostKodPdfOpenIsSwitchedOff()
    {
        var pdf = new VRSDKPDFKODController();
        // Handing the host a PDF to open must open nothing.
        pdf.KODGetOnePDF(new Message { Data = new WsMediaFile() });
        Assert.Empty(pdf.opened);
    }

    static TakePhoto PhotoReady(string kind = "1")
    {
        // Kind "1" is the drive the photo upload goes to; the cameras start off so a capture has
        // to switch them itself.
        GameManager.Instance.userLoginController.nowfilekind = kind;
        GameManager.Instance.userLoginController.KODENALBED = true;
        var p = Host<TakePhoto>();
        p.photobutton = new GameObject("photo");
        p.ThirdCamera = new GameObject("third").AddComponent<Camera>();
        p.ThirdCamera.enabled = false;
        GameManager.Instance.pcScreenCameraControler.RendertextureCamera.enabled = false;
        p.rttex = new RenderTexture(64, 32, 24);
        p.SetPhotoEnable(true);
        return p;
    }

    [Fact]
    public void PhotoButtonFollowsTheEnableAndAdminOrders()
    {
        var p = PhotoReady();
        p.SetPhotoEnable(false);
        Assert.False(p.photobutton.activeSelf);
        GameManager.Instance.userLoginController.KODENALBED = false;
        p.SetPhotoEnable(true);
        Assert.False(p.photobutton.activeSelf);
        p.AdminSetOtherPhotoEnable(true);
        p.AdminSetOtherPhotoEnable(false);
        // Each admin order is committed once, with the flags true and false.
        Assert.Equal(new[] { (VROrderName.TakePhotoUnableStateChange_True, true, false), (VROrderName.TakePhotoUnableStateChange_False, true, false) },
            GameManager.Instance.orderController.committed);
    }

    [Theory]
    [InlineData(false, true, "[Info Yellow] VRTakePhoeoController_0")]
    [InlineData(true, false, "[Info Yellow] VRTakePhoeoController_1")]
    [InlineData(true, true, "[Info Red] VRTakePhoeoController_3")]
    public void CaptureGuardsShowWhyNot(bool kod, bool enabled, string toast)
    {
        var p = PhotoReady();
        p.SetPhotoEnable(enabled);
        GameManager.Instance.userLoginController.KODENALBED = kod;
        // Two captures: in the last case the first passes both guards, so the red toast can only
        // come from the second.
        p.Captrue();
        p.Captrue();
        Assert.True(Logged(toast));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void CapturedPhotoIsUploadedToTheDrive(bool thirdOn, bool screenCameraOn)
    {
        KodLogin();
        var sent = Catch(KodCloudVRLoginEvents.TakePhoto.ToString());
        var p = PhotoReady();
        p.ThirdCamera.enabled = thirdOn;
        GameManager.Instance.pcScreenCameraControler.RendertextureCamera.enabled = screenCameraOn;
        p.Captrue();
        Assert.True(Logged("[Info White] VRTakePhoeoController_2"));
        Assert.True(Engine.RunUntil(() => Logged("[Info Green] VRTakePhoeoController_4"), 20));
        // The third camera renders when it or the screen camera is on, else the photo camera;
        // either renders once and gives its target texture back.
        var cam = thirdOn || screenCameraOn ? p.ThirdCamera : mStaticThings.I.Photocamera;
        // The photo camera ends off and the third camera returns to how it was.
        Assert.Equal((1, null, false, thirdOn), (cam.rendered, cam.targetTexture, mStaticThings.I.Photocamera.enabled, p.ThirdCamera.enabled));
        var photo = (KodCloudVRFileParames)sent.Single().Data;
        // The photo is stored under /VRPhoto/ as a base64 JPEG at the render texture's 64x32.
        var stored = Server.State["kod"]["files"].AsArray().Single(f => (string)f["path"] == "/VRPhoto/" + photo.filename);
        var tex = new Texture2D(2, 2);
        Assert.True(tex.LoadImage(System.Convert.FromBase64String((string)stored["data"])));
        Assert.Equal((64, 32, "image/jpeg", "alice"), (tex.width, tex.height, photo.ext, (string)stored["owner"]));
    }

    [Fact]
    public void PhotoFolderListsTheUploadedPhoto()
    {
        KodLogin();
        var lists = Catch("perviewFiles");
        Host<LoadFileControll>();
        PhotoReady().Captrue();
        Assert.True(Engine.RunUntil(() => Logged("[Info Green] VRTakePhoeoController_4"), 20));
        MessageDispatcher.SendMessage(null, "selectFile", new KodFolder { path = "/VRPhoto/" });
        Engine.Step();
        Assert.Equal("/VRPhoto/" + Names(lists.Single()).Single(), (string)Server.State["kod"]["files"].AsArray().Last()["path"]);
    }

    [Theory]
    [InlineData(true, "[Info Yellow] VRTakePhoeoController_5")]
    [InlineData(false, "[Info Red] VRTakePhoeoController_6")]
    public void UploadRefusedOrOfflineIsShown(bool online, string toast)
    {
        KodLogin();
        // A stale token gets the upload refused: online shows the yellow toast, offline the red
        // one.
        KodFileService.token = "stale";
        KodExplorerVRController.I.isKODonline = online;
        PhotoReady().Captrue();
        Assert.True(Engine.RunUntil(() => Logged(toast), 20));
    }

    [Fact]
    public void PhotoForAnotherDriveKindDoesNotBlockTheNext()
    {
        // A photo for another drive kind still lets the next capture start: two starts, no busy
        // refusal.
        var p = PhotoReady("2");
        p.Captrue();
        Engine.Run(0.1f);
        p.Captrue();
        Assert.False(Logged("VRTakePhoeoController_3"));
        Assert.Equal(2, Engine.Log.Count(l => l.Contains("VRTakePhoeoController_2")));
    }

    static AudioSource Voice(out VoiceRecodingController v)
    {
        mStaticThings.I.voiceserver = Server.Url;
        mStaticThings.apikey = "key1";
        // The audio source goes on the first target before the controller wakes and looks it up.
        v = Host<VoiceRecodingController>(m => m.ExtralDatas[0].Target.gameObject.AddComponent<AudioSource>());
        Engine.Step();
        return ED<AudioSource>(v, 0);
    }

    [Fact]
    public void RecognisedSpeechIsAnsweredAloud()
    {
        var audio = Voice(out _);
        MessageDispatcher.SendMessage(null, VoiceDispMessageType.VoiceResult.ToString(), new AudioRecodingResult { result = "hello" });
        Assert.True(Engine.RunUntil(() => audio.isPlaying, 10));
        // One hundred samples a character at 16 kHz mono: the 26-character answer gives 2600
        // samples; the session is the apikey.
        Assert.Equal((100 * "Hello, how can I help you?".Length, 16000, 1), (audio.clip.samples, audio.clip.frequency, audio.clip.channels));
        Assert.Contains(Server.Requests, r => r.StartsWith("/audio?text=Hello") && r.EndsWith("&session=key1&type=101010"));
    }

    [Fact]
    public void GetvoiceSpeaksTheText()
    {
        var audio = Voice(out var v);
        v.getvoice("abc");
        Assert.True(Engine.RunUntil(() => audio.isPlaying, 10));
        // "abc" gives 3 x 100 = 300 samples, with a peak between 0.2 and 0.25.
        Assert.Equal(300, audio.clip.samples);
        Assert.InRange(audio.clip.data.Max(), 0.2f, 0.25f);
    }

    [Fact] // mended: a destroyed controller stops answering; the one made anew answers once
    public void DestroyedVoiceControllerNoLongerAnswers()
    {
        Voice(out var old);
        Object.Destroy(old.BaseMono.gameObject);
        Voice(out _);
        MessageDispatcher.SendMessage(null, VoiceDispMessageType.VoiceResult.ToString(), new AudioRecodingResult { result = "hello" });
        Engine.Run(0.5f);
        // Only the controller made anew sends the text, so exactly one textprocess request is
        // made.
        Assert.Single(Server.Requests, r => r.StartsWith("/audio/textprocess"));
    }

    /// <summary>Runs frames (the answer is handed over on the main thread) until the condition holds.</summary>
    static bool Until(System.Func<bool> done) => SpinWait.SpinUntil(() => { Engine.Step(); return done(); }, 10000);

    static ConcurrentQueue<IMessage> Stream(out ConcurrentQueue<IMessage> chunks)
    {
        mStaticThings.I.chatserver = Server.Url;
        Host<StreamWebRequest>();
        Engine.Step();
        // Listeners are added after the host has woken, so they catch only this test's request.
        chunks = Catch(StreamWebRequest.SteamWebRequestStreamData);
        return Catch(StreamWebRequest.StreamWebRequestResult);
    }

    [Fact]
    public void ChatAnswerArrivesInChunksThenWhole()
    {
        var result = Stream(out var chunks);
        MessageDispatcher.SendMessageData(StreamWebRequest.StartChatStreamRequest, "hi");
        Assert.True(Until(() => result.Count > 0));
        var text = (string)result.Single().Data;
        Assert.StartsWith("Answer to hi: word1 ", text);
        Assert.EndsWith(" word200", text);
        Assert.Equal(text, string.Concat(chunks.Select(c => (string)c.Data)));
        // Each chunk is sent with the request URL as its sender.
        Assert.All(chunks, c => Assert.EndsWith("/ai/chat/stream", (string)c.Sender));
        Assert.Contains(Server.Requests, r => r == "/space/00000000-0000-0000-0000-000000000000/ai/chat/stream");
    }

    [Fact]
    public void StreamRequestGetsAnyUrl()
    {
        var result = Stream(out _);
        var url = Server.Url + "/v1/textprocess?text=hello";
        MessageDispatcher.SendMessageData(StreamWebRequest.StartStreamWebRequest, new StreamWebRequest.StreamRequestParam { url = url, type = "GET", body = "" });
        Assert.True(Until(() => result.Count > 0));
        // The result's sender is the URL asked for and its data the whole body.
        Assert.Equal((url, "{\"ResponseText\":\"Hello, how can I help you?\"}"), ((string)result.Single().Sender, (string)result.Single().Data));
    }

    [Fact] // mended: a server that honours the advertised gzip
    public void CompressedStreamAnswerIsReadAsText()
    {
        var result = Stream(out _);
        // Set after hosting, so only this request's answer comes gzipped.
        Server.State["gzip"] = true;
        MessageDispatcher.SendMessageData(StreamWebRequest.StartChatStreamRequest, "hi");
        Assert.True(Until(() => result.Count > 0));
        Assert.StartsWith("Answer to hi: word1 ", (string)result.Single().Data);
    }

    [Fact] // mended: an error status still ends the request, and says so
    public void FailedStreamRequestStillEnds()
    {
        var result = Stream(out _);
        var url = Server.Url + "/v1/nosuch";
        MessageDispatcher.SendMessageData(StreamWebRequest.StartStreamWebRequest, new StreamWebRequest.StreamRequestParam { url = url, type = "GET", body = "" });
        Assert.True(Until(() => result.Count > 0));
        // A failed request still sends a result, with empty data, and logs the URL.
        Assert.Equal((url, ""), ((string)result.Single().Sender, (string)result.Single().Data));
        Assert.True(Logged("[Error] StreamWebRequest error url = " + url));
    }

    [Fact] // mended: chunks and results reach their listeners on the main thread
    public void StreamMessagesArriveOnTheMainThread()
    {
        var result = Stream(out _);
        var threads = new ConcurrentQueue<int>();
        MessageDispatcher.AddListener(StreamWebRequest.SteamWebRequestStreamData, m => threads.Enqueue(System.Environment.CurrentManagedThreadId));
        MessageDispatcher.AddListener(StreamWebRequest.StreamWebRequestResult, m => threads.Enqueue(System.Environment.CurrentManagedThreadId));
        MessageDispatcher.SendMessageData(StreamWebRequest.StartChatStreamRequest, "hi");
        Assert.True(Until(() => result.Count > 0));
        // Every chunk and result listener runs on the test's thread, the one that steps the
        // engine.
        Assert.All(threads, t => Assert.Equal(System.Environment.CurrentManagedThreadId, t));
    }

    [Fact] // mended: a second chat asked before the first is answered; both answers come whole
    public void TwoChatsAtOnceEachGetTheirAnswer()
    {
        var result = Stream(out _);
        MessageDispatcher.SendMessageData(StreamWebRequest.StartChatStreamRequest, "hi");
        MessageDispatcher.SendMessageData(StreamWebRequest.StartChatStreamRequest, "ho");
        Assert.True(Until(() => result.Count == 2));
        // "Answer to " is ten characters, so characters 10 and 11 are the question; sorted because
        // the two may finish in either order.
        Assert.Equal(new[] { "hi", "ho" }, result.Select(m => ((string)m.Data).Substring(10, 2)).OrderBy(x => x));
        Assert.All(result, m => Assert.EndsWith(" word200", (string)m.Data));
    }
}
