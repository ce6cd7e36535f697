// Stand-in for the app's parts that the account and settings panels use: more settings, the language base,
// the GME voice controller and avatar manager (plain state), the portrait switch, coroutines run by GUIManager,
// the app's message ids, SingleMsg, Hotfix.Tools and ExtralUtils.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class mStaticThings
{
    public static string userversion = "v1";
    public string nowdevicename = "PC";
    public LanguageType NowLanguageType = LanguageType.Chinese;
    public string spaceMiddlePlatform = "";
    public Transform trackfix = new GameObject("trackfix").transform;
    public Transform LaserPoint = new GameObject("LaserPoint").transform;
    public string nowRoomServerGetUrl = "";
    public int nowRoomMaxCount;
    public string nowRoomGMEroomExID = "";
}

public partial class GameManager
{
    public GME GMEController => GME.I;
}

public partial class UserLoginController { public string nowsingle = ""; }

/// <summary>The app's GME object (GameManager's GMEController): keeps whether the room and push-to-talk were left.</summary>
public partial class GME
{
    public bool exitedRoom, exitedPTT;
    public void ExitRoom() { exitedRoom = true; inRoom = false; }
    public void ExitPTT() => exitedPTT = true;
}

public partial class AvatarManager
{
    public List<string> SelectwsAvatarFrames = new List<string>();
    public bool CancelAllSelect;
}

public partial class CommonVREventController
{
    public bool portrait;
    public void SetOritPorton() => portrait = true;
}

public partial class GUIManager
{
    public void StopCoroutine(Coroutine routine) { if (runner) runner.StopCoroutine(routine); }
}

public enum LanguageType { English, Chinese, Korean, Japanese, CN, EN, en, ch, fr, de, ja, ru, es, it, tr, th, vn, ind, id, pl, nl, ph, pt }

public partial class LanguageDataBase
{
    static LanguageDataBase instance;
    static LanguageDataBase() { Engine.AddResetHook(() => instance = null); }
    public static LanguageDataBase Instance => instance ??= new LanguageDataBase();
    /// <summary>Switches the app's language; here only the setting changes.</summary>
    public void OnLanguageChange(LanguageType type) => mStaticThings.I.NowLanguageType = type;
    public void OnLanguageChange(int type) => OnLanguageChange((LanguageType)type);
}

public static partial class ExtralUtils
{
    public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
}

public partial class ExtralDataList<T> : IEnumerable<T>
{
    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public enum VrSendMessageType { CommonPopWinController_On = 100, Siginin_ShowPhoneNum, Siginin_ShowPasswordNum, Update_Nowtemp_Geturl, Enter_ClickEmpty }
public enum CommonVREventType { BigScreenNextSlide, BigScreenPreviousSlide, InputBack, InputNext, PLAYER_LeftStickAxis_AXIS, PLAYER_RightStickAxis_AXIS, PLAYER_RIGHTHAND_FIRSTBUTTOR_DOWN, PLAYER_RIGHTHAND_FIRSTBUTTOR_UP, PLAYER_LEFTHAND_FIRSTBUTTOR_DOWN, PLAYER_LEFTHAND_FIRSTBUTTOR_UP }

namespace FrameWork
{
    public partial class SingleMsg
    {
        public static void AutoAllocate(int msgId) => MsgCenter.Send(msgId, new SingleMsg());
    }
}

namespace Hotfix
{
    public static partial class Tools
    {
        public static List<int> EnumToList(Type enumType) => global::Tools.EnumToList(enumType);
    }
}
