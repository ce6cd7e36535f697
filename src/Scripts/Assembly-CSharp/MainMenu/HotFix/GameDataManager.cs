/// <summary>Data the hot-fix classes share across scenes.</summary>
public static class GameDataManager
{
    public static VRLoadAssetsData LoadAssetsData = new VRLoadAssetsData();
}
