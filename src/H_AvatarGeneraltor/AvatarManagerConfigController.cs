/*
 * Pushes download, model-loading and refresh-timer settings to AvatarManager when Start runs.
 * DealAvatarConfig begins from built-in defaults and overrides the load interval and avatar limits
 * by the current scene prefix. For one prefix it also scales the local avatar cap by system
 * memory. DealConfig makes the same three AvatarManager calls from a JSON document keyed by scene
 * prefix, using GetJsonIntValue and GetJsonFloatValue to read numbers. GetAvatarManagerConfig
 * downloads text and hands it to a callback.
 */
using FrameWork;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

namespace HotFix_Project
{
    public class AvatarManagerConfigController:HFGenerateBase
    {
        string configurl = "https://config.example/index.php?user/publicLink&fid=<FILE_ID>&file_name=/avatarconfig.json";

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            DealAvatarConfig();
        }

        public void DealAvatarConfig()
        {
            //新增形象管理器参数
            //下载控制器参数
            int IsOpenDefalutAvatar = 1;//是否关闭默认形象
            int retryconut = 3; //重试次数
            int timeout = 25;//单个形象加载超时时间
            string maledefaltaid = "1d3f1a8f-168a-4a64-b48a-36436db9ade4"; //男孩
            string femaldefaltaid = "2511129e-3f50-4fb1-9797-e1493b1a01f9";//女孩
            //加载控制参数
            float interval = 1f;//加载间隔
            int maxshow = 150;//加载最大可视形象数
            int maxpersonalcount = 50; //最大本地形象数量
            int modelloadansys = 1;
            int avataranamitin = 1;
            //检测刷新添加控制参数
            int avatarframe = 10;
            int framechekavatarcount = 60;
            //根据入口场景描述设置 参数
            switch (mStaticThings.I.now_ScenePrefix)
            {
                case "a"://培训室
                    interval = 0.6f;
                    maxshow = 100;
                    maxpersonalcount = 50;
                    break;
                case "i"://港机仿真机
                    interval = 0.6f;
                    maxshow = 50;
                    maxpersonalcount = 25;
                    // Example: the cap of 25 becomes 16 on a machine with 4 GB of memory.
                    maxpersonalcount = GetMaxAvatarCountAccMemory(maxpersonalcount);
                    Debug.Log("DealAvatarConfig maxpersoncount = " + maxpersonalcount);
                    break;
                case "w"://成规港口模型
                    interval = 0.2f;
                    maxshow = 200;
                    maxpersonalcount = 200;
                    break;
                case "m": //化工程
                    interval = 0.2f;
                    maxshow = 100;
                    maxpersonalcount = 100;
                    break;
            }
            //应用配置到管理器
            AvatarManager.Instance.SetDownloadDefaultConfig(IsOpenDefalutAvatar > 0, retryconut, timeout, maledefaltaid, femaldefaltaid);
            AvatarManager.Instance.SetModelLoaderDefaultConfig(interval, maxshow, maxpersonalcount, modelloadansys>0,avataranamitin>0);
            AvatarManager.Instance.SetAvatarManagerTimer(avatarframe, framechekavatarcount);

        }

        /// <summary>
        /// systemMemorySize is in megabytes, so it is divided by 1024 to get gigabytes, clamped to
        /// the range 2 to 6, and used to scale the count linearly. Examples with a count of 25: 16
        /// GB gives 25; 4 GB gives 25/6*4 = 16.67, truncated to 16; 1 GB is raised to 2 and gives
        /// 8.
        /// </summary>
        public static int GetMaxAvatarCountAccMemory(int defaultcount)
        {
            float sysmemorycount = SystemInfo.systemMemorySize * 1.0f/1024; 
            Debug.Log(string.Format("获取系统内存大小 {0} G",sysmemorycount));
            sysmemorycount = Math.Min(sysmemorycount, 6);
            sysmemorycount = Math.Max(sysmemorycount, 2);
            return (int)(defaultcount / 6f * sysmemorycount);         
        }

        private void DealConfig(string value)
        {
            Debug.Log("DealConfig value = " + value);

            JsonData jsondata = JsonMapper.ToObject(value);
            //获取根据场景名称区分的索引
            JsonData scnedata = jsondata[mStaticThings.I.now_ScenePrefix];

            JsonData avatardownload = scnedata["Download"];
            //下载控制器参数  opendefalutavatar extend
            int IsOpenDefalutAvatar = GetJsonIntValue(avatardownload, "loadansys");
            int retryconut = GetJsonIntValue(avatardownload,"retrycount");
            int timeout = GetJsonIntValue(avatardownload,"downloadtimeout");
            string maledefaltaid = avatardownload["maledefaultaid"].ToString();
            string femaldefaltaid = avatardownload["femaledefaultaid"].ToString();

            JsonData avatarload = scnedata["AvatarLoad"];
            //加载控制参数
            float interval = GetJsonFloatValue(avatarload,"interval");
            int maxshow = GetJsonIntValue(avatarload,"maxshowavatarcount");
            int maxpersonalcount = GetJsonIntValue(avatarload, "maxpersionalcount");
            int modelloadansys = GetJsonIntValue(avatarload, "modelloadansys");
            int avataranamitin = GetJsonIntValue(avatarload, "loadanimaton");

            JsonData upframe = scnedata["UpdateFrame"];
            //检测刷新添加控制参数
            int avatarframe = GetJsonIntValue(upframe, "initavatarframe");
            int framechekavatarcount = GetJsonIntValue(upframe, "checkavatarcountframe");

            //应用配置到管理器
            AvatarManager.Instance.SetDownloadDefaultConfig(IsOpenDefalutAvatar > 0, retryconut, timeout, maledefaltaid, femaldefaltaid);
            AvatarManager.Instance.SetModelLoaderDefaultConfig(interval, maxshow, maxpersonalcount, modelloadansys>0,avataranamitin>0);
            AvatarManager.Instance.SetAvatarManagerTimer(avatarframe, framechekavatarcount);
        }

        /// <summary>
        /// int.TryParse leaves 0 on failure, so a value that cannot be parsed becomes 0.
        /// </summary>
        private int GetJsonIntValue(JsonData jd ,string key)
        {
            string strvalue = jd[key].ToString();
            int result = 0;
            int.TryParse(strvalue, out result);
            return result;
        }

        /// <summary>
        /// On failure this returns 1 rather than 0, so an unparseable interval falls back to one
        /// second.
        /// </summary>
        private float GetJsonFloatValue(JsonData jd, string key)
        {
            string strvalue = jd[key].ToString();
            float result = 1f;
            if (!float.TryParse(strvalue, out result))
            {
                result = 1f;
            }
            return result;
        }

        public override void Update()
        {
            base.Update();
        }

        IEnumerator GetAvatarManagerConfig(Action<string> callback)
        {
            UnityWebRequest www = UnityWebRequest.Get(configurl);
            yield return www.SendWebRequest();
            // Success is judged by an empty error string. On failure the error is only logged and
            // the callback is not invoked.
            if (string.IsNullOrEmpty(www.error))
            {
                if(callback != null)
                {
                    callback.Invoke(www.downloadHandler.text);
                }
            }
            else
            {
                Debug.LogError("DownLoad file Error " + configurl);
            }
        }
    }
}
