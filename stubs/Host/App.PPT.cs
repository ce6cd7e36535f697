// Stand-in for the app's parts the PPT player reads and calls: the room role and current scene in mStaticThings,
// the scene loader (keeps the scenes asked for), the room and media message types, the controller input events
// and the scene's HFExtralData holders.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class mStaticThings
{
    public string nowSceneLoadName = "";
    public WsSceneInfo mScene = new WsSceneInfo { id = "Lobby", scene = "Lobby", name = "Lobby" };
    /// <summary>Avatar ids of the room in their sort order; one not listed ranks first.</summary>
    public List<string> sortedAvatarIDs = new List<string>();
    public int GetSortNumber(string avatarID) => Math.Max(0, sortedAvatarIDs.IndexOf(avatarID));
}

/// <summary>The app's scene loader: keeps the scenes it is asked to download and load.</summary>
public partial class SceneAssetManager
{
    public readonly List<(string id, string url, bool load)> Requested = new List<(string, string, bool)>();
    public void DownloadFromUrlIDScene(string id, string url, bool load) => Requested.Add((id, url, load));
}

/// <summary>A custom change the room server passes between the members of a room.</summary>
public partial class WsCChangeInfo
{
    public string a, b, c, d, e, f, g;
}

public partial class GlbSceneObjectFile
{
    public GameObject glbobj;
}

public partial class HFExtralData : MonoBehaviour { }


