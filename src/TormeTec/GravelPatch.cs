/*
 * Toggles the using player between entering and leaving gravel on each trigger use. The current
 * state is tracked in one flag on the patch.
 */
using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec
{
    public class GravelPatch : NetworkBehaviour, ITriggerCallbacks
    {
        /// <summary>
        /// Belongs to the patch, not to a player, so uses by different players alternate enter and
        /// exit calls regardless of who entered.
        /// </summary>
        private bool active;

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;

            if (!active)
            {
                character.GetComponent<PlayerController>().EnterGravelPatch();
            }
            else
            {
                character.GetComponent<PlayerController>().ExitGravelPatch();
            }

            active = !active;
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;
        }
    }
}
