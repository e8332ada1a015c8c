using System;
using Devdog.General2;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using UnityEngine;

namespace TormeTec
{
    /// <summary>
    /// On containers and storage appliances: a collection of slotCount slots, registered in
    /// CollectionRegistry.byID under _guid. Its ToString is collectionName, the name of the
    /// container window (DsItemCollectionUI.collectionName) that shows it.
    /// </summary>
    public class DsItemCollectionCreator : MonoBehaviour
    {
        public SerializedGuid _guid = new SerializedGuid();
        public string collectionName = "Container";
        public int slotCount = 10;

        [NonSerialized]
        private Collection<IItemInstance> _collection;

        /// <summary>
        /// Made and registered on first use, so a generator or a loader can fill it before Awake.
        /// </summary>
        public ICollection<IItemInstance> collection
        {
            get
            {
                if (_collection == null)
                {
                    if (_guid == null)
                    {
                        _guid = new SerializedGuid();
                    }

                    // Copies of one prefab carry the same guid; each container needs its own.
                    if (_guid.guid == Guid.Empty || CollectionRegistry.byID.Get(_guid.guid) != null)
                    {
                        _guid.guid = Guid.NewGuid();
                    }

                    _collection = new Collection<IItemInstance>(slotCount, collectionName);
                    CollectionRegistry.byID.Register(_guid.guid, _collection);
                }
                return _collection;
            }
        }

        private void Awake()
        {
            var created = collection;
        }

        private void OnDestroy()
        {
            if (_collection != null && CollectionRegistry.byID.Get(_guid.guid) == _collection)
            {
                CollectionRegistry.byID.UnRegister(_guid.guid);
            }
        }
    }
}
