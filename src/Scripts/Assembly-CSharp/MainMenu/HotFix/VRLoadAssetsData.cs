using System.Collections.Generic;
using LitJson;
using com.ootii.Messages;

/// <summary>State of the scene list: its pages, the scenes shown, what is loading, and the cached files by sign.</summary>
public class VRLoadAssetsData
{
    public static Dictionary<string, string> CachedFileDic = new Dictionary<string, string>();
    public List<List<JsonData>> ScenePages = new List<List<JsonData>>();
    public List<WsRemoteScene> nowRemoteScenes = new List<WsRemoteScene>();
    public float pagecountnum = 8;
    public string isloadingscene = "", downloadingname = "";
    public bool LoadFromeSDK;

    /// <summary>A file the scene list downloaded (AddNewCacheFile) goes in the index under its sign.</summary>
    public VRLoadAssetsData() => MessageDispatcher.AddListener(VrDispMessageType.AddNewCacheFile.ToString(), m =>
    {
        LocalCacheFile file = m.Data as LocalCacheFile;
        CachedFileDic[file.sign] = file.path;
    });
}
