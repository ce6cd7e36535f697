/*
 * Keeps at most one of the five panels in the ExtralDatas slots visible on a shared screen and
 * tracks which slot that is. Init takes a controller for each slot from the parent of that slot's
 * target and hooks up the close listener. HandleMsg then switches panels, but only for admin
 * users. When CLOSE_DISP or "SetDefaultBigScreenImage" arrives, every panel is hidden. A Connected
 * message re-shows whatever index NowShowPanelType last held.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using FrameWork;
using System.Security.Cryptography.X509Certificates;
using Main_UI;
using HotFix_Project;

namespace Main_UI
{
    public class ControlPanel : HFGenerateBaseMsg
    {

        public PDFControllPanel pDFControllPanel;

        public WebControlPanel webControlPanel;

        public NativeVideoControlPanel nativeVideoControlPanel;

        public VideoStreamControlPanel videoStreamControlPanel;
        public ILYoutubeController iLYoutubeController;
        /// <summary>
        /// Index of the slot shown now. Both -1 (before anything is chosen) and 999 (after HideAll)
        /// are outside the range check in ShowPanelByType, so a later Connected message leaves
        /// every panel hidden.
        /// </summary>
        private int NowShowPanelType = -1;
        public Button ControlBtn;
        /// <summary>
        /// The lambda is kept in this field so that OnDestroy can pass the same delegate instance
        /// to RemoveListener.
        /// </summary>
        MessageHandler closeDisp;
        public override void Init()
        {
            // Slots 0 to 4 must exist, each with a Target that has a parent carrying the expected
            // component, or Init fails partway through.
            pDFControllPanel = (BaseMono.ExtralDatas[0].Target.parent).GetILMsgComponent<PDFControllPanel>();
            webControlPanel = (BaseMono.ExtralDatas[1].Target.parent).GetILMsgComponent<WebControlPanel>();
            nativeVideoControlPanel = (BaseMono.ExtralDatas[2].Target.parent).GetILMsgComponent<NativeVideoControlPanel>();
            videoStreamControlPanel = (BaseMono.ExtralDatas[3].Target.parent).GetILMsgComponent<VideoStreamControlPanel>();

            iLYoutubeController = (BaseMono.ExtralDatas[4].Target.parent).GetILComponent<ILYoutubeController>();
            // Gives the YouTube controller a back-reference to this panel.
            iLYoutubeController.controlPanel = this;
            MessageDispatcher.AddListener(VrDispMessageType.CLOSE_DISP.ToString(), closeDisp = (msg)=> {
                HideAll();
            });


        }

        public override void Awake()
        {

        }

        public override void Start()
        {
            MessageDispatcher.AddListener("SetDefaultBigScreenImage",SetDefault);
        }

        private void SetDefault(IMessage rMessage)
        {
            Debug.Log("controlPanel");
            HideAll();
        }

        public override void OnEnable()
        {
            // Passes every value of MsgEnum_ControlPanel to BaseMono.InitMsg, which is where the
            // ids that HandleMsg switches on come from.
            BaseMono.InitMsg(Tools.EnumToList(typeof(MsgEnum_ControlPanel)));
        }



        public override void OnDisable()
        {

        }

        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener(VrDispMessageType.CLOSE_DISP.ToString(), closeDisp);
            MessageDispatcher.RemoveListener("SetDefaultBigScreenImage", SetDefault);
        }


        public override void Update()
        {
        }


        public override void HandleMsg(int msgId, object data)
        {
            switch (msgId)
            {
                case (int)MsgEnum_ControlPanel.ChooseControlPanelShow:

                    // data must be a OneParamMsg whose data1 can be cast to int. A value of 2, for
                    // example, shows the target in ExtralDatas[2].
                    OneParamMsg param = data as OneParamMsg;
                    if (mStaticThings.I.isAdmin|| mStaticThings.I.sadmin)
                        ShowPanelByType((int)param.data1);

                    break;
                // Shows the last recorded index again, so a reconnect brings back the same panel.
                case (int)MsgEnum_ControlPanel.Connected:
                    if (mStaticThings.I.isAdmin|| mStaticThings.I.sadmin)
                        ShowPanelByType(NowShowPanelType);
                    break;
                default:
                    break;
            }
        }
        private void HideAll()
        {
            for (int i = 0; i < BaseMono.ExtralDatas.Length; i++)
            {
                BaseMono.ExtralDatas[i].Target.gameObject.SetActive(false);
            }
            // 999 stands for "none shown" and is never a valid slot.
            NowShowPanelType = 999;
        }
        private void ShowPanelByType(int type)
        {
            for (int i = 0; i < BaseMono.ExtralDatas.Length; i++)
            {
                BaseMono.ExtralDatas[i].Target.gameObject.SetActive(false);
            }
            // The index is recorded even when it is out of range. Every target is already hidden
            // at this point, so an out-of-range value such as 7 with five slots leaves nothing
            // visible.
            NowShowPanelType = type;
            if (type >=0&& type < BaseMono.ExtralDatas.Length)
            {
                BaseMono.ExtralDatas[type].Target.gameObject.SetActive(true);
                NowShowPanelType = type;
            }
        }
    }
}
