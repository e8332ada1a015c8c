// Stand-in for Devdog.Rucksack.Characters' InventoryPlayer: the player's named collections and the group over them.
using System;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using UnityEngine;

namespace Devdog.Rucksack.Characters
{
    /// <summary>
    /// Makes the player's collections (in the order of itemCollections, which is the order a group add
    /// fills empty slots in) and registers each in CollectionRegistry.byName under its name, where the
    /// collection UIs with that collectionName find it.
    /// </summary>
    public class InventoryPlayer : MonoBehaviour
    {
        [Serializable]
        public class CollectionSettings
        {
            public string name;
            public int slotCount;
        }

        public CollectionSettings[] itemCollections =
        {
            new CollectionSettings { name = "Action Bar", slotCount = 10 },
            new CollectionSettings { name = "Inventory", slotCount = 20 },
        };

        [NonSerialized] CollectionGroup<IItemInstance> _itemCollectionGroup;

        public CollectionGroup<IItemInstance> itemCollectionGroup
        {
            get
            {
                if (_itemCollectionGroup == null)
                {
                    var collections = new Devdog.Rucksack.Collections.ICollection<IItemInstance>[itemCollections.Length];
                    for (int i = 0; i < collections.Length; i++)
                    {
                        collections[i] = new Collection<IItemInstance>(itemCollections[i].slotCount, itemCollections[i].name);
                        CollectionRegistry.byName.Register(itemCollections[i].name, collections[i]);
                    }
                    _itemCollectionGroup = new CollectionGroup<IItemInstance>(collections);
                }
                return _itemCollectionGroup;
            }
        }

        void Awake()
        {
            _ = itemCollectionGroup;
        }

        void OnDestroy()
        {
            if (_itemCollectionGroup == null)
                return;
            foreach (var collection in _itemCollectionGroup.collections)
                if (CollectionRegistry.byName.Get(collection.ToString()) == collection)
                    CollectionRegistry.byName.UnRegister(collection.ToString());
        }
    }
}
