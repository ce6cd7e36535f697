/*
 * Switches the main menu canvas colliders for GUIManager after calling SetMenuRoot. In VR apps
 * both enabling and disabling apply, and a MENULINECASTMASK message follows unless mask is true.
 * Elsewhere only disabling applies and the message is always sent, so enabling outside VR does
 * nothing beyond SetMenuRoot.
 */
using UnityEngine;
using com.ootii.Messages;

public class HotfixCode_GUIManager{
    public static GUIManager SelfObj;

    public static void SystemMemuEnable(object self, bool en, bool mask = false)
    {
        SelfObj = self as GUIManager;
        SelfObj.SetMenuRoot();
        if (mStaticThings.I.isVRApp)
        {
            // GetComponentsInChildren also returns the root's own collider and, by default, only
            // colliders on active objects; inactive children keep their state.
            SelfObj.UICanvasMain.GetComponent<Collider>().enabled = en;
            foreach (var item in SelfObj.UICanvasMain.GetComponentsInChildren<Collider>())
            {
                item.enabled = en;
            }
            if (!mask)
                MessageDispatcher.SendMessage("", VrDispMessageType.MENULINECASTMASK.ToString(), en, 0);
        }
        else if(en == false)
        {
            SelfObj.UICanvasMain.GetComponent<Collider>().enabled = en;
            foreach (var item in SelfObj.UICanvasMain.GetComponentsInChildren<Collider>())
            {
                item.enabled = en;
            }
            MessageDispatcher.SendMessage("", VrDispMessageType.MENULINECASTMASK.ToString(), en, 0);
        }
    }
}
