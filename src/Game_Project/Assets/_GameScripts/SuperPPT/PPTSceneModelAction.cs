/*
 * Handles steps whose file entry is a model already placed in the scene. For each step action, it
 * looks up the file entry and the action definition in the shared PPTStepActionData and finds the
 * matching GameObject by the entry's path. It then shows or hides that object, and for Play or
 * Stop actions it writes parameters into the object's Animator. Init sets fileType, which
 * SuperPPTController uses as the dictionary key when it registers this script, so fileType has to
 * be set before that registration call.
 */
using Dll_Project;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Dll_Project
{
    public class PPTSceneModelAction : PPTActionBase
    {
        public override void Init()
        {
            fileType = PPTFileType.SceneModel;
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
            PPTStepContain contain = PPTStepActionData.Ins.GetStepContain(action.fileid);
            PPTAction ac = PPTStepActionData.Ins.GetActionType(action.actionid);
            // fileurl is a slash-separated scene path that FindModel resolves; a model that is not
            // found is only logged.
            GameObject go = FindModel(contain.fileurl);
            if (go != null)
            {
                MyDebuger.Ins.Log("PPTSceneModelAction DealStepAction ac.type  = " + ac.type.ToString() + " action =  " + contain.fileurl);
                // Every action type except Close leaves the object active, so Play, Stop and other
                // types also make a hidden model visible again; Close hides it.
                go.SetActive(ac.type != PPTActionType.Close);
                if (ac.type == PPTActionType.Play || ac.type == PPTActionType.Stop)
                {
                    // Play and Stop take the same path here; only the action's actionparam decides
                    // which Animator values change.
                    PlayAnimator(go, ac);
                }
            }
            else
            {
                MyDebuger.Ins.Log("PPTSceneModelAction Not Found Model in Scene  Model path = " + contain.fileurl);
            }
        }

        /**
		* 播放动画状态机
		*/
        private void PlayAnimator(GameObject model, PPTAction ac)
        {
            // Only the first Animator found on the model or its children receives the values;
            // without one, nothing happens.
            Animator animator = model.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                // actionparam is a comma-separated list of name_type_value entries, where type 0
                // sets a bool (true when value > 0), type 1 an integer and type 2 a float. For
                // example, "Run_0_1,Speed_2_0.5" sets Run to true and Speed to 0.5.
                string[] argus = ac.actionparam.Split(',');
                foreach (var argu in argus)
                {
                    string[] parts = argu.Split('_');
                    string key = parts[0];
                    int type = 0;
                    // A missing or unparsable type stays 0, which means bool. Entries with fewer
                    // than three parts are skipped, and types other than 0, 1 and 2 are ignored.
                    if (parts.Length > 1)
                    {
                        int.TryParse(parts[1], out type);
                    }
                    if (parts.Length > 2)
                    {
                        if (type == 0)
                        {
                            int value = 0;
                            // An unparsable value gives 0, so a bool entry like "Run_0_x" sets
                            // false.
                            int.TryParse(parts[2], out value);
                            animator.SetBool(key, value>0);
                        }
                        else if (type == 1)
                        {
                            int value = 0;
                            int.TryParse(parts[2], out value);
                            animator.SetInteger(key, value);
                        }
                        else if (type == 2)
                        {
                            float value = 0;
                            float.TryParse(parts[2], out value);
                            animator.SetFloat(key, value);
                        }
                    }
                }
            }
        }

        private GameObject FindModel(string url)
        {           
            string[] parts = url.Split('/');
            // GameObject.Find looks up an active object named by the first segment. If none
            // exists, the fallback scans active HFExtralData components for one whose object name
            // equals the last segment, and null is returned when that also fails.
            GameObject go = GameObject.Find(parts[0]);
            if (go == null)
            {
                string name = parts[parts.Length - 1];
                HFExtralData[] finders = GameObject.FindObjectsOfType<HFExtralData>();
                for (int i = 0; i < finders.Length; i++)
                {
                    if (finders[i].name == name)
                    {
                        go = finders[i].gameObject;
                        break;
                    }
                }
            }
            else
            {
                // For a one-segment url like "Model" there is no "Model/" to remove, so path stays
                // "Model". Transform.Find then looks for a child with that name, and if none
                // exists the found object itself is returned.
                string path = url.Replace(parts[0] + "/", "");
                if (path != null)
                {
                    Transform transform = go.transform.Find(path);
                    if (transform != null)
                    {
                        go = transform.gameObject;
                    }
                }
            }
            return go;
        }
    }
}
