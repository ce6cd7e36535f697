/*
 * Exercises the admin scene list (LoadAssets) and the scene-loading message handlers against a
 * fake Server, LocalCacheDB and the cache folder, with sceneAssetManager recording every load it
 * was asked for. List() sets up an admin user with a token, a page size of two, two scene buttons
 * and six page buttons, then steps once. Tests then send MsgEnum_LoadAsset ids through OneParamMsg
 * or dispatcher messages and step the engine so downloads and callbacks can finish. Results are
 * read from each button's VRRemoteSceneButtonMark, the database rows, the files on disk, and the
 * request paths the server saw.
 */
using System.IO;
using System.Linq;
using com.ootii.Messages;
using FrameWork;
using Main_UI;
using MELTAVIA.Caches;
using MELTAVIA.KodFileSystem;
using UnityEngine;
using Xunit;

public class SceneListTests : FilesTest
{
    /// <summary>
    /// sceneAssetManager collects the requested and loaded tuples that most tests compare against.
    /// </summary>
    static SceneAssetManager Scenes => GameManager.Instance.sceneAssetManager;

    /// <summary>The scene list of an admin: two scene buttons a page, six page buttons.</summary>
    static LoadAssets List()
    {
        mStaticThings.I.isAdmin = true;
        mStaticThings.I.mAvatarID = "1001";
        // The same token goes into the server's first user and into mStaticThings.apitoken so that
        // both sides agree.
        Server.State["users"][0]["apitoken"] = mStaticThings.apitoken = "tok";
        GameDataManager.LoadAssetsData.pagecountnum = 2;
        var p = Host<LoadAssets>(m =>
        {
            // The buttons are created in the Host setup callback, giving slot 0 the two scene
            // buttons and slot 5 the six page buttons.
            for (int i = 0; i < 2; i++) Child(m.ExtralDatas[0].Target, "scene" + i);
            for (int i = 0; i < 6; i++) Child(m.ExtralDatas[5].Target, "page" + i);
        });
        Engine.Step();
        return p;
    }

    /// <summary>
    /// The enum value becomes the message's int id, so these ids must stay in step with the
    /// handler's switch on them.
    /// </summary>
    static void Send(MsgEnum_LoadAsset id, object data = null) => OneParamMsg.AutoAllocate((int)id, data);
    static Transform Child(LoadAssets p, int ed, int i) => p.BaseMono.ExtralDatas[ed].Target.GetChild(i);
    static VRRemoteSceneButtonMark Mark(LoadAssets p, int i) => Child(p, 0, i).GetComponent<VRRemoteSceneButtonMark>();
    /// <summary>
    /// Reports the first visible button in the order download, update, in, or "-" when none is
    /// shown. A mark showing two buttons would report the earlier one.
    /// </summary>
    static string State(VRRemoteSceneButtonMark m) =>
        m.BT_Download.gameObject.activeSelf ? "download" : m.BT_Update.gameObject.activeSelf ? "update" : m.BT_In.gameObject.activeSelf ? "in" : "-";
    static string CachedFile(string text)
    {
        // A GUID file name means each call makes a new file. The cache folder is created if it is
        // missing.
        var f = Path.Combine(Directory.CreateDirectory(LocalFileCache.CacheFolder).FullName, System.Guid.NewGuid() + ".scene");
        File.WriteAllText(f, text);
        return f;
    }

    [Fact]
    public void ClearButtonsSendTheirOrders()
    {
        var p = List();
        // Between them, the three clicks commit ClearScene and then ClearObject, each with two
        // true flags, and clear drawn lines once.
        Click(p, 2); Click(p, 3); Click(p, 4);
        Assert.Equal(new[] { (VROrderName.ClearScene, true, true), (VROrderName.ClearObject, true, true) }, GameManager.Instance.orderController.committed);
        Assert.Equal(1, GameManager.Instance.SelfDrawLineController.clears);
    }

    [Theory]
    [InlineData(null, true, "download")]
    [InlineData("2", true, "in")]
    [InlineData("1", true, "update")]
    [InlineData("2", false, "update")]
    public void SceneListShowsPagesAndCacheStates(string cachedVersion, bool fileThere, string state)
    {
        if (cachedVersion != null)
            LocalCacheDB.Insert(new WsRemoteScene { id = "s1", version = cachedVersion, localpath = fileThere ? CachedFile("x") : "/nowhere" });
        // One SoloLocalFilesCheck is expected for each scene shown on the page, which is two.
        var checks = Catch(VrDispMessageType.SoloLocalFilesCheck.ToString());
        var p = List();
        Send(MsgEnum_LoadAsset.LoadRemoteScenes);
        Engine.Step();
        // At two scenes a page the list fills two pages, so maxPageIndex is 2 and only page
        // buttons 0 and 1 are active.
        Assert.Equal(2, Child(p, 5, 0).parent.GetComponent<PageGrid>().maxPageIndex);
        Assert.Equal(new[] { true, true, false, false, false, false }, Enumerable.Range(0, 6).Select(i => Child(p, 5, i).gameObject.activeSelf));
        Assert.Equal((state, "download", "Hall", 2), (State(Mark(p, 0)), State(Mark(p, 1)), Mark(p, 0).SceneName.text, checks.Count));
        // The icon is rewritten with an image-resize query for 192 by 108.
        Assert.Equal("http://cdn.assets.example/s1.png?image_process=resize,fw_192,fh_108", Mark(p, 0).rscene.icon);
        // Turning to page 1 shows only s3, at version 3 and in state in. Button 1 is hidden
        // because that page has one scene, and nowRemoteScenes holds just s3.
        Child(p, 5, 1).GetComponent<UIPage>().action(1);
        Assert.Equal(("in", "3", false), (State(Mark(p, 0)), Mark(p, 0).rscene.version, Child(p, 0, 1).gameObject.activeSelf));
        Assert.Equal(new[] { "s3" }, GameDataManager.LoadAssetsData.nowRemoteScenes.Select(s => s.id));
    }

    [Fact]
    public void OnlyAdminsLoadTheSceneList()
    {
        List();
        // Admin is dropped after the list is built, so the reload request is refused and the
        // server sees no requests.
        mStaticThings.I.isAdmin = false;
        Send(MsgEnum_LoadAsset.LoadRemoteScenes);
        Engine.Step();
        Assert.Empty(Server.Requests);
    }

    [Fact]
    public void SceneDownloadsIntoTheCacheAndCanBeCancelled()
    {
        var p = List();
        Send(MsgEnum_LoadAsset.LoadRemoteScenes);
        Engine.Step();
        var remote = GameDataManager.LoadAssetsData.nowRemoteScenes;
        // The download writes the scene file and records its local path under s1 in LocalCacheDB.
        Send(MsgEnum_LoadAsset.DownloadorRefreshScene, remote[0]);
        Engine.Step();
        Assert.Equal("Hall scene v2", File.ReadAllText(LocalCacheDB.GetRemoteScene("s1").localpath));
        Send(MsgEnum_LoadAsset.DownloadorRefreshScene, remote[1]);
        // The cancel is sent before any step, so s2's download never completes and no row is
        // written.
        Send(MsgEnum_LoadAsset.CancelDownloadScene);
        Engine.Step();
        Assert.Null(LocalCacheDB.GetRemoteScene("s2"));
        // Reloading the list now shows s1 as in because it is cached.
        Send(MsgEnum_LoadAsset.LoadRemoteScenes);
        Engine.Step();
        Assert.Equal("in", State(Mark(p, 0)));
    }

    [Theory]
    [InlineData("", false, true)]
    [InlineData("s9", false, false)]
    [InlineData("", true, false)]
    public void EnteringASceneSwitchesTheRoomUnlessBusyOrLinked(string loading, bool linked, bool enters)
    {
        List();
        // An empty loadingSceneID means nothing is loading, while any id, such as s9, means busy.
        // A linked-scene check logs message 16 and also blocks the switch.
        Scenes.loadingSceneID = loading;
        GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = linked;
        mStaticThings.I.nowRoomLinkScene.scene = "s7";
        var switched = Catch(WsMessageType.COM303_SwitchScene.ToString());
        Send(MsgEnum_LoadAsset.LoadWsLocalScene, new WsRemoteScene { id = "s1", version = "2", name = "Hall", icon = "i" });
        // Entering sends COM303 for s1 with isupdate false and asks the manager for ("", "s1",
        // true, false).
        Assert.Equal(enters, switched.Any(m => ((WsSceneInfo)m.Data).scene == "s1" && !((WsSceneInfo)m.Data).isupdate));
        Assert.Equal(enters, Scenes.requested.Contains(("", "s1", true, false)));
        Assert.Equal(linked, Logged("[Info LightPink] VRLoadAssetsController_16"));
    }

    [Fact]
    public void UpdateAllSwitchesWithUpdate()
    {
        List();
        var switched = Catch(WsMessageType.COM303_SwitchScene.ToString());
        // Update-all switches with isupdate true, and the request's last flag becomes true.
        Send(MsgEnum_LoadAsset.UpdateAllScene, new WsRemoteScene { id = "s2", version = "1", name = "Lab" });
        Assert.True(((WsSceneInfo)switched.Single().Data).isupdate);
        Assert.Equal(("", "s2", true, true), Scenes.requested.Single());
    }

    [Theory]
    [InlineData(NetworkState.Recommended, true, false)]
    [InlineData(NetworkState.Recommended, false, true)]
    [InlineData(NetworkState.online, true, true)]
    public void RemoteSceneOrderLoadsUnlessLocked(NetworkState state, bool locked, bool loads)
    {
        List();
        VRPublishSettingController.I.PublishNetworkState = state;
        // Loading is blocked only by the lock together with Recommended; online loads anyway. When
        // a load happens, the preset LoadFromeSDK true is cleared.
        HotFix_Project.DllMain.LoadsceneLocked = locked;
        GameDataManager.LoadAssetsData.LoadFromeSDK = true;
        Send(MsgEnum_LoadAsset.Recieve_LoadRemoteScene, new WsSceneInfo { scene = "s2", isupdate = true });
        // LoadsceneLocked is static, so it is reset at once; otherwise later tests would inherit
        // the lock.
        HotFix_Project.DllMain.LoadsceneLocked = false;
        Assert.Equal(loads, Scenes.requested.Contains(("", "s2", true, true)));
        Assert.Equal(!loads, GameDataManager.LoadAssetsData.LoadFromeSDK);
    }

    [Fact]
    public void HostSceneMessagesReachTheSceneManager()
    {
        List();
        var rs = new WsRemoteScene { id = "s1" };
        var kod = new WsMediaFile();
        // A five-parameter message 709 reaches the manager's loaded tuple unchanged.
        FiveParamMsg.AutoAllocate(709, rs, true, kod, "key", 3);
        Assert.Equal((rs, true, kod, "key", 3), Scenes.loaded);
        Send(MsgEnum_LoadAsset.DownlaodKod数据包, new URLIDSceneInfo { server = "srv", id = "k1", isnowserver = false, update = true });
        MessageDispatcher.SendMessage(null, VrDispMessageType.DownloadURLIDScene.ToString(), new URLIDSceneInfo { server = "srv2", id = "k2", isnowserver = true });
        // Both the kod-package order and DownloadURLIDScene become requests. The second message
        // carries no update value and records false.
        Assert.Equal(new[] { ("srv", "k1", false, true), ("srv2", "k2", true, false) }, Scenes.requested);
        Assert.True(GameDataManager.LoadAssetsData.LoadFromeSDK && mStaticThings.I.IsSelfJoinScene);
    }

    [Theory]
    [InlineData("a_lab.scene", "scene", false, null, "lab scene")]
    [InlineData("w_hall.scene", "scene", false, null, "hall scene")]
    [InlineData("w@2@key.xscene", "xscene", false, null, "x scene")]
    [InlineData("a_lab.scene", "scene", true, "[Info Alert] VRLoadAssetsController_14", null)]
    [InlineData("notes.txt", "txt", false, "[Info Alert] VRLoadAssetsController_12", null)]
    [InlineData("w_gone.scene", "scene", false, "[Info LightPink] VRLoadAssetsController_15", null)]
    public void KodSceneFileIsDownloadedAndLoaded(string name, string ext, bool update, string toast, string content)
    {
        // Adds a server file whose @-separated name carries the kind and key. For the xscene row
        // the loaded crypt and ckind come out as ("key", 2).
        Server.State["kod"]["files"].AsArray().Add(new System.Text.Json.Nodes.JsonObject { ["owner"] = "alice", ["path"] = "/w@2@key.xscene", ["data"] = "eCBzY2VuZQ==" });
        KodLogin();
        List();
        // The loaded id is the file name with its first letter replaced by w, so a_lab.scene
        // becomes w_lab.scene.
        var file = new WsMediaFile { url = Server.Url + "/kodfile/data/User/alice/home/" + name, name = name, ext = ext, mtime = "7", size = "9", isupdate = update };
        MessageDispatcher.SendMessage(null, VrDispMessageType.KODGetOneScene.ToString(), file);
        Engine.Step();
        // Refusals log one message each and load nothing: 14 for an update request, 12 for a
        // non-scene extension, and 15 for a file the server lacks.
        if (toast != null) Assert.True(Logged(toast));
        // A null content means no scene reached the manager.
        Assert.Equal(content, Scenes.loaded.scene?.localpath == null ? null : File.ReadAllText(Scenes.loaded.scene.localpath));
        if (content == null) return;
        Assert.Equal(("w" + name.Substring(1), true, file), (Scenes.loaded.scene.id, Scenes.loaded.forceload, Scenes.loaded.kod));
        Assert.Equal(ext == "xscene" ? ("key", 2) : ("", 0), (Scenes.loaded.crypt, Scenes.loaded.ckind));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CacheFileIsDownloadedOnceAndIndexedUnderItsSign(bool urlSign)
    {
        List();
        var sign = urlSign ? Server.Url + "/v1/textprocess?text=hello" : "sig2";
        // A plain sign is sent twice to show that the second send reuses the first download. A URL
        // sign is sent once, and either way the server sees one request.
        for (int i = 0; i < (urlSign ? 1 : 2); i++)
        {
            MessageDispatcher.SendMessage(null, VrDispMessageType.SendCacheFile.ToString(), new LocalCacheFile { path = Server.Url + "/v1/scenefile?id=s2", sign = sign, isURLSign = urlSign });
            Engine.Run(0.1f);
        }
        Assert.Equal(1, Server.Requests.Count(r => r == "/v1/scenefile?id=s2"));
        // CachedFileDic maps the sign to the downloaded file's path.
        Assert.Equal("Lab scene v1", File.ReadAllText(VRLoadAssetsData.CachedFileDic[sign]));
    }

    [Theory]
    [InlineData("s1", true)]
    [InlineData("s9", false)]
    public void CacheChecksAnswerWhetherASignIsCached(string sign, bool cached)
    {
        List();
        // s1 exists both as a scene row and as an MD5-recorded cached file, so both checks answer
        // true for s1 and false for s9. Each answer uses the sign as Sender.
        LocalCacheDB.Insert(new WsRemoteScene { id = "s1", localpath = CachedFile("scene") });
        LocalFileCache.GetLocalPath(Server.Url + "/v1/scenefile?id=s1", "s1.scene", "s1", r => { }, null, true, recordMD5: true);
        Engine.Step();
        var scene = Catch(VrDispMessageType.CheckScene_Recieve.ToString());
        var file = Catch(VrDispMessageType.CheckFile_Recieve.ToString());
        MessageDispatcher.SendMessage(null, VrDispMessageType.SendCheckScene.ToString(), sign);
        MessageDispatcher.SendMessage(null, VrDispMessageType.SendCheckFile.ToString(), sign);
        Assert.Equal((sign, cached, sign, cached), ((string)scene.Single().Sender, (bool)scene.Single().Data, (string)file.Single().Sender, (bool)file.Single().Data));
    }

    [Theory]
    [InlineData(true, 0, true)]
    [InlineData(false, 0, false)]
    [InlineData(true, 1, false)]
    public void LocalPathSceneLoadsAndTheFirstAnnouncesIt(bool announce, int rank, bool announced)
    {
        List();
        // The avatar's rank comes from its place in sortedAvatarIDs. Only the first-ranked avatar,
        // and only when the message's sender flag is true, announces COM301 with the kod file.
        mStaticThings.I.sortedAvatarIDs.AddRange(rank == 0 ? new[] { "1001", "1002" } : new[] { "1002", "1001" });
        mStaticThings.I.nowRoomLinkScene.scene = "s7";
        var news = Catch(WsMessageType.COM301_LoadNewScene.ToString());
        var ws = new WsSceneInfo { id = "L1", name = "Local", scene = "/tmp/local.scene", version = "1", kod = new WsMediaFile(), ckind = 1 };
        MessageDispatcher.SendMessage(announce, VrDispMessageType.LoadLocalPathScene.ToString(), ws);
        Assert.Equal(("/tmp/local.scene", true, ws.kod, "", 1), (Scenes.loaded.scene.localpath, Scenes.loaded.forceload, Scenes.loaded.kod, Scenes.loaded.crypt, Scenes.loaded.ckind));
        // Loading a local path clears the room's linked scene, sets LoadFromeSDK and marks the
        // user as self-joined.
        Assert.Equal(("", true, true), (mStaticThings.I.nowRoomLinkScene.scene, GameDataManager.LoadAssetsData.LoadFromeSDK, mStaticThings.I.IsSelfJoinScene));
        Assert.Equal(announced ? new object[] { ws.kod } : new object[0], news.Select(m => m.Data));
    }

    [Fact]
    public void NewLocalSceneResetsTheListToItsFirstPage()
    {
        var p = List();
        Send(MsgEnum_LoadAsset.LoadRemoteScenes);
        Engine.Step();
        // The list is left on page 1 so that the reset to page 0 is observable.
        Child(p, 5, 1).GetComponent<UIPage>().action(1);
        MessageDispatcher.SendMessage(null, VrDispMessageType.LoadNewLocalPathScene.ToString(), null);
        Send(MsgEnum_LoadAsset.LoadRemoteScenes);
        Engine.Step();
        Assert.Equal("Hall", Mark(p, 0).SceneName.text);
    }

    [Fact]
    public void ClearingSceneCachesDeletesFilesAndRowsAndReloads()
    {
        var p = List();
        var file = CachedFile("old");
        LocalCacheDB.Insert(new WsRemoteScene { id = "s1", version = "2", localpath = file });
        // Clearing deletes the file and the row, logs message 0, and after the reload s1 shows
        // download again.
        p.ClearAllSceneCaches();
        Engine.Step();
        Assert.False(File.Exists(file));
        Assert.Empty(LocalCacheDB.GetTable<WsRemoteScene>());
        Assert.True(Logged("[Info Alert] VRLoadAssetsController_0"));
        Assert.Equal("download", State(Mark(p, 0)));
    }

    [Fact]
    public void DestroyingTheListCancelsItsDownloadAndRepeatsAreRefused()
    {
        KodLogin();
        var p = List();
        var file = new WsMediaFile { url = Server.Url + "/kod?explorer/fileOut&accessToken=" + KodFileService.token + "&path=/w_hall.scene", name = "w_hall.scene", ext = "scene", mtime = "7", size = "9" };
        MessageDispatcher.SendMessage(null, VrDispMessageType.KODGetOneScene.ToString(), file);
        // The second identical request arrives while the first is running and is refused with
        // message 13.
        MessageDispatcher.SendMessage(null, VrDispMessageType.KODGetOneScene.ToString(), file);
        Assert.True(Logged("[Info Alert] VRLoadAssetsController_13"));
        // Destroying the list before any step cancels its download, so nothing loads and no
        // failure message 15 is logged.
        Object.DestroyImmediate(p.BaseMono.gameObject);
        Engine.Step();
        Assert.Null(Scenes.loaded.scene);
        Assert.False(Logged("VRLoadAssetsController_15"));
    }
}
