// Stand-in for UnityEngine.Networking's ClientScene: on the host the client sees the server's spawned objects.
namespace UnityEngine.Networking
{
    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }
}
