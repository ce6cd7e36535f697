/*
 * Runs the general settings page: three language toggles, a feedback box with a character counter,
 * a submit button and a version label, all bound by slot from the host's ExtralDatas. Choosing a
 * language calls LanguageDataBase.OnLanguageChange and clears the feedback text. OnEnable clears
 * the text and, at the end of the frame, ticks the toggle for the current language without firing
 * listeners. Submitting posts the text with the user id and API credentials as a form, blocks
 * repeats for 3 seconds and keeps the button disabled until the reply arrives.
 */
using System.Collections;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class GeneralSettings : HFGenerateBase
    {
        private Toggle Chinese;
        private Toggle English;
        private Toggle Korean;
        public InputField inputField;
        private Button Sbmit;
        private Text VersionText;
        private Text TextCount;

        /// <summary>
        /// Throttle flag: a submit sets it and IsSubmitDelay clears it 3 seconds later, whenever
        /// the reply comes back.
        /// </summary>
        private bool IsSbmit = false;
        /// <summary>
        /// Slot order: 0–2 are the Chinese, English and Korean toggles, 3 the input, 4 the button,
        /// 5 the version label and 6 the counter.
        /// </summary>
        public override void Init()
        {
            Chinese = BaseMono.ExtralDatas[0].Target.GetComponent<Toggle>();
            English = BaseMono.ExtralDatas[1].Target.GetComponent<Toggle>();
            Korean = BaseMono.ExtralDatas[2].Target.GetComponent<Toggle>();
            inputField = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
            Sbmit = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
            VersionText = BaseMono.ExtralDatas[5].Target.GetComponent<Text>();
            TextCount = BaseMono.ExtralDatas[6].Target.GetComponent<Text>();
        }
        public override void Awake()
        {

        }
        public override void Start()
        {

            // Only the toggle that turns on acts, so the one switched off by the same change does
            // nothing.
            Chinese.onValueChanged.AddListener(ison => { if (ison) { LanguageDataBase.Instance.OnLanguageChange(LanguageType.Chinese); inputField.text = null; } });
            English.onValueChanged.AddListener(ison => { if (ison) { LanguageDataBase.Instance.OnLanguageChange(LanguageType.English); inputField.text = null; } });
            Korean.onValueChanged.AddListener(ison => { if (ison) { LanguageDataBase.Instance.OnLanguageChange(LanguageType.Korean); inputField.text = null; } });
            inputField.onValueChanged.AddListener(msg =>
            {
                // Shows the current length against 150; for example, 'hello' gives '5/150'. This
                // handler only updates the displayed count.
                TextCount.text = msg.Length + "/150";
            });
            Sbmit.onClick.AddListener(SbmitBut);
            // The version label is VRSetVersionController.nowVersion with '.1b' appended.
            VersionText.text = VRSetVersionController.nowVersion + ".1b";
        }
        public override void OnEnable()
        {
            inputField.text = null;
            this.BaseMono.StartCoroutine(SetToggle());
        }
        /// <summary>
        /// Waits for the end of the frame before touching the toggles. SetIsOnWithoutNotify then
        /// updates them without calling OnLanguageChange again. A language type outside the three
        /// cases leaves every toggle as it is.
        /// </summary>
        IEnumerator SetToggle()
        {
            yield return new WaitForEndOfFrame();
            if (English != null && Chinese != null&& Korean != null)
            {
                switch (mStaticThings.I.NowLanguageType)
                {
                    case LanguageType.English:
                        English.SetIsOnWithoutNotify(true);
                        break;
                    case LanguageType.Chinese:
                        Chinese.SetIsOnWithoutNotify(true);
                        break;
                    case LanguageType.Korean:
                        Korean.SetIsOnWithoutNotify(true);
                        break;
                }
            }
        }
        /// <summary>
        /// Empty text, by ExtralUtils.IsNullOrEmpty, only shows a message. Otherwise a progress
        /// message shows, the button is disabled, the 3-second throttle starts, and the form goes
        /// to the feedback endpoint built on userversion.
        /// </summary>
        private void SbmitBut()
        {
            if (!IsSbmit)
            {
                if (ExtralUtils.IsNullOrEmpty(inputField.text))
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_17"), InfoColor.red, 5);
                    return;
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_20"), InfoColor.white, 2);
                    Sbmit.interactable = false;
                    IsSbmit = true;
                    this.BaseMono.StartCoroutine(IsSubmitDelay());
                    string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/feedback";
                    WWWForm form = new WWWForm();
                    form.AddField("user_id", mStaticThings.I.mAvatarID);
                    form.AddField("content", inputField.text);
                    form.AddField("apitoken", mStaticThings.apitoken);
                    form.AddField("apikey", mStaticThings.apikey);
                    // The reply counts as success only with no error and non-empty text; an error
                    // or an empty reply shows the same failure message. The button is re-enabled
                    // in every case.
                    MELTAVIA.Net.WebRequest.Post(url, form, (msg) => {
                        if (msg.Error == null && !ExtralUtils.IsNullOrEmpty(msg.txt))
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_14"), InfoColor.white, 2);
                        }
                        else if (msg.Error != null)
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_15"), InfoColor.red, 5);
                        }
                        if (msg.Error == null && ExtralUtils.IsNullOrEmpty(msg.txt))
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_15"), InfoColor.red, 5);
                        }
                        Sbmit.interactable = true;
                    }, null);
                }
            }
            else
            {
                // Reached by a click within 3 seconds of a submit.
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_16"), InfoColor.red, 5);
            }
        }
        IEnumerator IsSubmitDelay()
        {
            yield return new WaitForSeconds(3);
            IsSbmit = false;
        }
    }
}
