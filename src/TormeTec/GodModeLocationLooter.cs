/*
 * Lets a god-mode player loot a whole location from one trigger. The server first uses every item
 * pickup under the parent LocationLoader. A coroutine then opens each container in turn, presses
 * the first visible Loot All handler, and closes the container if it is still open. Outside god
 * mode, the object destroys itself on start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec
{
    public class GodModeLocationLooter : NetworkBehaviour, ITriggerCallbacks
    {
        private void Start()
        {
            // The god-mode check reads PlayerManager.currentPlayer, not the character that later
            // uses the trigger.
            if (!PlayerManager.currentPlayer.GetComponent<PlayerController>().godMode)
            {
                NetworkServer.Destroy(gameObject);
            }
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;

            var loader = GetComponentInParent<LocationLoader>();

            foreach (var pickup in loader.GetComponentsInChildren<DsUNetItemPickup>())
            {
                // Pickups and containers are used on behalf of PlayerManager.currentPlayer,
                // whichever character triggered the looter.
                pickup.GetComponent<DsUNetTrigger>().Use(PlayerManager.currentPlayer);
            }

            StartCoroutine(LootContainers(loader));
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;
        }

        private IEnumerator LootContainers(LocationLoader loader)
        {
            // Collected once before the loop, so handlers created later are not seen. For each
            // container, only the first handler whose first child is active in the hierarchy is
            // pressed.
            var lootAlls = FindObjectsOfType<DsItemCollectionLootAllHandler>();

            foreach (var container in loader.GetComponentsInChildren<DsUNetTriggerItemCollectionEnabler>())
            {
                // Two end-of-frame and fixed-update pairs separate every step, so the container's
                // trigger and window state have frames to change before the next step reads or
                // uses them.
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();

                container.GetComponent<DsUNetTrigger>().Use(PlayerManager.currentPlayer);

                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();

                foreach (var lootAll in lootAlls)
                {
                    if (lootAll.transform.GetChild(0).gameObject.activeInHierarchy)
                    {
                        lootAll.LootAll();
                        break;
                    }
                }

                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();

                // Loot All has closed the window already when everything fit.
                if (container.IsOpen(null))
                    container.GetComponent<DsUNetTrigger>().Use(PlayerManager.currentPlayer);

                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
