// Stand-in for Devdog.Rucksack.Items' TriggerItemPickup: a world pickup that a trigger use puts into the user's inventory.
using System;
using Devdog.General2;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Collections;
using UnityEngine;

namespace Devdog.Rucksack.Items
{
    /// <summary>
    /// Sits beside a Trigger. When used, adds as many of amount as fit to the user's InventoryPlayer
    /// group; the pickup is destroyed once all of it is taken.
    /// </summary>
    public class TriggerItemPickup : MonoBehaviour, ITriggerCallbacks
    {
        public UnityItemDefinition itemDefinition;
        public int amount = 1;

        public virtual void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            var inventory = character.GetComponent<InventoryPlayer>();
            if (inventory == null || itemDefinition == null || amount <= 0)
                return;
            var item = ItemFactory.CreateInstance(itemDefinition, Guid.NewGuid());
            int taking = Math.Min(amount, inventory.itemCollectionGroup.GetCanAddAmount(item, amount).result);
            if (taking <= 0 || inventory.itemCollectionGroup.Add(item, taking).error != null)
            {
                ItemRegistry.UnRegister(item.ID);
                return;
            }
            Stacking.ForgetIfUnused(item, null, inventory.itemCollectionGroup.collections);
            amount -= taking;
            if (amount == 0)
                Destroy(gameObject);
        }

        public virtual void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
        }
    }
}
