/*
 * Lets a VR laser pointer scroll a ScrollRect in two ways. Holding the right-hand first button
 * down on the rect drags the content. Tilting the right stick while pointing at the rect nudges
 * the scrollbars. A grab starts in VR_Right_GrabDown and ends in VR_Right_GrabUp. In between,
 * Update moves the content by how far the laser point moved in the rect's local space since the
 * previous frame. The input listeners are registered in OnEnable and removed in OnDisable.
 */
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class VRScrollControl : HFGenerateBase
    {
        public ScrollRect ScrollRect;

        /// <summary>
        /// True from a right-hand press inside the rect until the right-hand release. Update moves
        /// the content only while it is set.
        /// </summary>
        bool isGrab;

        /// <summary>
        /// The laser point in ScrollRect local space, without the offset applied, as recorded at
        /// the last grab or the last applied frame.
        /// </summary>
        Vector3 oldLastPoint;

        /// <summary>
        /// Shifts the hit-test centre away from the rect's local origin. It is read from the first
        /// vector3 entry of the first ExtralDataInfo when there is one, and stays zero otherwise.
        /// </summary>
        Vector3 offset = Vector3.zero;



        public override void Init()
        {
            ScrollRect = BaseMono.transform.GetComponent<ScrollRect>();

            // Both length checks keep a missing or empty configuration from indexing out of range.
            if (BaseMono.ExtralDataInfos.Length != 0 && BaseMono.ExtralDataInfos[0].vector3Data.Length!=0)
            {
                offset = BaseMono.ExtralDataInfos[0].vector3Data[0];
            }
        }


        public override void Awake()
        {
        }

        public override void Start()
        {
        }

        public override void Update()
        {

            if (isGrab)
            {
                // The offset is left out on both sides here, so it cancels and only the
                // frame-to-frame movement remains.
                Vector3 delta = ScrollRect.transform.InverseTransformPoint(mStaticThings.I.LaserPoint.position) - oldLastPoint;

                // A depth jump of more than 10 local units skips the frame. oldLastPoint is not
                // updated in that case, so the next frame measures from the older point.
                if (delta.z > 10)
                {
                    return;
                }
                // Only the axes the ScrollRect allows are applied. With vertical scrolling only,
                // for example, a delta of (5, 12, 0) moves the content up by 12 and ignores the 5.
                if (ScrollRect.horizontal && ScrollRect.vertical)
                {
                    ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x + delta.x, ScrollRect.content.localPosition.y + delta.y, ScrollRect.content.localPosition.z);


                }
                else if (ScrollRect.horizontal)
                {
                    ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x + delta.x, ScrollRect.content.localPosition.y, ScrollRect.content.localPosition.z);

                }
                else if (ScrollRect.vertical)
                {
                    ScrollRect.content.localPosition = new Vector3(ScrollRect.content.localPosition.x, ScrollRect.content.localPosition.y + delta.y, ScrollRect.content.localPosition.z);

                }
                // Records the current point so that the next frame's delta is measured from here.
                oldLastPoint = ScrollRect.transform.InverseTransformPoint(mStaticThings.I.LaserPoint.position);

            }
        }

        public override void OnEnable()
        {
            // These listeners are added on enable and removed in OnDisable with the same handlers,
            // so a disabled object receives no input.
            MessageDispatcher.AddListener(WsMessageType.RECIEVE_C_SCROLLBAR_CHANGED.ToString(), RecieveCChangeObj);
            MessageDispatcher.AddListener(CommonVREventType.PLAYER_LeftStickAxis_AXIS.ToString(), VR_LefStickAxis);
            MessageDispatcher.AddListener(CommonVREventType.PLAYER_RightStickAxis_AXIS.ToString(), VR_RightStickAxis);
            MessageDispatcher.AddListener(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_DOWN.ToString(), VR_Right_GrabDown);
            MessageDispatcher.AddListener(CommonVREventType.PLAYER_LEFTHAND_FIRSTBUTTOR_UP.ToString(), VR_Left_GrabUp);
            MessageDispatcher.AddListener(CommonVREventType.PLAYER_LEFTHAND_FIRSTBUTTOR_DOWN.ToString(), VR_Left_GrabDown);
            MessageDispatcher.AddListener(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_UP.ToString(), VR_Right_GrabUp);
        }

        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(WsMessageType.RECIEVE_C_SCROLLBAR_CHANGED.ToString(), RecieveCChangeObj);
            MessageDispatcher.RemoveListener(CommonVREventType.PLAYER_LeftStickAxis_AXIS.ToString(), VR_LefStickAxis);
            MessageDispatcher.RemoveListener(CommonVREventType.PLAYER_RightStickAxis_AXIS.ToString(), VR_RightStickAxis);
            MessageDispatcher.RemoveListener(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_DOWN.ToString(), VR_Right_GrabDown);
            MessageDispatcher.RemoveListener(CommonVREventType.PLAYER_LEFTHAND_FIRSTBUTTOR_UP.ToString(), VR_Left_GrabUp);
            MessageDispatcher.RemoveListener(CommonVREventType.PLAYER_LEFTHAND_FIRSTBUTTOR_DOWN.ToString(), VR_Left_GrabDown);
            MessageDispatcher.RemoveListener(CommonVREventType.PLAYER_RIGHTHAND_FIRSTBUTTOR_UP.ToString(), VR_Right_GrabUp);

        }
        private void VR_Right_GrabUp(IMessage rMessage)
        {
            isGrab = false;
        }
        /// <summary>
        /// The left-hand and left-stick handlers are registered but do nothing, so only the right
        /// hand scrolls.
        /// </summary>
        private void VR_Left_GrabDown(IMessage rMessage)
        {
            
        }

        private void VR_Left_GrabUp(IMessage rMessage)
        {
        }
        private void VR_Right_GrabDown(IMessage rMessage)
        {
            Vector3 localPoint = ScrollRect.transform.InverseTransformPoint(mStaticThings.I.LaserPoint.position) - offset;
            // The hit test treats the rect as centred on the offset point. For a rect 400 wide, a
            // local x of 150 passes (150 < 200) while 250 fails.
            if (Mathf.Abs(localPoint.x) < (ScrollRect.transform as RectTransform).rect.width / 2)
            {
                if (Mathf.Abs(localPoint.y) < (ScrollRect.transform as RectTransform).rect.height / 2)
                {
                    oldLastPoint = ScrollRect.transform.InverseTransformPoint(mStaticThings.I.LaserPoint.position);
                    isGrab = true;
                }
            }
        }
        private void VR_RightStickAxis(IMessage rMessage)
        {
            // The message data must be a Vector2, or the cast throws.
            Vector2 axis = (Vector2)rMessage.Data;
            Vector3 localPoint = ScrollRect.transform.InverseTransformPoint(mStaticThings.I.LaserPoint.position) - offset;
            if (Mathf.Abs(localPoint.x) < (ScrollRect.transform as RectTransform).rect.width / 2)
            {
                if (Mathf.Abs(localPoint.y) < (ScrollRect.transform as RectTransform).rect.height / 2)
                {
                    if (ScrollRect.horizontal)
                    {
                        // Each stick message moves the normalised scrollbar value by axis times
                        // 0.001. A full tilt of 1.0 therefore adds 0.001 per message, and a full
                        // scroll takes about a thousand messages.
                        ScrollRect.horizontalScrollbar.value += axis.x * 0.001f;
                    }
                    if (ScrollRect.vertical)
                    {
                        ScrollRect.verticalScrollbar.value += axis.y * 0.001f;
                    }
                }
            }
        }
        private void VR_LefStickAxis(IMessage rMessage)
        {
        }

        private void RecieveCChangeObj(IMessage rMessage)
        {

        }

        public override void OnDestroy()
        {

        }
    }
}
