/// <summary>Data the hot-fix classes share across scenes, and with the app at run time.</summary>
public static class GameDataManager
{
    public static VRLoadAssetsData LoadAssetsData = new VRLoadAssetsData();
    /// <summary>The state of the room's socket.io session.</summary>
    public static SocketIOData socketIOData = new SocketIOData();
    /// <summary>The room's avatars as the voice engine reports them: mic state by avatar id (0 or more: open).</summary>
    public static AvatarData avatarData = new AvatarData();

    public class AvatarData
    {
        public System.Collections.Generic.Dictionary<string, int> AvatarMicStatusDic = new System.Collections.Generic.Dictionary<string, int>();
    }

    public class SocketIOData
    {
        public bool isonline;
        public bool isinroom;
        /// <summary>Set while the session is up; a disconnect then reports the connection lost.</summary>
        public bool IsOnOffline;
        public bool isReconect;
    }
}
