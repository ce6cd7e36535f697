/*
 * Drives one avatar's Animator from incoming WsAvatarFrameJian frames. Create finds the model's
 * animator under its root node, classifies it as generic or one of two humanoid variants, and
 * installs a gender- and type-specific override controller, into which clips from a
 * DefaultAnimation node are copied. OnFrameChange turns each frame's lp value into an animation
 * state, recomputing walk and rotate states through AvatarAnimationCalulate, and PlayAni turns
 * that state into Animator parameters and Play calls. Update replays the last frame when a hidden
 * model reappears and re-evaluates walk and rotate every tenth frame. Custom-action states swap a
 * clip into the CustomAction slot, and playback speed comes from clip speeds sampled off the
 * DefaultAnimation animator.
 */
namespace HotFix_Project
{
    using FrameWork;
    using RootMotion.FinalIK;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Plain class, not a component: its Awake, Start, Update, OnEnable, OnDisable and
    /// OnApplicationPause run only when the owner forwards them, and Create must run before frames
    /// arrive for anything to play.
    /// </summary>
    public class AvatarAnimationItem
    {
        private CustomAvatarDriver avatardriver;
        private GameObject avatarmodel;
        private Animator avatarAni;
        /// <summary>
        /// Custom-action clips found on the DefaultAnimation controller, keyed by the number parsed
        /// from the clip name; it is cleared and refilled on each OverrideAvatarAnimation call.
        /// </summary>
        private Dictionary<int, AnimationClip> dicAvatarCustomAnimation = new Dictionary<int, AnimationClip>();
        public static string AnimationRoot = "Hips";
        public static string HumanoidAnitionRoot = "root";
        public const string DefaultAnimationNode = "DefaultAnimation";
        public const string CustomActionName = "CustomAction";
        /// <summary>
        /// Set while the model is inactive in the hierarchy, so Update can replay the last frame
        /// once the model becomes active again.
        /// </summary>
        private bool bhide;
        /// <summary>
        /// Most recent frame given to OnFrameChange; Update re-evaluates it and OnFrameChange
        /// compares its lp against the next frame's lp.
        /// </summary>
        private WsAvatarFrameJian lastFrameAvatardata;
        private Coroutine delayPlayAniCoroutine;
        /// <summary>
        /// True from Create until the first non-null frame; that frame is always replayed and then
        /// shows the model that Create may have hidden.
        /// </summary>
        private bool bFirstFrame;
        /// <summary>
        /// Real time of the last resume from pause, or 0; PlayAni restarts clips from the beginning
        /// within one second of it.
        /// </summary>
        private float applicationPauseTime;
        /// <summary>
        /// One-shot flag: the next PlayAni that reaches the normal path restarts its clip from the
        /// beginning, then clears the flag.
        /// </summary>
        private bool bReconnected;
        /// <summary>
        /// Animator model kind chosen in Create; it selects which override controller
        /// OverrideAnimationType loads and which clip variant custom actions use.
        /// </summary>
        public ModelAnimationType nHumanoid;
        /// <summary>
        /// Only the controller matching the avatar's gender is loaded; the other stays null.
        /// ChangeCustomActionAnimation and OverrideAvatarAnimation read the same gender to pick
        /// between them.
        /// </summary>
        private AnimatorOverrideController overrideControllerFemal;
        private AnimatorOverrideController overrideControllerMale;
        /// <summary>
        /// Clip name to speed seen on the DefaultAnimation animator. Entries start at 0, meaning
        /// not yet sampled, and GetAnimClipSpeed treats 0 as speed 1.
        /// </summary>
        private Dictionary<string, float> dicOfClipName_Speed = new Dictionary<string, float>();
        /// <summary>
        /// Counts speed changes recorded; sampling continues while it differs from the number of
        /// clip names.
        /// </summary>
        private int getSpeedClipCount;
        private Animator animDefault;
        /// <summary>
        /// Latched true once sampling ends; nothing resets it, so the speeds stay as sampled for
        /// the lifetime of this item.
        /// </summary>
        private bool FinishGetSpeed;
        private float curAnimClipLength;
        private string curAnimClipName;
        /// <summary>
        /// Seconds elapsed while sampling since the last speed was recorded; compared with that
        /// clip's length plus one second.
        /// </summary>
        private float tempTime;

        public void Awake()
        {
        }

        public void Start()
        {
        }

        public void Update()
        {
            if ((null != this.avatardriver) && (null != this.avatarmodel))
            {
                // Hiding is only recorded here; the replay happens on the first Update that finds
                // the model active again.
                if (!this.avatarmodel.activeInHierarchy)
                {
                    this.bhide = true;
                }
                else if (this.bhide && this.avatarmodel.activeInHierarchy)
                {
                    this.bhide = false;
                    // replay is true so PlayAni restarts the state even when lp has not changed
                    // since the frame received while hidden.
                    this.OnFrameChange(this.lastFrameAvatardata, true);
                }
                // Every tenth frame the stored frame is re-evaluated, because walk and rotate
                // states depend on the driver's current transform, not only on the frame. A rotate
                // state wins; the walk state is tried only when rotate returns 0 or less.
                if ((Time.frameCount % 10 == 0) && this.avatarmodel.activeInHierarchy)
                {
                    int aniState = this.CalRotateAnimationState(this.lastFrameAvatardata);
                    if (aniState > 0)
                    {
                        this.PlayAni(aniState, false);
                    }
                    else
                    {
                        aniState = this.CalWalkAnimation(this.lastFrameAvatardata);
                        if (aniState > 0)
                        {
                            this.PlayAni(aniState, false);
                        }
                    }
                }
                // Runs every frame until FinishGetSpeed latches, so speeds keep being sampled
                // while the default animator cycles its states.
                this.GetDefaultAnimClipSpeed();
            }
        }

        /// <summary>
        /// Registers clips whose name contains CustomAction by the integer after the first
        /// underscore: "CustomAction_3_x" splits into CustomAction, 3 and x and is stored under key
        /// 3. A name whose second part is not an integer is ignored, and a later clip with the same
        /// number replaces the earlier one.
        /// </summary>
        private void CalCustomAnimation(AnimationClip clip)
        {
            if (null != clip)
            {
                string name = clip.name;
                if (name.Contains("CustomAction"))
                {
                    string[] parts = name.Split('_');
                    if (parts.Length >= 2)
                    {
                        int result = 0;
                        if (int.TryParse(parts[1], out result))
                        {
                            this.dicAvatarCustomAnimation[result] = clip;
                        }
                    }
                }
            }
        }

        public bool CheckCurPlayState(string aniname)
        {
            return AvatarAnimationCalulate.CheckCurPlayState(ref this.avatarAni, aniname);
        }

        private int CalRotateAnimationState(WsAvatarFrameJian CurWsAvatarFrame)
        {
            return AvatarAnimationCalulate.CalRotateAnimationState(ref CurWsAvatarFrame, ref this.avatardriver);
        }

        private int CalWalkAnimation(WsAvatarFrameJian CurWsAvatarFrame)
        {
            return AvatarAnimationCalulate.CalWalkAnimation(ref CurWsAvatarFrame, ref this.avatardriver);
        }

        /// <summary>
        /// Returns 1 when a new clip was put in the CustomAction slot and played, -1 when no clip
        /// exists for a custom state, and 0 otherwise: not a custom state, no override controller
        /// loaded, or the clip is already in the slot.
        /// </summary>
        private int ChangeCustomActionAnimation(int state)
        {
            int changed = 0;
            if (AvatarCustomActionController.IsAvatarCustomAction(state))
            {
                AnimatorOverrideController runtimeAnimatorController = null;
                // Gender is compared as the string "0"; any other value, including empty, takes
                // the other controller.
                if (this.avatardriver.GetAvatarGender() == "0")
                {
                    runtimeAnimatorController = this.overrideControllerFemal;
                }
                else
                {
                    runtimeAnimatorController = this.overrideControllerMale;
                }
                if (null != runtimeAnimatorController)
                {
                    // The controller already on the Animator is preferred, so a clip swapped in
                    // earlier and the DefaultAnimation overrides stay in place; the loaded
                    // controller is only a fallback.
                    runtimeAnimatorController = (this.avatarAni.runtimeAnimatorController as AnimatorOverrideController) ?? runtimeAnimatorController;
                    AnimationClip clip = null;
                    int avatarCustomAnimationIndex = AvatarCustomActionController.GetAvatarCustomAnimationIndex(state);
                    // A locally registered clip wins. When the key is missing or maps to null, the
                    // shared controller supplies one for this state, model kind and gender;
                    // int.Parse throws if the gender string is not numeric.
                    if (this.dicAvatarCustomAnimation.TryGetValue(avatarCustomAnimationIndex, out clip))
                    {
                        if (null == clip)
                        {
                            clip = AvatarCustomActionController.Instance.GetAvatarCustomAnimationClip(state, this.nHumanoid, int.Parse(this.avatardriver.GetAvatarGender()));
                        }
                    }
                    else
                    {
                        clip = AvatarCustomActionController.Instance.GetAvatarCustomAnimationClip(state, this.nHumanoid, int.Parse(this.avatardriver.GetAvatarGender()));
                    }
                    // Swapping happens on a new instance so the controller that other avatars may
                    // share is never changed. The state is then played from normalized time 0 on
                    // layer 0.
                    if ((null != clip) && (clip != runtimeAnimatorController[CustomActionName]))
                    {
                        runtimeAnimatorController = UnityEngine.Object.Instantiate<AnimatorOverrideController>(runtimeAnimatorController);
                        UnityEngine.Debug.Log("clip.name:" + clip.name);
                        runtimeAnimatorController[CustomActionName] = clip;
                        this.avatarAni.runtimeAnimatorController = runtimeAnimatorController;
                        this.avatarAni.Play(AvatarActionController.AvatarActionState.CustomActionAni.ToString(), 0, 0f);
                        changed = 1;
                    }
                    else if (null == clip)
                    {
                        // No clip anywhere for this state; PlayAni reacts to -1 by falling back to
                        // state 1.
                        changed = -1;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Sets up animation for one driver and may be called again: PlayAni calls it with
        /// hidemodel false when the Animator or driver reference is missing. When hidemodel is true
        /// the model stays hidden until OnFrameChange handles the first frame.
        /// </summary>
        public void Create(CustomAvatarDriver avatarctl, bool hidemodel = true)
        {
            this.bFirstFrame = true;
            this.avatardriver = avatarctl;
            Transform avatarModel = this.avatardriver.GetAvatarModel();
            this.avatarmodel = (null != avatarModel) ? avatarModel.gameObject : null;
            if (hidemodel)
            {
                avatarctl.SetLocalForceAvatarShow(ForceShowAvatarType.HIDE);
            }
            // VRIK components, inactive ones included, are disabled so IK does not fight the
            // Animator on this avatar.
            VRIK[] componentsInChildren = this.avatardriver.GetComponentsInChildren<VRIK>(true);
            for (int index = 0; index < componentsInChildren.Length; index++)
            {
                componentsInChildren[index].enabled = false;
            }
            // The animator is expected at the first child of "<model name>/root" under the driver;
            // with no model or no such node, no Animator is set up and PlayAni later logs an
            // error.
            Transform root = (null != this.avatarmodel) ? this.avatardriver.transform.Find(this.avatarmodel.name + "/root") : null;
            if (null != root)
            {
                Transform tr = root.GetChild(0);
                if (null != tr)
                {
                    Animator animator = tr.GetComponent<Animator>();
                    // A human avatar defaults to Humanoid_CC, and the object name's last
                    // underscore part can change it. "Body_CN" ends in CN and gives Humanoid_CN;
                    // "Body_XY" stays Humanoid_CC. A non-human or missing avatar gives Generic.
                    if (((null != animator) && (null != animator.avatar)) && animator.avatar.isHuman)
                    {
                        this.nHumanoid = ModelAnimationType.Humanoid_CC;
                        string[] nameParts = animator.transform.name.Split(new char[] { '_' });
                        if (nameParts.Length > 0)
                        {
                            string suffix = nameParts[nameParts.Length - 1];
                            if (suffix == "CC")
                            {
                                this.nHumanoid = ModelAnimationType.Humanoid_CC;
                            }
                            else if (suffix == "CN")
                            {
                                this.nHumanoid = ModelAnimationType.Humanoid_CN;
                            }
                        }
                    }
                    else
                    {
                        this.nHumanoid = ModelAnimationType.Generic;
                    }
                    // Runs even when this child had no Animator; AddAvatarAnimator adds one.
                    this.AddAvatarAnimator(tr);
                }
            }
        }

        /// <summary>
        /// Order matters below: the base controller is assigned first, OverrideAnimationType then
        /// replaces it and fills the gendered controller field, and OverrideAvatarAnimation reads
        /// that field to build the final controller.
        /// </summary>
        private void AddAvatarAnimator(Transform trani)
        {
            this.avatarAni = trani.gameObject.GetComponent<Animator>();
            if (null == this.avatarAni)
            {
                this.avatarAni = trani.gameObject.AddComponent<Animator>();
            }
            if (null != this.avatarAni)
            {
                this.avatarAni.enabled = true;
                // AlwaysAnimate keeps the state machine advancing while the model is off screen or
                // hidden, so the pose is current when it is shown.
                this.avatarAni.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                this.avatarAni.updateMode = AnimatorUpdateMode.Normal;
                RuntimeAnimatorController animatorController = AvatarAnimationController.Instance.GetAnimatorController();
                // Without an avatar of its own, the model borrows the one from the shared default
                // animator.
                if (null == this.avatarAni.avatar)
                {
                    Animator defaultAnimator = AvatarActionController.Instance.GetDefaultAnimator();
                    this.avatarAni.avatar = defaultAnimator.avatar;
                }
                if (null != animatorController)
                {
                    this.avatarAni.runtimeAnimatorController = animatorController;
                    AvatarActionController.Instance.SetAvatarAnimatorEnable(this.avatardriver, true);
                    this.OverrideAnimationType();
                    this.OverrideAvatarAnimation();
                    // Only the local user's avatar, matched by id against mAvatarID, hands its
                    // Animator to SaveAnimationTimer.
                    if (this.avatardriver.GetAvatarId() == mStaticThings.I.mAvatarID)
                    {
                        AvatarActionAgent.SaveAnimationTimer(this.avatarAni);
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Avatar add Animator component failed aid = " + this.avatardriver.GetAvatarAid());
            }
        }

        /// <summary>
        /// Loads one override controller into the field for the avatar's gender and puts it on the
        /// Animator; the field for the other gender is left as it was.
        /// </summary>
        private void OverrideAnimationType()
        {
            if (this.nHumanoid == ModelAnimationType.Generic)
            {
                if (this.avatardriver.GetAvatarGender() == "0")
                {
                    this.overrideControllerFemal = AvatarAnimationController.Instance.GetAnimatorFemal();
                    this.avatarAni.runtimeAnimatorController = this.overrideControllerFemal;
                }
                else
                {
                    this.overrideControllerMale = AvatarAnimationController.Instance.GetAnimatorMale();
                    this.avatarAni.runtimeAnimatorController = this.overrideControllerMale;
                }
            }
            else if (this.nHumanoid == ModelAnimationType.Humanoid_CC)
            {
                if (this.avatardriver.GetAvatarGender() == "0")
                {
                    this.overrideControllerFemal = AvatarAnimationController.Instance.GetAnimatorHumanoidFemal_CC();
                    this.avatarAni.runtimeAnimatorController = this.overrideControllerFemal;
                }
                else
                {
                    this.overrideControllerMale = AvatarAnimationController.Instance.GetAnimatorHumanoidMale_CC();
                    this.avatarAni.runtimeAnimatorController = this.overrideControllerMale;
                }
            }
            else if (this.nHumanoid == ModelAnimationType.Humanoid_CN)
            {
                if (this.avatardriver.GetAvatarGender() == "0")
                {
                    this.overrideControllerFemal = AvatarAnimationController.Instance.GetAnimatorHumanoidFemal_CN();
                    this.avatarAni.runtimeAnimatorController = this.overrideControllerFemal;
                }
                else
                {
                    this.overrideControllerMale = AvatarAnimationController.Instance.GetAnimatorHumanoidMale_CN();
                    this.avatarAni.runtimeAnimatorController = this.overrideControllerMale;
                }
            }
        }

        /// <summary>
        /// Learns playback speeds by watching the DefaultAnimation animator. Each time its layer-0
        /// state matches a known clip name whose stored speed differs from the state's speed, that
        /// speed is stored, the count rises and the timer restarts for that clip. Sampling stops
        /// once the same clip has stayed current for its length plus one second, for example 2.5 s
        /// + 1 s = 3.5 s.
        /// </summary>
        private void GetDefaultAnimClipSpeed()
        {
            if (!this.FinishGetSpeed)
            {
                // Once every name has recorded one change the counts are equal and nothing more is
                // sampled, even before FinishGetSpeed is set.
                if (this.getSpeedClipCount != this.dicOfClipName_Speed.Count)
                {
                    UnityEngine.Debug.Log("获取所有的动画速度");
                    this.tempTime += Time.deltaTime;
                    // animDefault is null when no DefaultAnimation node was found; the timer still
                    // runs but nothing is recorded.
                    if (this.animDefault != null)
                    {
                        AnimatorStateInfo currentAnimatorStateInfo = this.animDefault.GetCurrentAnimatorStateInfo(0);
                        string[] clipNames = Enumerable.ToArray<string>(this.dicOfClipName_Speed.Keys);
                        for (int i = 0; i < clipNames.Length; i++)
                        {
                            if (currentAnimatorStateInfo.IsName(clipNames[i]))
                            {
                                if (this.tempTime >= (this.curAnimClipLength + 1f) && this.curAnimClipName == clipNames[i])
                                {
                                    this.FinishGetSpeed = true;
                                    UnityEngine.Debug.Log("结束获取动画片段时间");
                                }
                                if (this.dicOfClipName_Speed[clipNames[i]] != currentAnimatorStateInfo.speed)
                                {
                                    this.dicOfClipName_Speed[clipNames[i]] = currentAnimatorStateInfo.speed;
                                    this.getSpeedClipCount++;
                                    this.curAnimClipLength = currentAnimatorStateInfo.length;
                                    this.curAnimClipName = clipNames[i];
                                    this.tempTime = 0f;
                                    UnityEngine.Debug.Log("获取到" + clipNames[i] + "动画速度:" + currentAnimatorStateInfo.speed);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sampled speed for a state name; an unknown name or a value of 0 or less
        /// gives 1, so an unsampled clip plays at normal speed.
        /// </summary>
        private float GetAnimClipSpeed(string animStateName)
        {
            if (this.dicOfClipName_Speed.ContainsKey(animStateName))
            {
                if (this.dicOfClipName_Speed[animStateName] <= 0f)
                {
                    return 1f;
                }
                return this.dicOfClipName_Speed[animStateName];
            }
            return 1f;
        }

        /// <summary>
        /// Returns a new empty list for any transform.
        /// </summary>
        private List<AnimationClip> GetAnimationClips(Transform trani)
        {
            return new List<AnimationClip>();
        }

        /// <summary>
        /// Only the resume (pause false) is recorded; PlayAni uses its time to restart clips during
        /// the following second.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                this.applicationPauseTime = Time.realtimeSinceStartup;
            }
        }

        public void OnDisable()
        {
        }

        public void OnEnable()
        {
        }

        /// <summary>
        /// Derives the state to play from a frame. lp 2 or 4 use the walk calculation, whose result
        /// may be 0 and then nothing plays. lp 1 uses the rotate state when it is non-zero and
        /// otherwise lp itself. Any other lp is skipped when it equals the previous frame's lp,
        /// unless replay is set. A null frame is ignored and does not replace the stored one.
        /// </summary>
        public void OnFrameChange(WsAvatarFrameJian CurWsAvatarFrame, bool replay = false)
        {
            if (CurWsAvatarFrame != null)
            {
                // The first frame after Create always replays, so the avatar does not keep its
                // controller's default state.
                if (this.bFirstFrame)
                {
                    replay = true;
                }
                // The previous lp is read before the stored frame is replaced; with no earlier
                // frame it counts as 0.
                int lastState = (null != this.lastFrameAvatardata) ? this.lastFrameAvatardata.lp : 0;
                this.lastFrameAvatardata = CurWsAvatarFrame;
                int frameAniState = CurWsAvatarFrame.lp;
                if ((CurWsAvatarFrame.lp == 2) || (CurWsAvatarFrame.lp == 4))
                {
                    frameAniState = this.CalWalkAnimation(CurWsAvatarFrame);
                }
                else if (CurWsAvatarFrame.lp == 1)
                {
                    int rotateState = this.CalRotateAnimationState(CurWsAvatarFrame);
                    if (rotateState != 0)
                    {
                        frameAniState = rotateState;
                    }
                }
                else if ((CurWsAvatarFrame.lp == lastState) && !replay)
                {
                    return;
                }
                // For lp 0x20, a horizontal gap over 0.1 between the frame position and the
                // avatar's transform forces a replay; height is ignored, so (1, 5, 1) against (1,
                // 0, 1.05) is a gap of 0.05 and does not force one.
                if (CurWsAvatarFrame.lp == 0x20)
                {
                    Transform transform = this.avatardriver.GetTransform();
                    if ((Vector3.Distance(new Vector3(CurWsAvatarFrame.wp.x, 0f, CurWsAvatarFrame.wp.z), new Vector3(transform.position.x, 0f, transform.position.z)) > 0.1f))
                    {
                        replay = true;
                    }
                }
                if (frameAniState > 0)
                {
                    this.PlayAni(frameAniState, replay);
                }
                // The model is shown after the first PlayAni, so it does not appear in its
                // previous pose.
                if (this.bFirstFrame)
                {
                    this.avatardriver.SetLocalForceAvatarShow(ForceShowAvatarType.SHOW);
                    this.bFirstFrame = false;
                }
            }
        }

        public void OnReconnected()
        {
            this.bReconnected = true;
        }

        /// <summary>
        /// Finds the first transform named DefaultAnimation under the driver, seeds the speed table
        /// with its clip names, then builds a copy of the gendered override controller in which
        /// each DefaultAnimation clip replaces the slot whose clip has the same name. The copy goes
        /// on the Animator only when there are clips and a gendered controller is loaded; otherwise
        /// the Animator keeps its current controller.
        /// </summary>
        public void OverrideAvatarAnimation()
        {
            this.animDefault = null;
            Transform[] componentsInChildren = this.avatardriver.GetComponentsInChildren<Transform>(true);
            for (int index = 0; index < componentsInChildren.Length; index++)
            {
                if (componentsInChildren[index].name == "DefaultAnimation")
                {
                    this.animDefault = componentsInChildren[index].GetComponent<Animator>();
                    // Throws if the DefaultAnimation object has no Animator component.
                    if (null != this.animDefault.runtimeAnimatorController)
                    {
                        foreach (AnimationClip clip in this.animDefault.runtimeAnimatorController.animationClips)
                        {
                            if (clip.name != null)
                            {
                                this.dicOfClipName_Speed[clip.name] = 0f;
                            }
                        }
                    }
                    break;
                }
            }
            AnimatorOverrideController controller = null;
            if (this.avatardriver.GetAvatarGender() == "0")
            {
                controller = this.overrideControllerFemal;
            }
            else
            {
                controller = this.overrideControllerMale;
            }
            // Cleared before refilling, so custom clips from an earlier model do not survive a
            // rebuild.
            this.dicAvatarCustomAnimation.Clear();
            if ((null != this.animDefault) && (null != this.animDefault.runtimeAnimatorController))
            {
                AnimationClip[] animationClips = this.animDefault.runtimeAnimatorController.animationClips;
                if ((animationClips.Length > 0) && (null != controller))
                {
                    // The loaded controller is copied so the override slots are changed only on
                    // this avatar's instance.
                    controller = UnityEngine.Object.Instantiate<AnimatorOverrideController>(controller);
                    for (int i = 0; i < animationClips.Length; i++)
                    {
                        foreach (AnimationClip overrideClip in controller.animationClips)
                        {
                            if (overrideClip.name == animationClips[i].name)
                            {
                                controller[animationClips[i].name] = animationClips[i];
                                break;
                            }
                        }
                        // Every DefaultAnimation clip is checked for a custom-action name, whether
                        // or not it matched an override slot.
                        this.CalCustomAnimation(animationClips[i]);
                    }
                    this.avatarAni.runtimeAnimatorController = controller;
                }
            }
        }

        /// <summary>
        /// Plays a state number cast to AvatarActionState. The enum name of the state names the
        /// Animator state, the speed entry and the PlayParam value. A state of 0 or less does
        /// nothing.
        /// </summary>
        public void PlayAni(int state, bool replay = false)
        {
            AvatarActionController.AvatarActionState aniState;
            // Missing pieces are logged and Create is re-run without hiding the model; the
            // requested state is not played on this call.
            if ((null == this.avatarAni) || (null == this.avatardriver))
            {
                string id = (null != this.avatardriver) ? this.avatardriver.GetAvatarId() : "";
                string aid = (null != this.avatardriver) ? this.avatardriver.GetAvatarAid() : "";
                UnityEngine.Debug.LogError("AvatarAnimation Play Ani ERROR id = " + id + " aid = " + aid);
                if (null != this.avatardriver)
                {
                    this.Create(this.avatardriver, false);
                }
            }
            else if (state > 0)
            {
                // A custom state without any clip becomes state 1 before anything is sent to the
                // Animator.
                if (this.ChangeCustomActionAnimation(state) == -1)
                {
                    state = 1;
                }
                aniState = (AvatarActionController.AvatarActionState) state;
                this.avatarAni.SetInteger("PlayParam", state);
                // For a number with no enum name, ToString gives the digits, which find no speed
                // entry, so the speed is 1.
                this.avatarAni.speed = this.GetAnimClipSpeed(aniState.ToString());
                // This state always jumps to FallAni from the start, skipping the pause, reconnect
                // and replay checks.
                if (state == 65536)
                {
                    this.avatarAni.Play(AvatarActionController.AvatarActionState.FallAni.ToString(), 0, 0f);
                }
                else
                {
                    // Within one second of resuming, every state is restarted from the beginning;
                    // later, the pause time is cleared and normal handling resumes.
                    if (this.applicationPauseTime > 0f)
                    {
                        if ((Time.realtimeSinceStartup - this.applicationPauseTime) < 1f)
                        {
                            if ((aniState != AvatarActionController.AvatarActionState.SlidLeftAni) && (aniState != AvatarActionController.AvatarActionState.SlidRightAni))
                            {
                                this.avatarAni.Play(aniState.ToString(), 0, 0f);
                            }
                            else
                            {
                                // Slide states start at normalized time 1, their end, instead of
                                // 0.
                                this.avatarAni.Play(aniState.ToString(), 0, 1f);
                            }
                            return;
                        }
                        this.applicationPauseTime = 0f;
                    }
                    if (this.bReconnected)
                    {
                        this.bReconnected = false;
                        this.avatarAni.Play(aniState.ToString(), 0, 0f);
                    }
                    else
                    {
                        // A state already playing is restarted only for IdleAni; others continue
                        // undisturbed.
                        if (this.CheckCurPlayState(aniState.ToString()))
                        {
                            if (aniState == AvatarActionController.AvatarActionState.IdleAni)
                            {
                                this.avatarAni.Play(aniState.ToString(), 0, 0f);
                            }
                        }
                        else
                        {
                            // On replay, slide states are placed at the end of their clip, and
                            // IdleAni for the local user's avatar sends nothing, not even the
                            // trigger below.
                            if (replay)
                            {
                                if ((aniState == AvatarActionController.AvatarActionState.SlidLeftAni) || (aniState == AvatarActionController.AvatarActionState.SlidRightAni))
                                {
                                    this.avatarAni.Play(aniState.ToString(), 0, 1f);
                                    return;
                                }
                                if ((aniState == AvatarActionController.AvatarActionState.IdleAni) && (this.avatardriver.GetAvatarId() == mStaticThings.I.mAvatarID))
                                {
                                    return;
                                }
                            }
                            // Outside these cases only IdleAni sends anything more: the IdleAni
                            // trigger. Other states get only the PlayParam value set above.
                            if (aniState == AvatarActionController.AvatarActionState.IdleAni)
                            {
                                this.avatarAni.SetTrigger(AvatarActionController.AvatarActionState.IdleAni.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the Animator and drops every reference so the item can be released; a following
        /// PlayAni only logs an error because the driver is gone.
        /// </summary>
        public void Destroy()
        {
            if (null != this.avatarAni)
            {
                this.avatarAni.enabled = false;
            }
            this.avatarAni = null;
            this.avatardriver = null;
            this.avatarmodel = null;
            this.lastFrameAvatardata = null;
            // The coroutine was started on GameManager, so it is stopped there.
            if (this.delayPlayAniCoroutine != null)
            {
                GameManager.Instance.StopCoroutine(this.delayPlayAniCoroutine);
                this.delayPlayAniCoroutine = null;
            }
            this.dicAvatarCustomAnimation.Clear();
        }
    }
}
