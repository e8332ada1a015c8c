/*
 * Networked base class with a server-only activation hook that does nothing unless overridden.
 */
using Devdog.General2;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    public abstract class DsEvent : NetworkBehaviour
    {
        [Server]
        public virtual void Server_Activate(Vector3 triggerPosition)
        {
        }
    }
}
