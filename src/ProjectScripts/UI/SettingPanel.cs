/*
 * Hosts the settings screen as four tabs: each toggle shows its sub-panel while on and restyles
 * its own label through ToggleStateChange. Initialize opens the screen; it records whether the
 * space info panel called it, prepares the info panel and turns on the info tab. The back button
 * hides the screen and then either returns to the space info panel or sends an OpenPanel message
 * carrying mStaticData.groupData.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    public class SettingPanel : HFGenerateBase
    {
        public ChannelPanel getRoomSelectController;

        public Button Back;
        public Toggle MyinfoT;
        public Toggle PassSettingT;
        public Toggle GeneralSettingT;
        public Toggle RemoveAccountT;

        public GameObject MyinfoPanel;
        public GameObject PassSettingPanel;
        public GameObject GeneralSettingPanel;
        public GameObject RomoveAccountPanel;
        public GameObject RomoveAccountPanelTip;

        /// <summary>
        /// Set by Initialize and read by the back button to choose the return route; it is cleared
        /// after returning to space info.
        /// </summary>
        public bool IsSpaceInfoOpenPanel;

        /// <summary>
        /// Setting MyinfoT.isOn after activation fires its listener only if the value actually
        /// changes, which shows the info panel with a highlighted label.
        /// </summary>
        public void Initialize(bool IsSpaceInfoOpen)
        {
            IsSpaceInfoOpenPanel = IsSpaceInfoOpen;
            MyinfoPanel.GetILComponent<MyinfomationPanel>().InitConfig();
            BaseMono.gameObject.SetActive(true);
            MyinfoT.isOn = true;
        }
        /// <summary>
        /// Slot order: 0 is the back button, 1–4 the tab toggles, 5–8 their panels in the same
        /// order, and 9 the account-removal tip.
        /// </summary>
        public override void Init()
        {
            Back = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            MyinfoT = BaseMono.ExtralDatas[1].Target.GetComponent<Toggle>();
            PassSettingT = BaseMono.ExtralDatas[2].Target.GetComponent<Toggle>();
            GeneralSettingT = BaseMono.ExtralDatas[3].Target.GetComponent<Toggle>();
            RemoveAccountT = BaseMono.ExtralDatas[4].Target.GetComponent<Toggle>();
            MyinfoPanel = BaseMono.ExtralDatas[5].Target.gameObject;
            PassSettingPanel = BaseMono.ExtralDatas[6].Target.gameObject;
            GeneralSettingPanel = BaseMono.ExtralDatas[7].Target.gameObject;
            RomoveAccountPanel = BaseMono.ExtralDatas[8].Target.gameObject;
            RomoveAccountPanelTip = BaseMono.ExtralDatas[9].Target.gameObject;
        }
        public override void Start()
        {
            Back.onClick.AddListener(() =>
            {
                BaseMono.gameObject.SetActive(false);
                // This route uses getRoomSelectController, which Init does not bind, so it must
                // already be assigned. The group passed is
                // mStaticData.groupData[mStaticData.groupIndex].
                if (IsSpaceInfoOpenPanel)
                {
                    getRoomSelectController.selectMySpace.LoadAvatarConfig();
                    getRoomSelectController.selectMySpace.SetGroup(mStaticData.groupData[mStaticData.groupIndex]);
                    getRoomSelectController.SpaceInfoPanel.gameObject.SetActive(true);
                    IsSpaceInfoOpenPanel = false;
                }
                else
                {
                    FrameWork.OneParamMsg.AutoAllocate(OneMsgCode.OpenPanel, mStaticData.groupData);
                }
            });

            // 监听事件.
            MyinfoT.onValueChanged.AddListener((ISON) =>
            {
                ToggleStateChange(ISON, MyinfoT.transform, MyinfoPanel);
            });
            PassSettingT.onValueChanged.AddListener((ISON) =>
            {
                ToggleStateChange(ISON, PassSettingT.transform, PassSettingPanel);
            });
            GeneralSettingT.onValueChanged.AddListener((ISON) =>
            {
                ToggleStateChange(ISON, GeneralSettingT.transform, GeneralSettingPanel);
            });
            RemoveAccountT.onValueChanged.AddListener((ISON) =>
            {
                ToggleStateChange(ISON, RemoveAccountT.transform, RomoveAccountPanel);
            });

            // Initial state: only the info panel shows. The tip is hidden here, and no other code
            // in this class changes it.
            MyinfoPanel.gameObject.SetActive(true);
            PassSettingPanel.gameObject.SetActive(false);
            GeneralSettingPanel.gameObject.SetActive(false);
            RomoveAccountPanel.gameObject.SetActive(false);
            RomoveAccountPanelTip.gameObject.SetActive(false);
        }

        /// <summary>
        /// 页面状态切换
        /// </summary>
        public void ToggleStateChange(bool ison, Transform Toggle, GameObject Panel)
        {
            // The toggle's child at index 1 must hold a Text. The active tab's label gets
            // DefaultTextColor at 0.6 scale, and an inactive one turns white at 0.5.
            Panel.gameObject.SetActive(ison);
            if (ison)
            {
                Toggle.transform.GetChild(1).GetComponent<Text>().color = mStaticData.DefaultTextColor;
                Toggle.transform.GetChild(1).localScale = new Vector3(0.6f, 0.6f, 0.6f);
            }
            else
            {
                Toggle.transform.GetChild(1).GetComponent<Text>().color = Color.white;
                Toggle.transform.GetChild(1).localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }
        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
