// Stand-in for Devdog.Rucksack.UI: UIMonoBehaviour, the collection UI base, slot UIs, slot input and drag handlers, DragAndDropUtility.Model.
using System;
using System.Collections.Generic;
using Devdog.General2.UI;
using Devdog.Rucksack.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Devdog.Rucksack.UI
{
    public class UIMonoBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// Shows a collection: binds its slot UIs (children; more are made from slotPrefab when the collection
    /// has more slots) to the collection's indices. With no collection set, it takes the one registered in
    /// CollectionRegistry.byName under collectionName.
    /// </summary>
    public class CollectionUIBase<T> : UIMonoBehaviour where T : class
    {
        public string collectionName;
        public CollectionSlotUIBase<T> slotPrefab;
        public Transform slotContainer;
        [NonSerialized] Devdog.Rucksack.Collections.ICollection<T> _collection;
        [NonSerialized] UIWindow _window;

        public UIWindow window
        {
            get
            {
                if (_window == null && this != null)
                    _window = GetComponent<UIWindow>();
                return _window;
            }
        }

        public Devdog.Rucksack.Collections.ICollection<T> collection
        {
            get
            {
                if (_collection == null && !string.IsNullOrEmpty(collectionName))
                {
                    var registered = CollectionRegistry.byName.Get(collectionName) as Devdog.Rucksack.Collections.ICollection<T>;
                    if (registered != null)
                        collection = registered;
                }
                return _collection;
            }
            set
            {
                _collection = value;
                if (value == null)
                    return;
                var parent = slotContainer != null ? slotContainer : transform;
                var slotUIs = new List<CollectionSlotUIBase<T>>(parent.GetComponentsInChildren<CollectionSlotUIBase<T>>(true));
                while (slotPrefab != null && slotUIs.Count < value.slotCount)
                    slotUIs.Add(Instantiate(slotPrefab, parent));
                for (int i = 0; i < slotUIs.Count; i++)
                {
                    slotUIs[i].collectionUI = this;
                    slotUIs[i].collection = value;
                    slotUIs[i].collectionIndex = i;
                    slotUIs[i].gameObject.SetActive(i < value.slotCount);
                }
            }
        }
    }

    /// <summary>One slot of a collection UI. A pointer click goes to the ICollectionSlotInputHandlers on its GameObject until one uses the event.</summary>
    public class CollectionSlotUIBase<T> : UIMonoBehaviour, IPointerClickHandler where T : class
    {
        public CollectionUIBase<T> collectionUI;
        public int collectionIndex;
        [NonSerialized] Devdog.Rucksack.Collections.ICollection<T> _collection;

        public Devdog.Rucksack.Collections.ICollection<T> collection
        {
            get { return _collection ?? (collectionUI != null ? collectionUI.collection : null); }
            set { _collection = value; }
        }

        /// <summary>The item in this slot now, or null.</summary>
        public T current
        {
            get
            {
                var c = collection;
                return c != null && collectionIndex < c.slotCount ? c[collectionIndex] : null;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            foreach (var handler in GetComponents<ICollectionSlotInputHandler<T>>())
                if (!eventData.used)
                    handler.OnPointerClick(eventData);
        }
    }

    public interface ICollectionSlotInputHandler<T> where T : class
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Drop target beside a slot UI: DropDraggingItem is given what was dragged onto this slot (the host calls it with a Model of the source slot's GameObject).</summary>
    public abstract class CollectionSlotDragHandlerBase<T> : UIMonoBehaviour where T : class
    {
        protected readonly ILogger logger = new UnityLogger("[UI][Collection] ");
        [NonSerialized] CollectionSlotUIBase<T> _slot;

        protected CollectionSlotUIBase<T> slot
        {
            get
            {
                if (_slot == null)
                    _slot = GetComponent<CollectionSlotUIBase<T>>();
                return _slot;
            }
        }

        public abstract void DropDraggingItem(DragAndDropUtility.Model model, PointerEventData eventData);
    }
}

namespace Devdog.Rucksack.UI.DragAndDropUtility
{
    /// <summary>What is being dragged: source is the GameObject it was dragged from (a slot UI).</summary>
    public class Model
    {
        public GameObject source;

        public Model(GameObject source)
        {
            this.source = source;
        }
    }
}
