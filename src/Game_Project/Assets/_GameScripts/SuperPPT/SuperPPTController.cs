/*
 * Runs a shared, step-by-step presentation for everyone in a room. Back and next input is not
 * applied directly: admins send a change-object message carrying the config url, md5, current
 * index and a direction. Steps move only when such a message, marked by PPTStepMsgKey, arrives in
 * DealReceivePPTStepMsg, and each step action is then handed to the PPTActionBase registered for
 * its file type. Admins also save progress to room data. Non-admins without a loaded config start
 * loading it from saved or received data and then replay steps up to the saved index.
 * actionFrozenTimer, counted down in Update, blocks new broadcasts while a step's duration runs.
 */
using Dll_Project;
using LitJson;
using com.ootii.Messages;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dll_Project
{
    public class SuperPPTController : HFGenerateBase
    {
        /// <summary>
        /// Value of field a that marks a change-object message as belonging to this controller;
        /// messages with other values are ignored.
        /// </summary>
        private const string PPTStepMsgKey = "PPTStepMsgKey_1.0";
        /// <summary>
        /// Field b carries Up or Down, selecting DealLastStep or DealNextStep on receipt.
        /// </summary>
        private const string PPTActionUp = "Up";
        private const string PPTActionDown = "Down";
        public const string UrlKey = "url";
        public const string Md5Key = "md5";
        public const string StepKey = "step";
        /// <summary>
        /// Seconds left before another step may be broadcast; set to the longest duration among the
        /// actions just run.
        /// </summary>
        private float actionFrozenTimer = 0f;
        /// <summary>
        /// Index into stepactions of the last action run, with -1 meaning none. After a step it
        /// points at the last action of that step's group.
        /// </summary>
        int curStep = -1;
        /// <summary>
        /// OnLoadConfigFileOver only asks for saved progress when this is not -1.
        /// </summary>
        int loadStep = -1;//加载配置文件前收到的步骤，ClearData不清除

        /// <summary>
        /// One handler per file type. RegisterStepActionScript keeps the first script registered
        /// for a type and silently drops later ones.
        /// </summary>
        Dictionary<PPTFileType, PPTActionBase> actionScripts = new Dictionary<PPTFileType, PPTActionBase>();
        public static SuperPPTController Ins;
        public override void Init()
        {
            // Ins refers to whichever instance ran Init most recently.
            Ins = this;
        }
        public override void Awake()
        {
        }
        public override void OnEnable()
        {
            // These listeners are only active while the component is enabled; OnDisable removes
            // the same set with the same handlers.
            MessageDispatcher.AddListener(WsMessageType.Room_s2c_changeobj.ToString(), RecieveCChangeObj);
            MessageDispatcher.AddListener(WsMessageType.Room_vr_getdata.ToString(), RecieveGetData);
            MessageDispatcher.AddListener(VrDispMessageType.Room_VR_JoinRoom.ToString(), RoomConnected);
            MessageDispatcher.AddListener(VrDispMessageType.Room_VR_RoleChanged.ToString(), RoomDisConnected);
            MessageDispatcher.AddListener(VrDispMessageType.General_Scene_Load_ProgressEnd.ToString(), SceneLoadEnd);
            MessageDispatcher.AddListener(PPTStepActionData.PPTLoadConfigFileOverMsg, OnLoadConfigFileOver);
            MessageDispatcher.AddListener(CommonVREventType.InputBack.ToString(), RecieveButtonUp);
            MessageDispatcher.AddListener(CommonVREventType.InputNext.ToString(), RecieveButtonDown);
            MessageDispatcher.AddListener(PPTStepActionData.PPTFinishMsg, PPTFinishCommit);
        }
        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(WsMessageType.Room_s2c_changeobj.ToString(), RecieveCChangeObj);
            MessageDispatcher.RemoveListener(WsMessageType.Room_vr_getdata.ToString(), RecieveGetData);
            MessageDispatcher.RemoveListener(VrDispMessageType.Room_VR_JoinRoom.ToString(), RoomConnected);
            MessageDispatcher.RemoveListener(VrDispMessageType.Room_VR_RoleChanged.ToString(), RoomDisConnected);
            MessageDispatcher.RemoveListener(VrDispMessageType.General_Scene_Load_ProgressEnd.ToString(), SceneLoadEnd);
            MessageDispatcher.RemoveListener(PPTStepActionData.PPTLoadConfigFileOverMsg, OnLoadConfigFileOver);
            MessageDispatcher.RemoveListener(CommonVREventType.InputBack.ToString(), RecieveButtonUp);
            MessageDispatcher.RemoveListener(CommonVREventType.InputNext.ToString(), RecieveButtonDown);
            MessageDispatcher.RemoveListener(PPTStepActionData.PPTFinishMsg, PPTFinishCommit);
        }
        public void ClearData()
        {
            // Resets progress, the freeze timer, every registered handler and the shared config,
            // but leaves loadStep and issceneloaded unchanged.
            curStep = -1;
            actionFrozenTimer = 0f;
            foreach (var item in actionScripts)
            {
                item.Value.ClearData();
            }
            PPTStepActionData.Ins.Clear();
        }
        public void RegisterStepActionScript(PPTActionBase sc)
        {
            if (!actionScripts.ContainsKey(sc.fileType))
            {
                actionScripts.Add(sc.fileType, sc);
            }
        }
        //接收改变缓存
        private void RecieveCChangeObj(IMessage msg)
        {
            WsCChangeInfo info = msg.Data as WsCChangeInfo;
            if (info.a == PPTStepMsgKey)
            {
                DealReceivePPTStepMsg(info);
            }
        }
        private void DealReceivePPTStepMsg(WsCChangeInfo info)
        {
            // Field c holds JSON with url, md5 and step. The step from the message overwrites
            // curStep before moving, so the direction applies to the sender's index; an unparsable
            // step gives 0.
            JsonData json = JsonMapper.ToObject(info.c);
            if (json == null)
            {
                MyDebuger.Ins.Log(info.c, 1);
                return;
            }
            string url = json[UrlKey].ToString();
            string md5 = json[Md5Key].ToString();
            int.TryParse(json[StepKey].ToString(), out curStep);
            if (PPTStepActionData.Ins.IsPPTConfigLoaded())
            {
                // For example, step "4" with Down runs the group that follows index 4, whatever
                // this client's curStep was before.
                if (info.b == PPTActionUp)
                {
                    DealLastStep();
                }
                else if (info.b == PPTActionDown)
                {
                    DealNextStep();
                }
            }
            else
            {
                // Without a loaded config, the same JSON goes to LoadConfigFile, which records the
                // step and requests the file instead of moving.
                LoadConfigFile(info.c);
            }                        
        }

        //广播当前状态
        private void BroadcastCurStepMessage(string handaction)
        {
            // Nothing is sent without step actions or while the previous step's duration is still
            // counting down.
            if (PPTStepActionData.Ins.stepactions.Count == 0)
            {
                return;
            }
            if (actionFrozenTimer > 0)//本步骤执行还未完成
            {
                MyDebuger.Ins.Log("等待当前步骤完成",1);
                return;
            }
            if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
            {
                // Only isAdmin or sadmin users send. Field d carries 1 for isAdmin and 2 for
                // sadmin only.
                int admin = mStaticThings.I.isAdmin ? 1 : 2;
                PPTStepInfo info = new PPTStepInfo();
                info.url = PPTStepActionData.Ins.PPTConfigFileUrl;
                info.md5 = PPTStepActionData.Ins.PPTConfigFileSign;
                // The current index is sent rather than the target; receivers apply the direction
                // from field b to it.
                info.step = curStep.ToString();
                WsCChangeInfo msg = new WsCChangeInfo()
                {
                    a = PPTStepMsgKey,
                    b = handaction,
                    c = JsonMapper.ToJson(info),
                    d = admin.ToString()
                };
                MessageDispatcher.SendMessage(this, WsMessageType.Room_c2s_changeobj.ToString(), msg, 0f);
            }
        }
        private void RecieveButtonUp(IMessage msg)
        {
            BroadcastCurStepMessage(PPTActionUp);
        }
        private void RecieveButtonDown(IMessage msg)
        {
            BroadcastCurStepMessage(PPTActionDown);
        }
        /// <summary>
        /// 回退步骤
        /// </summary>
        public void DealLastStep()
        {
            List<PPTStepAction> stepactions = PPTStepActionData.Ins.stepactions;
            if (stepactions.Count == 0)
            {
                MyDebuger.Ins.LogError("SupperPPTController  DealLastStep Config Not Loaded");
                return;
            }
            MyDebuger.Ins.Log("SupperPPTControl DealLastStep curStep = " + curStep.ToString() + " count = " + stepactions.Count.ToString(),0);
            // Going back reruns the group before the current one. The code scans back past the
            // current stepid group, then past the previous group, and lets DealNextStep run from
            // just before it. For example, with stepids [1,1,2,2,3] and curStep 3, the scan stops
            // at i=1, skips indices 1 and 0 to reach -1, and DealNextStep reruns indices 0 and 1.
            if (curStep >= 1 && curStep < stepactions.Count)
            {
                int i = curStep;
                while (i >= 0 && stepactions[i].stepid == stepactions[curStep].stepid) i--;
                // When the current group is the first one there is nothing to go back to. curStep
                // 0 is excluded by the range check above.
                if (i < 0) return;
                int laststepid = stepactions[i].stepid;
                while (i >= 0 && stepactions[i].stepid == laststepid) i--;
                curStep = i;
                DealNextStep();
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        public void DealNextStep()
        {
            List <PPTStepAction> stepactions = PPTStepActionData.Ins.stepactions;
            if (stepactions.Count == 0)
            {
                MyDebuger.Ins.LogError("SupperPPTController  DealNextStep Config Not Loaded");
                return;
            }
            MyDebuger.Ins.Log("SupperPPTControl DealNextStep curStep = " + curStep.ToString()+" count = "+ stepactions.Count.ToString(), 0);

            // After the last action, the sequence wraps: curStep resets to -1, so the first group
            // runs again.
            if (curStep >= stepactions.Count-1)
            {
                curStep = -1;
            }
            if (curStep < stepactions.Count - 1)
            {
                // Runs the action after curStep, then every following action with the same stepid,
                // leaving curStep on the last one. For example, stepids [1,2,2,3] from curStep 0
                // run indices 1 and 2 and end at 2.
                PPTStepAction nextaction = stepactions[++curStep];
                DealStepAction(nextaction);
                for (int i = curStep + 1; i < stepactions.Count; i++)
                {
                    if (stepactions[i].stepid != nextaction.stepid)
                    {
                        break;
                    }
                    else
                    {
                        MyDebuger.Ins.Log("FindNextStep " + stepactions[i].fileid,0);
                        curStep++;
                        DealStepAction(stepactions[i]);
                    }
                }
            }
        }

        //处理状态数据
        private void DealStepAction(PPTStepAction action)
        {
            // Unknown fileids, and file types without a registered handler, are only logged and
            // skipped.
            PPTStepContain contain = PPTStepActionData.Ins.GetStepContain(action.fileid);            
            if (contain != null)
            {
                PPTActionBase sc = null;
                if (actionScripts.TryGetValue(contain.filetype, out sc))
                {

                    MyDebuger.Ins.Log("SupperPPTControl DealStepAction Well Down filetype " + sc.fileType.ToString()+ " url = "+contain.fileurl);
                    sc.DealStepAction(action);
                    // Admins save after every action run, so a group of n actions saves n times,
                    // the last time with the group's final index.
                    if (PPTStepActionData.Ins.IsPPTConfigLoaded()) SavePPTConfigData();//保存步骤进度
                    // The freeze is the longest duration in the group, not the sum: durations 2
                    // and 5 freeze broadcasts for 5 seconds.
                    if (action.duration > actionFrozenTimer)
                    {
                        actionFrozenTimer = action.duration;
                    }
                }
                MyDebuger.Ins.Log(action.desc,1);
            }
            else
            {
                MyDebuger.Ins.Log("SupperPPTControl DealStepAction Error  fileid  = " + action.fileid.ToString(),0);
            }
        }
        public void SavePPTConfigData()
        {
            // Stores the url, md5 and current index under PPTConfigDataSave; non-admins send
            // nothing.
            if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
            {
                PPTStepInfo info = new PPTStepInfo();
                info.url = PPTStepActionData.Ins.PPTConfigFileUrl;
                info.md5 = PPTStepActionData.Ins.PPTConfigFileSign;
                info.step = curStep.ToString();
                VRSaveRoomData data = new VRSaveRoomData()
                {
                    sall = false,
                    key = PPTStepActionData.Ins.PPTConfigDataSave,
                    value = JsonMapper.ToJson(info)
                };
                //保存配置文件和当前状态进度
                MessageDispatcher.SendMessage(this, WsMessageType.Room_c2s_setdata.ToString(), data, 0);
            }
        }
        //通讯被创建
        private void RoomConnected(IMessage msg)
        {
        }
        //连接断开
        private bool issceneloaded = false;
        /// <summary>
        /// Fires on role change, so the next scene load sends the init-data request again.
        /// </summary>
        private void RoomDisConnected(IMessage msg)
        {
            issceneloaded = false;
        }
        /// <summary>
        /// The key is overwritten with an empty string rather than removed; LoadConfigFile treats
        /// an empty value as nothing to load.
        /// </summary>
        public void ClearServerData(string datakey)
        {
            if (mStaticThings.I.isAdmin||mStaticThings.I.sadmin)
            {
                VRSaveRoomData data = new VRSaveRoomData()
                {
                    sall = false,
                    key = datakey,
                    value = ""
                };
                MessageDispatcher.SendMessage(this, WsMessageType.Room_c2s_setdata.ToString(), data, 0);
            }
        }
        //场景加载完成
        private void SceneLoadEnd(IMessage msg)
        {
            // Non-admins request init data, with a delay argument of 3, only on the first scene
            // load since the last role change; admins never request it.
            if (!mStaticThings.I.isAdmin)
            {
                if (!issceneloaded)//防止人多时 同时发送大量消息
                {
                    MessageDispatcher.SendMessage(WsMessageType.Room_vr_extlyinitdata.ToString(), 3f);
                }
            }
            issceneloaded = true;
        }
        //场景初始数据加载完成
        private void OnLoadConfigFileOver(IMessage msg)
        {
            // After the config file finishes loading, a non-admin that took a step from
            // LoadConfigFile requests the saved entry again. If the reply reaches RecieveGetData
            // with only that key, it goes to DealPPTSynchronization because the config is now
            // loaded.
            if (!mStaticThings.I.isAdmin&& loadStep != -1)//管理员不进入同步方法中，不然会导致混乱
            {
                VRSaveRoomData data = new VRSaveRoomData()
                {                  
                    key = PPTStepActionData.Ins.PPTConfigDataSave,                 
                };
                MessageDispatcher.SendMessageData(WsMessageType.Room_vr_extlyinitdata.ToString(), data, 0.5f);
            }
        }
        //接收服务器数据
        private void RecieveGetData(IMessage msg)
        {
            Dictionary<string, string> dict = msg.Data as Dictionary<string, string>;
            // Only a reply containing exactly the PPTConfigDataSave entry is handled; a dictionary
            // with any other key as well is ignored.
            if (dict.ContainsKey(PPTStepActionData.Ins.PPTConfigDataSave))
            {
                if (dict.Count == 1)
                {
                    string value = dict[PPTStepActionData.Ins.PPTConfigDataSave];
                    if (!PPTStepActionData.Ins.IsPPTConfigLoaded())
                    {
                        LoadConfigFile(value);
                    }
                    else
                    {
                        DealPPTSynchronization(value);
                    }                    
                }
            }
        }
        //加载状态文件数据
        private void LoadConfigFile(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                MyDebuger.Ins.Log("LoadConfigFile 数据为空",1);     
                return;
            }
            // Admins never load from saved or received data here.
            if (mStaticThings.I.isAdmin)
            {
                return;
            }
            JsonData json = JsonMapper.ToObject(value);
            if (json == null)
            {
                MyDebuger.Ins.Log(value,1);       
                return;
            }
            // The step is kept in loadStep so OnLoadConfigFileOver knows a resync is due; an
            // unparsable step gives 0.
            int.TryParse(json[StepKey].ToString(), out curStep);
            loadStep = curStep;
            string url = json[UrlKey].ToString();
            // name and ext are cut after the last '/' and '.': a/b/deck.json gives name deck.json
            // and ext json. mtime reuses the md5 value.
            WsMediaFile file = new WsMediaFile()
            {
                url = url,
                fileMd5 = json[Md5Key].ToString(),
                name = url.Substring(url.LastIndexOf('/') + 1),
                ext = url.Substring(url.LastIndexOf('.') + 1),
                mtime = json[Md5Key].ToString()
            };
            MyDebuger.Ins.Log("加载PPT配置文件 "+ file.url,1);
            // Loading is requested by message, and completion is signalled back through
            // PPTLoadConfigFileOverMsg.
            MessageDispatcher.SendMessageData(PPTStepActionData.PPTLoadConfigFileMsg, file);
        }
        /// <summary>
        /// 检查同步步骤
        /// </summary>
        /// <param name="value"></param>
        private void DealPPTSynchronization(string value)
        {
            if (mStaticThings.I.isAdmin)
            {
                return;
            }
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            JsonData json = JsonMapper.ToObject(value);
            if (json == null)
            {
                return;
            }
            string stepvalue = json[StepKey].ToString();
            List<PPTStepAction> stepactions = PPTStepActionData.Ins.stepactions;
            int last = 0;
            // last is the saved index; an unparsable value gives 0.
            int.TryParse(stepvalue, out last);
            if (last >= stepactions.Count)//之前的数据可能存在错误，等配置文件修改后才能更新
            {
                return;
            }
            // Replay starts after the nearest scene step at or before last. If that scene is not
            // loaded, only the scene step runs and -1 ends the replay here.
            int begin = CheckPPTSynchronization_Scene(last);
            if (begin < 0)
            {
                return;
            }
            // Replays every action from begin to last, except GLB actions that
            // CheckActionNeedExecute rejects. For example, with last 6 and an already loaded scene
            // step at index 2, indices 3 to 6 are rerun and curStep becomes 6.
            for (int i = begin; i <= last; i++)
            {
                if (CheckActionNeedExecute(stepactions[i], i + 1, last))//检查本状态是否需要执行
                {
                    DealStepAction(stepactions[i]);
                }
            }
            curStep = last;            
        }

        //检查场景的加载情况
        private int CheckPPTSynchronization_Scene(int last)
        {
            List<PPTStepAction> stepactions = PPTStepActionData.Ins.stepactions;
            int begin = 0;
            // Walks back from last to the nearest Scene-type entry. With none found, begin stays 0
            // and the whole prefix is replayed.
            for (int i = last; i >= 0; i--)
            {
                PPTStepContain contain = PPTStepActionData.Ins.GetStepContain(stepactions[i].fileid);
                if (contain != null)
                {
                    if (contain.filetype == PPTFileType.Scene)
                    {
                        // The scene name is the url's final segment without ".scene", matched as a
                        // substring of nowSceneLoadName: .../Hall.scene matches any loaded name
                        // containing Hall.
                        string scenename = contain.fileurl.Substring(contain.fileurl.LastIndexOf('/') + 1);
                        scenename = scenename.Replace(".scene","");
                        if (!mStaticThings.I.nowSceneLoadName.Contains(scenename))
                        {
                            DealStepAction(stepactions[i]);
                            begin = -1;
                            break;
                        }
                        else
                        {
                            begin = (i + 1);
                            break;
                        }
                    }
                }
            }
            return begin;
        }

        //检查本状态是否需要执行
        private bool CheckActionNeedExecute(PPTStepAction action, int cur, int last)
        {
            // A GLB action at index cur-1 is skipped when the first CommitOrder action in [cur,
            // last] has the file url "cglbo". Every other file type always runs.
            PPTFileType type = GetFileType(action.fileid);
            if(type == PPTFileType.Glb)
            {
                if(CheckHasActionType(cur, last, PPTFileType.CommitOrder, "cglbo"))//为配合同步文件关闭动作，关闭文件时判断之后的操作没有关闭文件才执行关闭
                {
                    return false;
                }
            }
            return true;
        }


        private PPTFileType GetFileType(int fileid)
        {
            // Unknown fileids fall back to the enum's default value.
            PPTFileType type = default(PPTFileType);
            PPTStepContain contain = PPTStepActionData.Ins.GetStepContain(fileid);
            if (contain != null)
            {
                type = contain.filetype;
            }
            return type;
        }
        /// <summary>
        /// 状态[start,end]中首个对应类型的操作是否匹配
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="type"></param>
        /// <param name="fileurl"></param>
        /// <returns></returns>
        private bool CheckHasActionType(int start, int end, PPTFileType type, string fileurl)
        {
            List<PPTStepAction> stepactions = PPTStepActionData.Ins.stepactions;
            // The range includes end. Only the first action of the given type decides the result,
            // an empty fileurl matches any file, and a range with no such action gives false.
            for (int i = start; i <= end; i++)
            {
                PPTStepContain contain = PPTStepActionData.Ins.GetStepContain(stepactions[i].fileid);
                if (contain != null)
                {
                    if (contain.filetype == type)
                    {
                        return string.IsNullOrEmpty(fileurl) || contain.fileurl == fileurl;
                    }
                }
            }
            return false;
        }

        //播放完成：清除playerpreference服务器保存和缓存数据
        private void PPTFinishCommit(IMessage msg)
        {
            // Local state is always cleared, but the blanked server entry is only sent by admins.
            ClearData();
            ClearServerData(PPTStepActionData.Ins.PPTConfigDataSave);
        }
        public override void Update()
        {
            base.Update();
            // Counts the freeze down by frame time and clamps it at 0.
            if (actionFrozenTimer > 0)
            {
                actionFrozenTimer -= Time.deltaTime;
                if (actionFrozenTimer < 0)
                {
                    actionFrozenTimer = 0;
                }
            }
        }
    }
}
