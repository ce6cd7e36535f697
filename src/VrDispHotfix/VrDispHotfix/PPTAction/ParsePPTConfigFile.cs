using LitJson;

namespace Dll_Project
{
    public class ParsePPTConfigFile
    {
        public void ParseConfigFile(string text)
        {
            JsonData jd = JsonMapper.ToObject(text);
            if (jd == null)
            {
                MyDebuger.Ins.Log("ParseConfigFile error");
                return;
            }
            SaveConfigFileData(jd);
        }

        void SaveConfigFileData(JsonData jd)
        {
            PPTStepActionData.Ins.contains.Clear();

            foreach (JsonData item in jd["FileAttr"])
            {
                PPTStepContain contain = new PPTStepContain();
                string idstr = item["id"].ToString();
                int id = 0;
                int.TryParse(idstr, out id);
                contain.id = id;

                string fileurl = item["fileurl"].ToString();
                contain.fileurl = fileurl;

                string md5 = item["md5sign"].ToString();
                contain.md5sign = md5;

                string filetypestr = item["filetype"].ToString();
                int filetype = 0;
                int.TryParse(filetypestr, out filetype);
                contain.filetype = (PPTFileType)filetype;

                string isfileinscene = item["isfileinscene"].ToString();
                int tempinscene = 0;
                int.TryParse(isfileinscene, out tempinscene);
                contain.isfileinscene = tempinscene > 0;

                string isneedpreload = item["isneedpreload"].ToString();
                int tempispre = 0;
                int.TryParse(isneedpreload, out tempispre);
                contain.isneedpreload = tempispre > 0;

                string desc = item["desc"].ToString();
                contain.desc = desc;

                PPTStepActionData.Ins.contains.Add(contain);
            }

            PPTStepActionData.Ins.stepactions.Clear();

            foreach (JsonData item in jd["StepAction"])
            {
                PPTStepAction action = new PPTStepAction();
                string idstr = item["id"].ToString();
                int id = 0;
                int.TryParse(idstr, out id);
                action.id = id;

                string stepidstr = item["stepid"].ToString();
                int stepid = 0;
                int.TryParse(stepidstr, out stepid);
                action.stepid = stepid;

                string fileidstr = item["fileid"].ToString();
                int fileid = 0;
                int.TryParse(fileidstr, out fileid);
                action.fileid = fileid;


                string actionidstr = item["actionid"].ToString();
                int actionid = 0;
                int.TryParse(actionidstr, out actionid);
                action.actionid = actionid;

                string durationstr = item["duration"].ToString();
                float duration = 0;
                float.TryParse(durationstr, out duration);
                action.duration = duration;

                string desc = item["desc"].ToString();
                action.desc = desc;

                PPTStepActionData.Ins.stepactions.Add(action);
            }

            PPTStepActionData.Ins.actions.Clear();
            foreach (JsonData item in jd["ActionType"])
            {
                PPTAction action = new PPTAction();
                string idstr = item["id"].ToString();
                int id = 0;
                int.TryParse(idstr, out id);
                action.id = id;


                string typestr = item["type"].ToString();
                int type = 0;
                int.TryParse(typestr, out type);
                action.type = (PPTActionType)type;

                string actionparam = item["actionparam"].ToString();
                action.actionparam = actionparam;

                string desc = item["desc"].ToString();
                action.desc = desc;

                PPTStepActionData.Ins.actions.Add(action);
            }
        }
    }
}
