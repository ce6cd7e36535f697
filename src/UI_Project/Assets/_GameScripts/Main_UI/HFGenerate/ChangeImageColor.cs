/*
 * On start, sets this object's Image to the shared default image color, if an Image exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class ChangeImageColor : HFGenerateBase
    {

        public override void Start()
        {
            if (BaseMono.TryGetComponent<Image>(out Image image))
            {
                image.color = mStaticData.DefaultImageColor;
            }
            return;
        }

    }
}
