/*
 * Sets per-avatar visibility overrides on the children of the avatar root in response to
 * dispatcher messages. When the local avatar is hidden, frame sending switches to a temporary
 * phone frame, and showing it restores normal sending. Hiding all avatars, or all but one, first
 * saves the hide distances from mStaticThings into this class's fields and sets them to -1;
 * ShowAllAvatars puts them back. Selective show and hide act on avatar drivers looked up by id.
 * The two self-visibility handlers share CommonVREventController.I.nowpose: the value 1002 set by
 * SetSelfVisibleAllTime(true) makes ForceHideSelfAvatarModel do nothing.
 */
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project
{
    public class AvatarShowAndHideController
    {
        /// <summary>
        /// Saved hide distances, where -1 means nothing is saved. For example, with a distance of
        /// 20 the first hide saves 20 and sets the shared value to -1. A second hide sees -1 and
        /// keeps 20, and ShowAllAvatars restores 20 and resets these fields to -1.
        /// </summary>
        private static float MaxHideDistance = -1f;
        private static float MaxAvatarMeshHideDistance = -1f;

        public static void ScriptStart()
        {
            MessageDispatcher.AddListener("HideAvatarsExeptAdmin", HideAvatarsExeptAdmin);
            MessageDispatcher.AddListener("HideAllAvatars", HideAllAvatars);
            MessageDispatcher.AddListener("ShowAllAvatars", ShowAllAvatars);
            MessageDispatcher.AddListener("ShowSelectAvatar", ShowSelectAvatars);
            MessageDispatcher.AddListener("HideSelectAvatar", HideSelectAvatars);
            MessageDispatcher.AddListener("ShowLocalAvatarModel", ShowLocalAvatarModel);
            MessageDispatcher.AddListener("HideLocalAvatarModel", HideLocalAvatarModel);
            MessageDispatcher.AddListener("SetSelfVisibleAlltime", SetSelfVisibleAllTime);
            MessageDispatcher.AddListener("ForceHideSelfAvatarModel", ForceHideSelfAvatarModel);

            // This message clears every override by showing all avatars; msg is not read, so null
            // is passed.
            MessageDispatcher.AddListener(VrDispMessageType.OnSetAgoraIsAudience.ToString(), (msg) =>
            {
                ShowAllAvatars(null);
            });

        }

        /// <summary>
        /// 除管理员外隐藏
        /// </summary>
        /// <param name="msg"></param>
        private static void HideAvatarsExeptAdmin(IMessage msg)
        {
            Transform avatarRoot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;
            // Distances are saved only when the shared value is not already -1, so hiding twice in
            // a row does not overwrite the saved distances with -1.
            if (mStaticThings.I.MaxHideDistance != -1f)
            {
                MaxHideDistance = mStaticThings.I.MaxHideDistance;
                MaxAvatarMeshHideDistance = mStaticThings.I.MaxAvatarMeshHideDistance;
            }

            mStaticThings.I.MaxHideDistance = -1f;
            mStaticThings.I.MaxAvatarMeshHideDistance = -1f;

            // The first entry of AllStaticAvatarList is the one avatar kept visible, so the list
            // must have at least one entry. If that entry is not the local avatar, the local one
            // is hidden along with the rest and frame sending switches to phoneframe.
            if (mStaticThings.AllStaticAvatarList[0] != mStaticThings.I.mAvatarID)
            {//隐藏自己，切换其他帧传递
                GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.phoneframe);
            }

            // Children without a CustomAvatarDriver are skipped, and each avatar is matched to the
            // kept id by its GameObject name.
            for (int i = 0; i < avatarRoot.childCount; i++)
            {
                Transform child = avatarRoot.GetChild(i);
                CustomAvatarDriver avatarDriver = child.GetComponent<CustomAvatarDriver>();
                if (avatarDriver != null)
                {
                    if (child.name == mStaticThings.AllStaticAvatarList[0])
                    {
                        avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.forceShow);
                    }
                    else
                    {
                        avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.forceHide);
                    }
                }
            }
        }

        /// <summary>
        /// 隐藏所有人
        /// </summary>
        /// <param name="msg"></param>
        private static void HideAllAvatars(IMessage msg)
        {
            Transform avatarRoot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;
            if (mStaticThings.I.MaxHideDistance != -1f)
            {
                MaxHideDistance = mStaticThings.I.MaxHideDistance;
                MaxAvatarMeshHideDistance = mStaticThings.I.MaxAvatarMeshHideDistance;
            }

            mStaticThings.I.MaxHideDistance = -1f;
            mStaticThings.I.MaxAvatarMeshHideDistance = -1f;

            for (int i = 0; i < avatarRoot.childCount; i++)
            {
                Transform child = avatarRoot.GetChild(i);
                CustomAvatarDriver avatarDriver = child.GetComponent<CustomAvatarDriver>();
                if (avatarDriver != null)
                {
                    avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.forceHide);
                }
            }
            // The local avatar is among those hidden, so frame sending switches to phoneframe
            // unconditionally.
            GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.phoneframe);
        }

        /// <summary>
        /// 显示所有人
        /// </summary>
        /// <param name="msg"></param>
        private static void ShowAllAvatars(IMessage msg)
        {
            Transform avatarRoot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;
            // Distances are restored only if a hide saved them, and the saved values are then
            // reset so a later show can't restore stale numbers.
            if (MaxHideDistance != -1f)
            {
                mStaticThings.I.MaxHideDistance = MaxHideDistance;
                mStaticThings.I.MaxAvatarMeshHideDistance = MaxAvatarMeshHideDistance;
            }
            for (int i = 0; i < avatarRoot.childCount; i++)
            {
                Transform child = avatarRoot.GetChild(i);
                CustomAvatarDriver avatarDriver = child.GetComponent<CustomAvatarDriver>();
                if (avatarDriver != null)
                {
                    avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.show);
                }
            }
            // Normal frame sending resumes whichever hide came before.
            GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            MaxHideDistance = -1f;
            MaxAvatarMeshHideDistance = -1f;
        }

        /// <summary>
        /// 仅显示部分人
        /// </summary>
        private static void ShowSelectAvatars(IMessage msg)
        {
            // Data must be a list of avatar ids; avatars not in it keep their current override.
            List<string> ids = msg.Data as List<string>;

            Transform avatarRoot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;

            // Normal frame sending resumes only if the local avatar is in the list.
            if (ids.Contains(mStaticThings.I.mAvatarID))
            {
                GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            }

            foreach (string currentid in ids)
            {
                CustomAvatarDriver avatarDriver =
                        GameManager.Instance.avatarManager.GetAvatarDriver(currentid);

                // Ids with no loaded avatar are skipped silently.
                if (avatarDriver != null)
                {
                    avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.show);
                }
            }
        }

        /// <summary>
        /// 仅隐藏部分人
        /// </summary>
        private static void HideSelectAvatars(IMessage msg)
        {
            // Mirror of ShowSelectAvatars: listed avatars get forceHide and all others are left as
            // they are.
            List<string> ids = msg.Data as List<string>;

            if (ids.Contains(mStaticThings.I.mAvatarID))
            {//隐藏自己，切换其他帧传递
                GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.phoneframe);
            }

            foreach (string currentid in ids)
            {
                CustomAvatarDriver avatarDriver =
                        GameManager.Instance.avatarManager.GetAvatarDriver(currentid);

                if (avatarDriver != null)
                {
                    avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.forceHide);
                }
            }
        }

        /// <summary>
        /// 显示指定形象
        /// </summary>
        private static void ShowLocalAvatarModel(IMessage msg)
        {
            // Data must be a single avatar id string. Unlike the list handlers, an unknown id is
            // logged as an error, and frame sending is not changed even for the local id.
            string currentid = (string)msg.Data;
            CustomAvatarDriver avatarDriver =
                GameManager.Instance.avatarManager.GetAvatarDriver(currentid);

            if (avatarDriver != null)
            {
                avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.show);
            }
            else
            {
                Debug.LogError($"AvatarShowAndHideController ShowAvatarModel avatarid = {currentid}");
            }
        }

        /// <summary>
        /// 隐藏指定形象
        /// </summary>
        private static void HideLocalAvatarModel(IMessage msg)
        {
            // Same as ShowLocalAvatarModel but sets forceHide, and frame sending is left alone.
            string currentid = (string)msg.Data;

            CustomAvatarDriver avatarDriver =
                GameManager.Instance.avatarManager.GetAvatarDriver(currentid);

            if (avatarDriver != null)
            {
                avatarDriver.SetLocalForceAvatarShow(ForceShowAvatarType.forceHide);
            }
            else
            {
                Debug.LogError($"AvatarShowAndHideController HideAvatarModel avatarid = {currentid}");
            }
        }



        /// <summary>
        /// 强制隐藏自己的数据移动
        /// </summary>
        /// <param name="msg"></param>
        private static void ForceHideSelfAvatarModel(IMessage msg)
        {
            // While nowpose is 1002, set by SetSelfVisibleAllTime(true), the request is ignored.
            // Otherwise true sets nowpose to 3002 and switches to phoneframe, and false sets 2002
            // and restores normal sending.
            if (CommonVREventController.I.nowpose != 1002)
            {
                if ((bool)msg.Data)
                {
                    CommonVREventController.I.nowpose = 3002;
                    GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.phoneframe);
                }
                else
                {
                    CommonVREventController.I.nowpose = 2002;
                    GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
                }
            }
        }

        /// <summary>
        ///是否永远都可见，即老师能确定看到自己的形象
        /// </summary>
        /// <param name="msg"></param>
        private static void SetSelfVisibleAllTime(IMessage msg)
        {
            // true sets nowpose to 1002, which locks out ForceHideSelfAvatarModel, and calls
            // UpdateClientRole(true).
            if ((bool)msg.Data)
            {//永远可见
                CommonVREventController.I.nowpose = 1002;
                AgoraVoiceController.UpdateClientRole(true);
            }
            else
            {
                // false sets nowpose to 2002. UpdateClientRole(false) is called only when the
                // local avatar is not sharing a screen and the GME mic is off; otherwise the role
                // is not changed.
                CommonVREventController.I.nowpose = 2002;

                if (!AgoraShareController.CheckUserIsShareScreen(mStaticThings.I.mAvatarID))
                {
                    if (!GME.I.MicEnabled)
                    {
                        AgoraVoiceController.UpdateClientRole(false);
                    }
                }
            }
        }
    }
}
