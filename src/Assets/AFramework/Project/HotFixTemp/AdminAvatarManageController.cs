/*
 * Keeps a panel of avatar buttons in step with the avatars announced through the message
 * dispatcher. OnEnable subscribes three handlers: an online message builds a button for that
 * avatar and first removes any earlier button with the same id, an offline message removes that
 * avatar's button, and a leave-room message clears the panel. Buttons are named after avatar ids,
 * and that is how later lookups by id find them. Init must run before any message arrives, since
 * it supplies the prefab and the panel.
 */
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class AdminAvatarManageController : HFGenerateBase
    {
        public GameObject AvatarButtonPrefab;
        public RectTransform avatarspanel;

        public override void Init()
        {
            // Entries 0 and 1 are both read, so at least two extra-data entries are expected
            // whenever any exist.
            if (BaseMono.ExtralDatas.Length != 0)
            {
                AvatarButtonPrefab = BaseMono.ExtralDatas[0].Target.gameObject;
                avatarspanel = BaseMono.ExtralDatas[1].Target.GetComponent<RectTransform>();
            }
        }

        public override void Start()
        {
        }


        #region 房间人改变

        private void RoomDisConnected(IMessage msg)
        {
            ClearWsAvatarBTs();
        }

        private void InitWsAvatar(IMessage msg)
        {
            WsAvatarFrame wsAvatar = (WsAvatarFrame)msg.Data;

            //插入的时候把以前的删除
            DestroyAvatarButtonByID(wsAvatar.id);

            // Because the old button was removed first, a repeated online message for the same id
            // still ends with a single button.
            GameObject newAvatarButton = GameObject.Instantiate(AvatarButtonPrefab);
            newAvatarButton.transform.SetParent(avatarspanel);
            // SetParent keeps the world transform, so the local position, scale and rotation are
            // reset to fit the panel.
            newAvatarButton.transform.localPosition = new Vector3(0, 0, 0);
            newAvatarButton.transform.localScale = new Vector3(1, 1, 1);
            newAvatarButton.transform.localEulerAngles = new Vector3(0, 0, 0);

            newAvatarButton.GetComponent<AvartarButtonMark>().avatarname.text = wsAvatar.name;
            newAvatarButton.GetComponent<AvartarButtonMark>().avatar = wsAvatar;
            newAvatarButton.GetComponent<AvartarButtonMark>().Init();

            // An avatar whose ae flag is false gets its name shown in red.
            if (!wsAvatar.ae)
            {
                newAvatarButton.GetComponent<AvartarButtonMark>().avatarname.color = Color.red;
            }

            // DestroyAvatarButtonByID relies on this name to find the button.
            newAvatarButton.name = wsAvatar.id;

            // The first avatar to come online becomes the selection, but only while the selected
            // id is an empty string.
            if (mStaticThings.I.NowSelectedAvararid == "")
            {
                mStaticThings.I.NowSelectedAvararid = wsAvatar.id;
            }
        }

        private void DestroyWsAvatar(IMessage msg)
        {
            // Sender is expected to be a boxed bool, and a false sender leaves the button in
            // place.
            if ((bool)msg.Sender)
            {
                string id = (string)msg.Data;
                DestroyAvatarButtonByID(id);
            }
        }

        void DestroyAvatarButtonByID(string delid)
        {
            if (delid == null || delid == "")
                return;

            // Find with a plain name searches only the panel's direct children.
            Transform button = avatarspanel.Find(delid);
            if (button != null)
            {
                GameObject.Destroy(button.gameObject);
            }
        }

        public void ClearWsAvatarBTs()
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink during
            // the loop and every child is reached.
            for (int i = 0; i < avatarspanel.childCount; i++)
            {
                GameObject.Destroy(avatarspanel.GetChild(i).gameObject);
            }
        }

        #endregion

        #region 事件

        public override void OnEnable()
        {
            // OnDisable removes each of these with the same arguments, so disabling and
            // re-enabling does not add the listeners twice.
            MessageDispatcher.AddListener(VrDispMessageType.WsAvatarOnline.ToString(), InitWsAvatar, true);
            MessageDispatcher.AddListener(VrDispMessageType.WsAvatarOffline.ToString(), DestroyWsAvatar, true);

            MessageDispatcher.AddListener(VrDispMessageType.WsAvatarLeaveRoom.ToString(), RoomDisConnected, true);
        }

        public override void OnDisable()
        {
            // 清理消息

            MessageDispatcher.RemoveListener(VrDispMessageType.WsAvatarOnline.ToString(), InitWsAvatar, true);
            MessageDispatcher.RemoveListener(VrDispMessageType.WsAvatarOffline.ToString(), DestroyWsAvatar, true);
            MessageDispatcher.RemoveListener(VrDispMessageType.WsAvatarLeaveRoom.ToString(), RoomDisConnected, true);

        }

        public override void Update()
        {

        }
        #endregion

    }

}
