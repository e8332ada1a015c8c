// Stand-in for UnityEngine.Networking's NetworkBehaviour: roles from the object's NetworkIdentity, start callbacks and SyncVar dirty bits.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] private uint m_SyncVarDirtyBits;
        [NonSerialized] private NetworkIdentity m_Identity;

        private NetworkIdentity identity => m_Identity != null ? m_Identity : (m_Identity = GetComponent<NetworkIdentity>());

        public bool isServer => identity != null && identity.isServer;
        public bool isClient => identity != null && identity.isClient;
        public bool isLocalPlayer => identity != null && identity.isLocalPlayer;
        public bool hasAuthority => identity != null && identity.hasAuthority;
        public NetworkInstanceId netId => identity != null ? identity.netId : default;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        /// <summary>
        /// In this stub, the default writes nothing and returns false; Unity's default also writes
        /// a zero packed dirty mask when initialState is false.
        /// </summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        /// <summary>
        /// In this stub, the default reads nothing; Unity's default reads that packed dirty mask
        /// when initialState is false.
        /// </summary>
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
        public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            SetDirtyBit(dirtyBit);
            fieldValue = value;
        }
    }
}
