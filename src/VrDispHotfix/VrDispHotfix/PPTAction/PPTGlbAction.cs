/*
 * Handles steps for glb models. Open sends a WsMediaFile built from the step's URL on
 * BSXMSGSHOWONEMODEL, Close sends the "cglbs" and "cglbo" KODPPTACTION commands, and Play or Stop
 * drive the legacy Animation of a model already reported as loaded. Loaded models are collected
 * from SCENELOADEOODJECTS messages, keyed by object name, and ClearData empties that map when a
 * deck is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.ootii.Messages;

namespace Dll_Project
{
    public class PPTGlbAction : PPTActionBase
    {
        /// <summary>
        /// Keyed by the loaded GameObject's name; the first model reported under a name is kept and
        /// later ones with that name are ignored.
        /// </summary>
        Dictionary<string, GlbSceneObjectFile> glbModels = new Dictionary<string, GlbSceneObjectFile>();

        public override void Init()
        {
            fileType = PPTFileType.Glb;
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
            MessageDispatcher.AddListener(VrDispMessageType.SCENELOADEOODJECTS.ToString(), LoadGlbModelsDone);
        }
        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener(VrDispMessageType.SCENELOADEOODJECTS.ToString(), LoadGlbModelsDone);
        }

        public override void ClearData()
        {
            base.ClearData();
            glbModels.Clear();
        }
        public override void DealStepAction(PPTStepAction action)
        {
            base.DealStepAction(action);
            PPTStepContain actioncontain = PPTStepActionData.Ins.GetStepContain(action.fileid);
            PPTAction actionType = PPTStepActionData.Ins.GetActionType(action.actionid);
            // An action id with no ActionType entry gives null, and the step does nothing beyond
            // the base log; action types other than the four handled are ignored too.
            if (actionType != null)
            {
                if (actionType.type == PPTActionType.Close)
                {
                    
                    MessageDispatcher.SendMessage(this, VrDispMessageType.KODPPTACTION.ToString(), "cglbs", 0);
                    MessageDispatcher.SendMessage(this, VrDispMessageType.KODPPTACTION.ToString(), "cglbo", 0);
                }
                else if (actionType.type == PPTActionType.Open)
                {
                    WsMediaFile file = new WsMediaFile()
                    {
                        url = actioncontain.fileurl,
                        fileMd5 = actioncontain.md5sign,
                        name = actioncontain.fileurl.Substring(actioncontain.fileurl.LastIndexOf('/') + 1),
                        ext = actioncontain.fileurl.Substring(actioncontain.fileurl.LastIndexOf('.') + 1),
                    };
                    MyDebuger.Ins.Log("PPTGlbAction load objname = " + actioncontain.fileurl);
                    MessageDispatcher.SendMessage(this,VrDispMessageType.BSXMSGSHOWONEMODEL.ToString(), file, 0);
                }
                else if (actionType.type == PPTActionType.Play || actionType.type == PPTActionType.Stop)
                {
                    PlayAnimation(actioncontain, actionType);
                }
            }
           
        }

        /// <summary>
        /// Returns the first key that occurs anywhere in the URL, so a key "car" also matches
        /// "racecar.glb"; when several keys match, the one returned depends on dictionary
        /// enumeration order.
        /// </summary>
        GlbSceneObjectFile FindGlbModel(string url)
        {
            GlbSceneObjectFile res = null;
            foreach (var item in glbModels)
            {
                if (url.Contains(item.Key))
                {
                    res = item.Value;
                    break;
                }
            }
            return res;
        }

        void PlayAnimation(PPTStepContain contain, PPTAction ac)
        {
            GlbSceneObjectFile glb = FindGlbModel(contain.fileurl);
            if (glb != null)
            {
                // A model not found, or one without an Animation component, makes the step do
                // nothing.
                Animation ani = glb.glbobj.GetComponent<Animation>();
                if (ani != null)
                {
                    // actionparam is "clip" or "clip_speed": "Run_2" plays Run at speed 2, while
                    // "Run" or "Run_x" use speed 1.
                    string[] actions = ac.actionparam.Split('_');
                    string actionname = actions[0];
                    float speed = 1f;
                    if (actions.Length > 1)
                    {
                        if (!float.TryParse(actions[1],out speed))
                        {
                            // TryParse leaves 0 on failure, so speed is put back to 1 instead of
                            // freezing the clip.
                            speed = 1f;
                        }
                    }
                    if (ac.type == PPTActionType.Play)
                    {
                        AnimationState anisTates = ani[actionname];
                        // The state is null for an unknown clip name; Play is still called.
                        if (anisTates)
                        {
                            anisTates.speed = speed;
                        }
                        ani.Play(actionname);
                    }
                    else if (ac.type == PPTActionType.Stop)
                    {
                        // Stop uses only the clip name; a speed part is ignored.
                        ani.Stop(actionname);
                    }
                }
            }
        }

        void LoadGlbModelsDone(IMessage msg)
        {
            GlbSceneObjectFile glb = msg.Data as GlbSceneObjectFile;
            if (!glbModels.ContainsKey(glb.glbobj.name))
            {
                glbModels.Add(glb.glbobj.name, glb);
                MyDebuger.Ins.Log("PPTGlbAction LoadGlbModelsDone objname = " + glb.glbobj.name);
            }
        }
    }
}
