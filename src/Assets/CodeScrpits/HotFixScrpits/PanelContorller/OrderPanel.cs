/*
 * Makes submitting the order input field act like clicking the order button. Init takes both
 * controls from extra-data entries 0 and 1, and Start, which depends on Init having run, forwards
 * each submit.
 */
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;


namespace HotFix_Project
{
    class OrderPanel : HFGenerateBase
    {
        InputField OrderInputField;
        Button OrderButton;

        public override void Init()
        {
            OrderInputField = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            OrderButton = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
        }


        public override void Awake()
        {
        }

        public override void Start()
        {
            OrderInputField.onSubmit.AddListener((S) =>
            {
                // Runs the button's own click listeners, and the submitted text is not used here.
                OrderButton.onClick.Invoke();
            });
        }

        public override void Update()
        {
        }

        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
        }

        public override void OnDestroy()
        {
        }
    }
}
