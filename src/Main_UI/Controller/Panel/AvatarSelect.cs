using System.Collections.Generic;
using LitJson;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    /// <summary>The avatar choice of "my info": the avatars the user may choose in a group, one row each (ExtralDatas[0] the list,
    /// [1] the row: a Button with a "Name" Text and a "Selected" mark); the choice is saved as ChooseAvatarID&lt;user&gt;.</summary>
    public class AvatarSelect : HFGenerateBase
    {
        public string groupId;
        public string selectedAid;
        JsonData avatars;
        Transform list;
        GameObject rowTemplate;
        readonly List<GameObject> rows = new List<GameObject>();

        string Key => "ChooseAvatarID" + mStaticThings.I.mAvatarID;

        public override void Init()
        {
            list = BaseMono.ExtralDatas[0].Target;
            rowTemplate = BaseMono.ExtralDatas[1].Target.gameObject;
        }

        /// <summary>Shown: lists the avatars of the user's current group.</summary>
        public override void OnEnable()
        {
            if (mStaticData.groupData != null) InitConfig(mStaticData.groupData[mStaticData.groupIndex]["vr_group_id"].CheckJsonData());
        }

        /// <summary>Lists the group's avatars for the user's sex, the saved choice marked.</summary>
        public void InitConfig(string groupId)
        {
            this.groupId = groupId;
            selectedAid = PlayerPrefs.GetString(Key, mStaticThings.I.aid);
            WebRequest.GetTxt(mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getavatars"
                + "?userid=" + mStaticThings.I.mAvatarID + "&sex=" + mStaticThings.I.msex.ToString() + "&appname=" + VRSetVersionController.nowAppname + "&groupid=" + groupId + "&device=" + mStaticThings.I.nowdevicename + mStaticThings.urltokenfix, null, (WebResponse msg) =>
            {
                if (!string.IsNullOrEmpty(msg.Error) || JsonMapper.ToObject(msg.txt)["info"].CheckJsonData() != "ok")
                {
                    return;
                }
                avatars = JsonMapper.ToObject(msg.txt)["data"];
                foreach (var row in rows) Object.Destroy(row);
                rows.Clear();
                for (int i = 0; i < avatars.Count; i++)
                {
                    string aid = avatars[i]["vr_avatars_id"].ToString();
                    var row = Object.Instantiate(rowTemplate, list);
                    row.name = aid;
                    row.transform.Find("Name").GetComponent<Text>().text = avatars[i]["vr_avatars_name"].CheckJsonData();
                    row.GetComponent<Button>().onClick.AddListener(() => Select(aid));
                    row.SetActive(true);
                    rows.Add(row);
                }
                Select(selectedAid);
            });
        }

        public void Select(string aid)
        {
            selectedAid = aid;
            foreach (var row in rows) row.transform.Find("Selected").gameObject.SetActive(row.name == aid);
        }

        /// <summary>Saves a changed choice with its gender and makes it the user's avatar; true when something changed.</summary>
        public bool Save()
        {
            if (avatars == null || selectedAid == PlayerPrefs.GetString(Key, mStaticThings.I.aid)) return false;
            for (int i = 0; i < avatars.Count; i++)
            {
                if (avatars[i]["vr_avatars_id"].ToString() == selectedAid)
                {
                    PlayerPrefs.SetString("ChooseGlbGender", avatars[i]["vr_avatars_gender"].ToString());
                    PlayerPrefs.SetString(Key, selectedAid);
                    mStaticThings.I.aid = selectedAid;
                    return true;
                }
            }
            return false;
        }
    }
}
