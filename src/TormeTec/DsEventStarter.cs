/*
 * Starts the assigned DsEvent on the server at the position of the character who used this
 * trigger. Releasing the trigger does nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec
{
    public class DsEventStarter : NetworkBehaviour, ITriggerCallbacks
    {
        public DsEvent dsEvent;

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;

            // dsEvent has no fallback lookup, so it must be assigned before the trigger is used.
            dsEvent.Server_Activate(character.transform.position);
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;
        }
    }
}
