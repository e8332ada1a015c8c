/*
 * Quest tracker that completes when every listed pickup is gone and the player holds at least one
 * of each hand-in item; on completion, one of each is taken. Save stores the activated flag and
 * the indexes of pickups that are now null. Restore activates if needed and destroys the pickups
 * at those indexes so they stay gone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TormeTec
{
    public class ItemCollectionQuestTracker : QuestTracker
    {
        [System.Serializable]
        public class SaveData : QuestTrackerSaveData
        {
            public int[] pickedUpItemIndexes;
        }

        [SerializeField] QuestItemPickup[] itemPickups;
        [SerializeField] DsItemDefinition[] itemHandins;

        public override QuestTrackerSaveData Save()
        {
            List<int> pickedUpItems = new List<int>();
            if (itemPickups != null)
            {
                for (int i = 0; i < itemPickups.Length; i++)
                {
                    // A destroyed pickup compares equal to null, so its index is recorded as
                    // picked up.
                    if (itemPickups[i] == null)
                    {
                        pickedUpItems.Add(i);
                    }
                }
            }

            return new SaveData
            {
                activated = activated,
                pickedUpItemIndexes = pickedUpItems.ToArray()
            };
        }

        public override void Restore(QuestTrackerSaveData data)
        {
            SaveData saveData = data as SaveData;

            if (saveData.activated)
            {
                Activate();
            }

            foreach (int pickedUpItemIndex in saveData.pickedUpItemIndexes)
            {
                Destroy(itemPickups[pickedUpItemIndex].gameObject);
            }
        }

        public override void Activate()
        {
            if (itemPickups != null)
            {
                foreach (var p in itemPickups)
                {
                    p.Activate();
                }
            }

            activated = true;
        }

        public override bool TryToComplete(PlayerController player)
        {
            if (itemPickups != null)
            {
                foreach (QuestItemPickup itemPickup in itemPickups)
                {
                    // Any pickup still present means collection is unfinished, so the method fails
                    // before touching the inventory.
                    if (itemPickup != null)
                    {
                        return false;
                    }
                }
            }
            
            if (itemHandins != null)
            {
                // Every item is checked before any is removed, so a failed check leaves the
                // inventory untouched. With a duplicate entry, such as [A, A], holding one A
                // passes the check, but RemoveItem(A, 1) is then called twice.
                foreach (DsItemDefinition item in itemHandins)
                {
                    if (player.GetItemCount(item) == 0)
                    {
                        return false;
                    }
                }

                foreach (DsItemDefinition item in itemHandins)
                {
                    // Takes one of each listed item. If both arrays are null or empty, the method
                    // returns true and removes nothing.
                    player.RemoveItem(item, 1);
                }
            }

            return true;
        }
    }
}
