/*
 * Maps custom-action, dance and speak requests onto avatar pose numbers and resolves those numbers
 * to animation clips. Message handlers turn a 1-based action index into a pose offset from 0x4000
 * in one of three bands (dance 0 to 9, speak 10 to 19, custom 20 to 999), write it to
 * CommonVREventController.I.lpose and push the local avatar frame both to the network and to the
 * local avatar manager. GetAvatarCustomAnimationClip splits a pose back into band and index and
 * picks a clip from static arrays loaded in Start, by model kind and gender. The band chosen by
 * GetIndex is kept in static state that the clip lookup reads right after, so the two must run in
 * that order.
 */
namespace HotFix_Project
{
    using com.ootii.Messages;
    using FrameWork;
    using System;
    using UnityEngine;

    /// <summary>
    /// Single instance reached through Instance. The clip arrays and band limits are static, so
    /// every avatar's lookups share them.
    /// </summary>
    public class AvatarCustomActionController : HFGenerateBase
    {
        /// <summary>
        /// Band start and end for the request being handled; each message handler sets both before
        /// calling DoAvatarAction.
        /// </summary>
        private int curstartindex;
        private int curendindex = 10;
        private static UnityEngine.AnimationClip[] customActionClips;
        private static int customActionClipCount;
        private static UnityEngine.AnimationClip[] danceclips;
        private static int danceActionClipCount;
        private static UnityEngine.AnimationClip[] speakActionClips;
        private static int speakActionClipCount;
        private static AvatarCustomActionController instance = null;
        /// <summary>
        /// Message names that OnEnable subscribes to and OnDisable unsubscribes from.
        /// </summary>
        public static string AvatarCustomActionReq = "AvatarLorvivelCustomReq";
        public static string AvatarDancingReq = "AvatarDancingReq";
        public static string AvatarSpeakActionReq = "AvatarSpeakActionReq";
        /// <summary>
        /// Band of the last pose classified by GetIndex; a pose outside every band leaves the
        /// previous value in place.
        /// </summary>
        private static ActionType actionType = ActionType.Custom;
        private static int dancestartindex = 0;
        private static int danceendindex = 10;
        private static int speakstartindex = 10;
        private static int speakendindex = 20;
        private static int customstartindex = 20;
        /// <summary>
        /// Band ends are exclusive offsets from 0x4000, so the custom band covers offsets 20 to
        /// 999.
        /// </summary>
        private static int customendindex = 0x3e8;
        /// <summary>
        /// Offset added to a replayable custom pose so that requesting the same action twice in a
        /// row still produces a different pose number.
        /// </summary>
        private static int ReplayableIndex = 500;

        public override void Awake()
        {
            // A second instance is logged but still replaces the first.
            if (null != instance)
            {
               UnityEngine.Debug.LogError("AvatarAnimation Instance already exist!!!");
            }
            instance = this;
        }

        /// <summary>
        /// msg.Data must be a boxed int, or the cast throws. Index n maps to 0x4000 + band start +
        /// n - 1: custom index 3 gives 0x4000 + 20 + 2, which is 0x4000 + 22. Index 0 or below sets
        /// pose 1.
        /// </summary>
        private void DoAvatarAction(IMessage msg)
        {
            int actionIndex = (int)msg.Data;
            UnityEngine.Debug.Log("DoAvatarAction:" + actionIndex);
            if (actionIndex > 0)
            {
                int state = (0x4000 + this.curstartindex) + actionIndex - 1;
                // Clip lookup assumes gender 0 and the model kind registered for the local avatar
                // id; it decides only whether the action is replayable.
                UnityEngine.AnimationClip clip = GetAvatarCustomAnimationClip(state, AvatarAnimationController.Instance.GetModelAnimationType(mStaticThings.I.mAvatarID), 0);
                if (null != clip)
                {
                    // For a replayable clip, repeating the current pose yields pose + 500 and the
                    // next repeat the plain pose again, so the value alternates and each repeat
                    // differs from the pose already sent.
                    if (clip.name.Contains("_Replayable"))
                    {
                        if (CommonVREventController.I.lpose == state)
                        {
                            CommonVREventController.I.lpose = state + ReplayableIndex;
                        }
                        else
                        {
                            CommonVREventController.I.lpose = state;
                        }
                    }
                    else
                    {
                        CommonVREventController.I.lpose = state;
                    }
                }
                else
                {
                    CommonVREventController.I.lpose = state;
                }
                // A pose at or beyond the band end wraps to the band's first pose: dance index 12
                // gives offset 11, past the end of 10, so it resets to offset 0.
                if (CommonVREventController.I.lpose >= (0x4000 + this.curendindex))
                {
                    CommonVREventController.I.lpose = 0x4000 + this.curstartindex;
                }
            }
            else
            {
                CommonVREventController.I.lpose = 1;
            }
            // The same current frame is both sent as a frame event and fed straight to the local
            // avatar manager, so the local avatar updates without waiting for the network.
            OneParamMsg.AutoAllocate((int)HFrameWorkMgr.WsMsgType.E_WsMsg_FrameEvent, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
        }

        private void DoAvatarCustomAction(IMessage msg)
        {
            this.curstartindex = customstartindex;
            this.curendindex = customendindex;
            this.DoAvatarAction(msg);
        }

        private void DoAvatarDancing(IMessage msg)
        {
            this.curstartindex = dancestartindex;
            this.curendindex = danceendindex;
            this.DoAvatarAction(msg);
        }

        private void DoAvatarSpeackAction(IMessage msg)
        {
            this.curstartindex = speakstartindex;
            this.curendindex = speakendindex;
            this.DoAvatarAction(msg);
        }

        /// <summary>
        /// Picks a clip for a pose. Dance clips are split in halves, generic first. Speak and
        /// custom clips are split in quarters in the order generic gender 0, generic other,
        /// humanoid gender 0, humanoid other. With 8 custom clips, index 1 for a humanoid with
        /// gender 1 gives 1 + 4 + 2 = element 7. An index past its half or quarter falls back to 0,
        /// and a pose outside every band uses index 0 of the last band classified.
        /// </summary>
        public UnityEngine.AnimationClip GetAvatarCustomAnimationClip(int state, ModelAnimationType bHumanoid, int AvatarGender = 0)
        {
            // Must run before the switch: GetIndex sets actionType, which selects the case below.
            int index = this.GetIndex(state);
            UnityEngine.AnimationClip clip = null;
            UnityEngine.Debug.Log(string.Concat(new object[] { "state:", state, "    actionType:", actionType, "    AnimationClip index:", index, "  bHumanoid:", bHumanoid }));
            switch (actionType)
            {
                case ActionType.Dancing:
                    if ((null != danceclips) && (danceclips.Length > 0))
                    {
                        if (index >= danceActionClipCount / 2)
                        {
                            index = 0;
                        }
                        if (bHumanoid == ModelAnimationType.Generic)
                        {
                            clip = danceclips[index];
                        }
                        else
                        {
                            clip = danceclips[index + (danceActionClipCount / 2)];
                        }
                    }
                    break;

                case ActionType.Speak:
                    if ((null != speakActionClips) && (speakActionClips.Length > 0))
                    {
                        if (index >= speakActionClipCount / 4)
                        {
                            index = 0;
                        }
                        if (bHumanoid == ModelAnimationType.Generic)
                        {
                            if (AvatarGender == 0)
                            {
                                clip = speakActionClips[index];
                            }
                            else
                            {
                                clip = speakActionClips[index + (speakActionClipCount / 4)];
                            }
                        }
                        else if (AvatarGender == 0)
                        {
                            clip = speakActionClips[index + (speakActionClipCount / 2)];
                        }
                        else
                        {
                            clip = speakActionClips[(index + (speakActionClipCount / 2)) + (speakActionClipCount / 4)];
                        }
                    }
                    break;

                case ActionType.Custom:
                    if ((null != customActionClips) && (customActionClips.Length > 0))
                    {
                        if (index >= customActionClips.Length / 4)
                        {
                            index = 0;
                        }
                        if (bHumanoid == ModelAnimationType.Generic)
                        {
                            if (AvatarGender == 0)
                            {
                                clip = customActionClips[index];
                            }
                            else
                            {
                                clip = customActionClips[index + (customActionClips.Length / 4)];
                            }
                        }
                        else if (AvatarGender == 0)
                        {
                            clip = customActionClips[index + (customActionClips.Length / 2)];
                        }
                        else
                        {
                            clip = customActionClips[(index + (customActionClips.Length / 2)) + (customActionClips.Length / 4)];
                        }
                    }
                    break;
            }
            return clip;
        }

        /// <summary>
        /// Returns the pose's offset within its band and records the band in actionType. Custom
        /// poses above the replayable offset are reduced by 500 first: 0x4000 + 522 becomes 0x4000
        /// + 22 and gives custom index 2. Any pose outside the bands returns 0.
        /// </summary>
        private int GetIndex(int state)
        {
            if ((state >= (0x4000 + dancestartindex)) && (state < (0x4000 + danceendindex)))
            {
                actionType = ActionType.Dancing;
                return (state - (0x4000 + dancestartindex));
            }
            if ((state >= (0x4000 + speakstartindex)) && (state < (0x4000 + speakendindex)))
            {
                actionType = ActionType.Speak;
                return (state - (0x4000 + speakstartindex));
            }
            if ((state >= (0x4000 + customstartindex)) && (state < (0x4000 + customendindex)))
            {
                if (state > (0x4000 + ReplayableIndex))
                {
                    return this.GetIndex(state - ReplayableIndex);
                }
                actionType = ActionType.Custom;
                return (state - (0x4000 + customstartindex));
            }
            return 0;
        }

        /// <summary>
        /// Same band arithmetic as GetIndex but without recording the band; used as the key into an
        /// avatar's local custom clip table.
        /// </summary>
        public static int GetAvatarCustomAnimationIndex(int state)
        {
            if ((state >= (0x4000 + dancestartindex)) && (state < (0x4000 + danceendindex)))
            {
                return (state - (0x4000 + dancestartindex));
            }
            if ((state >= (0x4000 + speakstartindex)) && (state < (0x4000 + speakendindex)))
            {
                return (state - (0x4000 + speakstartindex));
            }
            if ((state >= (0x4000 + customstartindex)) && (state < (0x4000 + customendindex)))
            {
                if (state >= (0x4000 + ReplayableIndex))
                {
                    return GetAvatarCustomAnimationIndex(state - ReplayableIndex);
                }
                return (state - (0x4000 + customstartindex));
            }
            return 0;
        }

        /// <summary>
        /// Covers all three bands at once: 0x43e8 is 0x4000 plus 1000, the custom band's end.
        /// </summary>
        public static bool IsAvatarCustomAction(int state)
        {
            return ((state >= 0x4000) && (state < 0x43e8));
        }

        /// <summary>
        /// Removal works with a fresh delegate because delegates to the same method on the same
        /// instance compare equal.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(AvatarCustomActionReq, new MessageHandler(this.DoAvatarCustomAction));
            MessageDispatcher.RemoveListener(AvatarDancingReq, new MessageHandler(this.DoAvatarDancing));
            MessageDispatcher.RemoveListener(AvatarSpeakActionReq, new MessageHandler(this.DoAvatarSpeackAction));
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(AvatarCustomActionReq, new MessageHandler(this.DoAvatarCustomAction));
            MessageDispatcher.AddListener(AvatarDancingReq, new MessageHandler(this.DoAvatarDancing));
            MessageDispatcher.AddListener(AvatarSpeakActionReq, new MessageHandler(this.DoAvatarSpeackAction));
        }

        /// <summary>
        /// Loads the three clip arrays from extra data slots 0 (dance), 1 (speak) and 2 (custom),
        /// in order. Entries that are not AnimationClips become null. Until this runs, the arrays
        /// are null and every lookup returns null.
        /// </summary>
        public override void Start()
        {
            base.Start();
            danceActionClipCount = BaseMono.ExtralDataObjs[0].Info.Length;
            danceclips = new UnityEngine.AnimationClip[danceActionClipCount];
            for (int i = 0; i < danceActionClipCount; i++)
            {
                danceclips[i] = BaseMono.ExtralDataObjs[0].Info[i].Target as UnityEngine.AnimationClip;
            }
            speakActionClipCount = BaseMono.ExtralDataObjs[1].Info.Length;
            speakActionClips = new UnityEngine.AnimationClip[speakActionClipCount];
            for (int j = 0; j < speakActionClipCount; j++)
            {
                speakActionClips[j] = BaseMono.ExtralDataObjs[1].Info[j].Target as UnityEngine.AnimationClip;
            }
            customActionClipCount = BaseMono.ExtralDataObjs[2].Info.Length;
            customActionClips = new UnityEngine.AnimationClip[customActionClipCount];
            for (int k = 0; k < customActionClipCount; k++)
            {
                customActionClips[k] = BaseMono.ExtralDataObjs[2].Info[k].Target as UnityEngine.AnimationClip;
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public static AvatarCustomActionController Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
