// Stand-in for the UnityEngine.UI parts the space and room panels use: ToggleGroup (the toggles under the group's
// object are its members), an InputField's placeholder and a Dropdown's caption (Text children made on first
// use), layout groups that keep their spacing, RectTransform offsets; GUIUtility's clipboard; Instantiate under
// a parent; DestroyImmediate of an asset.
using System.Collections;

namespace UnityEngine.UI
{
    public partial class ToggleGroup : Component
    {
        public void SetAllTogglesOff()
        {
            foreach (var t in GetComponentsInChildren<Toggle>(true)) t.isOn = false;
        }
    }

    public partial class InputField
    {
        Graphic placeholderValue;
        public Graphic placeholder { get => placeholderValue ??= Child(this, "Placeholder"); set => placeholderValue = value; }
        internal static Text Child(Component c, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(c.transform, false);
            return go.AddComponent<Text>();
        }
    }

    public partial class Dropdown
    {
        Text caption;
        public Text captionText { get => caption ??= InputField.Child(this, "Label"); set => caption = value; }
    }

    public partial class HorizontalLayoutGroup : Component { public float spacing { get; set; } }
    public partial class GridLayoutGroup : Component
    {
        public Vector2 spacing { get; set; }
        public Vector2 cellSize { get; set; }
    }
}

namespace UnityEngine
{
    public partial class RectTransform
    {
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public static partial class GUIUtility
    {
        static GUIUtility() { Engine.AddResetHook(() => systemCopyBuffer = ""); }
        public static string systemCopyBuffer = "";
    }

    public partial class Object
    {
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
    }
}

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        public static string EscapeURL(string s) => System.Uri.EscapeDataString(s ?? "");
    }
}
