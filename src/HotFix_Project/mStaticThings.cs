/*
 * Enums for audio output routes, scroll direction, share sources and room history and collection
 * requests.
 */
using UnityEngine;
using LitJson;
using com.ootii.Messages;
using FrameWork;

/// <summary>
/// Values run from -1 for the default route up to 5.
/// </summary>
public enum AUDIO_ROUTE
{
    /**
     * -1: AUDIO_ROUTE_DEFAULT
     */
    AUDIO_ROUTE_DEFAULT = -1,
    /**
     * 0: AUDIO_ROUTE_HEADSET
     */
    AUDIO_ROUTE_HEADSET = 0,
    /**
     * 1: AUDIO_ROUTE_EARPIECE
     */
    AUDIO_ROUTE_EARPIECE = 1,
    /**
     * 2: AUDIO_ROUTE_HEADSETNOMIC
     */
    AUDIO_ROUTE_HEADSETNOMIC = 2,
    /**
     * 3: AUDIO_ROUTE_SPEAKERPHONE
     */
    AUDIO_ROUTE_SPEAKERPHONE = 3,
    /**
     * 4: AUDIO_ROUTE_LOUDSPEAKER
     */
    AUDIO_ROUTE_LOUDSPEAKER = 4,
    /**
     * 5: AUDIO_ROUTE_BLUETOOTH
     */
    AUDIO_ROUTE_BLUETOOTH = 5,
} 
public enum ScrollDir
{
    horizontalScrollbar,
    verticalScrollbar
}

namespace HotFix_Project
{
    /// <summary>
    /// ElectronWindow equals PCWindow (0) and VRDevice equals GameScreen (2), while Screen is set
    /// to 7, which leaves 6 unassigned.
    /// </summary>
    public enum AgoraShareType
    {
        PCWindow,
        Camera,
        GameScreen,
        PhoneWindow,
        MediaPlayer,
        MicAudio,
        ElectronWindow = PCWindow,
        Screen = 7,
        VRDevice = GameScreen
    }
}

//历史最近搜索等等事件
public enum myRoominfoEventKind
{
    addhistory,//加到历史
    collectrooms,//加到收藏
    cancelcollection,//取消收藏
    collectionlist,//获取收藏
    historylist,//获取历史
    getpublicrooms,//公立空间
}
