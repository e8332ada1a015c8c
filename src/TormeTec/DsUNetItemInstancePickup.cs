using Devdog.General2;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// One existing item instance lying in the world, beside its trigger. Using it gives the
    /// player as many of amount as fit when PlayerController.CanLootItem allows, logs "+n name",
    /// and removes the pickup once all of it is taken.
    /// </summary>
    public class DsUNetItemInstancePickup : MonoBehaviour, ITriggerCallbacks
    {
        public IItemInstance itemInstance;
        public int amount = 1;

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active || itemInstance == null || amount <= 0)
            {
                return;
            }

            amount -= DsUNetItemPickup.Give(character, itemInstance, amount, transform.position);
            if (amount <= 0)
            {
                NetworkServer.Destroy(gameObject);
            }
        }

        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
        }
    }
}
