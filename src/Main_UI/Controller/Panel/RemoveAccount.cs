/*
 * Shows the stored phone number partly masked. On button press it clears the saved login phone and
 * password, turns off auto-login, switches to express login and hides itself. Init binds the
 * button, the tip and the phone text from ExtralDatas entries 0, 1 and 3.
 */
using FrameWork;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class RemoveAccount : HFGenerateBase
    {
        Button RemoveAccountBut;
        GameObject Tip;
        Text nowphone;
        public override void Init()
        {
            RemoveAccountBut = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            Tip = BaseMono.ExtralDatas[1].Target.gameObject;
            nowphone = BaseMono.ExtralDatas[3].Target.GetComponent<Text>();
        }
        public override void Awake()
        {

        }
        public override void Start()
        {
            RemoveAccountBut.onClick.AddListener(OnClickZhuxiao);
        }
        public override void OnEnable()
        {
            if (PlayerPrefs.HasKey("nowphone"))
            {
                // Numbers of 8 or more characters have characters 3 to 6 replaced by four
                // asterisks, for example "12345678" becomes "123****8". Shorter strings are shown
                // unmasked.
                if (PlayerPrefs.GetString("nowphone").Length >= 8)
                {
                    nowphone.text = PlayerPrefs.GetString("nowphone").Remove(3, 4).Insert(3, "****");
                }
                else
                {
                    nowphone.text = PlayerPrefs.GetString("nowphone");
                }
            }
        }
        /// <summary>
        /// Credentials are cleared both on the login controller and in PlayerPrefs, and empty
        /// values are broadcast for the account and password events. Auto-login is then disabled
        /// and express login enabled before this panel, its parent and the tip are hidden.
        /// </summary>
        public void OnClickZhuxiao()
        {
            GameManager.Instance.userLoginController.now_phone = "";
            GameManager.Instance.userLoginController.now_pass = "";
            OneParamMsg.AutoAllocate((int)EventName.LoggedAccount, "");
            OneParamMsg.AutoAllocate((int)EventName.nowPassword, "");
            PlayerPrefs.SetString("nowphone", "");
            PlayerPrefs.SetString("nowpass", "");
            OneParamMsg.AutoAllocate((int)EventName.autoLogin, false);
            OneParamMsg.AutoAllocate((int)EventName.expressLoginEvents, true);
            BaseMono.gameObject.SetActive(false);
            BaseMono.transform.parent.gameObject.SetActive(false);
            Tip.gameObject.SetActive(false);
        }

    }
}
