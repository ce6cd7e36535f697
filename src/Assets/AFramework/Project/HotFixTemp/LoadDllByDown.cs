/*
 * Downloads an asset bundle, then a hot-fix assembly and its symbol file, hands them to
 * MultiDllManager, and after a pause loads a scene additively. The whole chain lives in LoadAB,
 * which waits for each LoadDll coroutine in turn, so dllbytes and pdbbytes are filled before the
 * assembly is loaded. None of the lifecycle overrides starts LoadAB.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace HotFix_Project
{
    class LoadDllByDown : HFGenerateBase
    {
        private string assetBundlePath = "E:\\DINGDING\\Enterprise showroomV2.0_场景制作_02";
        private string dllPath = "https://share.example/drive/index.php?user/publicLink&fid=<DLL_LINK_ID>&file_name=/Dll_Projectdll.bytes";
        private string pdbPath = "https://share.example/drive/index.php?user/publicLink&fid=<PDB_LINK_ID>&file_name=/Dll_Projectpdb.bytes";
        private byte[] dllbytes;
        private byte[] pdbbytes;
        private AssetBundle asset;
        private AsyncOperation async;

        public override void Init()
        {
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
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

        /// <summary>
        /// An empty path or a failed request only logs, and the chain stops there.
        /// </summary>
        IEnumerator LoadAB(string path, float delaytime = 0)
        {
            yield return new WaitForSeconds(delaytime);
            if (string.IsNullOrEmpty(path))
            {
                Debug.Log("path is null!");
            }
            else
            {
                UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(path);
                yield return request.SendWebRequest();

                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.Log("error:" + request.error);
                }
                else
                {
                    // The downloaded bundle is kept in asset, which is what makes its scenes
                    // loadable by name later.
                    asset = (request.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
                    Debug.Log("加载成功！！！远程AB场景包");
                    // Yielding on StartCoroutine makes LoadAB wait, so the DLL is fetched before
                    // the PDB and both callbacks have run before the check below.
                    yield return BaseMono.StartCoroutine(LoadDll(dllPath, (bytes) => { dllbytes = bytes; }));
                    yield return BaseMono.StartCoroutine(LoadDll(pdbPath, (bytes) => { pdbbytes = bytes; }));
                    // A missing DLL ends the chain, but a missing PDB does not, and pdbbytes may
                    // then be passed as null.
                    if (dllbytes == null)
                    {
                        yield break;
                    }
                    MultiDllManager.Instance.LoadOnlineDllAssembly(new MultiDllInstanceData("test", dllbytes, pdbbytes), MultiDllManager.MultiDllLoadType.Share, true);
                    // The scene load is started without waiting for it, and it applies its own
                    // 10-second delay.
                    BaseMono.StartCoroutine(LoadScene("Enterprise showroomV2.0_场景制作_02"));
                }
            }
        }

        IEnumerator LoadScene(string name)
        {
            yield return new WaitForSeconds(10);
            // Additive mode keeps the current scenes, and yielding on the AsyncOperation waits
            // until loading finishes.
            async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            yield return async;
        }

        /// <summary>
        /// The action runs only on success, so after a failure the target field keeps its earlier
        /// value, which is null on the first run.
        /// </summary>
        IEnumerator LoadDll(string path, UnityAction<byte[]> action, float timer = 0)
        {
            yield return new WaitForSeconds(timer);
            if (string.IsNullOrEmpty(path))
            {
                Debug.Log("path is null!");
            }
            else
            {
                UnityWebRequest request = UnityWebRequest.Get(path);
                yield return request.SendWebRequest();
                Debug.Log("热更脚本加载结束");
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.Log("error:" + request.error);
                }
                else
                {
                    Debug.Log(request.downloadHandler.data.Length);
                    action(request.downloadHandler.data);
                }
            }
        }
    }

}
