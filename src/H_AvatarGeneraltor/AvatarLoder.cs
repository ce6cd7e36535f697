/*
 * Listens from Start for DestroyModelByID and passes the message data, as a string, to
 * AvatarModelLoaderMgr.DestroyModel; messages with null data are ignored.
 */
using FrameWork;
using UnityEngine;
using com.ootii.Messages;

namespace HotFix_Project
{
    class AvatarLoder : HFGenerateBase
    {
        public override void Start()
        {
            Debug.Log("AvatarLoder");
            //关闭角色的设定
            MessageDispatcher.AddListener("DestroyModelByID", StartChangeAvatar);
        }

        void StartChangeAvatar(IMessage rMessage)
        {
            if (rMessage.Data != null)
            {
                AvatarModelLoaderMgr.Instance.DestroyModel(rMessage.Data.ToString());
            }
        }
    }
}
