/// <summary>Data the app and the hot-fix code share at run time: the state of the room's socket.io session.</summary>
public static partial class GameDataManager
{
    public static SocketIOData socketIOData = new SocketIOData();

    public partial class SocketIOData
    {
        public bool isonline;
        public bool isinroom;
        /// <summary>Set while the session is up; a disconnect then reports the connection lost.</summary>
        public bool IsOnOffline;
    }
}
