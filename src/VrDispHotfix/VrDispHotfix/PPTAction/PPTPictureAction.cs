/*
 * Shows a picture step: the step's file URL, MD5 sign and file name are packed into a WsMediaFile
 * and sent on VRDISP_OPEN_PICTURE. ClearData adds nothing to the base, and the handler listens for
 * no messages.
 */
using System;
using com.ootii.Messages;

namespace Dll_Project
{
    public class PPTPictureAction : PPTActionBase
    {
        public override void Init()
        {
            fileType = PPTFileType.Picture;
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

        public override void ClearData()
        {
            base.ClearData();
        }

        public override void DealStepAction(PPTStepAction action)
        {
            base.DealStepAction(action);
            PPTStepContain actioncontain = PPTStepActionData.Ins.GetStepContain(action.fileid);
            WsMediaFile file = new WsMediaFile()
            {
                url = actioncontain.fileurl,
                fileMd5 = actioncontain.md5sign,
                name = actioncontain.fileurl.Substring(actioncontain.fileurl.LastIndexOf('/') + 1),
            };
            MessageDispatcher.SendMessage(this, VrDispMessageType.VRDISP_OPEN_PICTURE.ToString(), file, 0);
        }
    }
}
