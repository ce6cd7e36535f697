// Stand-in for the app's scene side: the scene asset manager (downloads a listed scene into the cache and records
// it in LocalCacheDB; records the loads and downloads it is asked for), the drawing and scene-loader settings,
// the scene data classes, the page grid and scene buttons of the scene list, and FrameWork's five-parameter message.
using System;
using System.Collections;
using System.Collections.Generic;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.UI;

public partial class mStaticThings
{
    public WsSceneInfo nowRoomLinkScene = new WsSceneInfo();
}

public partial class GameManager
{
    public SceneAssetManager sceneAssetManager = new SceneAssetManager();
    public SelfDrawLineController SelfDrawLineController = new SelfDrawLineController();
    public SceneLoader sceneLoader = new SceneLoader();
}

public partial class GUIManager
{
    MonoBehaviour runner;
    public Coroutine StartCoroutine(IEnumerator routine) =>
        (runner ? runner : runner = new GameObject("GUIManager").AddComponent<MonoBehaviour>()).StartCoroutine(routine);
}

public partial class SceneAssetManager
{
    public string loadingSceneID = "";
    public readonly List<(string server, string id, bool isnowserver, bool update)> requested = new List<(string, string, bool, bool)>();
    public (WsRemoteScene scene, bool forceload, WsMediaFile kod, string crypt, int ckind) loaded;
    public WebRequest downloading;

    public string GetCurrentLoadingSceneID() => loadingSceneID;
    public void DownloadFromUrlIDScene(string server, string id, bool isnowserver, bool update) => requested.Add((server, id, isnowserver, update));
    public void DownloadFromUrlIDSceneInfo(URLIDSceneInfo info) => DownloadFromUrlIDScene(info.server, info.id, info.isnowserver, info.update);
    public void LoadLoacalScene(WsRemoteScene scene, bool forceload, WsMediaFile kod, string crypt, int ckind, bool fromCache = false) =>
        loaded = (scene, forceload, kod, crypt, ckind);

    /// <summary>Downloads a listed scene into the cache and records it, so the list shows it as downloaded.</summary>
    public void DownloadOrRefreshScene(WsRemoteScene rs) =>
        downloading = LocalFileCache.GetLocalPath(rs.path, rs.id + ".scene", rs.id + "_" + rs.version, res =>
        {
            downloading = null;
            if (res.Error != null) return;
            LocalCacheDB.Insert(new WsRemoteScene { id = rs.id, name = rs.name, path = rs.path, version = rs.version, intro = rs.intro, icon = rs.icon, bundle = rs.bundle, localpath = res.localpath });
        }, null, forcedownload: true);
    public void StopDownloadScene() => downloading?.Cancel();
}

public partial class SelfDrawLineController
{
    public int clears;
    public void AdminSetClearDrawings() => clears++;
}

public partial class SceneLoader { public bool isLinkedSceneCheckFirst; }

public partial class VRPublishSettingController
{
    public NetworkState PublishNetworkState = NetworkState.online;
}

public static partial class VRUtils
{
    public static bool IsSceneBundle(string ext) => string.Equals(ext, "scene", StringComparison.OrdinalIgnoreCase);
    public static bool IsXSceneBundle(string ext) => string.Equals(ext, "xscene", StringComparison.OrdinalIgnoreCase);
    /// <summary>A cloud-drive scene: a platform letter (a, w, i, m, b) first and a scene-bundle extension.</summary>
    public static bool IsKodScene(string name)
    {
        var ext = System.IO.Path.GetExtension(name ?? "").TrimStart('.');
        return name.Length > 1 && "awimb".IndexOf(name[0]) >= 0 && (IsSceneBundle(ext) || IsXSceneBundle(ext));
    }
}

public partial class WsRemoteScene { public string id, name, path, version, intro, icon, bundle, localpath; }

public partial class WsSceneInfo
{
    public string id = "", scene = "", version, name = "", icon, cryptAPI;
    public bool isremote, isupdate, iskod;
    public int ckind;
    public WsMediaFile kod;
}

public partial class URLIDSceneInfo { public string server, id; public bool isnowserver, update; }

public partial class PageGrid : MonoBehaviour { public int maxPageIndex; public Action<int> action; }
public partial class UIPage : MonoBehaviour { public Action<int> action; }
public partial class UnderMenuPanel : MonoBehaviour { }

/// <summary>A pre-made scene button of the scene list: its parts are children made on first use.</summary>
public partial class VRRemoteSceneButtonMark : MonoBehaviour
{
    public WsRemoteScene rscene;
    public bool inited;
    T Part<T>(string name) => transform.Find(name).GetComponent<T>();
    public Button BT_Download => Part<Button>("BT_Download");
    public Button BT_Update => Part<Button>("BT_Update");
    public Button BT_In => Part<Button>("BT_In");
    public Button BT_UpdateAll => Part<Button>("BT_UpdateAll");
    public Text SceneName => Part<Text>("SceneName");
    public Scrollbar Process_Scroll => Part<Scrollbar>("Process_Scroll");
    public void Init() => inited = true;
}

namespace FrameWork
{
    public partial class FiveParamMsg
    {
        public object data1, data2, data3, data4, data5;
        public static void AutoAllocate(int msgId, object data1, object data2, object data3, object data4, object data5) =>
            MsgCenter.Send(msgId, new FiveParamMsg { data1 = data1, data2 = data2, data3 = data3, data4 = data4, data5 = data5 });
    }
}
