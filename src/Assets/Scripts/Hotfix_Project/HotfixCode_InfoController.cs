/*
 * Shows a timed notice on every InfoController panel. It trims the text at its first '?',
 * activates all panels, writes the text to each text field, picks the kind-icon sprite from the
 * colour, and schedules mHidePanel after showtime seconds.
 */
using UnityEngine;

public class Hotfixlog {
    
    static InfoController SelfObj;
    public static void InfoLog(object self, string info, InfoColor infocol = InfoColor.White, float showtime = 3)
    {
        SelfObj = self as InfoController;

        // Split keeps only the part before the first '?': "a?b?c" becomes "a", and "?x" becomes an
        // empty string.
        info = info.Contains("?") ? info.Split('?')[0] : info;
        // Cancelling the pending hide first lets a new notice stay up for its full showtime
        // instead of vanishing on an earlier timer.
        SelfObj.CancelInvoke("mHidePanel");
        foreach (var item in SelfObj.infopanels)
        {
            item.SetActive(true);
        }
        foreach (var item in SelfObj.infotxts)
        {
            item.text = info;
        }
        // TipKindSprites needs at least four entries; White and any colour not listed use index 3.
        switch (infocol)
        {
            case InfoColor.Yellow:
                foreach (var item in SelfObj.LogKindImage)
                {
                    item.sprite = SelfObj.TipKindSprites[0];
                }
                break;
            case InfoColor.Red:
                foreach (var item in SelfObj.LogKindImage)
                {
                    item.sprite = SelfObj.TipKindSprites[1];
                }
                break;
            case InfoColor.Green:
                foreach (var item in SelfObj.LogKindImage)
                {
                    item.sprite = SelfObj.TipKindSprites[2];
                }
                break;
            default:
                foreach (var item in SelfObj.LogKindImage)
                {
                    item.sprite = SelfObj.TipKindSprites[3];
                }
                break;
        }

        SelfObj.Invoke("mHidePanel", showtime);
    }

}
