// Stand-in for more of uGUI and the engine, as the account and settings panels use them: ScrollRect and
// Scrollbar that hold their values, Dropdown options and templates, a Selectable's target graphic (the scene's
// background Image, made blank on first use), and Application.Quit (kept as a flag;
// every behaviour gets OnApplicationQuit, nothing quits).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool quitRequested;
        static Application() { Engine.AddResetHook(() => quitRequested = false); }
        public static void Quit() { quitRequested = true; Engine.Broadcast("OnApplicationQuit", true); }
    }
}

namespace UnityEngine.UI
{
    public partial class Selectable
    {
        Graphic target;
        public Graphic targetGraphic
        {
            get
            {
                if (target is null) { var bg = new GameObject("Background"); bg.transform.SetParent(transform, false); target = bg.AddComponent<Image>(); }
                return target;
            }
            set => target = value;
        }
    }

    public partial class Scrollbar : Selectable
    {
        public float value { get; set; }
    }

    public partial class ScrollRect : UIBehaviour
    {
        RectTransform contentValue;
        Scrollbar hBar, vBar;
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public RectTransform content { get => contentValue ??= Child("Content").transform as RectTransform; set => contentValue = value; }
        public Scrollbar horizontalScrollbar { get => hBar ??= Child("Scrollbar Horizontal").AddComponent<Scrollbar>(); set => hBar = value; }
        public Scrollbar verticalScrollbar { get => vBar ??= Child("Scrollbar Vertical").AddComponent<Scrollbar>(); set => vBar = value; }
        GameObject Child(string name) { var go = new GameObject(name); go.transform.SetParent(transform, false); return go; }
    }

    public partial class Dropdown
    {
        public partial class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public RectTransform template { get; set; }
        public Text itemText { get; set; }
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> names) { foreach (var n in names) options.Add(new OptionData(n)); }
    }
}
