/*
 * Runs a space-selection screen. Init binds widgets from the host's ExtralDatas slots, Start wires
 * the buttons and three toggles, and OnEnable asks for the user's history and collection room
 * lists once the login identifiers exist. GetGroups takes the group list, restores the per-avatar
 * saved group index, and applies that group through SetGroup (file server settings, hide-avatar
 * flag, resource button) only when the index, avatar or token has changed. It then checks whether
 * the group has rooms and starts the LoadAvatarConfig → GetChooseAvatartIcon → LoadPic chain,
 * which puts the chosen avatar's icon on both info buttons. The properties at the top store
 * nothing here: they forward to the login controller on GameManager, so group settings are shared
 * state.
 */
using FrameWork;
using LitJson;
using Main_UI;
using UnityEngine;
using UnityEngine.UI;
using MELTAVIA.Net;
using UnityEngine.Events;
using MELTAVIA.Caches;

namespace Main_UI
{
    public class SelectMySpace : HFGenerateBase
    {
        /// <summary>
        /// KODENALBED and the string properties after it all pass their get and set straight to
        /// GameManager.Instance.userLoginController. When SetGroup writes them, it updates the
        /// values that other code reads from the controller.
        /// </summary>
        public bool KODENALBED
        {
            get
            {
                return GameManager.Instance.userLoginController.KODENALBED;
            }
            set
            {
                GameManager.Instance.userLoginController.KODENALBED = value;
            }
        }
        public string nowsingle
        {
            get
            {
                return GameManager.Instance.userLoginController.nowsingle;
            }
            set
            {
                GameManager.Instance.userLoginController.nowsingle = value;
            }
        }

        public string nowfilekind
        {
            get
            {
                return GameManager.Instance.userLoginController.nowfilekind;
            }
            set
            {
                GameManager.Instance.userLoginController.nowfilekind = value;
            }
        }

        public string nowfileserver
        {
            get
            {
                return GameManager.Instance.userLoginController.nowfileserver;
            }
            set
            {
                GameManager.Instance.userLoginController.nowfileserver = value;
            }
        }

        public string nowfielurl
        {
            get
            {
                return GameManager.Instance.userLoginController.nowfielurl;
            }
            set
            {
                GameManager.Instance.userLoginController.nowfielurl = value;
            }
        }

        public string nowkodname
        {
            get
            {
                return GameManager.Instance.userLoginController.nowkodname;
            }
            set
            {
                GameManager.Instance.userLoginController.nowkodname = value;
            }
        }

        public string nowkodpass
        {
            get
            {
                return GameManager.Instance.userLoginController.nowkodpass;
            }
            set
            {
                GameManager.Instance.userLoginController.nowkodpass = value;
            }
        }
        /// <summary>
        /// Init does not fill this, so it must be assigned before Start runs. Start reads its
        /// SpaceMask, and GetGroups calls SetEnableSelectRoomPanel on it.
        /// </summary>
        public ChannelPanel getRoomSelectController; // 获取房间控制器脚本

        public GameObject ResouceButtonRoot;//资源管理器按钮Root
        /// <summary>
        /// Start takes this from getRoomSelectController.SpaceMask. The public-space toggle and
        /// both "more" buttons turn it on before asking for a space list.
        /// </summary>
        private GameObject HideGroupMask; // 我的空间 选择列表 滑到其他物体 其他按钮可点击的遮照(走换成 切换页或者关闭时 置为活动)

        // 历史记录 收藏 公共空间
        public Button closeBtn; // 关闭按钮
        public InputField searchInputField;
        public Button searchBut;


        // 信息 
        public Button myInfoBut; // 我的信息按钮
        public Button spaceInfoBut; // 空间信息按钮
        public RawImage spaceInfoButRaw;
        public RawImage myInfoButRaw;

        // 历史记录 收藏
        public Button historyleftBut; // 历史记录 左按钮
        public ScrollRect historyListParent; // 历史记录列表 父物体
        public Button historyRightBut; // 历史记录 右按钮
        public Button collectLeftBut; // 收藏记录 左按钮
        public ScrollRect collectListParent; // 收藏记录列表 父物体
        public Button collectRightBut; // 收藏记录 右按钮
        public Button historyMore; // 历史记录 更多按钮
        public Button collectMore; // 收藏记录 更多按钮

        // 我的空间 公共空间 切换
        public Toggle PublicSpace; // 公共空间 切换开关
        public Toggle mySpace; // 我的空间 切换开关
        public Toggle organizationSpace; // 组别空间 切换开关
        public GameObject mySpacePanel; // 我的空间 主界面
        public GameObject organizationSpacePanel; // 组别空间 主界面
        public ShowSecletAllSpacePanel organizationSpaceCtrl; // 组别空间 分页控制脚本

        public GameObject HistoryNullTip;
        public GameObject CollectNullTip;

        public Text History;
        public Text Collect;
        public Text PageName;

        public RectTransform MidRectTransform;

        public GameObject NothingSpace;

        /// <summary>
        /// Start sets this to true. It is cleared once the history or the collection reply has any
        /// entries. The delayed timer callback in Start reads it to decide whether to switch to the
        /// public space.
        /// </summary>
        public bool isNotingSpaceState;

        /// <summary>
        /// Every field is bound by a fixed slot index into BaseMono.ExtralDatas, so the order must
        /// match the prefab's slot list. Slots 16 to 18 and 26 are not read here. A slot whose
        /// object lacks the component gives null from GetComponent.
        /// </summary>
        public override void Init()
        {
            //预制数据赋值
            closeBtn = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            searchInputField = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            searchBut = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            myInfoBut = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            // spaceInfoBut comes from slot 27, out of sequence with its neighbours. Both RawImages
            // are read from the same objects as their buttons, so LoadPic draws the avatar icon on
            // the buttons themselves.
            spaceInfoBut = BaseMono.ExtralDatas[27].Target.GetComponent<Button>();
            myInfoButRaw = myInfoBut.transform.GetComponent<RawImage>();
            spaceInfoButRaw = spaceInfoBut.transform.GetComponent<RawImage>();
            historyleftBut = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
            historyListParent = BaseMono.ExtralDatas[5].Target.GetComponent<ScrollRect>();
            historyRightBut = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            collectLeftBut = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            collectListParent = BaseMono.ExtralDatas[8].Target.GetComponent<ScrollRect>();
            collectRightBut = BaseMono.ExtralDatas[9].Target.GetComponent<Button>();
            historyMore = BaseMono.ExtralDatas[10].Target.GetComponent<Button>();
            collectMore = BaseMono.ExtralDatas[11].Target.GetComponent<Button>();
            mySpace = BaseMono.ExtralDatas[12].Target.GetComponent<Toggle>();
            organizationSpace = BaseMono.ExtralDatas[13].Target.GetComponent<Toggle>();
            mySpacePanel = BaseMono.ExtralDatas[14].Target.gameObject;
            organizationSpacePanel = BaseMono.ExtralDatas[15].Target.gameObject;
            HistoryNullTip = BaseMono.ExtralDatas[19].Target.gameObject;
            CollectNullTip = BaseMono.ExtralDatas[20].Target.gameObject;
            History = BaseMono.ExtralDatas[21].Target.GetComponent<Text>();
            Collect = BaseMono.ExtralDatas[22].Target.GetComponent<Text>();
            PageName = BaseMono.ExtralDatas[23].Target.GetComponent<Text>();
            MidRectTransform = BaseMono.ExtralDatas[24].Target.GetComponent<RectTransform>();
            ResouceButtonRoot = BaseMono.ExtralDatas[25].Target.gameObject;
            NothingSpace = BaseMono.ExtralDatas[28].Target.gameObject;
            PublicSpace = BaseMono.ExtralDatas[29].Target.GetComponent<Toggle>();

        }

        public override void Awake()
        {
        }
        /// <summary>
        /// Holds the group index that GetGroups last applied. Starting at -1 means the first call
        /// with any index from 0 up counts as a change and reaches SetGroup.
        /// </summary>
        int lastGroupIndex = -1;
        public override void Start()
        {
            // This one-off callback runs after a delay of 1000 on the timer manager, and the flag
            // is set to true just below. If neither list reply has cleared the flag by then and
            // the panel is still active, PublicSpace is switched on. That fires its listener,
            // which loads the public list.
            GameManager.Instance.timerManager.doOnce(1000, () =>
            {
                if (isNotingSpaceState && BaseMono.gameObject.activeInHierarchy)
                {
                    PublicSpace.isOn = true;
                }
            });
            isNotingSpaceState = true;
            // These two assignments have to come before the listeners below run. The public-space,
            // "more" and toggle handlers all use HideGroupMask and organizationSpaceCtrl.
            HideGroupMask = getRoomSelectController.SpaceMask;
            organizationSpaceCtrl = organizationSpacePanel.GetILComponent<ShowSecletAllSpacePanel>();

            closeBtn.onClick.AddListener(OnClickCloseBtn);

            // The arrow buttons call ChangeScrollRect with true for left and false for right, with
            // a step of 5 on the horizontal scrollbar. Only VR mode shows the arrows (see the end
            // of Start).
            historyleftBut.onClick.AddListener(() =>
            {
                mStaticDataFunc.ChangeScrollRect(historyListParent, true, 5, ScrollDir.horizontalScrollbar);
            });


            // spaceInfoBut gets two listeners: this scroll of the history list, and the settings
            // message added further down. Each click runs both, in the order they were registered.
            spaceInfoBut.onClick.AddListener(() =>
                {
                    mStaticDataFunc.ChangeScrollRect(historyListParent, true, 5, ScrollDir.horizontalScrollbar);
                });

            historyRightBut.onClick.AddListener(() =>
            {
                mStaticDataFunc.ChangeScrollRect(historyListParent, false, 5, ScrollDir.horizontalScrollbar);
            });

            collectLeftBut.onClick.AddListener(() =>
            {
                mStaticDataFunc.ChangeScrollRect(collectListParent, true, 5, ScrollDir.horizontalScrollbar);
            });

            collectRightBut.onClick.AddListener(() =>
            {
                mStaticDataFunc.ChangeScrollRect(collectListParent, false, 5, ScrollDir.horizontalScrollbar);
            });

            // Both info buttons send the same OpenSettingsPanel message. The bool payload is false
            // from the my-info button and true from the space-info button.
            myInfoBut.onClick.AddListener(() =>
            {
                OneParamMsg.AutoAllocate((int)MsgEnum_ChannelUI.OpenSettingsPanel, false);
            });
            spaceInfoBut.onClick.AddListener(() =>
            {
                OneParamMsg.AutoAllocate((int)MsgEnum_ChannelUI.OpenSettingsPanel, true);
            });

            // Switching this toggle on uses the default text colour and the ExtralDataObjs[2]
            // icon; switching it off uses white and ExtralDataObjs[3]. The children "MySpace" and
            // "icon" must exist, because Find returns null and the GetComponent call on it would
            // then throw.
            mySpace.onValueChanged.AddListener((bool ison) =>
            {
                if (ison)
                {
                    mySpace.transform.Find("MySpace").GetComponent<Text>().color = mStaticData.DefaultTextColor;
                    mySpace.transform.Find("icon").GetComponent<RawImage>().texture = BaseMono.ExtralDataObjs[2].Target as Texture;
                }
                else
                {
                    mySpace.transform.Find("MySpace").GetComponent<Text>().color = Color.white;
                    mySpace.transform.Find("icon").GetComponent<RawImage>().texture = BaseMono.ExtralDataObjs[3].Target as Texture;
                }

                // Only switching on sends First with the shared group data and hides the
                // organization controller's selection panel. mySpacePanel's visibility follows
                // ison either way.
                if (ison)
                {
                    OneParamMsg.AutoAllocate((int)MsgEnum_ChannelUI.First, mStaticData.groupData);
                    organizationSpaceCtrl.ShowOrHideSecletAllSpacePanel(false, "");
                }

                mySpacePanel.SetActive(ison);
            });

            // Uses the same on/off styling as mySpace, with ExtralDataObjs[0] and [1] as the
            // icons. ExchangeOrganizationSpace handles the panel visibility and group loading.
            organizationSpace.onValueChanged.AddListener((bool ison) =>
            {
                if (ison)
                {
                    organizationSpace.transform.Find("MySpace").GetComponent<Text>().color = mStaticData.DefaultTextColor;
                    organizationSpace.transform.Find("icon").GetComponent<RawImage>().texture = BaseMono.ExtralDataObjs[0].Target as Texture;
                }
                else
                {
                    organizationSpace.transform.Find("MySpace").GetComponent<Text>().color = Color.white;
                    organizationSpace.transform.Find("icon").GetComponent<RawImage>().texture = BaseMono.ExtralDataObjs[1].Target as Texture;
                }

                ExchangeOrganizationSpace(ison);
            });

            // The mask is raised only when the toggle turns on, but GetPublicSpaceList is called
            // on both the on and the off change. This toggle swaps two child objects, "iconon" and
            // "iconoff", instead of changing a texture.
            PublicSpace.onValueChanged.AddListener((bool ison) =>
            {
                if (ison)
                {
                    HideGroupMask.SetActive(true);
                    PublicSpace.transform.Find("MySpace").GetComponent<Text>().color = mStaticData.DefaultTextColor;
                    PublicSpace.transform.Find("iconon").gameObject.SetActive(true);
                    PublicSpace.transform.Find("iconoff").gameObject.SetActive(false);
                }
                else
                {
                    PublicSpace.transform.Find("MySpace").GetComponent<Text>().color = Color.white;
                    PublicSpace.transform.Find("iconon").gameObject.SetActive(false);
                    PublicSpace.transform.Find("iconoff").gameObject.SetActive(true);
                }
                organizationSpaceCtrl.GetPublicSpaceList();
            });
            // Both "more" buttons raise the mask and ask the organization controller for the full
            // history or collection list.
            historyMore.onClick.AddListener(() =>
            {
                HideGroupMask.SetActive(true);
                organizationSpaceCtrl.GetHistorySpaceList();
            });

            collectMore.onClick.AddListener(() =>
            {
                HideGroupMask.SetActive(true);
                organizationSpaceCtrl.GetCollectSpaceList();
            });


            // VR mode gives the middle area wider side offsets (95 and -175, against 65 and -117)
            // and shows the four arrow buttons. Outside VR the arrows are hidden, and the lists
            // are scrolled directly.
            if (mStaticThings.I.isVRApp)
            {
                MidRectTransform.offsetMin = new Vector2(95, 0);
                MidRectTransform.offsetMax = new Vector2(-175, 0);
                historyleftBut.gameObject.SetActive(true);
                historyRightBut.gameObject.SetActive(true);
                collectLeftBut.gameObject.SetActive(true);
                collectRightBut.gameObject.SetActive(true);
            }
            else
            {
                MidRectTransform.offsetMin = new Vector2(65, 0);
                MidRectTransform.offsetMax = new Vector2(-117, 0);
                historyleftBut.gameObject.SetActive(false);
                historyRightBut.gameObject.SetActive(false);
                collectLeftBut.gameObject.SetActive(false);
                collectRightBut.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// If the avatar ID, API key or API token is null or empty, this returns before both the
        /// list requests and base.OnEnable. Nothing is fetched until login has filled all three.
        /// </summary>
        public override void OnEnable()
        {
            if (mStaticThings.I.mAvatarID.IsNullOrEmpty() || mStaticThings.apikey.IsNullOrEmpty() || mStaticThings.apitoken.IsNullOrEmpty())
            {
                return;
            }

            GetHistoryAndCollectRoomInfo();
            base.OnEnable();
        }

        public override void Update()
        {
        }
        // 组别空间切换界面
        public void ExchangeOrganizationSpace(bool ison)
        {
            // The panel follows the toggle. Only switching on fetches the groups and opens the
            // selection panel, titled with a localized string from the language table.
            organizationSpacePanel.SetActive(ison);
            if (ison)
            {
                organizationSpaceCtrl.GetGroup();
                organizationSpaceCtrl.ShowOrHideSecletAllSpacePanel(true, LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUISpaceShowPanel_2"));
            }
        }

        // 关闭 按钮 事件
        public void OnClickCloseBtn()
        {
            // 如果当前是我的空间 关闭空间选择界面
            // 如果当前不是我的空间 切换到我的空间

            if (mySpacePanel.activeInHierarchy)
            {
                // When mySpacePanel is showing, closing sends the numeric messages 103, 100 and
                // 201, then removes the click listeners from the history and collection entries.
                // Otherwise the screen goes back to my space.
                OneParamMsg.AutoAllocate(103, false);
                OneParamMsg.AutoAllocate(100, true);
                OneParamMsg.AutoAllocate(201, "");

                ClearSpaceButtons(historyListParent.content);
                ClearSpaceButtons(collectListParent.content);
            }
            else
            {
                // Setting isOn fires the mySpace listener only if the value actually changes, so
                // the next lines repeat what that listener does. The switch then also happens when
                // the toggle was already on.
                mySpace.isOn = true;
                OneParamMsg.AutoAllocate((int)MsgEnum_ChannelUI.First, mStaticData.groupData);
                organizationSpaceCtrl.ShowOrHideSecletAllSpacePanel(false, "");
                mySpacePanel.SetActive(true);
            }
        }
        /// <summary>
        ///  方法里内容由服务器而定
        /// activeandenabled 启用状态
        /// enabled 启用状态
        /// group_name 组名字
        /// group_order "1"//顺序
        /// vr_group_beizhu null??
        /// vr_group_enabled 启用状态
        /// vr_group_fileserver 
        /// vr_group_fileurl
        /// vr_group_filemax
        /// vr_group_fileext 支持的类型
        /// vr_group_filekind 文件系统的类型
        /// vr_group_filepath 文件系统的路径 {"vr_group_filepath":"\/vsvr\/group1"}
        /// vr_group_id 组别的id  带上这个字段去获得 此组别，对应的空间记录
        /// vr_group_linkroomid  ""//关联的room id
        /// </summary>
        /// <param name="msg">返回消息 包含所有组别 的json data</param>
        /// 
        public void GetGroups(JsonData msg)
        {
            // If getGroupIndex is above 4, this call resets it to 0 and returns without touching
            // the UI. It is also reset after any room-count reply that carries text.
            if (getGroupIndex > 4)
            {
                getGroupIndex = 0;
                return;
            }
            getRoomSelectController.SetEnableSelectRoomPanel(false);
            JsonData jsdata = msg;
            // The saved index under "SaveGroup" plus the avatar ID is used only if it is below the
            // number of groups in msg. For example, a saved 3 with two groups falls back to 0 and
            // overwrites the saved value.
            if (PlayerPrefs.HasKey("SaveGroup" + mStaticThings.I.mAvatarID) && PlayerPrefs.GetInt("SaveGroup" + mStaticThings.I.mAvatarID) < jsdata.Count)
            {
                mStaticData.groupIndex = PlayerPrefs.GetInt("SaveGroup" + mStaticThings.I.mAvatarID);

            }
            else
            {
                mStaticData.groupIndex = 0;
                PlayerPrefs.SetInt("SaveGroup" + mStaticThings.I.mAvatarID, 0);
            }
            // SetGroup runs only when the index, avatar ID or API token differs from the last
            // applied values. Repeated calls for the same login therefore skip the file-explorer
            // login. The remembered values are updated before SetGroup is called.
            if (lastGroupIndex != mStaticData.groupIndex || mStaticThings.I.mAvatarID != saveOldMavavtarID || mStaticThings.apitoken != SaveOldtoken)
            {
                saveOldMavavtarID = mStaticThings.I.mAvatarID;
                SaveOldtoken = mStaticThings.apitoken;
                lastGroupIndex = mStaticData.groupIndex;
                SetGroup(jsdata[mStaticData.groupIndex]);
            }
            // The index was chosen from msg's count but is used on mStaticData.groupData, so
            // groupData needs an entry at that index. Without a vr_group_id, the method returns
            // here and skips the activation and avatar loading below.
            if (mStaticData.groupData[mStaticData.groupIndex] != null)
            {
                if (mStaticData.groupData[mStaticData.groupIndex] == null || mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"] == null)
                {
                    return;
                }
                // The room-count request shows the organization toggle only when info is "ok" and
                // the first data entry has a vr_rooms_id. In every other case with text it is
                // hidden. Parse errors inside the callback are logged, not rethrown.
                mStaticDataFunc.GetGroupSpaceCount(mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"].ToString(), (WebResponse res) =>
                {
                    try
                    {
                        if (res.txt != null)
                        {
                            JsonData resjson = JsonMapper.ToObject(res.txt);
                            if (resjson["info"].CheckJsonData() == "ok")
                            {
                                if (resjson["data"].Count > 0 && resjson["data"][0]["vr_rooms_id"] != null)
                                {
                                    organizationSpace.gameObject.SetActive(true);

                                }
                                else
                                {
                                    organizationSpace.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                organizationSpace.gameObject.SetActive(false);
                                Debug.LogWarning("NoPass On /apiversion/getrooms");
                            }
                            getGroupIndex = 0;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("报错信息" + e);
                    }
                });
            }

            // These lines are reached only when the group-data checks above did not return. They
            // make sure the host object is active, then load the avatar configuration.
            BaseMono.gameObject.SetActive(true);
            BaseMono.gameObject.SetActive(true);
                LoadAvatarConfig();

        }

        string saveOldMavavtarID;
        string SaveOldtoken;

        /// <summary>
        /// Each child entry must have a first child with the path IconPanel/IconMask/Icon carrying
        /// a Button. Only that button's listeners are removed; the entries stay in place.
        /// </summary>
        private void ClearSpaceButtons(Transform buttonroot)
        {
            int buttonCount = buttonroot.childCount;
            for (int i = 0; i < buttonCount; i++)
            {
                buttonroot.GetChild(i).GetChild(0).Find("IconPanel/IconMask/Icon").GetComponent<Button>().onClick.RemoveAllListeners();
            }

        }

        public void SetGroup(JsonData jsd)
        {
            // If any of these five keys is null, nothing is applied. None of the shared settings,
            // flags or group ID change.
            if (jsd["vr_group_id"] == null ||
                jsd["vr_group_fileserver"] == null ||
                jsd["vr_group_fileurl"] == null ||
                jsd["vr_group_filekind"] == null ||
                jsd["user_group_enabled"] == null)
            {
                return;
            }
            // These locals shadow the properties of the same names. The this. assignments further
            // down push the processed values to the login controller.
            string nowfileserver = jsd["vr_group_fileserver"].CheckJsonData();// 文件服务器 地址
            string nowfielurl = jsd["vr_group_fileurl"].CheckJsonData();// 文件地址
            string nowfilekind = jsd["vr_group_filekind"].CheckJsonData();//默认读取能力
            string nowenabled = jsd["user_group_enabled"].CheckJsonData();// 组是否打开了KOD功能
            mStaticThings.I.GrouplinkedroomID = jsd["vr_group_linkroomid"].CheckJsonData();// 组关联的空间信息
            // Only the exact string "1" enables the file-explorer feature; any other value
            // disables it.
            if (nowenabled == "1")
            {
                KODENALBED = true;
            }
            else
            {
                KODENALBED = false;
            }

            nowsingle = jsd["user_group_single"].CheckJsonData();//独立还是共享KOD 的单机版
            if (nowfileserver.Contains("@"))
            {
                var arr = nowfileserver.Split('@');
                nowfileserver = arr[0] + mStaticThings.I.now_ServerURL + arr[1];
            }
            if (nowfielurl.Contains("@"))
            {
                var arr = nowfielurl.Split('@');
                nowfielurl = arr[0] + mStaticThings.I.now_ServerURL + arr[1];
            }
            this.nowfileserver = nowfileserver;
            this.nowfielurl = nowfielurl;
            this.nowfilekind = nowfilekind;

            nowkodname = jsd["user_group_name"].CheckJsonData();// KOD 账户 是 组内每个账户统一的账户
            nowkodpass = jsd["user_group_pass"].CheckJsonData();// KOD 账户 是 组内每个账户统一的账户
            // enhide is reset first, so a group without the flag clears a value left by an earlier
            // group. SendAvatar ends up true unless the group enables hiding and this avatar's
            // saved "SendAvatar" value is not 1. The first time, that value is saved as 1.
            mStaticThings.I.enhide = false;
            if (jsd["user_group_enhide"] != null)// 这样组 是否有 隐藏自己的功能
            {
                if (jsd["user_group_enhide"].CheckJsonData() == "1")
                {
                    mStaticThings.I.enhide = true;
                    if (PlayerPrefs.HasKey("SendAvatar" + mStaticThings.I.mAvatarID))
                    {
                        mStaticThings.I.SendAvatar = PlayerPrefs.GetInt("SendAvatar" + mStaticThings.I.mAvatarID) == 1 ? true : false;
                    }
                    else
                    {
                        mStaticThings.I.SendAvatar = true;
                        PlayerPrefs.SetInt("SendAvatar" + mStaticThings.I.mAvatarID, 1);
                    }
                }
                else
                {
                    mStaticThings.I.SendAvatar = true;
                }
            }
            else
            {
                mStaticThings.I.SendAvatar = true;
            }

            // When enabled, this logs into the explorer with the processed server values and
            // resets its trytime. The resource button root is shown or hidden to match the flag.
            if (KODENALBED)
            {
                Debug.Log("加载资源管理器");
                KodExplorerVRController.I.KODLogin(nowfileserver, nowfielurl, nowkodname, nowkodpass);
                KodExplorerVRController.I.trytime = 0;
                ResouceButtonRoot.SetActive(true);

            }
            else
            {

                ResouceButtonRoot.SetActive(false);
            }
            // now_groupid is set last. LoadAvatarConfig puts it into its request URL, so that call
            // has to come after SetGroup.
            mStaticThings.I.now_groupid = jsd["vr_group_id"].CheckJsonData();

        }
        private int getGroupIndex = 0;

        /// <summary>
        /// This guards GetHistoryAndCollectRoomInfo against overlapping calls: it is set on entry
        /// and cleared by a short timer.
        /// </summary>
        private bool isGetHistoryandCollect = false;

        private int TryCount;

        /// <summary>
        /// LoadAvatarConfig returns immediately once this is above 5.
        /// </summary>
        private int index;


        // 请求 历史记录 数据
        public void GetHistoryAndCollectRoomInfo()
        {
            if (isGetHistoryandCollect)
                return;

            isGetHistoryandCollect = true;

            // The timer has a delay of 1, so any call made before it fires returns early at the
            // check above. This stops a repeated OnEnable from sending the two list requests
            // twice.
            GameManager.Instance.timerManager.doOnce(1, () =>
            {
                isGetHistoryandCollect = false;
            });


            // The requests go out only while the host object is active in the hierarchy. If it is
            // not, nothing is requested, and the guard still clears through the timer.
            if (BaseMono.gameObject.activeInHierarchy)
            {
                        mStaticDataFunc.GetMySpace(myRoominfoEventKind.historylist, (JsonData msg) =>
                        {

                            if (msg == null)
                            {
                                return;
                            }
                            var data = msg["data"];
                            if (data == null)
                            {
                                return;
                            }
                            // JsonData.Count throws when the node is neither an array nor an
                            // object. This probe turns a malformed data value into a logged error
                            // and an early return.
                            try
                            {
                                var datasize = data.Count;
                            }
                            catch 
                            {
                                Debug.LogError("获取历史记录出错");
                                return;
                            }

                            // An empty list hides the "more" button and shows the empty tip. Any
                            // entries clear isNotingSpaceState, which stops the delayed switch to
                            // the public space, and hide NothingSpace.
                            if (msg["data"].Count == 0)
                            {
                                historyMore.gameObject.SetActive(false);
                            }
                            else
                            {
                                isNotingSpaceState = false;
                                NothingSpace.gameObject.SetActive(false);
                            }

                            HistoryNullTip.SetActive(msg["data"].Count == 0);

                            mStaticDataFunc.CreatRoomList(msg, historyListParent.content, () =>
                            {
                                getRoomSelectController.SetLoadingPanelEnabled(false);
                                // "More" is shown when the entries' count times (spacing plus the
                                // first entry's width) reaches the viewport width. For example, 6
                                // entries with spacing 10 and width 150 give 960, so "more" shows
                                // in a 900-wide view. The count check comes first, so GetChild(0)
                                // is never read on an empty list.
                                if (msg["data"].Count != 0 && (msg["data"].Count) * ((historyListParent.content.GetComponent<HorizontalLayoutGroup>().spacing + (historyListParent.content.GetChild(0) as RectTransform).rect.width)) >= (historyListParent.transform as RectTransform).rect.width)
                                {
                                    historyMore.gameObject.SetActive(true);
                                }
                                else
                                {
                                    historyMore.gameObject.SetActive(false);
                                }
                            }, "history");
                        });
                        // The collection reply follows the same steps as history, with its own tip
                        // and "more" button, and passes "collect" to CreatRoomList.
                        mStaticDataFunc.GetMySpace(myRoominfoEventKind.collectionlist, (JsonData msg) =>
                        {
                            if (msg == null)
                            {
                                return;
                            }

                            var data = msg["data"];
                            if (data == null)
                            {
                                return;
                            }
                            try
                            {
                                var datasize = data.Count;
                            }
                            catch
                            {
                                Debug.LogError("获取收藏记录出错");
                                return;
                            }

                            if (msg["data"].Count == 0)
                            {
                                collectMore.gameObject.SetActive(false);
                            }
                            else
                            {
                                isNotingSpaceState = false;
                                NothingSpace.gameObject.SetActive(false);
                            }

                            CollectNullTip.SetActive(msg["data"].Count == 0);
                            mStaticDataFunc.CreatRoomList(msg, collectListParent.content, () =>
                            {
                                getRoomSelectController.SetLoadingPanelEnabled(false);
                                if (msg["data"].Count != 0)
                                {
                                    // This uses the same width rule as the history list: count
                                    // times (spacing plus first entry width) compared with the
                                    // viewport width.
                                    if (((msg["data"].Count) * ((collectListParent.content.GetComponent<HorizontalLayoutGroup>().spacing + (collectListParent.content.GetChild(0) as RectTransform).rect.width))) >= (collectListParent.transform as RectTransform).rect.width)
                                    {
                                        collectMore.gameObject.SetActive(true);
                                    }
                                    else
                                    {
                                        collectMore.gameObject.SetActive(false);
                                    }
                                }
                                else
                                {
                                    collectMore.gameObject.SetActive(false);
                                }

                            }, "collect");
                        });



            }
        }

        /// <summary>
        /// Builds the getavatars URL from the server, API version, user ID, sex, app name, group
        /// ID, device name and token suffix. On a request error or a parse failure it stops
        /// silently. Otherwise it stores the reply in mStaticData.AvatarInfo and picks the icon.
        /// </summary>
        public void LoadAvatarConfig()
        {
            if (index > 5)
            {
                return;
            }
            WebRequest.GetTxt((mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getavatars"
                + "?userid=" + mStaticThings.I.mAvatarID + "&sex=" + mStaticThings.I.msex.ToString() + "&appname=" + VRSetVersionController.nowAppname + "&groupid=" + mStaticThings.I.now_groupid + "&device=" + mStaticThings.I.nowdevicename + mStaticThings.urltokenfix), null, (WebResponse msg) =>
            {
                if (!string.IsNullOrEmpty(msg.Error))
                {
                    return;
                }
                try
                {
                    mStaticData.AvatarInfo = JsonMapper.ToObject(msg.txt);
                }
                catch
                {
                    return;
                }
                GetChooseAvatartIcon();
            });
        }

        /// <summary>
        /// There are two paths. With no saved choice for this user, the first entry that has an ID
        /// is saved and used. Otherwise the entry matching the saved ID is used, and if no entry
        /// matches, nothing changes. The "ChooseGlbGender" key is shared, not stored per user.
        /// </summary>
        private void GetChooseAvatartIcon()
        {
            if (mStaticData.AvatarInfo == null || mStaticData.AvatarInfo["data"] == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("ChooseAvatarID" + mStaticThings.I.mAvatarID)))
            {
                for (int i = 0; i < mStaticData.AvatarInfo["data"].Count; i++)
                {
                    if (mStaticData.AvatarInfo["data"][i]["vr_avatars_id"] != null)
                    {
                        PlayerPrefs.SetString("ChooseGlbGender", mStaticData.AvatarInfo["data"][i]["vr_avatars_gender"].ToString());

                        PlayerPrefs.SetString("ChooseAvatarID" + mStaticThings.I.mAvatarID, mStaticData.AvatarInfo["data"][i]["vr_avatars_id"].ToString());
                        mStaticThings.I.aid = mStaticData.AvatarInfo["data"][i]["vr_avatars_id"].ToString();
                        mStaticThings.I.startaid = mStaticData.AvatarInfo["data"][i]["vr_avatars_id"].ToString();
                        LoadPic(mStaticData.AvatarInfo["data"][i]);

                        break;
                    }
                }
                return;
            }



            for (int i = 0; i < mStaticData.AvatarInfo["data"].Count; i++)
            {
                if (mStaticData.AvatarInfo["data"][i]["vr_avatars_id"] != null && PlayerPrefs.GetString("ChooseAvatarID" + mStaticThings.I.mAvatarID) == mStaticData.AvatarInfo["data"][i]["vr_avatars_id"].ToString())
                {
                    PlayerPrefs.SetString("ChooseGlbGender", mStaticData.AvatarInfo["data"][i]["vr_avatars_gender"].ToString());
                    mStaticThings.I.aid = mStaticData.AvatarInfo["data"][i]["vr_avatars_id"].ToString();
                    mStaticThings.I.startaid = mStaticData.AvatarInfo["data"][i]["vr_avatars_id"].ToString();
                    LoadPic(mStaticData.AvatarInfo["data"][i]);
                    break;
                }
            }
        }
        /// <summary>
        /// Holds the most recent cache request so OnDestroy can cancel it. Each LoadPic call for an
        /// http address replaces it.
        /// </summary>
        public WebRequest GetLocalWebRequest { get; private set; } // 下载图片

        public void LoadPic(JsonData AvatarjsonData)
        {
            var pic_url = AvatarjsonData["vr_avatars_icon"].CheckJsonData();
            var pic_name = AvatarjsonData["vr_avatars_name"].CheckJsonData();

            // The URL goes through four steps: an "@" is replaced by the server URL, one specific
            // accelerated storage host is swapped for another, a query asking for a 128 by 128
            // resize and centre crop is appended, and the icon is loaded only if the result starts
            // with "http".
            if (pic_url.Contains("@"))
            {
                var arr1 = pic_url.Split('@');
                pic_url = arr1[0] + mStaticThings.I.now_ServerURL + arr1[1];
            }

            if (pic_url.Contains("accelerate.aliyuncs") && pic_url.Contains("examplebucket"))
            {
                pic_url = pic_url.Replace("examplebucket.oss-accelerate.aliyuncs.com", "files.example");
            }

            pic_url = pic_url + "?image_process=resize,s_128/crop,mid,w_128,h_128";

            if (pic_url.StartsWith("http"))
            {
                // The cache key is the MD5 of the URL plus the name, so the same icon under two
                // names is cached twice.
                var cachePath = VRUtils.GetMD5(pic_url + pic_name);
                GetLocalWebRequest = LocalFileCache.GetLocalPath(pic_url, pic_name, cachePath, (WebResponse res) =>
                {
                    if (res.Error == null)
                    {
                        WebRequest.GetImg("File://" + res.localpath, (WebResponse res2) =>
                        {
                            if (res2.Error == null && res2.img != null)
                            {
                                // The old texture is destroyed before the new one is assigned.
                                // spaceInfoButRaw is given the same texture object, so both
                                // buttons show the new icon and a single destroy frees it.
                                if (myInfoButRaw.texture != null)
                                {
                                    GameObject.DestroyImmediate(myInfoButRaw.texture);
                                }
                                myInfoButRaw.texture = res2.img;
                                spaceInfoButRaw.texture = myInfoButRaw.texture;
                            }
                        });
                    }
                });


            }
        }
        /// <summary>
        /// Shows exactly one of the two panels: my space when IsShow is false, the organization
        /// panel when it is true.
        /// </summary>
        public void ShowOrHideSecletAllSpacePanel(bool IsShow)
        {
            mySpacePanel.SetActive(!IsShow);
            organizationSpacePanel.SetActive(IsShow);

        }

        /// <summary>
        /// Cancels any pending icon cache request before base teardown, so its callback does not
        /// write to destroyed images.
        /// </summary>
        public override void OnDestroy()
        {
            if (GetLocalWebRequest != null)
            {
                GetLocalWebRequest.Cancel();
            }

            base.OnDestroy();
        }

    }
}
