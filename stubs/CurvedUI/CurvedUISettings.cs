// Stand-in for CurvedUI's canvas settings: the start-up code turns the big screen's interaction off on phones.
namespace CurvedUI
{
    public partial class CurvedUISettings : UnityEngine.Component
    {
        public bool Interactable = true, BlocksRaycasts = true;
    }
}
