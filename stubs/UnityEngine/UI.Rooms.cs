// Stand-in for UnityEngine.UI.ToggleGroup: the toggles under the group's object are its members.
namespace UnityEngine.UI
{
    public partial class ToggleGroup : Component
    {
        public void SetAllTogglesOff()
        {
            foreach (var t in GetComponentsInChildren<Toggle>(true)) t.isOn = false;
        }
    }
}
