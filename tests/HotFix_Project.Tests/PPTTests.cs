/*
 * Drives the PPT step player end to end through the message dispatcher and checks what reaches the
 * host, not the player's inner state. Player hosts the controller, the debugger, the ten step
 * actions and the loader. Open sends a PPTLoadFile request and pumps the engine until the shared
 * config data reports loaded, and Steps then advances group by group. Listen records every
 * dispatched message of the chosen types into got in arrival order, and Got filters that list by
 * type and casts each payload. The room's stored progress is read and seeded through
 * RoomServer.Kept under Key, as the JSON that Saved builds.
 */
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using Dll_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The PPT step player, run on the server's demo.json (stubs/Server/seed.json): 14 step groups, one a file type.</summary>
public class PPTTests : HostTest
{
    /// <summary>
    /// Room data slot where the player stores its progress; the late-joiner tests seed it before
    /// hosting and the finish test expects it emptied.
    /// </summary>
    const string Key = "_PPTConfigDataSave_1.0";
    /// <summary>
    /// URLs asserted below are built the same way, so the expected values stay in step with what
    /// the player requests from the server stub.
    /// </summary>
    static string Url(string file) => Server.Url + "/pptfile?name=/" + file;
    /// <summary>
    /// Exact JSON the player keeps: URL, md5 sign and step as a quoted string. The step is the
    /// zero-based index of the last group run: a freshly opened PPT holds -1, and one Next from
    /// there stores 0.
    /// </summary>
    static string Saved(int step) => "{\"url\":\"" + Url("demo.json") + "\",\"md5\":\"d0000000000000000000000000000000\",\"step\":\"" + step + "\"}";
    /// <summary>
    /// Shared by Listen and Got for the whole test; a test that needs only later messages clears it
    /// first, as the back-and-next test does.
    /// </summary>
    readonly List<IMessage> got = new List<IMessage>();

    /// <summary>
    /// xUnit builds a new instance per test, so this runs before each one: the data singleton would
    /// otherwise keep the previous test's loaded PPT, and the bundle-scene step sets LoadFromeSDK
    /// to true.
    /// </summary>
    public PPTTests() { PPTStepActionData.Ins.Clear(); GameDataManager.LoadAssetsData.LoadFromeSDK = false; }

    /// <summary>
    /// Subscribes by each value's string form, which is how the dispatcher keys messages, so enum
    /// values of different types can be passed together.
    /// </summary>
    void Listen(params object[] types) { foreach (var t in types) MessageDispatcher.AddListener(t.ToString(), got.Add); }
    /// <summary>
    /// Matching on the string lets VrDispMessageType and WsMessageType values be mixed; the cast
    /// throws if a message of that type carries another payload.
    /// </summary>
    IEnumerable<T> Got<T>(object type) => got.Where(m => m.Type == type.ToString()).Select(m => (T)m.Data);

    /// <summary>Hosts the player as the app's scene holds it: log sink (Text at ED[0]), step controller, the step actions, the loader.</summary>
    static SuperPPTController Player(bool admin = true)
    {
        // isAdmin makes this client a presenter; non-admin tests pass false and may later grant
        // sadmin instead.
        mStaticThings.I.isAdmin = admin;
        // First extra-data slot of the debugger is blanked before hosting, the same setup the
        // debugger tests use.
        Host<MyDebuger>(m => m.ExtralDatas[0].OtherData = "");
        var ppt = Host<SuperPPTController>();
        // Each action gets its own GameObject and is hosted by Type, so one list covers all ten.
        foreach (var t in new[] { typeof(PPTPictureAction), typeof(PPTMovieAction), typeof(PPTLiveAction), typeof(PPTGlbAction), typeof(PPTPdfAction),
            typeof(PPTPanoAction), typeof(PPTLinkAction), typeof(PPTSceneAction), typeof(PPTSceneModelAction), typeof(PPTCommitOrderAction) })
            GeneralScriptBehaviour.Host(new GameObject(t.Name), t);
        // Loader goes in after the controller and actions exist.
        Host<LoadPPTConfigFiles>();
        // One engine step gives every hosted behaviour a frame before any message is sent.
        Engine.Step();
        return ppt;
    }

    static void Open(string url = null, string md5 = "d0000000000000000000000000000000")
    {
        // name and mtime are fixed; in the bad-URL row with md5 "short" the stored sign becomes
        // "demo.json_7", name and mtime joined, instead of the md5.
        MessageDispatcher.SendMessage(null, VrDispMessageType.PPTLoadFile.ToString(), new WsMediaFile { url = url ?? Url("demo.json"), fileMd5 = md5, name = "demo.json", mtime = "7" }, 0f);
        // RunUntil's result is ignored here, so a load that never completes is caught by the
        // caller's assertions.
        Engine.RunUntil(() => PPTStepActionData.Ins.IsPPTConfigLoaded(), 100);
    }

    /// <summary>An admin opens demo.json and runs the first <paramref name="groups"/> step groups.</summary>
    static SuperPPTController Steps(int groups)
    {
        var ppt = Player();
        Open();
        // Calls DealNextStep directly, skipping the input and room echo path, so groups run
        // immediately.
        for (int i = 0; i < groups; i++) ppt.DealNextStep();
        return ppt;
    }

    [Fact]
    public void AwakeAsksTheHostToOpenConfiguredPPTs()
    {
        Listen(VrDispMessageType.KODPPTMEDIA);
        // Slot 0 holds a bare file name and slot 1 a server URL with its md5 in Info; only the URL
        // entry must reach the host, which Single() below enforces.
        Host<LoadPPTConfigFiles>(m =>
        {
            m.ExtralDatas[0].OtherData = "local.json";
            m.ExtralDatas[1].OtherData = Url("demo.json");
            m.ExtralDatas[1].Info = new[] { new ExtralData { OtherData = "md5" } };
        });
        var file = Got<WsMediaFile>(VrDispMessageType.KODPPTMEDIA).Single();
        Assert.Equal((Url("demo.json"), "md5"), (file.url, file.fileMd5));
    }

    [Fact]
    public void AdminOpensAPPTWhichIsParsedAndSavedAtStepMinusOne()
    {
        Listen(PPTStepActionData.PPTLoadConfigFileOverMsg);
        Player();
        Open();
        var data = PPTStepActionData.Ins;
        // 13 file entries, 16 step actions and 4 actions parsed from demo.json.
        Assert.Equal((13, 16, 4), (data.contains.Count, data.stepactions.Count, data.actions.Count));
        var glb = data.GetStepContain(4);
        Assert.Equal((PPTFileType.Glb, true, Url("engine.glb")), (glb.filetype, glb.isneedpreload, glb.fileurl));
        // stepactions[3] has stepid 4, so step ids are one-based while the list is zero-based.
        Assert.Equal((4, 4, 1, 2f), (data.stepactions[3].stepid, data.stepactions[3].fileid, data.stepactions[3].actionid, data.stepactions[3].duration));
        Assert.Equal((PPTActionType.Play, "Take001_1.5"), (data.GetActionType(3).type, data.GetActionType(3).actionparam));
        // An unknown file id returns null rather than throwing.
        Assert.Null(data.GetStepContain(99));
        Assert.Equal("d0000000000000000000000000000000", data.PPTConfigFileSign);
        Assert.Equal(Saved(-1), RoomServer.Kept[Key]);
        // Only the load-over message was heard: opening sends exactly one.
        Assert.Single(got);
    }

    [Theory]
    [InlineData("missing.json", "short", "demo.json_7", true)]
    [InlineData("ftp://host/demo.json", "d0000000000000000000000000000000", "d0000000000000000000000000000000", false)]
    public void ABadConfigUrlLoadsNothing(string url, string md5, string sign, bool fetched)
    {
        Player();
        // Relative names go through Url, while the ftp row is passed as it stands.
        Open(url.Contains("://") ? url : Url(url), md5);
        Assert.False(PPTStepActionData.Ins.IsPPTConfigLoaded());
        Assert.Equal(sign, PPTStepActionData.Ins.PPTConfigFileSign);
        // Missing file row: fetched, error logged, sign falls back to name_mtime. ftp row: never
        // requested, nothing logged, sign keeps the md5.
        Assert.Equal(fetched, Logged("[Error] LoadPPTConfigFile Error path = " + Url(url)));
        Assert.Equal(fetched, Server.Requests.Count > 0);
    }

    [Fact]
    public void AfterLoadThePreloadFilesAreCachedOneByOne()
    {
        Listen(VrDispMessageType.KODFILECHECKSIGN_TOUPDATE, VrDispMessageType.KODFILECACHE);
        Player();
        Open();
        // A second of engine time lets the queued downloads finish one after another.
        Engine.Run(1f);
        // cover at step 0, engine at steps 3, 4 and 9: downloaded once each
        Assert.Equal(new[] { "c0000000000000000000000000000001", "c0000000000000000000000000000004", "c0000000000000000000000000000004", "c0000000000000000000000000000004" },
            Got<string>(VrDispMessageType.KODFILECHECKSIGN_TOUPDATE));
        // engine.glb is checked at three steps but cached once, so only two cache messages go out.
        Assert.Equal(new[] { Url("cover.jpg"), Url("engine.glb") }, Got<LocalCacheFile>(VrDispMessageType.KODFILECACHE).Select(f => f.path));
        // Cached file on disk holds the server's content for that md5.
        Assert.Equal("engine model", System.IO.File.ReadAllText(FileCache.PathOf("c0000000000000000000000000000004")));
    }

    [Fact]
    public void AFileThatFailsToCacheIsRetriedUntilItComes()
    {
        // Removing cover.jpg from the stub makes its first download fail.
        Server.State["pptfiles"].AsObject().Remove("cover.jpg");
        Player();
        Open();
        Engine.Run(0.5f);
        Assert.True(Logged("缓存失败 file url = " + Url("cover.jpg")));
        // The failed cover does not hold up engine.glb, which is cached meanwhile.
        Assert.NotNull(FileCache.PathOf("c0000000000000000000000000000004"));
        Server.State["pptfiles"]["cover.jpg"] = "cover picture";
        // Once the file is back on the server the retry succeeds within the RunUntil limit, shown
        // by the success log line.
        Assert.True(Engine.RunUntil(() => Logged("缓存成功 2  file url = " + Url("cover.jpg")), 100));
    }

    [Fact]
    public void DebugerToastsLevelOneAndShowsTheRestInItsText()
    {
        Listen(VrDispMessageType.SEND_CHANGEINFO);
        // The avatar id becomes the toast's id field.
        mStaticThings.I.mAvatarID = "1001";
        var log = Host<MyDebuger>(m => m.ExtralDatas[0].OtherData = "");
        // Level 1 goes out as a blue InfoLog toast with "3" in c; a line with no level goes only
        // into the Text.
        log.Log("Step 1", 1);
        log.Log("detail");
        var toast = Got<WsChangeInfo>(VrDispMessageType.SEND_CHANGEINFO).Single();
        Assert.Equal(("1001", "InfoLog", "Step 1", "blue", "3"), (toast.id, toast.name, toast.a, toast.b, toast.c));
        Assert.Equal("detail", ED<Text>(log, 0).text);
    }

    [Fact]
    public void DebugCommandsBrowseTheStoredLines()
    {
        var log = Host<MyDebuger>(m => m.ExtralDatas[0].OtherData = "");
        foreach (var line in new[] { "one", "two", "three" }) log.Log(line);
        var shown = new List<string>();
        // Starting at the newest line, Up steps to older lines and stops at the first, Down steps
        // back and stops at the last: three, two, one, one, two, three, three.
        foreach (var b in new[] { "Up", "Up", "Up", "Down", "Down", "Down" })
        {
            MessageDispatcher.SendMessageData(WsMessageType.ccommand.ToString(), new WsCChangeInfo { a = "Debug", b = b });
            shown.Add(ED<Text>(log, 0).text);
        }
        Assert.Equal(new[] { "two", "one", "one", "two", "three", "three" }, shown);
    }

    /// <summary>
    /// Group 5 is missing because it is the scene-model step, which opens no file.
    /// </summary>
    [Theory]
    [InlineData(1, VrDispMessageType.VRDISP_OPEN_PICTURE, "cover.jpg")]
    [InlineData(2, VrDispMessageType.MOVMEDIA, "intro.mp4")]
    [InlineData(3, VrDispMessageType.LIVEMEDIA, "live.m3u8")]
    [InlineData(4, VrDispMessageType.BSXMSGSHOWONEMODEL, "engine.glb")]
    [InlineData(6, VrDispMessageType.KODPDFMEDIA, "manual.pdf")]
    [InlineData(7, VrDispMessageType.KODPANORAMAMEDIA, "site.jpg")]
    [InlineData(8, VrDispMessageType.KODFILEHTML, "order.txt")]
    public void EachFileStepOpensItsFileThroughTheHost(int groups, VrDispMessageType type, string name)
    {
        Listen(type, VrDispMessageType.SEND_CHANGEINFO);
        Steps(groups);
        var file = Got<WsMediaFile>(type).Single();
        Assert.Equal((Url(name), name), (file.url, file.name));
        // The md5 sent must match the md5sign parsed for that file's entry.
        Assert.Equal(PPTStepActionData.Ins.contains.Single(c => c.fileurl == file.url).md5sign, file.fileMd5);
        // The last toast announces the group just run as "Step n".
        Assert.Equal("Step " + groups, Got<WsChangeInfo>(VrDispMessageType.SEND_CHANGEINFO).Last().a);
    }

    [Fact]
    public void GlbModelsCloseAndCommitOrdersReachTheHost()
    {
        Listen(VrDispMessageType.KODPPTACTION, WsMessageType.ccommand, VrDispMessageType.BSXMSGSHOWONEMODEL);
        Steps(11);
        Assert.Equal("glb", Got<WsMediaFile>(VrDispMessageType.BSXMSGSHOWONEMODEL).Single().ext);
        // The glb sequence sends cglbs once and then cglbo twice.
        Assert.Equal(new[] { "cglbs", "cglbo", "cglbo" }, Got<string>(VrDispMessageType.KODPPTACTION));
        var custom = Got<WsCChangeInfo>(WsMessageType.ccommand).Single();
        // Commit-order step sends a ccommand with a = Debug, b = Up and empty c.
        Assert.Equal(("Debug", "Up", ""), (custom.a, custom.b, custom.c));
    }

    [Fact]
    public void LoadedGlbModelsPlayTheStepsClipUntilCleared()
    {
        // Animation on an object named engine, matching the glb step's file.
        var model = new GameObject("engine").AddComponent<Animation>();
        var ppt = Player();
        Open();
        // SCENELOADEOODJECTS registers the loaded model before any step runs.
        MessageDispatcher.SendMessage(null, VrDispMessageType.SCENELOADEOODJECTS.ToString(), new GlbSceneObjectFile { glbobj = model.gameObject }, 0f);
        // Five groups reach the Play action whose param "Take001_1.5" names the clip and its
        // speed.
        for (int i = 0; i < 5; i++) ppt.DealNextStep();
        Assert.True(model.IsPlaying("Take001"));
        Assert.Equal(1.5f, model["Take001"].speed);
        model.Stop("Take001");
        // ClearData drops the registered model, so reopening and rerunning the same five groups
        // plays nothing.
        ppt.ClearData();
        Open();
        for (int i = 0; i < 5; i++) ppt.DealNextStep();
        Assert.False(model.IsPlaying("Take001"));
    }

    [Fact]
    public void SceneModelStepsShowAnimateAndHideTheSceneObject()
    {
        var door = new GameObject("Door");
        door.transform.SetParent(new GameObject("Workshop").transform);
        // Door starts inactive under Workshop, with an Animator on a child.
        door.SetActive(false);
        var animator = new GameObject("rig").AddComponent<Animator>();
        animator.transform.SetParent(door.transform);
        var ppt = Steps(5);
        Assert.True(door.activeSelf);
        // Animator parameters set by the step: bool, float and int.
        Assert.Equal((true, 0.5f, 3), (animator.GetBool("open"), animator.GetFloat("speed"), animator.GetInteger("count")));
        // Four more groups reach the step that hides the door.
        for (int i = 0; i < 4; i++) ppt.DealNextStep();
        Assert.False(door.activeSelf);
    }

    [Fact]
    public void BundleSceneStepCachesThePlatformBundleAndSwitches()
    {
        Listen(VrDispMessageType.SWITCHSCENE);
        Steps(12);
        // Scene caching finishes later, so the test waits for the switch message.
        Assert.True(Engine.RunUntil(() => got.Count > 0, 100));
        var scene = Got<WsSceneInfo>(VrDispMessageType.SWITCHSCENE).Single();
        Assert.Contains("/pptfile?name=/w_hall.scene", Server.Requests);
        // Cached file holds the Windows bundle, so the platform's bundle was chosen and
        // downloaded.
        Assert.Equal("hall bundle (Windows)", System.IO.File.ReadAllText(scene.scene));
        Assert.Equal(("c0000000000000000000000000000011", true, scene.scene, "scene"), (scene.version, scene.iskod, scene.kod.url, scene.kod.ext));
        // This flag stays set after the test, which is why the constructor resets it.
        Assert.True(GameDataManager.LoadAssetsData.LoadFromeSDK);
    }

    [Theory]
    [InlineData("", "Lobby", true, true)]
    [InlineData("1000", "Lobby", false, true)]
    [InlineData("", "hall2", false, false)]
    public void SceneIdStepLoadsTheSceneAndTheFirstRankedUploadsIt(string before, string current, bool uploads, bool loads)
    {
        Listen(WsMessageType.uploadScene);
        mStaticThings.I.mAvatarID = "1001";
        // Empty string is dropped, so in the first row this avatar is ranked first.
        mStaticThings.I.sortedAvatarIDs.AddRange(new[] { before, "1001" }.Where(s => s != ""));
        mStaticThings.I.mScene.scene = current;
        Steps(13);
        // Rows: ranked first uploads hall2; someone ranked earlier means no upload but still a
        // load; already in hall2 means neither.
        Assert.Equal(uploads, Got<WsSceneInfo>(WsMessageType.uploadScene).Any(s => s.scene == "hall2"));
        Assert.Equal(loads, GameManager.Instance.sceneAssetManager.Requested.Contains(("", "hall2", true)));
    }

    [Fact]
    public void PresenterStepsOnTheRoomEchoNextAndBack()
    {
        Listen(VrDispMessageType.VRDISP_OPEN_PICTURE, VrDispMessageType.MOVMEDIA);
        Player();
        Open();
        // A presenter's Next is broadcast to the room first; nothing opens until the echo returns.
        MessageDispatcher.SendMessage(CommonVREventType.InputNext.ToString());
        var sent = (WsCChangeInfo)RoomServer.Sent.Last(m => m.Type == WsMessageType.Room_c2s_changeobj.ToString()).Data;
        // Broadcast carries the step key, Down, the state saved before the move, and "1" in d.
        Assert.Equal(("PPTStepMsgKey_1.0", "Down", Saved(-1), "1"), (sent.a, sent.b, sent.c, sent.d));
        Assert.Empty(got);
        // Echo is delivered during engine time, and only then does group 1 run and save step 0.
        Engine.Run(0.1f);
        Assert.Equal(Saved(0), RoomServer.Kept[Key]);
        MessageDispatcher.SendMessage(CommonVREventType.InputNext.ToString());
        Engine.Run(0.1f);
        MessageDispatcher.SendMessage(CommonVREventType.InputBack.ToString());
        Engine.Run(0.1f);
        // Next opens the picture, Next the movie, Back reopens the picture.
        Assert.Equal(new[] { VrDispMessageType.VRDISP_OPEN_PICTURE, VrDispMessageType.MOVMEDIA, VrDispMessageType.VRDISP_OPEN_PICTURE }.Select(t => t.ToString()), got.Select(m => m.Type));
        // Back from group 2 reruns group 1 and stores its index 0 again.
        Assert.Equal(Saved(0), RoomServer.Kept[Key]);
    }

    [Fact]
    public void BackRunsThePreviousGroupAndNextTheOneAfterIt()
    {
        Listen(VrDispMessageType.SEND_CHANGEINFO);
        Steps(5); // group 5 has two actions
        got.Clear();
        foreach (var input in new[] { CommonVREventType.InputBack, CommonVREventType.InputNext, CommonVREventType.InputBack })
        {
            Engine.Run(2.1f); // the glb step of group 4 lasts 2 s
            MessageDispatcher.SendMessage(input.ToString());
        }
        Engine.Run(0.1f);
        // Back runs group 4, Next runs group 5 whose two actions each toast "Step 5", Back runs
        // group 4 again.
        Assert.Equal(new[] { "Step 4", "Step 5", "Step 5", "Step 4" }, Got<WsChangeInfo>(VrDispMessageType.SEND_CHANGEINFO).Select(c => c.a).Where(a => a.StartsWith("Step")));
        // Last move was back to group 4, stored as index 3.
        Assert.Equal(Saved(3), RoomServer.Kept[Key]);
    }

    [Fact]
    public void NextIsRefusedToNonPresentersAndWhileAStepRuns()
    {
        Listen(VrDispMessageType.SEND_CHANGEINFO);
        var ppt = Player(admin: false);
        Open();
        int Broadcasts() => RoomServer.Sent.Count(m => m.Type == WsMessageType.Room_c2s_changeobj.ToString());
        MessageDispatcher.SendMessage(CommonVREventType.InputNext.ToString());
        // A non-admin's Next sends nothing to the room.
        Assert.Equal(0, Broadcasts());
        // sadmin alone is enough to present.
        mStaticThings.I.sadmin = true;
        for (int i = 0; i < 4; i++) ppt.DealNextStep(); // the glb step lasts 2 s
        MessageDispatcher.SendMessage(CommonVREventType.InputNext.ToString());
        // While the 2 s glb step runs, Next is refused with a waiting toast and no broadcast.
        Assert.Equal((0, "等待当前步骤完成"), (Broadcasts(), Got<WsChangeInfo>(VrDispMessageType.SEND_CHANGEINFO).Last().a));
        Engine.Run(2.1f);
        MessageDispatcher.SendMessage(CommonVREventType.InputNext.ToString());
        // After the step ends, Next goes out with d = "2".
        Assert.Equal("2", ((WsCChangeInfo)RoomServer.Sent.Last(m => m.Type == WsMessageType.Room_c2s_changeobj.ToString()).Data).d);
    }

    [Fact]
    public void LastStepWrapsToTheFirst()
    {
        // Index 15 is the finish step; without it the last group wraps around.
        Server.State["pptfiles"]["demo.json"]["StepAction"].AsArray().RemoveAt(15); // no finish step
        Listen(VrDispMessageType.VRDISP_OPEN_PICTURE);
        Steps(14);
        // Picture opens at group 1 and again when group 14 wraps back to the first.
        Assert.Equal(2, Got<WsMediaFile>(VrDispMessageType.VRDISP_OPEN_PICTURE).Count());
    }

    [Fact]
    public void FinishStepClearsThePPTAndTheRoomData()
    {
        // Group 14 is the finish step.
        Steps(14);
        Assert.False(PPTStepActionData.Ins.IsPPTConfigLoaded());
        // Room data is set to an empty string rather than removed.
        Assert.Equal("", RoomServer.Kept[Key]);
    }

    [Fact]
    public void ALateJoinerAsksOnceForTheRoomDataAfterTheSceneLoads()
    {
        Player(admin: false);
        // Scene end, 3.1 s wait, scene end twice, 3.1 s wait: the ask goes out after the delay and
        // later scene loads do not repeat it.
        var asks = new[] { 0f, 3.1f, 0f, 0f, 3.1f }.Select(wait =>
        {
            if (wait == 0f) MessageDispatcher.SendMessage(VrDispMessageType.General_Scene_Load_ProgressEnd.ToString());
            else Engine.Run(wait);
            return RoomServer.Sent.Count(m => m.Type == WsMessageType.Room_vr_extlyinitdata.ToString());
        }).ToList();
        // A role change re-arms the ask, so the next scene end sends a second one.
        MessageDispatcher.SendMessage(VrDispMessageType.Room_VR_RoleChanged.ToString());
        MessageDispatcher.SendMessage(VrDispMessageType.General_Scene_Load_ProgressEnd.ToString());
        Engine.Run(3.1f);
        Assert.Equal(new[] { 0, 1, 1, 1, 1 }, asks);
        Assert.Equal(2, RoomServer.Sent.Count(m => m.Type == WsMessageType.Room_vr_extlyinitdata.ToString()));
    }

    [Fact]
    public void AStepEchoBeforeTheConfigIsLoadedLoadsItAndCatchesUp()
    {
        Listen(VrDispMessageType.VRDISP_OPEN_PICTURE, VrDispMessageType.MOVMEDIA);
        RoomServer.Kept[Key] = Saved(1);
        Player(admin: false);
        // Echo arrives while nothing is loaded; the player loads the saved PPT and replays up to
        // the kept step instead of dropping it.
        MessageDispatcher.SendMessage(null, WsMessageType.Room_s2c_changeobj.ToString(), new WsCChangeInfo { a = "PPTStepMsgKey_1.0", b = "Down", c = Saved(0) }, 0f);
        Engine.Run(1f);
        // Groups 1 and 2 open in order, matching the kept step 1.
        Assert.Equal(new[] { "cover.jpg", "intro.mp4" }, got.Select(m => ((WsMediaFile)m.Data).name));
    }

    [Theory]
    [InlineData(4, "", new[] { "cover.jpg", "intro.mp4", "live.m3u8", "engine.glb" })]
    [InlineData(11, "", new[] { "cover.jpg", "intro.mp4", "live.m3u8", "manual.pdf", "site.jpg", "order.txt" })]
    [InlineData(14, "", new string[0])]
    [InlineData(14, "hall2", new string[0])]
    public void ALateJoinerLoadsThePPTAndCatchesUpToTheSavedStep(int step, string scene, string[] opened)
    {
        var media = new object[] { VrDispMessageType.VRDISP_OPEN_PICTURE, VrDispMessageType.MOVMEDIA, VrDispMessageType.LIVEMEDIA, VrDispMessageType.BSXMSGSHOWONEMODEL,
            VrDispMessageType.KODPDFMEDIA, VrDispMessageType.KODPANORAMAMEDIA, VrDispMessageType.KODFILEHTML };
        Listen(media);
        RoomServer.Kept[Key] = Saved(step);
        mStaticThings.I.nowSceneLoadName = scene;
        Player(admin: false);
        MessageDispatcher.SendMessage(VrDispMessageType.General_Scene_Load_ProgressEnd.ToString());
        // Four seconds cover the 3.1 s ask delay, the config load and the replay.
        Engine.Run(4f);
        Assert.True(PPTStepActionData.Ins.IsPPTConfigLoaded());
        // Replay opens only the files listed per row; step 14 opens none.
        Assert.Equal(opened, got.Select(m => ((WsMediaFile)m.Data).name));
        // A scene load is requested only in the step 14 row with no current scene name.
        Assert.Equal(step == 14 && scene == "", GameManager.Instance.sceneAssetManager.Requested.Any());
    }
}
