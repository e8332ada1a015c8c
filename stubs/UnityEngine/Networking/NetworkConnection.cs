// Stand-in for UnityEngine.Networking's NetworkConnection and NetworkClient: the host's one in-process connection.
namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady;
    }

    public class NetworkClient
    {
        public NetworkConnection connection { get; }

        internal NetworkClient(NetworkConnection connection) { this.connection = connection; }

        // Serializes the message and hands it straight to the server's handler for msgType.
        public bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            return NetworkServer.Deliver(new NetworkMessage { msgType = msgType, conn = connection, reader = new NetworkReader(writer.ToArray()) });
        }
    }
}
