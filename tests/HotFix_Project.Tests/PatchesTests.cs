/*
 * Calls methods of the app's own classes and checks the fields and messages their static patches
 * leave behind. Private fields are read and written through ILReflectionTool by name, so a renamed
 * field fails at run time, not compile time. Enable imitates a scene load by setting a component
 * up on an inactive object before activating it, and Driver builds a CustomAvatarDriver with id,
 * aid and state and registers it with the avatar manager. Mgr, Waiting and Tasks expose the model
 * loader's private dictionaries so tests can plant tasks and inspect what the patch did to them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ootii.Messages;
using MELTAVIA.AvatarStateMachine.States;
using UnityEngine;
using Xunit;

/// <summary>The static patches of the app's own classes: each test calls the app's method, which hands over to the patch.</summary>
public class PatchesTests : HostTest
{
    static object Get(object o, string field) => ILReflectionTool.GetPrivateField(o, field);
    static void Set(object o, string field, object value) => ILReflectionTool.SetPrivateField(o, field, value);

    /// <summary>
    /// Returns a new list per call, so each test owns its own record.
    /// </summary>
    static List<IMessage> Listen(params object[] types)
    {
        var got = new List<IMessage>();
        foreach (var t in types) MessageDispatcher.AddListener(t.ToString(), got.Add);
        return got;
    }

    /// <summary>Adds a component to an inactive object, sets it up, then activates it (as a scene loads it).</summary>
    static T Enable<T>(System.Action<T> setUp, Transform parent = null) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        // worldPositionStays false keeps the local transform when parenting.
        go.transform.SetParent(parent, false);
        // In Unity, Awake and OnEnable on an inactive object wait until activation, so they see
        // the fields setUp assigns.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setUp(c);
        go.SetActive(true);
        return c;
    }

    static CustomAvatarDriver Driver(string id, string aid, AvatarStateType state = AvatarStateType.AddDefaultAvatar)
    {
        var d = new GameObject(id).AddComponent<CustomAvatarDriver>();
        // avatarData is private; id and aid are written on the object it returns.
        var data = (CustomAvatarData)Get(d, "avatarData");
        data.id = id;
        data.aid = aid;
        d.currentStateType = state;
        // Writes into the dictionary GetAllAvatarDrivers returns, so lookups by id find this
        // driver.
        GameManager.Instance.avatarManager.GetAllAvatarDrivers()[id] = d;
        return d;
    }

    static AvatarModelLoaderMgr Mgr => AvatarModelLoaderMgr.Instance;
    static Dictionary<string, CustomAvatarDriver> Waiting => (Dictionary<string, CustomAvatarDriver>)Get(Mgr, "waitforInstanceModel");
    static Dictionary<string, AvatarModelLoaderBase> Tasks => (Dictionary<string, AvatarModelLoaderBase>)Get(Mgr, "dicModelParseCache");

    [Theory]
    [InlineData(AvatarStateType.RemoteAvatar, "stopped")]
    [InlineData(AvatarStateType.JustMove, "stopped")]
    [InlineData(AvatarStateType.None, "stopped")]
    [InlineData(AvatarStateType.AddDefaultAvatar, "re-pointed")]
    [InlineData(null, "dropped")]
    public void AvatarStateChangeStopsOrRepointsTheModelTask(AvatarStateType? state, string result)
    {
        var old = new GameObject("old").AddComponent<CustomAvatarDriver>();
        var task = new AvatarModelLoaderBase { aid = "m1", state = AvatarModelLoadState.Loading, driver = old };
        Waiting["a1"] = old;
        Tasks["a1"] = task;
        // A null state leaves a1 with no registered driver at all.
        var driver = state.HasValue ? Driver("a1", "m1", state.Value) : null;

        // The argument is the same in every row; outcomes differ only by the registered driver's
        // currentStateType.
        Mgr.OnAvatarStateChange("a1", AvatarStateType.JustMove);

        // Re-pointed: waiting entry and task move to the new driver and stay Loading. Stopped or
        // dropped: the entry is removed, the task goes to None and still holds the old driver.
        Assert.Equal(result == "re-pointed" ? driver : null, Waiting.GetValueOrDefault("a1"));
        Assert.Equal(result == "re-pointed" ? AvatarModelLoadState.Loading : AvatarModelLoadState.None, task.state);
        Assert.Equal(result == "re-pointed" ? driver : old, task.driver);
    }

    [Theory]
    [InlineData(true, false, "", false)]
    [InlineData(false, true, "", false)]
    [InlineData(false, false, "m1", false)]
    [InlineData(false, false, "m2", true)]
    [InlineData(false, false, "", true)]
    public void ModelParseWaitsWhileItsModelIsLoading(bool ownTaskLoading, bool bundlePending, string otherLoadingAid, bool mayParse)
    {
        var driver = Driver("a1", "m1");
        Tasks["a1"] = new AvatarModelLoaderBase { aid = "m1", state = ownTaskLoading ? AvatarModelLoadState.Loading : AvatarModelLoadState.None };
        if (otherLoadingAid != "") Tasks["a2"] = new AvatarModelLoaderBase { aid = otherLoadingAid, state = AvatarModelLoadState.Loading };
        if (bundlePending) ((Dictionary<string, AssetBundleCreateRequest>)Get(Mgr, "assetbundleReqCache"))["m1"] = new AssetBundleCreateRequest();

        // Parse waits while a1's own task loads, a bundle request for m1 is pending, or another
        // task loads m1; a task loading m2 does not block.
        Assert.Equal(mayParse, Mgr.CheckCondition_WaitParseModel(driver));
    }

    [Fact]
    public void ModelParseRefusesAMissingDriver()
    {
        Assert.False(Mgr.CheckCondition_WaitParseModel(null));
        // A null driver returns false and logs an error.
        Assert.True(Logged("[Error] AvatarModelLoaderMgr CheckCondition_WaitParseModel driver == null"));
    }

    static FaceControl Face(string slot, params string[] shapes)
    {
        var face = new GameObject("Face").AddComponent<FaceControl>();
        face.leftEyeBlendShapeName = "eyeL";
        face.rightEyeBlendShapeName = "eyeR";
        face.mouthBlendShapeName = "mouth";
        face.teethBlendShapeName = "teeth";
        face.eyeMaxWeidth = 80f;
        face.mouthMaxWeidth = 70f;
        // Slots joined by '+' each get a child mesh; names other than body and head become the
        // teeth mesh.
        foreach (var name in slot.Split('+'))
        {
            var mesh = new GameObject(name);
            mesh.transform.SetParent(face.transform, false);
            // Every child mesh gets the same blend shape list.
            mesh.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { blendShapeNames = shapes.ToList() };
            if (name == "body") face.bodymesh = mesh;
            else if (name == "head") face.headmesh = mesh;
            else face.teethmesh = mesh;
        }
        return face;
    }

    [Theory]
    [InlineData("body", "x,eyeL,eyeR", true)]
    [InlineData("body", "eyeL", false)]
    [InlineData("head", "eyeL", true)]
    [InlineData("head", "x", false)]
    public void EyeBlinkSetUpFindsTheEyeBlendShapes(string slot, string shapes, bool enabled)
    {
        var face = Face(slot, shapes.Split(','));
        var skr = (slot == "body" ? face.bodymesh : face.headmesh).GetComponent<SkinnedMeshRenderer>();
        var eye = Enable<EyeControl0>(e => e.faceControl = face);

        // Body rows need both eye shapes, so eyeL alone disables; the head row with only eyeL
        // enables, and no eye shape disables.
        Assert.Equal(enabled, eye.enabled);
        Assert.Equal(80f, Get(eye, "eyeMaxWeidth"));
        Assert.Same(skr, Get(eye, "_headSkr"));
        // Unity returns -1 for a missing shape name, so absent eyes show as -1.
        Assert.Equal(skr.sharedMesh.GetBlendShapeIndex("eyeL"), Get(eye, "_leftEyeblendShapeIndex"));
        Assert.Equal(skr.sharedMesh.GetBlendShapeIndex("eyeR"), Get(eye, "_rightEyeblendShapeIndex"));
        if (slot == "body") Assert.False(face.bodymesh == null); // kept for the mouth and later enables
        // Blink wait is drawn within 2 to 5 seconds.
        Assert.InRange((float)Get(eye, "waitTime"), 2f, 5f);
    }

    [Fact]
    public void EyeAndMouthBothSetUpOnTheFacesBodyMesh()
    {
        var face = Face("body", "eyeL", "eyeR", "mouth");
        var skr = face.bodymesh.GetComponent<SkinnedMeshRenderer>();
        Enable<EyeControl0>(e => e.faceControl = face);
        var mouth = Enable<MouthControl0>(m => m.faceControl = face);
        Assert.Same(skr, Get(mouth, "_headSkr"));
        // mouth is the third shape, so its index is 2.
        Assert.Equal(2, Get(mouth, "_mouthblendShapeIndex"));
    }

    [Fact]
    public void FaceWithoutASkinnedMeshLeavesEyesAndMouthDisabled()
    {
        var face = Face("body", "eyeL", "eyeR", "mouth");
        // Without the renderer neither control has a mesh to drive.
        Object.DestroyImmediate(face.bodymesh.GetComponent<SkinnedMeshRenderer>());
        Assert.False(Enable<EyeControl0>(e => e.faceControl = face).enabled);
        Assert.False(Enable<MouthControl0>(m => m.faceControl = face).enabled);
    }

    [Theory]
    [InlineData("head+teeth", "a,mouth,teeth", true)]
    [InlineData("body+teeth", "mouth,teeth", true)]
    [InlineData("head", "a", false)]
    public void LipSyncSetUpFindsTheMouthBlendShapes(string slots, string shapes, bool enabled)
    {
        var avatar = Driver("a1", "m1");
        var face = Face(slots, shapes.Split(','));
        // Parenting under the avatar lets the mouth find its driver above it.
        face.transform.SetParent(avatar.transform, false);
        var mouth = Enable<MouthControl0>(m => m.faceControl = face);

        var headSkr = (slots.StartsWith("body") ? face.bodymesh : face.headmesh).GetComponent<SkinnedMeshRenderer>();
        Assert.Equal(enabled, mouth.enabled);
        Assert.Equal(70f, Get(mouth, "mouthMaxWeidth"));
        Assert.Same(headSkr, Get(mouth, "_headSkr"));
        Assert.Equal(headSkr.sharedMesh.GetBlendShapeIndex("mouth"), Get(mouth, "_mouthblendShapeIndex"));
        // Teeth are taken only in the head-mesh branch.
        Assert.Equal(slots == "head+teeth" ? 2 : -1, Get(mouth, "_teethblendShapeIndex"));
        Assert.Same(avatar, Get(mouth, "customAvatarDriver"));
    }

    [Theory]
    [InlineData(1, 60f)]
    [InlineData(2, 0f)]
    [InlineData(-1, 0f)]
    public void FaceWritesABlendShapeOnlyWhereTheMeshHasIt(int index, float expected)
    {
        var face = new GameObject("Face").AddComponent<FaceControl>();
        var skr = new GameObject("Head").AddComponent<SkinnedMeshRenderer>();
        var bare = new GameObject("Bare").AddComponent<SkinnedMeshRenderer>();
        skr.sharedMesh = new Mesh { blendShapeNames = { "a", "b" } };

        // Index 1 lies within the two shapes and is written; 2 and -1 are outside and leave the
        // weight at 0.
        face.DoSetBlendShapeWeight(skr, index, 60f);
        face.DoSetBlendShapeWeight(bare, 0, 60f);
        // A mesh-less renderer and a null renderer are both ignored without throwing.
        face.DoSetBlendShapeWeight(null, 0, 60f);

        Assert.Equal(expected, skr.GetBlendShapeWeight(index));
        Assert.Equal(0f, bare.GetBlendShapeWeight(0));
    }

    [Theory]
    [InlineData(true, false, false, false, 1)]
    [InlineData(true, true, false, true, 1)]
    [InlineData(true, true, true, true, 0)]
    [InlineData(false, true, false, false, 0)]
    [InlineData(false, false, true, false, 1)]
    public void MenuRaycastIsSwitchedOnTheMenuColliders(bool vr, bool en, bool mask, bool collidersOn, int masks)
    {
        mStaticThings.I.isVRApp = vr;
        var gui = GUIManager.Instance;
        var canvas = gui.UICanvasMain.GetComponent<Collider>();
        var child = new GameObject("Button").AddComponent<Collider>();
        child.transform.SetParent(gui.UICanvasMain.transform, false);
        // Colliders start opposite to en, so any switching shows.
        canvas.enabled = child.enabled = !en;
        var got = Listen(VrDispMessageType.MENULINECASTMASK);

        gui.SystemMemuEnable(en, mask);

        // Menu root is marked placed in every row.
        Assert.True(gui.menuRootPlaced);
        // In these rows colliders end enabled only when both vr and en are true.
        Assert.Equal(collidersOn, canvas.enabled);
        Assert.Equal(collidersOn, child.enabled);
        // Each row expects a fixed count of mask messages, each carrying en.
        Assert.Equal(Enumerable.Repeat((object)en, masks), got.Select(m => m.Data));
    }

    [Fact]
    public void ReporterSavesTheUserAndItsErrorsAndLogsToAFile()
    {
        mStaticThings.I.mAvatarID = "u1";
        mStaticThings.I.nowRoomChID = "room7";
        mStaticThings.I.mNickName = "Ann";
        var reporter = new GameObject("Reporter").AddComponent<Reporter>();
        Debug.Log("hello");
        Debug.LogWarning("careful");
        Debug.LogError("broken");
        // One engine step lets the reporter take in the three log lines.
        Engine.Step();

        var file = Path.Combine(Application.persistentDataPath, "logs.txt");
        // Deleting first means the read sees only this save.
        File.Delete(file);

        reporter.SaveLogsToDevice();

        var text = File.ReadAllText(file).Replace("\r", "");
        // User id, room and nickname head the file, then a blank line; each entry is its type,
        // message and a blank line, and warnings are left out.
        Assert.StartsWith("u1\nroom7\nAnn\n\n", text);
        Assert.Contains("Log\nhello\n\n", text);
        Assert.Contains("Error\nbroken\n\n\n", text);
        Assert.DoesNotContain("careful", text);
    }

    [Theory]
    [InlineData(InfoColor.Yellow, 0)]
    [InlineData(InfoColor.Red, 1)]
    [InlineData(InfoColor.Green, 2)]
    [InlineData(InfoColor.White, 3)]
    [InlineData(InfoColor.blue, 3)]
    public void ToastShowsTheTextUpToTheQueryWithItsKindIcon(InfoColor colour, int sprite)
    {
        var info = GameManager.Instance.infoController;
        info.InfoLog("Saved?token=abc", colour, 2f);

        // The log line keeps the full text, query included.
        Assert.True(Logged("[Info " + colour + "] Saved?token=abc"));
        Assert.True(info.infopanels[0].activeSelf);
        // On screen the text is cut at '?'.
        Assert.Equal("Saved", info.infotxts[0].text);
        // Yellow, Red and Green use sprites 0, 1 and 2; White and blue share 3.
        Assert.Same(info.TipKindSprites[sprite], info.LogKindImage[0].sprite);
    }

    [Fact]
    public void ToastHidesAfterItsTimeCountedFromTheLastOne()
    {
        var info = GameManager.Instance.infoController;
        info.InfoLog("one", InfoColor.Green, 2f);
        Engine.Run(1.5f);
        // Second toast at 1.5 s restarts the 2 s timer.
        info.InfoLog("two", InfoColor.Green, 2f);
        Engine.Run(1f);
        // At 2.5 s the panel is still up because the timer restarted.
        Assert.True(info.infopanels[0].activeSelf);
        Engine.Run(1.1f);
        // At 3.6 s, past 1.5 + 2, it is hidden.
        Assert.False(info.infopanels[0].activeSelf);
    }

    [Fact]
    public void SwitchingTheAvatarModelDropsTheOldModelAndKeepsTheNewId()
    {
        var driver = Driver("a1", "m1");
        var model = new GameObject("model");
        driver.avatarModel = model;

        driver.SetAvatarAid("m2", true, true);

        var data = (CustomAvatarData)Get(driver, "avatarData");
        // Unity's == reports a destroyed object as null, so the old model was destroyed.
        Assert.True(model == null);
        Assert.Equal(("m2", true, true), (data.aid, data.blockaid, data.isAvatarPublic));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LeavingTheSocketSessionClearsItAndClosesTheSocketASecondLater(bool wasOnline)
    {
        var s = new GameObject("SocketIOConnect").AddComponent<SocketIOConnect>();
        var socketObj = new GameObject("socket");
        Set(s, "socketObj", socketObj);
        Set(s, "sendedready", true);
        Set(s, "SocketConnectionMark", true);
        var io = GameDataManager.socketIOData;
        io.isonline = io.isinroom = true;
        io.IsOnOffline = wasOnline;
        mStaticThings.I.isAdmin = mStaticThings.I.WsAvatarIsReady = true;
        mStaticThings.I.nowRoomServerUrl = "ws://room";
        var avatar = Driver("a1", "m1");
        GameManager.Instance.CheckAvatarList.Add("a1");
        var got = Listen(VrDispMessageType.WSCONNECTLOST, VrDispMessageType.WSDISCONNECT);

        s.DisConnectSocketIO();

        // WSCONNECTLOST goes out only when the session was online; WSDISCONNECT always, both with
        // the room URL and this component as sender.
        Assert.Equal(wasOnline ? new[] { "WSCONNECTLOST", "WSDISCONNECT" } : new[] { "WSDISCONNECT" }, got.Select(m => m.Type));
        Assert.All(got, m => Assert.Equal(("ws://room", (object)s), (m.Data, m.Sender)));
        Assert.False(io.isonline || io.isinroom || io.IsOnOffline || mStaticThings.I.WsAvatarIsReady);
        // isAdmin is cleared only when the session was online.
        Assert.Equal(!wasOnline, mStaticThings.I.isAdmin);
        Assert.False((bool)Get(s, "sendedready") || (bool)Get(s, "SocketConnectionMark"));
        Assert.Empty(GameManager.Instance.CheckAvatarList);
        Assert.Null(GameManager.Instance.avatarManager.GetAvatarDriver("a1"));
        Engine.Run(0.9f);
        // Socket object survives until one second has passed, is gone by 1.1 s, and the field is
        // cleared.
        Assert.True(socketObj != null);
        Engine.Run(0.2f);
        Assert.True(socketObj == null);
        Assert.Null(Get(s, "socketObj"));
    }

    [Theory]
    [InlineData(true, false, false, false, true)]
    [InlineData(false, false, false, false, false)]
    [InlineData(false, true, false, false, true)]
    [InlineData(false, false, true, false, true)]
    [InlineData(false, false, false, true, true)]
    public void MicMuteButtonUnmutesOnlyWhereTheRoomOrRoleAllows(bool mute, bool voiceUp, bool admin, bool sadmin, bool sent)
    {
        mStaticThings.I.nowRoomVoiceUpEnabled = voiceUp;
        mStaticThings.I.isAdmin = admin;
        mStaticThings.I.sadmin = sadmin;
        var got = Listen(VRVoiceModelEventType.VOICEMUTE, VRVoiceModelEventType.VOICEMUTEMULTOFFTEMP);

        GME.I.MultMic(mute);

        // Muting always sends both messages; unmuting sends them only when room voice-up is on or
        // the user is admin or sadmin.
        Assert.Equal(sent ? new[] { "VOICEMUTE", "VOICEMUTEMULTOFFTEMP" } : new string[0], got.Select(m => m.Type));
        Assert.All(got, m => Assert.Equal(((object)mute, (object)GME.I), (m.Data, m.Sender)));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void TemporaryMicMuteSendsOnlyTheTemporaryMessageFromTheGmeSingleton(bool mute, bool sent)
    {
        var got = Listen(VRVoiceModelEventType.VOICEMUTE, VRVoiceModelEventType.VOICEMUTEMULTOFFTEMP);

        // Called on a second GME, yet the message is sent with the GME.I singleton as sender;
        // unmuting here sends nothing.
        new GameObject("OtherGME").AddComponent<GME>().MultMicTemp(mute);

        Assert.Equal(sent ? new[] { "VOICEMUTEMULTOFFTEMP" } : new string[0], got.Select(m => m.Type));
        Assert.All(got, m => Assert.Equal(((object)mute, (object)GME.I), (m.Data, m.Sender)));
    }
}
