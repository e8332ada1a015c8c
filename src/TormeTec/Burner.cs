/*
 * Server-side handler for an airship burner: using its trigger either feeds fuel or toggles ascent
 * and descent on the parent AirshipController. The prompt text also comes from that controller.
 */
using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec
{
    public class Burner : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        public AirshipController airship;
        public ParticleSystem fire;
        public ParticleSystem smoke;

        public override void OnStartClient()
        {
            // Looked up on each client start, so the burner must sit under an AirshipController.
            // GetMessage and OnTriggerUsed both go through this field.
            airship = GetComponentInParent<AirshipController>();
            airship.Server_AttachLeverAnimator(gameObject);
        }

        public string GetMessage(PlayerController player)
        {
            return airship.GetBurnerMessage(player);
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;

            if (airship == null)
                return;

            var player = character as DsPlayer;

            // AltTrigger is checked before Alt2Trigger, passing 0 or 1 to Server_InputBurnerFuel.
            // With neither set, the burner toggles between descending and ascending, depending on
            // IsBurnerAscending.
            if (player.AltTrigger)
            {
                airship.Server_InputBurnerFuel(player, 0);
            }
            else if (player.Alt2Trigger)
            {
                airship.Server_InputBurnerFuel(player, 1);
            }
            else
            {
                if (airship.IsBurnerAscending)
                {
                    airship.Server_Descend();
                }
                else
                {
                    airship.Server_Ascend(character.GetComponent<PlayerController>());
                }
            }

            // Runs after every branch, including the fuel inputs, so the player's trigger is
            // refreshed whatever action was taken.
            player.RefreshTrigger();
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;
        }
    }
}
