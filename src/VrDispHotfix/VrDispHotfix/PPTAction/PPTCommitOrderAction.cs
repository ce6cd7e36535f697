/*
 * Treats the step's file URL as a command instead of a file: "finishppt" sends PPTFinishMsg, a
 * "pptcustommsg_" prefix becomes a ccommand WsCChangeInfo, and anything else is passed on as a
 * KODPPTACTION string.
 */
using System;
using UnityEngine;
using com.ootii.Messages;

namespace Dll_Project
{
    class PPTCommitOrderAction : PPTActionBase
    {
        public override void Init()
        {
            fileType = PPTFileType.CommitOrder;
        }
        public override void Awake()
        {
        }

        public override void Start()
        {
            base.Start();
        }
        public override void OnEnable()
        {
        }
        public override void OnDisable()
        {

        }
        public override void DealStepAction(PPTStepAction action)
        {
            base.DealStepAction(action);
            PPTStepContain actioncontain = PPTStepActionData.Ins.GetStepContain(action.fileid);
            MyDebuger.Ins.Log("PPTCommitOrderAction " + actioncontain.fileurl);
            // The comparison is exact, so any difference in case or extra characters sends the URL
            // to the last branch.
            if (actioncontain.fileurl == "finishppt")
            {
                MessageDispatcher.SendMessage("PPTFinishMsg", 0f);
            }
            else if (actioncontain.fileurl.StartsWith("pptcustommsg_"))
            {
                // Part 0 is the prefix word and is dropped; parts 1 to 7 fill a to g, missing ones
                // become empty and extra ones are ignored. Example: "pptcustommsg_Debug_Up" gives
                // a = "Debug", b = "Up", c to g empty.
                string[] resvalues = actioncontain.fileurl.Split('_');
                WsCChangeInfo changeInfo = new WsCChangeInfo()
                {
                    a = resvalues.Length > 1 ? resvalues[1] : "",
                    b = resvalues.Length > 2 ? resvalues[2] : "",
                    c = resvalues.Length > 3 ? resvalues[3] : "",
                    d = resvalues.Length > 4 ? resvalues[4] : "",
                    e = resvalues.Length > 5 ? resvalues[5] : "",
                    f = resvalues.Length > 6 ? resvalues[6] : "",
                    g = resvalues.Length > 7 ? resvalues[7] : "",
                };
                MessageDispatcher.SendMessageData(WsMessageType.ccommand.ToString(), changeInfo);
            }
            else
            {
                MessageDispatcher.SendMessage(this,VrDispMessageType.KODPPTACTION.ToString(), actioncontain.fileurl, 0);
            }
        }
    }
}
