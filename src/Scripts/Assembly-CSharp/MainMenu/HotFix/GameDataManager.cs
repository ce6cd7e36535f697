/// <summary>Data the hot-fix classes share across scenes, and with the app at run time.</summary>
public static class GameDataManager
{
    public static VRLoadAssetsData LoadAssetsData = new VRLoadAssetsData();
    /// <summary>The state of the room's socket.io session.</summary>
    public static SocketIOData socketIOData = new SocketIOData();

    public class SocketIOData
    {
        public bool isonline;
        public bool isinroom;
        /// <summary>Set while the session is up; a disconnect then reports the connection lost.</summary>
        public bool IsOnOffline;
        public bool isReconect;
    }
}
