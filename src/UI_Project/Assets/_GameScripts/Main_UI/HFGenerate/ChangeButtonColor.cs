/*
 * On start, gives this object's Button the shared default color block from mStaticData, if a
 * Button exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    class ChangeButtonColor : HFGenerateBase
    {

        public override void Start()
        {
            if (BaseMono.TryGetComponent<Button>(out Button button))
            {
                button.colors = mStaticData.DefaultButtonColorBlock;
            }
            return;
        }

    }
}
