/*
 * Runs an admin panel that lists the other avatars in pages of 20, lets the user select them, and
 * sends control orders to the selected avatars. It also creates or closes a share code for the
 * current room over HTTP. The full list comes from the wsAvatarFrame property, and can be narrowed
 * to a name search or to avatars with an open microphone. Each of the three views writes its own
 * page handler into the PageGrid and its UIPage children. The selection lives in
 * GameManager.Instance.avatarManager.SelectwsAvatarFrames, which is shared with the row buttons.
 * Init must fill the fields before Start adds listeners, and OnEnable starts a refresh timer that
 * OnDisable clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using com.ootii.Messages;
using LitJson;
using static InfoController;
namespace Main_UI
{
    /// <summary>
    /// Runs through the HFGenerateBase overrides. All UI references are read from BaseMono rather
    /// than set as serialized fields, so nothing here works until Init has run.
    /// </summary>
    public class AvatorPanel : HFGenerateBase
    {
        public UnderMenuPanel underMenuPanel;

        public Button ShareButton;
        public Text ShareText;
        Button KickOutButton;
        InputField SearchUserName;
        Button SearchButton;
        Button GetAllAvatorButton;

        Button LocationButton;
        Button MoveButton;
        Button CloseMoveButton;
        Button LaserPenButton;
        Button CloseLaserPenButton;
        Button BrushButton;
        Button CloseBrushButton;
        Button MicrophoneButton;
        Button CloseMicrophoneButton;
        Button MuteButton;
        Button CloseMuteButton;
        Button HeightAddButton;
        Button HeightReduceButton;
        public RectTransform avatarspanel;
        /// <summary>
        /// Holds a PageGrid component, and each child holds a UIPage button. Whichever list is
        /// shown sets its page handler on both.
        /// </summary>
        public Transform pageGrid;
        /// <summary>
        /// Its handler is AllSelectAvatorClick. Update and the open-mic toggle also set it from
        /// code, so it can change without a user click.
        /// </summary>
        public Toggle AllSelelcttoggle;

        public GameObject UIAvatorButton;
        /// <summary>
        /// Rows per page: page p shows list indices p*20 up to p*20+19, so page 2 shows indices 40
        /// to 59.
        /// </summary>
        private int pagecountnum = 20;
        /// <summary>
        /// The page of the full list last shown by GotoPage. LoadAvatarButtonList reopens it after
        /// every reload, and GotoPage clamps it when the list has shrunk.
        /// </summary>
        private int nowpage;
        public Text showSelectPeopleCount;
        public Toggle showOpenMicToogle;
        /// <summary>
        /// True while the open-mic view is active. The OnEnable timer and the L key refresh that
        /// view only while this is set, and every switch to another view clears it.
        /// </summary>
        private bool isSelectMic;
        /// <summary>
        /// The handle returned by timerManager.doLoop in OnEnable. OnDisable passes it back to
        /// clearTimer.
        /// </summary>
        object loadbuttonlistloop;

        /// <summary>
        /// Reads and writes mStaticData.RoomButtonItem, so the room and its nowtoken live outside
        /// this panel. When it is null, the share area is shown closed.
        /// </summary>
        public RoomButtonItem NowRoomButton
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
        /// The alphabet for share codes, 29 characters. GenerateRandomString picks each character
        /// by index into this array, so changing its length changes the modulus used there.
        /// </summary>
        char[] shareCodeChars = {
            '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k',
            'm', 'n', 'p', 'r', 's','t', 'w', 'x', 'y'
        };


        /// <summary>
        /// Avatars whose name contains the last search text. SearchUserClick fills it and
        /// GotoPageName pages through it.
        /// </summary>
        List<WsAvatarFrame> SameAvatarList = new List<WsAvatarFrame>();
        /// <summary>
        /// Avatars whose AvatarMicStatusDic value is 0 or more. SelectOpenMic rebuilds it;
        /// GotoSelectMicPageName pages it, and AllSelectAvatorClick selects from it while the
        /// open-mic toggle is on.
        /// </summary>
        List<WsAvatarFrame> OpenMicAvatarList = new List<WsAvatarFrame>();

        /// <summary>
        /// Binds every control from BaseMono.ExtralDatas by a fixed index, so these indices must
        /// match the order of targets on the prefab. UIAvatorButton, taken from ExtralDataObjs[0],
        /// is the template cloned for each avatar row.
        /// </summary>
        public override void Init()
        {
            ShareButton = BaseMono.ExtralDatas[12].Target.GetComponent<Button>();
            ShareText = BaseMono.ExtralDatas[13].Target.GetComponent<Text>();
            SearchUserName = BaseMono.ExtralDatas[14].Target.GetComponent<InputField>();
            SearchButton = BaseMono.ExtralDatas[15].Target.GetComponent<Button>();
            GetAllAvatorButton = BaseMono.ExtralDatas[16].Target.GetComponent<Button>();
            showSelectPeopleCount = BaseMono.ExtralDatas[22].Target.GetComponent<Text>();
            showOpenMicToogle = BaseMono.ExtralDatas[23].Target.GetComponent<Toggle>();

            LocationButton = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            MoveButton = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
            CloseMoveButton = BaseMono.ExtralDatas[17].Target.GetComponent<Button>();
            LaserPenButton = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            CloseLaserPenButton = BaseMono.ExtralDatas[18].Target.GetComponent<Button>();
            BrushButton = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            CloseBrushButton = BaseMono.ExtralDatas[19].Target.GetComponent<Button>();
            MicrophoneButton = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
            CloseMicrophoneButton = BaseMono.ExtralDatas[20].Target.GetComponent<Button>();
            MuteButton = BaseMono.ExtralDatas[5].Target.GetComponent<Button>();
            CloseMuteButton = BaseMono.ExtralDatas[21].Target.GetComponent<Button>();
            HeightAddButton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            HeightReduceButton = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            KickOutButton = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            avatarspanel = BaseMono.ExtralDatas[9].Target.GetComponent<RectTransform>();
            pageGrid = BaseMono.ExtralDatas[10].Target;
            AllSelelcttoggle = BaseMono.ExtralDatas[11].Target.GetComponent<Toggle>();

            UIAvatorButton = BaseMono.ExtralDataObjs[0].Target as GameObject;
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
            // Starting with CancelAllSelect true means an "off" event from the select-all toggle
            // does nothing until a select-all has actually been made, because only the "off"
            // branch with CancelAllSelect false clears the selection.
            GameManager.Instance.avatarManager.CancelAllSelect = true;

            ShareButton.onClick.AddListener(ShareClick);
            SearchButton.onClick.AddListener(SearchUserClick);
            GetAllAvatorButton.onClick.AddListener(GetAllAvatars);
            // Turning this toggle on shows only open-mic avatars. If a select-all is already in
            // force, it replays select-all so the selection becomes exactly the open-mic list.
            // Turning it off returns to the full list.
            showOpenMicToogle.onValueChanged.AddListener((bool ison) =>
            {
                if (ison)
                {
                    isSelectMic = true;
                    if (BaseMono.gameObject.activeSelf)
                    {
                        // isSelectMic was set just above, so this check always passes here. The
                        // panel-active check is the one that can stop the refresh.
                        if (isSelectMic)
                        {
                            SelectOpenMic(true);
                            if (!GameManager.Instance.avatarManager.CancelAllSelect)
                            {
                                AllSelelcttoggle.onValueChanged.Invoke(true);
                            }
                        }
                    }
                }
                else
                {
                    // SetIsOnWithoutNotify unticks select-all without running
                    // AllSelectAvatorClick(false), so the current selection and CancelAllSelect
                    // stay as they were.
                    AllSelelcttoggle.SetIsOnWithoutNotify(false);
                    isSelectMic = false;
                    GetAllAvatars();
                }
            }
            );

            LocationButton.onClick.AddListener(LocationClick);
            // Each pair of buttons sends one order to the selected avatars, then hides the pressed
            // button and shows its partner. The first button of a pair passes false and its Close
            // partner passes true, so MoveButton sends offFreeMove and CloseMoveButton sends
            // onfreeMove.
            MoveButton.onClick.AddListener(()=> { 
                MoveClick(false);
                this.MoveButton.gameObject.SetActive(false);
                this.CloseMoveButton.gameObject.SetActive(true);

            });

            CloseMoveButton.onClick.AddListener(() => {
                MoveClick(true);
                this.MoveButton.gameObject.SetActive(true);
                this.CloseMoveButton.gameObject.SetActive(false);
            });

            // LaserPenButton passes false, which sends offLaserPen; its Close partner passes true,
            // which sends onLaserPen.
            LaserPenButton.onClick.AddListener(() =>
            {
                LaserPenClick(false);
                this.LaserPenButton.gameObject.SetActive(false);
                this.CloseLaserPenButton.gameObject.SetActive(true);
            });

            CloseLaserPenButton.onClick.AddListener(() =>
            {
                LaserPenClick(true);
                this.LaserPenButton.gameObject.SetActive(true);
                this.CloseLaserPenButton.gameObject.SetActive(false);
            });

            // BrushButton passes false, which makes AdminsetOtherEnable send SetOtherLockTrue;
            // CloseBrushButton sends SetOtherLockFalse.
            BrushButton.onClick.AddListener(() => {
                AdminsetOtherEnable(false);
                this.BrushButton.gameObject.SetActive(false);
                this.CloseBrushButton.gameObject.SetActive(true);
            });

            CloseBrushButton.onClick.AddListener(() => {
                AdminsetOtherEnable(true);
                this.BrushButton.gameObject.SetActive(true);
                this.CloseBrushButton.gameObject.SetActive(false);
            });

            // MicrophoneButton passes false, which sends muteoff and sets the rows to vol 0.
            // CloseMicrophoneButton sends muteon and sets the rows to vol -1.
            MicrophoneButton.onClick.AddListener(() => {
                MicrophoneClick(false);
                this.MicrophoneButton.gameObject.SetActive(false);
                this.CloseMicrophoneButton.gameObject.SetActive(true);
            });

            CloseMicrophoneButton.onClick.AddListener(() => {
                MicrophoneClick(true);
                this.MicrophoneButton.gameObject.SetActive(true);
                this.CloseMicrophoneButton.gameObject.SetActive(false);
            });

            // MuteButton passes false, which sends SetAudioCapcityMute; CloseMuteButton passes
            // true, which sends SetACIsMute. Neither one touches the rows' mic icons.
            MuteButton.onClick.AddListener(() => {
                SpeakClick(false);
                this.MuteButton.gameObject.SetActive(false);
                this.CloseMuteButton.gameObject.SetActive(true);
            });

            CloseMuteButton.onClick.AddListener(() => {
                SpeakClick(true);
                this.MuteButton.gameObject.SetActive(true);
                this.CloseMuteButton.gameObject.SetActive(false);
            });

            // These three act on the selection with no paired button to swap.
            HeightAddButton.onClick.AddListener(StatureUpClick);
            HeightReduceButton.onClick.AddListener(StatureDownClick);
            KickOutButton.onClick.AddListener(LoginOutClick);
            AllSelelcttoggle.onValueChanged.AddListener(AllSelectAvatorClick);

        }

        /// <summary>
        /// Leaves any filter and shows the full list. If the open-mic toggle was on, setting isOn
        /// fires its listener, which calls this method once more before the rest runs. The list is
        /// then loaded twice, but the end state is the same.
        /// </summary>
        public void GetAllAvatars()
        {
            isSelectMic = false;
            showOpenMicToogle.isOn = false;
            LoadAvatarButtonList();
            InitShareButton();
        } 
        public override void OnEnable()
        {
            base.OnEnable();
            // Re-runs SelectOpenMic through timerManager.doLoop with 3000 as the first argument.
            // Only while the panel is active and the open-mic view is on, this picks up
            // microphones that opened or closed since the last rebuild.
            loadbuttonlistloop = GameManager.Instance.timerManager.doLoop(3000, 0, ()=> {
                if (BaseMono.gameObject.activeSelf)
                {
                    if (isSelectMic)
                    {
                        SelectOpenMic(true);
                    }
                }
            });
            // Uses the same string key as the RemoveListener call in OnDisable, so the handler is
            // registered only while the panel is enabled.
            MessageDispatcher.AddListener(VrDispMessageType.AvatarSpeakStatusChange.ToString(), AvatarSpeakStatusChange);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            GameManager.Instance.timerManager.clearTimer(loadbuttonlistloop);
            MessageDispatcher.RemoveListener(VrDispMessageType.AvatarSpeakStatusChange.ToString(), AvatarSpeakStatusChange);
        }

        /// <summary>
        /// msg.Sender carries the avatar id as a string and msg.Data carries a bool. The matching
        /// row gets its mic icon set to that bool, and its avatar.vol set to 0 for true or -1 for
        /// false. The rebuild methods read vol &lt; 0 as "closed", and SelectOpenMic reads 0 or
        /// more as "open".
        /// </summary>
        private void AvatarSpeakStatusChange(IMessage msg)
        {
            string avatarID = (string)msg.Sender;
            // Starts at child 1 because child 0 of avatarspanel is never a row: every loop that
            // destroys or scans rows skips it.
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                UIAvatarButtonClick avatarButton = avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>();
                if (avatarButton.avatar.id.Equals(avatarID))
                {
                    avatarButton.SetMicImage((bool)msg.Data);
                    if ((bool)msg.Data)
                    {
                        avatarButton.avatar.vol = 0;
                    }
                    else
                    {
                        avatarButton.avatar.vol = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Runs each frame while the panel is active. It shows the selection count, handles the L
        /// and K keys, reloads the list when the number of active avatars changes, and makes the
        /// control buttons usable only while something is selected.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (!BaseMono.gameObject.activeSelf)
            {
                return;
            }
                
            showSelectPeopleCount.text = GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count.ToString();

            // L does what turning on the open-mic toggle does, but the toggle itself and
            // select-all are left as they are. K returns to the full list.
            if (Input.GetKeyDown(KeyCode.L))
            {
                isSelectMic = true;
                if (BaseMono.gameObject.activeSelf)
                {
                    if (isSelectMic)
                    {
                        SelectOpenMic(true);
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.K))
            {
                isSelectMic = false;
                GetAllAvatars();
            }

            // compareAvatarListCount starts at 0, so the first active frame with any active
            // avatars reloads. Only a change in the count triggers a reload; one avatar leaving
            // while another joins between two frames keeps the count and does not.
            if (mStaticThings.AllActiveAvatarList.Count != compareAvatarListCount)
            {
                compareAvatarListCount = mStaticThings.AllActiveAvatarList.Count;
                LoadAvatarButtonList();
            }

            // An empty selection disables every control button. Setting AllSelelcttoggle.isOn to
            // false fires AllSelectAvatorClick(false) only when the toggle was on.
            if (GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count != 0)
            {
                ShowControlButtons(true);
            }
            else
            {
                ShowControlButtons(false);
                AllSelelcttoggle.isOn = false;
            }
        }

        /// <summary>
        /// The AllActiveAvatarList count seen at the last reload, compared in Update.
        /// </summary>
        private int compareAvatarListCount;

        /// <summary>
        /// Sets interactable on every sibling under LocationButton's parent, including
        /// LocationButton itself. Every child of that parent must carry a Button, or GetComponent
        /// returns null for it.
        /// </summary>
        private void ShowControlButtons(bool open)
        {
            for (int i = 0; i < LocationButton.transform.parent.childCount; i++)
            {
                LocationButton.transform.parent.GetChild(i).GetComponent<Button>().interactable = open;
            }
        }

        /// <summary>
        /// Does nothing when avatarspanel has no rows beyond child 0. Child 1 of each row is its
        /// selection marker, which is shown or hidden here for the rows on the current page only.
        /// </summary>
        private void AllSelectAvatorClick(bool isOn)
        {
            if (avatarspanel.childCount <= 1)
                return;

            if (isOn)
            {
                for (int i = 1; i < avatarspanel.childCount; i++)
                {
                    avatarspanel.GetChild(i).GetChild(1).gameObject.SetActive(true);
                }

                // With the open-mic filter on, select-all replaces the selection with the open-mic
                // list. Contains skips duplicates, so ids already selected are not added twice.
                if (showOpenMicToogle.isOn)
                {
                    if (OpenMicAvatarList != null)
                    {
                        GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();
                        for (int i = 0; i < OpenMicAvatarList.Count; i++)
                        {
                            if (!GameManager.Instance.avatarManager.SelectwsAvatarFrames.Contains(OpenMicAvatarList[i].id))
                            {
                                GameManager.Instance.avatarManager.SelectwsAvatarFrames.Add(OpenMicAvatarList[i].id);
                            }
                        }
                    }
                }
                else
                {
                    // Without the filter, every avatar from wsAvatarFrame is added, across all
                    // pages and not just the visible one, and earlier selections are kept.
                    if (wsAvatarFrame != null)
                    {
                        for (int i = 0; i < wsAvatarFrame.Count; i++)
                        {
                            if (!GameManager.Instance.avatarManager.SelectwsAvatarFrames.Contains(wsAvatarFrame[i].Value.id))
                            {
                                GameManager.Instance.avatarManager.SelectwsAvatarFrames.Add(wsAvatarFrame[i].Value.id);
                            }
                        }
                    }
                }
                GameManager.Instance.avatarManager.CancelAllSelect = false;
            }
            else
            {
                // Clears only when a select-all is in force (CancelAllSelect false), and then
                // empties teleportSelectedAvatars too. Setting CancelAllSelect back to true makes
                // repeated "off" events no-ops.
                if (!GameManager.Instance.avatarManager.CancelAllSelect)
                {
                    for (int i = 1; i < avatarspanel.childCount; i++)
                    {
                        avatarspanel.GetChild(i).GetChild(1).gameObject.SetActive(false);
                    }
                    GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();
                    GameManager.Instance.playceporterController.teleportSelectedAvatars.Clear();
                }
                GameManager.Instance.avatarManager.CancelAllSelect = true;
            }
        }

        /// <summary>
        /// Works only in the VR app. It rebuilds teleportSelectedAvatars from the selection without
        /// the user's own id, then teleports one or many. Example: a selection of [own id, A] gives
        /// [A], so NowSelectedAvararid becomes A and TelePortSingle runs. If only the own id was
        /// selected, nothing is sent.
        /// </summary>
        void LocationClick()
        {
            if (!mStaticThings.I.isVRApp)
            {
                return;
            }

            GameManager.Instance.playceporterController.teleportSelectedAvatars.Clear();
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                if (!mStaticThings.I.mAvatarID.Equals(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i]))
                {
                    GameManager.Instance.playceporterController.teleportSelectedAvatars.Add(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i]);
                }

            }
            if (GameManager.Instance.playceporterController.teleportSelectedAvatars.Count == 1)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.playceporterController.teleportSelectedAvatars[0];
                GameManager.Instance.playceporterController.TelePortSingle();
            }
            else if (GameManager.Instance.playceporterController.teleportSelectedAvatars.Count > 1)
            {
                GameManager.Instance.playceporterController.TelePortAll();
            }
        }

        /// <summary>
        /// The target id is not an argument of CommitWsEnumOrder here. Each order is preceded by
        /// writing its id to mStaticThings.I.NowSelectedAvararid, and the last selected id stays
        /// there after the loop. The same pattern is used by all order methods below.
        /// </summary>
        void MoveClick(bool placeon)
        {
            if (placeon)
            {

                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.onfreeMove, false);
                }
            }
            else
            {

                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.offFreeMove, false);
                }
            }

        }

        /// <summary>
        /// true sends onLaserPen and false sends offLaserPen, one order per selected avatar.
        /// </summary>
        void LaserPenClick(bool laser)
        {
            if (laser)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.onLaserPen, false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.offLaserPen, false);
                }
            }
        }

        /// <summary>
        /// true sends SetOtherLockFalse and false sends SetOtherLockTrue, one order per selected
        /// avatar in selection order.
        /// </summary>
        public void AdminsetOtherEnable(bool openPen)
        {
            if (openPen)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetOtherLockFalse, false);
                }

            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetOtherLockTrue, false);
                }

            }
        }

        /// <summary>
        /// true sends muteon and marks each selected row closed (vol -1). false sends muteoff and
        /// marks it open (vol 0). AvatarMicStatusDic is not changed here, so the next rebuild takes
        /// vol again from that dictionary where it has the id.
        /// </summary>
        void MicrophoneClick(bool microphone)
        {
            if (microphone)
            {

                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.muteon, false);
                    MicroAvatarShow(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i], false);
                }
            }
            else
            {

                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.muteoff, false);
                    MicroAvatarShow(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i], true);
                }
            }
        }

        /// <summary>
        /// Updates only rows on the current page; selected avatars on other pages keep their old
        /// vol until their row is rebuilt. Open sets vol 0 and shows the open icon; otherwise vol
        /// -1 and the closed icon.
        /// </summary>
        void MicroAvatarShow(string avatarId, bool Open)
        {

            if (Open)
            {
                for (int i = 1; i < avatarspanel.transform.childCount; i++)
                {
                    UIAvatarButtonClick AvatarClicked = avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>();

                    if (AvatarClicked != null && AvatarClicked.avatar.id == avatarId)
                    {
                        AvatarClicked.avatar.vol = 0;
                        AvatarClicked.SetMicImage(true);
                    }
                }
            }
            else
            {
                for (int i = 1; i < avatarspanel.transform.childCount; i++)
                {
                    UIAvatarButtonClick AvatarClicked = avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>();

                    if (AvatarClicked != null && AvatarClicked.avatar.id == avatarId)
                    {
                        AvatarClicked.avatar.vol = -1;
                        AvatarClicked.SetMicImage(false);
                    }
                }
            }
        }
        /// <summary>
        /// true sends SetACIsMute and false sends SetAudioCapcityMute, one order per selected
        /// avatar, without changing any row.
        /// </summary>
        void SpeakClick(bool speak)
        {
            if (speak)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetACIsMute, false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetAudioCapcityMute, false);
                }
            }
        }

        /// <summary>
        /// Sends one setStatureUp per selected avatar per click.
        /// </summary>
        void StatureUpClick()
        {
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.setStatureUp, false);
            }
        }

        /// <summary>
        /// Sends one setStatureDown per selected avatar per click.
        /// </summary>
        void StatureDownClick()
        {
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.setStatureDown, false);
            }
        }

        /// <summary>
        /// After sending logout to each selected avatar it empties the selection, so on the next
        /// frame Update disables the control buttons and unticks select-all.
        /// </summary>
        void LoginOutClick()
        {
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i];
                GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.logout, false);
            }
            GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();
        }

        /// <summary>
        /// Builds a new list on every read, in AllStaticAvatarList order. It leaves out the user's
        /// own id and any id missing from AllStaticAvatarsDic. Loops that use it in their condition
        /// or body rebuild it on each access.
        /// </summary>
        List<KeyValuePair<string, WsAvatarFrame>> wsAvatarFrame
        {
            get
            {
                List<KeyValuePair<string, WsAvatarFrame>> WAF = new List<KeyValuePair<string, WsAvatarFrame>>();
                for (var i = 0; i < mStaticThings.AllStaticAvatarList.Count; i++)
                {
                    if (mStaticThings.AllStaticAvatarList[i] != mStaticThings.I.mAvatarID)
                    {
                        if (mStaticThings.AllStaticAvatarsDic.ContainsKey(mStaticThings.AllStaticAvatarList[i]))
                        {
                            WAF.Add(new KeyValuePair<string, WsAvatarFrame>(mStaticThings.AllStaticAvatarList[i],
                            mStaticThings.AllStaticAvatarsDic[mStaticThings.AllStaticAvatarList[i]]));
                        }
                    }
                }

                return WAF;
            }
        } //自身-全部




        /// <summary>
        /// Runs only for isAdmin or sadmin and only while the panel is active in the hierarchy. It
        /// clears the search box, hides the show-all button (which only the filtered views show),
        /// and rebuilds the page buttons for the full list.
        /// </summary>
        public void LoadAvatarButtonList()
        {
            if (!mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
            {
                return;
            }

            if (!BaseMono.gameObject.activeInHierarchy)
            {
                return;
            }

            this.SearchUserName.text = null;

            this.GetAllAvatorButton.gameObject.SetActive(false);

            // The page count rounds up: 45 avatars gives 45/20 = 2.25, so 3 pages; 0 avatars gives
            // 0 pages.
            int count = Mathf.CeilToInt(wsAvatarFrame.Count * 1f / pagecountnum);
            this.pageGrid.GetComponent<PageGrid>().maxPageIndex = count;
            pageGrid.GetComponent<PageGrid>().UpadateUIPageFromHead();
            // Hides every page button first, so only the ones turned on below are visible.
            for (int i = 0; i < pageGrid.childCount; i++)
            {
                if (pageGrid.GetChild(i))
                {
                    pageGrid.GetChild(i).gameObject.SetActive(false);
                }
            }
            // Reopens the page last shown, which GotoPage clamps if the list is now shorter.
            GotoPage(nowpage);

            // Shows the first min(count, 7) page buttons and points them and the grid at GotoPage.
            // Buttons beyond the seventh stay hidden in both branches.
            if (count < 7)
            {
                for (int i = 0; i < count; i++)
                {
                    if (pageGrid.GetChild(i))
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = this.GotoPage;
                    }
                }
                pageGrid.GetComponent<PageGrid>().action = this.GotoPage;
            }
            else if (count >= 7)
            {
                for (int i = 0; i < 7; i++)
                {
                    if (pageGrid.GetChild(i))
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = this.GotoPage;
                    }
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPage;
            }
        }


        /// <summary>
        /// Clamps the requested page to the last index, (n-1)/20 in integer division. With 45
        /// avatars that is 44/20 = 2, so a request for page 5 shows page 2. With 0 avatars,
        /// (0-1)/20 truncates to 0.
        /// </summary>
        void GotoPage(int setPage)
        {

            var all = wsAvatarFrame;
            if (setPage <= (all.Count - 1) / pagecountnum)
            {
                nowpage = setPage;
            }
            else
            {
                nowpage = (all.Count - 1) / pagecountnum;
            }
            // Object.Destroy takes effect at the end of the frame, so the old rows are still
            // children during the loops below.
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
            }
            // Clones one row per index on this page, stopping at the list end. vol comes from
            // AvatarMicStatusDic when it has the key; otherwise the row keeps the value already on
            // the WsAvatarFrame.
            for (int i = nowpage * pagecountnum; i < (nowpage + 1) * pagecountnum; i++)
            {
                if (i < wsAvatarFrame.Count)
                {
                    GameObject newItem = UnityEngine.Object.Instantiate(UIAvatorButton, avatarspanel.transform);
                    newItem.GetILComponent<UIAvatarButtonClick>().avatar = wsAvatarFrame[i].Value;
                    if (GameDataManager.avatarData.AvatarMicStatusDic.ContainsKey(wsAvatarFrame[i].Key))
                    {
                        newItem.GetILComponent<UIAvatarButtonClick>().avatar.vol = GameDataManager.avatarData.AvatarMicStatusDic[wsAvatarFrame[i].Key];
                    }
                }
            }
            // Walks old rows still pending destruction as well as the new ones. It returns at the
            // first child without a UIAvatarButtonClick, which leaves later rows unmarked. Each
            // row shows its marker if selected, and its mic icon open when vol is 0 or more.
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                if (avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>() == null)
                {
                    return;
                }
                UIAvatarButtonClick avatarButton = avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>();
                for (int a = 0; a < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; a++)
                {
                    if (GameManager.Instance.avatarManager.SelectwsAvatarFrames[a] == avatarButton.avatar.id)
                    {
                        avatarspanel.transform.GetChild(i).GetChild(1).gameObject.SetActive(true);
                    }
                }
                if (avatarButton.avatar.vol < 0)
                {
                    avatarButton.SetMicImage(false);
                }
                else
                {
                    avatarButton.SetMicImage(true);
                }
            }
        }

        /// <summary>
        /// The button label is the share state. If it equals the "16" language string, the label
        /// switches to "17" at once and a share request starts; any other label starts a close
        /// request. SetShareStatus and SetCloseStatus write these same two strings.
        /// </summary>
        private void ShareClick()
        {
            Debug.Log("共享");
            if (ShareButton.transform.GetChild(0).GetComponent<Text>().text.Equals(LanguageDataBase.GetLanguageString("PC_RoomPanel", "16")))
            {
                ShareButton.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("PC_RoomPanel", "17");
                ShareNowRoom();
            }
            else
            {
                CloseShareNowRoom();
            }
        }


        /// <summary>
        /// A non-empty nowtoken on the current room shows the share state; a null room or empty
        /// token shows the closed state.
        /// </summary>
        public void InitShareButton()
        {
            if (NowRoomButton != null)
            {
                if (NowRoomButton.nowtoken != "")
                {
                    SetShareStatus();
                }
                else
                {
                    SetCloseStatus();
                }
            }
            else
            {
                SetCloseStatus();
            }

        }

        /// <summary>
        /// Blocks a second share or close request while set. ClearIsSharing clears it after one
        /// second, whether or not the request has finished.
        /// </summary>
        bool issharing;
        DateTime lastTimeCalled;

        /// <summary>
        /// While a request is blocked, shows a yellow notice and sends nothing. Otherwise starts
        /// the request and the one-second block.
        /// </summary>
        private void ShareNowRoom()
        {
            if (!issharing)
            {
                BaseMono.StartCoroutine(IE_ShareNowRoom());
                this.issharing = true;
                BaseMono.StopCoroutine(ClearIsSharing());
                BaseMono.StartCoroutine(ClearIsSharing());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_0"), InfoColor.Yellow, 3f);
            }

        }

        /// <summary>
        /// Disables the share button for one second, then enables it again and clears issharing.
        /// </summary>
        IEnumerator ClearIsSharing()
        {
            this.ShareButton.interactable = false;
            yield return new WaitForSeconds(1);
            issharing = false;
            this.ShareButton.interactable = true;
        }

        /// <summary>
        /// The 6-character code is generated before the room check. A missing room shows the closed
        /// state without any request.
        /// </summary>
        IEnumerator IE_ShareNowRoom()
        {
            string gentoken = GenerateRandomString(6);
            if (NowRoomButton == null || NowRoomButton.roominfo == null)
            {
                SetCloseStatus();
                yield break;
            }
            // Builds a GET to serverhttp + now_ServerURL + "/" + apiversion + "/sharerooms" with
            // the room id and the new code as query values, then appends urltokenfix.
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/sharerooms?roomid=" + NowRoomButton.roomInfo.vr_rooms_id + "&token=" + gentoken;

            url += mStaticThings.urltokenfix;
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            // On a transport error it shows the red notice with the error text, resets the label
            // to closed, and stops.
            if (request.error != null)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_1") + request.error, InfoColor.Red, 6f);
                SetCloseStatus();
                request.Dispose();
                yield break;
            }
            // The body is expected to be a JSON object whose info field holds the result text.
            // Only an exact match with the compared string counts as success.
            JsonData data = LitJson.JsonMapper.ToObject(request.downloadHandler.text);
            if (data["info"].ToString() == "sucess")
            {
                if (NowRoomButton != null)
                {
                    // The code is stored on the shared room item, so InitShareButton and
                    // IESetShareStatus later read it from there.
                    NowRoomButton.nowtoken = gentoken;
                }
                SetShareStatus();

                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_2"), InfoColor.Green, 6f);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_3") + data["info"].ToString(),
                    InfoColor.Red, 6f);
                SetCloseStatus();
            }

        }

        /// <summary>
        /// The same one-second gate as ShareNowRoom, with its own yellow notice.
        /// </summary>
        private void CloseShareNowRoom()
        {
            if (!issharing)
            {
                BaseMono.StartCoroutine(IE_CloseShareNowRoom());
                this.issharing = true;
                BaseMono.StopCoroutine(ClearIsSharing());
                BaseMono.StartCoroutine(ClearIsSharing());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_4"), InfoColor.Yellow, 3f);
            }

        }

        /// <summary>
        /// With no room it exits quietly, and the label keeps the value ShareClick left on it. A
        /// closerooms request carries only the room id.
        /// </summary>
        IEnumerator IE_CloseShareNowRoom()
        {
            if (NowRoomButton == null || NowRoomButton.roominfo == null)
            {
                yield break;
            }

            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/closerooms?roomid=" + NowRoomButton.roomInfo.vr_rooms_id;

            url += mStaticThings.urltokenfix;

            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            // On error or a non-success info, the token and the shared display are left as they
            // were; only a notice is shown.
            if (request.error != null)
            {
                Debug.LogWarning("Room Server get /userlogin error");
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_5") + request.error, InfoColor.Red, 6f);
                request.Dispose();
                yield break;
            }
            var data = LitJson.JsonMapper.ToObject(request.downloadHandler.text);
            if (data["info"].ToString() == "sucess")
            {
                if (NowRoomButton != null)
                {
                    // Emptying nowtoken makes InitShareButton show the closed state from now on.
                    NowRoomButton.nowtoken = "";
                }
                SetCloseStatus();
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_6"), InfoColor.Green, 4f);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_7") + data["info"].ToString(),
                    InfoColor.Red, 6f);
            }

        }

        /// <summary>
        /// Runs on BaseMono, so the delay below stops if that object is disabled.
        /// </summary>
        private void SetShareStatus()
        {
            BaseMono.StartCoroutine(IESetShareStatus());
        }

        /// <summary>
        /// Waits half a second, then shows the code box, the room's current nowtoken and the "17"
        /// label. A SetCloseStatus call made during the wait is overwritten when this finishes.
        /// </summary>
        IEnumerator IESetShareStatus()
        {
            yield return new WaitForSeconds(0.5f);
            ShareText.transform.parent.gameObject.SetActive(true);
            ShareText.text = NowRoomButton.nowtoken;
            ShareButton.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("PC_RoomPanel", "17");
        }

        /// <summary>
        /// Applies at once: empties and hides the code box and sets the "16" label that ShareClick
        /// tests for.
        /// </summary>
        private void SetCloseStatus()
        {
            ShareText.text = "";
            ShareText.transform.parent.gameObject.SetActive(false);
            ShareButton.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("PC_RoomPanel", "16");
        }


        /// <summary>
        /// For each character it fills 4 bytes from RandomNumberGenerator, reads them as a UInt32
        /// and takes the remainder by 29 to index shareCodeChars. Example: a value of 100 gives 100
        /// % 29 = 13, which is 'e'. A length of 0 returns an empty string.
        /// </summary>
        public string GenerateRandomString(int length)
        {
            string res = string.Empty;
            using (var Rd = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    Rd.GetBytes(buffer);
                    res += shareCodeChars[BitConverter.ToUInt32(buffer, 0) % (uint)shareCodeChars.Length].ToString();
                }
            }
            return res;

        }
        /// <summary>
        /// Leaves the open-mic view, then collects avatars whose name contains the search text.
        /// Regex.Escape turns the text into a literal, so this is a case-sensitive substring test.
        /// Empty text matches every name, but then the full list is reloaded instead.
        /// </summary>
        void SearchUserClick()
        {
            isSelectMic = false;
            showOpenMicToogle.isOn = false;

            SameAvatarList.Clear();
            for (int i = 0; i < wsAvatarFrame.Count; i++)
            {
                if (Regex.IsMatch(wsAvatarFrame[i].Value.name, Regex.Escape(SearchUserName.text)))
                {
                    SameAvatarList.Add(wsAvatarFrame[i].Value);
                }
                
            }
            if (SearchUserName.text == "")
            {
                LoadAvatarButtonList();
                return;
            }
            // A non-empty search shows the show-all button. With no matches, all rows are removed
            // and every page button is hidden.
            this.GetAllAvatorButton.gameObject.SetActive(true);
            if (SameAvatarList.Count != 0)
            {
                SameName();
            }
            else
            {
                for (int i = 1; i < avatarspanel.transform.childCount; i++)
                {
                    UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
                }
                for (int i = 0; i < pageGrid.childCount; i++)
                {
                    pageGrid.GetChild(i).gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Pages the search results from page 0. With fewer than 7 pages it also hides the unused
        /// page buttons. With 7 or more it assumes pageGrid has at least 7 children and shows the
        /// first seven.
        /// </summary>
        void SameName()
        {
            int count = Mathf.CeilToInt(SameAvatarList.Count * 1f / pagecountnum);
            this.pageGrid.GetComponent<PageGrid>().maxPageIndex = count;
            this.GotoPageName(0);

            if (count < 7)
            {
                for (int i = 0; i < pageGrid.childCount; i++)
                {
                    if (i < count)
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPageName;
                    }
                    else
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(false);
                    }
                    
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPageName;
            }
            else if (count >=7)
            {
                for (int i = 0; i < 7; i++)
                {
                   
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPageName;
                   
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPageName;
            }      
        }

        /// <summary>
        /// Unlike GotoPage it does not clamp: a page past the end shows no rows. The row set-up and
        /// marker pass match GotoPage, with mic status looked up by avatar id.
        /// </summary>
        void GotoPageName(int setPage)     
        {
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
            }
            for (int i = setPage * pagecountnum ; i < (setPage + 1)* pagecountnum; i++)
            {
                if (i < SameAvatarList.Count)
                {
                    GameObject newItem = UnityEngine.Object.Instantiate(UIAvatorButton, avatarspanel.transform);
                    newItem.GetILComponent<UIAvatarButtonClick>().avatar = SameAvatarList[i];
                    if (GameDataManager.avatarData.AvatarMicStatusDic.ContainsKey(SameAvatarList[i].id))
                    {
                        newItem.GetILComponent<UIAvatarButtonClick>().avatar.vol = GameDataManager.avatarData.AvatarMicStatusDic[SameAvatarList[i].id];
                    }
                }
            }
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                if (avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>() == null)
                {
                    return;
                }
                UIAvatarButtonClick avatarButton = avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>();
                for (int a = 0; a < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; a++)
                {
                    if (GameManager.Instance.avatarManager.SelectwsAvatarFrames[a] == avatarButton.avatar.id)
                    {
                        avatarspanel.transform.GetChild(i).GetChild(1).gameObject.SetActive(true);
                    }
                }
                if (avatarButton.avatar.vol < 0)
                {
                    avatarButton.SetMicImage(false);
                }
                else
                {
                    avatarButton.SetMicImage(true);
                }
            }
        }
        /// <summary>
        /// For each avatar it scans AvatarMicStatusDic for its id. A value of 0 or more adds the
        /// avatar once, a negative value removes it, and avatars with no entry are left out.
        /// isSelect false goes back to the full list; true shows the show-all button and the
        /// filtered rows.
        /// </summary>
        void SelectOpenMic(bool isSelect)
        {
            OpenMicAvatarList.Clear();
            for (int i = 0; i < wsAvatarFrame.Count; i++)
            {
                foreach (KeyValuePair<string, int> kv in GameDataManager.avatarData.AvatarMicStatusDic)
                {
                    if (wsAvatarFrame[i].Value.id == kv.Key)
                    {
                        if (kv.Value >= 0)
                        {
                            if (!OpenMicAvatarList.Contains(wsAvatarFrame[i].Value))
                            {
                                OpenMicAvatarList.Add(wsAvatarFrame[i].Value);
                            }
                            
                        }
                        else
                        {
                            if (OpenMicAvatarList.Contains(wsAvatarFrame[i].Value))
                            {
                                OpenMicAvatarList.Remove(wsAvatarFrame[i].Value);
                            }
                        }
                    }
                }
            }

            if (!isSelect)
            {
                LoadAvatarButtonList();
                return;
            }

            this.GetAllAvatorButton.gameObject.SetActive(true);
            if (OpenMicAvatarList.Count != 0)
            {
                ShowOpenMicAvatar();
            }
            else
            {
                // With nobody's microphone open, all rows are removed and every page button is
                // hidden.
                for (int i = 1; i < avatarspanel.transform.childCount; i++)
                {
                    UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
                }
                for (int i = 0; i < pageGrid.childCount; i++)
                {
                    pageGrid.GetChild(i).gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// The same paging as SameName, but over OpenMicAvatarList and with GotoSelectMicPageName
        /// as the page handler.
        /// </summary>
        void ShowOpenMicAvatar()
        {
            int count = Mathf.CeilToInt(OpenMicAvatarList.Count * 1f / pagecountnum);
            this.pageGrid.GetComponent<PageGrid>().maxPageIndex = count;
            this.GotoSelectMicPageName(0);

            if (count < 7)
            {
                for (int i = 0; i < pageGrid.childCount; i++)
                {
                    if (i < count)
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoSelectMicPageName;
                    }
                    else
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(false);
                    }

                }
                pageGrid.GetComponent<PageGrid>().action = GotoSelectMicPageName;
            }
            else if (count >= 7)
            {
                for (int i = 0; i < 7; i++)
                {

                    pageGrid.GetChild(i).gameObject.SetActive(true);
                    pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoSelectMicPageName;

                }
                pageGrid.GetComponent<PageGrid>().action = GotoSelectMicPageName;
            }
        }

        /// <summary>
        /// Shows one page of OpenMicAvatarList, with the same unclamped range, row set-up and
        /// marker pass as GotoPageName.
        /// </summary>
        void GotoSelectMicPageName(int setPage)
        {
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
            }
            for (int i = setPage * pagecountnum; i < (setPage + 1) * pagecountnum; i++)
            {
                if (i < OpenMicAvatarList.Count)
                {
                    GameObject newItem = UnityEngine.Object.Instantiate(UIAvatorButton, avatarspanel.transform);
                    newItem.GetILComponent<UIAvatarButtonClick>().avatar = OpenMicAvatarList[i];
                    if (GameDataManager.avatarData.AvatarMicStatusDic.ContainsKey(OpenMicAvatarList[i].id))
                    {
                        newItem.GetILComponent<UIAvatarButtonClick>().avatar.vol = GameDataManager.avatarData.AvatarMicStatusDic[OpenMicAvatarList[i].id];
                    }
                }
            }
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                if (avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>() == null)
                {
                    return;
                }
                UIAvatarButtonClick avatarButton = avatarspanel.transform.GetChild(i).GetILComponent<UIAvatarButtonClick>();
                for (int a = 0; a < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; a++)
                {
                    if (GameManager.Instance.avatarManager.SelectwsAvatarFrames[a] == avatarButton.avatar.id)
                    {
                        avatarspanel.transform.GetChild(i).GetChild(1).gameObject.SetActive(true);
                    }
                }
                if (avatarButton.avatar.vol < 0)
                {
                    avatarButton.SetMicImage(false);
                }
                else
                {
                    avatarButton.SetMicImage(true);
                }
            }
        }
    }
}
