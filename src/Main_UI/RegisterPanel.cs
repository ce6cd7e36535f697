/*
 * Drives a sign-up panel and holds static login and room-connection helpers. RegisterPanel binds
 * its widgets from BaseMono.ExtralDatas in Init, fetches a captcha image on enable, and keeps the
 * Agreed flag in step with the agreement toggle every frame. The get-token button validates the
 * form and calls the userregister endpoint, which sends the verification code and starts the
 * button countdown. The submit button validates again, including the entered code, and calls
 * userregistercheck; on success it passes the credentials on through messages and hides the panel.
 * The captcha and token requests both send the same regcode generated in Start. UserLoginTools
 * handles the login notice, clearing cached credentials, and a capacity check before entering a
 * room.
 */
using FrameWork;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Main_UI
{
    /// <summary>
    /// Registration panel logic; the GameObject it drives is reached through BaseMono, which also
    /// runs all of its coroutines.
    /// </summary>
    public class RegisterPanel : HFGenerateBaseMsg
    {
        public InputField reg_username, reg_nickname, reg_password, reg_password2, reg_token, imgcodeInput;
        public RawImage codimages;
        /// <summary>
        /// Last captcha text read from the image-code field; UserRegister sends this value, so
        /// RegGetTokenClick refreshes it first.
        /// </summary>
        string imgcode = "";
        public Button gettokebbtn, submitbtn;
        public Toggle agereed;
        public Texture2D codimageloading;
        public Toggle reg_passwordToggle, reg_password2Toggle;

        /// <summary>
        /// Matches an 11-digit string that starts with 1 and then one of 3 to 9, for example
        /// 13812345678.
        /// </summary>
        Regex RegPhone = new Regex(@"^1[3456789]\d{9}$");
        Regex RegEmail = new Regex(@"^[A-Za-z0-9-._+]+@[a-zA-Z0-9-._]+(\.[a-zA-Z0-9-._]+)+$");
        /// <summary>
        /// Matches empty or spaces-only text; nickname checks use it to reject blank names.
        /// </summary>
        Regex RegSpace = new Regex(@"^[ ]*$");

        /// <summary>
        /// Mirror of the agreement toggle (ExtralDatas[9]); Update rewrites it every frame, so
        /// setting it elsewhere has no lasting effect.
        /// </summary>
        bool Agreed = false;

        /// <summary>
        /// Cleared for one second after each captcha click to throttle image reloads.
        /// </summary>
        bool imgclickble = true;

        //#注册码
        public string regcode;

        /// <summary>
        /// Binds widgets by fixed slot: 0 username, 1 nickname, 2 password, 3 confirm, 4 image
        /// code, 5 captcha image (also clickable), 6 token, 7 get-token button, 8 submit, 9
        /// agreement, 10 close, 12 and 13 visibility toggles; changing the prefab's slot order
        /// breaks these lookups.
        /// </summary>
        public override void Init()
        {


            Debug.Log("HoffixTestMono Init!");

            reg_username = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            reg_nickname = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            reg_password = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();
            reg_password2 = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
            reg_token = BaseMono.ExtralDatas[6].Target.GetComponent<InputField>();
            imgcodeInput = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            imgcode = imgcodeInput.text;
            submitbtn = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            submitbtn.onClick.AddListener(RegSubmitClick);
            BaseMono.ExtralDatas[5].Target.GetComponent<Button>().onClick.AddListener(ImgCodeClick);
            gettokebbtn = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            gettokebbtn.onClick.AddListener(RegGetTokenClick);
            // The get-token button's second child holds the countdown text and its first child the
            // normal label; changeTime swaps between them.
            countDown = gettokebbtn.transform.GetChild(1).GetComponent<Text>();
            getCountName = gettokebbtn.transform.GetChild(0).gameObject;

            BaseMono.ExtralDatas[10].Target.GetComponent<Button>().onClick.AddListener(OnClickCloseBtn);

            codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            // Texture shown in the captcha slot while a new image is loading.
            codimageloading = BaseMono.ExtralDataObjs[0].Target as Texture2D;
            reg_passwordToggle = BaseMono.ExtralDatas[12].Target.GetComponent<Toggle>();
            reg_password2Toggle = BaseMono.ExtralDatas[13].Target.GetComponent<Toggle>();
        }

        public override void Awake()
        {
            Debug.Log("HoffixTestMono Awake!");
        }

        /// <summary>
        /// Closing only sends a message to turn on the common pop window; the panel itself is not
        /// deactivated here.
        /// </summary>
        public void OnClickCloseBtn()
        {
            OneParamMsg.AutoAllocate((int)VrSendMessageType.CommonPopWinController_On, true);
        }

        public override void Start()
        {
            // Session code for this panel; the captcha request and the userregister request both
            // carry it.
            regcode = VRUtils.GenerateRandomString(10);

            // When the toggle is on, the field masks its text and the toggle's graphic is hidden;
            // off shows plain text. ForceLabelUpdate redraws text that has already been typed,
            // because changing contentType alone does not refresh it.
            reg_passwordToggle.onValueChanged.AddListener((bool ison) =>
            {
                (reg_passwordToggle.targetGraphic.GetComponent<Image>()).enabled = !ison;
                if (ison)
                {
                    reg_password.contentType = InputField.ContentType.Password;
                }
                else
                {
                    reg_password.contentType = InputField.ContentType.Standard;
                }
                reg_password.ForceLabelUpdate();
            });
            reg_password2Toggle.onValueChanged.AddListener((bool ison) =>
            {
                (reg_password2Toggle.targetGraphic.GetComponent<Image>()).enabled = !ison;
                if (ison)
                {
                    reg_password2.contentType = InputField.ContentType.Password;
                }
                else
                {
                    reg_password2.contentType = InputField.ContentType.Standard;
                }
                reg_password2.ForceLabelUpdate();
            });
        }
        /// <summary>
        /// Each time the panel appears it clears the form and asks for a fresh captcha after a
        /// short delay.
        /// </summary>
        public override void OnEnable()
        {
            Refresh();
            BaseMono.StartCoroutine(IE_UserRegGetImgcode());
        }
        public override void OnDisable()
        {

        }
        public override void Update()
        {
            Agreelick();
        }

        public override void HandleMsg(int msgId, object data)
        {

        }

        /// <summary>
        /// Polls the agreement toggle (ExtralDatas[9]) rather than listening to it, so Agreed is at
        /// most one frame stale.
        /// </summary>
        public void Agreelick()
        {
            if (BaseMono.ExtralDatas[9].Target.GetComponent<Toggle>().isOn)
            {
                Agreed = true;
            }
            else
            {
                Agreed = false;
            }
        }

        /// <summary>
        /// 重置面板
        /// </summary>
        void Refresh()
        {
            // Resets the countdown fields; a changeTime coroutine that is still running keeps
            // counting from this value.
            countDownSeconds = 30;
            isCunotDown = false;
            reg_username.text = "";
            reg_nickname.text = "";
            reg_password.text = "";
            reg_password2.text = "";
            reg_token.text = "";
            imgcodeInput.text = "";
        }


        /// <summary>
        /// 注册提交.
        /// </summary>
        public void RegSubmitClick()
        {
            // Looks the fields up again from the same slots before validating, so they stay
            // current even if Init's bindings were replaced.
            reg_username = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            reg_nickname = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            reg_password = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();
            reg_password2 = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
            reg_token = BaseMono.ExtralDatas[6].Target.GetComponent<InputField>();
            imgcodeInput = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            imgcode = imgcodeInput.text;


            // Validation runs in a fixed order and stops at the first failure with one localized
            // message: agreement, account format, password match, password length, image code,
            // nickname, token.
            if (Agreed == false)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_6"), InfoColor.yellow, 6f);
                return;
            }

            // All whitespace is stripped only for the format test; the request later sends
            // reg_username.text as typed.
            string inputTxt = Regex.Replace(reg_username.text, @"\s", "");

            if (RegPhone.IsMatch(inputTxt) != true && RegEmail.IsMatch(inputTxt) != true)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_7"), InfoColor.red, 6f);
                return;
            }

            if (reg_password.text != reg_password2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_8"), InfoColor.red, 6f);
                return;
            }

            // Passwords need at least 6 characters: a length of 5 is rejected, 6 passes.
            if (reg_password.text.Length <= 5)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_9"), InfoColor.red, 6f);
                return;
            }

            // The image code must be exactly 4 characters, for example "ab12".
            if (imgcodeInput.text.Length != 4)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_10"), InfoColor.red, 6f);
                return;
            }

            // The nickname must be more than 3 bytes in the platform default encoding and not
            // blank; "abc" (3 bytes) fails, "abcd" passes, and a multi-byte encoding lets fewer
            // characters pass.
            if (reg_nickname.text != null && System.Text.Encoding.Default.GetBytes(reg_nickname.text).Length > 3 && RegSpace.IsMatch(reg_nickname.text) != true)
            {
                if (reg_token.text.Length < 4)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_11"), InfoColor.red, 6f);
                    return;
                }
                // The country argument is the fixed string "86"; the token field must hold at
                // least 4 characters.
                UserRegisterCheck(reg_username.text, reg_token.text, "86", reg_password.text, reg_nickname.text);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_12"), InfoColor.red, 6f);
            }
        }
        //验证注册函数
        void UserRegisterCheck(string username, string code, string country, string password, string nickname)
        {
            // A server URL that already carries a scheme clears the shared serverhttp prefix so it
            // is not prepended twice; this changes the static value for every later request.
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            // Username, code and nickname are URL-escaped; the password goes through
            // VRUtils.GetMD5 instead of being sent as typed, and country, appname and device are
            // appended unescaped.
            MELTAVIA.Net.WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/userregistercheck?username=" + Uri.EscapeDataString(username) + "&code=" + Uri.EscapeDataString(code) + "&country=" + country + "&password=" + VRUtils.GetMD5(password) + "&nickname=" + Uri.EscapeDataString(nickname) + "&appname=" + VRSetVersionController.nowAppname + "&device=" + mStaticThings.I.nowdevicename, new Dictionary<string, object>(),

                x =>
                {
                    if (x.Error == null)
                    {
                        JsonData data = JsonMapper.ToObject(x.txt);
                        // The server's "info" string picks the outcome; only "sucess" (spelled as
                        // the server sends it) continues to checkregsuccess, and unknown values
                        // are shown appended to a generic message.
                        if (data["info"].ToString() == "overrun")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_34"), InfoColor.red, 6f);

                        }
                        else if (data["info"].ToString() == "nopass")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_35"), InfoColor.yellow, 6f);
                        }
                        else if (data["info"].ToString() == "codenopass")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_36"), InfoColor.red, 6f);
                        }
                        else if (data["info"].ToString() == "sucess")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_37"), InfoColor.green, 6f);
                            checkregsuccess();
                        }
                        else
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_38") + data["info"].ToString(), InfoColor.red, 6f);
                        }
                    }
                    else
                    {
                        // Transport errors show the error text; the second callback passed to
                        // GetTxt does nothing.
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_39") + x.Error, InfoColor.red, 6f);
                    }
                },

                x =>
                {
                });
        }
        //注册成功后继续登录回调函数
        private void checkregsuccess()
        {
            // The username and password are read and sent before ResetRegPanel clears the fields;
            // reversing these steps would send empty strings.
            OneParamMsg.AutoAllocate((int)VrSendMessageType.CommonPopWinController_On, true);
            OneParamMsg.AutoAllocate((int)VrSendMessageType.Siginin_ShowPhoneNum, reg_username.text);
            OneParamMsg.AutoAllocate((int)VrSendMessageType.Siginin_ShowPasswordNum, reg_password.text);
            ResetRegPanel();
            BaseMono.gameObject.SetActive(false);

        }

        //重置界面
        public void ResetRegPanel()
        {
            // GetComponentsInChildren without includeInactive skips input fields on inactive
            // objects, so those keep their text.
            foreach (InputField t in BaseMono.transform.GetComponentsInChildren<InputField>())
            {
                t.text = "";
            }
            // Shows the get-token button again in case it was hidden.
            gettokebbtn.gameObject.SetActive(true);

        }

        #region 点击获取验证码图片
        /// <summary>
        /// Clicking the captcha image reloads it at most once per second; a click inside that
        /// window only shows a notice.
        /// </summary>
        public void ImgCodeClick()
        {
            if (imgclickble)
            {
                UserRegGetImgcode();
                BaseMono.StartCoroutine(IE_imgclicked());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_22"), InfoColor.blue, 3f);
            }
        }
        IEnumerator IE_imgclicked()
        {
            imgclickble = false;
            yield return new WaitForSeconds(1f);
            imgclickble = true;
        }
        /// <summary>
        /// Waits 0.1 seconds before the first captcha request after the panel is enabled.
        /// </summary>
        IEnumerator IE_UserRegGetImgcode()
        {
            yield return new WaitForSeconds(0.1f);
            UserRegGetImgcode();
        }
        /// <summary>
        /// Shows the loading texture and clears both the stored and typed image code before
        /// requesting, so an old code cannot be sent with a new image.
        /// </summary>
        void UserRegGetImgcode()
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            } 
            // The same regcode ties this image to the later userregister request.
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/usergetregisterimg?regcode=" + regcode + "&appname=" + VRSetVersionController.nowAppname + "&device=" + mStaticThings.I.nowdevicename;
            codimages.texture = codimageloading;
            imgcode = "";
            imgcodeInput.text = "";
            MELTAVIA.Net.WebRequest.GetImg(url, x =>
            {
                if (x.Error == null)
                {
                    codimages.texture = x.img;
                }
                else
                {
                    // On failure the loading texture stays in place and only a debug line is
                    // written.
                    Debug.Log("Load file Faild:'" + x.Error);
                }
            },

                x =>
                {
                });
        }


        /// <summary>
        /// Ignored while the button countdown runs, so a second token request cannot start before
        /// isCunotDown is cleared.
        /// </summary>
        public void RegGetTokenClick()
        {
            if (isCunotDown)
            {
                return;
            }
            // Reads the typed captcha into imgcode, which UserRegister sends.
            imgcode = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>().text;

            if (Agreed == false)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_0"), InfoColor.yellow, 6f);
                return;
            }

            // Unlike RegSubmitClick, whitespace is not stripped here, so " 13812345678" fails the
            // format check.
            string inputTxt = reg_username.text;

            if (RegPhone.IsMatch(inputTxt) != true && RegEmail.IsMatch(inputTxt) != true)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_1"), InfoColor.red, 6f);
                return;
            }

            if (reg_password.text != reg_password2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_8"), InfoColor.red, 6f);
                return;
            }
            else if (reg_password.text.Length <= 5)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_9"), InfoColor.red, 6f);
                return;
            }

            // Checks the image code before requesting a token; the token itself is not checked
            // here.
            if (imgcode.Length != 4)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_4"), InfoColor.red, 6f);
                return;
            }



            if (reg_nickname.text != null && System.Text.Encoding.Default.GetBytes(reg_nickname.text).Length > 3 && RegSpace.IsMatch(reg_nickname.text) != true)
            {
                // The token request sends only the account, regcode and image code; password and
                // nickname are validated here but sent later by RegSubmitClick.
                UserRegister(inputTxt, "86");
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_5"), InfoColor.red, 6f);
            }
        }

        //#获取验证码和注册用户
        void UserRegister(string username, string country)
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            MELTAVIA.Net.WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/userregister?username=" + Uri.EscapeDataString(username) + "&regcode=" + regcode + "&imgcode=" + Uri.EscapeDataString(imgcode) + "&country=" + country + "&appname=" + VRSetVersionController.nowAppname + "&device=" + mStaticThings.I.nowdevicename + "&lang=" + mStaticThings.I.NowLanguageType.ToString(), new Dictionary<string, object>(),

                x =>
                {
                    if (x.Error == null)
                    {
                        JsonData data = JsonMapper.ToObject(x.txt);
                        // "markon", "tokenerror" and "sucess" restart the 120-second wait;
                        // "imgcodewrong" loads a new captcha, which also clears the typed code.
                        if (data["info"].ToString() == "hasuser")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_23"), InfoColor.red, 6f);
                        }
                        else if (data["info"].ToString() == "markon")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_24"), InfoColor.yellow, 6f);
                            regwtime = 120;
                            BaseMono.StartCoroutine(RegCountDown());
                        }
                        else if (data["info"].ToString() == "tokenerror")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_25"), InfoColor.yellow, 6f);
                            regwtime = 120;
                            BaseMono.StartCoroutine(RegCountDown());
                        }
                        else if (data["info"].ToString() == "senderror")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_26"), InfoColor.red, 6f);
                        }
                        else if (data["info"].ToString() == "sendmailfail")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_27"), InfoColor.red, 6f);
                        }
                        else if (data["info"].ToString() == "imgcodewrong")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_28"), InfoColor.red, 6f);
                            UserRegGetImgcode();
                        }
                        else if (data["info"].ToString() == "apitimeup")
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_29"), InfoColor.red, 6f);
                        }
                        else if (data["info"].ToString() == "sucess")
                        {
                            // Starts the 30-second button countdown, then shows a phone or email
                            // message depending on which pattern the username matches; a name
                            // matching neither shows nothing.
                            sendfgsuccess();
                            if (RegPhone.IsMatch(username))
                            {
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_30"), InfoColor.green, 3f);
                            }
                            else if (RegEmail.IsMatch(username))
                            {
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_31"), InfoColor.green, 3f);
                            }
                            regwtime = 120;
                            BaseMono.StartCoroutine(RegCountDown());
                        }
                        else
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_32") + data["info"].ToString(), InfoColor.red, 6f);
                        }
                    }
                    else
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_33") + x.Error, InfoColor.red, 6f);
                    }
                },

                x =>
                {
                });
        }

        /// <summary>
        /// Seconds left before another code may be requested; RegCountDown writes it to
        /// PlayerPrefs.
        /// </summary>
        int regwtime = 120;
        /// <summary>
        /// 获取验证码等待时间.
        /// </summary>
        /// <returns></returns>
        IEnumerator RegCountDown()
        {
            // Runs while the value is at least 0, so from 120 it takes 121 one-second steps and
            // leaves -1 in "RegWaitCountDown"; each started coroutine decrements the same field.
            while (regwtime >= 0)
            {
                yield return new WaitForSeconds(1f);
                regwtime -= 1;
                PlayerPrefs.SetInt("RegWaitCountDown", regwtime);
            }
        }
        #endregion
        /********************************************倒计时*************************************/
        #region 倒计时
        void sendfgsuccess()
        {
            // A countdown already in progress is left alone.
            if (isCunotDown)
            {
                return;
            }
            countDownSeconds = 30;
            isCunotDown = true;
            if (countDownSeconds == 30)
            {
                BaseMono.StartCoroutine(changeTime());
            }
        }
        int countDownSeconds = 30;
        bool isCunotDown = false;
        GameObject getCountName;
        /// <summary>
        /// With 30 seconds it shows 30, waits a second, then shows 29, and so on; when the value
        /// reaches 0 it hides the countdown text, restores the label and clears isCunotDown so
        /// RegGetTokenClick works again.
        /// </summary>
        IEnumerator changeTime()
        {
            while (countDownSeconds > 0)
            {
                countDown.text = countDownSeconds + "";
                countDown.gameObject.SetActive(true);
                getCountName.SetActive(false);
                yield return new WaitForSeconds(1f);
                countDownSeconds -= 1;
                if (countDownSeconds <= 0)
                {
                    isCunotDown = false;
                    countDown.gameObject.SetActive(false);
                    getCountName.SetActive(true);
                }
                countDown.text = countDownSeconds + "";
            }
        }

        public Text countDown;
        #endregion


        /// <summary>
        /// Only writes a debug log line.
        /// </summary>
        void TestFunc()
        {
            Debug.Log("HandleMsg test1!");
        }

        void Test2Func(int data)
        {
            Debug.Log("HandleMsg test2 data = " + data);
        }
    }
    /// <summary>
    /// Static helpers for login and room entry; its coroutines run on GUIManager.Instance because
    /// the class is not a MonoBehaviour.
    /// </summary>
    public class UserLoginTools
    {
        /// <summary>
        /// 填写登录信息后，用户登录请求
        /// </summary>
        /// <param name="msg"></param>
        public static void Logedin(IMessage msg)
        {
            // Expects the message data to be JsonData with a "vr_user_nickname" key; the nickname
            // is appended to the localized welcome text.
            JsonData data = msg.Data as JsonData;
            string nickname = data["vr_user_nickname"].ToString();

            mStaticThings.I.islogedin = true;

            //用户登录
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_2") + nickname, InfoColor.green, 2f);
        }


        /// <summary>
        /// 清除登录缓存
        /// </summary>
        public static void CleanLoginCache()
        {
            // "nowpass" is deleted only when "nowphone" exists, so a password key stored without a
            // phone key stays.
            if (PlayerPrefs.HasKey("nowphone"))
            {
                PlayerPrefs.DeleteKey("nowphone");
                PlayerPrefs.DeleteKey("nowpass");
            }
        }

        public static void ReconnectWsRoom()
        {
            GUIManager.Instance.StartCoroutine(IEReconnectWsRoom());

        }

        /// <summary>
        /// Asks for the room URL to be refreshed, leaves the voice room and push-to-talk, then
        /// waits two seconds before reconnecting without clearing the ex room ID.
        /// </summary>
        static IEnumerator IEReconnectWsRoom()
        {
            SingleMsg.AutoAllocate((int)VrSendMessageType.Update_Nowtemp_Geturl);

            //#先退出房间与语音
            GameManager.Instance.GMEController.ExitRoom();
            GameManager.Instance.GMEController.ExitPTT();
            yield return new WaitForSeconds(2f);
            ConnectWSRoom(false);
        }


        /// <summary>
        /// 用户触发连接虚拟房间
        /// </summary>
        /// <param name="resetex"></param>
        public static void ConnectWSRoom(bool resetex)
        {
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                GUIManager.Instance.StartCoroutine(IE_ConnectWSRoom(resetex));
            }
            else if (mStaticThings.I.nowRoomGMEappID != null && mStaticThings.I.nowRoomGMEappID != "")
            {
                GUIManager.Instance.StartCoroutine(IE_ConnectWSRoom(resetex));
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"), InfoColor.red, 6f);
                MessageDispatcher.SendMessage(VrDispMessageType.ConnectChannel.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
            }
        }

        /// <summary>
        /// The local path enters immediately with Enter_ClickEmpty false; the remote path first
        /// fetches the avatar list to check room capacity.
        /// </summary>
        static IEnumerator IE_ConnectWSRoom(bool resetex)
        {
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                OneParamMsg.AutoAllocate((int)VrSendMessageType.Enter_ClickEmpty, false);
                // On mobile devices outside VR the screen orientation is set when entering.
                if ((!mStaticThings.I.isVRApp) && mStaticThings.I.ismobile)
                {
                    CommonVREventController.I.SetOritPorton();
                }
            }
            else
            {
                string api_url = mStaticThings.I.nowRoomServerGetUrl + "/avatars?apitoken=" + mStaticThings.apitoken + "&apikey=" + mStaticThings.apikey + "&room=" + mStaticThings.I.nowRoomChID;
                UnityWebRequest request = UnityWebRequest.Get(api_url);
                // The avatar request gives up after 8 seconds and then takes the error path.
                request.timeout = 8;
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogWarning(request.error);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_1"), InfoColor.red, 5f);
                    // On a failed request the channel connection still goes ahead, but the room is
                    // not entered.
                    MessageDispatcher.SendMessage(VrDispMessageType.ConnectChannel.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
                    request.Dispose();
                    yield break;
                }
                else
                {
                    //缓存网页返回的内容
                    JsonData data = JsonMapper.ToObject(request.downloadHandler.text);
                    // Enters only when fewer avatars are listed than the room maximum: with a
                    // maximum of 10, 9 entries enter and 10 show the room-full message with the
                    // maximum.
                    if (data["alist"].Count < mStaticThings.I.nowRoomMaxCount)
                    {
                        if (resetex)
                        {
                            // When resetex is true the stored GME ex room ID is cleared before
                            // entering.
                            mStaticThings.I.nowRoomGMEroomExID = "";
                        }
                        OneParamMsg.AutoAllocate((int)VrSendMessageType.Enter_ClickEmpty, true);
                        if ((!mStaticThings.I.isVRApp) && mStaticThings.I.ismobile)
                        {
                            CommonVREventController.I.SetOritPorton();
                        }
                    }
                    else
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_2") + mStaticThings.I.nowRoomMaxCount, InfoColor.red, 6f);
                        MessageDispatcher.SendMessage(VrDispMessageType.ConnectChannel.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
                    }
                }
            }
        }
    }
}
