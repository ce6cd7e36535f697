/*
 * Applies the shared default colors from mStaticData to target lists set up in ExtralDatas: entry
 * 0 lists Image targets, entry 1 Text targets and entry 2 Button targets. Init caches the three
 * arrays, so ExtralDatas needs at least three entries before Start runs. Start recolors each
 * target that has the matching component and leaves the rest unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class ChangeUIDefaultColor : HFGenerateBase
    {

        ExtralData[] ImageColor;
        ExtralData[] TextColor;
        ExtralData[] ButtonColor;
        public override void Init()
        {
            ImageColor = BaseMono.ExtralDatas[0].Info;
            TextColor = BaseMono.ExtralDatas[1].Info;
            ButtonColor = BaseMono.ExtralDatas[2].Info;
        }
        public override void Start()
        {
            for (int i = 0; i < ImageColor.Length; i++)
            {
                if (ImageColor[i].Target.TryGetComponent<Image>(out Image image))
                {
                    image.color = mStaticData.DefaultImageColor;
                }
            }
            for (int i = 0; i < TextColor.Length; i++)
            {
                if (TextColor[i].Target.TryGetComponent<Text>(out Text text))
                {
                    text.color = mStaticData.DefaultTextColor;
                }
            }
            for (int i = 0; i < ButtonColor.Length; i++)
            {
                if (ButtonColor[i].Target.TryGetComponent<Button>(out Button button))
                {
                    button.colors = mStaticData.DefaultButtonColorBlock;
                }
            }
            return;
        }

    }
}
