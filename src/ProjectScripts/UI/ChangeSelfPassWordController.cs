/*
 * Drives a form for changing the user's own password: three input fields, three show/hide toggles
 * and a submit button, all fetched by slot from the host's ExtralDatas. Each toggle switches its
 * field between Password and Standard content type and hides its own graphic while on, and
 * OnEnable empties the fields and re-applies that state. A submit passes two gates, the changing
 * flag held while a request is running and the cansetpass cooldown. DoChangePassword then
 * validates the text and starts IE_ChangeUserPass on the host, which sends MD5 hashes of both
 * passwords in a GET query and reports the JSON "info" result.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Main_UI
{
    public class ChangeSelfPassWordController : HFGenerateBase
    {
        public InputField oldpassTxt;
        public InputField newpassTxt1;
        public InputField newpassTxt2;
        public Toggle oldpassShowPassWord;
        public Toggle newpassShowPassWord1;
        public Toggle newpassShowPassWord2;
        public Button Submit;
        public GameObject passPanel;
        /// <summary>
        /// True from the start of IE_ChangeUserPass until it ends on any of its three exit paths;
        /// ChangePassWord turns new submissions away meanwhile.
        /// </summary>
        bool changing = false;
        /// <summary>
        /// Cooldown gate: DoChangePassword clears it just before starting a request, and the timer
        /// callback registered there sets it back to true after 6000 units of the timer manager.
        /// </summary>
        private bool cansetpass = true;
        /// <summary>
        /// Binds widgets by slot: 0–2 are the old and two new password fields, 3 is the submit
        /// button, and 4–6 are the toggles in the same order as the fields. Start and OnEnable
        /// dereference all of these, so the host's slot order must match.
        /// </summary>
        public override void Init()
        {
            oldpassTxt = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            newpassTxt1 = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            newpassTxt2 = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();
            Submit = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            oldpassShowPassWord = BaseMono.ExtralDatas[4].Target.GetComponent<Toggle>();
            newpassShowPassWord1 = BaseMono.ExtralDatas[5].Target.GetComponent<Toggle>();
            newpassShowPassWord2= BaseMono.ExtralDatas[6].Target.GetComponent<Toggle>();
        }
        public override void Start()
        {
            Submit.onClick.AddListener(ChangePassWord);
            // Toggle on means masked: the field becomes Password and the toggle's graphic image is
            // hidden, while off shows plain text and the image. ForceLabelUpdate redraws the label
            // so the new content type shows at once rather than on the next edit.
            oldpassShowPassWord.onValueChanged.AddListener((ison) =>
            {
                oldpassShowPassWord.targetGraphic.GetComponent<Image>().enabled = !oldpassShowPassWord.isOn;
                if (ison)
                {
                    oldpassTxt.contentType = InputField.ContentType.Password;
                    oldpassTxt.ForceLabelUpdate();
                }
                else
                {
                    oldpassTxt.contentType = InputField.ContentType.Standard;
                    oldpassTxt.ForceLabelUpdate();
                }
            });
            // Same behaviour as the old-password toggle, applied to the first new-password field.
            newpassShowPassWord1.onValueChanged.AddListener((ison) =>
            {
                newpassShowPassWord1.targetGraphic.GetComponent<Image>().enabled=!newpassShowPassWord1.isOn;
                if (ison)
                {
                    newpassTxt1.contentType = InputField.ContentType.Password;
                }
                else
                {
                    newpassTxt1.contentType = InputField.ContentType.Standard;
                }
                newpassTxt1.ForceLabelUpdate();
            }); 
            newpassShowPassWord2.onValueChanged.AddListener((ison) =>
            {
                newpassShowPassWord2.targetGraphic.GetComponent<Image>().enabled=!newpassShowPassWord2.isOn;
                if (ison)
                {
                    newpassTxt2.contentType= InputField.ContentType.Password;
                }
                else
                {
                    newpassTxt2.contentType = InputField.ContentType.Standard;
                }
                newpassTxt2.ForceLabelUpdate();
            });
            base.Start();
        }
        /// <summary>
        /// Each time the panel is shown the fields are emptied and every field's masking is
        /// re-synced to its toggle's current isOn, without waiting for a value-change event.
        /// </summary>
        public override void OnEnable()
        {
            Refresh();
            ChangeInputField(oldpassShowPassWord,oldpassTxt);
            ChangeInputField(newpassShowPassWord1,newpassTxt1);
            ChangeInputField(newpassShowPassWord2,newpassTxt2);
        }
        /// <summary>
        /// Shared form of the listeners' logic, driven by the toggle's current isOn rather than by
        /// an event argument.
        /// </summary>
        public void ChangeInputField(Toggle toggle,InputField inputField)
        {
            toggle.targetGraphic.GetComponent<Image>().enabled = !toggle.isOn;
            if (toggle.isOn)
            {
                inputField.contentType = InputField.ContentType.Password;
            }
            else
            {
                inputField.contentType = InputField.ContentType.Standard;
            }
            inputField.ForceLabelUpdate();
        }
        /// <summary>
        /// Entry point for the submit button. The in-flight check runs first, so the busy message
        /// shows while a request is pending even if the cooldown has expired. When idle, a cleared
        /// cansetpass shows the cooldown message instead of submitting.
        /// </summary>
        public void ChangePassWord()
        {
            if(changing)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_0"), InfoColor.black, 4);
                return;
            }
            if (cansetpass)
            {
                DoChangePassword();
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_1"), InfoColor.black, 4);
            }
        }
        /// <summary>
        /// Empties all three fields, with the same effect as the private Refresh used by OnEnable,
        /// but callable from outside.
        /// </summary>
        public void ResetPassword()
        {
            oldpassTxt.text = "";
            newpassTxt1.text = "";
            newpassTxt2.text = "";
        }
        /// <summary>
        /// Restores cansetpass after 6 seconds of scaled game time.
        /// </summary>
        IEnumerator SettingchangeTrue()
        {
            yield return new WaitForSeconds(6.0f);
            cansetpass = true;
        }
        /// <summary>
        /// These setters fill the fields directly; validation happens only on submit.
        /// </summary>
        public void setoldtxt(string txt)
        {
            oldpassTxt.text = txt;
        }
        public void setnew1txt(string txt)
        {
            newpassTxt1.text = txt;
        }
        public void setnew2txt(string txt)
        {
            newpassTxt2.text = txt;
        }
        void Refresh()
        {
            oldpassTxt.text = "";
            newpassTxt1.text = "";
            newpassTxt2.text = "";
        }
        /// <summary>
        /// Checks run in this order and stop at the first failure: old password empty, the two new
        /// entries differ, then, only for a non-empty new entry, length under 6 and any space
        /// character. Example: new 'abc12' twice passes the match check but fails the length check;
        /// 'abc 123' twice fails the space check. Two empty new entries match, skip the inner block
        /// and reach the final message.
        /// </summary>
        void DoChangePassword()
        {
            if (oldpassTxt.text == "")
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_2"), InfoColor.black, 4);
                return;
            }
            if (newpassTxt1.text != newpassTxt2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_3"), InfoColor.black, 4);
                return;
            }
            if (newpassTxt1.text != "")
            {
                if (newpassTxt1.text.Length < 6)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_14"), InfoColor.black, 4);
                    return;
                }
                if (newpassTxt1.text.Contains(" "))
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_15"), InfoColor.black, 4);
                    return;
                }
                // The cooldown starts before the coroutine does, so a second click within the
                // delay is refused even if the first request has already finished.
                cansetpass = false;
                GameManager.Instance.timerManager.doOnce(6000, () => { cansetpass = true; });
                // The coroutine runs on BaseMono, the host component; the raw texts are passed in
                // and hashed inside.
                this.BaseMono.StartCoroutine(IE_ChangeUserPass(oldpassTxt.text,newpassTxt1.text));
                return;
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_4"), InfoColor.black, 4);

        }

        /// <summary>
        /// Builds the query from userid, the MD5 of the old and new passwords, the login
        /// controller's nowsingle value and the group id, then appends the token suffix. On a
        /// transport error it logs a warning, disposes the request, clears changing and exits.
        /// </summary>
        IEnumerator IE_ChangeUserPass(string oldpass,string newpass)
        {
            changing = true;
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/userchange?userid=" + mStaticThings.I.mAvatarID + "&oldpass=" + VRUtils.GetMD5(oldpass) +
            "&newpass=" + VRUtils.GetMD5(newpass) + "&single=" + GameManager.Instance.userLoginController.nowsingle + "&groupid=" + mStaticThings.I.now_groupid;
            url += mStaticThings.urltokenfix;
            var request = UnityWebRequest.Get(url);//请求的地址
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Debug.LogWarning("Change PassWord Error");
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_8"), InfoColor.red, 5);
                request.Dispose();
                changing = false;
                yield break;
            }
            // The response is parsed as JSON and its "info" value, read through CheckJsonData, is
            // compared with the literal "sucess". On a match a SetOpenRePanel message is
            // dispatched through SingleMsg; any other value shows the failure message.
            if (mStaticDataFunc.CheckJsonData(LitJson.JsonMapper.ToObject(request.downloadHandler.text)["info"]) == "sucess")
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_9"), InfoColor.white, 2);
                changing = false;
                FrameWork.SingleMsg.AutoAllocate(SingleMsgCode.SetOpenRePanel);
            }
            else
            {
                changing = false;
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_10"), InfoColor.red, 5);
            }
        }


        /// <summary>
        /// Same request as IE_ChangeUserPass, but oldpass and newpass go into the query as given,
        /// without MD5, and changing is not set at the start, though every exit path clears it.
        /// </summary>
        IEnumerator IE_ChangeBackUserPass(string oldpass, string newpass)
        {
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/userchange?userid=" + mStaticThings.I.mAvatarID + "&oldpass=" + oldpass +
            "&newpass=" + newpass + "&single=" + GameManager.Instance.userLoginController.nowsingle + "&groupid=" + mStaticThings.I.now_groupid;
            url += mStaticThings.urltokenfix;
            var request = UnityWebRequest.Get(url);//请求的地址
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Debug.LogWarning("Change PassWord Error");
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_11"), InfoColor.red, 5);
                request.Dispose();
                changing = false;
                yield break;
            }

            // Success and failure here both show info-coloured messages, and neither ends the
            // coroutine early.
            if (mStaticDataFunc.CheckJsonData(LitJson.JsonMapper.ToObject(request.downloadHandler.text)["info"]) == "sucess")
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_12"), InfoColor.black, 3);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController","ChangeSelfPassWordController_13"), InfoColor.black, 3);
            }
            changing = false;
        }
    }
}
