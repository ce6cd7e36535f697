/*
 * Logs each lifecycle call, which shows the order in which the host invokes Init, Awake, Start,
 * OnEnable and OnDisable. HandleMsg ignores every message, and none of the private helpers is
 * called from this class.
 */
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;


namespace HotFix_Project
{
    public class HoffixTestMono : HFGenerateBaseMsg
    {
        public override void Init()
        {
            Debug.Log("HoffixTestMono Init!");
        }

        public override void Awake()
        {

            Debug.Log("HoffixTestMono Awake!");
        }

        public override void Start()
        {
            Debug.Log("HoffixTestMono Start!");
        }

        public override void OnEnable()
        {
            Debug.Log("HoffixTestMono OnEnable!");
        }

        public override void OnDisable()
        {
            Debug.Log("HoffixTestMono OnDisable!");
        }

        public override void Update()
        {
        }

        public override void HandleMsg(int msgId, object data)
        {
        }

        private void TestFunc()
        {
            // This expects at least one extra-data entry and hides its object.
            BaseMono.ExtralDatas[0].Target.gameObject.SetActive(false);
        }

        private void Test2Func(int data)
        {

        }





        private void test1()
        {
            // Reads the InputField text from the third entry and discards it.
            _ = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>().text;
        }

    }
}
