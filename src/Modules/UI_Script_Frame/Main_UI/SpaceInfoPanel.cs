/*
 * Shows the details of one selected room: when the panel is enabled it waits on the game timer,
 * then loads the room's details, platform badges, icon, share code, favourite state, download
 * size, lock state and event schedule. After that it polls the list of people in the room every
 * three seconds. The selection lives in mStaticData.RoomButtonItem, exposed as _RoomButtonItem.
 * GetSpaceInfoPanel copies that item's roomInfo into RoomInfo, which the join, favourite, share,
 * polling, schedule and lock code all read. Widgets are bound by index in Init, and listeners are
 * registered once in Start. Network results come back through callbacks and through coroutines run
 * on BaseMono, which OnDisable stops.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using FrameWork;
using DG.Tweening;
using MELTAVIA.Net;
using System.Collections;
using MELTAVIA.Caches;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

namespace Main_UI
{
    public class SpaceInfoPanel : HFGenerateBase
    {
        /// <summary>
        /// Owner of the loading overlay. Every finishing branch of the icon load, and a successful
        /// size lookup, call its SetLoadingPanelEnabled(false). It is not assigned in this class,
        /// so it must be set elsewhere before ConfigSpaceInfo runs.
        /// </summary>
        public ChannelPanel getRoomSelectController;
        private Button Back;
        private RawImage icon;
        private Text number;
        private Text name;
        private Text SpaceSize;
        private Text SpaceShareCode;
        private Button ShareCodeCopyBut;
        private Text SpaceCollectNumber;
        private Text SpaceDetailDescription;
        private Text belonging;
        private Transform AdaptivePlatform;
        private Button Schedule;
        private Button Avatar;
        private Toggle Collect;
        private Toggle Share;
        private Button Complaint;
        private GameObject SchedulePanel;
        private GameObject AvatarPanel;
        private GameObject CollectPanel;
        private GameObject SharePanel;
        private GameObject ComplaintPanel;
        private Button PersonnelLeft;
        private Button PersonnelRight;
        private ScrollRect PersonnelScrollRect;
        private Button JoinRoomBut;
        private Texture DefaultTexture;
        /// <summary>
        /// The room whose details are shown. Only GetSpaceInfoPanel assigns it, and joining,
        /// favouriting, sharing, polling, schedule loading and ChangeLockState all read it.
        /// </summary>
        private UI_RoomInfo RoomInfo;
        private Text CollectText;

        private bool isGetSpace;

        /// <summary>
        /// The pending disk-cache request for the icon, kept so OnDestroy can cancel it. Each
        /// ConfigSpaceInfo call with an http icon URL replaces it.
        /// </summary>
        private MELTAVIA.Net.WebRequest GetLocalWebRequest;
        /// <summary>
        /// Container of the schedule rows. It is taken from the row template's parent in Start, so
        /// the template is itself one of its children and gets reused as a row.
        /// </summary>
        private Transform scheduleParentTransform;
        private GameObject schedulePrefab;
        private GameObject NothingSchedule;
        private ScrollRect schedulePanel;
        /// <summary>
        /// The selected room entry, stored in shared static data so other panels see the same
        /// selection. ConfigSpaceInfo writes the fetched share token into it as nowtoken.
        /// </summary>
        public RoomButtonItem _RoomButtonItem
        {
            get
            {
                return mStaticData.RoomButtonItem;
            }
            set
            {
                mStaticData.RoomButtonItem = value;
            }
        }
        /// <summary>
        /// Ids of the people currently in the room. The list is rebuilt on every successful avatar
        /// poll and cleared when the room uses a local server. It is handed to MenuConnectWSRoom
        /// when the user joins.
        /// </summary>
        List<string> AvatarIDlist = new List<string>();
        /// <summary>
        /// The in-flight avatar request for each first-room key. Personnel cancels the previous
        /// request for a key before starting a new one, so overlapping polls never race to fill the
        /// people strip.
        /// </summary>
        Dictionary<string, MELTAVIA.Net.WebRequest> firstroomDic = new Dictionary<string, MELTAVIA.Net.WebRequest>();
        /// <summary>
        /// Shown when the room is password locked. JoinRoomBut checks whether it is active to
        /// decide on a password prompt, so it reflects whatever the last ChangeLockState reply
        /// said.
        /// </summary>
        private GameObject lockIcon;
        /// <summary>
        /// The 29 characters used for share codes. GenerateRandomString indexes this array with a
        /// value modulo 29, so adding or removing a character means changing that divisor too.
        /// </summary>
        char[] shareCodeChars = new char[]{
                '1', '2', '3', '4', '5', '6', '7', '8', '9',
                'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j',
                'k', 'm', 'n', 'p' ,'r', 's', 't', 'w', 'x', 'y'
            };
        private GameObject CheckPasswordPanel;
        /// <summary>
        /// The password-check logic attached to CheckPasswordPanel, fetched once in Init through
        /// GetILComponent.
        /// </summary>
        private PassWordCheck CheckPasswordScripts;

        /// <summary>
        /// Binds every widget by its position in BaseMono.ExtralDatas and ExtralDataObjs, so the
        /// order of those lists must match these indices exactly. Index 24 is read later, in Start,
        /// as the schedule row template.
        /// </summary>
        public override void Init()
        {
            Back = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            icon = BaseMono.ExtralDatas[1].Target.GetComponent<RawImage>();
            number = BaseMono.ExtralDatas[2].Target.GetComponent<Text>();
            name = BaseMono.ExtralDatas[3].Target.GetComponent<Text>();
            SpaceSize = BaseMono.ExtralDatas[4].Target.GetComponent<Text>();
            SpaceShareCode = BaseMono.ExtralDatas[5].Target.GetComponent<Text>();
            ShareCodeCopyBut = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            SpaceCollectNumber = BaseMono.ExtralDatas[7].Target.GetComponent<Text>();
            SpaceDetailDescription = BaseMono.ExtralDatas[8].Target.GetComponent<Text>();
            Schedule = BaseMono.ExtralDatas[9].Target.GetComponent<Button>();
            Avatar = BaseMono.ExtralDatas[10].Target.GetComponent<Button>();
            Collect = BaseMono.ExtralDatas[11].Target.GetComponent<Toggle>();
            Share = BaseMono.ExtralDatas[12].Target.GetComponent<Toggle>();
            Complaint = BaseMono.ExtralDatas[13].Target.GetComponent<Button>();
            SchedulePanel = BaseMono.ExtralDatas[14].Target.gameObject;
            AvatarPanel = BaseMono.ExtralDatas[15].Target.gameObject;
            ComplaintPanel = BaseMono.ExtralDatas[18].Target.gameObject;
            PersonnelLeft = BaseMono.ExtralDatas[19].Target.GetComponent<Button>();
            PersonnelRight = BaseMono.ExtralDatas[20].Target.GetComponent<Button>();
            JoinRoomBut = BaseMono.ExtralDatas[21].Target.GetComponent<Button>();
            belonging = BaseMono.ExtralDatas[22].Target.GetComponent<Text>();
            PersonnelScrollRect = BaseMono.ExtralDatas[23].Target.GetComponent<ScrollRect>();
            NothingSchedule = BaseMono.ExtralDatas[25].Target.gameObject;
            AdaptivePlatform = BaseMono.ExtralDatas[26].Target;
            schedulePanel = BaseMono.ExtralDatas[27].Target.GetComponent<ScrollRect>();
            lockIcon = BaseMono.ExtralDatas[28].Target.gameObject;
            CheckPasswordPanel = BaseMono.ExtralDatas[29].Target.gameObject;
            // The password panel's script is fetched here, so JoinRoomBut can call StartInit on it
            // without another lookup.
            CheckPasswordScripts = CheckPasswordPanel.GetILComponent<PassWordCheck>();

            DefaultTexture = BaseMono.ExtralDataObjs[0].Target as Texture;
            // The favourite toggle's caption, found as a child named Label. The favourite handlers
            // and ConfigSpaceInfo rewrite it to the localized on or off text.
            CollectText = Collect.transform.Find("Label").GetComponent<Text>();


        }

        public override void Awake()
        {
         
        }
        /// <summary>
        /// Runs each time the panel opens. It resets the schedule scrollbar to 1, restarts the
        /// three-second poll timer and hides RoomInPanel. Loading is deferred through the timer
        /// manager with 600 as its delay argument, so the panel shows the previous room's data
        /// until that callback fires.
        /// </summary>
        public override void OnEnable()
        {
            schedulePanel.verticalScrollbar.value = 1;
            timercount = 0;
            GUIManager.Instance.RoomInPanel.gameObject.SetActive(false);
            GameManager.Instance.timerManager.doOnce(600, () =>
            {
                // GetSpaceInfoPanel runs first because it assigns RoomInfo, and GetSchedule reads
                // RoomInfo.vr_rooms_id to build its request.
                GetSpaceInfoPanel(_RoomButtonItem);
                GetSchedule();
            });
        }

        /// <summary>
        /// Registers every listener once. It also sets the people strip's insets and arrow buttons
        /// for VR or non-VR layout.
        /// </summary>
        public override void Start()
        {
            // The schedule row template. GET_Schedule clones it for rows beyond the existing
            // children of scheduleParentTransform.
            schedulePrefab = BaseMono.ExtralDatas[24].Target.gameObject;
            scheduleParentTransform = schedulePrefab.transform.parent;

            // Back hides this panel and reopens the group panel with the group data kept in
            // mStaticData.
            Back.onClick.AddListener(() =>
            {
                BaseMono.gameObject.SetActive(false);
                GroupPanelMessage.AutoAllocate(GamePanelMessageKind.group, mStaticData.groupData);
            });

            ShareCodeCopyBut.onClick.AddListener(() =>
            {
                // With no share code there is nothing to copy, so neither the notice nor the
                // clipboard write happens.
                if (ExtralUtils.IsNullOrEmpty(SpaceShareCode.text))
                {
                    return;
                }
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_19"), InfoColor.Blue, 3);
                GUIUtility.systemCopyBuffer = SpaceShareCode.text;
            });

            JoinRoomBut.onClick.AddListener(() =>
            {

                // Joining is allowed only when mStaticDataFunc.CheckCurrentPlatformOrFitScene
                // approves. Otherwise a localized platform notice is shown and no connection is
                // made.
                if (mStaticDataFunc.CheckCurrentPlatformOrFitScene())
                {
                    // A visible lock icon means ChangeLockState found the room locked, so the
                    // password panel must succeed before the connect call runs.
                    if (lockIcon.activeInHierarchy)
                    {
                        CheckPasswordPanel.SetActive(true);
                        // The password panel checks against the room's action API. Its success
                        // callback makes the same MenuConnectWSRoom call as the unlocked path,
                        // passing the ids gathered by the last poll.
                        CheckPasswordScripts.StartInit(RoomInfo.vr_rooms_actionapi, () =>
                        {
                            mStaticData.channelPanel.MenuConnectWSRoom(AvatarIDlist, RoomInfo, null);
                        });
                    }
                    else
                    {
                        mStaticData.channelPanel.MenuConnectWSRoom(AvatarIDlist, RoomInfo, null);
                    }
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("PC_SpacePanel", "Platform"), InfoColor.Blue, 3);
                }
            });
            // Each arrow steps the people strip by 10 through ChangeScrollRect, then sets both
            // arrows' visibility from the resulting horizontal scrollbar value.
            PersonnelLeft.onClick.AddListener(() =>
            {
                mStaticDataFunc.ChangeScrollRect(PersonnelScrollRect, true, 10, ScrollDir.horizontalScrollbar);
                PersonnelLeft.gameObject.SetActive(PersonnelScrollRect.horizontalScrollbar.value >=0);
                PersonnelRight.gameObject.SetActive(PersonnelScrollRect.horizontalScrollbar.value <= 1);
            });
            PersonnelRight.onClick.AddListener(() =>
            {
                mStaticDataFunc.ChangeScrollRect(PersonnelScrollRect, false, 10, ScrollDir.horizontalScrollbar);
                PersonnelLeft.gameObject.SetActive(PersonnelScrollRect.horizontalScrollbar.value >= 0);
                PersonnelRight.gameObject.SetActive(PersonnelScrollRect.horizontalScrollbar.value <= 1);
            });
            Schedule.onClick.AddListener(() =>
            {
                SchedulePanel.SetActive(true);
            });
            Avatar.onClick.AddListener(() =>
            {
                AvatarPanel.SetActive(true);
            });
            // The toggle disables itself until the server answers, so a second click cannot send a
            // second request. Refresh re-enables it once the room details reload.
            Collect.onValueChanged.AddListener((ison) =>
            {
                Collect.enabled = false;
                if (ison)
                {
                    // Turning favourite on sends collectrooms. An empty reply counts as success. A
                    // reply whose info is forbidden, an unparsable reply, or a transport error
                    // rolls the toggle back with SetIsOnWithoutNotify, so this listener does not
                    // fire again for the rollback.
                    mStaticDataFunc.SetMySpace(myRoominfoEventKind.collectrooms, RoomInfo.vr_rooms_id, (msg) =>
                    {
                        if (ExtralUtils.IsNullOrEmpty(msg.Error))
                        {
                            if (ExtralUtils.IsNullOrEmpty(msg.txt))
                            {
                                CollectText.text = LanguageDataBase.GetLanguageString("PC_SpacePanel_Toggle", "1");
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_8"), InfoColor.Blue, 2);
                            }
                            else
                            {
                                try
                                {
                                    if (JsonMapper.ToObject(msg.txt)["info"].ToString() == "forbidden")
                                    {
                                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_9"), InfoColor.Red, 5);
                                        Collect.SetIsOnWithoutNotify(false);
                                        Collect.enabled = true;
                                    }
                                }
                                catch
                                {
                                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_9"), InfoColor.Red, 5);
                                    Collect.SetIsOnWithoutNotify(false);
                                    Collect.enabled = true;
                                }
                            }

                        }
                        else
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_9"), InfoColor.Red, 5);
                            Collect.SetIsOnWithoutNotify(false);
                            Collect.enabled = true;
                        }

                        // Runs on every outcome. It refetches the details so the favourite count
                        // is current and the toggle becomes clickable again.
                        Refresh();
                    });
                }
                else
                {
                    // Turning favourite off sends cancelcollection. Unlike the on branch, a
                    // non-empty reply counts as success only when its info equals the literal
                    // sucess; any other reply, a parse failure or an error sets the toggle back on
                    // without notifying.
                    mStaticDataFunc.SetMySpace(myRoominfoEventKind.cancelcollection, mStaticDataFunc.CheckJsonData(RoomInfo.vr_rooms_id), (msg) =>
                    {
                        if (ExtralUtils.IsNullOrEmpty(msg.Error))
                        {
                            if (ExtralUtils.IsNullOrEmpty(msg.txt))
                            {
                                CollectText.text = LanguageDataBase.GetLanguageString("PC_SpacePanel_Toggle", "0");
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_10"), InfoColor.Blue, 2);
                            }
                            else
                            {
                                try
                                {
                                    if (JsonMapper.ToObject(msg.txt)["info"].ToString() == "sucess")
                                    {
                                        CollectText.text = LanguageDataBase.GetLanguageString("PC_SpacePanel_Toggle", "0");
                                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_10"), InfoColor.Blue, 2);
                                    }
                                    else
                                    {
                                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_11"), InfoColor.Red, 5);
                                        Collect.SetIsOnWithoutNotify(true);
                                        Collect.enabled = true;
                                    }
                                }
                                catch
                                {
                                    Collect.SetIsOnWithoutNotify(true);
                                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_11"), InfoColor.Red, 5);
                                    Collect.enabled = true;
                                }

                            }
                        }
                        else
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VSVRUIController_11"), InfoColor.Red, 5);
                            Collect.enabled = true;
                            Collect.SetIsOnWithoutNotify(true);
                        }
                        Refresh();
                    });

                }

            });
            // Share on asks the server to publish a new share code, and share off withdraws it.
            // Both run as coroutines on BaseMono, so OnDisable stops any still waiting for a
            // reply.
            Share.onValueChanged.AddListener((ison) =>
            {
                if (ison)
                {
                    BaseMono.StartCoroutine(IE_ShareNowRoom());
                }
                else
                {
                    BaseMono.StartCoroutine(IE_CloseShareNowRoom());
                }
            });
            Complaint.onClick.AddListener(() =>
            {
                ComplaintPanel.SetActive(true);
            });
            // VR builds inset the people strip 60 units on each side to make room for the arrow
            // buttons and show them. Other builds use 20-unit insets and hide the arrows.
            if (mStaticThings.I.isVRApp)

            {
                (PersonnelScrollRect.transform as RectTransform).offsetMin = new Vector2(60, 0);
                (PersonnelScrollRect.transform as RectTransform).offsetMax = new Vector2(-60, 0);
                PersonnelLeft.gameObject.SetActive(true);
                PersonnelRight.gameObject.SetActive(true);
            }
            else
            {
                (PersonnelScrollRect.transform as RectTransform).offsetMin = new Vector2(20, 0);
                (PersonnelScrollRect.transform as RectTransform).offsetMax = new Vector2(-20, 0);
                PersonnelLeft.gameObject.SetActive(false);
                PersonnelRight.gameObject.SetActive(false);
            }

        }
        /// <summary>
        /// Seconds since the last people poll. Update adds frame time to it, and OnEnable resets it
        /// so the first poll comes three seconds after opening.
        /// </summary>
        float timercount = 0;
        /// <summary>
        /// Polls the room's occupants about every three seconds while the panel is active in the
        /// hierarchy. At 60 frames per second the counter passes 3 after roughly 181 frames, then
        /// resets to 0.
        /// </summary>
        public override void Update()
        {
            timercount += Time.deltaTime;
            if (timercount > 3)
            {
                timercount = 0;
                if (BaseMono.gameObject.activeInHierarchy)
                {
                    string roomtring = mStaticDataFunc.CheckJsonData(RoomInfo.vr_rooms_socketioserver);
                    string firstroom = mStaticDataFunc.CheckJsonData(RoomInfo.vr_rooms_firstroom);
                    if (roomtring.Contains("127.0.0.1"))
                    {
                        AvatarIDlist.Clear();
                        number.text = "";
                    }
                    else Personnel(roomtring, firstroom);

                }
            }
        }
        /// <summary>
        /// Stops the share, unshare and schedule coroutines, so replies arriving after the panel
        /// closes never update hidden widgets.
        /// </summary>
        public override void OnDisable()
        {
            BaseMono.StopAllCoroutines();
        }
        /// <summary>
        /// Selects a room and fills the panel. It sets the shared selection and RoomInfo, refreshes
        /// the lock icon, records the room in history and sets the name. It then fetches the
        /// details into mStaticData.SpaceDetailInfo and, in that callback, shows platform badges
        /// and calls ConfigSpaceInfo.
        /// </summary>
        public void GetSpaceInfoPanel(RoomButtonItem roomButtonItem)
        {
            // The guard is needed because Unity will not start a coroutine on an inactive object.
            if (BaseMono.gameObject.activeInHierarchy)
            {
                BaseMono.StartCoroutine(Delay());
            }
            _RoomButtonItem = roomButtonItem;
            // A null item still clears the shared selection, but RoomInfo keeps its previous room,
            // so the rest of this method keeps working with that earlier room.
            if (roomButtonItem != null)
            {
                mStaticData.RoomData = roomButtonItem.roomInfo;
                RoomInfo = roomButtonItem.roomInfo;
            }

            ChangeLockState();
            // Adds the room to the user's history through SetMySpace with addhistory; no reply
            // handler is given.
            mStaticDataFunc.SetMySpace(myRoominfoEventKind.addhistory, mStaticDataFunc.CheckJsonData(RoomInfo.vr_rooms_id));
            name.text = mStaticDataFunc.CheckJsonData(RoomInfo.vr_rooms_name);
            mStaticDataFunc.GetSpaceDetailInfo(RoomInfo, () =>
            {
                // All badges are hidden first, so badges from a previously shown room don't
                // linger. Each scene URL type then turns on its own children: windows shows 0 and
                // 6, macos 1, ios 2, android 3 and 7, webgl 4, HDRP 5, and unknown types show
                // nothing.
                for (int i = 0; i < AdaptivePlatform.childCount; i++)
                {
                    AdaptivePlatform.GetChild(i).gameObject.SetActive(false);
                }
                for (int i = 0; i < mStaticData.SpaceDetailInfo["vr_scenes_urls"].Count; i++)
                {
                    switch (mStaticData.SpaceDetailInfo["vr_scenes_urls"][i]["type"].ToString())
                    {
                        case "windows":
                            AdaptivePlatform.GetChild(0).gameObject.SetActive(true);
                            AdaptivePlatform.GetChild(6).gameObject.SetActive(true);
                            break;
                        case "macos":
                            AdaptivePlatform.GetChild(1).gameObject.SetActive(true);
                            break;
                        case "ios":
                            AdaptivePlatform.GetChild(2).gameObject.SetActive(true);
                            break;
                        case "android":
                            AdaptivePlatform.GetChild(3).gameObject.SetActive(true);
                            AdaptivePlatform.GetChild(7).gameObject.SetActive(true);
                            break;
                        case "webgl":
                            AdaptivePlatform.GetChild(4).gameObject.SetActive(true);
                            break;
                        case "HDRP":
                            AdaptivePlatform.GetChild(5).gameObject.SetActive(true);
                            break;
                        default:
                            break;

                    }
                }
                // Runs inside the callback, so it sees the details just fetched rather than the
                // previous room's.
                ConfigSpaceInfo(RoomInfo, mStaticData.SpaceDetailInfo);
            });
        }

        //配置信息
        public void ConfigSpaceInfo(UI_RoomInfo roominfo, JsonData RoomdetailInfo)
        {
            if (RoomdetailInfo == null)
            {
                return;
            }
            //加载单位信息
            belonging.text = mStaticDataFunc.CheckJsonData(RoomdetailInfo["vr_group_name"]);
            //加载分享码
            SpaceShareCode.text = mStaticDataFunc.CheckJsonData(RoomdetailInfo["vr_rooms_token"]);
            // The token is also stored on the selected item, so code holding that item sees the
            // current share code.
            _RoomButtonItem.nowtoken = mStaticDataFunc.CheckJsonData(RoomdetailInfo["vr_rooms_token"]);
            // The copy button is shown only when there is a share code to copy.
            if (ExtralUtils.IsNullOrEmpty(SpaceShareCode.text))
            {
                ShareCodeCopyBut.gameObject.SetActive(false);
            }
            else
            {
                ShareCodeCopyBut.gameObject.SetActive(true);
            }

            //加载是否收藏开启关闭
            switch (RoomdetailInfo["is_col"].ToString())
            {
                case "0":
                    //设置开关，但是不触发关联方法
                    Collect.SetIsOnWithoutNotify(false);
                    CollectText.text = LanguageDataBase.GetLanguageString("PC_SpacePanel_Toggle", "0");
                    break;
                case "1":
                    Collect.SetIsOnWithoutNotify(true);
                    CollectText.text = LanguageDataBase.GetLanguageString("PC_SpacePanel_Toggle", "1");
                    break;
                default:
                    break;
            }
            string IconUrl = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_icon);

            // Icons on one storage host are rewritten to another host before the size query is
            // added.
            if (IconUrl.Contains("accelerate.aliyuncs") && IconUrl.Contains("assetbucket"))
            {
                IconUrl = IconUrl.Replace("assetbucket.oss-accelerate.aliyuncs.com", "cdn.assets.example");
            }

            // A resize-and-crop query is appended: 128 by 128 on mobile and 256 by 256 elsewhere.
            if (mStaticThings.I.ismobile)
            {
                IconUrl = IconUrl + "?image_process=resize,s_128/crop,mid,w_128,h_128";//在移动端减少图片大小
            }
            else
            {
                IconUrl = IconUrl + "?image_process=resize,s_256/crop,mid,w_256,h_256";
            }
            // Only absolute http URLs go through the disk cache. Anything else gets
            // DefaultTexture, including an empty icon field, which becomes just the query string
            // and so doesn't start with http.
            if (IconUrl.StartsWith("http"))
            {
                // The cache key is the MD5 of the full URL plus the room name, so the same picture
                // at a different size or under another room is cached separately.
                string cachePath = VRUtils.GetMD5(IconUrl + mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_name));
                GetLocalWebRequest = LocalFileCache.GetLocalPath(IconUrl, mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_name), cachePath,
               (res) =>
               {
                   if (res.Error == null)
                   {
                       WebRequest.GetImg("File://" + res.localpath, (res2) =>
                       {
                           if (res2.Error == null && icon != null)
                           {
                               if (res2.img != null)
                               {
                                   // The previous downloaded texture is destroyed to free its
                                   // memory, but DefaultTexture is a shared asset and must never
                                   // be destroyed.
                                   if (!icon.texture.Equals(DefaultTexture))
                                   {
                                       GameObject.DestroyImmediate(icon.texture);
                                   }
                                   // The image is fitted into a 330 by 330 area before it is
                                   // shown.
                                   mStaticDataFunc.AutofitSize(res2.img, icon, new Vector2(330, 330));
                                   icon.texture = res2.img;
                               }
                               getRoomSelectController.SetLoadingPanelEnabled(false);
                           }
                           else
                           {
                               getRoomSelectController.SetLoadingPanelEnabled(false);
                           }
                       });
                   }
                   else { getRoomSelectController.SetLoadingPanelEnabled(false); }
               },
               null, false, false, false, false);
            }
            else
            {
                mStaticDataFunc.AutofitSize(DefaultTexture, icon, new Vector2(330, 330));
                icon.texture = DefaultTexture;
                getRoomSelectController.SetLoadingPanelEnabled(false);
            }
            //加载收藏
            SpaceCollectNumber.text = mStaticDataFunc.CheckJsonData(RoomdetailInfo["col_len"]);
            SpaceDetailDescription.text = mStaticDataFunc.CheckJsonData(RoomdetailInfo["vr_scenes_intro"]);
            // With no scene URLs there is no file to measure, so the size row is hidden.
            if (RoomdetailInfo["vr_scenes_urls"].Count == 0)
            {
                SpaceSize.transform.parent.gameObject.SetActive(false);
            }

            //加载大小
            for (int i = 0; i < RoomdetailInfo["vr_scenes_urls"].Count; i++)
            {
                // A scene file is measured when the first letter of its type equals
                // now_ScenePrefix. With prefix w, both windows and webgl match, so two lookups run
                // and whichever reply arrives last sets the text.
                if (RoomdetailInfo["vr_scenes_urls"][i]["type"].ToString().Substring(0, 1) == mStaticThings.I.now_ScenePrefix)
                {
                    WebRequest.GetTxt(mStaticThings.I.filemetaserver + "/api/public/get_file_meta?filename=" + RoomdetailInfo["vr_scenes_urls"][i]["file_name"].ToString(), null, (msg1) =>
                    {
                        //获取资源大小
                        if (ExtralUtils.IsNullOrEmpty(msg1.txt))
                        {
                            SpaceSize.transform.parent.gameObject.SetActive(false);
                        }
                        else
                        {
                            SpaceSize.transform.parent.gameObject.SetActive(true);
                            JsonData infojson = JsonMapper.ToObject(msg1.txt);
                            // The content-length in bytes is reduced to whole megabytes by integer
                            // division. For example, 52428800 gives 50MB, and any file under
                            // 1048576 bytes shows 0MB.
                            SpaceSize.text = (int.Parse(infojson["data"]["res"]["headers"]["content-length"].ToString()) / 1024 / 1024).ToString() + "MB";
                            getRoomSelectController.SetLoadingPanelEnabled(false);
                        }
                    }, (msg) =>
                    {
                    });
                }
            }

            // The people list is filled now as well as every three seconds in Update, using the
            // same local-server rule.
            string roomtring = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_socketioserver);
            string firstroom = mStaticDataFunc.CheckJsonData(roominfo.vr_rooms_firstroom);
            if (roomtring.Contains("127.0.0.1"))
            {
                for (int i = 0; i < PersonnelScrollRect.content.childCount; i++)
                {
                    PersonnelScrollRect.content.GetChild(i).gameObject.SetActive(false);
                }
                number.text = "";
                AvatarIDlist.Clear();
            }
            else Personnel(roomtring, firstroom);

        }
        /// <summary>
        /// Requests the avatars in the room identified by a socket server and a first-room key,
        /// then fills the people strip and the count. Earlier rows are reused, and extra rows are
        /// cloned from the first child.
        /// </summary>
        public void Personnel(string roomstring, string firstroom)
        {
            // The lock state is refreshed on every poll, so a room locked or unlocked while the
            // panel is open updates its icon within about three seconds.
            ChangeLockState();
            if (GUIManager.Instance.RoomInPanel.gameObject.activeInHierarchy && BaseMono.gameObject.activeInHierarchy)
            {
                GUIManager.Instance.RoomInPanel.gameObject.SetActive(false);
            }
            // The previous request for the same key is cancelled and removed, so a slow older
            // reply cannot overwrite newer data. This also frees the key for the Add at the end.
            if (firstroomDic.ContainsKey(firstroom) && firstroomDic[firstroom] != null)
            {
                firstroomDic[firstroom].Cancel();
                firstroomDic.Remove(firstroom);
            }
            WebRequest request = mStaticDataFunc.GetSpaceAvatars(roomstring, firstroom, (res) =>
            {
                // The finished request removes its own entry, so the next poll doesn't cancel a
                // request that has already completed.
                if (firstroomDic.ContainsKey(firstroom))
                {
                    firstroomDic.Remove(firstroom);
                }
                if (res.Error == null)
                {
                    // Ids are cleared only after a successful reply. On an error the last known
                    // list stays available for joining.
                    AvatarIDlist.Clear();
                    JsonData roomAvatars;
                    try
                    {
                        roomAvatars = JsonMapper.ToObject(res.txt);
                        Debug.Log("人员数量" + res.txt);
                    }
                    catch
                    {
                        number.text = "";
                        return;
                    }
                    // The first child is the template cloned for extra rows, and it is also reused
                    // as row 0.
                    GameObject Head = PersonnelScrollRect.content.GetChild(0).gameObject;
                    // The count shows occupants over capacity; for example, three avatars in a
                    // room with a maximum of 20 shows 3/20.
                    number.text = roomAvatars["alist"].Count.ToString() + "/" + mStaticDataFunc.CheckJsonData(RoomInfo.vr_rooms_max);
                    PersonnelScrollRect.content.gameObject.SetActive(true);
                    for (int i = 0; i < roomAvatars["alist"].Count; i++)
                    {
                        AvatarIDlist.Add(roomAvatars["alist"][i]["id"].ToString());
                        // Existing rows are reused and only missing ones are cloned. Each row's
                        // name label is its child at index 1.
                        if (i >= PersonnelScrollRect.content.childCount)
                        {
                            GameObject head = GameObject.Instantiate(Head, PersonnelScrollRect.content);
                            head.gameObject.SetActive(true);
                            head.transform.GetChild(1).GetComponent<Text>().text = roomAvatars["alist"][i]["name"].ToString();
                        }
                        else
                        {
                            PersonnelScrollRect.content.GetChild(i).gameObject.SetActive(true);
                            PersonnelScrollRect.content.GetChild(i).GetChild(1).GetComponent<Text>().text = roomAvatars["alist"][i]["name"].ToString();
                        }

                    }
                    // Rows left over from a fuller earlier reply are hidden instead of destroyed,
                    // so they can be reused later.
                    for (int i = roomAvatars["alist"].Count; i < PersonnelScrollRect.content.childCount; i++)
                    {
                        PersonnelScrollRect.content.GetChild(i).gameObject.SetActive(false);
                    }

                }
            });

            // Registers the new request so the next poll for this key can cancel it.
            firstroomDic.Add(firstroom, request);
        }

        //分享当前房间
        IEnumerator IE_ShareNowRoom()
        {
            string gentoken = GenerateRandomString(6);
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/sharerooms?roomid=" + RoomInfo.vr_rooms_id + "&token=" + gentoken;
            // The fixed token suffix from mStaticThings is appended to every room-server URL here.
            url = url + mStaticThings.urltokenfix;
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_1") + request.error, InfoColor.Red, 6);
                request.Dispose();
            }
            else
            {
                JsonData infojson = JsonMapper.ToObject(request.downloadHandler.text);

                // The server's success marker is the literal sucess, so this comparison must match
                // it exactly.
                if (infojson["info"].ToString() == "sucess")
                {
                    RoomInfo.vr_rooms_token = gentoken;
                    SpaceShareCode.text = gentoken;
                    if (ExtralUtils.IsNullOrEmpty(SpaceShareCode.text))
                    {
                        ShareCodeCopyBut.gameObject.SetActive(false);
                    }
                    else
                    {
                        ShareCodeCopyBut.gameObject.SetActive(true);
                    }
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_2"), InfoColor.Blue, 2);
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_3") + infojson["info"].ToString(), InfoColor.Red, 6);
                }
            }
        }
        //关闭分享当前房间
        IEnumerator IE_CloseShareNowRoom()
        {
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/closerooms?roomid=" + RoomInfo.vr_rooms_id;
            url = url + mStaticThings.urltokenfix;
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Debug.LogWarning("Room Server get /userlogin error");
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_5") + request.error, InfoColor.Red, 6);
                request.Dispose();
            }
            else
            {
                JsonData infojson = JsonMapper.ToObject(request.downloadHandler.text);
                if (infojson["info"].ToString() == "sucess")
                {
                    RoomInfo.vr_rooms_token = "";
                    SpaceShareCode.text = "";
                    if (ExtralUtils.IsNullOrEmpty(SpaceShareCode.text))
                    {
                        ShareCodeCopyBut.gameObject.SetActive(false);
                    }
                    else
                    {
                        ShareCodeCopyBut.gameObject.SetActive(true);
                    }

                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_6"), InfoColor.Blue, 2);
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_7") + infojson["info"].ToString(), InfoColor.Red, 6);
                }
            }
        }
        /// <summary>
        /// 产生随机字符串 数字+字母
        /// </summary>
        /// <param name="length">字符串长度</param>
        /// <returns></returns>
        public string GenerateRandomString(int length)
        {
            string str = string.Empty;
            using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    str += shareCodeChars[BitConverter.ToUInt32(buffer, 0) % 29].ToString();
                }
            }
            return str;
        }
        /// <summary>
        /// Refetches the room details, then re-enables the favourite toggle and updates the
        /// favourite count. The favourite handlers rely on this to unlock the toggle.
        /// </summary>
        public void Refresh()
        {
            mStaticDataFunc.GetSpaceDetailInfo(RoomInfo, () =>
            {
                Collect.enabled = true;
                SpaceCollectNumber.text = mStaticDataFunc.CheckJsonData(mStaticData.SpaceDetailInfo["col_len"]);
            });
        }

        IEnumerator Delay()
        {
            yield return new WaitForSeconds(.5f);
        }
        /// <summary>
        /// Asks the room server for this room's record, passing the API key, API token, room id,
        /// user id and the gmeroomid field. It stores the room's action API globally and loads the
        /// schedule only when that API contains spaceMiddlePlatform; otherwise it shows the
        /// empty-schedule placeholder.
        /// </summary>
        public void GetSchedule()
        {
            // 接口 获取场景信息
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsingleroom";
            Debug.Log("获取空间场景消息" + url);
            WebRequest.GetTxt(url,
            new Dictionary<string, object>() {
            { "apikey", mStaticThings.apikey },
            { "apitoken", mStaticThings.apitoken },
            { "roomid", RoomInfo.vr_rooms_id },
            { "userid",  mStaticThings.I.mAvatarID },
            {"gmeroomid",RoomInfo.vr_rooms_gmeroomid},
            }, (res) =>
            {
                if (res.Error == null)
                {

                    try
                    {
                        Debug.Log("链接房间的信息" + res.txt);
                        JsonData answer = JsonMapper.ToObject(res.txt);
                        if (answer["info"].ToString() == "sucess")
                        {
                            JsonData roomData = answer["data"][0];

                            // This overwrites the shared nowRoomActionAPI, so other code reading
                            // it afterwards sees the room shown here.
                            mStaticThings.I.nowRoomActionAPI = roomData["vr_rooms_actionapi"].ToString();

                            Debug.Log("点击获取nowRoomActionAPI" + mStaticThings.I.nowRoomActionAPI + "/schedule");
                            if (mStaticThings.I.nowRoomActionAPI.Contains(mStaticThings.I.spaceMiddlePlatform))
                            {
                                string[] actionAPISuffix = mStaticThings.I.nowRoomActionAPI.Split('/');
                                Debug.Log("点击获取sceneid" + actionAPISuffix[actionAPISuffix.Length - 1]);
                                BaseMono.StartCoroutine(GET_Schedule(mStaticThings.I.nowRoomActionAPI));
                            }
                            else
                            {
                                NothingSchedule.gameObject.SetActive(true);
                                schedulePanel.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            // A non-success reply, a parse failure and a transport error all hide
                            // the login loading panel and show a localized error.
                            GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.Red, 6);
                        }
                    }
                    catch
                    {
                        GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.Red, 6);
                    }
                }
                else
                {
                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_2") + res.Error, InfoColor.Red, 6);
                }
            });
        }
        /// <summary>
        /// Fetches the schedule from the action API plus /schedule with API headers and version 2.
        /// It hides every existing row, then fills rows in order, reusing existing children before
        /// cloning the template. A failed request leaves the rows as they were.
        /// </summary>
        private IEnumerator GET_Schedule(string url)
        {
            UnityWebRequest request = UnityWebRequest.Get(url + "/schedule");
            request.SetRequestHeader("apikey", mStaticThings.apikey);
            request.SetRequestHeader("apitoken", mStaticThings.apitoken);
            request.SetRequestHeader("version", "2");
            yield return request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error))

            {
                request.Dispose();
            }
            else
            {
                Scheduleinfo schedulelistInfo = JsonMapper.ToObject<Scheduleinfo>(request.downloadHandler.text);

                for (int i = 0; i < scheduleParentTransform.childCount; i++)
                {
                    scheduleParentTransform.GetChild(i).gameObject.SetActive(false);
                }

                // A null result or an empty data list shows the placeholder instead of the list.
                if (schedulelistInfo == null || schedulelistInfo.data.Count <= 0)
                {
                    schedulePanel.gameObject.SetActive(false);
                    NothingSchedule.gameObject.SetActive(true);
                }
                else
                {
                    schedulePanel.gameObject.SetActive(true);
                    NothingSchedule.gameObject.SetActive(false);
                    for (int i = 0; i < schedulelistInfo.data.Count; i++)
                    {
                        // A row index within the existing children reuses that child. Beyond them,
                        // new rows are cloned from the template.
                        if (i < scheduleParentTransform.childCount)
                        {
                            scheduleParentTransform.GetChild(i).GetILComponent<ScheduleItem>().scheduleItemInfo = schedulelistInfo.data[i];
                            scheduleParentTransform.GetChild(i).gameObject.SetActive(true);
                        }
                        else
                        {
                            GameObject schedule = GameObject.Instantiate(schedulePrefab, scheduleParentTransform);
                            schedule.GetILComponent<ScheduleItem>().scheduleItemInfo = schedulelistInfo.data[i];
                            // New rows get their info first and then an explicit OnEnable call
                            // before being activated.
                            schedule.GetILComponent<ScheduleItem>().OnEnable();
                            schedule.gameObject.SetActive(true);
                        }
                    }
                }
                request.Dispose();
            }
        }
        /// <summary>
        /// Cancels the pending icon cache request, so its callback cannot touch the icon after the
        /// panel is destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            if (GetLocalWebRequest != null)
            {
                GetLocalWebRequest.Cancel();
            }
        }
        /// <summary>
        /// Sets the lock icon from the server's lock state. It only asks when the room's action API
        /// contains spaceMiddlePlatform; otherwise the room is treated as unlocked.
        /// </summary>
        public void ChangeLockState()
        {
            if (!ExtralUtils.IsNullOrEmpty(RoomInfo.vr_rooms_actionapi) && RoomInfo.vr_rooms_actionapi.Contains(mStaticThings.I.spaceMiddlePlatform))
            {
                mStaticDataFunc.GetSpaceLockState(RoomInfo.vr_rooms_actionapi, (res) =>
                {

                    // A null reply leaves the icon in its current state.
                    if (res != null && res.txt != null)
                    {
                        string state = mStaticDataFunc.CheckJsonData(JsonMapper.ToObject(res.txt)["data"]);
                        // Only the exact string True shows the lock. An empty value or anything
                        // else hides it.
                        if (!ExtralUtils.IsNullOrEmpty(state) && state == "True")
                        {
                            lockIcon.gameObject.SetActive(true);
                        }
                        else
                        {
                            lockIcon.gameObject.SetActive(false);
                        }
                    }
                });
            }
            else
            {
                lockIcon.gameObject.SetActive(false);
            }
        }
    }
}
