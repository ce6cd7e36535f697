// Stand-in for the app's file cache messages: on DownloadCacheFile or KODFILECACHE it caches the file (real HTTP,
// or a local path) through LocalFileCache under its sign and answers GetCacheFile with the local path (empty on failure);
// a loading scene asked for with UI_Loadingmask_RequestCache is answered with UI_Loadingmask_CacheScene;
// on KODFILECHECKSIGN_TOUPDATE it answers CheckFileCache (Sender = the sign, Data = whether it is cached).
using System.IO;
using System.Linq;
using com.ootii.Messages;
using MELTAVIA.Caches;
using UnityEngine;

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
    static bool started;
    internal static void Start()
    {
        if (started) return;
        started = true;
        Listen(); // first, so that the dispatcher's own reset hook runs before this one's
        Engine.AddResetHook(Listen);
    }

    static void Listen()
    {
        MessageDispatcher.AddListener(VrDispMessageType.DownloadCacheFile.ToString(), Download);
        MessageDispatcher.AddListener(VrDispMessageType.KODFILECACHE.ToString(), Download);
        MessageDispatcher.AddListener(VrDispMessageType.UI_Loadingmask_RequestCache.ToString(), m => { if (m.Data is LocalCacheFile f) Fetch(f, VrDispMessageType.UI_Loadingmask_CacheScene); });
        MessageDispatcher.AddListener(VrDispMessageType.KODFILECHECKSIGN_TOUPDATE.ToString(), m =>
        {
            var sign = m.Data as string ?? (m.Data as LocalCacheFile)?.sign;
            MessageDispatcher.SendMessage(sign, VrDispMessageType.CheckFileCache.ToString(), PathOf(sign) != null, 0f);
        });
    }

    /// <summary>The cached file of a sign, or null.</summary>
    public static string PathOf(string sign) =>
        LocalCacheDB.GetTable<LocalCacheFile>().FirstOrDefault(f => f.sign == sign && File.Exists(f.path))?.path;

    static void Download(IMessage m)
    {
        if (m.Data is LocalCacheFile file) Fetch(file);
    }

    /// <summary>Caches the file through the app's LocalFileCache, recorded under its sign, and answers with its local path.</summary>
    static void Fetch(LocalCacheFile file, VrDispMessageType reply = VrDispMessageType.GetCacheFile) =>
        LocalFileCache.GetLocalPath(file.path.Contains("://") ? file.path : "file://" + file.path, "", file.sign, res =>
        {
            var answer = new LocalCacheFile { path = res.localpath ?? "", sign = file.sign, isURLSign = file.isURLSign, hasPrefix = file.hasPrefix, isKOD = file.isKOD };
            MessageDispatcher.SendMessage(nameof(FileCache), reply.ToString(), answer, 0f);
        }, recordMD5: true);
}
