/*
 * Drives the channel selection screen and the join-room flow. Init resolves the child panels by
 * fixed index from BaseMono.ExtralDatas and hands each child controller a back-reference, and it
 * must run before any message arrives because HandleMsg and the mask helpers use those fields.
 * HandleMsg responds to MsgEnum_ChannelUI messages by refreshing group lists, toggling panels and
 * covering the changes with loading masks that delayed coroutines clear. MenuConnectWSRoom asks
 * the server for one room, copies its settings into mStaticThings.I and works out the socket and
 * HTTP server addresses. It then calls ConnectWSRoom, whose coroutine checks room occupancy
 * against a limit that the static vipNumber and IgnoreMaxNumberLimit can raise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameWork;
using HotFix_Project;
using LitJson;
using Main_UI;
using com.ootii.Messages;
using UnityEngine;

namespace Main_UI
{
    /// <summary>
    /// Awake publishes the instance in mStaticData.channelPanel, so other code reaches this
    /// controller through that static reference rather than by lookup.
    /// </summary>
    public class ChannelPanel : HFGenerateBaseMsg
    {
        public List<string> buttonstring = new List<string>();
        /// <summary>
        /// Maps a panel name to its GameObject for OpenPanel. Init fills it with Add, so a second
        /// Init on the same instance would throw on the duplicate keys.
        /// </summary>
        public Dictionary<string, GameObject> listPanel = new Dictionary<string, GameObject>();

        public GetGroups getGroups;
        public UI_RoomInfo roomInfoController;
        public SelectMySpace selectMySpace;
        public RoomShare roomShare;
        public ShowSecletAllSpacePanel showSecletAllSpacePanel;
        public SettingPanel setControl;
        public SpaceInfoPanel spaceInfoPanel;
        public GameObject SeclectPanel;
        public GameObject SpaceManagerPanel;
        public GameObject MySpacePanel;
        public GameObject ShowSecletAllSpacePanel;
        public GameObject SetPanel;
        public GameObject SpaceInfoPanel;
        public Transform BtnRoot;
        public GameObject PanelMask;
        public GameObject SpaceMask;
        /// <summary>
        /// When true, IE_ConnectWSRoom adds vipNumber to the room's maximum before it compares the
        /// current avatar count.
        /// </summary>
        public static bool IgnoreMaxNumberLimit;
        /// <summary>
        /// Overwritten from vr_rooms_vip each time MenuConnectWSRoom gets a successful room
        /// response, and read later by the static connect coroutine.
        /// </summary>
        public static int vipNumber;
        /// <summary>
        /// Handle of the pending 3-second auto-hide of PanelMask, kept so that a new enable can
        /// cancel the older timer.
        /// </summary>
        private Coroutine delayMask;
        /// <summary>
        /// Handle returned by timerManager.doOnce, kept so that a repeated join request clears the
        /// earlier watchdog before arming a new one.
        /// </summary>
        private object connectTimeoutTimer;

        /// <summary>
        /// Fixed slots: ExtralDatas[0] is the space manager, with the my-space and all-space panels
        /// as its Info[0] and Info[1] children, then slots 1 to 4 are settings, space info, the
        /// panel mask and the space mask. Changing the order in the prefab data breaks this
        /// mapping.
        /// </summary>
        public override void Init()
        {
            SpaceManagerPanel = BaseMono.ExtralDatas[0].Target.gameObject;
            MySpacePanel = BaseMono.ExtralDatas[0].Info[0].Target.gameObject;
            ShowSecletAllSpacePanel = BaseMono.ExtralDatas[0].Info[1].Target.gameObject;
            SetPanel = BaseMono.ExtralDatas[1].Target.gameObject;
            SpaceInfoPanel = BaseMono.ExtralDatas[2].Target.gameObject;
            PanelMask = BaseMono.ExtralDatas[3].Target.gameObject;
            SpaceMask = BaseMono.ExtralDatas[4].Target.gameObject;
            listPanel.Add("SpaceManagerPanel", SpaceManagerPanel);
            listPanel.Add("SetPanel", SetPanel);
            listPanel.Add("SpaceInfoPanel", SpaceInfoPanel);
            listPanel.Add("MySpacePanel", MySpacePanel);
            listPanel.Add("ShowSecletAllSpacePanel", ShowSecletAllSpacePanel);

            // Every child controller gets this instance as getRoomSelectController, which lets it
            // call back into the channel panel.
            selectMySpace = SpaceManagerPanel.GetILComponent<SelectMySpace>();
            selectMySpace.getRoomSelectController = this;

            roomShare = MySpacePanel.GetILComponent<RoomShare>();
            roomShare.getRoomSelectController = this;

            showSecletAllSpacePanel = ShowSecletAllSpacePanel.GetILComponent<ShowSecletAllSpacePanel>();
            showSecletAllSpacePanel.getRoomSelectController = this;


            setControl = SetPanel.GetILComponent<SettingPanel>();
            setControl.getRoomSelectController = this;

            spaceInfoPanel = SpaceInfoPanel.GetILComponent<SpaceInfoPanel>();
            spaceInfoPanel.getRoomSelectController = this;
        }


        /// <summary>
        /// Enabling the mask also restarts a 3-second coroutine that hides PanelMask, so the mask
        /// clears itself even if no one disables it. Stopping the previous coroutine keeps an older
        /// timer from hiding a newer mask early. Disabling does not cancel a pending timer, which
        /// later only sets the mask inactive again. SpaceMask is hidden on every call.
        /// </summary>
        public void SetLoadingPanelEnabled(bool en)
        {
            if (en)
            {
                if (delayMask != null)
                {
                    BaseMono.StopCoroutine(delayMask);

                }
                delayMask = BaseMono.StartCoroutine(PanelShowDelay(3, () => { PanelMask.SetActive(false); }));
               

            }

            SpaceMask.SetActive(false);
            PanelMask.SetActive(en);
        }


        /// <summary>
        /// Hides all five registered panels and then shows the named one. An unknown name leaves
        /// every panel hidden.
        /// </summary>
        public void OpenPanel(string name)
        {
            foreach (var item in listPanel)
            {
                item.Value.SetActive(false);
            }
            if (listPanel.ContainsKey(name))
            {
                listPanel[name].SetActive(true);
            }
        }


        public override void Awake()
        {
            mStaticData.channelPanel = this;
        }


        public override void Start()
        {
        }
        /// <summary>
        /// Clears any leftover mask and registers the MsgEnum_ChannelUI values with BaseMono, so
        /// that HandleMsg receives those messages while the panel is enabled.
        /// </summary>
        public override void OnEnable()
        {
            PanelMask.SetActive(false);
            BaseMono.InitMsg(Tools.EnumToList(typeof(MsgEnum_ChannelUI)));
        }
        /// <summary>
        /// The mask is hidden before the base class runs its own disable handling.
        /// </summary>
        public override void OnDisable()
        {
            PanelMask.SetActive(false);

            base.OnDisable();
        }

        /// <summary>
        /// Handlers that cast data expect a OneParamMsg whose data1 has the type named in each
        /// case. Several message ids are accepted but do nothing here.
        /// </summary>
        public override void HandleMsg(int msgId, object data)
        {
            switch (msgId)
            {

                // Ignored while the space-info page is showing, so the list cannot open on top of
                // it. Otherwise data1 must be the JsonData of groups.
                case (int)MsgEnum_ChannelUI.First:


                    var OpenPanelInfo = data as OneParamMsg;

                    if (SpaceInfoPanel.gameObject.activeSelf)

                    {

                        return;

                    }


                    // SpaceMask covers the rebuild, and it is cleared after 0.5 s because
                    // SetLoadingPanelEnabled(false) always hides SpaceMask as well.
                    SpaceMask.SetActive(true);

                    // Selects the my-space toggle without firing its change listeners, so no
                    // second refresh is triggered.
                    selectMySpace.mySpace.SetIsOnWithoutNotify(true);
                    selectMySpace.GetGroups((JsonData)OpenPanelInfo.data1);
                    selectMySpace.GetHistoryAndCollectRoomInfo();
                    selectMySpace.ShowOrHideSecletAllSpacePanel(false);
                    selectMySpace.BaseMono.gameObject.SetActive(true);
                    SetPanel.gameObject.SetActive(false);

                    BaseMono.StartCoroutine(PanelShowDelay(0.5f, () =>
                    {
                        SetLoadingPanelEnabled(false);

                    }));
                    break;

                // The group data is always applied, but the mask and the organization reload only
                // happen when the organization tab is the one selected.
                case (int)MsgEnum_ChannelUI.RefreshOrganizationSpaceInfo:

                    OneParamMsg refreshOrganizationMsg = data as OneParamMsg;

                    selectMySpace.GetGroups((JsonData)refreshOrganizationMsg.data1);
                    selectMySpace.BaseMono.gameObject.SetActive(true);

                    if (!selectMySpace.organizationSpace.isOn)
                    {
                        return;
                    }

                    PanelMask.SetActive(true);



                    selectMySpace.organizationSpaceCtrl.GetGroup();

                    BaseMono.StartCoroutine(PanelShowDelay(0.5f, () =>
                    {
                        SetLoadingPanelEnabled(false);

                    }));
                    break;



                case (int)MsgEnum_ChannelUI.LogOut:
                    LogoutResetUI();

                    break;
                case (int)MsgEnum_ChannelUI.OpenPanel:
                    break;
                case (int)MsgEnum_ChannelUI.HIde:
                    break;
                case (int)MsgEnum_ChannelUI.RefreshCheckBox:
                    break;

                // data1 must be a bool that is passed to Initialize. The panels are swapped only
                // after a 0.5 s delay, with the settings panel shown and the list and info panels
                // hidden.
                case (int)MsgEnum_ChannelUI.OpenSettingsPanel:

                    var datas = data as OneParamMsg;



                    setControl.Initialize((bool)datas.data1);

                    BaseMono.StartCoroutine(PanelShowDelay(0.5f, () =>
                    {
                        selectMySpace.BaseMono.gameObject.SetActive(false);
                        SetPanel.gameObject.SetActive(true);
                        spaceInfoPanel.BaseMono.gameObject.SetActive(false);


                    }));


                    break;
                // SetLoadingPanelEnabled(true) shows PanelMask with its 3-second auto-hide, and
                // data1 must be the RoomButtonItem whose details are loaded.
                case (int)MsgEnum_ChannelUI.OpenSpaceInfoPage:

                    var spaceInfo = data as OneParamMsg;


                    SetLoadingPanelEnabled(true);

                    selectMySpace.BaseMono.gameObject.SetActive(false);

                    spaceInfoPanel.GetSpaceInfoPanel((RoomButtonItem)spaceInfo.data1);


                    SpaceInfoPanel.SetActive(true);

                    break;
                // Fully reloads the space list, the history and collected rooms and the all-space
                // panel, then clears the mask after 0.5 s.
                case (int)MsgEnum_ChannelUI.RefreshAllSpaceInfo:

                    PanelMask.SetActive(true);

                    var refreshAllMsg = data as OneParamMsg;
                    selectMySpace.BaseMono.gameObject.SetActive(true);
                    selectMySpace.GetGroups((JsonData)refreshAllMsg.data1);
                    selectMySpace.GetHistoryAndCollectRoomInfo();
                    showSecletAllSpacePanel.Refresh();
                    BaseMono.StartCoroutine(PanelShowDelay(0.5f, () =>
                    {
                        SetLoadingPanelEnabled(false);

                    }));
                    break;
                case (int)MsgEnum_ChannelUI.OpenMobileMenu:

                    break;
                default:
                    break;
            }


        }

        // 清除資訊
        public void LogoutResetUI()
        {
            GUIManager.Instance.RoomInPanel.gameObject.SetActive(false);
        }

        public void SetEnableSelectRoomPanel(bool en)
        {
            SpaceManagerPanel.SetActive(en);
        }


        /// <summary>
        /// apitoken falls back to mStaticThings.apitoken when it is omitted. On success the flow
        /// ends in ConnectWSRoom(true); each failure path sends MenuConnectWSRoomFaild to the
        /// avatarlist targets and shows an error.
        /// </summary>
        public void MenuConnectWSRoom(List<string> avatarlist, UI_RoomInfo room, string apitoken = null)
        {

            if (apitoken == null)
            {
                apitoken = mStaticThings.apitoken;
            }

            if (connectTimeoutTimer != null)
            {
                GameManager.Instance.timerManager.clearTimer(connectTimeoutTimer);
            }

            // One-shot watchdog with a value of 8000: if the login mask is still up when it fires,
            // it hides the mask and logs a connection failure. It is armed before the early return
            // below, so it also fires when no request is sent.
            connectTimeoutTimer = GameManager.Instance.timerManager.doOnce(8000, () =>
            {
                if (GameManager.Instance.userLoginController.PanelMask.activeInHierarchy)
                {
                    GameManager.Instance.userLoginController.PanelMask.gameObject.SetActive(false);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_1") + "," + LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_4"), InfoColor.Exclamation, 6);
                }
            });

            // When the avatar list already holds the user's own avatar ID, a message naming the
            // user is shown and the join stops before any request.
            if (avatarlist.Contains(mStaticThings.I.mAvatarID))
            {
                GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_0"), mStaticThings.I.mNickName), InfoColor.Exclamation, 8.0f);

                return;
            }
            MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoom", room, 0f);

            // The pieces are joined as serverhttp + now_ServerURL + "/" + apiversion +
            // "/getsingleroom", with no separator added between the first two.
            string uri = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsingleroom";

            GameManager.Instance.userLoginController.SetLoadingPanelEnabled(true);
            MELTAVIA.Net.WebRequest.GetTxt(uri,
         new Dictionary<string, object>
         {
        { "apikey" , mStaticThings.apikey},
        { "apitoken" , apitoken},
        { "roomid" ,  room.vr_rooms_id} ,
        { "userid" , mStaticThings.I.mAvatarID},
        { "gmeroomid" , room.vr_rooms_gmeroomid},
         },
        (res) =>
        {
            // The login loading mask is dropped as soon as any response arrives, and the success
            // path raises it again before connecting.
            GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
            if (res.Error == null)
            {
                try
                {
                    // Any exception thrown while parsing or reading fields below, such as
                    // int.Parse on a non-numeric value, lands in the catch and is reported as a
                    // join failure.
                    JsonData rootjs = JsonMapper.ToObject(res.txt);

                    if (!rootjs.IsObject)
                    {
                        MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", room, 0f);
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.Exclamation, 6f);
                        return;
                    }
                    // Only an exact match of the info string enters the success path, and only the
                    // first element of the data array is read.
                    if (rootjs["info"].ToString() == "sucess")
                    {
                        JsonData data = rootjs["data"][0];

                        string socketioserver = data["vr_rooms_socketioserver"].ToString();

                        mStaticThings.I.nowRoomVoiceType = data["vr_rooms_vtype"].ToString();
                        mStaticThings.I.nowRoomGMEappID = data["vr_rooms_gmeappid"].ToString();
                        mStaticThings.I.nowRoomGMEappKey = data["vr_rooms_gmeappkey"].ToString();
                        mStaticThings.I.nowRoomGMEroomID = data["vr_rooms_gmeroomid"].ToString();
                        // Flags stored as "1" become true, and any other string, including "0" or
                        // an empty string, becomes false.
                        mStaticThings.I.nowRoomGMETxtEnabled = data["vr_rooms_gmetxtenabled"].ToString() == "1";
                        mStaticThings.I.nowRoomVoiceAPI = data["vr_rooms_voiceapi"].ToString();
                        mStaticThings.I.nowRoomEnable3dSound = int.Parse(data["vr_rooms_en3d"].ToString());
                        mStaticThings.I.nowRoomGMEroomTeamID = int.Parse(data["vr_rooms_firstteam"].ToString());
                        mStaticThings.I.nowRoomActionAPI = data["vr_rooms_actionapi"].ToString();
                        mStaticThings.I.nowRoomTBPAPI = data["vr_rooms_tbpapi"].ToString();
                        mStaticThings.I.nowRoomAdminCMD = data["vr_rooms_admincmd"].ToString();
                        mStaticThings.I.nowRoomExEnabled = data["vr_rooms_exenable"].ToString();
                        mStaticThings.I.nowRoomPass = data["vr_rooms_pass"].ToString();
                        mStaticThings.I.nowRoomID = data["vr_rooms_id"].ToString();
                        mStaticThings.I.nowRoomMaxCount = int.Parse(data["vr_rooms_max"].ToString());
                        mStaticThings.I.nowRoomAeMaxCount = int.Parse(data["vr_rooms_aemax"].ToString());
                        mStaticThings.I.nowRoomChID = data["vr_rooms_firstroom"].ToString();
                        mStaticThings.I.nowRoomStartChID = data["vr_rooms_firstroom"].ToString();
                        mStaticThings.I.nowRoomVoiceRange = int.Parse(data["vr_rooms_vrange"].ToString());
                        mStaticThings.I.nowRoomMediaEnabled = data["vr_rooms_mediaen"].ToString() == "1";
                        // vr_rooms_settings holds a JSON string of its own, which is deserialized
                        // a second time into a string dictionary.
                        mStaticThings.I.nowRoomSettings = JsonMapper.ToObject<Dictionary<string, string>>(data["vr_rooms_settings"].ToString());
                        mStaticThings.I.nowRoomVoiceUpEnabled = data["vr_rooms_ven"].ToString() == "1";

                        mStaticThings.I.MaxHideDistance = float.Parse(data["vr_rooms_maxhdis"].ToString());
                        mStaticThings.I.MaxAvatarMeshHideDistance = float.Parse(data["vr_rooms_adis"].ToString());

                        GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = data["vr_rooms_bind"].ToString() == "1";
                        // Stored statically so that IE_ConnectWSRoom can raise the occupancy limit
                        // when IgnoreMaxNumberLimit is set.
                        vipNumber = int.Parse(data["vr_rooms_vip"].ToString());

                        if (socketioserver.Contains("@"))
                        {
                            //local server


                            mStaticThings.I.localroomserver = true;
                            string[] ipcombine = socketioserver.Split('@');
                            if (socketioserver.StartsWith("ws://"))
                            {

                                mStaticThings.I.nowRoomServerUrl = ipcombine[0] + mStaticThings.I.now_ServerURL + ipcombine[1];
                                mStaticThings.I.nowRoomServerGetUrl = "http://" + mStaticThings.I.now_ServerURL + ipcombine[1];

                            }
                            else if (socketioserver.StartsWith("wss://"))
                            {

                                mStaticThings.I.nowRoomServerUrl = ipcombine[0] + mStaticThings.I.now_ServerURL + ipcombine[1];
                                mStaticThings.I.nowRoomServerGetUrl = "https://" + mStaticThings.I.now_ServerURL + ipcombine[1];

                            }
                            else
                            {
                                mStaticThings.I.nowRoomServerUrl = "ws://" + ipcombine[0] + mStaticThings.I.now_ServerURL + ipcombine[1];
                                mStaticThings.I.nowRoomServerGetUrl = "http://" + mStaticThings.I.now_ServerURL + ipcombine[1];

                            }


                        }
                        else if (socketioserver.Contains("127.0.0.1"))
                        {
                            //local emulator
                            mStaticThings.I.localroomserver = true;
                            mStaticThings.I.nowRoomServerUrl = socketioserver;
                            mStaticThings.I.nowRoomServerGetUrl = socketioserver;
                        }
                        else
                        {
                            mStaticThings.I.localroomserver = false;
                            //global
                            if (socketioserver.StartsWith("ws://"))
                            {

                                mStaticThings.I.nowRoomServerGetUrl = "http://" + socketioserver.Substring(5, socketioserver.Length - 5);
                                mStaticThings.I.nowRoomServerUrl = socketioserver;
                            }
                            else if (socketioserver.StartsWith("wss://"))
                            {

                                mStaticThings.I.nowRoomServerGetUrl = "https://" + socketioserver.Substring(6, socketioserver.Length - 6);
                                mStaticThings.I.nowRoomServerUrl = socketioserver;
                            }

                            else
                            {
                                mStaticThings.I.nowRoomServerGetUrl = "http://" + socketioserver;
                                mStaticThings.I.nowRoomServerUrl = "ws://" + socketioserver;

                            }
                        }

                        // A scene id of "0" or "" means the room has no linked scene.
                        if (data["vr_scenes_id"].ToString() != "0" && data["vr_scenes_id"].ToString() != "")
                        {
                            WsSceneInfo roomsceneinfo = new WsSceneInfo()
                            {
                                iskod = false,
                                isremote = true,
                                isupdate = false,
                                scene = data["vr_scenes_id"].ToString(),
                                id = data["vr_scenes_id"].ToString()
                            };

                            mStaticThings.I.nowRoomLinkScene = roomsceneinfo;
                            GameDataManager.LoadAssetsData.LoadFromeSDK = false;

                            VRRootChanelRoom root = new VRRootChanelRoom()
                            {
                                roomid = mStaticThings.I.nowRoomID,
                                voiceid = mStaticThings.I.nowRoomGMEroomID
                            };

                            // One entry is appended per successful join, so the list grows with
                            // each room entered.
                            mStaticThings.I.LastIDLinkChanelRoomList.Add(root);


                            // The scene is loaded here only for a loopback server, and only when
                            // the linked scene differs from the current one by scene id, or by
                            // version when the ids match.
                            if (socketioserver.Contains("127.0.0.1") && (mStaticThings.I.nowRoomLinkScene.scene != mStaticThings.I.mScene.scene || (mStaticThings.I.nowRoomLinkScene.scene == mStaticThings.I.mScene.scene && mStaticThings.I.nowRoomLinkScene.version != mStaticThings.I.mScene.version)))
                            {
                                GameManager.Instance.sceneLoader.LoadNextScene(mStaticThings.I.nowRoomLinkScene, true);
                            }
                        }
                        else
                        {
                            // Clears fields on the existing nowRoomLinkScene object rather than
                            // replacing it.
                            mStaticThings.I.nowRoomLinkScene.id = "";
                            mStaticThings.I.nowRoomLinkScene.scene = "";
                            mStaticThings.I.nowRoomLinkScene.name = "";
                        }

                        // The avatar is sent only when the list is below the room's aemax and the
                        // UI option is on. With aemax 10 and 3 avatars it follows uisendavatar,
                        // and with 10 avatars it is false.
                        if (avatarlist.Count < mStaticThings.I.nowRoomAeMaxCount)
                        {
                            if (GUIManager.Instance.uisendavatar)
                            {
                                mStaticThings.I.SendAvatar = true;
                            }
                            else
                            {
                                mStaticThings.I.SendAvatar = false;
                            }
                        }
                        else
                        {
                            mStaticThings.I.SendAvatar = false;
                        }
                        // Broadcasts the menu-join event, shows the loading mask again and
                        // connects with resetex true, which clears the stored ex room ids.
                        MessageDispatcher.SendMessage("ConnectWSRoomByMenu", 0f);

                        GameManager.Instance.userLoginController.SetLoadingPanelEnabled(true);

                        ConnectWSRoom(true);

                    }
                    else
                    {
                        MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", room, 0f);
                        GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.Exclamation, 6.0f);
                    }

                }
                catch
                {
                    MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", room, 0f);
                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.Exclamation, 6.0f);
                }
            }
            else
            {
                MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", room, 0f);
                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_2") + res.Error, InfoColor.Exclamation, 6.0f);
            }
        },
         (res) =>
         {
         },
         null, 6);


        }

        /// <summary>
        /// Goes on to the coroutine for a loopback server or when a GME app id is set. Otherwise it
        /// drops the mask, logs the error and sends LeaveRoom with the socket URL. It is static, so
        /// the coroutine runs on ILManager.Instance, and it always resets
        /// AlreadyInitGMEonFirstConnect first.
        /// </summary>
        public static void ConnectWSRoom(bool resetex)
        {
            AppStartConfig.I.AlreadyInitGMEonFirstConnect = false;

            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                ILManager.Instance.StartCoroutine(IE_ConnectWSRoom(resetex));
           
            }
            else if (mStaticThings.I.nowRoomGMEappID != null && mStaticThings.I.nowRoomGMEappID != "")
            {
                ILManager.Instance.StartCoroutine(IE_ConnectWSRoom(resetex));

            }
            else
            {
                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"), InfoColor.Exclamation, 6.0f);
                MessageDispatcher.SendMessage(ILManager.Instance, VrDispMessageType.LeaveRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
            }



        }

        /// <summary>
        /// A loopback server posts ConnectWSRoomInCallBack at once, with no occupancy check and no
        /// reset of the ex ids. Other servers are first queried for the avatars already in the
        /// start channel.
        /// </summary>
        private static IEnumerator IE_ConnectWSRoom(bool resetex)
        {
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                FrameWork.OneParamMsg.AutoAllocate((int)MsgEnum_ConnectRoomResult.ConnectWSRoomInCallBack, true);
                if (!mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
                {
                    CommonVREventController.I.SetOritPorton();
                }

            }
            else
            {

                string uri = mStaticThings.I.nowRoomServerGetUrl + "/avatars?room=" + mStaticThings.I.nowRoomStartChID + "&apitoken=" + mStaticThings.apitoken + "&apikey=" + mStaticThings.apikey;

                UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Get(uri);
                // UnityWebRequest.timeout is in seconds, so the request is aborted after 8 s and
                // takes the error branch.
                request.timeout = 8;
                yield return request.SendWebRequest();
                // On a network or HTTP error the user is told, LeaveRoom is sent, the mask is
                // dropped and the request is disposed before the coroutine stops.
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogWarning(request.error);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_1"), InfoColor.Exclamation, 5.0f);
                    MessageDispatcher.SendMessage(ILManager.Instance, VrDispMessageType.LeaveRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);

                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);

                    request.Dispose();

                    yield break;
                }
                // The body is read before Dispose, because the download handler is released with
                // the request.
                string text = request.downloadHandler.text;
                request.Dispose();
                JsonData jd = JsonMapper.ToObject(text);

                // With a maximum of 50 and vipNumber 5, IgnoreMaxNumberLimit raises the limit to
                // 55, so 54 avatars in alist pass and 55 are refused.
                int maxcount = mStaticThings.I.nowRoomMaxCount;
                if (IgnoreMaxNumberLimit)
                {

                    maxcount = mStaticThings.I.nowRoomMaxCount + vipNumber;
                }

                if (jd["alist"].Count < maxcount)
                {
                    if (resetex)
                    {
                        // Both the stored ex room id and the voice controller's copy are cleared
                        // together, so the new room starts without a leftover ex id.
                        mStaticThings.I.nowRoomGMEroomExID = "";
                        AgoraVoiceController.lastGMERoomExId = "";
                    }

                    FrameWork.OneParamMsg.AutoAllocate((int)MsgEnum_ConnectRoomResult.ConnectWSRoomInCallBack, true);

                    if (!mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
                    {
                        CommonVREventController.I.SetOritPorton();
                    }
                }
                else
                {
                    // The refusal message appends nowRoomMaxCount, not the raised limit.
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_2") + mStaticThings.I.nowRoomMaxCount.ToString(), InfoColor.Exclamation, 6.0f);
                    MessageDispatcher.SendMessage(ILManager.Instance, VrDispMessageType.LeaveRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);

                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                }


            }
        }


        /// <summary>
        /// Waits DelayTime seconds of scaled time, then runs the callback once.
        /// </summary>
        private IEnumerator PanelShowDelay(float DelayTime, Action CallBack)
        {
            yield return new WaitForSeconds(DelayTime);
            CallBack.Invoke();
        }

    }
}
