/*
 * Enums for hotfix code: model animation rig kinds, character actions, hotfix message keys and
 * audio-mixing event names.
 */
using FrameWork;
using Main_UI;
using Dll_Project;

namespace HotFix_Project
{
    public enum ModelAnimationType
    {
        /// <summary>
        /// 普通动画角色
        /// </summary>
        Generic = 0,

        /// <summary>
        /// 人型骨骼
        /// </summary>
        Humanoid_CC = 1,

        /// <summary>
        /// 人型骨骼
        /// </summary>
        Humanoid_CN = 2,
    }

    /// <summary>
    /// Members take the implicit values 0, 1 and 2.
    /// </summary>
    enum ActionType
    {
        /// <summary>
        /// 跳舞
        /// </summary>
        Dancing,

        Speak,

        /// <summary>
        /// 自定义，仅为测试
        /// </summary>
        Custom
    }

    /// <summary>
    /// WsMediaController sends OpenKodChannelFile by its ToString() name, carrying a prefixed KOD
    /// channel file.
    /// </summary>
    public enum HotFixMessageKey
    {
        OpenBigScreenWeb,
        CloseBigScreenWeb,
        OpenKodChannelFile,
        SyncSelfFrameDataToServer,
    }
    public enum VRAudioMixingEventType
    {
        VRAudioStartMixing,
        VRAudioPauseMixing,
        VRAudioResumeMixing,
        VRAudioStopMxing,
        VRAudioAdjustMixingVol,
        VRAudioVoiceReverb,
        VRAudioSetMixingPosition,
        VRAudioSetDualMonoMode,
    }
}
