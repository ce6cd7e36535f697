// Stand-in for the Tencent GME voice SDK (TencentMobileGaming): a plain context that keeps what is set through it
// (ids, room, range mode, mic/speaker/device switches, mic volume) and raises the enter-room result on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TencentMobileGaming
{
    public static class QAVError { public const int OK = 0; }
    public enum ITMGRangeAudioMode { RANGE_AUDIO_MODE_WORLD, RANGE_AUDIO_MODE_TEAM }
    public enum ITMGRoomType { ITMG_ROOM_TYPE_FLUENCY = 1, ITMG_ROOM_TYPE_STANDARD, ITMG_ROOM_TYPE_HIGHQUALITY }
    public delegate void QAVEnterRoomComplete(int result, string error_info);

    public class ITMGContext
    {
        static ITMGContext instance;
        static readonly List<(int frame, Action raise)> pending = new List<(int, Action)>();
        static ITMGContext()
        {
            Engine.AddResetHook(() => { instance = null; pending.Clear(); });
            Engine.AddFrameHook(() =>
            {
                var due = pending.Where(p => p.frame < Engine.frameCount).ToList();
                pending.RemoveAll(due.Contains);
                foreach (var p in due) p.raise();
            });
        }
        public static ITMGContext GetInstance() => instance ??= new ITMGContext();

        public string appId, openId, roomId;
        public bool inited, inRoom;
        public int teamId, polls;
        public ITMGRangeAudioMode rangeMode;
        /// <summary>What Init answers (a test sets a failure here).</summary>
        public int initResult = QAVError.OK;
        /// <summary>What the next EnterRoom answers (a test sets a failure here).</summary>
        public int enterResult = QAVError.OK;
        public string enterError = "";
        readonly ITMGAudioCtrl audioCtrl = new ITMGAudioCtrl();
        public event QAVEnterRoomComplete OnEnterRoomCompleteEvent;

        public int Init(string sdkAppId, string openId) { appId = sdkAppId; this.openId = openId; inited = initResult == QAVError.OK; return initResult; }
        public int Uninit() { inited = false; inRoom = false; return QAVError.OK; }
        public int SetRangeAudioTeamID(int teamId) { this.teamId = teamId; return QAVError.OK; }
        public int SetRangeAudioMode(ITMGRangeAudioMode mode) { rangeMode = mode; return QAVError.OK; }
        public int EnterRoom(string roomID, ITMGRoomType roomType, byte[] authBuffer)
        {
            roomId = roomID;
            int result = inited ? enterResult : 1101;
            string error = inited ? enterError : "not initialised";
            inRoom = result == QAVError.OK;
            pending.Add((Engine.frameCount, () => OnEnterRoomCompleteEvent?.Invoke(result, error)));
            return QAVError.OK;
        }
        public int ExitRoom() { inRoom = false; return QAVError.OK; }
        /// <summary>
        /// Poll only counts calls here. In GME, callbacks such as the enter-room result are
        /// delivered from inside Poll, but this stub raises them from its frame hook on a later
        /// frame, whether or not Poll is ever called.
        /// </summary>
        public int Poll() { polls++; return QAVError.OK; }
        public ITMGAudioCtrl GetAudioCtrl() => audioCtrl;
    }

    public class ITMGAudioCtrl
    {
        public bool audioSend, playDevice, captureDevice, mic, speaker, loopBack;
        public int micVolume = 100, micLevel = 30;
        public int EnableAudioSend(bool enable) { audioSend = enable; return QAVError.OK; }
        public bool IsAudioPlayDeviceEnabled() => playDevice;
        public int EnableAudioPlayDevice(bool enable) { playDevice = enable; return QAVError.OK; }
        public bool IsAudioCaptureDeviceEnabled() => captureDevice;
        public int EnableAudioCaptureDevice(bool enable) { captureDevice = enable; return QAVError.OK; }
        public int GetMicState() => mic ? 1 : 0;
        public int EnableMic(bool enable) { mic = enable; return QAVError.OK; }
        public int GetSpeakerState() => speaker ? 1 : 0;
        public int EnableSpeaker(bool enable) { speaker = enable; return QAVError.OK; }
        public int SetMicVolume(int volume) { micVolume = volume; return QAVError.OK; }
        public int EnableLoopBack(bool enable) { loopBack = enable; return QAVError.OK; }
        /// <summary>
        /// Gives the fixed micLevel whenever both mic and send are on, unlike GME, which reports
        /// the measured input level of the microphone.
        /// </summary>
        public int GetMicLevel() => mic && audioSend ? micLevel : 0;
    }
}
