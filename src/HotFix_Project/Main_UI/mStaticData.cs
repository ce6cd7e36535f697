using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Data the hot-fix panels share: the user's groups, the saved nickname and the theme colours.</summary>
public static partial class mStaticData
{
    public static JsonData groupData;
    /// <summary>The avatars the user may choose (…/getavatars) and the open space's details (GetSpaceDetailInfo).</summary>
    public static JsonData AvatarInfo, SpaceDetailInfo;
    public static string SavedNickName;
    public static int groupIndex;

    public static Color DefaultTextColor = new Color(0.16f, 0.45f, 0.9f);
    public static Color DefaultImageColor = new Color(0.16f, 0.45f, 0.9f);
    public static ColorBlock DefaultButtonColorBlock = new ColorBlock
    {
        normalColor = Color.white,
        highlightedColor = new Color(0.16f, 0.45f, 0.9f),
        pressedColor = new Color(0.1f, 0.35f, 0.75f),
        selectedColor = new Color(0.16f, 0.45f, 0.9f),
        disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
        colorMultiplier = 1,
        fadeDuration = 0.1f,
    };
}
