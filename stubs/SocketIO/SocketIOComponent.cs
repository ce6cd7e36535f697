// Stand-in for the socket.io client (SocketIO.SocketIOComponent): only named as a field type by the code.
namespace SocketIO
{
    public partial class SocketIOComponent : UnityEngine.MonoBehaviour { }
}
