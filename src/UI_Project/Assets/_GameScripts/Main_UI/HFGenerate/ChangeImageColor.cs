using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class ChangeImageColor : HFGenerateBase
    {

        public override void Start()
        {
            if (BaseMono.TryGetComponent<Image>(out Image i))
            {
                i.color = mStaticData.DefaultImageColor;
            }
            return;
        }

    }
}
