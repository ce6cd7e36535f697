/*
 * On start, sets this object's Text to the shared default text color, if a Text exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class ChangeTextColor : HFGenerateBase
    {

        public override void Start()
        {
            if (BaseMono.TryGetComponent<Text>(out Text text))
            {
                text.color = mStaticData.DefaultTextColor;
            }
            return;
        }

    }
}
