/*
 * Tests SceneLoadingController's boot, the helloclass SN auto-login, loading-scene display and
 * scene-bundle downloads against the fake Server. The constructor seeds a token, avatar 1001 in
 * room r1 and the SN API server. It records every 709 scene hand-off in loads and collects
 * SCENEDATAINFO and loading-mask messages in sent. Boot sets the app name, hosts the controller
 * and steps once. Sn additionally waits until one 709 arrives, so each SN test works on a
 * controller that has already handed over its scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using com.ootii.Messages;
using HotFix_Project;
using LitJson;
using Main_UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The boot and loading-scene controller: start scene, the helloclass SN auto-login, loading scenes and scene bundles.</summary>
public class SceneLoadingTests : HostTest
{
    readonly List<IMessage> sent = new List<IMessage>();
    readonly Recorder loads;

    public SceneLoadingTests()
    {
        Server.State["users"][0]["apitoken"] = mStaticThings.apitoken = "tok";
        (mStaticThings.I.mAvatarID, mStaticThings.I.nowRoomID, mStaticThings.I.snApiServer) = ("1001", "r1", Server.Url);
        // With no room item the room has no loading scene of its own, unless a test sets one.
        mStaticData.RoomButtonItem = null;
        loads = Recorder.Listen(709);
        // Starting from false lets tests see the controller turn it on.
        GameDataManager.LoadAssetsData.LoadFromeSDK = false;
        foreach (var type in new[] { WsMessageType.SCENEDATAINFO.ToString(), VrDispMessageType.UI_Loadingmask_LoadAsset.ToString(), VrDispMessageType.UI_Loadingmask_Hiding.ToString() })
            MessageDispatcher.AddListener(type, sent.Add);
    }

    static GameManager GM => GameManager.Instance;
    /// <summary>
    /// Runs the engine until the condition holds and fails the test if RunUntil gives up.
    /// </summary>
    static void Wait(System.Func<bool> done) => Assert.True(Engine.RunUntil(done, 300));
    static void Send(VrDispMessageType type, object data = null, object sender = null) => MessageDispatcher.SendMessage(sender, type.ToString(), data, 0);
    static GameObject Mask(HFGenerateBase s) => s.BaseMono.ExtralDatas[0].Target.gameObject;
    /// <summary>
    /// Filters the collected messages by type name, since both enum kinds are sent as strings.
    /// </summary>
    IEnumerable<IMessage> Sent(object type) => sent.Where(m => m.Type == type.ToString());

    static SceneLoadingController Boot(string app = "VRMeeting")
    {
        // The app name selects the flow: helloclass runs the SN login, and other names boot
        // directly.
        VRSetVersionController.I.appnameset = app;
        var c = Host<SceneLoadingController>();
        Engine.Step();
        return c;
    }

    /// <summary>Boots as the helloclass app on the Vive with the seeded device SN42, until the SN scene is handed to the loader.</summary>
    SceneLoadingController Sn()
    {
        mStaticThings.I.DeviceSNnumber = "SN42";
        var c = Boot("helloclass");
        Wait(() => loads.Got.Count == 1);
        return c;
    }

    [Theory]
    [InlineData("VRMeeting", 1)]
    [InlineData("vallery", 0)]
    public void Boot_LoadsTheStartScene(string app, int loaded)
    {
        // VRMeeting loads the start scene once, enables the UI once and clears the preference.
        // vallery does neither and keeps sceneload. The update check runs once in both cases.
        PlayerPrefs.SetString("DefaultLoadStartScene", "sceneload");
        Boot(app);
        Assert.True(mStaticThings.I.IsUpdateDone);
        Assert.Equal(1, ChckAppUpdateController.I.checks);
        Assert.Equal(loaded, GM.sceneLoader.startScenes);
        Assert.Equal(loaded, GUIManager.Instance.uiEnables);
        Assert.Equal(loaded == 1 ? "" : "sceneload", PlayerPrefs.GetString("DefaultLoadStartScene"));
    }

    [Theory] // [HW] layer 0 (avatars) and 5 (UI) of every camera
    [InlineData(false, true, ~(1 | 1 << 5))]
    [InlineData(false, false, ~1)]
    [InlineData(true, false, -1)]
    public void LoadingMask_HidesAndRestoresCameraLayers(bool avatarsVisible, bool hideUI, int mask)
    {
        Boot();
        mStaticThings.I.IsAvatarVisibleOnLoading = avatarsVisible;
        GM.sceneLoader.isSceneLoading = true;
        var cameras = new[] { mStaticThings.I.Maincamera.GetComponent<Camera>(), mStaticThings.I.PCCamra.GetComponent<Camera>(), mStaticThings.I.VRCameras[0] };
        // The hide-UI flag travels as the message sender.
        Send(VrDispMessageType.UI_Loadingmask_Hiding, sender: hideUI);
        Assert.All(cameras, c => Assert.Equal(mask, c.cullingMask));
        // Showing restores every layer on each camera and ends isSceneLoading.
        Send(VrDispMessageType.UI_Loadingmask_Showing);
        Assert.All(cameras, c => Assert.Equal(-1, c.cullingMask));
        Assert.False(GM.sceneLoader.isSceneLoading);
    }

    [Fact]
    public void SnLogin_DownloadsTheDeviceSceneAndHandsItToTheLoader()
    {
        Sn();
        Assert.Contains("/v1/bundle?name=/wclass.scene", Server.Requests); // the platform letter replaces the first of the file name
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        // The phone and password returned by the SN service are handed to the login controller,
        // and no start scene is loaded.
        Assert.Equal(("13800000001", "123456"), (GM.userLoginController.now_phone, GM.userLoginController.now_pass));
        Assert.Equal(Server.Url + "/wait.png", mStaticThings.I.nowSceneLoadIcon);
        Assert.True(mStaticThings.I.IsSelfJoinScene);
        Assert.Equal(0, GM.sceneLoader.startScenes);
    }

    [Theory]
    [InlineData("SN00")]
    [InlineData("")]
    public void SnLogin_UnknownDevice_LoadsTheStartScene(string sn)
    {
        // An unknown SN and an empty SN both fall back to the start scene without any hand-off.
        mStaticThings.I.DeviceSNnumber = sn;
        Boot("helloclass");
        Wait(() => GM.sceneLoader.startScenes == 1);
        Assert.Empty(loads.Got);
    }

    [Fact] // mended: the SN service answers with an error status (a page, not JSON)
    public void SnLogin_ServerError_LoadsTheStartScene()
    {
        (mStaticThings.I.DeviceSNnumber, mStaticThings.I.snApiServer) = ("SN42", Server.Url + "/missing?");
        Boot("helloclass");
        Wait(() => GM.sceneLoader.startScenes == 1);
        Assert.Empty(loads.Got);
    }

    [Fact]
    public void SnFadeEnd_ShowsTheUIAndSendsTheSceneOnce()
    {
        Sn();
        Send(VrDispMessageType.UI_FadeEnd);
        Send(VrDispMessageType.UI_FadeEnd);
        // Two fade ends send the scene once, carrying md5 m1 and the bundle URL. The preference is
        // restored and the UI is enabled a second time.
        var kod = Assert.Single(Sent(WsMessageType.SCENEDATAINFO)).Data as WsMediaFile;
        Assert.Equal(("m1", Server.Url + "/v1/bundle?name=/wclass.scene"), (kod.fileMd5, kod.url));
        Assert.Equal("sceneload", PlayerPrefs.GetString("DefaultLoadStartScene"));
        Assert.Equal(2, GUIManager.Instance.uiEnables);
    }

    [Fact]
    public void SnLoadingShown_LogsInOnce()
    {
        Sn();
        Send(VrDispMessageType.UI_Loadingmask_Showing);
        Send(VrDispMessageType.UI_Loadingmask_Showing);
        // Two Showing messages log in only once, with false.
        Assert.Equal(new[] { false }, GM.userLoginController.logins);
    }

    [Fact]
    public void SnJoined_SetsTheUserAndJoinsTheDeviceRoom()
    {
        Sn();
        // msex is set to 1 so that the expected 0 proves the SN user record overwrote it. The
        // start aid is stored under a key built from avatar 1001.
        mStaticThings.I.msex = 1;
        Send(VrDispMessageType.NET_Socket_LoginSucc);
        Assert.Equal(("Desk 42", "a2", "a2", 0), (mStaticThings.I.mNickName, mStaticThings.I.aid, mStaticThings.I.startaid, mStaticThings.I.msex));
        Assert.Equal("a2", PlayerPrefs.GetString("UserStartAid1001"));
        Assert.Equal(new[] { "r1,gme-r1" }, GM.userLoginController.channelsAsked);
    }

    [Fact]
    public void SnTeacherOrder_CommittedOnceWhenOwnAvatarIsListed()
    {
        Sn();
        var frames = new WsAvatarFrameList { alist = { new WsAvatarFrame { id = "2002" } } };
        // Frames sent before the fade end are ignored. After it, frames that do not list avatar
        // 1001 commit nothing, and once 1001 is listed T-OPEN is committed only once despite two
        // sends.
        Send(VrDispMessageType.NET_Socket_AvatarFrames, frames); // before the scene was sent: ignored
        Send(VrDispMessageType.UI_FadeEnd);
        Send(VrDispMessageType.NET_Socket_AvatarFrames, frames);
        Assert.Empty(GM.orderController.committedOrders);
        frames.alist.Add(new WsAvatarFrame { id = "1001" });
        Send(VrDispMessageType.NET_Socket_AvatarFrames, frames);
        Send(VrDispMessageType.NET_Socket_AvatarFrames, frames);
        Assert.Equal(new[] { "T-OPEN" }, GM.orderController.committedOrders);
    }

    [Theory]
    [InlineData("m0", 2)]
    [InlineData("m1", 1)]
    public void SnSceneInfo_ReloadsAChangedSceneAndSendsIt(string nowMd5, int loaded)
    {
        Sn();
        // An md5 of m0 differs from the SN scene's m1, so the scene is handed over again: two
        // loads and LoadFromeSDK set. A matching m1 reloads nothing. SCENEDATAINFO and the GME
        // reinit happen once either way.
        mStaticThings.I.mScene.iskod = true;
        mStaticThings.I.mScene.kod = new WsMediaFile { fileMd5 = nowMd5 };
        Send(VrDispMessageType.NET_Snapi_loadingSceneInfo);
        Assert.Equal(loaded, loads.Got.Count);
        Assert.Equal(loaded == 2, GameDataManager.LoadAssetsData.LoadFromeSDK);
        Assert.Equal("m1", (Assert.Single(Sent(WsMessageType.SCENEDATAINFO)).Data as WsMediaFile).fileMd5);
        Assert.Equal(1, GME.I.reinits);
    }

    [Fact]
    public void SnLoginFailed_TurnsTheUIBackOn()
    {
        Boot();
        Send(VrDispMessageType.NET_Socket_LoginFailed);
        // Boot already enabled the UI once, and the failed login adds the second enable.
        Assert.Equal(2, GUIManager.Instance.uiEnables);
    }

    [Theory]
    [InlineData("psn", true)]
    [InlineData("home", false)]
    public void HeadMenu_ShowsTheDeviceSN(string item, bool shown)
    {
        mStaticThings.I.DeviceSNnumber = "SN42";
        Boot();
        // Only the psn item logs the device SN.
        Send(VrDispMessageType.HeadMenuClick, item);
        Assert.Equal(shown, Logged("[Info Normal] SN  :  SN42"));
    }

    /// <summary>Scene s1's record as the scene list holds it, its file URLs on this server.</summary>
    static JsonData SceneRecord(string id = "s1")
    {
        // A deep clone keeps the server's own record unchanged. The loading-icon, kind and key
        // fields are blanked, and each @ in the URLs becomes the server host.
        var s = Server.State["scenes"].AsArray().First(x => (string)x["vr_scenes_id"] == id).DeepClone().AsObject();
        (s["vr_scenes_loadicon"], s["vr_scenes_ckind"], s["vr_scenes_crypt"]) = ("", "0", "");
        s["vr_scenes_urls"] = ((string)s["vr_scenes_urls"]).Replace("@", Server.Host);
        return JsonMapper.ToObject(s.ToJsonString());
    }

    /// <summary>Adds loading scene L1 (bundle wloading.scene, kind and key given) and links it to room r1.</summary>
    static void LoadingScene(int ckind = 0, string crypt = "")
    {
        Server.State["scenes"].AsArray().Add(new JsonObject
        {
            ["vr_scenes_id"] = "L1", ["vr_scenes_name"] = "Cinema", ["vr_scenes_ckind"] = ckind.ToString(), ["vr_scenes_crypt"] = crypt,
            ["vr_scenes_urls"] = "[{\"type\":\"windows\",\"version\":\"L1v" + ckind + "\",\"fileUrl\":\"http://@/v1/bundle?name=/wloading.scene\"}]",
        });
        Server.State["rooms"][0]["loading_scenes_id"] = "L1";
    }

    [Theory]
    [InlineData(false, "Loading")] // the room has no loading scene of its own: the app's default one
    [InlineData(true, "Cinema")]   // the room's own loading scene, from its bundle
    public void LoadVRBundleScene_ShowsTheRoomsLoadingScene(bool ownLoading, string shown)
    {
        if (ownLoading) LoadingScene();
        var c = Boot();
        Send(VrDispMessageType.CustomSN_OnLoadVRBundleScenes, SceneRecord(), false);
        Wait(() => GM.sceneAssetManager.loaded.scene != null);
        Engine.Run(1f);
        Assert.Equal(shown, SceneManager.GetActiveScene().name);
        // Without the room's own loading scene, the default flag is set and Loading stays active.
        // Either way the mask ends hidden.
        Assert.Equal(!ownLoading, mStaticThings.I.UseDefaultLoadingScene);
        Assert.False(Mask(c).activeSelf);
    }

    [Fact] // mended: the room's loading scene can't be fetched → the default one, and the scene still loads
    public void LoadVRBundleScene_LoadingSceneUnreachable_UsesTheDefault()
    {
        mStaticData.RoomButtonItem = new RoomButtonItem { roomInfo = new UI_RoomInfo { loading_scenes_id = "L1" } };
        var c = Boot();
        // The server URL is set to an address nothing answers on, so fetching L1 fails and the
        // default Loading scene is used while the scene itself still loads.
        mStaticThings.I.now_ServerURL = "127.0.0.1:1";
        Send(VrDispMessageType.CustomSN_OnLoadVRBundleScenes, SceneRecord(), false);
        Wait(() => GM.sceneAssetManager.loaded.scene != null);
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        Assert.False(Mask(c).activeSelf);
    }

    [Theory]
    [InlineData("i", "Load Scene Type  ios Faild")] // no build for this platform
    [InlineData("w", null)]                          // the scene is already the room's
    public void LoadVRBundleScene_SkipsWhatItCannotOrNeedNotLoad(string prefix, string toast)
    {
        (mStaticThings.I.now_ScenePrefix, mStaticThings.I.mScene.scene, mStaticThings.I.mScene.version) = (prefix, "s1", "3");
        Boot();
        Send(VrDispMessageType.CustomSN_OnLoadVRBundleScenes, SceneRecord(), false);
        Engine.Run(1f);
        Assert.Equal(toast != null, Logged("[Info Error] " + toast));
        Assert.Empty(Sent(VrDispMessageType.UI_Loadingmask_LoadAsset));
        Assert.Null(GM.sceneAssetManager.loaded.scene);
    }

    [Theory] // [HW] the loading scene's bundle, plain, at an offset, AES-encrypted or stream-encrypted
    [InlineData(0, "")]
    [InlineData(1, "5")]
    [InlineData(2, "0123456789abcdef0123456789abcdef")]
    [InlineData(3, "77")]
    public void CustomLoadingScene_LoadsTheBundleByItsKind(int ckind, string crypt)
    {
        LoadingScene(ckind, crypt);
        // Each kind's bytes are written straight into the cache: kind 1 after 21 zero bytes, kind
        // 2 with AES in ECB mode and PKCS7 padding using the crypt string's UTF-8 bytes as key,
        // and kind 3 through EncryptionStream. Kind 0 writes nothing and is downloaded.
        var plain = Encoding.UTF8.GetBytes("scenes:\nAssets/Scenes/Cinema.unity");
        var file = Path.Combine(Directory.CreateDirectory(MELTAVIA.Caches.LocalFileCache.CacheFolder).FullName, VRUtils.GetMD5("L1v" + ckind));
        if (ckind == 1) File.WriteAllBytes(file, new byte[21].Concat(plain).ToArray());
        if (ckind == 2) { using var aes = Aes.Create(); aes.Key = Encoding.UTF8.GetBytes(crypt); File.WriteAllBytes(file, aes.EncryptEcb(plain, PaddingMode.PKCS7)); }
        if (ckind == 3) using (var s = new EncryptionStream(file, FileMode.Create, FileAccess.Write, 77 + StreamEncryption.shift)) s.Write(plain, 0, plain.Length);
        mStaticData.RoomButtonItem = new RoomButtonItem { roomInfo = new UI_RoomInfo { loading_scenes_id = "L1" } };
        var c = Boot();
        Send(VrDispMessageType.CustomSN_OnLoadVRBundleScenes, SceneRecord(), true);
        Wait(() => SceneManager.GetActiveScene().name == "Cinema");
        // The mask is up once Cinema is active and is gone 0.6 seconds later.
        Assert.True(Mask(c).activeSelf);
        Engine.Run(0.6f);
        Assert.False(Mask(c).activeSelf);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)] // only brought up to date: no load, a note
    public void DownloadSceneBundle_LoadsItOrNotesTheUpdate(bool update)
    {
        var progress = new List<WsProgressInfo>();
        MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_LoadAssetingCallBack.ToString(), m => progress.Add(m.Data as WsProgressInfo));
        Boot();
        Send(VrDispMessageType.CustomSN_OnLoadVRBundleScenes, SceneRecord(), update);
        Wait(() => Sent(VrDispMessageType.UI_Loadingmask_LoadAsset).Any() && progress.Any());
        Engine.Run(0.5f);
        // The load mask is raised once, with the scene file URL for s3 as its sender.
        Assert.Equal(Server.Url + "/v1/scenefile?id=s3", Assert.Single(Sent(VrDispMessageType.UI_Loadingmask_LoadAsset)).Sender);
        // A plain download reports progress 0.4 and loads the file. An update reports 1, logs
        // message 6 and loads nothing.
        Assert.Equal(update ? 1f : 0.4f, Assert.Single(progress).progress);
        Assert.Equal(update, Logged("[Info Normal] VRLoadAssetsController_6"));
        var loaded = GM.sceneAssetManager.loaded.scene;
        Assert.Equal(update ? null : "Garden scene v1", loaded == null ? null : File.ReadAllText(loaded.localpath));
    }

    [Fact] // mended: the scene bundle can't be downloaded: said so, and back to the start scene
    public void DownloadSceneBundle_Failed_SaysSoAndLoadsTheStartScene()
    {
        Boot();
        var record = SceneRecord();
        // Pointing the record at a missing id makes the download fail.
        record["vr_scenes_urls"] = record["vr_scenes_urls"].ToString().Replace("id=s3", "id=none");
        Send(VrDispMessageType.CustomSN_OnLoadVRBundleScenes, record, false);
        // Boot loaded the start scene once, so reaching 2 shows the failure fell back to it again,
        // after logging message 15.
        Wait(() => GM.sceneLoader.startScenes == 2);
        Assert.True(Logged("[Info LightPink] VRLoadAssetsController_15"));
        Assert.Null(GM.sceneAssetManager.loaded.scene);
    }

    [Fact]
    public void OnDestroy_HidesTheLoadingMask()
    {
        var c = Boot();
        // The mask is turned on so that destroying the controller is what hides it.
        Mask(c).SetActive(true);
        Object.Destroy(c.BaseMono.gameObject);
        Engine.Step();
        Assert.False(Mask(c).activeSelf);
    }
}
