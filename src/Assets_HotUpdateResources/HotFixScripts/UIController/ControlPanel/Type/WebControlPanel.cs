/*
 * Connects the web control panel's seven buttons to navigation and scrolling calls on
 * GameManager.Instance.VRWebCanvas. The buttons are taken from this panel's extra-data slots in
 * Start, and the other lifecycle overrides do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    public class WebControlPanel : HFGenerateBaseMsg
    {
        Button Bt_Back, Bt_Forword, Bt_Refresh, Bt_Up, Bt_Down, Bt_Left, Bt_Right;
        public override void Init()
        {
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
            // Slot order matters: 0 is back, 1 forward, 2 refresh, and 3 to 6 are up, down, left
            // and right.
            Bt_Back = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            Bt_Forword = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();  
            Bt_Refresh = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();  
            Bt_Up = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();  
            Bt_Down = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();  
            Bt_Left = BaseMono.ExtralDatas[5].Target.GetComponent<Button>();  
            Bt_Right = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();

            Bt_Back.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.GoBack(); });
            Bt_Forword.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.GoForward(); });
            Bt_Refresh.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.Refresh(); });
            // Up and left pass -800, and down and right pass +800. The sign sets the direction,
            // and both axes use the same step.
            Bt_Up.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.ScrollUpdown(-800); });
            Bt_Down.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.ScrollUpdown(800); });
            Bt_Left.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.ScrollLeftright(-800); });
            Bt_Right.onClick.AddListener(() => { GameManager.Instance.VRWebCanvas.ScrollLeftright(800); });
        }

        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
        }

        public override void Update()
        {
        }

        public override void HandleMsg(int msgId, object data)
        {
        }
    }
}
