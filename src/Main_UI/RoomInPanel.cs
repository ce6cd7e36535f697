/*
 * Runs the in-room HUD bar. Init reads its buttons and panels from ExtralDatas, and Start wires
 * the setting button, which toggles the lower panel while hiding or restoring the mic root and FPS
 * tool. Start also adds message listeners that show the mic root and the movement buttons. The FPS
 * tool follows the component's own enable state, and the menu and control-panel buttons reach
 * GUIManager through numbered messages.
 */
using DG.Tweening;
using FrameWork;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using Main_UI;
namespace Main_UI
{
    public class RoomInPanel : HFGenerateBaseMsg
    {
        public UnityEngine.UI.Button RoomInMenuBtn;
        public UnityEngine.UI.Button ControlPanelBtn;
        public UnityEngine.UI.Button SettingButton;
        public UnityEngine.GameObject UnderPanel;
        public Transform Microot;
        public UnityEngine.GameObject FPSTool;
        public UnityEngine.GameObject BtnJump;
        public UnityEngine.GameObject BtnThirdPersion;
        public UnityEngine.GameObject BtnRun;
        public override void Init()
        {
            RoomInMenuBtn = BaseMono.ExtralDatas[0].Target.GetComponent<UnityEngine.UI.Button>();
            ControlPanelBtn = BaseMono.ExtralDatas[1].Target.GetComponent<UnityEngine.UI.Button>();
            SettingButton = BaseMono.ExtralDatas[2].Target.GetComponent<UnityEngine.UI.Button>();
            UnderPanel = BaseMono.ExtralDatas[3].Target.gameObject;
            Microot = BaseMono.ExtralDatas[4].Target;
            FPSTool = BaseMono.ExtralDatas[5].Target.gameObject;
            // The jump, third-person and run buttons come from the Info list of slot 5, the same
            // entry that supplies FPSTool.
            BtnJump = BaseMono.ExtralDatas[5].Info[0].Target.gameObject;
            BtnThirdPersion = BaseMono.ExtralDatas[5].Info[1].Target.gameObject;
            BtnRun = BaseMono.ExtralDatas[5].Info[2].Target.gameObject;
        }

        public override void Awake()
        {

        }

        public override void OnEnable()
        {
            FPSTool.SetActive(true);
        }

        public override void OnDisable()
        {
            FPSTool.SetActive(false);
        }

        public override void Start()
        {
            RoomInMenuBtn.onClick.AddListener(OnClickRoomInMenuBtn);
            ControlPanelBtn.onClick.AddListener(OnClickControlPanelBtn);
            SettingButton.onClick.AddListener(() =>
            {
                Vector3 endValue;
                // UnderPanel's state is read before it is flipped, so the mic root and FPS tool
                // take its old value: closing an open panel shows them, and opening it hides them.
                if (UnderPanel.activeSelf)
                {
                    //设置收起
                    MessageDispatcher.SendMessage("", "SettingButtonClick", false, 0f);
                    endValue = new Vector3(0, 0, 360f);
                }
                else
                {
                    //设置打开
                    MessageDispatcher.SendMessage("", "SettingButtonClick", true, 0f);
                    endValue = new Vector3(0, 0, -360f);
                }
                Microot.gameObject.SetActive(UnderPanel.activeSelf);

                FPSTool.SetActive(UnderPanel.activeSelf);
                UnderPanel.SetActive(!UnderPanel.activeSelf);
                // LocalAxisAdd turns the button a full 360 degrees over one second with an
                // ease-out, so it ends at its start angle. The sign sets which way it spins:
                // positive when closing, negative when opening.
                SettingButton.transform.DOLocalRotate(endValue, 1, RotateMode.LocalAxisAdd).SetEase(DG.Tweening.Ease.OutCubic);
            });


            MessageDispatcher.AddListener(VrDispMessageType.ENENTERROOM.ToString(), (IMessage msg) =>
            {
                Microot.gameObject.SetActive(true);
                FPSTool.SetActive(true);
            });


            MessageDispatcher.AddListener("ShowMicRoot", (IMessage msg) =>
            {

                // Data must be a bool, otherwise the cast throws.
                Microot.gameObject.SetActive((bool)msg.Data);
            });
            MessageDispatcher.AddListener("ShowThirdPersonJumpBtn", (IMessage msg) =>
            {
                // One bool shows or hides all three movement buttons together.
                BtnJump.SetActive((bool)msg.Data);
                BtnThirdPersion.SetActive((bool)msg.Data);
                BtnRun.SetActive((bool)msg.Data);
            });
        }
        void OnClickRoomInMenuBtn()
        {
            // Sends 104 with the inverse of the under-menu panel's state: false while it is
            // active, true while it is not.
            if (GUIManager.Instance.UnderMenuPanel.gameObject.activeSelf)
            {
                OneParamMsg.AutoAllocate(104, false);
            }
            else
            {
                OneParamMsg.AutoAllocate(104, true);
            }

        }

        void OnClickControlPanelBtn()
        {
            // Places the control panel at a fixed local position before sending message 602.
            GUIManager.Instance.ControlPanel.gameObject.transform.localPosition = new Vector3(1409, -114, 0);
            SingleMsg.AutoAllocate(602);
        }

    }
}
