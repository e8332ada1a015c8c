using System;
using System.Collections.Generic;
using System.Linq;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// Added to a container at run time: puts the items it is given into the container's
    /// collection (the DsItemCollectionCreator on the same object) on the server. _items lists
    /// what it was given, one entry per item kind and slot.
    /// </summary>
    public class DsUNetItemCollectionGenerator : MonoBehaviour
    {
        [Serializable]
        public class ItemEntry
        {
            public UnityItemDefinition itemDefinition;
            public int amount;
            /// <summary>
            /// The slot to put it in, or -1 for wherever it fits.
            /// </summary>
            public int slot;
        }

        public ItemEntry[] _items = new ItemEntry[0];

        public bool HasItem(UnityItemDefinition itemDefinition)
        {
            return _items.Any(i => i.itemDefinition == itemDefinition);
        }

        /// <summary>
        /// A slot of -1 puts the items in the first place they fit, stacking with what is there.
        /// </summary>
        public void AddItem(UnityItemDefinition itemDefinition, int amount, int slot)
        {
            if (itemDefinition == null || amount <= 0)
            {
                return;
            }

            // Items for any slot go into one entry per kind, so _items counts the slots they fill.
            ItemEntry entry = slot < 0 ? _items.FirstOrDefault(i => i.slot < 0 && i.itemDefinition == itemDefinition) : null;
            if (entry != null)
            {
                entry.amount += amount;
            }
            else
            {
                List<ItemEntry> items = _items.ToList();
                items.Add(new ItemEntry { itemDefinition = itemDefinition, amount = amount, slot = slot });
                _items = items.ToArray();
            }

            if (NetworkServer.active)
            {
                PutIntoCollection(itemDefinition, amount, slot);
            }
        }

        private void PutIntoCollection(UnityItemDefinition itemDefinition, int amount, int slot)
        {
            var collection = GetComponent<DsItemCollectionCreator>().collection;
            IItemInstance item = ItemFactory.CreateInstance(itemDefinition, Guid.NewGuid());
            if (slot >= 0 && slot < collection.slotCount && collection[slot] == null)
            {
                collection.Set(slot, item, amount);
            }
            else if (collection.Add(item, amount).error != null)
            {
                Debug.LogWarning("No room in " + name + " for " + amount + " " + itemDefinition.name);
                ItemRegistry.UnRegister(item.ID);
            }
        }
    }
}
