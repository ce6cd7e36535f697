/*
 * Shows a user agreement panel the first time the app runs on a mobile, non-VR device. Accepting
 * it is remembered in PlayerPrefs. Init takes the panel, the buttons, the dropdown and the text
 * objects from fixed ExtralDatas slots 0 to 10. Start decides whether the panel is visible, wires
 * both pairs of agree and refuse buttons, and links the dropdown to OnLanguageChange, which
 * switches between two text sets.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Main_UI
{
    public class AgreementController : HFGenerateBaseMsg
    {
        private GameObject agreementPanel;
        private Button btnAgree;
        private Button btnRefuse;
        private Dropdown dropdown;
        private Button btnAgree_E;
        private Button btnRefuse_E;
        private RectTransform content;
        private GameObject TxtUserAgreement_CH;
        private GameObject TxtUserAgreement_EN;
        private GameObject Parts_EN;
        private GameObject Parts_CH;
        public override void Init()
        {
            agreementPanel = BaseMono.ExtralDatas[0].Target.gameObject;
            btnAgree = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
            btnRefuse = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            dropdown = BaseMono.ExtralDatas[3].Target.GetComponent<Dropdown>();
            btnAgree_E = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
            btnRefuse_E = BaseMono.ExtralDatas[5].Target.GetComponent<Button>();
            content = BaseMono.ExtralDatas[6].Target.GetComponent<RectTransform>();
            TxtUserAgreement_CH = BaseMono.ExtralDatas[7].Target.gameObject;
            TxtUserAgreement_EN = BaseMono.ExtralDatas[8].Target.gameObject;
            Parts_CH = BaseMono.ExtralDatas[9].Target.gameObject;
            Parts_EN = BaseMono.ExtralDatas[10].Target.gameObject;
        }
        public override void Start()
        {
            base.Start();
            // Forces language index 1 both in the shared LanguageDataBase and locally before the
            // panel is shown, whatever the dropdown displays.
            LanguageDataBase.Instance.OnLanguageChange(1);
            OnLanguageChange(1);
            // On desktop or in the VR app, the panel is always hidden and nothing is written to
            // PlayerPrefs.
            if (mStaticThings.I.ismobile && !mStaticThings.I.isVRApp)
            {
                if (PlayerPrefs.HasKey("agreement"))
                {
                    // Only the exact string "true" counts as accepted. A missing key or any other
                    // stored value shows the panel again.
                    if (PlayerPrefs.GetString("agreement") == "true")
                    {
                        agreementPanel.SetActive(false);
                    }
                    else
                    {
                        agreementPanel.SetActive(true);
                    }
                }
                else
                {
                    agreementPanel.SetActive(true);
                }

            }
            else
            {
                agreementPanel.SetActive(false);
            }
            // Both agree buttons do the same thing, and so do both refuse buttons. Agreeing hides
            // the panel and stores "true" so the next launch skips it. Refusing quits the
            // application.
            btnAgree.onClick.AddListener(delegate ()
            {
                agreementPanel.SetActive(false);
                PlayerPrefs.SetString("agreement", "true");


            });
            btnRefuse.onClick.AddListener(delegate ()
            {
                Application.Quit();
            });
            btnAgree_E.onClick.AddListener(delegate ()
            {
                agreementPanel.SetActive(false);
                PlayerPrefs.SetString("agreement", "true");


            });
            btnRefuse_E.onClick.AddListener(delegate ()
            {
                Application.Quit();
            });
            // Registered after the forced call with index 1, so only changes made later by the
            // user reach OnLanguageChange through the dropdown.
            dropdown.onValueChanged.AddListener(OnLanguageChange);

        }
        /// <summary>
        /// Each case shows one set of text objects, hides the other, and resizes the scroll content
        /// to fit the text it shows.
        /// </summary>
        private void OnLanguageChange(int index)
        {
            switch (index)
            {
                case 0:
                    Parts_CH.SetActive(false);
                    Parts_EN.SetActive(true);
                    TxtUserAgreement_CH.SetActive(false);
                    TxtUserAgreement_EN.SetActive(true);
                    // The _EN set gets a content height of 8000 and the _CH set 6750. Setting
                    // localPosition to zero afterwards moves the content back to its origin, so it
                    // does not stay at the scroll position of the other text.
                    content.sizeDelta = new Vector2(content.sizeDelta.x, 8000);
                    content.localPosition = new Vector3(0, 0, 0);
                    break;
                case 1:
                    Parts_CH.SetActive(true);
                    Parts_EN.SetActive(false);
                    TxtUserAgreement_CH.SetActive(true);
                    TxtUserAgreement_EN.SetActive(false);
                    content.sizeDelta = new Vector2(content.sizeDelta.x, 6750);
                    content.localPosition = new Vector3(0, 0, 0);
                    break;
                // Any index other than 0 or 1 leaves the visible set and the size unchanged.
                default:
                    break;
            }
        }
    }
}
