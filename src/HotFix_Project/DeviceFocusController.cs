/*
 * Registers no listeners; ScriptStart is empty, so calling it does nothing.
 */
using com.ootii.Messages;
using Agora.Rtc;

using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class DeviceFocusController
    {
        public static void ScriptStart()
        {
        }
    }
}
