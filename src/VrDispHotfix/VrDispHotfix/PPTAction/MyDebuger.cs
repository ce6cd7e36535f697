/*
 * Keeps every logged message in a list and shows them in an optional on-screen Text taken from the
 * first extra-data target. Log at level 1 forwards the message as an "InfoLog" WsChangeInfo on
 * SEND_CHANGEINFO instead of writing it to the Text; other levels overwrite the Text. A ccommand
 * message with a = "Debug" and b = "Up" or "Down" steps the Text through the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace Dll_Project
{
    public class MyDebuger : HFGenerateBase
    {
        /// <summary>
        /// Set in Awake, so other components can log through it only after this one has woken.
        /// </summary>
        public static MyDebuger Ins;
        List<string> debuglist = new List<string>();
        Text text;
        /// <summary>
        /// Position in debuglist of the entry on screen; every Log moves it to the newest entry,
        /// including level 1 entries that were not displayed.
        /// </summary>
        int index = 0;
        public override void Init()
        {
        }

        public override void Awake()
        {
            Ins = this;
            if (BaseMono.ExtralDatas.Length > 0)
            {
                text = BaseMono.ExtralDatas[0].Target.GetComponent<Text>();
            }
            if (text != null) text.gameObject.SetActive(true);
        }

        public override void Start()
        {
            base.Start();
        }

        public override void OnEnable()
        {
            MessageDispatcher.AddListener(WsMessageType.ccommand.ToString(), RecieveCChangeObj);
        }
        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(WsMessageType.ccommand.ToString(), RecieveCChangeObj);
        }
        void RecieveCChangeObj(IMessage msg)
        {
            if (text == null)
                return;
            WsCChangeInfo cChangeInfo = msg.Data as WsCChangeInfo;
            if (cChangeInfo.a == "Debug")
            {
                if (cChangeInfo.b == "Up")
                {
                    // Bounds keep scrolling inside the list: with 3 entries and index 2, Up shows
                    // entry 1, and Down at index 2 does nothing.
                    if (index > 0)
                    {
                        text.text = debuglist[--index];
                    }
                }
                else if (cChangeInfo.b == "Down")
                {
                    if (index < debuglist.Count - 1)
                    {
                        text.text = debuglist[++index];
                    }
                }

            }
        }
        public void Log(string msg, int level = 0)
        {
            debuglist.Add(msg);
            if (level == 1)
            {
                WsChangeInfo cInfo = new WsChangeInfo() { id = mStaticThings.I.mAvatarID, name = "InfoLog", a = msg, b = InfoColor.blue.ToString(), c = "3" };
                MessageDispatcher.SendMessage(this, VrDispMessageType.SEND_CHANGEINFO.ToString(),  cInfo, 0);
            }
            else if (text != null)
            {
                text.text = msg;
            }
            index = debuglist.Count - 1;
        }

        /// <summary>
        /// Goes only to the Unity console; errors are not added to debuglist.
        /// </summary>
        public void LogError(string msg)
        {
            Debug.LogError(msg);
        }
        public override void Update()
        {

        }
    }
}
