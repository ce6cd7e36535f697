/*
 * Drives the local avatar's pose and walk/run mode, and sends each pose change to other users.
 * AvatarActionController calls PreCheckAction before a joystick direction action and
 * DoDirectAction to carry it out. Both read and write the shared pose code
 * CommonVREventController.I.lpose. Dispatcher messages handle chairs, teleports, channel or scene
 * changes and locks, and the shift key and run button switch between walking and running. At most
 * one delayed coroutine, held in delayNextStepCoroutine and run on GameManager, returns a finished
 * jump or stand-up to IDLE. It must be stopped before a new pose is set, or it would overwrite
 * that pose.
 */
using com.ootii.Messages;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 人物动作代理（主要实现人物动作状态和按钮状态的变换）
    /// 人物的状态优先级 LYING = 16,   //躺           FLIGHT = 512,   //飞行       SITDOWN = 32,  //坐下//
    ///              RUNRIGHT = 8192,    //右跑      RUNLEFT = 4096,   //左跑    JUMP = 8,     //跳      RUN = 4,   //跑步//
    ///            WALK = 2,   //走路？IDLE = 1,   //站Idle？               //DANCE1 = 128,   //舞蹈一    DANCE2 = 256,    //舞蹈二//
    ///              SPECIALJUMP = 64,     //助跳（飞行升起）//
    /// </summary>
    public class AvatarActionAgent : HFGenerateBase
    {
        /// <summary>
        /// Message names used with MessageDispatcher; the handlers for them are added in OnEnable.
        /// </summary>
        public static string SelfSitOnChairCommand = "SelfSitOnChairCommand"; //用户坐下；
        public static string SelfStandUpFromChair = "SelfStandUpFromChair"; //从椅子上起立；
        public static string LockAvatarMoveActionMode = "LockAvatarMoveActionMode";
        public static string LockCurrentActionMode = "LockCurrentActionMode";


        /// <summary>
        /// The one pending return-to-IDLE coroutine. It runs on GameManager, not on this object, so
        /// every path that sets a new pose or disables the agent stops it first.
        /// </summary>
        private Coroutine delayNextStepCoroutine;

        /// <summary>
        /// Value of Time.realtimeSinceStartup when the last happy jump began; 0 means no jump is in
        /// progress, so the elapsed time measured against it is large.
        /// </summary>
        private float jumptimer;

        private GameObject actorMoveControl;

        /// <summary>
        /// Whether actorMoveControl was active in the hierarchy on the previous frame. Update
        /// compares it with the current state to catch the moment the controls are hidden.
        /// </summary>
        private bool actorMoveControlActive;

        private Button runButton;

        private ETCButton jumpButton;

        private Image RunButtonImage;

        private Sprite runSprit;
        private Sprite walkSprit;

        private ETCJoystick moveJoyStick;

        private ETCJoystick rotationJoyStick;

        private Transform thirdPersionAgent; // 三人称物体

        private Transform thirdPersionMoveAgent; // 三人称操作物体

        private bool islockAction = false; //是否锁定动作；

        private AvatarMoveType avatarMoveType = AvatarMoveType.WALK; //人物走还是跑

        private AvatarMoveLockMode avatarMoveLockType = AvatarMoveLockMode.UNLOCK; //人物行走状态的锁定状态；

        private bool isLongMoveRun;

        private float moveDrag;
        private float stopdragTime;

        /// <summary>
        /// Clip length in seconds for each action, keyed by the action's enum name. The defaults
        /// are set in Awake and can be replaced by SaveAnimationTimer or OnCheckAavatarSex. It is
        /// static, so every instance shares it.
        /// </summary>
        private static Dictionary<string, float> dicActionTimer = new Dictionary<string, float>();

        /// <summary>
        /// Playback speed for each action, keyed the same way; GetAnimationTimer divides the clip
        /// length by it.
        /// </summary>
        private static Dictionary<string, float> dicActionSpeed = new Dictionary<string, float>();

        /// <summary>
        /// Extra action codes used only as dictionary keys through ToString; 0x1000 and 0x2000
        /// equal the 4096 and 8192 listed for left and right running in the class summary.
        /// </summary>
        public enum AvatarActionState
        {
            RunLeft = 0x1000,
            RunRight = 0x2000
        }

        /// <summary>
        /// Set from the LockAvatarMoveActionMode message. A lock makes SwitchMoveType refuse the
        /// opposite move type.
        /// </summary>
        public enum AvatarMoveLockMode
        {
            UNLOCK = 0,
            LOCKWALK,
            LOCKRUN
        }

        public enum AvatarMoveType
        {
            WALK = 0,
            RUN,
        }

        public override void Awake()
        {
            base.Awake();
            dicActionTimer.Clear(); dicActionSpeed.Clear(); // a second scene's agent starts anew
            // Values are in seconds. Add throws on an existing key, which is why the Clear just
            // above must run first.
            dicActionTimer.Add(AvatarActionController.AvatarActionState.IDLE.ToString(), 8.767f); //站立
            dicActionTimer.Add(AvatarActionController.AvatarActionState.WALK.ToString(), 1.033333f); //走路
            dicActionTimer.Add(AvatarActionController.AvatarActionState.RUN.ToString(), 0.633f); //跑步
            dicActionTimer.Add(AvatarActionController.AvatarActionState.JUMP.ToString(), 1.27f); //跳
            dicActionTimer.Add(AvatarActionController.AvatarActionState.SITDOWN.ToString(), 2.267f); //坐下
            dicActionTimer.Add(AvatarActionController.AvatarActionState.LYING.ToString(), 2.267f); //躺
            dicActionTimer.Add(AvatarActionController.AvatarActionState.SPECIALJUMP.ToString(), 0.933f); //助跳
            dicActionTimer.Add(AvatarActionController.AvatarActionState.DANCE1.ToString(), 0.933f); //舞蹈一
            dicActionTimer.Add(AvatarActionController.AvatarActionState.DANCE2.ToString(), 2.8f); //舞蹈二
            dicActionTimer.Add(AvatarActionController.AvatarActionState.FLIGHT.ToString(), 0.633f); //飞行

            dicActionTimer.Add(AvatarActionState.RunLeft.ToString(), 0.667f); //左跑
            dicActionTimer.Add(AvatarActionState.RunRight.ToString(), 0.667f); //右跑

            // Each speed starts at 1, so by default an action's duration equals its clip length.
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.IDLE.ToString(), 1); //站立
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.WALK.ToString(), 1); //走路
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.RUN.ToString(), 1); //跑步
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.JUMP.ToString(), 1); //跳
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.SITDOWN.ToString(), 1); //坐下
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.LYING.ToString(), 1); //躺
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.SPECIALJUMP.ToString(), 1); //助跳
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.DANCE1.ToString(), 1); //舞蹈一
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.DANCE2.ToString(), 1); //舞蹈二
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.FLIGHT.ToString(), 1); //飞行

            dicActionSpeed.Add(AvatarActionState.RunLeft.ToString(), 1); //左跑
            dicActionSpeed.Add(AvatarActionState.RunRight.ToString(), 1); //右跑
        }

        public override void Start()
        {
            base.Start();
            MessageDispatcher.AddListener("DestroyModelByID", StartChangeAvatar);
            // ExtralDatas is expected to hold the move-control root at 0, the move joystick at 1
            // and the rotation joystick at 2. ExtralDataObjs is expected to hold the walk sprite
            // at 0 and the run sprite at 1.
            if (BaseMono.ExtralDatas.Length > 0)
            {
                actorMoveControl = BaseMono.ExtralDatas[0].Target.gameObject;
                moveJoyStick = BaseMono.ExtralDatas[1].Target.GetComponent<ETCJoystick>();

                rotationJoyStick = BaseMono.ExtralDatas[2].Target.GetComponent<ETCJoystick>();


                actorMoveControl.transform.Find("ButtonRun").TryGetComponent<Button>(out runButton);
                actorMoveControl.transform.Find("Button jump").TryGetComponent<ETCButton>(out jumpButton);

                // Only on builds that are neither mobile nor cloud-render mobile is the jump
                // button moved to the fixed anchored position.
                if (!mStaticThings.I.ismobile && !mStaticThings.I.isCloudRenderMobile)
                {
                    jumpButton.GetComponent<RectTransform>().anchoredPosition3D =
                        new Vector3(-145, 50, 0f);
                }
                RunButtonImage = runButton.transform.GetChild(0).GetComponent<Image>();

                walkSprit = BaseMono.ExtralDataObjs[0].Target as Sprite;
                runSprit = BaseMono.ExtralDataObjs[1].Target as Sprite;
                if (runButton != null)
                {
                    // Toggles between walk and run. The sprite is then taken from avatarMoveType
                    // after the switch, so a refused switch keeps the old icon: under LOCKWALK a
                    // click leaves WALK and the walk sprite.
                    runButton.onClick.AddListener(() =>
                   {
                       var nextMoveType = AvatarMoveType.WALK;
                       if (avatarMoveType == AvatarMoveType.RUN)
                       {
                           nextMoveType = AvatarMoveType.WALK;
                       }
                       else
                       {
                           nextMoveType = AvatarMoveType.RUN;
                       }
                       SwitchMoveType(nextMoveType);
                       runButton.transform.GetChild(0).GetComponent<Image>()
                           .sprite = avatarMoveType == AvatarMoveType.RUN ? runSprit : walkSprit;
                   });
                }
            }

            // These callbacks are how AvatarActionController hands joystick direction actions to
            // this agent: first for approval, then for execution.
            AvatarActionController.Instance.SetPreCheckFun(PreCheckAction);
            AvatarActionController.Instance.SetDoDirectAction(DoDirectAction);

            ThirdPersionController.Instance.AddViewModeChangeHandle(OnThirdPersionChange);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // These listeners are paired with the removals in OnDisable. DestroyModelByID is
            // handled separately, from Start to OnDestroy, so it keeps working while the agent is
            // disabled.
            MessageDispatcher.AddListener(AvatarActionAgent.SelfSitOnChairCommand, OnSitOnChair);
            MessageDispatcher.AddListener(AvatarActionAgent.SelfStandUpFromChair, OnStandUpFromChair);
            MessageDispatcher.AddListener(VrDispMessageType.UserLeftChannel.ToString(), OnUserLeaveChanel);
            MessageDispatcher.AddListener("SceneAssetLoadEnd", OnUserLeaveScene);
            MessageDispatcher.AddListener(VrDispMessageType.PlayerPlaceTo.ToString(), SelfPlaceTo);
            MessageDispatcher.AddListener(VrDispMessageType.PlayerTeleport.ToString(), TelePortToMesh);
            MessageDispatcher.AddListener(VrDispMessageType.UserSetAvatarGlb.ToString(), OnCheckAavatarSex);
            MessageDispatcher.AddListener(LockAvatarMoveActionMode, OnLockAvatarMoveMode);
            MessageDispatcher.AddListener("ChangeAvatarMoveState", ChangeAvatarMoveState);
            MessageDispatcher.AddListener(LockCurrentActionMode, OnLockCurrentAction);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(AvatarActionAgent.SelfSitOnChairCommand, OnSitOnChair);
            MessageDispatcher.RemoveListener(AvatarActionAgent.SelfStandUpFromChair, OnStandUpFromChair);
            MessageDispatcher.RemoveListener(VrDispMessageType.UserLeftChannel.ToString(), OnUserLeaveChanel);
            MessageDispatcher.RemoveListener("SceneAssetLoadEnd", OnUserLeaveScene);
            MessageDispatcher.RemoveListener(VrDispMessageType.PlayerPlaceTo.ToString(), SelfPlaceTo);
            MessageDispatcher.RemoveListener(VrDispMessageType.PlayerTeleport.ToString(), TelePortToMesh);
            MessageDispatcher.RemoveListener(VrDispMessageType.UserSetAvatarGlb.ToString(), OnCheckAavatarSex);
            MessageDispatcher.RemoveListener(LockAvatarMoveActionMode, OnLockAvatarMoveMode);
            MessageDispatcher.RemoveListener("ChangeAvatarMoveState", ChangeAvatarMoveState);
            MessageDispatcher.RemoveListener(LockCurrentActionMode, OnLockCurrentAction);

            // Stopped here because the coroutine lives on GameManager and would otherwise still
            // set lpose and sync after the agent is disabled.
            if (delayNextStepCoroutine != null)
            {
                GameManager.Instance.StopCoroutine(delayNextStepCoroutine);
                delayNextStepCoroutine = null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener("DestroyModelByID", StartChangeAvatar);
        }
        private void OnLockCurrentAction(IMessage rMessage)
        {
            // Data must be a bool. While locked, the current pose is stored as
            // CustomSupportRotatePose; unlocking writes -10 to it.
            islockAction = (bool)rMessage.Data;
            if (islockAction)
            {
                AvatarAnimationController.Instance.CustomSupportRotatePose = CommonVREventController.I.lpose;
            }
            else
            {
                AvatarAnimationController.Instance.CustomSupportRotatePose = -10;
            }
        }
        private void OnThirdPersionChange(int mode)
        {
        }

        public override void Update()
        {
            base.Update();
            // Holding left shift runs and releasing it walks. The icon is set whatever
            // SwitchMoveType returns.
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                RunButtonImage.sprite = runSprit;
                SwitchMoveType(AvatarMoveType.RUN);
            }
            if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                RunButtonImage.sprite = walkSprit;
                SwitchMoveType(AvatarMoveType.WALK);
            }
            if (actorMoveControl != null)
            {
                // Runs once, on the frame the move controls go from active to hidden. Unless the
                // avatar is lying, the pose falls back to IDLE (only when no action lock is on)
                // and the state is sent at once.
                if (actorMoveControlActive && !actorMoveControl.gameObject.activeInHierarchy
                    && CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.LYING)
                {
                    if (!islockAction)
                    {
                        CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.IDLE;
                    }
                    SycnAvatarStateImmediately();
                }
                // While the controls are hidden, the jump axis gets its gravity step here every
                // frame a jump is still marked in progress.
                if (!actorMoveControl.gameObject.activeInHierarchy)
                {
                    if (ThirdPersionController.Instance.jumpbutton.axis.isJump)
                    {
                        ThirdPersionController.Instance.jumpbutton.axis.DoGravity();
                    }
                }
                actorMoveControlActive = actorMoveControl.gameObject.activeInHierarchy;
            }
        }

        private void OnCheckAavatarSex(IMessage msg)
        {
            // Only the stored value "0" replaces the lying and sit-down durations with 3.133 s;
            // any other value leaves the current entries alone.
            string sex = PlayerPrefs.GetString("ChooseGlbGender");
            Debug.Log("OnCheck glbgender " + sex);
            if (sex == "0")
            {
                dicActionTimer[AvatarActionController.AvatarActionState.LYING.ToString()]
                    = 3.133f;
                dicActionTimer[AvatarActionController.AvatarActionState.SITDOWN.ToString()]
                    = 3.133f;
            }
        }

        /// <summary>
        /// Shared reset for leaving a channel or loading a scene. It clears the jump stamp, sets
        /// IDLE and turns back on the CharacterController that OnSitOnChair turns off.
        /// </summary>
        private void ResetLposeState()
        {
            jumptimer = 0.0f;
            CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.IDLE;
            var col = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
            if (col != null)
            {
                col.enabled = true;
            }
        }

        private void OnUserLeaveChanel(IMessage msg)
        {
            ResetLposeState();
        }

        private void OnUserLeaveScene(IMessage msg)
        {
            ResetLposeState();
        }

        /// <summary>
        /// Returns 0 to allow the direction action and -1 to block it. With avatar animation off,
        /// everything is allowed. Lying allows only Left and Right, and Forward or Back there also
        /// asks to stand up while still returning -1. Sitting down blocks everything, and a jump
        /// blocks only another happy jump.
        /// </summary>
        private int PreCheckAction(int directAction)
        {
            if (!AvatarAnimationController.Instance.SelfUseAvatarAnimation())
            {
                return 0;
            }
            int canDoAction = 0;
            ETCAxis.DirectAction direct = (ETCAxis.DirectAction)directAction;
            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.LYING)
            {
                if (direct != ETCAxis.DirectAction.Left && direct != ETCAxis.DirectAction.Right)
                {
                    canDoAction = -1;
                }
                if (direct == ETCAxis.DirectAction.Forword || direct == ETCAxis.DirectAction.Back)
                {
                    MessageDispatcher.SendMessage(AvatarActionAgent.SelfStandUpFromChair, 0);
                }

            }
            else if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.SITDOWN)
            {
                canDoAction = -1;
            }
            else if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.JUMP)
            {
                if (direct == ETCAxis.DirectAction.happyJump)
                {
                    canDoAction = -1; //跳跃状态无法再做喜悦跳；
                }
            }
            return canDoAction;
        }

        private void DoDirectAction(int directaction, Vector3 direct)
        {
            // The movement direction is sent before the animation and lock checks, so
            // ActorDirectAction goes out even when the pose is not updated.
            if (directaction == (int)ETCAxis.DirectAction.Forword
                || directaction == (int)ETCAxis.DirectAction.Back)
            {
                MessageDispatcher.SendMessageData("ActorDirectAction", direct);
            }
            if (!AvatarAnimationController.Instance.SelfUseAvatarAnimation())
            {
                return;
            }
            if (islockAction)
            {
                return;
            }
            ETCAxis.DirectAction action = (ETCAxis.DirectAction)directaction;
            // Starts a jump: any pending return is cancelled, the start time is stamped and the
            // JUMP pose is sent. A return to IDLE is then scheduled after the jump's duration.
            if (action == ETCAxis.DirectAction.happyJump)
            {
                StopNextStepAction();
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.JUMP;
                jumptimer = Time.realtimeSinceStartup;
                SycnAvatarStateImmediately();
                DelayDoNextStepAction(AvatarActionController.AvatarActionState.JUMP);
            }
            else if (action == ETCAxis.DirectAction.Forword || action == ETCAxis.DirectAction.Back)
            {
                // Movement may cut into a jump only in its last part. With the default 1.27 s
                // jump, running allows it from 0.762 s (0.6 share) and walking from 1.016 s (0.8
                // share), up to 1.27 s.
                float curtimer = Time.realtimeSinceStartup - jumptimer;
                var jumpLength = GetAnimationTimer(AvatarActionController.AvatarActionState.JUMP.ToString());
                float moveShare = avatarMoveType == AvatarMoveType.RUN ? 0.6f : 0.8f;
                bool canback = (curtimer >= jumpLength * moveShare) && (curtimer <= jumpLength);
                if ((CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.JUMP)
                    || canback)
                {
                    StopNextStepAction();
                    // WALK is set first so DealMoveTypeAction, which only acts on WALK or RUN, can
                    // apply the joystick speed and switch to RUN if needed.
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.WALK;
                    DealMoveTypeAction();
                    jumptimer = 0.0f;
                    // Sent at once only when a jump was cut short; plain movement starts are not
                    // synced here.
                    if (canback)
                    {
                        SycnAvatarStateImmediately();
                    }
                }
                AvatarFlightController.Instance.OnAvatarFlightTranslate(direct);
            }
            else if (action == ETCAxis.DirectAction.Left || action == ETCAxis.DirectAction.Right)
            {
                // Turning in place shows the ROTATE pose only from IDLE and only in first-person
                // view.
                if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.IDLE
                    && !ThirdPersionController.Instance.IsThirdPersionMode())
                {
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.ROTATE;
                }
            }
            else
            {
                // Any other action: sitting and lying poses are kept. A jump younger than its
                // duration stays JUMP, and otherwise the pose returns to IDLE. With jumptimer at 0
                // the elapsed time is the whole run time, so this normally goes to IDLE.
                if (CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.SITDOWN
                    && CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.LYING)
                {
                    float curtimer = Time.realtimeSinceStartup - jumptimer;
                    var jumpLength = GetAnimationTimer(AvatarActionController.AvatarActionState.JUMP.ToString());
                    if (curtimer < jumpLength)
                    {
                        CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.JUMP;
                    }
                    else
                    {
                        StopNextStepAction();
                        CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.IDLE;
                        jumptimer = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// 延迟执行 延时结束后，更新状态，同步状态,
        /// 目的是下一步的状态是上一步状态的延续，不是直接跳跃的。（比如跳-》走）
        /// </summary>
        /// <param name="cur"></param>
        private void DelayDoNextStepAction(AvatarActionController.AvatarActionState cur)
        {
            // The delay is the action's duration from the dictionaries, for example 2.267 s for
            // SITDOWN by default or 3.133 s after OnCheckAavatarSex sees "0".
            float delaytimer = GetAnimationTimer(cur.ToString());
            StopNextStepAction();
            // Only JUMP and SITDOWN schedule a return to IDLE. Every other action gets no
            // coroutine, but the StopNextStepAction above still cancels any pending one.
            switch (cur)
            {
                case AvatarActionController.AvatarActionState.JUMP:
                    delayNextStepCoroutine =
                        GameManager.Instance.StartCoroutine(DelayDoAction(delaytimer, (int)AvatarActionController.AvatarActionState.IDLE));
                    break;
                case AvatarActionController.AvatarActionState.SITDOWN:
                    delayNextStepCoroutine =
                        GameManager.Instance.StartCoroutine(DelayDoAction(delaytimer, (int)AvatarActionController.AvatarActionState.IDLE));
                    break;
                case AvatarActionController.AvatarActionState.DANCE1:
                case AvatarActionController.AvatarActionState.DANCE2:
                case AvatarActionController.AvatarActionState.FLIGHT:
                case AvatarActionController.AvatarActionState.LYING:
                case AvatarActionController.AvatarActionState.RUN:
                case AvatarActionController.AvatarActionState.SPECIALJUMP:
                case AvatarActionController.AvatarActionState.WALK:
                default:

                    break;
            }
        }

        /// <summary>
        /// 强制停止 下一步的动作
        /// </summary>
        private void StopNextStepAction()
        {
            if (delayNextStepCoroutine != null)
            {
                GameManager.Instance.StopCoroutine(delayNextStepCoroutine);
                delayNextStepCoroutine = null;
            }
        }

        /// <summary>
        /// 执行动作
        /// </summary>
        private IEnumerator DelayDoAction(float timer, int value)
        {
            // WaitForSeconds uses scaled game time, whereas jump windows in DoDirectAction use
            // real time.
            yield return new WaitForSeconds(timer);
            CommonVREventController.I.lpose = value;
            SycnAvatarStateImmediately();
        }

        /// <summary>
        /// 自己，立刻发送状态
        /// </summary>
        private void SycnAvatarStateImmediately()
        {
            // The current avatar frame is sent as SendRoleState and also fed into the local
            // receive path, so this client applies the same frame it sends.
            FrameWork.OneParamMsg.AutoAllocate((int)VrDispMessageType.SendRoleState, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());  //玩家动作改变时告诉大家
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
        }

        /// <summary>
        /// Duration is length divided by speed. A name missing from both dictionaries leaves both
        /// at 0, so the result is 0/0, which is NaN for floats.
        /// </summary>
        private float GetAnimationTimer(string aniname)
        {
            float length = 0.0f;
            dicActionTimer.TryGetValue(aniname, out length);
            float speed = 0.0f;
            dicActionSpeed.TryGetValue(aniname, out speed);
            return length / speed;
        }

        /// <summary>
        /// 坐在椅子上
        /// </summary>
        /// <param name="msg"></param>
        private void OnSitOnChair(IMessage msg)
        {
            // Data must be the chair GameObject, which is expected to carry an AvatarChairMark.
            // Non-GameObject data is ignored.
            GameObject chair = msg.Data as GameObject;
            if (chair != null)
            {
                var chairmark = chair.GetComponent<AvatarChairMark>();
                var col = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                if (col != null)
                {
                    // Turned off so the direct position write below is not undone by the character
                    // controller; standing up or ResetLposeState turns it back on.
                    col.enabled = false;
                }
                Vector3 pos = chairmark.ForwardTransform.transform.position;
                mStaticThings.I.MainVRROOT.position = pos;
                Quaternion rotation = Quaternion.LookRotation(chairmark.ForwardTransform.transform.forward);
                mStaticThings.I.MainVRROOT.rotation = rotation;

                StopNextStepAction();
                // Being seated is kept as the LYING pose; standing up goes through SITDOWN before
                // IDLE.
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.LYING;
                GameManager.Instance.avatarManager.SetSelfAvatarSitRotation(rotation);
                // The third-person body gets the same position and rotation so both views match
                // the seat.
                var tragent = ThirdPersionController.Instance.GetAvatarBody(false);
                if (tragent != null)
                {
                    tragent.position = pos;
                    tragent.rotation = rotation;
                }
                SycnAvatarStateImmediately();
            }
        }

        /// <summary>
        /// 从椅子上起来
        /// </summary>
        /// <param name="msg"></param>
        private void OnStandUpFromChair(IMessage msg)
        {
            // Only a seated (LYING) avatar stands up. It shows SITDOWN at once, then returns to
            // IDLE after the SITDOWN duration.
            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.LYING)
            {
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.SITDOWN;
                SycnAvatarStateImmediately();
                DelayDoNextStepAction(AvatarActionController.AvatarActionState.SITDOWN);
                var col = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                if (col != null)
                {
                    col.enabled = true;
                }
            }
        }

        /// <summary>
        /// Static, so it can be called with any Animator. Each clip's real length replaces or adds
        /// the entry under the clip's name, and a clip named like LYING also sets SITDOWN to the
        /// same length.
        /// </summary>
        public static void SaveAnimationTimer(Animator ani)
        {
            if (ani != null)
            {
                var run_time = ani.runtimeAnimatorController;

                if (null != run_time && null != run_time.animationClips)
                {
                    for (int i = 0; i < run_time.animationClips.Length; i++)
                    {
                        var clip = run_time.animationClips[i];
                        if (null != clip)
                        {
                            dicActionTimer[clip.name] = clip.length;
                            if (clip.name == AvatarActionController.AvatarActionState.LYING.ToString())
                            {
                                dicActionTimer[AvatarActionController.AvatarActionState.SITDOWN.ToString()] = clip.length;
                            }
                        }
                    }
                }
            }
        }

        private void SelfPlaceTo(IMessage msg)
        {
            OnSelfPlayceChange();
        }

        private void TelePortToMesh(IMessage msg)
        {
            OnSelfPlayceChange();
        }

        /// <summary>
        /// Moving while seated first asks to stand up, then schedules IDLE after 0.1 s. If the
        /// stand-up handler has already queued its own return, StopNextStepAction replaces it with
        /// this shorter one.
        /// </summary>
        private void OnSelfPlayceChange()
        {
            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.LYING)
            {
                MessageDispatcher.SendMessage(AvatarActionAgent.SelfStandUpFromChair, 0);
                StopNextStepAction();
                delayNextStepCoroutine =
                    GameManager.Instance.StartCoroutine(DelayDoAction(0.1f, (int)AvatarActionController.AvatarActionState.IDLE));
            }
        }

        /// <summary>
        /// 切换行走（走路还是跑步）
        /// </summary>
        /// <param name="type"></param>
        public bool SwitchMoveType(AvatarMoveType type)
        {
            // A lock refuses the opposite type and returns false, leaving avatarMoveType
            // unchanged.
            if (avatarMoveLockType == AvatarMoveLockMode.LOCKWALK && type == AvatarMoveType.RUN)
            {
                return false;
            }
            if (avatarMoveLockType == AvatarMoveLockMode.LOCKRUN && type == AvatarMoveType.WALK)
            {
                return false;
            }

            avatarMoveType = type;
            DealMoveTypeAction();
            return true;
        }

        /// <summary>
        /// Has effect only while the pose is WALK or RUN. Joystick speed is 3.5 for walking and 7
        /// for running, times the root's x scale: at scale 2 that gives 7 and 14. The pose follows
        /// the type unless an action lock is on.
        /// </summary>
        public void DealMoveTypeAction()
        {
            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.WALK
               || CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.RUN)
            {
                var joystick = ThirdPersionController.Instance.movejoystick;
                if (joystick != null)
                {
                    if (avatarMoveType == AvatarMoveType.WALK)
                    {
                        joystick.axisX.speed = 3.5f * mStaticThings.I.MainVRROOT.lossyScale.x;
                        joystick.axisY.speed = 3.5f * mStaticThings.I.MainVRROOT.lossyScale.x;
                        if (!islockAction)
                        {
                            CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.WALK;
                        }
                    }
                    else if (avatarMoveType == AvatarMoveType.RUN)
                    {
                        joystick.axisX.speed = 7f * mStaticThings.I.MainVRROOT.lossyScale.x;
                        joystick.axisY.speed = 7f * mStaticThings.I.MainVRROOT.lossyScale.x;
                        if (!islockAction)
                        {
                            CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.RUN;
                        }
                    }
                }
            }
        }

        private void StartChangeAvatar(IMessage rMessage)
        {
            if (rMessage.Data != null)
            {
                // The message data is turned into a string ID for the model to destroy; null data
                // does nothing.
                AvatarModelLoaderMgr.Instance.DestroyModel(rMessage.Data.ToString());
            }
        }
        private void OnLockAvatarMoveMode(IMessage msg)
        {
            // Data must be an AvatarMoveLockMode. The lock is stored before switching, so the
            // matching switch is allowed; UNLOCK keeps the current type.
            avatarMoveLockType = (AvatarMoveLockMode) msg.Data;
            if (avatarMoveLockType == AvatarMoveLockMode.LOCKWALK)
            {
                SwitchMoveType(AvatarMoveType.WALK);
            }
            else if (avatarMoveLockType == AvatarMoveLockMode.LOCKRUN)
            {
                SwitchMoveType(AvatarMoveType.RUN);
            }
        }

        private void ChangeAvatarMoveState(IMessage msg)
        {
            // Data must be an int pose code. It is applied and sent without PreCheckAction or the
            // action lock.
            CommonVREventController.I.lpose = (int) msg.Data;
            Debug.Log("ChangeAvatarMoveState state = " + CommonVREventController.I.lpose);
            SycnAvatarStateImmediately();
        }
    }
}
