/*
 * Edits the player's nickname and group choice, and keeps the chosen group index in PlayerPrefs
 * under a key built from the avatar ID. Init binds the widgets from BaseMono.ExtralDatas by fixed
 * index, and Start wires the dropdown and the save button. Every OnEnable calls InitConfig, which
 * reloads the saved nickname and fills the dropdown from mStaticData.groupData, selecting the
 * stored index or 0. Save runs from the button and again on disable. It shows a notice when
 * something changed, stores the chosen group, then asks the server for that group's rooms to show
 * or hide GroupToggle.
 */
using FrameWork;
using LitJson;
using MELTAVIA.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Main_UI
{
    internal class MyinfomationPanel : HFGenerateBase
    {
        public InputField nikename;
        public Dropdown GroupDorpDown;
        public Button SaveBut;
        public Transform AvatarSelectPanel;
        public AvatarSelect AvatarSelectCtrl; 
        public string SelcetAvatarAid;
        public Transform Template;
        public Text TemplateItemText;
        public Transform Template_vr;
        public Text Template_vrItemText;
        public Button GroupUpBut;
        public Button GroupDownBut;
        public ScrollRect GroupScrollRect;
        public GameObject GroupToggle;
        /// <summary>
        /// -1 means no group has been picked since the last InitConfig, and Save skips storing the
        /// group while it stays -1.
        /// </summary>
        public int groupindex = -1;
        /// <summary>
        /// Set once paging handlers are attached to the currently open VR dropdown list, and
        /// cleared when the list goes away so a newly opened list gets its own handlers.
        /// </summary>
        bool ButtonAddListener = false;
        private bool isFocused;
        /// <summary>
        /// Nickname as loaded by InitConfig; Save compares the field against it to decide whether
        /// to show the change notice.
        /// </summary>
        string oldNickName;
        Coroutine saveDelay;

        /// <summary>
        /// Each index is fixed, so the object's ExtralDatas must hold these nine targets in exactly
        /// this order.
        /// </summary>
        public override void Init()
        {
            nikename = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            GroupDorpDown = BaseMono.ExtralDatas[1].Target.GetComponent<Dropdown>();
            SaveBut = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            AvatarSelectPanel = BaseMono.ExtralDatas[3].Target;
            Template= BaseMono.ExtralDatas[4].Target;
            TemplateItemText= BaseMono.ExtralDatas[5].Target.GetComponent<Text>();
            Template_vr= BaseMono.ExtralDatas[6].Target;
            Template_vrItemText= BaseMono.ExtralDatas[7].Target.GetComponent<Text>();
            GroupToggle= BaseMono.ExtralDatas[8].Target.gameObject;
        }
        public override void Awake()
        {

        }
        public override void OnEnable()
        {
           InitConfig();
        }
        public override void Start()
        {
            // Save and the dropdown listener both dereference AvatarSelectCtrl, so they depend on
            // this lookup having run.
            AvatarSelectCtrl = ILGameObjectTool.GetILComponent<AvatarSelect>(AvatarSelectPanel);

            // VR builds use a separate dropdown template and item text, swapped in before the list
            // is first opened.
            if (mStaticThings.I.isVRApp)
            {
                GroupDorpDown.template = Template_vr as RectTransform;
                GroupDorpDown.itemText = Template_vrItemText;
            }
            else
            {
                GroupDorpDown.template = Template as RectTransform;
                GroupDorpDown.itemText = TemplateItemText;
            }

            GroupDorpDown.onValueChanged.AddListener(delegate
            {
                // The avatar selector is only reloaded while it is visible, with the vr_group_id
                // of the entry at the new dropdown value.
                if (AvatarSelectCtrl.BaseMono.gameObject.activeInHierarchy)
                {
                    AvatarSelectCtrl.InitConfig(mStaticDataFunc.CheckJsonData(mStaticData.groupData[GroupDorpDown.value]["vr_group_id"]));
                }
                groupindex = GroupDorpDown.value;
            });


            SaveBut.onClick.AddListener(delegate
            {
                Save();
            });
        }
        public override void Update()
        {

            // Polled every 15 frames rather than every frame.
            if (Time.frameCount % 15 == 0)
            {
                // The code treats a fifth child of the dropdown as the opened list and reads it at
                // index 4. That list's children at 3 and 4 must be the up and down buttons.
                if (GroupDorpDown.transform.childCount > 4)
                {

                    // The guard means handlers are attached only once per opened list; without it,
                    // each poll would add another pair of listeners.
                    if (mStaticThings.I.isVRApp && !ButtonAddListener)
                    {
                        ButtonAddListener = true;
                        var dropdownList = GroupDorpDown.transform.GetChild(4);
                        if (dropdownList != null)
                        {
                            var sc = dropdownList.GetComponent<ScrollRect>();
                            var UpBUt = sc.transform.GetChild(3).GetComponent<Button>();
                            var DownBut = sc.transform.GetChild(4).GetComponent<Button>();

                            UpBUt.onClick.AddListener(delegate
                            { PageOnClick(true, sc); });
                            DownBut.onClick.AddListener(delegate
                            { PageOnClick(false, sc); });
                        }
                    }
                }
                else
                {
                    // Cleared when the list is gone, so the next opened list gets fresh handlers.
                    ButtonAddListener = false;
                }
            }

        }
        public override void OnDisable()
        {
            // Closing the panel saves too, so a group change is kept without pressing the button.
            Save();
        }
        public override void OnDestroy()
        {
            if (saveDelay != null)
            {
                GUIManager.Instance.StopCoroutine(saveDelay);
            }
        }
        public void InitConfig()
        {
            // Fields are cleared before reloading, so a stale group choice from a previous opening
            // is not saved.
            nikename.text = null;
            groupindex = -1;
            SelcetAvatarAid = null;
            BaseMono.gameObject.SetActive(true);
            AvatarSelectPanel.gameObject.SetActive(true);

            nikename.text = mStaticData.SavedNickName;
            oldNickName = mStaticData.SavedNickName;
            GetGroups(mStaticData.groupData);

        }

        /// <summary>
        /// Groups without a vr_group_name still get an empty option, so option i always matches
        /// groupData[i] and the dropdown value can index groupData directly.
        /// </summary>
        public void GetGroups(JsonData groups)
        {
            if (groups == null)
            {
                return;
            }

            List<string> names = new List<string>();
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i]["vr_group_name"] != null)
                {
                    names.Add(mStaticDataFunc.CheckJsonData(groups[i]["vr_group_name"]));
                }
                else
                {
                    names.Add("");
                }

            }
            GroupDorpDown.ClearOptions();
            GroupDorpDown.AddOptions(names);
            // The key is "SaveGroup" joined with the avatar ID, so each avatar keeps its own
            // choice. The stored number goes to mStaticData.groupIndex as is, without a range
            // check.
            if (PlayerPrefs.HasKey("SaveGroup" + mStaticThings.I.mAvatarID))
            {
                int index = PlayerPrefs.GetInt("SaveGroup" + mStaticThings.I.mAvatarID);
                GroupDorpDown.value = index;
                mStaticData.groupIndex = index;
            }
            else
            {
                GroupDorpDown.value = 0;
                mStaticData.groupIndex = 0;
            }




        }
        /// <summary>
        /// IsUP is negated before being passed on, and each click moves the list by a step of 4.
        /// </summary>
        public void PageOnClick(bool IsUP, ScrollRect scrollRect)
        {
            mStaticDataFunc.ChangeScrollRect(scrollRect, !IsUP, 4, ScrollDir.verticalScrollbar);
        }

        public void Save()
        {
            // AvatarSelectCtrl.Save() always runs first. Because of ||, the later checks run only
            // when it returns false. An empty nickname never counts as a change.
            // PlayerPrefs.GetInt returns 0 for a missing key, so picking group 0 with nothing
            // stored shows no notice.
            if (AvatarSelectCtrl.Save() ||
                ((!string.IsNullOrEmpty(nikename.text) && !nikename.text.Equals(oldNickName)) || (groupindex >= 0 && groupindex != PlayerPrefs.GetInt("SaveGroup" + mStaticThings.I.mAvatarID))))
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_7"), InfoColor.blue, 2f);
            }


            // The pick is written both to PlayerPrefs and to mStaticData.groupIndex, which other
            // panels read.
            if (groupindex >= 0)
            {
                PlayerPrefs.SetInt("SaveGroup" + mStaticThings.I.mAvatarID, groupindex);
                mStaticData.groupIndex = groupindex;



                // No request is made when the entry or its vr_group_id is missing.
                if (mStaticData.groupData[mStaticData.groupIndex] == null||mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"]==null)
                {
                    return;
                }

                 // GroupToggle is shown only when the reply's info is "ok" and its first data item
                 // has a vr_rooms_id. A reply that fails to parse is logged, and the toggle is
                 // left as it was.
                 mStaticDataFunc.GetGroupSpaceCount(mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"].ToString(), delegate (WebResponse res)
                {
                    try
                    {
                        JsonData resquestdata = JsonMapper.ToObject(res.txt);
                        if (mStaticDataFunc.CheckJsonData(resquestdata["info"]) == "ok")
                        {
                            if (resquestdata["data"].Count > 0 && resquestdata["data"][0]["vr_rooms_id"] != null)
                            {
                                GroupToggle.SetActive(true);
                            }
                            else
                            {
                                GroupToggle.SetActive(false);
                            }

                        }
                        else
                        {
                            GroupToggle.SetActive(false);
                            UnityEngine.Debug.LogWarning("NoPass On /apiversion/getrooms");
                        }



                    }
                    catch
                    {

                        UnityEngine.Debug.LogError("GetGroupSpaceCount Error");
                    }

                }, 0); 
            }
        }

        /// <summary>
        /// Waits half a second, then issues a GET whose only handling is a red notice when the
        /// response carries an error.
        /// </summary>
        private IEnumerator Delay(string url)
        {
            yield return new WaitForSeconds(0.5f);

            WebRequest.GetTxt(url, new Dictionary<string, object>(), delegate (WebResponse res)
            {

                if (res.Error != null)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_18"), InfoColor.red, 4f);
                }
            });
        }
    }
}
