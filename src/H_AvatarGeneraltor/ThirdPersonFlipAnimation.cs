/*
 * Animates the local player's flip to a new gravity direction and restores the player's state
 * afterwards. ThirdPersionController's gravity callback calls OnChangeGravityDirectiion, which
 * blocks movement and starts WaitForSwitchThirdPersonMode. That coroutine switches to third person
 * when needed, finds the jump point for the target direction, moves the camera rig there, and
 * places the avatar and camera under a shared FlipGroup. It then tweens that group's position and
 * rotation over one second. OnUpdate copies the group's pose to the avatar driver on each tween
 * frame. OnFlipOver returns the objects to their parents and chooses between the collider and the
 * CharacterController by flip direction.
 */
using DG.Tweening;
using FrameWork;
using UnityEngine;
using com.ootii.Messages;

namespace HotFix_Project
{
    //翻转动画
    public class ThirdPersonFlipAnimation : HFGenerateBase
    {
        /// <summary>
        /// Captured at the start of each flip; when false, OnFlipOver switches back to first person
        /// after half a second.
        /// </summary>
        private bool startedInThirdPerson = true;//状态标记开关
        //上一个翻转方向
        private FlipDir lastFlipDir;
        //相机父物体对象
        private Transform cameraParent;
        //形象父物体对象
        private Transform avatarParent;
        /// <summary>
        /// Created on the first flip and reused by every later flip.
        /// </summary>
        private GameObject flipobj;
        //角色控制器
        private CharacterController controller;
        private Quaternion cameraRootRotation;
        //翻转结束的标志
        private bool isFlipOver;
        //角色碰撞体对象
        private CapsuleCollider capsuleCollider;
        //刚体对象
        private Rigidbody rb;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            ThirdPersionController persionController = ThirdPersionController.Instance;
            persionController.OnChangeGravityCallback += OnChangeGravityDirectiion;
            persionController.UseAvatarGravity = true;

            //添加订阅消息，离开房间的消息类型 d_Msg_MyLeaveChannelRsp d_Msg_MyEnterRoomSuccess

            MessageDispatcher.AddListener(VrDispMessageType.d_Msg_MyLeaveChannelRsp.ToString(), OnLeaveChanel);
            MessageDispatcher.AddListener(VrDispMessageType.d_Msg_MyEnterRoomSuccess.ToString(), OnLeaveChanel);
            //切换视角事件响应
            ThirdPersionController.Instance.AddViewModeChangeHandle(OnThirdPersionChange);
        }

        private void OnThirdPersionChange(int viewMode)
        {
            // Left and right flips use a small capsule in place of the CharacterController; every
            // other direction restores the controller and disables the capsule.
            if (ThirdPersionController.CurFlipDir == FlipDir.FD_Right || ThirdPersionController.CurFlipDir == FlipDir.FD_Left)
            {
                controller = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                if (controller != null)
                {
                    controller.enabled = false;
                }
                capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.GetComponent<CapsuleCollider>();
                if (capsuleCollider == null)
                {
                    capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.AddComponent<CapsuleCollider>();
                    // A height below twice the radius makes Unity treat the capsule as a sphere,
                    // here of radius 0.4 centered 0.4 up, so it rests on the root's origin.
                    capsuleCollider.height = 0;
                    capsuleCollider.radius = 0.4f;
                    capsuleCollider.center = new Vector3(0, 0.4f, 0);
                }
                capsuleCollider.enabled = true;
            }
            else
            {
                controller = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                if (controller != null)
                {
                    controller.enabled = true;
                }
                capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.GetComponent<CapsuleCollider>();
                if (capsuleCollider != null)
                {
                    capsuleCollider.enabled = false;
                }
            }
        }

        System.Collections.IEnumerator HideVolPanel()
        {
            yield return new WaitForSeconds(2f);
            MessageDispatcher.SendMessageData(VrDispMessageType.d_Msg_VolumeChanged.ToString(), false);
        }

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public override void OnDisable()
        {
            base.OnDisable();
        }

        public override void Update()
        {
            base.Update();
        }


        //所有玩家离开房间，恢复翻转方向
        private void OnLeaveChanel(IMessage msg)
        {
            lastFlipDir = FlipDir.FD_None;
            FlipStationData newstationdata = new FlipStationData();
            newstationdata.flipto = FlipDir.FD_None;//切换到默认方向
            // Gravity is set to straight down before the reset message goes out, so listeners see
            // the default direction.
            ThirdPersonCameraController.gravityDirect = -Vector3.up;//切换到第一人称重力方向
            //发送消息重置重力方向
            MessageDispatcher.SendMessageData("ResetGravityDirection", newstationdata);
        }

        public void OnChangeGravityDirectiion(object data)
        {
            // Requests are ignored while a flip is running, so a flip is never restarted partway
            // through.
            if (CommonVREventController.I.lpose == (int)mLocalpose.cp_Flipping)
            {
                return;
            }
            MessageDispatcher.SendMessageData("LimitMove", true);

            // The payload must be a FlipStationData; a direct cast throws for any other type.
            FlipStationData newstationdata = (FlipStationData)data;
            //在协程中完成角色的移动和转向
            GameManager.Instance.StartCoroutine(WaitForSwitchThirdPersonMode(newstationdata));
        }

        System.Collections.IEnumerator WaitForSwitchThirdPersonMode(FlipStationData flipdata)
        {
            // Recorded before the possible switch below, so it reflects the view the player was
            // using before the flip.
            startedInThirdPerson = mStaticThings.I.bThirdPersonMode;
            mStaticThings.I.IsFliping = true;
            MessageDispatcher.SendMessage("AvatarFlipState", "Start");

            //如果不是第三人称模式，需要先切换到第三人称模式
            float waittime = 0f;
            // The wait is 0 when already in third person, and 1 second to let the view switch
            // finish otherwise.
            if (!ThirdPersionController.Instance.IsThirdPersionMode())
            {
                waittime = 1f;
                ThirdPersionController.Instance.SwitchThirdPersionMode();
            }
            CharacterController charactor = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
            if (charactor != null)
            {
                // Disabled before the wait so the controller does not move the root during the
                // flip; OnFlipOver or the missing-endpoint branch turns it back on.
                charactor.enabled = false;
            }
            yield return new WaitForSeconds(waittime);//等待1秒，设置重力方向
            //设置重力方向

            ThirdPersonCameraController.gravityDirect = ThirdPersionController.Instance.GetCurrentGravityDirection();
            ThirdPersionController.Instance.SetPersionViewMode(ThirdPersionController.PersionViewModeState.vpvms_FirstPerson);
            //查找目标站点,根据目标位置实现翻转操作,结束位置放置在最终目标站点的位置
            Transform enpos = null;
            //查找终点
            foreach (FlipPointData item in flipdata.dicJumpPoint)
            {
                if (item.dir == flipdata.flipto)
                {
                    enpos = item.jumpPoint;
                    break;
                }
            }
            // With no endpoint, the flipping flag, the controller and the movement block are
            // undone. lpose has not yet changed, so a later request is still accepted.
            if (enpos == null)
            {
                Debug.LogError("end pos null");
                mStaticThings.I.IsFliping = false;
                if (charactor != null)
                {
                    charactor.enabled = true;
                }
                MessageDispatcher.SendMessageData("LimitMove", false);
                yield break;
            }

            // Set only after an endpoint is found; it blocks new gravity requests until OnFlipOver
            // restores the normal pose.
            CommonVREventController.I.lpose = (int)mLocalpose.cp_Flipping;
            float flipTime = 1f;//完成时长1秒

            Transform mainCamera;
            mainCamera = ThirdPersionController.Instance.GetMainCamera();
            Vector3 headpos = enpos.position;
            Transform cameraRoot = ThirdPersionController.Instance.GetCameraRigOriginal();
            cameraRootRotation = cameraRoot.rotation;

            cameraRoot.position = headpos;
            //修改相机根物体的朝向
            cameraRoot.up = -ThirdPersonCameraController.gravityDirect;
            cameraRoot.rotation = CalFlipTargetRotation();

            Debug.Log("gravity direct " + ThirdPersonCameraController.gravityDirect.ToString() + " first person direct " + cameraRoot.up.ToString());

            Transform avatar = ThirdPersionController.Instance.GetAvatarBody(false);
            Quaternion cameraRotation = mainCamera.rotation;
            Quaternion avatarRotation = avatar.rotation;
            Vector3 avatarpos = avatar.position;

            //角色放置一个新的父对象，父对象参与翻滚，子类保持姿势不变
            cameraParent = mainCamera.parent;
            avatarParent = avatar.parent;
            if (flipobj == null)
            {
                flipobj = new GameObject("FlipGroup");
            }

            // The group copies the avatar's pose so that reparenting leaves the avatar with an
            // identity local transform.
            flipobj.transform.position = avatar.position;
            flipobj.transform.rotation = avatar.rotation;
            flipobj.transform.localScale = avatar.localScale;

            avatar.SetParent(flipobj.transform);
            mainCamera.SetParent(flipobj.transform);

            mainCamera.rotation = cameraRotation;
            // Restoring the world rotation and then zeroing the local one leaves the camera
            // aligned with the group, so it turns with the group.
            mainCamera.localRotation = Quaternion.Euler(Vector3.zero);
            avatar.rotation = avatarRotation;
            avatar.position = avatarpos;

            // Places the camera 0.5 above and 2.5 behind the avatar in group space, keeping the
            // same offset throughout the rotation.
            mainCamera.localPosition = avatar.localPosition + new Vector3(0, 0.5f, -2.5f);

            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());

            //发送埋点信息重新处理埋点数据
            OneParamMsg.AutoAllocate((int)HFrameWorkMgr.WsMsgType.E_WsMsg_FrameEvent, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());

            TransformInterpolat interpolateTP = AvatarManager.Instance.GetAvatarDriver(mStaticThings.I.mAvatarID).transform.GetComponent<TransformInterpolat>();
            // Disabled so that only OnUpdate sets the driver's pose during the tween; OnFlipOver
            // enables it again.
            interpolateTP.enabled = false;//翻转期间角色的位置插值暂停 2019-11-11

            isFlipOver = false;
            ThirdPersionController.Instance.thirdPersionAgentRotType = ThirdPersionController.ThirdPersionRotateType.tprt_None;
            // Both tweens last flipTime with InOutSine easing, so they end together. Completion of
            // the move calls OnFlipOver, and each rotation update calls OnUpdate.
            flipobj.transform.DOMove(headpos, flipTime).SetEase(Ease.InOutSine).onComplete = OnFlipOver;
            flipobj.transform.DORotate(cameraRoot.rotation.eulerAngles, flipTime).SetEase(Ease.InOutSine).SetUpdate(UpdateType.Normal).onUpdate = OnUpdate;

            Debug.LogWarning("ThirdPersonFlipAnimation CommonVREventController.I.lpose = " + CommonVREventController.I.lpose);
        }

        /// <summary>
        /// Projects the avatar's forward onto the horizontal plane for up and down flips, and onto
        /// the plane normal to x for left and right flips, then looks along it with the rig's up.
        /// Example: forward (0.6, 0.8, 0) with FD_Left becomes (0, 0.8, 0). Any other direction
        /// uses forward unchanged.
        /// </summary>
        private Quaternion CalFlipTargetRotation()
        {
            //翻转目标朝向需要根根据重力方向进行位移调整2019-08-16
            Transform cameraRoot = ThirdPersionController.Instance.GetCameraRigOriginal();
            //计算摄像机根物体需要朝向的方向
            Vector3 flipdir = ThirdPersionController.Instance.GetAvatarBody(false).forward;
            switch (ThirdPersionController.CurFlipDir)
            {
                case FlipDir.FD_Up:
                    flipdir = Vector3.ProjectOnPlane(flipdir, Vector3.up);
                    break;
                case FlipDir.FD_Down:
                    flipdir = Vector3.ProjectOnPlane(flipdir, Vector3.up);
                    break;
                case FlipDir.FD_Left:
                    flipdir = Vector3.ProjectOnPlane(flipdir, Vector3.right);
                    break;
                case FlipDir.FD_Right:
                    flipdir = Vector3.ProjectOnPlane(flipdir, Vector3.right);
                    break;
            }

            return Quaternion.LookRotation(flipdir, cameraRoot.up);
        }

        /// <summary>
        /// Moves the local avatar driver with the group and sends a frame event on every tween
        /// step.
        /// </summary>
        public void OnUpdate()
        {
            if (isFlipOver)
            {
                return;
            }
            CustomAvatarDriver curdriver = AvatarManager.Instance.GetAvatarDriver(mStaticThings.I.mAvatarID);
            curdriver.transform.position = flipobj.transform.position;
            curdriver.transform.rotation = flipobj.transform.rotation;
            //发送埋点信息重新处理埋点数据
            OneParamMsg.AutoAllocate((int)HFrameWorkMgr.WsMsgType.E_WsMsg_FrameEvent, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
        }

        public void OnFlipOver()
        {
            MessageDispatcher.SendMessage("AvatarFlipState", "Over");
            mStaticThings.I.IsFliping = false;
            //保存上个翻转方向
            lastFlipDir = ThirdPersionController.CurFlipDir;
            CommonVREventController.I.lpose = (int)mLocalpose.cp_Normal;

            Transform avatar = ThirdPersionController.Instance.GetAvatarBody(false);
            Transform cameraRoot = ThirdPersionController.Instance.GetCameraRigOriginal();

            // Restores the parents saved in the coroutine; FlipGroup stays in the scene for reuse.
            ThirdPersionController.Instance.GetMainCamera().SetParent(cameraParent);
            avatar.SetParent(avatarParent);

            // Set once the parents are restored, so that late OnUpdate calls stop moving the
            // driver.
            isFlipOver = true;
            //直接切换到第一人称相机，以免切换过去的位置不正确

            avatar.position = cameraRoot.position;
            avatar.rotation = cameraRoot.rotation;
            avatar.localScale = cameraRoot.localScale;
            // The avatar body and the player body both snap to the camera rig pose, which was
            // placed at the jump point.
            Transform persiontplay = ThirdPersionController.Instance.GetAvatarBody(true);
            persiontplay.position = cameraRoot.position;
            persiontplay.rotation = cameraRoot.rotation;
            persiontplay.localScale = cameraRoot.localScale;
            ThirdPersionController.Instance.SwitchMainCamera(true);
            ThirdPersionController.Instance.SetPersionViewMode(ThirdPersionController.PersionViewModeState.vpvms_ThirdPersionParallelism);
            //发送埋点信息重新处理埋点数据
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            OneParamMsg.AutoAllocate((int)HFrameWorkMgr.WsMsgType.E_WsMsg_FrameEvent, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            // The controller is enabled here and may be disabled again just below for directions
            // other than up and down.
            CharacterController charactor = persiontplay.GetComponent<CharacterController>();
            if (charactor != null)
            {
                charactor.enabled = true;
            }
            CustomAvatarDriver curdriver = AvatarManager.Instance.GetAvatarDriver(mStaticThings.I.mAvatarID);
            curdriver.enabled = true;
            TransformInterpolat interpolateTP = curdriver.transform.GetComponent<TransformInterpolat>();
            interpolateTP.enabled = true;//翻转结束恢复位置插值 2019-11-11
            //翻转结束之后
            if (ThirdPersionController.CurFlipDir != FlipDir.FD_Up && ThirdPersionController.CurFlipDir != FlipDir.FD_Down)
            {
                if (charactor != null)
                {
                    charactor.enabled = false;
                }
                capsuleCollider = persiontplay.gameObject.GetComponent<CapsuleCollider>();
                if (capsuleCollider == null)
                {
                    capsuleCollider = persiontplay.gameObject.AddComponent<CapsuleCollider>();
                    capsuleCollider.height = 0;
                    capsuleCollider.radius = 0.4f;
                    capsuleCollider.center = new Vector3(0, 0.4f, 0);
                }
                capsuleCollider.enabled = true;
            }
            else
            {
                //竖直方向禁止开启碰撞体
                capsuleCollider = persiontplay.gameObject.GetComponent<CapsuleCollider>();
                if (capsuleCollider != null)
                {
                    capsuleCollider.enabled = false;
                }
            }
            // Returns to first person only if the flip began there.
            if (!startedInThirdPerson)
            {
                BaseMono.StartCoroutine(SwitchToFirstPerson());
            }
            // Movement is unblocked last, after all collider and camera changes are done.
            MessageDispatcher.SendMessageData("LimitMove", false);
        }

        System.Collections.IEnumerator SwitchToFirstPerson()
        {
            yield return new WaitForSeconds(0.5f);
            ThirdPersionController.Instance.SwitchThirdPersionMode(false, true);
        }

        /// <summary>
        /// Returns the stationData of the FlipStationMark found by FindObjectOfType, or null when
        /// none is found.
        /// </summary>
        FlipStationData GetFlipStationData()
        {
            FlipStationMark statiion = GameObject.FindObjectOfType<FlipStationMark>();
            if (statiion != null)
            {
                return statiion.stationData;
            }
            return null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the room listeners and the gravity callback that Start registered.
            MessageDispatcher.RemoveListener(VrDispMessageType.d_Msg_MyLeaveChannelRsp.ToString(), OnLeaveChanel);
            MessageDispatcher.RemoveListener(VrDispMessageType.d_Msg_MyEnterRoomSuccess.ToString(), OnLeaveChanel);
            ThirdPersionController.Instance.OnChangeGravityCallback -= OnChangeGravityDirectiion;
        }
    }
}
