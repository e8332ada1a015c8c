// Stand-in for UnityEngine.Networking.NetworkSystem's stock messages.
namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase { }
}
