// Stand-in for the app's file cache: on DownloadCacheFile or KODFILECACHE it downloads the file (real HTTP, or a
// local path) into a cache folder under its sign and answers GetCacheFile with the local path (empty on failure);
// a loading scene asked for with UI_Loadingmask_RequestCache is answered with UI_Loadingmask_CacheScene;
// on KODFILECHECKSIGN_TOUPDATE it answers CheckFileCache (Sender = the sign, Data = whether it is cached).
using System.Collections;
using System.IO;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.Networking;

public partial class LocalCacheFile
{
    public string path;
    public bool isURLSign;
    public string sign;
    public bool hasPrefix;
    public bool isKOD;
}

public static partial class FileCache
{
    class Runner : MonoBehaviour { }
    static Runner runner;
    static Runner Host => runner ? runner : runner = new GameObject("FileCache").AddComponent<Runner>();
    /// <summary>Where cached files are kept, one file a sign.</summary>
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "hotfix-cache-" + System.Environment.ProcessId);

    static bool started;
    internal static void Start()
    {
        if (started) return;
        started = true;
        Listen(); // first, so that the dispatcher's own reset hook runs before this one's
        Engine.AddResetHook(Listen);
        Engine.AddResetHook(() => { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); });
    }

    static void Listen()
    {
        MessageDispatcher.AddListener(VrDispMessageType.DownloadCacheFile.ToString(), Download);
        MessageDispatcher.AddListener(VrDispMessageType.KODFILECACHE.ToString(), Download);
        MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_RequestCache.ToString(), m => { if (m.Data is LocalCacheFile f) Host.StartCoroutine(Fetch(f, VrDispMessageType.UI_Loadingmask_CacheScene)); });
        MessageDispatcher.AddListener(VrDispMessageType.KODFILECHECKSIGN_TOUPDATE.ToString(), m =>
        {
            var sign = m.Data as string ?? (m.Data as LocalCacheFile)?.sign;
            MessageDispatcher.SendMessage(sign, VrDispMessageType.CheckFileCache.ToString(), PathOf(sign) != null, 0f);
        });
    }

    /// <summary>The cached file of a sign, or null.</summary>
    public static string PathOf(string sign)
    {
        var p = Path.Combine(Folder, sign ?? "");
        return sign != null && File.Exists(p) ? p : null;
    }

    static void Download(IMessage m)
    {
        if (m.Data is LocalCacheFile file) Host.StartCoroutine(Fetch(file));
    }

    static IEnumerator Fetch(LocalCacheFile file, VrDispMessageType reply = VrDispMessageType.GetCacheFile)
    {
        var local = PathOf(file.sign);
        if (local == null)
        {
            var request = UnityWebRequest.Get(file.path.Contains("://") ? file.path : "file://" + file.path);
            yield return request.SendWebRequest();
            if (request.error == null)
            {
                Directory.CreateDirectory(Folder);
                local = Path.Combine(Folder, file.sign);
                File.WriteAllBytes(local, request.downloadHandler.data);
            }
        }
        var answer = new LocalCacheFile { path = local ?? "", sign = file.sign, isURLSign = file.isURLSign, hasPrefix = file.hasPrefix, isKOD = file.isKOD };
        MessageDispatcher.SendMessage(FileCache.Host, reply.ToString(), answer, 0f);
    }
}
