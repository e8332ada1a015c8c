/*
 * Moves a slot's stack into another open collection window when the configured button is clicked
 * on an occupied slot. Targets are tried in the order of targetCollections, matched by name
 * against DsItemCollectionUI instances cached in a static array shared by every handler. A target
 * that takes the whole stack receives it through MoveAuto. A target with only partial room
 * receives what fits slot by slot through SwapOrMerge, and the remainder carries on to the next
 * target name. Any move shows a pickup message and plays a sound, and the click is consumed if
 * configured.
 */
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TormeTec
{
    public class DsItemCollectionSlotSwitchCollectionInputHandler : MonoBehaviour, ICollectionSlotInputHandler<IItemInstance>
    {
        public PointerEventData.InputButton switchButton = PointerEventData.InputButton.Right;
        public bool consumeEvent = true;
        /// <summary>
        /// Names compared with DsItemCollectionUI.collectionName; order decides which open window
        /// is filled first.
        /// </summary>
        public string[] targetCollections;
        public AudioClip switchSound;
        public float switchVolume;

        CollectionSlotUIBase<IItemInstance> _slot;
        readonly Devdog.Rucksack.ILogger _logger = new Devdog.Rucksack.UnityLogger("[UI][Collection] ");
        AudioSource audioSource;
        /// <summary>
        /// Static, so all handlers share one lookup; it is filled by the first Awake.
        /// </summary>
        static DsItemCollectionUI[] collectionUIs;

        void Awake()
        {
            // The array is searched again when the first cached UI's window reads as null, which
            // in Unity includes a destroyed object.
            if (collectionUIs == null || collectionUIs[0].window == null)
            {
                collectionUIs = FindObjectsOfType<DsItemCollectionUI>();
            }

            // Sound source taken from a parent; PlayOneShot below relies on it being present.
            audioSource = GetComponentInParent<AudioSource>();
            _slot = GetComponent<CollectionSlotUIBase<IItemInstance>>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // _slot.current is null for an empty slot, so empty slots ignore the click.
            if (eventData.button == switchButton && _slot.current != null)
            {
                bool anyAdded = false;

                IItemDefinition itemDefinition = null;
                int addedAmount = 0;

                ICollection sourceCollection = _slot.collection;
                int sourceCollectionIndex = _slot.collectionIndex;

                if (sourceCollection != null)
                {
                    IItemInstance sourceItem = sourceCollection.GetBoxed(sourceCollectionIndex) as IItemInstance;

                    int amountToMove = sourceCollection.GetAmount(sourceCollectionIndex);

                    itemDefinition = sourceItem.itemDefinition;

                    CollectionBase<CollectionSlot<IItemInstance>, IItemInstance> destinationCollection;

                    DsItemCollectionUI targetUI = null;
                    foreach (string targetCollectionName in targetCollections)
                    {
                        destinationCollection = null;
                        foreach (DsItemCollectionUI ui in collectionUIs)
                        {
                            if (ui.collectionName == targetCollectionName)
                            {
                                targetUI = ui;
                                break;
                            }
                        }

                        // Windows that are hidden never receive items, so only currently open
                        // collections act as targets.
                        if (targetUI == null || targetUI.window.isVisible == false)
                        {
                            continue;
                        }

                        destinationCollection = targetUI.collection as CollectionBase<CollectionSlot<IItemInstance>, IItemInstance>;

                        // Skips the slot's own collection so a stack is never moved onto itself.
                        if (destinationCollection == null || destinationCollection == sourceCollection)
                        {
                            continue;
                        }

                        // A one-unit check first rules out targets that refuse this item at all
                        // before the full amount is asked for.
                        if (destinationCollection.CanAddBoxed(sourceCollection.GetBoxed(sourceCollectionIndex), 1, new CollectionContext()).result == false)
                        {
                            continue;
                        }

                        Result<int> canAdd = destinationCollection.GetCanAddAmount(sourceItem, int.MaxValue);
                        if (canAdd.error != null || canAdd.result == 0)
                        {
                            continue;
                        }

                        // The target has room for the whole stack, so a single MoveAuto finishes
                        // and the search stops.
                        if (canAdd.result >= amountToMove)
                        {
                            if (sourceCollection.MoveAuto(sourceCollectionIndex, destinationCollection, amountToMove).error == null)
                            {
                                anyAdded = true;
                                addedAmount = amountToMove;
                                break;
                            }
                        }
                        else
                        {
                            // Partial room, for example a stack of 12 and a target slot holding 12
                            // of max 20: leftAmount is 8, movable is min(8, 20 - 12) = 8, so 8
                            // move and the remaining 4 go on to the next target name.
                            int leftAmount = Mathf.Min(amountToMove, canAdd.result);
                            var enumerator = destinationCollection.GetAddItemEnumerator(sourceItem, leftAmount, new CollectionContext());
                            while (enumerator.MoveNext() && leftAmount > 0)
                            {
                                int destinationIndex = enumerator.Current;
                                // Each step is limited by the room left in that particular
                                // destination slot.
                                var movable = Mathf.Min(leftAmount, sourceItem.maxStackSize - destinationCollection.GetAmount(destinationIndex));
                                var result = sourceCollection.SwapOrMerge(sourceCollectionIndex, destinationCollection, destinationIndex, movable, new CollectionContext());
                                // A failed merge stops filling this target, keeping whatever was
                                // moved before it.
                                if (result.error != null)
                                {
                                    break;
                                }

                                leftAmount -= movable;
                                amountToMove -= movable;
                                addedAmount += movable;
                                anyAdded = true;
                            }

                            // Stops trying further target names once nothing is left in the source
                            // slot.
                            if (amountToMove <= 0)
                            {
                                break;
                            }
                        }
                    }
                }

                if (anyAdded)
                {
                    // The cast assumes this slot's UI is a DsItemCollectionUI; addedAmount is the
                    // count of units reported in the message.
                    if (((DsItemCollectionUI)_slot.collectionUI).showPickupMessage)
                    {
                        PlayerManager.currentPlayer.GetComponent<PlayerController>().ShowLogItem(string.Format("+{0} {1}", addedAmount, itemDefinition.name));
                    }

                    audioSource.PlayOneShot(switchSound, switchVolume);
                }

                // So others can't manipulate the event any more.
                if (consumeEvent)
                {
                    eventData.Use();
                }
            }
        }
    }
}
