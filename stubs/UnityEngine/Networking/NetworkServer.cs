// Stand-in for UnityEngine.Networking's NetworkServer: the in-process server of a host (spawned objects by netId, message handlers, the one local connection).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static uint s_NextNetId = 1;

        static NetworkServer() { EngineLoop.onReset += () => { Shutdown(); s_NextNetId = 1; }; }

        public static bool active { get; private set; }
        public static List<NetworkConnection> connections { get; } = new List<NetworkConnection>();
        internal static NetworkConnection localConnection { get; private set; }

        // The host's listen: the server goes active with its local client as connection 0.
        internal static void StartHost()
        {
            active = true;
            localConnection = new NetworkConnection { connectionId = 0, isReady = true };
            connections.Clear();
            connections.Add(localConnection);
        }

        // Tears down everything spawned, drops the handlers and the connection.
        internal static void Shutdown()
        {
            foreach (var identity in s_Objects.Values.ToList())
                if (identity != null) Object.Destroy(identity.gameObject);
            s_Objects.Clear();
            s_Handlers.Clear();
            connections.Clear();
            localConnection = null;
            active = false;
        }

        public static void Spawn(GameObject obj) => SpawnOnHost(obj, false);

        internal static void SpawnOnHost(GameObject obj, bool localPlayer)
        {
            if (!active) { Debug.LogError("NetworkServer.Spawn of " + obj.name + ": the server is not active"); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("NetworkServer.Spawn of " + obj.name + ": it has no NetworkIdentity"); return; }
            if (!identity.netId.IsEmpty() && s_Objects.ContainsKey(identity.netId)) return;
            var id = new NetworkInstanceId(s_NextNetId++);
            s_Objects[id] = identity;
            identity.StartOnHost(id, localPlayer);
        }

        // Spawns every live scene object that carries a NetworkIdentity and is not spawned yet.
        internal static void SpawnObjects()
        {
            foreach (var identity in Object.FindObjectsOfType<NetworkIdentity>(true))
                if (identity.netId.IsEmpty()) Spawn(identity.gameObject);
        }

        public static void Destroy(GameObject obj)
        {
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) Forget(identity);
            Object.Destroy(obj);
        }

        internal static void Forget(NetworkIdentity identity)
        {
            if (s_Objects.TryGetValue(identity.netId, out var known) && known == identity) s_Objects.Remove(identity.netId);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            s_Objects.TryGetValue(netId, out var identity) && identity != null ? identity.gameObject : null;

        /// <summary>
        /// Replaces any handler already set and accepts any id. Unity's refuses ids at or below its
        /// own system messages and logs an error.
        /// </summary>
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { s_Handlers[msgType] = handler; }
        public static void UnregisterHandler(short msgType) { s_Handlers.Remove(msgType); }

        /// <summary>
        /// Only clears each connection's isReady. Unity's also removes the connection's observers
        /// and sends it a not-ready message.
        /// </summary>
        public static void SetAllClientsNotReady()
        {
            foreach (var conn in connections) conn.isReady = false;
        }

        internal static bool Deliver(NetworkMessage msg)
        {
            if (!active || !s_Handlers.TryGetValue(msg.msgType, out var handler))
            {
                Debug.LogError("NetworkServer: no handler for message id " + msg.msgType);
                return false;
            }
            handler(msg);
            return true;
        }
    }
}
