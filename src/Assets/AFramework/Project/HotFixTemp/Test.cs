/*
 * Exercises the SDK helpers. Start subscribes to "testmessagekey" and logs every received message
 * as JSON, and OnDisable unsubscribes. Pressing V loads a local image into a RawImage on a new
 * GameObject and starts a ten-second timer with a completion callback and a float callback, both
 * of which log.
 */
using UnityEngine;
using UnityEngine.UI;
using SolviTia;

namespace HotFix_Project
{
    class Test : HFGenerateBase
    {
        public override void Init()
        {
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
            SDKMessage.AddListener("testmessagekey", message);
        }

        public void message(com.ootii.Messages.IMessage rMessage)
        {
            Debug.Log("接收消息"+LitJson.JsonMapper.ToJson(rMessage));
        }

        public override void Update()
        {
            if (Input.GetKeyDown(KeyCode.V))
            {
                SDKWebRequest.GetImg(@"C:\Users\Administrator\Pictures\exhibition.png", (SDKWebResponse RES) =>
                {
                    new GameObject("IMAGE").AddComponent<RawImage>().texture = RES.img;
                });
                SDKWebRequest.TimeDelayUnit(10, () => { Debug.Log("倒计时结束"); }, (float TIME) => { Debug.Log("倒计时结束" + TIME); });

                Debug.Log("测试发送消息");
            }
        }

        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
            SDKMessage.RemoveListener("testmessagekey", message);
        }

        public override void OnDestroy()
        {
        }
    }
}
