/*
 * Static methods that receive the AvatarModelLoaderMgr as self, keep it in SelfObj on the first
 * call, and work on the manager's waitforInstanceModel and dicModelParseCache dictionaries, which
 * are looked up by field name through ILReflectionTool on every access. OnAvatarStateChange reacts
 * to an avatar's current state. It stops loading for remote, move-only or earlier states, and
 * hands the live driver to waiting entries and cached parse tasks once the default avatar is
 * added. When the driver is gone it drops the waiting entry and stops the task.
 * CheckCondition_WaitParseModel says whether a driver may start parsing now, and refuses while
 * anything for the same avatar or asset bundle is still loading.
 */
using MELTAVIA.AvatarStateMachine.States;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;

public class HotfixAvatarModelLoaderMgr{
    /// <summary>
    /// Set only while null, so the first manager passed in is the one every later call works on.
    /// </summary>
    static AvatarModelLoaderMgr SelfObj;
    /// <summary>
    /// Each get or set goes through ILReflectionTool by name, so the string must match the
    /// manager's private field exactly.
    /// </summary>
    static Dictionary<string, CustomAvatarDriver> waitforInstanceModel { get => (Dictionary<string, CustomAvatarDriver>)ILReflectionTool.GetPrivateField(SelfObj, "waitforInstanceModel"); set => ILReflectionTool.SetPrivateField(SelfObj, "waitforInstanceModel", value); }
    static Dictionary<string, AvatarModelLoaderBase> dicModelParseCache { get => (Dictionary<string, AvatarModelLoaderBase>)ILReflectionTool.GetPrivateField(SelfObj, "dicModelParseCache"); set => ILReflectionTool.SetPrivateField(SelfObj, "dicModelParseCache", value); }

    public static void OnAvatarStateChange(object self, string avatarid, AvatarStateType oldtype)
    {
        if (SelfObj == null)
        {
            SelfObj = self as AvatarModelLoaderMgr;
        }
        CustomAvatarDriver driver = GameManager.Instance.avatarManager.GetAvatarDriver(avatarid);
        if (driver != null)
        {
            AvatarStateType cur = driver.GetCurrentStateType();
            Debug.Log("Hotfix AvatarModelLoaderMgr OnAvatarStateChange avatarid = " + avatarid + " oldtype = " + oldtype + " curtype = " + cur);
            // The less-than test compares enum values, so every state declared below
            // AddDefaultAvatar also stops loading, along with RemoteAvatar and JustMove.
            if(cur == AvatarStateType.RemoteAvatar || cur == AvatarStateType.JustMove || cur < AvatarStateType.AddDefaultAvatar)
            {
                SelfObj.StopLoadModel(driver);
            }
            else if(cur == AvatarStateType.AddDefaultAvatar) 
            {
                // Only an avatar that is already waiting gets its entry refreshed with the new
                // driver; an avatar not in the dictionary is not added here.
                if(waitforInstanceModel.ContainsKey(avatarid))
                {
                    waitforInstanceModel[avatarid] = driver;
                }

                AvatarModelLoaderBase task = null;
                if (dicModelParseCache.TryGetValue(avatarid, out task))
                {
                    // Rebinds an existing parse task to the current driver object so the task
                    // keeps working with this driver.
                    task.SetDriver(driver);
                }
            }
        }
        else
        {
            // A null driver means the avatar manager no longer knows this id, so its waiting entry
            // is removed and any cached task is stopped; the task itself stays in
            // dicModelParseCache.
            if (waitforInstanceModel.ContainsKey(avatarid))
            {
                waitforInstanceModel.Remove(avatarid);
            }
            AvatarModelLoaderBase task = null;
            if (dicModelParseCache.TryGetValue(avatarid, out task))
            {
                task.StopLoadModel();
            }
        }
    } 

    public  static bool CheckCondition_WaitParseModel(object self, CustomAvatarDriver driver)
    {
      
        if (SelfObj == null)
        {
            SelfObj = self as AvatarModelLoaderMgr;
        }

        if (driver != null)
        {
            string id = driver.GetAvatarId();
            AvatarModelLoaderBase task = null;
            // First gate: this avatar's own cached task is still Loading.
            if (dicModelParseCache.TryGetValue(id, out task) && task.GetModelLoadState() == AvatarModelLoadState.Loading)
            {
                return false;
            }

            string aid = driver.GetAvatarAid();
            // Second gate: an asset bundle request for this aid exists and has not finished; a
            // null request means none is pending.
            AssetBundleCreateRequest request = AvatarModelLoaderMgr.Instance.GetAssetbundleReqCache(aid);
            if (request != null && !request.isDone)
            {
                return false;
            }
            // Third gate: any cached task for another avatar with the same aid that is still
            // Loading also blocks, so avatars sharing one aid parse one after another.
            foreach (var item in dicModelParseCache)
            {
                string item_aid = item.Value.GetAvatarAid();
                AvatarModelLoadState item_state = item.Value.GetModelLoadState();
                //同一个资源ab正在加载
                if(item_aid == driver.GetAvatarAid() && item_state == AvatarModelLoadState.Loading)
                {
                    return false;
                }
            }
            // Reached only when none of the three gates matched.
            return true;
        }
        else
        {
            // A null driver is logged as an error and treated as not ready.
            Debug.LogError("AvatarModelLoaderMgr CheckCondition_WaitParseModel driver == null");
            return false;
        }
    }
}
