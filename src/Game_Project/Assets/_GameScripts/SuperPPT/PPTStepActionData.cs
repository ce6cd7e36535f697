/*
 * Holds the step-sequence configuration in a lazily created singleton as three lists. These are
 * file entries (PPTStepContain), action definitions (PPTAction) and the ordered step actions
 * (PPTStepAction) that refer to both by id. SuperPPTController and the action scripts read
 * everything through Ins. A config counts as loaded only when contains is non-empty, and Clear
 * resets the lists, the url and the sign.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Dll_Project
{
    public class PPTAction
    {
        public int id;//辅助操作类型 
        public PPTActionType type;//动作类型
        public string actionparam;
        public string desc;
    }
    //资源/普通文件/场景文件/UI类型文件
    public class PPTStepContain
    {
        public int id;
        public string fileurl;
        public string md5sign;
        public PPTFileType filetype;//GLB模型,Scene场景，UI画布
        public bool isfileinscene;//是否是场景中自带的 不需要操作
        public bool isneedpreload;//是否需要预加载一次 需要先预加载一次 显示隐藏才有效
        public string desc;
    }
    /// <summary>
    /// One entry of the ordered sequence. SuperPPTController runs consecutive entries that share a
    /// stepid together as one step; fileid selects a PPTStepContain and actionid a PPTAction.
    /// </summary>
    public class PPTStepAction
    {
        public int id;
        public int stepid;
        public int fileid;
        public int actionid;
        public float duration;//状态持续时间，之后才能进入下一个状态
        public string desc;
    }
    public class PPTStepActionData
    {
        static PPTStepActionData ins;
        public const string PPTLoadConfigFileMsg = "PPTLoadConfigFileMsg";
        public const string PPTLoadConfigFileOverMsg = "LoadPPTConfigFileOver";
        public const string PPTFinishMsg = "PPTFinishMsg";
        /// <summary>
        /// Room-data key under which the controller saves and requests the config url, md5 and
        /// current step index.
        /// </summary>
        public string PPTConfigDataSave = "_PPTConfigDataSave_1.0";
        public string PPTConfigFileUrl = "";
        public string PPTConfigFileSign = "";

      

        /// <summary>
        /// Clear assigns new lists instead of emptying these, so a caller still holding an old list
        /// reference keeps the old contents.
        /// </summary>
        public List<PPTStepContain> contains = new List<PPTStepContain>();
        public List<PPTAction> actions = new List<PPTAction>();
        public List<PPTStepAction> stepactions = new List<PPTStepAction>();
        public static PPTStepActionData Ins
        {
            get
            {
                if (ins == null)
                {
                    ins = new PPTStepActionData();
                }
                return ins;
            }
        }
        private PPTStepActionData()
        { }
        public void Clear()
        {
            contains = new List<PPTStepContain>();
            actions = new List<PPTAction>();
            stepactions = new List<PPTStepAction>();
            PPTConfigFileUrl = "";
            PPTConfigFileSign = "";
        }
        /// <summary>
        /// Loaded state depends only on file entries: a config with actions or step actions but no
        /// entries counts as not loaded.
        /// </summary>
        public bool IsPPTConfigLoaded()
        {
            return contains.Count > 0;
        }
        /// <summary>
        /// Linear search that returns the first entry with the id, or null; with duplicate ids, the
        /// later entries are never returned.
        /// </summary>
        public PPTStepContain GetStepContain(int fileid)
        {
            for (int i = 0;i< contains.Count;i++)
            {
                if(contains[i].id == fileid)
                {
                    return contains[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Same first-match search over actions, returning null for an unknown id.
        /// </summary>
        public PPTAction GetActionType(int actionid)
        {
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].id == actionid)
                {
                    return actions[i];
                }
            }
            return null;
        }
    }

}
