/*
 * Turns the deck's JSON text into the shared PPTStepActionData lists: the FileAttr array fills
 * contains, StepAction fills stepactions and ActionType fills actions, each list cleared just
 * before its array is read so a new file replaces the old data. Every field is read through
 * ToString; numbers go through TryParse, so a value that does not parse becomes 0.
 */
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

            // Array order is kept, and the preload in LoadPPTConfigFiles walks stepactions by list
            // position, not by id.
            foreach (JsonData item in jd["FileAttr"])
            {
                PPTStepContain contain = new PPTStepContain();
                int id = 0;
                int.TryParse(item["id"].ToString(), out id);
                contain.id = id;

                contain.fileurl = item["fileurl"].ToString();

                contain.md5sign = item["md5sign"].ToString();

                int filetype = 0;
                int.TryParse(item["filetype"].ToString(), out filetype);
                // The integer is cast straight to the enum, so JSON numbers must follow
                // PPTFileType's order; numbers with no named member are kept as they are.
                contain.filetype = (PPTFileType)filetype;

                int tempinscene = 0;
                int.TryParse(item["isfileinscene"].ToString(), out tempinscene);
                // Flags are true only for numbers above 0: "1" is true, while "0", "-1" or "yes"
                // are false.
                contain.isfileinscene = tempinscene > 0;

                int tempispre = 0;
                int.TryParse(item["isneedpreload"].ToString(), out tempispre);
                contain.isneedpreload = tempispre > 0;

                contain.desc = item["desc"].ToString();

                PPTStepActionData.Ins.contains.Add(contain);
            }

            PPTStepActionData.Ins.stepactions.Clear();

            foreach (JsonData item in jd["StepAction"])
            {
                PPTStepAction action = new PPTStepAction();
                int id = 0;
                int.TryParse(item["id"].ToString(), out id);
                action.id = id;

                int stepid = 0;
                int.TryParse(item["stepid"].ToString(), out stepid);
                action.stepid = stepid;

                int fileid = 0;
                int.TryParse(item["fileid"].ToString(), out fileid);
                action.fileid = fileid;


                int actionid = 0;
                int.TryParse(item["actionid"].ToString(), out actionid);
                action.actionid = actionid;

                float duration = 0;
                // Floats follow the same rule: "2.5" gives 2.5, and text that does not parse gives
                // 0.
                float.TryParse(item["duration"].ToString(), out duration);
                action.duration = duration;

                action.desc = item["desc"].ToString();

                PPTStepActionData.Ins.stepactions.Add(action);
            }

            PPTStepActionData.Ins.actions.Clear();
            foreach (JsonData item in jd["ActionType"])
            {
                PPTAction action = new PPTAction();
                int id = 0;
                int.TryParse(item["id"].ToString(), out id);
                action.id = id;


                int type = 0;
                int.TryParse(item["type"].ToString(), out type);
                action.type = (PPTActionType)type;

                action.actionparam = item["actionparam"].ToString();

                action.desc = item["desc"].ToString();

                PPTStepActionData.Ins.actions.Add(action);
            }
        }
    }
}
