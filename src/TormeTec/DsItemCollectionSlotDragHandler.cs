/*
 * Handles dropping a dragged slot onto this handler's slot by swapping or merging the source stack
 * into it. By default the whole stack moves, but when both slots hold the same item definition the
 * amount is capped to the room left in the target stack. On success the player's selected tool is
 * refreshed, and a "+amount name" log line is shown if the source UI enables pickup messages.
 */
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;
using Devdog.Rucksack.UI.DragAndDropUtility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TormeTec
{
    public class DsItemCollectionSlotDragHandler : CollectionSlotDragHandlerBase<IItemInstance>
    {
        public override void DropDraggingItem(Model model, PointerEventData eventData)
        {
            // model.source is the dragged object, while the inherited slot field is the drop
            // target.
            CollectionSlotUIBase<IItemInstance> sourceSlot = model.source.GetComponent<CollectionSlotUIBase<IItemInstance>>();

            ICollection sourceCollection = sourceSlot.collection;
            int sourceCollectionIndex = sourceSlot.collectionIndex;

            if (sourceCollection != null)
            {
                int amountToMove = sourceCollection.GetAmount(sourceCollectionIndex);

                IItemInstance sourceItem = sourceCollection.GetBoxed(sourceCollectionIndex) as IItemInstance;

                if (slot.collection.GetAmount(slot.collectionIndex) > 0)
                {
                    IItemInstance destItem = slot.collection.GetBoxed(slot.collectionIndex) as IItemInstance;
                    // Same definition means stacking: a target holding 15 of max 20 with 10
                    // dragged gives availableForStack 5, so 5 move and 5 stay behind. When the
                    // target is full (0) or everything fits, the amount is left as is for
                    // SwapOrMerge to handle.
                    if (sourceItem.itemDefinition == destItem.itemDefinition)
                    {
                        int availableForStack = destItem.maxStackSize - slot.collection.GetAmount(slot.collectionIndex);
                        if (availableForStack > 0 && availableForStack < amountToMove)
                        {
                            amountToMove = availableForStack;
                        }
                    }
                }

                Result<bool> result = sourceCollection.SwapOrMerge(sourceCollectionIndex, slot.collection, slot.collectionIndex, amountToMove);

                if (result.error == null)
                {
                    PlayerController player = PlayerManager.currentPlayer.GetComponent<PlayerController>();

                    player.UpdateSelectedTool(false);

                    // The source slot's collection UI is cast to DsItemCollectionUI to read its
                    // showPickupMessage flag.
                    if (((DsItemCollectionUI)sourceSlot.collectionUI).showPickupMessage)
                    {
                        player.ShowLogItem(string.Format("+{0} {1}", amountToMove, sourceItem.itemDefinition.name));
                    }
                }
                logger.Error(string.Empty, result.error, this);

            }
            else
            {
                // Reached when the dragged slot has no collection.
                logger.Warning("Couldn't drag item to new itemGuid. Source collection is not a compatible type", this);
            }
        }
    }
}
