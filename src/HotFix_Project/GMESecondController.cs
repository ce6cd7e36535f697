/*
 * Runs GME voice chat when the room voice type equals voicemod, driven by dispatcher messages and
 * ScriptUpdate. TXCreateEngine initialises the context when appid or user changes or after a
 * failed init, then enters the room. OnEnterRoomCompleted then either turns on the audio devices,
 * sets GMEconected and announces EnterClassroom, or reports the error and sends XMExitRoom. The
 * mute, volume and exit messages adjust the audio controller and refresh the mic UI through
 * Setmikstatus. ScriptUpdate polls the context on each call and samples the mic level while
 * connected; the mute message also serves voice type "1", without touching the UI.
 */
using com.ootii.Messages;
using System;
using TencentMobileGaming;
using UnityEngine;
using System.Collections;

namespace HotFix_Project
{
    public class GMESecondController
    {
        /// <summary>
        /// Voice type value under which this class is active; for other types most handlers return
        /// or do nothing.
        /// </summary>
        static string voicemod = "4";
        
        public static void ScriptStart()
        {
            MessageDispatcher.AddListener(VRVoiceModelEventType.TXCreateEngine.ToString(), (msg) =>
            {
                VRVoiceInitConfig data = msg.Data as VRVoiceInitConfig;
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // Re-initialisation happens only if appid or user id changed or no init has
                    // succeeded. Otherwise the existing context is reused and only the room is
                    // entered again.
                    if (nowappid != data.appid || nowuser != data.userid || !isinited)
                    {
                        nowappid = data.appid;
                        nowuser = data.userid;

                        // The old context is uninitialised and the completion handler detached
                        // before init, so the handler stays attached once per successful init.
                        if (isinited)
                        {
                            ITMGContext.GetInstance().Uninit();
                            ITMGContext.GetInstance().OnEnterRoomCompleteEvent -= OnEnterRoomCompleted;
                        }

                        int ret = ITMGContext.GetInstance().Init(data.appid, data.userid);
                        // On failure isinited stays false and the room is not entered, so the next
                        // TXCreateEngine retries init even with the same appid and user.
                        if (ret != QAVError.OK)
                        {
                            Debug.LogWarning("init gme error: " + ret);
                            isinited = false;
                            return;
                        }
                        isinited = true;
                        ITMGContext.GetInstance().OnEnterRoomCompleteEvent += OnEnterRoomCompleted;
                    }

                    ITMGContext.GetInstance().SetRangeAudioTeamID(0);
                    ITMGContext.GetInstance().SetRangeAudioMode(ITMGRangeAudioMode.RANGE_AUDIO_MODE_WORLD); //进房之前先设置距离衰减

                    // appkey is Base64 text, and its decoded bytes are passed to EnterRoom as the
                    // key.
                    byte[] key = Convert.FromBase64String(data.appkey);
                    // The result arrives later in OnEnterRoomCompleted.
                    ITMGContext.GetInstance().EnterRoom(data.roomid, ITMGRoomType.ITMG_ROOM_TYPE_HIGHQUALITY, key);
                }
            });
            MessageDispatcher.AddListener(VRVoiceModelEventType.TXSelfMicEvent.ToString(), (msg) =>
            {
                // Data is a mute flag: true stops sending audio and false resumes it.
                bool ismute= (bool)msg.Data;
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // MicEnabled is the inverse of the mute flag and feeds Setmikstatus below and
                    // the mic-level check in ScriptUpdate.
                    GME.I.MicEnabled = !ismute;
                    // Muting stops only sending; the playback device is kept on so others can
                    // still be heard.
                    if (ismute)
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                    }
                    else
                    {
                        // Unmuting also turns the playback and capture devices back on if they
                        // were off.
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(true);

                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                        }
                    }

                    Setmikstatus();
                }
                else if(mStaticThings.I.nowRoomVoiceType == "1")
                {
                    // For voice type 1 the same audio-controller steps run, but GME.I.MicEnabled
                    // and the mic UI are left unchanged.
                    if ((bool)msg.Data)
                    {
                        // When nowVersion starts with 1.7.7, the send-disable is delayed 0.1 s
                        // through IEwaitDisableAudioSend instead of running at once.
                        if (VRSetVersionController.nowVersion.StartsWith("1.7.7"))
                        {
                            mStaticThings.I.StartCoroutine(IEwaitDisableAudioSend());
                        }
                        else
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
                        }
                        
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                    }
                    else
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(true);
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                        }
                    }
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.EnterClassroom.ToString(), (msg) =>
            {
                // This also runs after OnEnterRoomCompleted sends EnterClassroom itself, so both
                // devices are switched on after a successful entry.
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                    }

                    if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                    }
                }
            });

            MessageDispatcher.AddListener(VRVoiceModelEventType.TXExitRoom.ToString(), (msg) =>
            {
                // Runs only while connected in this voice type, so a repeated exit is ignored.
                if (mStaticThings.I.GMEconected && mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // Mic and speaker are switched off only when their state reads 1.
                    if (ITMGContext.GetInstance().GetAudioCtrl().GetMicState() == 1)
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableMic(false);
                    }
                    if (ITMGContext.GetInstance().GetAudioCtrl().GetSpeakerState() == 1)
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(false);
                    }
                    ITMGContext.GetInstance().ExitRoom();
                    // Local flags are cleared, then XMExitRoom is sent and the mic UI is redrawn
                    // as off.
                    GME.I.MicEnabled = false;
                    GME.I.SpeakEnabled = false;
                    mStaticThings.I.GMEconected = false;
                    MessageDispatcher.SendMessage("", VrDispMessageType.XMExitRoom.ToString(), "123");
                    Setmikstatus();
                }
            });
            MessageDispatcher.AddListener(VRVoiceModelEventType.TXVoiceIncre.ToString(), (msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // Data is a signed step added to the current volume and clamped to 10..200;
                    // for example 190 + 20 gives 200, which Setmikstatus shows as 100.
                    int volume = Mathf.Clamp(GME.I.nowMicVolume + ((int)msg.Data), 10, 200);
                    GME.I.nowMicVolume = volume;
                    ITMGContext.GetInstance().GetAudioCtrl().SetMicVolume(volume);//这里jog的值才是音量大小，m里的都不起作用
                    Setmikstatus();
                }
            });
        }

        /// <summary>
        /// Coroutine for the delayed mute; it calls the audio controller directly without checking
        /// the voice type again.
        /// </summary>
        static IEnumerator IEwaitDisableAudioSend()
        {
            yield return new WaitForSeconds(0.1f);
            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
        }

        /// <summary>
        /// Init state and the appid and user id it used; TXCreateEngine compares them to decide
        /// whether to re-initialise.
        /// </summary>
        static bool isinited=false;
        private static string nowuser = "";
        private static string nowappid= "";
        static void OnEnterRoomCompleted(int result, string errorInfo)
        {
            // The result is ignored if the voice type changed while entering.
            if (mStaticThings.I.nowRoomVoiceType != voicemod)
            {
                return;
            }

            if (result == QAVError.OK)
            {
                // On success the mic and speaker are enabled and loopback disabled, then both
                // devices are switched on if off.
                ITMGContext.GetInstance().GetAudioCtrl().EnableMic(true);
                ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(true);
                ITMGContext.GetInstance().GetAudioCtrl().EnableLoopBack(false);

                if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                {
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                }
                if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                {
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                }

                // Whether audio is actually sent follows GME.I.isMicon, so entering with it off
                // keeps audio send disabled even though the mic is enabled.
                if (GME.I.isMicon)
                {
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(true);
                }
                else
                {
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
                }
                // GMEconected lets ScriptUpdate start sampling the mic level and lets TXExitRoom
                // run.
                mStaticThings.I.GMEconected = true;
                MessageDispatcher.SendMessage("", VrDispMessageType.EnterClassroom.ToString(), "123");
            }
            else
            {
                // On failure the error text is shown in red for 5 seconds and XMExitRoom is sent.
                mStaticThings.I.GMEconected = false;
                GameManager.Instance.infoController.InfoLog(errorInfo,InfoColor.Red, 5f);
                MessageDispatcher.SendMessage("", VrDispMessageType.XMExitRoom.ToString(), "123");
            }
        }

        /// <summary>
        /// Copies GME.I.MicEnabled into mStaticThings.I.MicEnabled and shows exactly one icon of
        /// each on/off pair. The label shows half the volume with integer division, so 150 shows 75
        /// and 25 shows 12.
        /// </summary>
        public static void Setmikstatus()
        {
            if (GME.I.MicEnabled)
            {
                mStaticThings.I.MicEnabled = true;
                GME.I.micon.SetActive(true);
                GME.I.micoff.SetActive(false);

                GME.I.UIMicOn.SetActive(true);
                GME.I.UIMicOff.SetActive(false);
            }
            else
            {
                mStaticThings.I.MicEnabled = false;
                GME.I.micon.SetActive(false);
                GME.I.micoff.SetActive(true);

                GME.I.UIMicOn.SetActive(false);
                GME.I.UIMicOff.SetActive(true);
            }
            GME.I.mictxt.text = (GME.I.nowMicVolume/2).ToString();
        }

        public static void ScriptUpdate()
        {
            if (mStaticThings.I.nowRoomVoiceType != voicemod)
            {
                return;
            }

            // Poll runs before the connection check, so it keeps running while a room entry is
            // pending and GMEconected is still false.
            ITMGContext.GetInstance().Poll();

            if (!mStaticThings.I.GMEconected)
            {
                return;
            }

            // The mic level is sampled only when both mic flags are on; otherwise 0 is reported.
            if (mStaticThings.I.MicEnabled && GME.I.MicEnabled)
            {
                mStaticThings.I.nowMicVol= ITMGContext.GetInstance().GetAudioCtrl().GetMicLevel();
            }
            else
            {
                mStaticThings.I.nowMicVol = 0;
            }
        }

    }
}
