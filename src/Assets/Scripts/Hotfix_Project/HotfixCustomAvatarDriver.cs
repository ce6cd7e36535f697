/*
 * Points a CustomAvatarDriver at a new avatar asset. It destroys the current model first, then
 * writes the aid, the block flag and the public flag into the driver's private avatarData, which
 * is reached by name through ILReflectionTool.
 */
using MELTAVIA.AvatarStateMachine;
using MELTAVIA.AvatarStateMachine.States;
using UnityEngine;
using com.ootii.Messages;
public class HotfixCustomAvatarDriver
{
    static CustomAvatarDriver SelfObj;
    static CustomAvatarData avatarData { get => ILReflectionTool.GetPrivateField(SelfObj, "avatarData") as CustomAvatarData; set => ILReflectionTool.SetPrivateField(SelfObj, "avatarData", value); }
    public static void SetAvatarAid(object self, string aid, bool block, bool ispublic)
    {
        SelfObj = self as CustomAvatarDriver;

        SelfObj.DestroyAvatarModel(true);
        avatarData.aid = aid;
        avatarData.blockaid = block;
        avatarData.isAvatarPublic = ispublic;
    }
}
