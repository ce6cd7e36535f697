/*
 * Keeps one animation item per avatar id for avatars that are driven by animation rather than VR
 * tracking, and routes avatar lifecycle and frame events to those items. Message listeners added
 * in OnEnable record a VR flag per avatar id from INIT_NEW_AVATAR frames. They create an item when
 * an avatar finishes loading, but only if its driver uses animation and its id was not flagged VR,
 * and they drop items on delete or mesh-destroy messages. Update, pause and reconnect are passed
 * on to every item. Start registers AvatarSyncTransform with AvatarActionController, so each
 * synced frame first feeds the avatar's item and then moves the avatar through its interpolation
 * control.
 */
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using RootMotion.FinalIK;

namespace HotFix_Project
{
	public class AvatarAnimationController : HFGenerateBase
    {
        /// <summary>
        /// Keyed by avatar id; holds at most one item per id, because AvatarLoaded destroys any
        /// existing entry before calling Add, which would otherwise throw on a duplicate key.
        /// </summary>
        private Dictionary<string, AvatarAnimationItem> dicAvatarAni = new Dictionary<string, AvatarAnimationItem>();

        /// <summary>
        /// Compared with a frame's lp in AvatarSyncTransform; a frame whose lp equals this value
        /// gets its rotation interpolated the same way as seating or sitting.
        /// </summary>
        public int CustomSupportRotatePose = -10;

        /// <summary>
        /// Filled in Awake from six entries, index 0 to 5, each returned by one of the six getters
        /// below.
        /// </summary>
        private AnimatorOverrideController[] otheranimatorcontrol;

        /// <summary>
        /// Latest vr flag seen per avatar id in INIT_NEW_AVATAR frames; an id with no entry counts
        /// as not VR in AvatarLoaded, and the entry is dropped in AvatarDestory.
        /// </summary>
        private Dictionary<string, bool> isvrdic = new Dictionary<string, bool>();
        #region singleton
        private static AvatarAnimationController instance;

        public static AvatarAnimationController Instance
        {
            get
            {
                return instance;
            }
        }

        public override void Awake()
        {
            base.Awake();
            // A second instance only logs an error and still replaces the static reference, so
            // Instance points at whichever object ran Awake last.
            if(instance != null)
            {
                Debug.LogError("AvatarAnimation Instance already exist!!!");
            }
            instance = this;
            // Needs at least six entries in ExtralDataObjs; an entry whose Target is not an
            // AnimatorOverrideController is stored as null because of the as cast.
            otheranimatorcontrol = new AnimatorOverrideController[6];
            otheranimatorcontrol[0] = BaseMono.ExtralDataObjs[0].Target as AnimatorOverrideController;
            otheranimatorcontrol[1] = BaseMono.ExtralDataObjs[1].Target as AnimatorOverrideController;
            otheranimatorcontrol[2] = BaseMono.ExtralDataObjs[2].Target as AnimatorOverrideController;
            otheranimatorcontrol[3] = BaseMono.ExtralDataObjs[3].Target as AnimatorOverrideController;
            otheranimatorcontrol[4] = BaseMono.ExtralDataObjs[4].Target as AnimatorOverrideController;
            otheranimatorcontrol[5] = BaseMono.ExtralDataObjs[5].Target as AnimatorOverrideController;
        }
        #endregion

        public override void Start()
        {
            base.Start();
            // From here on, every synced avatar frame goes through AvatarSyncTransform; this needs
            // AvatarActionController.Instance to already exist when Start runs.
            AvatarActionController.Instance.SetDoSyncAvatarTransform(AvatarSyncTransform);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(VrDispMessageType.DISP_MSG_NEW_AVATAR_LOADED.ToString(), AvatarLoaded);
            MessageDispatcher.AddListener("DeleteCustomAvatarWSDriver", AvatarDestory);
            MessageDispatcher.AddListener("DestroyAvatarMesh", AvatarMeshDestroy);
            MessageDispatcher.AddListener(VrDispMessageType.INIT_NEW_AVATAR.ToString(), InitWsAvatar, true);
            MessageDispatcher.AddListener(VrDispMessageType.DISP_MSG_RECONNECTED.ToString(), OnReconnected);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // Each RemoveListener uses the same arguments as its AddListener in OnEnable,
            // including the extra true for INIT_NEW_AVATAR, so the removal matches the
            // registration.
            MessageDispatcher.RemoveListener(VrDispMessageType.DISP_MSG_NEW_AVATAR_LOADED.ToString(), AvatarLoaded);
            MessageDispatcher.RemoveListener("DeleteCustomAvatarWSDriver", AvatarDestory);
            MessageDispatcher.RemoveListener("DestroyAvatarMesh", AvatarMeshDestroy);
            MessageDispatcher.RemoveListener(VrDispMessageType.INIT_NEW_AVATAR.ToString(), InitWsAvatar, true);
            MessageDispatcher.RemoveListener(VrDispMessageType.DISP_MSG_RECONNECTED.ToString(), OnReconnected);
        }

        private void InitWsAvatar(IMessage msg)
        {
            // The cast throws if Data is not a WsAvatarFrame; a repeated id overwrites its flag,
            // so the most recent frame wins.
            WsAvatarFrame Frame = (WsAvatarFrame)msg.Data;

            if (isvrdic.ContainsKey(Frame.id))
            {
                isvrdic[Frame.id] = Frame.vr;
            }
            else
            {
                isvrdic.Add(Frame.id, Frame.vr);
            }
        }

        public override void Update()
        {
            base.Update();
            // Items must not add to or remove from dicAvatarAni during Update, since changing a
            // Dictionary while it is being enumerated throws InvalidOperationException.
            foreach (var v in dicAvatarAni)
            {
                v.Value.Update();
            }
        }

        public override void OnApplicationPause(bool pause)
        {
            base.OnApplicationPause(pause);
            foreach (var v in dicAvatarAni)
            {
                v.Value.OnApplicationPause(pause);
            }
        }

        private void OnReconnected(IMessage msg)
        {
            foreach (var v in dicAvatarAni)
            {
                v.Value.OnReconnected();
            }
        }

        /// <summary>
        /// 自己用
        /// </summary>
        /// <returns></returns>
        public RuntimeAnimatorController GetAnimatorController()
        {
            Animator animator = AvatarActionController.Instance.GetDefaultAnimator();
            // Returns null when AvatarActionController has no default animator.
            return animator != null ? animator.runtimeAnimatorController : null;
        }

        public AnimatorOverrideController GetAnimatorFemal()
        {
            return otheranimatorcontrol[0];
        }

        public AnimatorOverrideController GetAnimatorMale()
        {
            return otheranimatorcontrol[1];
        }

        public AnimatorOverrideController GetAnimatorHumanoidFemal_CC()
        {
            return otheranimatorcontrol[2];
        }

        public AnimatorOverrideController GetAnimatorHumanoidMale_CC()
        {
            return otheranimatorcontrol[3];
        }

        public AnimatorOverrideController GetAnimatorHumanoidFemal_CN()
        {
            return otheranimatorcontrol[4];
        }

        public AnimatorOverrideController GetAnimatorHumanoidMale_CN()
        {
            return otheranimatorcontrol[5];
        }

        public bool SelfUseAvatarAnimation()
        {
            // True whenever the app is not running as a VR app.
            return !mStaticThings.I.isVRApp;
        }

        public ModelAnimationType GetModelAnimationType(string avatarid)
        {
            // An avatar with no item reports Generic, which includes avatars that took the VR or
            // non-animation path in AvatarLoaded.
            if (dicAvatarAni.ContainsKey(avatarid))
            {
                return dicAvatarAni[avatarid].nHumanoid;
            }

            return ModelAnimationType.Generic;
        }
        private void AvatarLoaded(IMessage msg)
        {
            Transform xform = msg.Data as Transform;
            // Messages whose Data is not a Transform are ignored.
            if (xform != null)
            {
                CustomAvatarDriver driver = xform.GetComponent<CustomAvatarDriver>();
                bool isvr = false;
                if (isvrdic.ContainsKey(driver.GetAvatarId()))
                {
                    isvr = isvrdic[driver.GetAvatarId()];
                }
                // For example, a driver that uses animation with no VR flag gets a new item, while
                // a VR-flagged avatar goes to the VRIK branch even if its driver uses animation.
                if (driver.CheckAvatarActionUseAnimation() && !isvr)
                {
                    Debug.Log("AvatarAnimation Create Animation avatar id = " + driver.GetAvatarId());
                    // Clears any earlier item for the same id so that the Add below cannot fail.
                    AvatarAnimationDestory(driver.GetAvatarId());
                    AvatarAnimationItem item = new AvatarAnimationItem();
                    item.Create(driver, true);
                    dicAvatarAni.Add(driver.GetAvatarId(), item);
                }
                else
                {
                    VRIK m_vrik = driver.GetAvatarModel().GetComponentInChildren<VRIK>(true);
                    if (m_vrik != null)
                    {
                        m_vrik.solver.spine.minHeadHeight = 0;  //解决IK计算出现抖动的问题
                    }
                    // Avatars without an animation item are forced to show, and some of their
                    // half-body parts are hidden.
                    driver.SetLocalForceAvatarShow(ForceShowAvatarType.Show);
                    HideHalfBodyLeg(driver);
                }
            }
        }

        private void HideHalfBodyLeg(CustomAvatarDriver driver)
        {
            if (driver == null)
            {
                return;
            }
            CustomAvatarMarker laser = driver.GetComponentInChildren<CustomAvatarMarker>(true);
            // Parts are hidden only when a marker exists and its LaserStart is null; otherwise
            // nothing changes.
            if (laser != null && laser.LaserStart == null)
            {
                Transform html = driver.GetAvatarBodyPart(AvatarBodyPartType.HTML);
                if (html != null)
                {
                    // Looks only at the direct children named leg and root under the HTML body
                    // part, and skips either one if it is missing.
                    Transform leg = html.Find("leg");
                    if (leg != null)
                    {
                        leg.gameObject.SetActive(false);
                    }
                    Transform root = html.Find("root");
                    if (root != null)
                    {
                        root.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void AvatarAnimationDestory(string id)
        {
            AvatarAnimationItem item = null;

            // The entry is removed even when the stored item is null.
            if (dicAvatarAni.TryGetValue(id, out item))
            {
                if (item != null)
                {
                    item.Destroy();
                }
                Debug.Log("AvatarAnimationDestory id = " + id);
                dicAvatarAni.Remove(id);
            }
        }

        private void AvatarDestory(IMessage msg)
        {
            string avatarid = (string)msg.Data;
            Debug.Log("AvatarDestory id = " + avatarid);
            AvatarAnimationDestory(avatarid);
            // Unlike AvatarMeshDestroy, this also drops the VR flag for the id.
            GeneralTools.RemoveDic(isvrdic, avatarid);
        }

        private void AvatarMeshDestroy(IMessage msg)
        {
            // Takes the driver from the message Sender rather than Data, and keeps the VR flag so
            // that a reloaded mesh with the same id reuses it.
            CustomAvatarDriver driver = msg.Sender as CustomAvatarDriver;
            if (driver != null)
            {
                Debug.Log("AvatarMeshDestroy avatarid = " + driver.GetAvatarId() + " aid = " + driver.GetAvatarAid());
                AvatarAnimationDestory(driver.GetAvatarId());
            }
        }

        private void AvatarLposeChange(IMessage msg)
        {
            int lpose = (int)msg.Data;
            CustomAvatarDriver objsender = msg.Sender as CustomAvatarDriver;
            // Plays a pose only for an animation-driven avatar that has an item, is full body and
            // is not in VR mode; every other case returns without effect.
            if (objsender == null || !objsender.CheckAvatarActionUseAnimation())
            {
                return;
            }
            Debug.Log("AvatarLposeChange *** lpose = " + lpose);
            AvatarAnimationItem item = null;
            if (dicAvatarAni.TryGetValue(objsender.GetAvatarId(), out item) && objsender.IsFullBody() && !objsender.IsVrMode() && item != null)
            {
                item.PlayAni(lpose);
            }
        }

        private void OnLposeChange(CustomAvatarDriver objsender, WsAvatarFrameJian CurWsAvatarFrame)
        {
            if (objsender == null)
            {
                return;
            }
            AvatarAnimationItem item = null;
            // Uses the same checks as AvatarLposeChange and hands the whole frame to the item
            // instead of a single pose value.
            if (dicAvatarAni.TryGetValue(objsender.GetAvatarId(), out item) && objsender.IsFullBody() && !objsender.IsVrMode() && item != null)
            {
                item.OnFrameChange(CurWsAvatarFrame);
            }
        }

        public void AvatarSyncTransform(CustomAvatarDriver avatar, WsAvatarFrameJian CurWsAvatarFrame)
        {
            // The item sees the frame before position, rotation and scale are updated below.
            OnLposeChange(avatar, CurWsAvatarFrame);
            TransformInterpolat interpolat = avatar.GetInterpolatControl();
            Transform avatarTransform = avatar.GetTransform();
            if (avatar.CheckAvatarActionUseAnimation())
            {
                // Sitting, seating and the custom pose interpolate rotation; so do lp values up to
                // idle and jump, in the branch below. Other lp values leave the rotation
                // unchanged.
                if (CurWsAvatarFrame.lp == (int)ClientSyncLpose.CS_L_SEATING || CurWsAvatarFrame.lp == (int)ClientSyncLpose.CS_L_SIT || CurWsAvatarFrame.lp == CustomSupportRotatePose)
                {
                    interpolat.SetInterpolatRotate(avatarTransform, CurWsAvatarFrame.wr, 0.1f, TransformInterpolat.InterpolatType.Avatar_Motion);
                }
                else if (CurWsAvatarFrame.lp <= (int)ClientSyncLpose.CS_L_IDLE || CurWsAvatarFrame.lp == (int)ClientSyncLpose.CS_L_JUMP)//0,1，1024可以限制身体朝向，地面的朝向应该是限制的，以为player跳的时候朝向不会有变化，而落下来以后也不会变化
                {
                    interpolat.SetInterpolatRotate(avatarTransform, CurWsAvatarFrame.wr, 0.1f, TransformInterpolat.InterpolatType.Avatar_Motion);
                }
                // On the first teleport frame (no last frame, or a last frame that was not
                // teleporting), the pending motion interpolation is removed, and the rotation is
                // then set directly instead of interpolated.
                if (CurWsAvatarFrame.lp == (int)ClientSyncLpose.CS_L_TELEPORTING)
                {
                    WsAvatarFrameJian lastFrame = avatar.GetLastAvatarFrameData();
                    if (lastFrame == null || lastFrame.lp != (int)ClientSyncLpose.CS_L_TELEPORTING)
                    {
                        interpolat.RemoveItem(avatarTransform, TransformInterpolat.InterpolatType.Avatar_Motion);
                    }
                    avatar.transform.rotation = CurWsAvatarFrame.wr;
                }

                // The local user's own avatar snaps to the frame position, while other avatars
                // interpolate toward it over 0.1.
                if (CurWsAvatarFrame.id == mStaticThings.I.mAvatarID)
                {
                    avatarTransform.position = CurWsAvatarFrame.wp;
                }
                else
                {
                    interpolat.SetInterpolatPosition(avatarTransform, CurWsAvatarFrame.wp, 0.1f);
                }
            }
            else
            {
                // Avatars not driven by animation always interpolate both position and rotation,
                // whatever their lp.
                interpolat.SetInterpolatPosition(avatarTransform, CurWsAvatarFrame.wp, 0.1f);
                interpolat.SetInterpolatRotate(avatarTransform, CurWsAvatarFrame.wr, 0.1f, TransformInterpolat.InterpolatType.Avatar_Motion);
            }
            // Scale is applied on every path.
            interpolat.SetInterpolatScale(avatarTransform, CurWsAvatarFrame.ws);
        }

        private bool CheckLimitAvatarRotate(CustomAvatarDriver avatar)
        {
            // True only for the local user's own avatar when third-person mode is off; for
            // example, another user's avatar gives false, and the local avatar in third person
            // also gives false.
            return !(avatar.GetAvatarId() != mStaticThings.I.mAvatarID ||
                (avatar.GetAvatarId() == mStaticThings.I.mAvatarID && ThirdPersionController.Instance.IsThirdPersionMode()));
        }
    }
}
