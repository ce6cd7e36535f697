/*
 * Tests for avatar animation. Most tests register the singletons with six controllers and optional
 * dance, speak and custom clip sets, then step the engine once so they start. Next they build a
 * driver, announce it with the new-avatar-loaded message, and push network frames through
 * AvatarManager.RecieveWsAvatar. The assertions read the animator that Rig returns, the driver's
 * show state, and the animation type kept per avatar id. A frame only drives an avatar that has
 * already been announced as loaded, so the tests keep that order of calls.
 */
using System.Linq;
using com.ootii.Messages;
using HotFix_Project;
using RootMotion.FinalIK;
using UnityEngine;
using Xunit;

public class AvatarAnimationTests : AvatarSceneTest
{
    /// <summary>
    /// Six override controllers named ctrl0 to ctrl5, each with one CustomAction clip. The rig and
    /// gender cases pick among them by index: a generic rig gets 0, a CC or unrecognised humanoid
    /// rig with gender "1" gets 3, and a CN rig with gender "0" gets 4.
    /// </summary>
    static AnimatorOverrideController[] Ctrls() => Enumerable.Range(0, 6)
        .Select(i => new AnimatorOverrideController { name = "ctrl" + i, animationClips = new[] { new AnimationClip { name = "CustomAction" } } }).ToArray();
    /// <summary>
    /// The driver's transform is the message data, and it identifies which avatar has finished
    /// loading.
    /// </summary>
    static void Loaded(CustomAvatarDriver d) => Send(VrDispMessageType.DISP_MSG_NEW_AVATAR_LOADED.ToString(), d.transform);
    /// <summary>
    /// A frame that carries only an id and a pose value. Position, rotation and scale keep their
    /// defaults, so these tests check the animator alone.
    /// </summary>
    static void Frame(string id, int lp) => AvatarManager.Instance.RecieveWsAvatar(new WsAvatarFrameJian { id = id, lp = lp });

    /// <summary>
    /// "Rig_X" is humanoid but matches neither CC nor CN, and it is expected to fall back to
    /// Humanoid_CC with the CC controller.
    /// </summary>
    [Theory]
    [InlineData("Rig", false, "0", 0, ModelAnimationType.Generic)]
    [InlineData("Rig_CC", true, "1", 3, ModelAnimationType.Humanoid_CC)]
    [InlineData("Rig_CN", true, "0", 4, ModelAnimationType.Humanoid_CN)]
    [InlineData("Rig_X", true, "1", 3, ModelAnimationType.Humanoid_CC)]
    public void LoadedAvatarGetsHiddenAnimatorWithGenderedController(string rig, bool human, string gender, int ctrl, ModelAnimationType type)
    {
        var ctrls = Ctrls();
        var anim = Singletons(ctrls);
        Engine.Step();
        var d = Driver("u1", rig, human, gender);
        // A VRIK component is added before loading so the test can check that loading switches it
        // off.
        var ik = d.GetAvatarModel().gameObject.AddComponent<VRIK>();
        Loaded(d);
        Assert.Equal(ForceShowAvatarType.HIDE, d.forceShow);
        Assert.False(ik.enabled);
        Assert.Equal(type, anim.GetModelAnimationType("u1"));
        Assert.Same(ctrls[ctrl], Rig(d).runtimeAnimatorController);
        Assert.Equal(AnimatorCullingMode.AlwaysAnimate, Rig(d).cullingMode);
        Assert.True(AvatarActionController.Instance.animatorEnabled[d]);
    }

    [Fact]
    public void DefaultAnimationClipsOverrideTheControllerAndSpeedsAreSampled()
    {
        var ctrls = Ctrls();
        Singletons(ctrls);
        Engine.Step();
        var d = Driver("u1");
        // The DefaultAnimation child's animator is the source of the avatar's own clips and of the
        // playback speed that is sampled.
        var def = d.transform.Find("DefaultAnimation").GetComponent<Animator>();
        var own = new AnimationClip { name = "CustomAction", length = 2 };
        def.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { own, new AnimationClip { name = "WALK" } } };
        Loaded(d);
        var c = (AnimatorOverrideController)Rig(d).runtimeAnimatorController;
        // The rig gets a fresh override controller rather than the shared controller from the
        // list, so that avatar-specific clips never leak into other avatars.
        Assert.NotSame(ctrls[1], c);
        Assert.Same(own, c["CustomAction"]);
        def.Play("WALK");
        def.speed = 1.5f;
        Engine.Step();
        // The speed of 1.5 set on the default animator one step earlier shows up on the rig only
        // once a frame arrives.
        Frame("u1", 2);
        Assert.Equal(1.5f, Rig(d).speed);
    }

    [Fact]
    public void AvatarLoadedBeforeItsModelGetsItsAnimatorWithTheFirstFrame()
    {
        Singletons(Ctrls());
        Engine.Step();
        var d = Driver("u1");
        var model = d.transform.Find("Model");
        // Detaching the model means it cannot be found when the loaded message arrives.
        // Reattaching it before the first frame checks that the frame assigns the controller that
        // was skipped.
        model.SetParent(null, false);
        Loaded(d);
        model.SetParent(d.transform, false);
        Frame("u1", 2);
        Assert.NotNull(Rig(d).runtimeAnimatorController);
    }

    [Fact]
    public void CustomActionKeepsTheDefaultClipOverrides()
    {
        var ctrls = Ctrls();
        // The controller the driver receives has a WALK slot next to CustomAction, so the avatar's
        // own WALK clip has a slot to override.
        ctrls[1].animationClips = new[] { new AnimationClip { name = "CustomAction" }, new AnimationClip { name = "WALK" } };
        Singletons(ctrls, Clips("dance", 2), Clips("speak", 4), Clips("custom", 4));
        Engine.Step();
        var d = Driver("u1");
        var walk = new AnimationClip { name = "WALK" };
        d.transform.Find("DefaultAnimation").GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { walk } };
        Loaded(d);
        // 0x4014 is a custom-action pose. Applying the custom clip must not replace the WALK
        // override that was taken from the default animator.
        Frame("u1", 0x4014);
        Assert.Same(walk, ((AnimatorOverrideController)Rig(d).runtimeAnimatorController)["WALK"]);
    }

    /// <summary>
    /// Each case sets PlayParam to the raw pose value. Pose 2 plays no named state, 0x10000 plays
    /// FallAni, and 0x4014 plays CustomActionAni with custom clip 1 in the CustomAction slot.
    /// </summary>
    [Theory]
    [InlineData(2, "")]
    [InlineData(0x10000, "FallAni")]
    [InlineData(0x4014, "CustomActionAni")]
    public void NetworkPoseDrivesTheAnimatorAndShowsTheModel(int lp, string played)
    {
        var custom = Clips("custom", 4);
        Singletons(Ctrls(), Clips("dance", 2), Clips("speak", 4), custom);
        Engine.Step();
        var d = Driver("u1");
        Loaded(d);
        Frame("u1", lp);
        Assert.Equal(lp, Rig(d).GetInteger("PlayParam"));
        Assert.Equal(played, Rig(d).stateName);
        Assert.Equal(ForceShowAvatarType.SHOW, d.forceShow);
        if (lp == 0x4014) Assert.Same(custom[1], ((AnimatorOverrideController)Rig(d).runtimeAnimatorController)["CustomAction"]);
    }

    [Fact]
    public void ReactivatedModelReplaysTheLastPose()
    {
        Singletons(Ctrls());
        Engine.Step();
        var d = Driver("u1");
        Loaded(d);
        Frame("u1", 1);
        var idle = AvatarActionController.AvatarActionState.IdleAni.ToString();
        // Pose 1 fires the IdleAni trigger. The triggers are cleared and 0.3 s is run, which shows
        // the trigger is not re-fired while the model stays active.
        Assert.Contains(idle, Rig(d).triggers);
        Rig(d).triggers.Clear();
        Engine.Run(0.3f);
        Assert.Empty(Rig(d).triggers);
        // Turning the model off for one step and back on must fire the last pose's trigger again.
        d.GetAvatarModel().gameObject.SetActive(false);
        Engine.Step();
        d.GetAvatarModel().gameObject.SetActive(true);
        Engine.Step();
        Assert.Contains(idle, Rig(d).triggers);
    }

    [Fact]
    public void WalkingPoseIsReevaluatedEveryTenFrames()
    {
        Singletons(Ctrls());
        Engine.Step();
        var d = Driver("u1");
        Loaded(d);
        Frame("u1", 2);
        // PlayParam is forced back to 0. Within 0.2 s of engine time the walking pose has been
        // re-applied from the last frame.
        Rig(d).SetInteger("PlayParam", 0);
        Engine.Run(0.2f);
        Assert.Equal(2, Rig(d).GetInteger("PlayParam"));
    }

    /// <summary>
    /// With no event, pose 4 after pose 2 plays nothing yet. A resume (Engine.Pause(false)) or a
    /// reconnect message makes the next frame play RUN at once.
    /// </summary>
    [Theory]
    [InlineData("", "")]
    [InlineData("pause", "RUN")]
    [InlineData("reconnect", "RUN")]
    public void ResumeOrReconnectPlaysTheNextPoseAtOnce(string evt, string played)
    {
        Singletons(Ctrls());
        Engine.Step();
        var d = Driver("u1");
        Loaded(d);
        Frame("u1", 2);
        if (evt == "pause") Engine.Pause(false);
        if (evt == "reconnect") Send(VrDispMessageType.DISP_MSG_RECONNECTED.ToString(), null);
        Frame("u1", 4);
        Assert.Equal(played, Rig(d).stateName);
    }

    [Theory]
    [InlineData("DeleteCustomAvatarWSDriver")]
    [InlineData("DestroyAvatarMesh")]
    public void RemovedAvatarsAnimationIsTornDown(string msg)
    {
        var anim = Singletons(Ctrls());
        Engine.Step();
        var d = Driver("u1", "Rig_CC", true);
        Loaded(d);
        Assert.Equal(ModelAnimationType.Humanoid_CC, anim.GetModelAnimationType("u1"));
        // DestroyAvatarMesh is sent with the driver as sender. The delete message instead carries
        // the avatar id as data.
        if (msg == "DestroyAvatarMesh") MessageDispatcher.SendMessage(d, msg, null);
        else Send(msg, "u1");
        Assert.False(Rig(d).enabled);
        Assert.Equal(ModelAnimationType.Generic, anim.GetModelAnimationType("u1"));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void VrOrUnanimatedAvatarIsShownWithIkAndHalfBodyLegsHidden(bool vr, bool animated)
    {
        Singletons(Ctrls());
        Engine.Step();
        var d = Driver("u1");
        d.useAnimation = animated;
        var ik = d.GetAvatarModel().gameObject.AddComponent<VRIK>();
        d.gameObject.AddComponent<CustomAvatarMarker>();
        Child(d, "Model/HTML/leg"); Child(d, "Model/HTML/root");
        Send(VrDispMessageType.INIT_NEW_AVATAR.ToString(), new WsAvatarFrame { id = "u1", vr = vr });
        Loaded(d);
        // In both cases the IK head floor is 0, the avatar is shown, the HTML leg and root
        // children are hidden, and no controller is assigned.
        Assert.Equal((0f, ForceShowAvatarType.Show), (ik.solver.spine.minHeadHeight, d.forceShow));
        var html = d.GetAvatarBodyPart(AvatarBodyPartType.HTML);
        Assert.False(html.Find("leg").gameObject.activeSelf || html.Find("root").gameObject.activeSelf);
        Assert.Null(Rig(d).runtimeAnimatorController);
    }

    /// <summary>
    /// Cases: the local avatar id "me" is moved at once, while other avatars are queued for
    /// position interpolation. A rotation target is queued for pose 1, or when animation is off.
    /// Scale is always queued.
    /// </summary>
    [Theory]
    [InlineData("u2", 1, true, false, true)]
    [InlineData("me", 1, true, true, true)]
    [InlineData("u2", 2, true, false, false)]
    [InlineData("u2", 2048, true, false, false)]
    [InlineData("u2", 2, false, false, true)]
    public void SyncedFrameSetsInterpolationTargets(string id, int lp, bool animated, bool placed, bool rotates)
    {
        Singletons();
        Engine.Step();
        var d = Driver(id);
        d.useAnimation = animated;
        var f = new WsAvatarFrameJian { id = id, lp = lp, wp = new Vector3(1, 0, 1), wr = Quaternion.Euler(0, 90, 0), ws = new Vector3(2, 2, 2) };
        AvatarManager.Instance.RecieveWsAvatar(f);
        var ip = d.GetInterpolatControl();
        Assert.Equal(placed, d.transform.position == f.wp);
        Assert.Equal(!placed, ip.positions.ContainsKey(d.transform));
        Assert.Equal(rotates, ip.rotations.ContainsKey(d.transform));
        Assert.Equal(f.ws, ip.scales[d.transform]);
        // Euler(0, 90, 0) turns forward (0,0,1) into (1,0,0). For pose 2048 the rotation is
        // applied directly instead of being interpolated.
        if (lp == 2048) Assert.True((d.transform.forward - Vector3.right).magnitude < 1e-4f);
    }

    [Fact]
    public void AccessorsAnswerFromHostAndPlatform()
    {
        var anim = Singletons();
        // The controller reported is the very one on the action controller's default animator.
        Assert.Same(AvatarActionController.Instance.GetDefaultAnimator().runtimeAnimatorController, anim.GetAnimatorController());
        Assert.True(anim.SelfUseAvatarAnimation());
        // Once the app is marked as a VR app, the local avatar no longer uses avatar animation.
        mStaticThings.I.isVRApp = true;
        Assert.False(anim.SelfUseAvatarAnimation());
    }

    /// <summary>
    /// Each request maps an index to a pose value. Dancing 2 gives 0x4001, dancing 11 gives 0x4000,
    /// dancing 0 gives 1, and speak 1 gives 0x400A. Custom 3 gives 0x4016. Custom 1 sent twice
    /// gives 0x4014 + 500.
    /// </summary>
    [Theory]
    [InlineData("AvatarDancingReq", 2, false, 0x4001)]
    [InlineData("AvatarDancingReq", 11, false, 0x4000)]
    [InlineData("AvatarDancingReq", 0, false, 1)]
    [InlineData("AvatarSpeakActionReq", 1, false, 0x400A)]
    [InlineData("AvatarLorvivelCustomReq", 3, false, 0x4016)]
    [InlineData("AvatarLorvivelCustomReq", 1, true, 0x4014 + 500)]
    public void ActionRequestSetsPoseAndSendsTheFrame(string msg, int index, bool twice, int lpose)
    {
        var custom = Clips("custom", 4);
        // The first custom clip carries a replayable name, which matters to the case that sends
        // the same custom request twice.
        custom[0].name = "Wave_Replayable";
        var got = Recorder.Listen(0x327);
        Singletons(null, Clips("dance", 2), Clips("speak", 4), custom);
        Engine.Step();
        if (twice) Send(msg, index);
        Send(msg, index);
        // The pose must agree in three places: the local pose, the last frame recorded on channel
        // 0x327, and the last value sent.
        Assert.Equal(lpose, Lpose);
        Assert.Equal(lpose, ((WsAvatarFrameJian)got.Got.Last().data).lp);
        Assert.Equal(lpose, LastSent);
    }

    [Theory]
    [InlineData(0x4014, ModelAnimationType.Generic, 0, "c0")]
    [InlineData(0x4015, ModelAnimationType.Generic, 1, "c3")]
    [InlineData(0x4014, ModelAnimationType.Humanoid_CC, 0, "c4")]
    [InlineData(0x4015, ModelAnimationType.Humanoid_CN, 1, "c7")]
    [InlineData(0x4016, ModelAnimationType.Humanoid_CN, 1, "c6")]
    [InlineData(0x4014 + 500, ModelAnimationType.Generic, 0, "c0")]
    [InlineData(0x4001, ModelAnimationType.Humanoid_CC, 1, "d3")]
    [InlineData(0x4003, ModelAnimationType.Generic, 0, "d0")]
    [InlineData(0x400B, ModelAnimationType.Generic, 1, "s3")]
    public void ClipLookupPicksTheQuarterByTypeAndGender(int state, ModelAnimationType type, int gender, string clip)
    {
        // There are 4 dance clips, 8 speak clips and 8 custom clips, named by prefix and index, so
        // each case can name the exact clip it expects.
        Singletons(null, Clips("d", 4), Clips("s", 8), Clips("c", 8));
        Engine.Step();
        Assert.Equal(clip, AvatarCustomActionController.Instance.GetAvatarCustomAnimationClip(state, type, gender).name);
    }

    /// <summary>
    /// 0x3FFF and 0x43E8 lie on either side of the custom-action range and give index 0. The cases
    /// in between fix the index that each value yields.
    /// </summary>
    [Theory]
    [InlineData(0x3FFF, false, 0)]
    [InlineData(0x4003, true, 3)]
    [InlineData(0x400C, true, 2)]
    [InlineData(0x4016, true, 2)]
    [InlineData(0x4014 + 501, true, 1)]
    [InlineData(0x43E8, false, 0)]
    public void CustomActionRangeAndIndex(int state, bool custom, int index)
    {
        Assert.Equal((custom, index), (AvatarCustomActionController.IsAvatarCustomAction(state), AvatarCustomActionController.GetAvatarCustomAnimationIndex(state)));
    }
}
