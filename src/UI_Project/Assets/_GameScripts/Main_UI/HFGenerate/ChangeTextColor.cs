using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class ChangeTextColor : HFGenerateBase
    {

        public override void Start()
        {
            if (BaseMono.TryGetComponent<Text>(out Text t))
            {
                t.color = mStaticData.DefaultTextColor;
            }
            return;
        }

    }
}
