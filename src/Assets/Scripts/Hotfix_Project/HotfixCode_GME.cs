/*
 * Broadcasts microphone mute state for the GME voice object. MultMic sends VOICEMUTE and then runs
 * MultMicTemp, which sends VOICEMUTEMULTOFFTEMP. Both return early for mul false unless room
 * voice-up is enabled or the user is admin or sadmin; mul true always goes through.
 */
using MELTAVIA;
using com.ootii.Messages;
using UnityEngine;

public class Hotfix_GME{
    static GME SelfObj;
    public static void MultMic(object self, bool mul)
    {
        SelfObj = self as GME;
        if (!mul && !mStaticThings.I.nowRoomVoiceUpEnabled && !mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
        {
            return;
        }
        Debug.LogWarning("HotFix MultMic" + mul);
        MessageDispatcher.SendMessage(SelfObj, VRVoiceModelEventType.VOICEMUTE.ToString(), mul, 0);
        // MultMicTemp repeats the same permission check and sends its message from GME.I rather
        // than from self.
        MultMicTemp(SelfObj, mul);
    }

    public static void MultMicTemp(object self, bool mul)
    {
       
        if (!mul && !mStaticThings.I.nowRoomVoiceUpEnabled && !mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
        {
            return;
        }
        Debug.LogWarning("HotFix MultMicTemp" + mul);
        MessageDispatcher.SendMessage(GME.I, VRVoiceModelEventType.VOICEMUTEMULTOFFTEMP.ToString(), mul, 0);
    }
}
