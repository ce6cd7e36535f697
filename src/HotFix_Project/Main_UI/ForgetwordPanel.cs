/*
 * Drives a password-recovery panel: the user enters a phone number or email, a new password twice,
 * an image captcha and an emailed or texted code, and the server changes the password. Awake binds
 * the widgets by slot index from BaseMono.ExtralDatas. Start creates a random regcode. OnEnable
 * clears the form and fetches a captcha image tied to that regcode. The get-code button checks the
 * form and asks the server to send a code, sending the same regcode and the typed captcha; on
 * success a 30-second countdown blocks repeat requests. The submit button checks the form and
 * posts the code with an MD5 of the password. Each server reply string maps to a coloured,
 * localized message.
 */
using FrameWork;
using LitJson;
using Main_UI;
using MELTAVIA.Net;
using MELTAVIA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace Main_UI
{
    public class ForgetwordPanel : HFGenerateBaseMsg
    {
        public InputField fg_username, fg_password, fg_password2, fg_token,  fg_imgcodeInput;
        public RawImage fg_codimages;
        public Texture2D codimageloading;
        public string regcode;
        public Toggle fg_passwordToggle, fg_password2Toggle;
        public Button getTtoken;
        public Text countDown;
        string imgcode = "";
        /// <summary>
        /// An 11-digit number starting with 1 and then a digit from 3 to 9, e.g. "13812345678";
        /// "12812345678" fails.
        /// </summary>
        static Regex RegPhone = new Regex(@"^1[3456789]\d{9}$");
        static Regex RegEmail = new Regex(@"^[A-Za-z0-9-._+]+@[a-zA-Z0-9-._]+(\.[a-zA-Z0-9-._]+)+$");
        static Regex RegSpace = new Regex(@"^[ ]*$");
        /// <summary>
        /// Cleared for one second after each captcha refresh, so repeated clicks cannot flood the
        /// image endpoint.
        /// </summary>
        bool imgclickble = true;
        /// <summary>
        /// Seconds left before another code can be requested; it is reset to 30 by both Refresh and
        /// sendfgsuccess.
        /// </summary>
        int countDownSeconds = 30;
        GameObject getCountName;
        /// <summary>
        /// True while the resend countdown runs; FgGetTokenClick returns at once while it is set.
        /// </summary>
        bool isCunotDown;
        public override void Init()
        {
           
        }
        public override void Awake()
        {
           
            // Slot order in ExtralDatas is fixed by the prefab: 0 user, 1 and 2 password fields, 3
            // captcha input, 4 code input, 5 captcha image, 6 get-code button, 7 submit, 8 close,
            // 9 and 10 show-password toggles.
            fg_username = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            fg_password = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            fg_password2 = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();
            fg_token = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            fg_imgcodeInput = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
            fg_codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            getTtoken = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            imgcode = fg_imgcodeInput.text;
            BaseMono.ExtralDatas[7].Target.GetComponent<Button>().onClick.AddListener(FgSubmitClick);
            // Slot 5 carries both the RawImage and a Button, so clicking the captcha picture
            // fetches a new one.
            BaseMono.ExtralDatas[5].Target.GetComponent<Button>().onClick.AddListener(ImgCodeClick);
           
            getTtoken.onClick.AddListener(FgGetTokenClick);
            // The get-code button's child 0 is its normal label and child 1 the countdown text;
            // the two are swapped while the countdown runs.
            countDown = getTtoken.transform.GetChild(1).GetComponent<Text>();
            getCountName = getTtoken.transform.GetChild(0).gameObject;
            BaseMono.ExtralDatas[8].Target.GetComponent<Button>().onClick.AddListener(OnClickCloseBtn);
            fg_passwordToggle = BaseMono.ExtralDatas[9].Target.GetComponent<Toggle>();
            fg_password2Toggle = BaseMono.ExtralDatas[10].Target.GetComponent<Toggle>();
        }
        public void OnClickCloseBtn()
        {
            // Closing is done by posting CommonPopWinController_On with true, not by hiding this
            // panel directly.
            OneParamMsg.AutoAllocate((int)VrSendMessageType.CommonPopWinController_On, true);
        }
        public override void Start()
        {
         
          
            // The same 10-character regcode is sent with every captcha fetch and with the code
            // request, so the server can pair the typed captcha with the image it served.
            regcode = VRUtils.GenerateRandomString(10);
            fg_passwordToggle.onValueChanged.AddListener((ison) =>
            {
                // When the toggle is on, the field is masked and the toggle's graphic is hidden;
                // when off, the text shows in plain form and the graphic returns.
                fg_passwordToggle.targetGraphic.GetComponent<Image>().enabled = !ison;
                if (ison)
                {
                    fg_password.contentType = InputField.ContentType.Password;
                }
                else
                {
                    fg_password.contentType = InputField.ContentType.Standard;
                }
                // Needed so the label redraws at once with the new content type and does not wait
                // for the next edit.
                fg_password.ForceLabelUpdate();
            });
            fg_password2Toggle.onValueChanged.AddListener((ison) =>
            {
                fg_password2Toggle.targetGraphic.GetComponent<Image>().enabled = !ison;
                if (ison)
                {
                    fg_password2.contentType = InputField.ContentType.Password;
                }
                else
                {
                    fg_password2.contentType = InputField.ContentType.Standard;
                }
                fg_password2.ForceLabelUpdate();
            });
        }
        public override void OnEnable()
        {
            Refresh();
            // Stopping coroutines ends any countdown left over from the last time the panel was
            // shown; Refresh has already cleared isCunotDown, so a new code can be requested at
            // once.
            BaseMono.StopAllCoroutines();
            countDown.gameObject.SetActive(false);
            getCountName.SetActive(true);
            // The fetch runs after a 0.1-second wait, not directly in OnEnable, so the URL is
            // built a moment later; if Start runs after OnEnable, regcode is in place by then.
            BaseMono.StartCoroutine(IE_UserRegGetImgcode());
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
        public void FgSubmitClick()//修改密码按钮
        {
            // Widgets are looked up again from their slots before the checks run.
            fg_username = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            fg_password = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            fg_password2 = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();
            fg_token = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            fg_imgcodeInput = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
            fg_codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            imgcode = fg_imgcodeInput.text;
            // Whitespace is stripped only for the format check, so "138 1234 5678" passes as a
            // phone number; the raw field text is still what gets sent.
            string  fgusername = Regex.Replace(fg_username.text, @"\s", "");
            // Checks run in a fixed order and only the first failure is shown: passwords match,
            // password has at least 5 characters, captcha has exactly 4, username is a phone or
            // email, code has at least 4.
            if (fg_password.text != fg_password2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_17"), InfoColor.Red, 6.0f);
                return;
            }
            else if (fg_password.text.Length < 5)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_18"), InfoColor.Red, 6.0f);
                return;
            }
            else if (imgcode.Length != 4)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_19"), InfoColor.Red, 6.0f);
                return;
            }
            else if (RegPhone.IsMatch(fgusername) || RegEmail.IsMatch(fgusername))
            {
                if (fg_token.text.Length < 4)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_20"), InfoColor.Red, 6.0f);
                    return;
                }
                else
                {
                    UserRegisterFGCheck(fg_username.text, fg_token.text, "86", fg_password.text);
                }

                return;
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_21"), InfoColor.Red, 6.0f);
                return;
            }
        }
        private void UserRegisterFGCheck(string username, string code, string country, string password)//修改密码
        {
            // When the server URL already carries its own scheme, the shared serverhttp prefix is
            // cleared so it is not added twice; it stays cleared for later requests.
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            // User and code are URL-escaped; the password goes as its MD5 digest, not as plain
            // text.
            WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/userregisterfgcheck?username=" + Uri.EscapeDataString(username) + "&code=" + Uri.EscapeDataString(code) + "&country=" + country + "&password=" + VRUtils.GetMD5(password) + "&appname="+VRSetVersionController.nowAppname + "&device=" + mStaticThings.I.nowdevicename, new Dictionary<string, object>(), (res) =>
            {
                if (res.Error == null)
                {
                    JsonData info = JsonMapper.ToObject(res.txt);
                    // All replies except "codenopass" and unknown ones clear the form; a wrong
                    // code keeps the fields so the user can retype just the code.
                    if (info["info"].ToString() == "overrun")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_50"), InfoColor.Red, 6.0f);
                        ResetFgPanel();
                        return;
                    }
                    else if (info["info"].ToString() == "nopass")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_51"), InfoColor.Orange, 6.0f);
                        ResetFgPanel();
                        return;
                    }
                    else if (info["info"].ToString() == "codenopass")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_52"), InfoColor.Red, 6.0f);
                        return;
                    }
                    else if (info["info"].ToString() == "sucess")
                    {

                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_53"), InfoColor.Green, 6.0f);
                        ResetFgPanel();
                        return;
                    }
                    else if (info["info"].ToString() == "nochange")
                    {

                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_54"), InfoColor.Orange, 6.0f);
                        ResetFgPanel();
                        return;
                    }
                    else
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_55") + info["info"].ToString(), InfoColor.Red, 6.0f);
                        return;
                    }
                }
            }, (res) =>
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_56") + res.Error, InfoColor.Red, 6.0f);
            });
        }
        /// <summary>
        /// Clears fields 0 to 4 (user, both passwords, captcha, code), but keeps the captcha image
        /// and any running countdown.
        /// </summary>
        public void ResetFgPanel()
        {
            BaseMono.ExtralDatas[0].Target.GetComponent<InputField>().text = "";
            BaseMono.ExtralDatas[1].Target.GetComponent<InputField>().text = "";
            BaseMono.ExtralDatas[2].Target.GetComponent<InputField>().text = "";
            BaseMono.ExtralDatas[3].Target.GetComponent<InputField>().text = "";
            BaseMono.ExtralDatas[4].Target.GetComponent<InputField>().text = "";
        }
        public void ImgCodeClick()//注册验证码更换按钮
        {
            fg_imgcodeInput = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
            fg_codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            if (imgclickble)
            {
                // Fetch first, then start the one-second lock; clicks during the lock only show a
                // notice.
                UserRegGetImgcode();
                BaseMono.StartCoroutine(IE_imgclicked());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_22"), InfoColor.White, 3.0f);

            }
        }
        IEnumerator IE_imgclicked()
        {
            imgclickble = false;
            yield return new WaitForSeconds(1.0f);
            imgclickble = true;
        }
        IEnumerator IE_UserRegGetImgcode()
        {
            yield return new WaitForSeconds(0.1f);
            UserRegGetImgcode();
        }
        private void UserRegGetImgcode()//获取用户注册页面验证码
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            // Slot 0 of ExtralDataObjs holds the loading picture shown until the new captcha
            // arrives.
            codimageloading = BaseMono.ExtralDataObjs[0].Target as Texture2D;
            string URL = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/usergetregisterimg?regcode=" + regcode + "&appname=" + VRSetVersionController.nowAppname + "&device=" + mStaticThings.I.nowdevicename;

            fg_codimages.texture = codimageloading;
            // The old answer is wiped at once, so a stale captcha cannot be sent with the new
            // image.
            imgcode = "";
            fg_imgcodeInput.text = "";
            WebRequest.GetImg(URL, (res) =>
            {
                if (res.Error == null)
                {
                    fg_codimages.texture = res.img;
                }
                else
                {

                    // A failed load only logs; the loading picture stays in place and the failure
                    // callback does nothing.
                    Debug.Log("Load file Faild:'" + res.Error);
                }
            }, (res) =>
            {
            });
        }
        public void FgGetTokenClick()//获取修改密码验证码按钮
        {
            // Ignored while the countdown runs, with no message.
            if (isCunotDown)
            {
                return;
            }
            fg_codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            imgcode = fg_imgcodeInput.text;
            string fgusername = fg_username.text;
            // Same check order as FgSubmitClick but with other message keys, no whitespace
            // stripping and no code check, because no code exists yet.
            if (fg_password.text != fg_password2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_13"), InfoColor.Red, 6.0f);
                return;
            }
            else if (fg_password.text.Length < 5)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_14"), InfoColor.Red, 6.0f);
                return;
            }
            else if (imgcode.Length != 4)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_15"), InfoColor.Red, 6.0f);
                return;
            }
            else if (RegPhone.IsMatch(fgusername) || RegEmail.IsMatch(fgusername))
            {
                UserRegisterFG(fgusername, "86");

                return;
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_16"), InfoColor.Red, 6.0f);
                return;
            }
        }
        private void UserRegisterFG(string username, string country)//修改密码
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            // Sends the user, the regcode and the typed captcha, and also the current language,
            // which is passed to the server with the request.
            WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/userregisterfg?username=" + Uri.EscapeDataString(username) + "&country=" + country + "&regcode=" + regcode + "&imgcode=" + Uri.EscapeDataString(imgcode) + "&appname=" + VRSetVersionController.nowAppname + "&device=" + mStaticThings.I.nowdevicename + "&lang=" + mStaticThings.I.NowLanguageType.ToString(), new Dictionary<string, object>(), (res) =>
            {
                if (res.Error == null)
                {
                    JsonData info = JsonMapper.ToObject(res.txt);
                    if (info["info"].ToString() == "markon")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_40"), InfoColor.Orange, 6.0f);
                        return;
                    }
                    else if (info["info"].ToString() == "nouser")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_41"), InfoColor.Red, 6.0f);
                        return;
                    }
                    else if (info["info"].ToString() == "tokenerror")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_42"), InfoColor.Orange, 6.0f);
                        return;
                    }
                    else if (info["info"].ToString() == "imgcodewrong")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_43"), InfoColor.Red, 6.0f);
                        // A wrong captcha triggers a fresh image at once, which also empties the
                        // captcha field.
                        UserRegGetImgcode();
                        return;
                    }
                    else if (info["info"].ToString() == "senderror")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_44"), InfoColor.Red, 6.0f);
                        return;
                    }
                    else if (info["info"].ToString() == "sendmailfail")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_45"), InfoColor.Red, 6.0f);
                        return;
                    }
                    else if (info["info"].ToString() == "sucess")
                    {
                        // The countdown starts before the message; which message shows depends on
                        // whether the username is a phone number or an email.
                        sendfgsuccess();
                        if (RegPhone.IsMatch(username))
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_46"), InfoColor.Green, 6.0f);
                            return;
                        }
                        else if (RegEmail.IsMatch(username))
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_47"), InfoColor.Green, 6.0f);
                            return;
                        }
                    }
                    else
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_48") + info["info"].ToString(), InfoColor.Red, 6.0f);
                        return;
                    }
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_49") + res.Error, InfoColor.Red, 6.0f);
                }

            }, (res) =>
            {
            });
        }
        private void Refresh()
        {
            // Puts the panel back to its idle state so a reopened panel does not inherit the last
            // session's input or lock.
            countDownSeconds = 30;
            isCunotDown = false;
            fg_username.text = "";
            fg_password.text = "";
            fg_password2.text = "";
            fg_token.text = "";
            fg_imgcodeInput.text = "";
        }
        private void sendfgsuccess()
        {
            // A second success while the countdown runs does not start a second coroutine.
            if (!isCunotDown)
            {
                countDownSeconds = 30;
                isCunotDown = true;
                if (countDownSeconds == 30)
                {
                    BaseMono.StartCoroutine(changeTime());
                }

            }

        }
        /// <summary>
        /// Each pass shows the current value, waits one second, then counts down. From 30 the user
        /// sees 30 to 1; when the count reaches 0, the lock is lifted and the normal label returns,
        /// so the button stays locked for 30 one-second ticks.
        /// </summary>
        IEnumerator changeTime()
        {
            while (countDownSeconds > 0)
            {
              
                countDown.text = countDownSeconds.ToString();
                countDown.gameObject.SetActive(true);
                getCountName.SetActive(false);
                yield return new WaitForSeconds(1f);
                countDownSeconds--;
                if (countDownSeconds<=0)
                {
                    isCunotDown = false;
                    
                    countDown.gameObject.SetActive(false);
                    getCountName.SetActive(true);
                }
                countDown.text = countDownSeconds.ToString();
            }
        }
    }
    
}
