/*
 * One row of a schedule list, showing the start time and title of its scheduleItemInfo. Clicking
 * its button (slot 2) opens the detail panel in slot 3 with the same info. scheduleItemInfo has to
 * be set before the row is enabled, because the texts are filled only in OnEnable. Disabling the
 * row also hides its detail panel.
 */
using MELTAVIA;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Main_UI;
using Object = UnityEngine.Object;
using Process = System.Diagnostics.Process;
using Debug = UnityEngine.Debug;

namespace Main_UI
{
    class ScheduleItem : HFGenerateBase
    {
        #region 反射生成
        #endregion
        public ScheduleItemInfo scheduleItemInfo;
        public GameObject scheduleDetail;
        public override void Init()
        {
        }
        public override void Awake()
        {
        }

        // Use this for initialization
        public override void Start()
        {
            BaseMono.ExtralDatas[2].Target.GetComponent<Button>().onClick.AddListener(ShowSchedule);
            // The detail panel is cached here and is null before Start, which is why OnDisable
            // checks it.
            scheduleDetail = BaseMono.ExtralDatas[3].Target.gameObject;
        }

        // Update is called once per frame
        public override void Update()
        {

        }
        public override void OnEnable()
        {
            // Without info, the text slots keep their previous contents.
            if (scheduleItemInfo != null)
            {
                BaseMono.ExtralDatas[0].Target.GetComponent<Text>().text = scheduleItemInfo.startTime;
                BaseMono.ExtralDatas[1].Target.GetComponent<Text>().text = scheduleItemInfo.scheduleTitle;
            }

        }

        public override void OnDisable()
        {
            if (scheduleDetail != null)
            {
                scheduleDetail.gameObject.SetActive(false);
            }
        }
        public override void OnDestroy()
        {
           
        }

        #region 抽离函数

        public void ShowSchedule()
        {
            // The panel is activated before it gets its info, so its OnEnable reset (freezing the
            // scroll, hiding the cover) runs first and ShowDetail then fills it.
            scheduleDetail.gameObject.SetActive(true);
            ILGameObjectTool.GetILComponent<ScheduleDetailPanel>(scheduleDetail).scheduleItemInfo = scheduleItemInfo;
            ILGameObjectTool.GetILComponent<ScheduleDetailPanel>(scheduleDetail).ShowDetail();
        }
        #endregion
    }
}
