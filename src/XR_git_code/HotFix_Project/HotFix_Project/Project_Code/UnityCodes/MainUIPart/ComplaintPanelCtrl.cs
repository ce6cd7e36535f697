/*
 * Drives a complaint panel where a set of toggles picks one complaint type by child index, and the
 * submit button sends that type to the server's representations/add endpoint. Each time the panel
 * is enabled, the selection is cleared and the representations/checksingle endpoint is queried. If
 * that query reports an existing complaint, isComplaint blocks both recording a new selection and
 * submitting. Init has to run before Start and OnEnable, because both use the controls it fetches
 * from BaseMono.ExtralDatas.
 */
using DG.Tweening;
using LitJson;
using MELTAVIA;
using MELTAVIA.Net;
using System.Collections;
using System.Collections.Generic;
using UMP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Main_UI;
using Object = UnityEngine.Object;
using Process = System.Diagnostics.Process;
using Debug = UnityEngine.Debug;

namespace Main_UI
{
    class ComplaintPanelCtrl : HFGenerateBase
    {
        #region 反射生成
        private Button SubmitBut;
        private Transform ToggleParent;
        private ToggleGroup ComplaintToggleGroup;
        private Button Close;
        public override void Init()
        {
            // Slot 1 supplies both the parent whose children are the complaint toggles and the
            // ToggleGroup that makes them mutually exclusive.
            SubmitBut = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            ToggleParent = BaseMono.ExtralDatas[1].Target.GetComponent<Transform>();
            ComplaintToggleGroup = BaseMono.ExtralDatas[1].Target.GetComponent<ToggleGroup>();
            Close = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
        }
        #endregion
        /// <summary>
        /// Selected complaint type, which is the child index of the chosen toggle; -1 means nothing
        /// is selected and makes Submit show an error instead of sending.
        /// </summary>
        private int ComplaintIndex = -1;
        /// <summary>
        /// Set only when the server's check reports an existing complaint, and cleared again on
        /// each enable.
        /// </summary>
        private bool isComplaint;
        private int index;
        public override void Awake()
        {

        }
        /// <summary>
        /// Runs on every value change of a complaint toggle. The label (child 1) gets the default
        /// text colour when on and white when off. Turning off clears the selection even while
        /// isComplaint is set. Turning on records id only when no complaint exists yet, so after an
        /// earlier complaint ComplaintIndex stays -1.
        /// </summary>
        public void ToggleEvent(bool Ison, Transform Toggle, int id)
        {
            if (Ison)
            {
                Toggle.GetChild(1).GetComponent<Text>().color = mStaticData.DefaultTextColor;
            }
            else
            {
                Toggle.GetChild(1).GetComponent<Text>().color = Color.white;
                ComplaintIndex = -1;
            }
            if (isComplaint)
            {
                return;
            }
            if (Ison)
            {
                ComplaintIndex = id;
            }
        }
        // Use this for initialization
        public override void Start()
        {

            // Each toggle's child index becomes its complaint type id, so the third child sends
            // type 2.
            for (int i = 0; i < ToggleParent.childCount; i++)
            {
                int index = i;
                ToggleParent.GetChild(i).GetComponent<Toggle>().onValueChanged.AddListener(ison => { ToggleEvent(ison, ToggleParent.GetChild(index), index); });//动画变量i传递到函数中后过2针再使用（不是实时的）无法用i值进行判定
            }
            SubmitBut.onClick.AddListener(Submit);
            // Closing clears the selection and every toggle before hiding the panel.
            Close.onClick.AddListener(() =>
            {
                ComplaintIndex = -1;
                ComplaintToggleGroup.SetAllTogglesOff();
                BaseMono.gameObject.SetActive(false);
            });
        }

        // Update is called once per frame
        public override void Update()
        {


        }
        public override void OnEnable()
        {
            ComplaintIndex = -1;
            // Toggles are switched off one by one and then again through the group, so no
            // selection from the previous opening survives.
            for (int i = 0; i < ToggleParent.childCount; i++)
            {
                ToggleParent.GetChild(i).GetComponent<Toggle>().isOn = false;
            }
            isComplaint = false;
            ComplaintToggleGroup.SetAllTogglesOff();
            // The check is sent with ComplaintIndex already reset to -1 as its type. The answer
            // arrives in a callback, so isComplaint stays false until that callback runs.
            WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/representations/checksingle?user_id="
                  + mStaticThings.I.mAvatarID + "&room_id=" + mStaticData.RoomData.vr_rooms_id+ "&type=" + ComplaintIndex+ mStaticThings.urltokenfix,null,delegate (WebResponse msg)
            {
                // A failed check is ignored, leaving isComplaint false so submitting stays
                // possible.
                if (msg.Error != null)
                {
                    return;
                }
                JsonData answer = JsonMapper.ToObject(msg.txt);
                if (answer["data"].Count > 0)//该类举报已被举报
                {
                    // The notice ends with the earlier complaint's create_time, formatted by
                    // TimeStringToFromat.
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_1")
                        + mStaticDataFunc.TimeStringToFromat(answer["data"]["create_time"].ToString()), InfoColor.Yellow, 4f);
                    isComplaint = true;
                }
            });
        }
        public override void OnDisable()
        {
        }
        public override void OnDestroy()
        {
        }
        /// <summary>
        /// Submit handler with three outcomes: an existing complaint hides the panel with a notice,
        /// no selection shows an error, and otherwise the request runs as a coroutine started
        /// through BaseMono.
        /// </summary>
        public void Submit()
        {
            if (isComplaint)
            {
                BaseMono.gameObject.SetActive(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_2"), InfoColor.Yellow, 5f);
                return;
            }
            if (ComplaintIndex >= 0)
            {
                BaseMono.StartCoroutine(SubmitComplaint());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_3"), InfoColor.Red, 5f);
            }
        }
        IEnumerator SubmitComplaint()
        {
            // The type sent is ComplaintIndex as it stands when the coroutine starts, and the
            // token suffix is appended after the query parameters.
            string repurl = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/representations/add?user_id=" +
                  mStaticThings.I.mAvatarID + "&room_id=" + mStaticData.RoomData.vr_rooms_id+ "&type=" + ComplaintIndex;
            repurl = repurl + mStaticThings.urltokenfix;
            using (UnityEngine.Networking.UnityWebRequest repWebRequest = UnityEngine.Networking.UnityWebRequest.Get(repurl))
            {
                yield return repWebRequest.SendWebRequest();
                // A request error shows a failure notice and ends the coroutine, and the panel
                // stays open with its selection.
                if (repWebRequest.error != null)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_4"), InfoColor.Red, 5f);
                    Debug.LogWarning("representations error");
                    yield break;
                }
                else
                {
                    var answer = JsonMapper.ToObject(repWebRequest.downloadHandler.text);
                    // Only an info value equal to the exact string "sucess" counts as accepted;
                    // any other value shows the failure notice and keeps the panel open.
                    string result = mStaticDataFunc.CheckJsonData(answer["info"]);
                    if (result == "sucess")
                    {
                        // On success the same reset as the close button runs, then a confirmation
                        // notice is shown.
                        ComplaintIndex = -1;
                        ComplaintToggleGroup.SetAllTogglesOff();
                        BaseMono.gameObject.SetActive(false);
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_5"));
                    } else
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_6"), InfoColor.Red, 5f);
                }
            }
        }
    }
}
