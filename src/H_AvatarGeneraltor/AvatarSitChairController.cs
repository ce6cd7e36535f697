/*
 * Seats the local avatar on a clicked chair and frees that chair when the avatar stands up, leaves
 * the channel or enters a room. VRPointClick claims an AvatarChairMark within reach and broadcasts
 * the sit command. The chair is remembered in curSitOnChair so that OnStandUpFromChair can release
 * it later.
 */
using FrameWork;
using UnityEngine;
using com.ootii.Messages;

namespace HotFix_Project
{
    public class AvatarSitChairController : HFGenerateBase
    {
        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            MessageDispatcher.AddListener(VRPointObjEventType.VPOET_Click.ToString(), VRPointClick);

            MessageDispatcher.AddListener(AvatarActionAgent.SelfStandUpFromChair, OnStandUpFromChair);
            MessageDispatcher.AddListener(VrDispMessageType.d_Msg_MyLeaveChannelRsp.ToString(), OnStandUpFromChair);
            MessageDispatcher.AddListener(VrDispMessageType.d_Msg_MyEnterRoomSuccess.ToString(), OnStandUpFromChair);
        }

        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
        }

        public override void Update()
        {
            base.Update();
        }

        private void VRPointClick(IMessage msg)
        {
            // Clicks are ignored unless the local avatar uses avatar animation and is in the
            // normal pose.
            if (!AvatarAnimationController.Instance.SelfUseAvatarAnimation())
            {
                return;
            }
            if (CommonVREventController.I.lpose == (int)mLocalpose.cp_Normal)
            {
                GameObject pObj = msg.Data as GameObject;
                AvatarChairMark newsitChair = pObj.GetComponent<AvatarChairMark>();
                // Distance is measured on the XZ plane with y set to 0, so height differences do
                // not matter. Example: a root at (1, 5, 0) and a forward point at (1, 0, 2) are 2
                // apart, which is within reach when SitEnableDistance is at least 2.
                if (newsitChair != null && Vector3.Distance(new Vector3(mStaticThings.I.MainVRROOT.position.x, 0, mStaticThings.I.MainVRROOT.position.z), new Vector3(newsitChair.ForwardTransform.transform.position.x, 0, newsitChair.ForwardTransform.transform.position.z)) <= newsitChair.SitEnableDistance)
                {
                    curSitOnChair = newsitChair;
                    newsitChair.SetAvatarSitOnChair(mStaticThings.I.mAvatarID);
                    MessageDispatcher.SendMessageData(AvatarActionAgent.SelfSitOnChairCommand, pObj);
                }
            }
        }

        private AvatarChairMark curSitOnChair;
        private void OnStandUpFromChair(IMessage msg)
        {
            if (curSitOnChair != null)
            {
                // The chair is cleared only if it still records this avatar, so a chair since
                // taken by someone else is left alone; an empty ID marks the chair as free.
                if (curSitOnChair.AvatarID == mStaticThings.I.mAvatarID)
                {
                    curSitOnChair.SetAvatarSitOnChair("");
                }
            }
        }
    }
}
