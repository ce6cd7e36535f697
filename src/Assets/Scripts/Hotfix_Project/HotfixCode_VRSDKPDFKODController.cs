/*
 * KODGetOnePDF returns at once and ignores both self and the message.
 */
using UnityEngine;
using com.ootii.Messages;

public class HotfixCode_VRSDKPDFKODController{
    public  static VRSDKPDFKODController SelfObj;

    public  static void KODGetOnePDF(object self,IMessage msg)
    {
        return;
    }
}
