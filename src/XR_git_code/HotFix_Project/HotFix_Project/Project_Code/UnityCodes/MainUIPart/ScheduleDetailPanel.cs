/*
 * Fills a schedule detail view from scheduleItemInfo. The title, start and end times and intro go
 * to text slots 0 to 3, and an optional cover image is downloaded into slot 4. While the panel is
 * enabled it switches off the ScrollRect in slot 5 and that object's GeneralScriptBehaviour, and
 * it turns both back on when disabled. Callers set scheduleItemInfo first and then call
 * ShowDetail.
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
    class ScheduleDetailPanel : HFGenerateBase
    {
        #region 反射生成
        #endregion
        public ScheduleItemInfo scheduleItemInfo;
        public ScrollRect scheduleItemScroolRect ;
        public override void Awake()
        {
            scheduleItemScroolRect = BaseMono.ExtralDatas[5].Target.GetComponent<ScrollRect>();
        }
        public override void OnEnable()
        {
            // Scrolling in slot 5 stays frozen while the detail is shown, and the cover stays
            // hidden until a download succeeds.
            scheduleItemScroolRect.enabled = false;
            scheduleItemScroolRect.transform.GetComponent<GeneralScriptBehaviour>().enabled = false;
            BaseMono.ExtralDatas[4].Target.gameObject.SetActive(false);
            base.OnEnable();
        }

        public void ShowDetail()
        {
            // With no info set, the panel keeps whatever it showed before.
            if (scheduleItemInfo != null)
            {
                BaseMono.ExtralDatas[0].Target.GetComponent<Text>().text = scheduleItemInfo.scheduleTitle;
                BaseMono.ExtralDatas[1].Target.GetComponent<Text>().text = scheduleItemInfo.startTime;
                BaseMono.ExtralDatas[2].Target.GetComponent<Text>().text = scheduleItemInfo.endTime;
                BaseMono.ExtralDatas[3].Target.GetComponent<Text>().text = scheduleItemInfo.scheduleIntro;
                if (! ExtralUtils.IsNullOrEmpty(scheduleItemInfo.cover))
                {
                    WebRequest.GetImg(scheduleItemInfo.cover, delegate (WebResponse res2) {
                        if (res2.Error == null)
                        {
                            RawImage rawImageDem = BaseMono.ExtralDatas[4].Target.GetComponent<RawImage>();
                            if (res2.img == null)
                            {
                                rawImageDem.gameObject.SetActive(false);
                                return;
                            }
                            // The texture currently shown is destroyed before the new one is
                            // assigned, so covers from earlier details are released.
                            Object.Destroy(rawImageDem.texture);
                            rawImageDem.texture = res2.img;
                            // The cover is fixed at 770 units wide with its height keeping the
                            // image's aspect, so a 1000x500 image gets 770 / 1000 * 500 = 385.
                            rawImageDem.gameObject.SetActive(true);
                            (rawImageDem.transform as RectTransform).sizeDelta = new Vector2(770f, 770f / res2.img.width * res2.img.height);
                        }
                        else
                        {
                            BaseMono.ExtralDatas[4].Target.gameObject.SetActive(false);
                        }
                    });
                    // Logs the cover URL as soon as the request is started, before the callback
                    // has run.
                    Debug.Log("图片地址" + scheduleItemInfo.cover);
                }
                else
                {
                    // Without a cover URL the image slot stays hidden.
                    BaseMono.ExtralDatas[4].Target.gameObject.SetActive(false);
                }
                
            }

        }

        public override void OnDisable()
        {
            // Restores the scrolling that OnEnable froze.
            scheduleItemScroolRect.transform.GetComponent<GeneralScriptBehaviour>().enabled = true;
            scheduleItemScroolRect.enabled = true;
            base.OnDisable();
        }
    }
}
