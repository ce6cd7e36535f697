/*
 * Hosts the avatar singletons in a test Unity scene, then checks through messages and key input
 * how the own avatar's pose (Lpose), speeds, chair seating, flight, gravity flips, avatar manager
 * limits and two UI helpers respond. AvatarSceneTest fixes the own avatar id to "me" and offers
 * shortcuts. Singletons creates the animation, custom action and flight controllers before their
 * users. Driver builds an avatar laid out as the controllers expect. LastSent reads the pose in
 * the last frame the avatar manager received. Timed steps are checked by running the engine just
 * short of and just past a clip length.
 */
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using S = AvatarActionController.AvatarActionState;
using D = ETCAxis.DirectAction;

/// <summary>The app's scene hosts the singletons the avatar classes use before their users; the own avatar is "me".</summary>
public abstract class AvatarSceneTest : HostTest
{
    /// <summary>
    /// The id is set before any controller is hosted, so Driver("me") and the chair's AvatarID
    /// checks match the own avatar.
    /// </summary>
    protected AvatarSceneTest() { mStaticThings.I.mAvatarID = "me"; }
    /// <summary>
    /// The local pose lives on CommonVREventController; tests write it to set a starting pose and
    /// read it to see what the controllers chose.
    /// </summary>
    protected static int Lpose { get => CommonVREventController.I.lpose; set => CommonVREventController.I.lpose = value; }
    protected static Transform Root => mStaticThings.I.MainVRROOT;
    protected static T Comp<T>() where T : Component => Root.GetComponent<T>();
    /// <summary>
    /// This is the pose of the newest received frame. Last() throws when nothing has been sent yet,
    /// so use it only after an action that syncs.
    /// </summary>
    protected static int LastSent => AvatarManager.Instance.received.Last().lp;
    protected static void Send(string type, object data) => MessageDispatcher.SendMessageData(type, data);

    /// <summary>
    /// Hosts the animation, custom action and flight controllers in that order. ctrls, when given,
    /// fills the six override controller slots. clips supplies up to three clip sets and any
    /// missing set becomes an empty array, so Singletons() leaves all three empty.
    /// </summary>
    protected static AvatarAnimationController Singletons(AnimatorOverrideController[] ctrls = null, params AnimationClip[][] clips)
    {
        var a = Host<AvatarAnimationController>(ctrls == null ? null : m => { for (int i = 0; i < 6; i++) m.ExtralDataObjs[i].Target = ctrls[i]; });
        Host<AvatarCustomActionController>(m =>
        {
            for (int i = 0; i < 3; i++)
                m.ExtralDataObjs[i].Info = (i < clips.Length ? clips[i] : new AnimationClip[0]).Select(c => new ExtralDataObj { Target = c }).ToArray();
        });
        Host<AvatarFlightController>();
        return a;
    }

    /// <summary>An avatar as the app makes it: its interpolator, a default animator, and a model that holds root/rig with an Animator.</summary>
    protected static CustomAvatarDriver Driver(string id, string rig = "Rig", bool human = false, string gender = "1")
    {
        var d = new GameObject("Avatar_" + id).AddComponent<CustomAvatarDriver>();
        d.avatarId = id; d.gender = gender;
        d.gameObject.AddComponent<TransformInterpolat>();
        Child(d, "DefaultAnimation").gameObject.AddComponent<Animator>();
        // The rig's Animator sits under Model/root, so Rig finds it as root's first child. The
        // human argument sets its Avatar's isHuman.
        Child(d, "Model/root/" + rig).gameObject.AddComponent<Animator>().avatar = new Avatar { isHuman = human };
        // The body mesh bounds are 0.6 by 1.8 by 1; the flight tests expect these to give a
        // capsule of height 1.8, radius 0.5 and centre y 0.9.
        Child(d, "Model/Body").gameObject.AddComponent<SkinnedMeshRenderer>().bounds = new Bounds(Vector3.zero, new Vector3(0.6f, 1.8f, 1f));
        return d;
    }
    protected static Animator Rig(CustomAvatarDriver d) => d.GetAvatarModel().Find("root").GetChild(0).GetComponent<Animator>();
    /// <summary>
    /// Makes n clips named prefix0 to prefix(n-1), all with the same length.
    /// </summary>
    protected static AnimationClip[] Clips(string prefix, int n, float length = 1) =>
        Enumerable.Range(0, n).Select(i => new AnimationClip { name = prefix + i, length = length }).ToArray();
}

public class AvatarActionTests : AvatarSceneTest
{
    static ThirdPersionController Third => ThirdPersionController.Instance;

    /// <summary>
    /// Hosts the singletons and then the agent, filling its panel with the run button and icon, a
    /// jump ETCButton, and the walk and run sprites in slots 0 and 1. One step lets the agent start
    /// before the test acts.
    /// </summary>
    AvatarActionAgent Agent(AnimatorOverrideController[] ctrls = null)
    {
        Singletons(ctrls);
        var a = Host<AvatarActionAgent>(m =>
        {
            var panel = m.ExtralDatas[0].Target;
            panel.Find("ButtonRun/Icon").GetComponent<Image>();
            panel.Find("ButtonRun").gameObject.AddComponent<Button>();
            panel.Find("Button jump").gameObject.AddComponent<ETCButton>();
            m.ExtralDataObjs[0].Target = new Sprite { name = "walk" };
            m.ExtralDataObjs[1].Target = new Sprite { name = "run" };
        });
        Engine.Step();
        return a;
    }
    static void Act(D action, Vector3 dir = default) => AvatarActionController.Instance.doDirectAction((int)action, dir);
    /// <summary>
    /// The chair's forward point is at the given position with yaw 90, so the sit tests expect the
    /// root to end there facing +x.
    /// </summary>
    static AvatarChairMark Chair(Vector3 at)
    {
        var chair = new GameObject("Chair").AddComponent<AvatarChairMark>();
        chair.ForwardTransform = Child(chair, "ForwardTransform");
        chair.ForwardTransform.position = at;
        chair.ForwardTransform.rotation = Quaternion.Euler(0, 90, 0);
        return chair;
    }

    [Fact]
    public void WalkRunToggleByButtonAndShiftSetsSpeedSpriteAndPose()
    {
        var a = Agent();
        // At root scale 2, the run button gives the run sprite, speed 14 and RUN. Releasing shift
        // walks at 7, and pressing shift runs again. The default scale of 1 gives 7 for run in the
        // lock test.
        Root.localScale = new Vector3(2, 2, 2);
        Lpose = (int)S.WALK;
        var run = ED<Transform>(a, 0).Find("ButtonRun");
        run.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("run", run.GetChild(0).GetComponent<Image>().sprite.name);
        Assert.Equal(14f, Third.movejoystick.axisX.speed);
        Assert.Equal((int)S.RUN, Lpose);
        Engine.ReleaseKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.Equal(7f, Third.movejoystick.axisY.speed);
        Assert.Equal((int)S.WALK, Lpose);
        Engine.PressKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.Equal((int)S.RUN, Lpose);
        Assert.Equal("run", run.GetChild(0).GetComponent<Image>().sprite.name);
    }

    /// <summary>
    /// preCheck returns -1 to swallow an input and 0 to let it through, and it may change the pose.
    /// Forward while lying is swallowed but moves to SITDOWN. A side move while lying passes. A
    /// jump is swallowed during a jump. In VR, lying lets forward pass unchanged.
    /// </summary>
    [Theory]
    [InlineData(S.LYING, D.Forword, false, -1, S.SITDOWN)]
    [InlineData(S.LYING, D.Left, false, 0, S.LYING)]
    [InlineData(S.SITDOWN, D.Back, false, -1, S.SITDOWN)]
    [InlineData(S.JUMP, D.happyJump, false, -1, S.JUMP)]
    [InlineData(S.IDLE, D.happyJump, false, 0, S.IDLE)]
    [InlineData(S.LYING, D.Forword, true, 0, S.LYING)]
    public void PreCheckGatesInputByPose(S pose, D action, bool vr, int expected, S after)
    {
        Agent();
        mStaticThings.I.isVRApp = vr;
        Lpose = (int)pose;
        Assert.Equal(expected, AvatarActionController.Instance.preCheck((int)action));
        Assert.Equal((int)after, Lpose);
    }

    /// <summary>
    /// Forward walks and is the only case reported on ActorDirectAction. Left rotates. Right in
    /// third person and the unknown action 99 both stay idle.
    /// </summary>
    [Theory]
    [InlineData(D.Forword, false, S.WALK)]
    [InlineData(D.Left, false, S.ROTATE)]
    [InlineData(D.Right, true, S.IDLE)]
    [InlineData((D)99, false, S.IDLE)]
    public void DirectActionSetsPoseAndReportsMoves(D action, bool thirdPerson, S expected)
    {
        Agent();
        var moves = new List<object>();
        MessageDispatcher.AddListener("ActorDirectAction", m => moves.Add(m.Data));
        Third.thirdPersion = thirdPerson;
        Engine.Run(1.5f);
        Lpose = (int)S.IDLE;
        Act(action, Vector3.forward);
        Assert.Equal((int)expected, Lpose);
        Assert.Equal(action == D.Forword ? new object[] { Vector3.forward } : new object[0], moves);
    }

    [Fact]
    public void JumpSyncsAndReturnsToIdleAfterItsClipTime()
    {
        var got = Recorder.Listen((int)VrDispMessageType.SendRoleState);
        Agent();
        Act(D.happyJump);
        Assert.Equal((int)S.JUMP, Lpose);
        // The jump is synced at once in a SendRoleState frame, and IDLE follows somewhere between
        // 1.2 s and 1.4 s.
        Assert.Equal((int)S.JUMP, ((WsAvatarFrameJian)got.Got.Last().data).lp);
        Engine.Run(1.2f);
        Assert.Equal((int)S.JUMP, Lpose);
        Engine.Run(0.2f);
        Assert.Equal((int)S.IDLE, LastSent);
    }

    [Fact]
    public void SitsOnChairAndStandsUpAfterTheClip()
    {
        Agent();
        Chair(new Vector3(1, 0, 2));
        // Sitting turns the CharacterController off, moves the root to the chair's point facing
        // +x, stores the same seat rotation and syncs LYING.
        Send(AvatarActionAgent.SelfSitOnChairCommand, Object.FindObjectOfType<AvatarChairMark>().gameObject);
        Assert.False(Comp<CharacterController>().enabled);
        Assert.Equal(new Vector3(1, 0, 2), Root.position);
        Assert.True((Root.forward - Vector3.right).magnitude < 1e-4f);
        Assert.True((AvatarManager.Instance.selfSitRotation * Vector3.forward - Vector3.right).magnitude < 1e-4f);
        Assert.Equal(new Vector3(1, 0, 2), Third.GetAvatarBody(false).position);
        Assert.Equal((int)S.LYING, LastSent);
        // Standing up syncs SITDOWN and turns the controller back on; IDLE follows between 2.2 s
        // and 2.3 s.
        Send(AvatarActionAgent.SelfStandUpFromChair, null);
        Assert.Equal((int)S.SITDOWN, LastSent);
        Assert.True(Comp<CharacterController>().enabled);
        Engine.Run(2.2f);
        Assert.Equal((int)S.SITDOWN, Lpose);
        Engine.Run(0.1f);
        Assert.Equal((int)S.IDLE, LastSent);
    }

    [Theory]
    [InlineData(VrDispMessageType.PlayerPlaceTo)]
    [InlineData(VrDispMessageType.PlayerTeleport)]
    public void MovedWhileSeatedStandsUpAtOnce(VrDispMessageType msg)
    {
        Agent();
        Lpose = (int)S.LYING;
        // Placing or teleporting a seated avatar changes it to SITDOWN at once, and it is IDLE
        // within 0.2 s.
        Send(msg.ToString(), null);
        Assert.Equal((int)S.SITDOWN, Lpose);
        Engine.Run(0.2f);
        Assert.Equal((int)S.IDLE, Lpose);
    }

    [Theory]
    [InlineData("UserLeftChannel")]
    [InlineData("SceneAssetLoadEnd")]
    public void LeavingResetsPoseAndController(string msg)
    {
        Agent();
        Lpose = (int)S.LYING;
        Comp<CharacterController>().enabled = false;
        // Leaving the channel or finishing a scene load returns the pose to IDLE and turns the
        // controller back on.
        Send(msg, null);
        Assert.Equal((int)S.IDLE, Lpose);
        Assert.True(Comp<CharacterController>().enabled);
    }

    [Theory]
    [InlineData("0", 3.1f)]
    [InlineData("1", 2.2f)]
    public void FemaleAvatarStandsUpMoreSlowly(string gender, float seated)
    {
        Agent();
        // The gender is read from PlayerPrefs when the avatar model is set. Gender "0" is still
        // SITDOWN at 3.1 s, while gender "1" leaves it after 2.2 s; both are IDLE 0.2 s later.
        PlayerPrefs.SetString("ChooseGlbGender", gender);
        Send(VrDispMessageType.UserSetAvatarGlb.ToString(), null);
        Lpose = (int)S.LYING;
        Send(AvatarActionAgent.SelfStandUpFromChair, null);
        Engine.Run(seated);
        Assert.Equal((int)S.SITDOWN, Lpose);
        Engine.Run(0.2f);
        Assert.Equal((int)S.IDLE, Lpose);
    }

    [Fact]
    public void MoveLockForcesRunAndRefusesWalk()
    {
        Agent();
        Lpose = (int)S.WALK;
        // LOCKRUN forces RUN, and releasing shift does not return to walking.
        Send(AvatarActionAgent.LockAvatarMoveActionMode, AvatarActionAgent.AvatarMoveLockMode.LOCKRUN);
        Assert.Equal((int)S.RUN, Lpose);
        Engine.ReleaseKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.Equal((int)S.RUN, Lpose);
        Assert.Equal(7f, Third.movejoystick.axisX.speed);
    }

    [Fact]
    public void ActionLockKeepsPoseAndLetsItRotate()
    {
        Agent();
        // Locking copies the current pose 0x4005 to CustomSupportRotatePose and makes the jump
        // leave the pose as it is. Unlocking writes -10 there.
        Lpose = 0x4005;
        Send(AvatarActionAgent.LockCurrentActionMode, true);
        Assert.Equal(0x4005, AvatarAnimationController.Instance.CustomSupportRotatePose);
        Act(D.happyJump);
        Assert.Equal(0x4005, Lpose);
        Send(AvatarActionAgent.LockCurrentActionMode, false);
        Assert.Equal(-10, AvatarAnimationController.Instance.CustomSupportRotatePose);
    }

    [Fact]
    public void ChangeMoveStateSetsAndSyncsPose()
    {
        Agent();
        // A raw pose value such as 128 is both set and synced as given.
        Send("ChangeAvatarMoveState", 128);
        Assert.Equal(128, LastSent);
    }

    [Theory]
    [InlineData(typeof(AvatarLoder))]
    [InlineData(typeof(AvatarActionAgent))]
    public void DestroyModelByIdReachesTheLoader(System.Type type)
    {
        // Whichever of the two types is hosted, DestroyModelByID reaches the model loader manager
        // exactly once.
        GeneralScriptBehaviour.Host(new GameObject(type.Name), type);
        Engine.Step();
        Send("DestroyModelByID", "u7");
        Assert.Equal(new[] { "u7" }, AvatarModelLoaderMgr.Instance.destroyedModels);
    }

    [Fact]
    public void PanelWatchIdlesOnHideAndLetsTheJumpFall()
    {
        var a = Agent();
        // The jump button is placed at (-145, 50). Hiding the panel syncs IDLE on the next frame
        // and zeroes any pending jump axis.
        Assert.Equal(new Vector3(-145, 50, 0), ED<Transform>(a, 0).Find("Button jump").GetComponent<RectTransform>().anchoredPosition3D);
        Lpose = (int)S.WALK;
        ED<Transform>(a, 0).gameObject.SetActive(false);
        Third.jumpbutton.axis.isJump = true;
        Third.jumpbutton.axis.axisValue = 1;
        Engine.Step();
        Assert.Equal((int)S.IDLE, LastSent);
        Assert.Equal(0, Third.jumpbutton.axis.axisValue);
    }

    [Fact]
    public void OwnAvatarsClipLengthsTimeTheActions()
    {
        var d = Driver("me");
        var clips = new[] { new AnimationClip { name = "LYING", length = 4 }, new AnimationClip { name = "JUMP", length = 2 } };
        // All six override controllers carry the own avatar's clips, and their lengths set the
        // timing: the 2 s JUMP is still on at 1.9 s, and the 4 s LYING keeps SITDOWN until between
        // 3.9 s and 4.1 s.
        Agent(Enumerable.Range(0, 6).Select(_ => new AnimatorOverrideController { animationClips = clips }).ToArray());
        Send(VrDispMessageType.DISP_MSG_NEW_AVATAR_LOADED.ToString(), d.transform);
        Act(D.happyJump);
        Engine.Run(1.9f);
        Assert.Equal((int)S.JUMP, Lpose);
        Lpose = (int)S.LYING;
        Send(AvatarActionAgent.SelfStandUpFromChair, null);
        Engine.Run(3.9f);
        Assert.Equal((int)S.SITDOWN, Lpose);
        Engine.Run(0.2f);
        Assert.Equal((int)S.IDLE, Lpose);
    }

    [Fact]
    public void FlightModeSwapsControllerForFreeBodyAndClampsAltitude()
    {
        Driver("me");
        Singletons();
        Engine.Step();
        // Flight turns the CharacterController off, enables a capsule sized from the mesh, and
        // makes the rigidbody free with no gravity, mass 100 and drag 10.
        Send(AvatarFlightController.ChangeAvatarFlightModeReq, new FlightInfo { IsStartFlightMode = true, minPosY = -1, maxPosY = 3 });
        Assert.False(Comp<CharacterController>().enabled);
        var (c, r) = (Comp<CapsuleCollider>(), Comp<Rigidbody>());
        Assert.Equal((true, 1.8f, 0.5f, new Vector3(0, 0.9f, 0)), (c.enabled, c.height, c.radius, c.center));
        Assert.Equal((false, false, 100f, 10f, 10f), (r.isKinematic, r.useGravity, r.mass, r.drag, r.angularDrag));
        // Each frame clamps y to between minPosY and maxPosY, so 8 becomes 3 and -5 becomes -1.
        Root.position = new Vector3(1, 8, 0);
        Engine.Step();
        Assert.Equal(new Vector3(1, 3, 0), Root.position);
        Root.position = new Vector3(1, -5, 0);
        Engine.Step();
        Assert.Equal(-1, Root.position.y);
        // Ending flight turns the controller back on, disables the capsule, makes the rigidbody
        // kinematic and stops clamping, so y 8 stays 8.
        Send(AvatarFlightController.ChangeAvatarFlightModeReq, new FlightInfo { IsStartFlightMode = false });
        Assert.True(Comp<CharacterController>().enabled);
        Assert.False(Comp<CapsuleCollider>().enabled);
        Assert.True(Comp<Rigidbody>().isKinematic);
        Root.position = new Vector3(1, 8, 0);
        Engine.Step();
        Assert.Equal(8, Root.position.y);
    }

    [Fact]
    public void FlyingForwardPitchesToTheCameraAndMovesTheBody()
    {
        var d = Driver("me");
        Agent();
        mStaticThings.I.thirdPersonCamera.eulerAngles = new Vector3(30, 0, 0);
        // Outside flight, a forward action leaves the root where it is. In flight it moves the
        // root by the given vector and pitches both root and avatar to the camera's 30 degrees.
        Act(D.Forword, new Vector3(0, 0, 2));
        Assert.Equal(Vector3.zero, Root.position);
        Send(AvatarFlightController.ChangeAvatarFlightModeReq, new FlightInfo { IsStartFlightMode = true, minPosY = -10, maxPosY = 10 });
        Act(D.Forword, new Vector3(0, 0, 2));
        Assert.Equal(new Vector3(0, 0, 2), Root.position);
        Assert.Equal(30, Root.eulerAngles.x, 3);
        Assert.Equal(30, d.transform.eulerAngles.x, 3);
    }

    [Fact]
    public void CapsuleIsSizedFromTheOwnModelsMesh()
    {
        Driver("me");
        var f = Host<AvatarFlightController>();
        // Sizing adds no capsule. Once a capsule exists, it is sized from the mesh bounds.
        f.OnChangeCapsuleColliderSize();
        Assert.Null(Comp<CapsuleCollider>());
        var c = Root.gameObject.AddComponent<CapsuleCollider>();
        f.OnChangeCapsuleColliderSize();
        Assert.Equal((1.8f, 0.5f, new Vector3(0, 0.9f, 0)), (c.height, c.radius, c.center));
    }

    [Theory]
    [InlineData(1.5f, false, true)]
    [InlineData(3f, false, false)]
    [InlineData(1.5f, true, false)]
    public void ClickedChairNearByIsTakenAndReleased(float distance, bool vr, bool sits)
    {
        Agent();
        Host<AvatarSitChairController>();
        Engine.Step();
        mStaticThings.I.isVRApp = vr;
        var chair = Chair(new Vector3(distance, 0, 0));
        // Clicking something that is not a chair leaves the normal pose. A chair is taken only
        // outside VR and within reach: at 1.5 m the avatar sits, at 3 m it does not.
        Send(VRPointObjEventType.VPOET_Click.ToString(), new GameObject("Table"));
        Assert.Equal((int)mLocalpose.cp_Normal, Lpose);
        Send(VRPointObjEventType.VPOET_Click.ToString(), chair.gameObject);
        Assert.Equal(sits ? "me" : "", chair.AvatarID);
        Assert.Equal(sits ? (int)S.LYING : (int)mLocalpose.cp_Normal, Lpose);
    }

    [Theory]
    [InlineData("SelfStandUpFromChair")]
    [InlineData("d_Msg_MyLeaveChannelRsp")]
    [InlineData("d_Msg_MyEnterRoomSuccess")]
    public void ChairIsReleasedOnStandUpOrRoomChange(string msg)
    {
        Agent();
        Host<AvatarSitChairController>();
        Engine.Step();
        var chair = Chair(Vector3.zero);
        Send(VRPointObjEventType.VPOET_Click.ToString(), chair.gameObject);
        Assert.Equal("me", chair.AvatarID);
        // Standing up, leaving the channel or entering a room each clear the chair's AvatarID.
        Send(msg, null);
        Assert.Equal("", chair.AvatarID);
    }

    [Fact]
    public void GravityFlipTweensTheGroupToTheStationAndResendsTheFrame()
    {
        var d = Driver("me");
        Host<ThirdPersonFlipAnimation>();
        Engine.Step();
        var limits = new List<object>();
        MessageDispatcher.AddListener("LimitMove", m => limits.Add(m.Data));
        var frames = Recorder.Listen((int)HFrameWorkMgr.WsMsgType.E_WsMsg_FrameEvent);
        var point = new GameObject("Station").transform;
        point.position = new Vector3(0, 5, 0);
        ThirdPersionController.CurFlipDir = FlipDir.FD_Left;
        // The flip moves the body into a FlipGroup, stops its interpolation and reports Flipping,
        // then tweens it to the station point (0, 5, 0).
        Third.OnChangeGravityCallback(new FlipStationData { flipto = FlipDir.FD_Left, dicJumpPoint = { new FlipPointData { dir = FlipDir.FD_Left, jumpPoint = point } } });
        Assert.True(Third.UseAvatarGravity && Third.IsThirdPersionMode() && mStaticThings.I.IsFliping);
        Engine.Run(1.1f);
        Assert.Equal((int)mLocalpose.cp_Flipping, Lpose);
        Assert.Equal("FlipGroup", Third.GetAvatarBody(false).parent.name);
        Assert.False(d.GetComponent<TransformInterpolat>().enabled);
        Engine.Run(1f);
        // LimitMove is sent as true and then false. Over 40 frames are resent during the tween.
        // The body ends on a capsule of height 0 and radius 0.4 with the controller off, and
        // third-person mode ends 0.6 s later.
        Assert.Equal(new object[] { true, false }, limits);
        Assert.Equal((int)mLocalpose.cp_Normal, Lpose);
        Assert.True((d.transform.position - new Vector3(0, 5, 0)).magnitude < 0.05f);
        Assert.Null(Third.GetAvatarBody(false).parent);
        Assert.True(d.GetComponent<TransformInterpolat>().enabled && !mStaticThings.I.IsFliping);
        Assert.True(frames.Got.Count > 40);
        Assert.False(Third.GetAvatarBody(true).GetComponent<CharacterController>().enabled);
        var c = Third.GetAvatarBody(true).GetComponent<CapsuleCollider>();
        Assert.Equal((true, 0f, 0.4f), (c.enabled, c.height, c.radius));
        Engine.Run(0.6f);
        Assert.False(Third.IsThirdPersionMode());
    }

    [Fact]
    public void FlipStationWithoutAPointForTheDirectionFreesThePlayer()
    {
        Host<ThirdPersonFlipAnimation>();
        Engine.Step();
        var limits = new List<object>();
        MessageDispatcher.AddListener("LimitMove", m => limits.Add(m.Data));
        // With no jump point for the direction, the flip still sends true then false on LimitMove,
        // and the controller comes back within 1.1 s.
        Third.OnChangeGravityCallback(new FlipStationData { flipto = FlipDir.FD_Left });
        Engine.Run(1.1f);
        Assert.Equal(new object[] { true, false }, limits);
        Assert.True(Comp<CharacterController>().enabled && !mStaticThings.I.IsFliping);
    }

    [Theory]
    [InlineData(FlipDir.FD_Left, false)]
    [InlineData(FlipDir.FD_Right, false)]
    [InlineData(FlipDir.FD_Up, true)]
    public void ViewModeChangeSwapsColliderBySide(FlipDir dir, bool controller)
    {
        Host<ThirdPersonFlipAnimation>();
        Engine.Step();
        // Left and right sides replace the CharacterController with a capsule of height 0 and
        // radius 0.4. Up keeps the controller and never adds a capsule.
        ThirdPersionController.CurFlipDir = dir;
        Third.SetPersionViewMode(ThirdPersionController.PersionViewModeState.vpvms_ThirdPersionParallelism);
        Assert.Equal(controller, Comp<CharacterController>().enabled);
        var c = Comp<CapsuleCollider>();
        if (controller) Assert.Null(c); else Assert.Equal((0f, 0.4f, true), (c.height, c.radius, c.enabled));
    }

    [Theory]
    [InlineData("d_Msg_MyLeaveChannelRsp")]
    [InlineData("d_Msg_MyEnterRoomSuccess")]
    public void RoomChangeResetsGravity(string msg)
    {
        Host<ThirdPersonFlipAnimation>();
        Engine.Step();
        FlipStationData reset = null;
        MessageDispatcher.AddListener("ResetGravityDirection", m => reset = (FlipStationData)m.Data);
        ThirdPersonCameraController.gravityDirect = Vector3.right;
        // Leaving or entering a room sets gravity back to down and broadcasts a reset whose flipto
        // is FD_None.
        Send(msg, null);
        Assert.Equal(-Vector3.up, ThirdPersonCameraController.gravityDirect);
        Assert.Equal(FlipDir.FD_None, reset.flipto);
    }

    [Theory]
    [InlineData("a", 0.6f, 100, 50)]
    [InlineData("w", 0.2f, 200, 200)]
    [InlineData("m", 0.2f, 100, 100)]
    [InlineData("x", 1f, 150, 50)]
    [InlineData("i", 0.6f, 50, 8)]
    public void StartAppliesConfigByScenePrefix(string prefix, float interval, int maxShow, int maxPersonal)
    {
        // Memory is set to 2048 MB first, since caps can depend on it. The scene prefix then picks
        // the loader interval and the show and personal caps. Download and timer settings are the
        // same for every prefix.
        SystemInfo.systemMemorySize = 2048;
        mStaticThings.I.now_ScenePrefix = prefix;
        Host<AvatarManagerConfigController>();
        Engine.Step();
        var m = AvatarManager.Instance;
        Assert.Equal((interval, maxShow, maxPersonal, true, true), m.loaderConfig);
        Assert.Equal((true, 3, 25, "1d3f1a8f-168a-4a64-b48a-36436db9ade4", "2511129e-3f50-4fb1-9797-e1493b1a01f9"), m.downloadConfig);
        Assert.Equal((10, 60), m.timer);
    }

    [Theory]
    [InlineData(1024, 8)]
    [InlineData(4096, 16)]
    [InlineData(6144, 25)]
    [InlineData(32768, 25)]
    public void AvatarCapScalesWithMemory(int mb, int cap)
    {
        // The cap of 25 is lowered on small memory: 1024 MB gives 8, 4096 MB gives 16, and 6144 MB
        // or more keeps 25.
        SystemInfo.systemMemorySize = mb;
        Assert.Equal(cap, AvatarManagerConfigController.GetMaxAvatarCountAccMemory(25));
    }

    [Fact]
    public void LoadedFbxAvatarIsRenamedAndScaled()
    {
        Host<Main_UI.AvatarLoadTest>();
        var fbx = new GameObject("fbx");
        // A loaded FBX object is renamed to a fixed display name and scaled to 2.
        Send(VrDispMessageType.MsgLoadFbxAvatar.ToString(), fbx);
        Assert.Equal(("王小明", new Vector3(2, 2, 2)), (fbx.name, fbx.transform.localScale));
    }

    [Fact]
    public void AdminListAddsRowsRemovesOfflineAndClearsOnLeave()
    {
        var prefab = new GameObject("Row").AddComponent<AvartarButtonMark>();
        Child(prefab, "Name").gameObject.AddComponent<Text>();
        var admin = Host<AdminAvatarManageController>(m => { m.ExtralDatas[0].Target = prefab.transform; var _ = m.ExtralDatas[1].Target; });
        var panel = ED<Transform>(admin, 1);
        string[] Rows() => panel.Cast<Transform>().Select(t => t.name).ToArray();
        // Rows are named by avatar id. A frame with ae false shows its name in red and others in
        // white. The first row becomes the selected avatar, and the prefab itself stays blank.
        Send("WsAvatarOnline", new WsAvatarFrame { id = "u1", name = "Ann", ae = false });
        Send("WsAvatarOnline", new WsAvatarFrame { id = "u2", name = "Bob" });
        Engine.Step();
        Assert.Equal(new[] { "u1", "u2" }, Rows());
        var row = panel.Find("u1").GetComponent<AvartarButtonMark>();
        Assert.Equal(("Ann", Color.red, "u1"), (row.avatarname.text, row.avatarname.color, row.avatar.id));
        Assert.Equal(Color.white, panel.Find("u2").GetComponent<AvartarButtonMark>().avatarname.color);
        Assert.Equal("u1", mStaticThings.I.NowSelectedAvararid);
        Assert.Equal("", prefab.avatarname.text);
        // u2's offline message, sent with true, removes its row, while u1's, sent with false,
        // leaves it. Leaving the room then clears every row.
        MessageDispatcher.SendMessage(false, "WsAvatarOffline", "u1");
        MessageDispatcher.SendMessage(true, "WsAvatarOffline", "u2");
        Engine.Step();
        Assert.Equal(new[] { "u1" }, Rows());
        Send("WsAvatarLeaveRoom", null);
        Engine.Step();
        Assert.Empty(Rows());
    }

    [Theory]
    [InlineData(true, true, true, StereoTargetEyeMask.Both)]
    [InlineData(true, false, false, StereoTargetEyeMask.Both)]
    [InlineData(false, true, false, StereoTargetEyeMask.Left)]
    [InlineData(false, false, false, StereoTargetEyeMask.Both)]
    public void PreviewCameraFitsThePlatform(bool mobile, bool vr, bool vrCamera, StereoTargetEyeMask eye)
    {
        // The VR preview camera is active only on mobile VR, and the other camera is used in every
        // other case. The eye mask is Left only for non-mobile VR and Both otherwise.
        mStaticThings.I.ismobile = mobile;
        mStaticThings.I.isVRApp = vr;
        var fit = Host<Main_UI.AvatarCameraPlatformFit>();
        Engine.Step();
        Assert.Equal((vrCamera, !vrCamera), (ED<Transform>(fit, 0).gameObject.activeSelf, ED<Transform>(fit, 1).gameObject.activeSelf));
        Assert.Equal(eye, ED<Camera>(fit, 0).stereoTargetEye);
    }
}
