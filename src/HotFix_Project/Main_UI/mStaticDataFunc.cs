using System;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Shared helpers of the hot-fix panels: JSON values as text, scroll paging and the group/space requests.</summary>
public static partial class mStaticDataFunc
{
    /// <summary>A JSON value (or any value) as text; "" where it is missing.</summary>
    public static string CheckJsonData(this object data) => data?.ToString() ?? "";

    /// <summary>Moves a scroll view one page back (<paramref name="left"/>) or forward, a page being 1/<paramref name="pages"/>.</summary>
    public static void ChangeScrollRect(ScrollRect scroll, bool left, float pages, ScrollDir dir)
    {
        var bar = dir == ScrollDir.verticalScrollbar ? scroll.verticalScrollbar : scroll.horizontalScrollbar;
        bar.value = Mathf.Clamp01(bar.value + (left ? -1f : 1f) / pages);
    }

    /// <summary>The spaces of a group: GET …/apiversion/getrooms, answered within <paramref name="timeout"/> ms.</summary>
    public static void GetGroupSpaceCount(string groupId, Action<WebResponse> callback, int timeout)
    {
        if (mStaticThings.I.now_ServerURL.StartsWith("http")) mStaticThings.serverhttp = "";
        WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getrooms?groupid=" + groupId + mStaticThings.urltokenfix, null, callback, null, null, timeout / 1000);
    }

    /// <summary>Checks a space's password at its middle-platform api; the answer's data is "True" when it matches.</summary>
    public static void CheckPassWord(string actionApi, string password, Action<WebResponse> callback) =>
        WebRequest.GetTxt(actionApi.TrimEnd('/') + "/checkpassword?password=" + Uri.EscapeDataString(password ?? "") + mStaticThings.urltokenfix, null, callback);
}
