// Stand-in for UnityEngine.Networking's NetworkIdentity: an object's netId and its server/client/local-player roles on the host.
using System;

namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] private NetworkInstanceId m_NetId;
        [NonSerialized] private bool m_IsServer, m_IsClient, m_IsLocalPlayer;
        private uint m_SceneId;

        public NetworkInstanceId netId => m_NetId;
        public bool isServer => m_IsServer && NetworkServer.active;
        public bool isClient => m_IsClient;
        public bool isLocalPlayer => m_IsLocalPlayer;
        public bool hasAuthority => m_IsLocalPlayer;
        public uint sceneId => m_SceneId;

        public void ForceSceneId(int newSceneId) { m_SceneId = (uint)newSceneId; }

        // Spawned on the host: the server side and the local client side start at once.
        internal void StartOnHost(NetworkInstanceId id, bool localPlayer)
        {
            m_NetId = id;
            m_IsServer = m_IsClient = true;
            m_IsLocalPlayer = localPlayer;
            var behaviours = GetComponents<NetworkBehaviour>();
            foreach (var b in behaviours) b.OnStartServer();
            foreach (var b in behaviours) b.OnStartClient();
            if (localPlayer)
                foreach (var b in behaviours) b.OnStartLocalPlayer();
        }

        private void OnDestroy() { NetworkServer.Forget(this); }
    }
}
