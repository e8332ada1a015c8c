using Devdog.General2;
using Devdog.Rucksack.Characters;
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
            if (!NetworkServer.active)
            {
                return;
            }

            PlayerController player = character.GetComponent<PlayerController>();
            InventoryPlayer inventory = character.GetComponent<InventoryPlayer>();
            if (player == null || inventory == null || itemInstance == null || amount <= 0)
            {
                return;
            }

            DsItemDefinition definition = itemInstance.itemDefinition as DsItemDefinition;
            if (!player.CanLootItem(definition))
            {
                return;
            }

            int taking = Mathf.Min(amount, inventory.itemCollectionGroup.GetCanAddAmount(itemInstance, amount).result);
            if (taking <= 0 || inventory.itemCollectionGroup.Add(itemInstance, taking).error != null)
            {
                return;
            }

            amount -= taking;
            player.ShowLogItem(string.Format("+{0} {1}", taking, itemInstance.itemDefinition.name));
            if (definition != null && definition.PickupSound != null)
            {
                AudioSource.PlayClipAtPoint(definition.PickupSound, transform.position, definition.PickupVolume);
            }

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
