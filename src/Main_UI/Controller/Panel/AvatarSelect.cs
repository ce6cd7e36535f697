using UnityEngine;

namespace Main_UI
{
    /// <summary>The avatar choice of "my info": the avatar chosen for a group, saved as ChooseAvatarID&lt;user&gt;.</summary>
    public class AvatarSelect : HFGenerateBase
    {
        public string groupId;
        public string selectedAid;

        string Key => "ChooseAvatarID" + mStaticThings.I.mAvatarID;

        public void InitConfig(string groupId)
        {
            this.groupId = groupId;
            selectedAid = PlayerPrefs.GetString(Key, mStaticThings.I.aid);
        }

        public void Select(string aid) => selectedAid = aid;

        /// <summary>Saves a changed choice; true when something changed.</summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(selectedAid) || selectedAid == PlayerPrefs.GetString(Key, mStaticThings.I.aid)) return false;
            PlayerPrefs.SetString(Key, selectedAid);
            mStaticThings.I.aid = selectedAid;
            return true;
        }
    }
}
