/*
 * Drives the space search panel: a search by share code or by keyword, the room details opened
 * from a code match, and a first-login tip loaded from a remote config. The search input and
 * dropdown feed GetSharedRoom, which goes to SearchByCode (dropdown 0) or SearchByString (dropdown
 * 1). Each search starts a coroutine for its HTTP request on the GUI manager. The isgetingroom
 * flag blocks repeat searches for three seconds. Code hits go through GetRoomStatus, which may
 * fetch the room's avatars before posting the OpenSpaceInfoPage message. PanelMask is shown while
 * a code result is handled and hidden on most outcomes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

using MELTAVIA;
using MELTAVIA.Net;
using FrameWork;
using System.Text.RegularExpressions;
using LitJson;
using DG.Tweening;

namespace Main_UI
{
    public class RoomShare : HFGenerateBase
    {
        public ChannelPanel getRoomSelectController;
        public GameObject PanelMask;
        public InputField searchroomtxt;
        public Dropdown dropdown;

        public ShowSecletAllSpacePanel ShowSecletAllSpacePanel;

        public GameObject SpaceNullTip;

        public Button spaceSearchButton;

        public InputField spaceSearchInputField;

        public Button noSpaceCodeBut;

        public GameObject firstLoginPanel;

        public Text firstLoginTipText;

        public Text firstLoginTipSpaceCodeTip;

        public Text firstLoginTipSpaceCode;

        public Button firstLoginTipSpaceCodeCopyButton;

        /// <summary>
        /// Throttle flag shared by all search paths: set when a request starts and cleared only by
        /// ClearIsGetingRoom three seconds later, whether or not the request has finished.
        /// </summary>
        private bool isgetingroom = false;

        /// <summary>
        /// Slot order in ExtralDatas is fixed: 0 search field, 2 dropdown, 3 result list panel, 5
        /// empty-result tip, 6 to 8 the code search controls, 9 to 13 the first-login panel parts.
        /// Slot 1, the main search button, is read directly in Start.
        /// </summary>
        public override void Init()
        {
            searchroomtxt = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            dropdown = BaseMono.ExtralDatas[2].Target.GetComponent<Dropdown>();
            this.ShowSecletAllSpacePanel = BaseMono.ExtralDatas[3].Target.gameObject.GetILComponent<ShowSecletAllSpacePanel>();
            this.SpaceNullTip = BaseMono.ExtralDatas[5].Target.gameObject;
            this.spaceSearchButton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            this.spaceSearchInputField = BaseMono.ExtralDatas[7].Target.GetComponent<InputField>();
            this.noSpaceCodeBut = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            this.firstLoginPanel = BaseMono.ExtralDatas[9].Target.gameObject;
            this.firstLoginTipText = BaseMono.ExtralDatas[10].Target.GetComponent<Text>();
            this.firstLoginTipSpaceCodeTip = BaseMono.ExtralDatas[11].Target.GetComponent<Text>();
            this.firstLoginTipSpaceCode = BaseMono.ExtralDatas[12].Target.GetComponent<Text>();
            this.firstLoginTipSpaceCodeCopyButton = BaseMono.ExtralDatas[13].Target.GetComponent<Button>();
        }

        public override void Awake()
        {
        }

        public override void OnEnable()
        {
            // Refresh clears the search text and reloads the first-login tip each time the panel
            // is enabled.
            Refresh();
            // The placeholder follows the dropdown mode: index 0 uses key t0 and index 1 uses key
            // t1; any other index leaves the placeholder unchanged.
            switch (dropdown.value)
            {
                case 0:
                    searchroomtxt.placeholder.GetComponent<Text>().text =
                        LanguageDataBase.GetLanguageString("DropdownShowText", "t0");
                    break;
                case 1:
                    searchroomtxt.placeholder.GetComponent<Text>().text =
                        LanguageDataBase.GetLanguageString("DropdownShowText", "t1");
                    break;
            }

            // Rewrites the caption from the selected option so it shows the current choice after
            // the language strings change.
            dropdown.captionText.text = dropdown.options[dropdown.value].text;
        }

        public override void Start()
        {
            // Pressing submit in either input field has the same effect as clicking its search
            // button.
            searchroomtxt.onSubmit.AddListener(delegate(string str) { BaseMono.ExtralDatas[1].Target.GetComponent<Button>().onClick.Invoke(); });
            spaceSearchInputField.onSubmit.AddListener(delegate(string str) { spaceSearchButton.onClick.Invoke(); });
            this.firstLoginTipSpaceCodeCopyButton.onClick.AddListener(delegate {
                // Nothing is copied and no message appears while the loaded space code is empty.
                if (ExtralUtils.IsNullOrEmpty(this.firstLoginTipSpaceCode.text))
                {
                    return;
                }
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_19"), InfoColor.green, 3);
                GUIUtility.systemCopyBuffer = this.firstLoginTipSpaceCode.text;
            });
            BaseMono.ExtralDatas[1].Target.GetComponent<Button>().onClick.AddListener(delegate()
            {
                // A short text in code mode only shows a warning here; GetSharedRoom then returns
                // early on its own length check, so no request is sent. For example, "abc12" (5
                // characters) with dropdown 0 shows the warning and stops.
                if (searchroomtxt.text.Length < 6 && dropdown.value == 0)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_12"), InfoColor.magenta, 5);
                }
                GetSharedRoom(searchroomtxt.text);
            });

            this.spaceSearchButton.onClick.AddListener(delegate()
            {
                // This length check runs on the raw text, before spaces are removed. For example,
                // "12 345 " passes with 7 characters, but SearchByCode strips it to "12345" and
                // then shows its own too-short message.
                if (spaceSearchInputField.text.Length < 6)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_12"), InfoColor.magenta, 5);
                    return;
                }
                SearchByCode(spaceSearchInputField.text);
            });

            // The no-code button reloads the first-login tip content on demand, in the same way as
            // Refresh does.
            this.noSpaceCodeBut.onClick.AddListener(new UnityAction(ShowFirstLoginPanel));

            dropdown.onValueChanged.AddListener(delegate(int index)
            {
                switch (index)
                {
                    case 0:
                        searchroomtxt.placeholder.GetComponent<Text>().text =
                            LanguageDataBase.GetLanguageString("DropdownShowText", "t0");
                        break;
                    case 1:
                        searchroomtxt.placeholder.GetComponent<Text>().text =
                            LanguageDataBase.GetLanguageString("DropdownShowText", "t1");
                        break;
                }
                // Keeps the caption in sync with the newly chosen option.
                dropdown.captionText.text = dropdown.options[index].text;
            });
            // The mask comes from slot 3 of the channel panel, so getRoomSelectController must be
            // assigned before Start runs.
            PanelMask = getRoomSelectController.BaseMono.ExtralDatas[3].Target.gameObject;
        }

        void Refresh()
        {
            searchroomtxt.text = "";
            ShowFirstLoginPanel();
        }

        /// <summary>
        /// While a search is in progress this method does nothing and shows nothing. In code mode,
        /// text under 6 characters is dropped silently; keyword mode accepts any length and leaves
        /// the checks to SearchByString.
        /// </summary>
        public void GetSharedRoom(string token)
        {
            //防止玩家疯狂点击搜索按钮
            if (isgetingroom == false)
            {
                switch (dropdown.value)
                {
                    case 0:
                        if (token.Length < 6)
                        {
                            return;
                        }
                        SearchByCode(token);
                        break;
                    case 1:
                        SearchByString(token);
                        break;
                }
            }
        }

        /// <summary>
        /// 通过分享码搜索空间并返回对应的空间信息
        /// </summary>
        /// <param name="token"></param>
        public void SearchByCode(string token)
        {
            //防止玩家疯狂点击搜索按钮
            if (isgetingroom == false)
            {
                // All whitespace is removed before the length check, so only 6 or more non-space
                // characters start a request.
                token = Regex.Replace(token, @"\s", "");
                if (token.Length >= 6)
                {
                    // The flag is set before the coroutine starts, so a second click in the same
                    // frame already gets the busy message.
                    isgetingroom = true;
                    GUIManager.Instance.StartCoroutine(IE_GetSharedRoomByCode(token));
                    GUIManager.Instance.StopCoroutine(ClearIsGetingRoom());
                    // Starts the three-second timer that clears isgetingroom, which allows the
                    // next search.
                    GUIManager.Instance.StartCoroutine(ClearIsGetingRoom());
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_0"), InfoColor.magenta, 5);
                }
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_1"), InfoColor.white, 3);
            }
        }

        /// <summary>
        /// 模糊查询方法
        /// </summary>
        /// <param name="token"></param>
        public void SearchByString(string token)
        {
            //防止玩家疯狂点击搜索按钮
            if (isgetingroom == false)
            {
                // Keyword search only needs one non-space character after whitespace is removed;
                // an all-space keyword shows the empty-input message.
                token = Regex.Replace(token, @"\s", "");
                if (!String.IsNullOrEmpty(token))
                {
                    isgetingroom = true;
                    GUIManager.Instance.StartCoroutine(IE_GetSharedRoomByString(token));
                    GUIManager.Instance.StopCoroutine(ClearIsGetingRoom());
                    GUIManager.Instance.StartCoroutine(ClearIsGetingRoom());
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(
                        LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_9"),
                        InfoColor.magenta, 5);
                }
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_1"), InfoColor.white, 3);
            }
        }

        /// <summary>
        /// Timer that clears isgetingroom after 3 seconds, whatever the state of the request.
        /// </summary>
        IEnumerator ClearIsGetingRoom()
        {
            yield return new WaitForSeconds(3f);
            isgetingroom = false;
        }

        //通过关键字模糊搜索房间
        IEnumerator IE_GetSharedRoomByString(string token)
        {
            // The keyword is URL-escaped and sent with the current avatar id, and the shared token
            // suffix is appended.
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/fuzzyselectroom?user_id=" + mStaticThings.I.mAvatarID + "&keyword=" + UnityWebRequest.EscapeURL(token);
            url += mStaticThings.urltokenfix;
            UnityWebRequest request = UnityWebRequest.Get(url);

            yield return request.SendWebRequest();
            // On a transport error the request is disposed and the coroutine ends after logging
            // the error text for the user.
            if (request.error != null)
            {
                Debug.LogWarning("Room Server get /shareroom error");
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_2") + request.error, InfoColor.magenta, 6);
                request.Dispose();
                yield break;
            }

            string text = request.downloadHandler.text;
            request.Dispose();
            JsonData getinfo = JsonMapper.ToObject(text);
            // The server signals success with the info value "sucess" in this endpoint, spelled
            // that way in the comparison.
            if (mStaticDataFunc.CheckJsonData(getinfo["info"]) == "sucess")
            {
                // The space mask is shown only when results exist, and the empty tip below is
                // shown only when there are none, so exactly one of them is active.
                getRoomSelectController.SpaceMask.SetActive(getinfo["data"].Count != 0);

                // The list panel is switched to search state before CreatList builds entries from
                // the whole response.
                this.ShowSecletAllSpacePanel.SpaceState = SelectSpaceState.search;

                this.ShowSecletAllSpacePanel.CreatList(getinfo);

                SpaceNullTip.SetActive(getinfo["data"].Count == 0);

                this.ShowSecletAllSpacePanel.ShowOrHideSecletAllSpacePanel(true, LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUISpaceShowPanel_3"));
            }
            else if (mStaticDataFunc.CheckJsonData(getinfo["info"]) == "noroom")
            {
                PanelMask.SetActive(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_3"), InfoColor.magenta, 6);
            }
            else
            {
                PanelMask.SetActive(false);
                GameManager.Instance.infoController.InfoLog(
                    LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_4") +
                    getinfo["info"].ToString(), InfoColor.magenta, 6);
            }
        }

        //通过分享码搜索房间
        IEnumerator IE_GetSharedRoomByCode(string token)
        {
            // The code is placed in the query without escaping; SearchByCode has already removed
            // its whitespace.
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsharerooms?token=" + token;
            url += mStaticThings.urltokenfix;
            UnityWebRequest request = UnityWebRequest.Get(url);

            yield return request.SendWebRequest();
            if (request.error != null)
            {
                PanelMask.SetActive(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_2") + request.error, InfoColor.magenta, 6);
                request.Dispose();
                yield break;
            }

            string text = request.downloadHandler.text;
            request.Dispose();
            JsonData getinfo = JsonMapper.ToObject(text);
            // Success here is info "ok". Only the first element of "data" is used, turned into a
            // UI_RoomInfo and passed to GetRoomStatus.
            if (mStaticDataFunc.CheckJsonData(getinfo["info"]) == "ok")
            {
                PanelMask.SetActive(true);
                GetRoomStatus(JsonMapper.ToObject<UI_RoomInfo>(getinfo["data"][0].ToJson()));
            }
            else if (mStaticDataFunc.CheckJsonData(getinfo["info"]) == "noroom")
            {
                PanelMask.SetActive(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_3"), InfoColor.magenta, 6);
            }
            else
            {
                PanelMask.SetActive(false);
                GameManager.Instance.infoController.InfoLog(
                    LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_4") +
                    getinfo["info"].ToString(), InfoColor.magenta, 6);
            }
        }

        /// <summary>
        /// Decides how to open the space page for a found room. The room's socket server address
        /// selects between opening the page at once and first asking that server for the avatars in
        /// the room's first room.
        /// </summary>
        public void GetRoomStatus(UI_RoomInfo roominfo)
        {
            string ip = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_socketioserver);
            string roomId = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_firstroom);
            // A local-loopback server address skips the avatar request and posts the open-page
            // message right away with the room's token.
            if (ip.Contains("127.0.0.1"))
            {
                OneParamMsg.AutoAllocate((int)MsgEnum_ChannelUI.OpenSpaceInfoPage, new RoomButtonItem { roomInfo = roominfo, nowtoken = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_token) });
                PanelMask.SetActive(false);
            }
            else
            {
                mStaticDataFunc.GetSpaceAvatars(ip, roomId,
                    delegate(WebResponse res)
                    {
                        // The mask is hidden as soon as the avatar reply arrives, on success and
                        // on error alike.
                        PanelMask.SetActive(false);
                        if (res.Error == null)
                        {
                            JsonData info = JsonMapper.ToObject(res.txt);
                            // The list is cleared on each reply, so it only holds the avatar ids
                            // from the latest room that was queried.
                            avatarlist.Clear();
                            foreach (JsonData ava in info["alist"])
                            {
                                avatarlist.Add(mStaticDataFunc.CheckJsonData(ava["id"]));
                            }
                            OneParamMsg.AutoAllocate((int)MsgEnum_ChannelUI.OpenSpaceInfoPage,
                                new RoomButtonItem
                                {
                                    roomInfo = roominfo,
                                    nowtoken = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_token)
                                });
                        }
                        else
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_5") + res.Error, InfoColor.magenta, 6);
                        }
                    });
            }
        }

        /// <summary>
        /// Avatar ids from the last successful GetRoomStatus reply, filled from the "alist" array's
        /// "id" values.
        /// </summary>
        List<string> avatarlist = new List<string>();

        /// <summary>
        /// 加载首次登陆提示窗口的内容
        /// </summary>
        public void ShowFirstLoginPanel()
        {
            // Runs on BaseMono rather than the GUI manager, so the load belongs to this panel's
            // own object.
            BaseMono.StartCoroutine(LoadIniConfigFile(mStaticThings.I.spaceMiddlePlatformConfigInfo));
        }

        /// <summary>
        /// 加载配置文件的方法
        /// </summary>
        IEnumerator LoadIniConfigFile(string mPath, float delayTime = 0)
        {
            // With the default delay of 0 the request starts without a timed wait.
            yield return new WaitForSeconds(delayTime);

            // Only paths starting with "http" (which includes https) are fetched; any other config
            // path leaves the tip texts unchanged.
            if (!mPath.StartsWith("http"))
            {
                yield break;
            }

            // The config endpoint is the configured path with "/data" appended, requested with the
            // api key and token headers and version "2".
            mPath += "/data";
            using (UnityWebRequest uwr = UnityWebRequest.Get(mPath))
            {
                uwr.SetRequestHeader("apikey", mStaticThings.apikey);
                uwr.SetRequestHeader("apitoken", mStaticThings.apitoken);
                uwr.SetRequestHeader("version", "2");
                yield return uwr.SendWebRequest();

                // On error the tip panel keeps whatever text it had before.
                if (!String.IsNullOrEmpty(uwr.error))
                {
                    uwr.Dispose();
                }
                else
                {
                    Debug.Log("获取firstCodeTip" + uwr.downloadHandler.text);
                    JsonData info = JsonMapper.ToObject(uwr.downloadHandler.text);
                    // The space code comes from data.dataContent.spaceCode, and the copy button is
                    // visible only when that code is non-empty.
                    this.firstLoginTipSpaceCode.text = info["data"]["dataContent"]["spaceCode"].ToString();
                    if (ExtralUtils.IsNullOrEmpty(this.firstLoginTipSpaceCode.text))
                    {
                        this.firstLoginTipSpaceCodeCopyButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        this.firstLoginTipSpaceCodeCopyButton.gameObject.SetActive(true);
                    }
                    // Only English and Chinese have tip and label fields in the config; every
                    // other language leaves both texts as they were.
                    switch (mStaticThings.I.NowLanguageType)
                    {
                        case LanguageType.en:
                            this.firstLoginTipText.text = info["data"]["dataContent"]["Firstlogin_en"].ToString();
                            this.firstLoginTipSpaceCodeTip.text = info["data"]["dataContent"]["spaceCodeName_en"].ToString();
                            break;
                        case LanguageType.ch:
                            this.firstLoginTipText.text = info["data"]["dataContent"]["Firstlogin_ch"].ToString();
                            this.firstLoginTipSpaceCodeTip.text = info["data"]["dataContent"]["spaceCodeName_ch"].ToString();
                            break;
                        case LanguageType.fr:
                            break;
                        case LanguageType.de:
                            break;
                        case LanguageType.ja:
                            break;
                        case LanguageType.ru:
                            break;
                        case LanguageType.es:
                            break;
                        case LanguageType.it:
                            break;
                        case LanguageType.tr:
                            break;
                        case LanguageType.th:
                            break;
                        case LanguageType.vn:
                            break;
                        case LanguageType.ind:
                            break;
                        case LanguageType.id:
                            break;
                        case LanguageType.pl:
                            break;
                        case LanguageType.nl:
                            break;
                        case LanguageType.ph:
                            break;
                        case LanguageType.pt:
                            break;

                    }

                    uwr.Dispose();
                }
            }
        }
    }
}
