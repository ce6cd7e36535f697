/*
 * Shows a password prompt whose result is checked by a remote call, and runs a stored callback
 * when the password is accepted. Init takes the submit button, password field and tip text from
 * the component's extra-data slots 0, 1 and 2, in that order. StartInit then sets the tip text,
 * the callback and the check address. The submit handler added in Start reads that address, so
 * StartInit has to run before the first click. On acceptance the callback runs and the panel is
 * hidden; on rejection a second tip text is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

using MELTAVIA;
using MELTAVIA.Net;
using FrameWork;
using LitJson;

namespace Main_UI
{
    public class PassWordCheck : HFGenerateBase
    {
        private Button submit;
        private InputField Password;
        private Text Tiptext;
        System.Action onSubmit;

        /// <summary>
        /// API校验地址
        /// </summary>
        string passwordActionAPI;

        public override void Init()
        {
            submit = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            Password = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            Tiptext = BaseMono.ExtralDatas[2].Target.GetComponent<Text>();
        }

        /// <summary>
        /// Called by the opener of this panel to supply the check address and the action to run
        /// once the password passes; it also resets the tip to its first text.
        /// </summary>
        public void StartInit(string actionAPI,System.Action action) 
        {
            Tiptext.text = LanguageDataBase.GetLanguageString("PassWordCheck", "passwordTip_0");
            onSubmit = action;
            passwordActionAPI = actionAPI;
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
            submit.onClick.AddListener(delegate
            {
               
                // The check is only sent when the address contains the configured platform string;
                // for any other address a click does nothing.
                if (passwordActionAPI.Contains(mStaticThings.I.spaceMiddlePlatform))
                {
                    mStaticDataFunc.CheckPassWord(passwordActionAPI, Password.text, res => {
                        // The response's "data" field is read as a string and must equal "True"
                        // exactly, with that case, to count as a pass.
                        string checks = mStaticDataFunc.CheckJsonData(JsonMapper.ToObject(res.txt)["data"]);
                        Debug.Log("密码校验消息" + checks);
                        if (!ExtralUtils.IsNullOrEmpty(checks) && checks.Equals("True"))
                        {
                            onSubmit.Invoke();
                            BaseMono.gameObject.SetActive(false);
                        }
                        else
                        {
                            Tiptext.text = LanguageDataBase.GetLanguageString("PassWordCheck", "passwordTip_1"); ;
                        }
                    });
                }
               
            });
        }

        public override void Update()
        {
        }

        public override void OnEnable()
        {
            // Clears the field each time the panel is shown again, so a previously typed password
            // is not kept.
            Password.text = "";
        }

        public override void OnDisable()
        {
        }

        public override void OnDestroy()
        {
        }
    }
}
