using System;
using Devdog.General2;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// An item lying in the world, beside its DsUNetTrigger. Using it gives the player as many of
    /// amount as fit when PlayerController.CanLootItem allows, logs "+n name", and removes the
    /// pickup once all of it is taken.
    /// </summary>
    public class DsUNetItemPickup : TriggerItemPickup
    {
        public DsItemDefinition DsItemDefinition
        {
            get { return itemDefinition as DsItemDefinition; }
        }

        [ServerCallback]
        public override void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active || itemDefinition == null || amount <= 0)
            {
                return;
            }

            IItemInstance item = ItemFactory.CreateInstance(itemDefinition, Guid.NewGuid());
            int taken = Give(character, item, amount, transform.position);
            if (taken <= 0)
            {
                ItemRegistry.UnRegister(item.ID);
                return;
            }

            amount -= taken;
            if (amount <= 0)
            {
                NetworkServer.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Gives the player as many of amount as fit when PlayerController.CanLootItem allows, logs
        /// "+n name" and plays the item's pickup sound; returns how many were given.
        /// </summary>
        public static int Give(Character character, IItemInstance item, int amount, Vector3 position)
        {
            PlayerController player = character.GetComponent<PlayerController>();
            InventoryPlayer inventory = character.GetComponent<InventoryPlayer>();
            DsItemDefinition definition = item.itemDefinition as DsItemDefinition;
            if (player == null || inventory == null || !player.CanLootItem(definition))
            {
                return 0;
            }

            int taking = Mathf.Min(amount, inventory.itemCollectionGroup.GetCanAddAmount(item, amount).result);
            if (taking <= 0 || inventory.itemCollectionGroup.Add(item, taking).error != null)
            {
                return 0;
            }

            player.ShowLogItem(string.Format("+{0} {1}", taking, item.itemDefinition.name));
            if (definition != null && definition.PickupSound != null)
            {
                AudioSource.PlayClipAtPoint(definition.PickupSound, position, definition.PickupVolume);
            }
            return taking;
        }
    }
}
