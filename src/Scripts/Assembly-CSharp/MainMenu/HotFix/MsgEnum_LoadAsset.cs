namespace Main_UI
{
    /// <summary>Message ids of the scene list (LoadAssets); SceneLoadingController sends Recieve_DowenloadorLoad as 709.</summary>
    public enum MsgEnum_LoadAsset
    {
        DownlaodKod数据包 = 701,
        LoadRemoteScenes,
        CancelDownloadScene,
        DownloadorRefreshScene,
        LoadWsLocalScene,
        UpdateAllScene,
        Recieve_LoadRemoteScene,
        Recieve_DowenloadorLoad = 709,
    }
}
