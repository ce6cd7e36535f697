// Stand-in for the app's file cache (MELTAVIA.Caches): LocalFileCache downloads a URL into a cache folder and
// answers whether a sign is cached; LocalCacheDB keeps the cached scenes and files as rows. A download is a
// MELTAVIA.Net.WebRequest that can be cancelled (its callback then hears the error "cancel").
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTAVIA.Net
{
    public partial class WebResponse { public string localpath; }

    public partial class WebRequest
    {
        internal Action cancel;
        public void Cancel() => cancel?.Invoke();
    }
}

namespace MELTAVIA.Caches
{
    public static partial class LocalFileCache
    {
        public static string CacheFolder = Path.Combine(Path.GetTempPath(), "HotFixCache" + Environment.ProcessId);
        static MonoBehaviour runner;
        static LocalFileCache() { Engine.AddResetHook(() => { if (Directory.Exists(CacheFolder)) Directory.Delete(CacheFolder, true); }); }

        /// <summary>Downloads a URL into the cache folder; recordMD5 records the file under its sign.</summary>
        public static WebRequest GetLocalPath(string url, string filename, string sign, Action<WebResponse> callback, Action<WebResponse> progress = null,
            bool forcedownload = false, bool recordMD5 = false, bool drop = false, bool keepname = false)
        {
            var local = Path.Combine(CacheFolder, VRUtils.GetMD5(sign) + Path.GetExtension(filename));
            var handle = new WebRequest();
            if (!forcedownload && File.Exists(local)) { callback(new WebResponse { localpath = local }); return handle; }
            if (!runner) runner = new GameObject("LocalFileCache").AddComponent<MonoBehaviour>();
            bool done = false;
            Action<WebResponse> once = r => { if (!done) { done = true; callback(r); } };
            var routine = runner.StartCoroutine(Download(url, local, sign, recordMD5, once, progress));
            handle.cancel = () => { if (!done) runner.StopCoroutine(routine); once(new WebResponse { Error = "cancel" }); };
            return handle;
        }

        static IEnumerator Download(string url, string local, string sign, bool record, Action<WebResponse> callback, Action<WebResponse> progress)
        {
            var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            var res = new WebResponse { Error = request.error };
            if (res.Error == null)
            {
                Directory.CreateDirectory(CacheFolder);
                File.WriteAllBytes(local, request.downloadHandler.data);
                res.localpath = local;
                if (record) LocalCacheDB.Insert(new LocalCacheFile { sign = sign, path = local });
                progress?.Invoke(res);
            }
            callback(res);
        }

        public static void CheckLocalPath(string sign, Action<bool> callback) =>
            callback(LocalCacheDB.GetTable<LocalCacheFile>().Any(f => f.sign == sign && File.Exists(f.path) && new FileInfo(f.path).Length > 0));
    }

    public static partial class LocalCacheDB
    {
        static readonly List<object> rows = new List<object>();
        static LocalCacheDB() { Engine.AddResetHook(rows.Clear); }
        public static WsRemoteScene GetRemoteScene(string id) => rows.OfType<WsRemoteScene>().FirstOrDefault(r => r.id == id);
        public static List<T> GetTable<T>() => rows.OfType<T>().ToList();
        /// <summary>Adds a row; a scene or file row replaces the one with its id or sign.</summary>
        public static void Insert(object row)
        {
            rows.RemoveAll(r => r is WsRemoteScene s && row is WsRemoteScene n && s.id == n.id || r is LocalCacheFile f && row is LocalCacheFile m && f.sign == m.sign);
            rows.Add(row);
        }
        public static void Delete(object row) => rows.Remove(row);
    }
}
