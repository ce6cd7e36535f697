/// <summary>Load state the hot-fix classes share with the app's asset loader.</summary>
public static partial class GameDataManager
{
    public static LoadAssetsDataInfo LoadAssetsData = new LoadAssetsDataInfo();

    public partial class LoadAssetsDataInfo
    {
        /// <summary>The next scene comes from the SDK's own loading (a PPT step), not from the room list.</summary>
        public bool LoadFromeSDK;
    }
}
