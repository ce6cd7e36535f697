/*
 * Drives a settings panel of seven buttons taken from the extra data in a fixed order. Init binds
 * the buttons, and Awake, which needs them bound, wires their clicks: the first four highlight
 * themselves, the control button posts a ShowHandleState message, and the two name-panel buttons
 * broadcast UpdateAvatarNamePanel with true or false. While enabled, the panel registers its
 * MsgEnum_SettingPanel messages and hides the resource buttons for guest logins. It also listens
 * for the name-panel message to swap which of its two buttons is visible, and resets highlights on
 * UpdateDesktop.
 */
using System;
using FrameWork;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;

namespace Main_UI
{
/// <summary>
/// 设置面板
/// </summary>
public class SettingsPanel : HFGenerateBaseMsg
{
    /// <summary>
    /// 基本设置按钮
    /// </summary>
    public Button SettingBtn;
    /// <summary>
    /// 桌面设置按钮
    /// </summary>
    public Button ScreenBtn;
    /// <summary>
    /// 我的资源按钮
    /// </summary>
    public Button MyAssetBtn;
    /// <summary>
    /// 公共资源按钮
    /// </summary>
    public Button PublicAssetBtn;
    /// <summary>
    /// 操作说明按钮
    /// </summary>
    public Button ControlBtn;

    public Button ShowNamePanel;
    public Button HideNamePanel;

    /// <summary>
    /// ExtralDatas indices 0 to 6 must hold these buttons in this order; OnClickBtnColorChange
    /// relies on indices 0 to 3 matching the four tab buttons.
    /// </summary>
    public override void Init()
    {
       SettingBtn = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
       ScreenBtn = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
       MyAssetBtn = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
       PublicAssetBtn = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
       ControlBtn = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
       ShowNamePanel = BaseMono.ExtralDatas[5].Target.GetComponent<Button>();
       HideNamePanel = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
    }

    public override void Awake()
    {
        // Each index passed here is the button's own extra-data slot, so a click highlights the
        // button that was clicked.
        SettingBtn.onClick.AddListener(()=>OnClickBtnColorChange(0));
        ScreenBtn.onClick.AddListener(() => OnClickBtnColorChange(1));
        MyAssetBtn.onClick.AddListener(() => OnClickBtnColorChange(2));
        PublicAssetBtn.onClick.AddListener(() => OnClickBtnColorChange(3));
        
        ControlBtn.gameObject.SetActive(true);
        ControlBtn.onClick.AddListener(() => SingleMsg.AutoAllocate((int)MsgEnum_SettingPanel.ShowHandleState));

        // The panel hears its own broadcast through OnShowNamePanel, so these two buttons act as
        // one toggle.
        ShowNamePanel.onClick.AddListener(delegate
        {
            MessageDispatcher.SendMessage(this, VrDispMessageType.UpdateAvatarNamePanel.ToString(), true, 0);
        });

        HideNamePanel.onClick.AddListener(delegate
        {
            MessageDispatcher.SendMessage(this, VrDispMessageType.UpdateAvatarNamePanel.ToString(), false, 0);
        });
    }
    /// <summary>
    /// 重置按钮颜色
    /// </summary>
    public void ReSetButtonState()
    {
        // Only Text children of interactable button targets turn white; images keep their current
        // color, unlike the reset pass in OnClickBtnColorChange.
        foreach (ExtralData btn in BaseMono.ExtralDatas)
        {
            if (btn.Target!=null && btn.Target.GetComponent<Button>().interactable)
            {
                for (int i = 0; i < btn.Target.childCount; i++)
                {
                    Text txt = btn.Target.GetChild(i).GetComponent<Text>();
                    if (txt != null)
                    {
                        txt.color = Color.white;
                    }
                }
            }
        }
    }
    /// <summary>
    /// 按钮颜色改变
    /// </summary>
    /// <param name="index"></param>
    public void OnClickBtnColorChange(int index)
    {
        foreach (ExtralData btn in BaseMono.ExtralDatas)
        {
            if (btn.Target != null && btn.Target.GetComponent<Button>().interactable)
            {
                for (int i = 0; i < btn.Target.childCount; i++)
                {
                    Transform btnInfo = btn.Target.GetChild(i);
                    Text txt;
                    Image img;
                    // Only the first two children count: child 0 is treated as the label Text and
                    // child 1 as the icon Image, and any further children are left alone.
                    switch (i)
                    {
                        case 0:
                            txt = btnInfo.GetComponent<Text>();
                            if (txt != null)
                            {
                                txt.color = Color.white;
                            }
                            break;
                        case 1:
                            img = btnInfo.GetComponent<Image>();
                            if (img != null)
                            {
                                img.color = Color.white;
                            }
                            break;
                    }
                }
            }
        }
        // The chosen slot is then tinted with DefaultImageColor, and an index past the array is
        // ignored, which leaves every button white. For example, clicking the third button passes
        // 2 and tints only slot 2's label and icon.
        if (index < BaseMono.ExtralDatas.Length && BaseMono.ExtralDatas[index] != null)
        {
            ExtralData btn = BaseMono.ExtralDatas[index];
            for (int i = 0; i < btn.Target.childCount; i++)
            {
                Transform btnInfo = btn.Target.GetChild(i);
                Text txt;
                Image img;
                switch (i)
                {
                    case 0:
                        txt = btnInfo.GetComponent<Text>();
                        if (txt != null)
                        {
                            txt.color = mStaticData.DefaultImageColor;
                        }
                        break;
                    case 1:
                        img = btnInfo.GetComponent<Image>();
                        if (img != null)
                        {
                            img.color = mStaticData.DefaultImageColor;
                        }
                        break;
                }
            }
        }
    }

    public override void Start()
    {
    }

    /// <summary>
    /// Registers every MsgEnum_SettingPanel value with the BaseMono, which must be a MsgHandler. It
    /// then shows the MyAsset and PublicAsset buttons only when the logged-in number lacks the
    /// "guestusr_" marker.
    /// </summary>
    public override void OnEnable()
    {
        ((MsgHandler)BaseMono).InitMsg(Hotfix.Tools.EnumToList(typeof(MsgEnum_SettingPanel)));
        ChangeKodBtnState(!GameManager.Instance.userLoginController.now_phone.Contains("guestusr_"));

        MessageDispatcher.AddListener(VrDispMessageType.UpdateDesktop.ToString(), OnLeaveChannel);
        MessageDispatcher.AddListener(VrDispMessageType.UpdateAvatarNamePanel.ToString(), OnShowNamePanel);
    }

    private void OnShowNamePanel(IMessage msg)
    {
        // The data must be a bool; true means the name panel is shown, so the hide button appears
        // and the show button is hidden.
        var active = (bool) msg.Data;
        ShowNamePanel.gameObject.SetActive(!active);
        HideNamePanel.gameObject.SetActive(active);
    }

    public override void OnDisable()
    {
        // Listener removal mirrors OnEnable, so handlers are not stacked across enable cycles.
        MessageDispatcher.RemoveListener(VrDispMessageType.UpdateDesktop.ToString(), OnLeaveChannel);
        MessageDispatcher.RemoveListener(VrDispMessageType.UpdateAvatarNamePanel.ToString(), OnShowNamePanel);
    }

    void OnLeaveChannel(IMessage Msg)
    {
        ReSetButtonState();
    }

    public override void Update()
    {
    }

    public override void HandleMsg(int msgId, System.Object data)
    {
        // Both cases expect a OneParamMsg carrying a bool in data1, which sets the target button's
        // visibility.
        switch (msgId)
        {
            case (int)MsgEnum_SettingPanel.ShowControlBtn:
                OneParamMsg btnStateInfo = data as OneParamMsg;
                SetControlBtnState((bool)btnStateInfo.data1);
                break;
            case (int)MsgEnum_SettingPanel.ShowKodBtn:
                OneParamMsg mineBtnStateInfo = data as OneParamMsg;
                if (mineBtnStateInfo != null)
                {
                    ChangeKodBtnState((bool)mineBtnStateInfo.data1);
                }
                break;

        }
    }
    /// <summary>
    /// 改变Kod按钮状态
    /// </summary>
    /// <param name="bShow"></param>
    public void ChangeKodBtnState(bool bShow)
    {
        // The two resource buttons always share one visibility.
        MyAssetBtn.gameObject.SetActive(bShow);
        PublicAssetBtn.gameObject.SetActive(bShow);
    }

    /// <summary>
    /// 设置操作说明状态
    /// </summary>
    /// <param name="state"></param>
    void SetControlBtnState(bool state)
    {
        ControlBtn.gameObject.SetActive(state);
    }
}
}
