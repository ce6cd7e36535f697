/*
 * Drives the right-side in-room menu. Init pulls its buttons and panels from fixed ExtralDatas
 * slots, Start wires the permanent handlers, and OnEnable and OnDisable attach and strip the Font,
 * Hand, Exit and Pen toggles each time the menu is shown or hidden. Those toggles keep the font,
 * pen and hand sub-panels mutually exclusive, and each sub-panel marks its chosen option by
 * recoloring text and image children. Mic buttons follow the stored mic state on enable and the
 * record message afterwards, and Exit leaves the room through a confirmation dialog unless a scene
 * is still loading.
 */
using DG.Tweening;
using FrameWork;
using UnityEngine.UI;
using com.ootii.Messages;
using Main_UI;

namespace Main_UI
{
    public class RightMenuPanel : HFGenerateBaseMsg

    {
        private UnityEngine.GameObject MeasureGauge;
        private UnityEngine.GameObject Font;
        private UnityEngine.GameObject Pen;
        private UnityEngine.GameObject Hand;
        private UnityEngine.GameObject Exit;
        private Button Mic;  
        private Button CloseMic;
        private Button Line;
        private Button Camera;
        private Button Close;
        private UnityEngine.GameObject PenPanel;
        private UnityEngine.GameObject FontPanel;
        private UnityEngine.GameObject HandPanel;
        private UnityEngine.GameObject MicRoot;
        private UnityEngine.GameObject installbg;
        private UnityEngine.GameObject screenbg;
        private UnityEngine.GameObject resourcebg;


        public override void Init()
        {
            // Each index must match the order of the prefab's ExtralDatas entries; the Mic, Line,
            // Camera, CloseMic and Close targets need a Button component.
            MeasureGauge = BaseMono.ExtralDatas[0].Target.gameObject;
            Font = BaseMono.ExtralDatas[1].Target.gameObject;
            Hand = BaseMono.ExtralDatas[2].Target.gameObject;
            Exit = BaseMono.ExtralDatas[3].Target.gameObject;
            Mic = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
            Line = BaseMono.ExtralDatas[5].Target.GetComponent<Button>();
            Camera = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            FontPanel = BaseMono.ExtralDatas[7].Target.gameObject;
            HandPanel = BaseMono.ExtralDatas[8].Target.gameObject;
            CloseMic = BaseMono.ExtralDatas[9].Target.GetComponent<Button>();
            Pen = BaseMono.ExtralDatas[10].Target.gameObject;
            PenPanel = BaseMono.ExtralDatas[11].Target.gameObject;
            MicRoot = BaseMono.ExtralDatas[12].Target.gameObject;
            installbg = BaseMono.ExtralDatas[14].Target.gameObject;
            screenbg = BaseMono.ExtralDatas[15].Target.gameObject;
            resourcebg = BaseMono.ExtralDatas[16].Target.gameObject;
            Close = BaseMono.ExtralDatas[17].Target.GetComponent<Button>();


        }
        /// <summary>
        /// Sets installbg shown and screenbg and resourcebg hidden; called when an exit is
        /// confirmed.
        /// </summary>
        private void ReinitBg()
        {
            installbg.SetActive(true);
            screenbg.SetActive(false);
            resourcebg.SetActive(false);
        }
        public override void Awake()
        {
        }

        public override void Start()
        {
            // Listeners added in Start stay attached for the component's lifetime, unlike the four
            // toggles that OnEnable adds and OnDisable removes.
            this.MeasureGauge.GetComponent<Button>().onClick.AddListener(this.MeasureGaugeClick);
            this.Close.onClick.AddListener(() => {

                // Sends the same "SettingButtonClick" false message that RoomInPanel's setting
                // button sends when it collapses its panel.
                MessageDispatcher.SendMessage("", "SettingButtonClick", false, 0f);
            });
            if (VRPublishSettingController.I.PublishNetworkState == NetworkState.online)
            {
                // In online publishing mode the exit button is made non-interactable, so its click
                // handler cannot fire while it stays that way.
                this.Exit.GetComponent<Button>().interactable = false;
            }
            this.Mic.onClick.AddListener(this.micopen);
            this.CloseMic.onClick.AddListener(this.micClose);
            this.Camera.onClick.AddListener(this.Cameraopen);
            // Option buttons are taken by child order: font 0 Chinese and 1 English, hand 0 raise
            // and 1 clap, pen 0 laser, 1 space and 2 close.
            FontPanel.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(this.ChineseClik);
            FontPanel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(this.EnglishClik);
            HandPanel.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(this.RaiseHandClick);
            HandPanel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(this.HandClapClick);
            PenPanel.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(this.LaserPenClick);
            PenPanel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(this.SpacePenClick);
            PenPanel.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(this.ClosePen);
            // Record-state messages drive the mic buttons after OnEnable has set their first
            // state.
            MessageDispatcher.AddListener(VRVoiceModelEventType.OPENRECORD.ToString(), VoiceStateChange);
        }
        void MeasureGaugeClick()
        {
            // Hides child 2 of both the Font and Hand buttons; nothing else changes.
            this.Font.transform.GetChild(2).gameObject.SetActive(false);
            this.Hand.transform.GetChild(2).gameObject.SetActive(false);
        }



        void FontClick()
        {

            // Opening the font panel closes the pen and hand panels, so at most one sub-panel is
            // open; a second click only closes it.
            if (!FontPanel.activeSelf)
            {
                PenPanel.SetActive(false);
                HandPanel.SetActive(false);
                FontPanel.SetActive(true);
            }
            else
            {
                FontPanel.SetActive(false);
            }


        }

        void PenClick()
        {
            if (!PenPanel.activeSelf)
            {
                PenPanel.SetActive(true);
                HandPanel.SetActive(false);
                FontPanel.SetActive(false);
                // Opening the pen panel starts the laser pen right away; closing it through this
                // toggle turns the laser off with SetLaserwidthenable(false).
                GameManager.Instance.SelfDrawLineController.DrawSelfLaserLine();
            }
            else
            {
                PenPanel.SetActive(false);
                GameManager.Instance.SelfDrawLineController.SetLaserwidthenable(false);
            }
        }
        void HandClick()
        {
            // Same toggle pattern as FontClick, with the hand panel as the one left open.
            if (!HandPanel.activeSelf)
            {
                PenPanel.SetActive(false);
                HandPanel.SetActive(true);
                FontPanel.SetActive(false);
            }
            else
            {
                HandPanel.SetActive(false);
            }
        }

        void ExitClick()
        {
            // All sub-panels close and message 104 is sent with false before either branch; the
            // cancel callback below sends 104 with true.
            PenPanel.SetActive(false);
            HandPanel.SetActive(false);
            FontPanel.SetActive(false);
            OneParamMsg.AutoAllocate(104, false);
            // While a scene is loading the exit is refused: a localized notice shows for six
            // seconds, the mic root and screen gamepad are shown again, and the dialog is hidden.
            if (GameManager.Instance.sceneLoader.isSceneLoading)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("Common", "Sceneisloading"), InfoColor.white, 6f);
                MicRoot.SetActive(true);
                SelfEyeCameraController.I.ScreenGamepad.SetActive(true);
                GameManager.Instance.showExitRoomDialog.gameObject.SetActive(false);
            }
            else
            {
                // The first delegate runs on confirm, the second on cancel.
                GameManager.Instance.showExitRoomDialog.ShowDialog(LanguageDataBase.GetLanguageString("Common", "exitTips"), delegate ()
                {
                    // Confirm order: reset backgrounds, broadcast UserLogOut, restore the mic root
                    // and gamepad, leave the room, hide the dialog, and in online mode show the
                    // loading panel.
                    ReinitBg();
                    OneParamMsg.AutoAllocate((int)CustomMessage.UserLogOut, false);
                    MicRoot.SetActive(true);
                    SelfEyeCameraController.I.ScreenGamepad.SetActive(true);
                    GUIManager.Instance.ExitRoom(true, true);
                    GameManager.Instance.showExitRoomDialog.gameObject.SetActive(false);
                    if (VRPublishSettingController.I.PublishNetworkState == NetworkState.online)
                    {
                        GameManager.Instance.userLoginController.SetLoadingPanelEnabled(true);
                    }

                }, delegate ()
                {
                    OneParamMsg.AutoAllocate(104, true);
                });
            }
        }
        public override void OnEnable()
        {
            //更改麦的显示状态
            if (mStaticThings.I.MicEnabled)
            {
                CloseMic.gameObject.SetActive(false);
                Mic.gameObject.SetActive(true);
            }
            else
            {
                CloseMic.gameObject.SetActive(true);
                Mic.gameObject.SetActive(false);
            }
            // These four listeners are added on every enable and removed in OnDisable. Without
            // that pairing each reopen would add another copy, and one click would toggle a panel
            // twice.
            this.Font.GetComponent<Button>().onClick.AddListener(this.FontClick);
            this.Hand.GetComponent<Button>().onClick.AddListener(this.HandClick);
            this.Exit.GetComponent<Button>().onClick.AddListener(this.ExitClick);
            this.Pen.GetComponent<Button>().onClick.AddListener(this.PenClick);

        }

        void VoiceStateChange(IMessage rMessage)
        {
            //更改麦的显示状态
            if ((bool)rMessage.Data)
            {
                this.CloseMic.gameObject.SetActive(true);
                this.Mic.gameObject.SetActive(false);

            }
            else
            {
                this.CloseMic.gameObject.SetActive(false);
                this.Mic.gameObject.SetActive(true);
            }

        }


        public override void OnDisable()
        {
            // RemoveAllListeners also drops any other listener on these four buttons, including
            // ones added elsewhere.
            this.Font.GetComponent<Button>().onClick.RemoveAllListeners();
            this.Hand.GetComponent<Button>().onClick.RemoveAllListeners();
            this.Exit.GetComponent<Button>().onClick.RemoveAllListeners();
            this.Pen.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        public override void Update()
        {

        }
        public override void HandleMsg(int msgId, object data)
        {

        }

        public void micopen()
        {

            // Button visibility is not changed here; it changes only in OnEnable and
            // VoiceStateChange.
            GameManager.Instance.GMEController.MultMic(true);
        }

        public void micClose()
        {

            GameManager.Instance.GMEController.MultMic(false);

        }
        public void Cameraopen()
        {
            GameManager.Instance.takePhoeoController.Captrue();
        }
        public void VideoOpen()
        {
        }

        private void ChangeMicState()
        {
            if (mStaticThings.I.MicEnabled)
            {
                // Takes the icon from ExtralDataObjs 0 when the mic is enabled, or 1 otherwise.
                // The as-cast yields null if the object is not a Sprite, leaving the image without
                // a sprite.
                Mic.transform.GetComponent<Image>().sprite = BaseMono.ExtralDataObjs[0].Target as UnityEngine.Sprite;

            }
            else
            {
                Mic.transform.GetComponent<Image>().sprite = BaseMono.ExtralDataObjs[1].Target as UnityEngine.Sprite;
            }
        }
        //改变按钮状态
        private void ChangeLineState()
        {
            if (mStaticThings.I.isdrawingon)
            {
                Mic.transform.GetComponent<Image>().sprite = BaseMono.ExtralDataObjs[2].Target as UnityEngine.Sprite;
            }
            else
            {
                Mic.transform.GetComponent<Image>().sprite = BaseMono.ExtralDataObjs[3].Target as UnityEngine.Sprite;
            }
        }
        /// <summary>
        /// Selected options use the shared default text and image colors. Unselected ones use gray
        /// text at 150/255 (about 0.59 per channel) and a plain white image tint. These
        /// initializers run when the instance is created, before Init.
        /// </summary>
        UnityEngine.Color TextBlue = mStaticData.DefaultTextColor;
        UnityEngine.Color ImageBlue= mStaticData.DefaultImageColor;
        UnityEngine.Color TextNormal = new UnityEngine.Color(150f / 255f, 150f / 255f, 150f / 255f);
        UnityEngine.Color ImageNormal = new UnityEngine.Color(1f, 1f, 1f); 
        void ChineseClik()
        {
            // Each option has a Text at child 0 and an Image at child 1. The chosen option gets
            // the selected colors and the other the normal ones before the language change is
            // requested.
            FontPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextBlue;
            FontPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageBlue;

            FontPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextNormal;
            FontPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageNormal;
            LanguageDataBase.Instance.OnLanguageChange((int)LanguageType.CN);
        }
        void EnglishClik()
        {
            FontPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextNormal;
            FontPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageNormal;

            FontPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextBlue;
            FontPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageBlue;
            LanguageDataBase.Instance.OnLanguageChange((int)LanguageType.EN);
        }


        void RaiseHandClick()
        {
            // Only recolors the two hand options; no other action is taken here on raise or clap.
            HandPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextBlue;
            HandPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageBlue;

            HandPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextNormal;
            HandPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageNormal;
        }
        void HandClapClick()
        {
            HandPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextNormal;
            HandPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageNormal;

            HandPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextBlue;
            HandPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageBlue;
        }

        void LaserPenClick()
        {
            // Laser and space pen each highlight their own option, reset the other two, and then
            // start that pen type on the draw-line controller.
            PenPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextBlue;
            PenPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageBlue;

            PenPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextNormal;
            PenPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageNormal;


            PenPanel.transform.GetChild(2).GetChild(0).GetComponent<Text>().color = TextNormal;
            PenPanel.transform.GetChild(2).GetChild(1).GetComponent<Image>().color = ImageNormal;

            GameManager.Instance.SelfDrawLineController.DrawSelfLaserLine();
        }
        void SpacePenClick()
        {
            PenPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextNormal;
            PenPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageNormal;

            PenPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextBlue;
            PenPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageBlue;


            PenPanel.transform.GetChild(2).GetChild(0).GetComponent<Text>().color = TextNormal;
            PenPanel.transform.GetChild(2).GetChild(1).GetComponent<Image>().color = ImageNormal;
            GameManager.Instance.SelfDrawLineController.DrawSelfSpaceLine();
        }
        void ClosePen()
        {
            PenPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = TextNormal;
            PenPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color = ImageNormal;

            PenPanel.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = TextNormal;
            PenPanel.transform.GetChild(1).GetChild(1).GetComponent<Image>().color = ImageNormal;


            // Closing highlights the close option, turns the laser off and hides the pen panel, so
            // the next Pen click reopens it and restarts the laser through PenClick.
            PenPanel.transform.GetChild(2).GetChild(0).GetComponent<Text>().color = TextBlue;
            PenPanel.transform.GetChild(2).GetChild(1).GetComponent<Image>().color = ImageBlue;

            GameManager.Instance.SelfDrawLineController.SetLaserwidthenable(false);
            PenPanel.SetActive(false);
        }
    }
}
