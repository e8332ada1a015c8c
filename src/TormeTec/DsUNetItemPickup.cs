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
            if (!NetworkServer.active)
            {
                return;
            }

            PlayerController player = character.GetComponent<PlayerController>();
            InventoryPlayer inventory = character.GetComponent<InventoryPlayer>();
            if (player == null || inventory == null || itemDefinition == null || amount <= 0 || !player.CanLootItem(DsItemDefinition))
            {
                return;
            }

            IItemInstance item = ItemFactory.CreateInstance(itemDefinition, Guid.NewGuid());
            int taking = Mathf.Min(amount, inventory.itemCollectionGroup.GetCanAddAmount(item, amount).result);
            if (taking <= 0 || inventory.itemCollectionGroup.Add(item, taking).error != null)
            {
                ItemRegistry.UnRegister(item.ID);
                return;
            }

            amount -= taking;
            player.ShowLogItem(string.Format("+{0} {1}", taking, itemDefinition.name));
            if (DsItemDefinition != null && DsItemDefinition.PickupSound != null)
            {
                AudioSource.PlayClipAtPoint(DsItemDefinition.PickupSound, transform.position, DsItemDefinition.PickupVolume);
            }

            if (amount <= 0)
            {
                NetworkServer.Destroy(gameObject);
            }
        }
    }
}
