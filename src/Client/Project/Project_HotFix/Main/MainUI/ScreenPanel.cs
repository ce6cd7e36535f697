/*
 * Drives a panel of buttons for a shared big screen and for screen and camera sharing. Start wires
 * each button in BaseMono.ExtralDatas either to a bigScreenController adjustment or to a message
 * sent through MessageDispatcher. It also subscribes to two messages that reset the sharing
 * buttons, and OnDestroy removes those listeners. OnEnable subscribes to big-screen state changes.
 * It syncs the show/hide pair (entries 0 and 13) with whether mStaticThings.I.BigscreenObj is
 * active, and sets entries 14–17 from the local avatar's current share data. OnDisable drops only
 * that state listener. The show and hide clicks also send the new state as a BigScreenIsShow room
 * data entry.
 */
using com.ootii.Messages;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    public class ScreenPanel : HFGenerateBase
    {
        /// <summary>
        /// Read through GameManager on every access rather than cached, so each click uses whatever
        /// controller GameManager holds at that moment.
        /// </summary>
        public BigScreenController bigScreenController => GameManager.Instance.bigScreenController;
        /// <summary>
        /// Holds the delegate registered in OnEnable so OnDisable can remove that same instance;
        /// null means none is registered.
        /// </summary>
        private MessageHandler bigScreenStateHandler;
        /// <summary>
        /// Set when Start registers it and passed to RemoveListener in OnDestroy, together with
        /// shareDefaultScreenHandler.
        /// </summary>
        private MessageHandler stopSelfShareHandler;
        private MessageHandler shareDefaultScreenHandler;
        public override void Init()
        {
           
        }
        public override void Awake()
        {
            
        }
        public override void Start()
        {
            // Entries 0 and 13 are the show/hide pair, and exactly one is active at a time.
            // ShowScreenClick, HideScreenClick, OnEnable and the state listener all set entry 0 to
            // the opposite of entry 13.
            BaseMono.ExtralDatas[0].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowScreenClick();
            });
            BaseMono.ExtralDatas[13].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                HideScreenClick();
            });
            // Entries 9–12 and 1–8 nudge the big screen by fixed steps: ±1 on X, Y and Z, ±0.1
            // scale, ±20 bend and ±10 rotation. Within each pair only the sign differs.
            BaseMono.ExtralDatas[9].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenPosX(1);
            });
            BaseMono.ExtralDatas[10].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenPosX(-1);
            });
            BaseMono.ExtralDatas[11].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenPosY(1);
            });
            BaseMono.ExtralDatas[12].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenPosY(-1);
            });
            BaseMono.ExtralDatas[1].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenPosZ(1);
            });
            BaseMono.ExtralDatas[2].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenPosZ(-1);
            });
            BaseMono.ExtralDatas[3].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenScale(0.1f);
            });
            BaseMono.ExtralDatas[4].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenScale(-0.1f);
            });
            BaseMono.ExtralDatas[5].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetAddBigscreenBend(20);
            });
            BaseMono.ExtralDatas[6].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetAddBigscreenBend(-20);
            });
            BaseMono.ExtralDatas[7].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenRotate(10);
            });
            BaseMono.ExtralDatas[8].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                bigScreenController.SetBigscreenRotate(-10);
            });
            // Entry 14 starts a screen share with the default share panel. On PC it also hides the
            // under-menu panel and shows entry 18.
            BaseMono.ExtralDatas[14].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                MessageDispatcher.SendMessageData(AgoraMessageType.Agora_StartShareScreen.ToString(), AgoraShareController.GetDefaultSharePanel());
                //在pc端才会隐藏
                if(AgoraScreenShareControllerForPC.IsApplicationRunInPC())
                {
                    GUIManager.Instance.UnderMenuPanel.gameObject.SetActive(false);
                    BaseMono.ExtralDatas[18].Target.gameObject.SetActive(true);
                }
                // Entry 14 is not swapped for 15 here; that swap happens in the
                // Agora_ShareDefaultScreen listener below. Here only the camera pair is reset to
                // 16 shown and 17 hidden.
                BaseMono.ExtralDatas[16].Target.gameObject.SetActive(true);
                BaseMono.ExtralDatas[17].Target.gameObject.SetActive(false);
            });
            // The stop buttons (15 and 17) only send their stop message with true, and their
            // handlers change no button visibility.
            BaseMono.ExtralDatas[15].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                MessageDispatcher.SendMessageData(AgoraMessageType.Agora_StopShareScreen.ToString(), true);
            });
            BaseMono.ExtralDatas[16].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Starting a camera share puts the screen pair back to 14 shown and 15 hidden, but
                // leaves 16 and 17 as they are.
                MessageDispatcher.SendMessageData(AgoraMessageType.Agora_StartShareCamera.ToString(), AgoraShareController.GetDefaultSharePanel());
                BaseMono.ExtralDatas[14].Target.gameObject.SetActive(true);
                BaseMono.ExtralDatas[15].Target.gameObject.SetActive(false);
            });
            BaseMono.ExtralDatas[17].Target.GetComponent<Button>().onClick.AddListener(() =>
            {
                MessageDispatcher.SendMessageData(AgoraMessageType.Agora_StopShareCamera.ToString(), true);
            });
            // Restores all four sharing buttons to their start state: 14 and 16 shown, 15 and 17
            // hidden.
            MessageDispatcher.AddListener(WsMessageType.StopSelfShareByOutSide.ToString(), stopSelfShareHandler = (msg) =>
            { BaseMono.ExtralDatas[16].Target.gameObject.SetActive(true);
                BaseMono.ExtralDatas[17].Target.gameObject.SetActive(false);
                BaseMono.ExtralDatas[14].Target.gameObject.SetActive(true);
                BaseMono.ExtralDatas[15].Target.gameObject.SetActive(false);
            });
            // Swaps the screen-share pair to its stop state (15 shown) once a default screen share
            // is reported.
            MessageDispatcher.AddListener(AgoraMessageType.Agora_ShareDefaultScreen.ToString(), shareDefaultScreenHandler = (msg) =>
            { BaseMono.ExtralDatas[14].Target.gameObject.SetActive(false);
                BaseMono.ExtralDatas[15].Target.gameObject.SetActive(true);
            });


            //VR端是不能共享屏幕的
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.OutLine
                || mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
            {
                // && binds tighter than ||, so the condition reads OutLine or (VR app and mobile).
                // In that case entries 14–17 stay visible but cannot be clicked. This is checked
                // only once, in Start.
                BaseMono.ExtralDatas[14].Target.GetComponent<Button>().interactable = false;
                BaseMono.ExtralDatas[15].Target.GetComponent<Button>().interactable = false;
                BaseMono.ExtralDatas[16].Target.GetComponent<Button>().interactable = false;
                BaseMono.ExtralDatas[17].Target.GetComponent<Button>().interactable = false;
            }

        }

        public override void OnEnable()
        {
            // A fresh delegate is built each time the panel is enabled. It casts msg.Data to
            // WsBigScreen and mirrors its enabled flag onto the show/hide pair.
            bigScreenStateHandler = (msg) =>
            {
                WsBigScreen agorabigscreendata = msg.Data as WsBigScreen;
                BaseMono.ExtralDatas[0].Target.gameObject.SetActive(!agorabigscreendata.enabled);
                BaseMono.ExtralDatas[13].Target.gameObject.SetActive(agorabigscreendata.enabled);
            };
            MessageDispatcher.AddListener(WsMessageType.SetBigScreenState.ToString(), bigScreenStateHandler);

            // The listener only reacts to later messages, so the pair is first set from whether
            // the big screen object is active right now.
            if (mStaticThings.I.BigscreenObj.gameObject.activeSelf)
            {
                BaseMono.ExtralDatas[0].Target.gameObject.SetActive(false);
                BaseMono.ExtralDatas[13].Target.gameObject.SetActive(true);
            }
            else
            {
                BaseMono.ExtralDatas[0].Target.gameObject.SetActive(true);
                BaseMono.ExtralDatas[13].Target.gameObject.SetActive(false);
            }

            // Looks up share data for the local avatar. Null leaves entries 14–17 as they were.
            var sdata = AgoraShareController.GetScreenShareData(mStaticThings.I.mAvatarID);
            if (sdata != null)
            {
                // A PC window or VR device share puts the screen pair in its stop state and the
                // camera pair in its start state, and a camera share does the reverse. Any other
                // share type changes nothing.
                if (sdata.sharetype == (int)AgoraShareType.PCWindow || sdata.sharetype == (int)AgoraShareType.VRDevice)
                {
                    BaseMono.ExtralDatas[16].Target.gameObject.SetActive(true);
                    BaseMono.ExtralDatas[17].Target.gameObject.SetActive(false);
                    BaseMono.ExtralDatas[14].Target.gameObject.SetActive(false);
                    BaseMono.ExtralDatas[15].Target.gameObject.SetActive(true);
                }
                else if (sdata.sharetype == (int)AgoraShareType.Camera)
                {
                    BaseMono.ExtralDatas[14].Target.gameObject.SetActive(true);
                    BaseMono.ExtralDatas[15].Target.gameObject.SetActive(false);
                    BaseMono.ExtralDatas[16].Target.gameObject.SetActive(false);
                    BaseMono.ExtralDatas[17].Target.gameObject.SetActive(true);
                }
            }
        }

        public override void OnDisable()
        {
            // The guard lets OnDisable run without a registered listener, and clearing the field
            // keeps a second call from removing it twice.
            if (bigScreenStateHandler != null)
            {
                MessageDispatcher.RemoveListener(WsMessageType.SetBigScreenState.ToString(), bigScreenStateHandler);
                bigScreenStateHandler = null;
            }
        }

        public override void OnDestroy()
        {
            // These two listeners live from Start until destruction, so they keep reacting while
            // the panel is disabled.
            MessageDispatcher.RemoveListener(WsMessageType.StopSelfShareByOutSide.ToString(), stopSelfShareHandler);
            MessageDispatcher.RemoveListener(AgoraMessageType.Agora_ShareDefaultScreen.ToString(), shareDefaultScreenHandler);
        }

        /// <summary>
        /// Sends the string "1" under BigScreenIsShow with sall false. HideScreenClick sends "0"
        /// under the same key, so the entry holds whichever click came last.
        /// </summary>
        private void ShowScreenClick()
        {
            bigScreenController.EnableBigscreen(true);
            BaseMono.ExtralDatas[0].Target.gameObject.SetActive(false);
            BaseMono.ExtralDatas[13].Target.gameObject.SetActive(true);
            VRSaveRoomData sVRRoom_BigScreen = new VRSaveRoomData();
            sVRRoom_BigScreen.sall = false;
            sVRRoom_BigScreen.key = VRControllerKeyName.BigScreenIsShow.ToString();
            sVRRoom_BigScreen.value = "1";
            MessageDispatcher.SendMessage(this, WsMessageType.UpdateRoomData.ToString(), sVRRoom_BigScreen, 0);
        }

        /// <summary>
        /// Mirror of ShowScreenClick: disables the big screen, reverses the pair and sends "0".
        /// </summary>
        private void HideScreenClick()
        {
            bigScreenController.EnableBigscreen(false);
            BaseMono.ExtralDatas[0].Target.gameObject.SetActive(true);
            BaseMono.ExtralDatas[13].Target.gameObject.SetActive(false);
            VRSaveRoomData sVRRoom_BigScreen = new VRSaveRoomData();
            sVRRoom_BigScreen.sall = false;
            sVRRoom_BigScreen.key = VRControllerKeyName.BigScreenIsShow.ToString();
            sVRRoom_BigScreen.value = "0";
            MessageDispatcher.SendMessage(this, WsMessageType.UpdateRoomData.ToString(), sVRRoom_BigScreen,0);
        }
    }
}
