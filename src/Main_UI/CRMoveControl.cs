/*
 * Tells the connected CR side when movement starts and stops: enabling this component sends a
 * StartMove message and disabling it sends EndMove. Either message is sent only when publishing is
 * online, a GUIManager exists and its CR link is up; otherwise nothing is sent.
 */
using UnityEngine;
using FrameWork;
using Main_UI;

namespace Main_UI
{
    /// <summary>
    /// 控制CR的移动
    /// </summary>
    public class CRMoveControl : HFGenerateBase
    {


        public override void OnEnable()
        {
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.online
                && GUIManager.Instance != null
                && GUIManager.Instance.bCRConnected)
            {

                // The payload is a JSON object whose messageId is the enum's integer value.
                GUIManager.Instance.SendCRMsg("{\"messageId\": " + ((int)CRMainControlMessageType.StartMove).ToString() + "}"

                    );
            }
        }

        public override void OnDisable()
        {
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.online
                && GUIManager.Instance != null
                && GUIManager.Instance.bCRConnected)
            {

                GUIManager.Instance.SendCRMsg("{\"messageId\": " + ((int)CRMainControlMessageType.EndMove).ToString() + "}"

                    );
            }
        }


    }
}
