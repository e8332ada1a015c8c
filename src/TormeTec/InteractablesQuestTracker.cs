/*
 * Quest tracker that completes once every listed interactable has been interacted with. Save
 * records the activated flag, the indexes of interacted interactables, and the indexes of pickups
 * that are now null, which are counted as picked up. Restore reapplies these by activating,
 * marking interactables as already used, and destroying pickups at the saved indexes. Saved
 * indexes only match if both serialized arrays keep the same order and length between save and
 * restore.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TormeTec
{
    public class InteractablesQuestTracker : QuestTracker
    {
        [System.Serializable]
        public class SaveData : QuestTrackerSaveData
        {
            public int[] interactedInteractables;
            public int[] pickedUpItemIndexes;
        }

        [SerializeField] Interactable[] interactables;
        [SerializeField] QuestItemPickup[] itemPickups;
        
        public override QuestTrackerSaveData Save()
        {
            List<int> interactedInteractables = new List<int>();
            if(interactables != null)
            {
                for(int i = 0; i < interactables.Length; i++)
                {
                    // Records array positions rather than objects: if entries 0 and 2 of three
                    // were interacted with, it saves [0, 2].
                    if(interactables[i].Interacted)
                    {
                        interactedInteractables.Add(i);
                    }
                }
            }

            List<int> pickedUpItems = new List<int>();
            if (itemPickups != null)
            {
                for (int i = 0; i < itemPickups.Length; i++)
                {
                    // A destroyed pickup compares equal to null under Unity's overloaded equality,
                    // so this records the pickups that are gone.
                    if (itemPickups[i] == null)
                    {
                        pickedUpItems.Add(i);
                    }
                }
            }

            return new SaveData
            {
                activated = activated,
                interactedInteractables = interactedInteractables.ToArray(),
                pickedUpItemIndexes = pickedUpItems.ToArray()
            };
        }

        public override void Restore(QuestTrackerSaveData data)
        {
            // Expects data produced by this class's Save; any other save type casts to null here.
            SaveData saveData = data as SaveData;
            
            if (saveData.activated)
            {
                Activate();
            }
            
            foreach(int interactedIndex in saveData.interactedInteractables)
            {
                interactables[interactedIndex].SetAlreadyInteracted();
            }

            foreach(int pickedUpItemIndex in saveData.pickedUpItemIndexes)
            {
                // Destroying these pickups again makes them null, so the next Save lists the same
                // indexes.
                Destroy(itemPickups[pickedUpItemIndex].gameObject);
            }
        }

        public override void Activate()
        {
            foreach(var p in itemPickups)
            {
                p.Activate();
            }

            foreach(var i in interactables)
            {
                i.Activate();
            }

            activated = true;
        }

        /// <summary>
        /// The player and the pickups are not consulted. Returns true when every interactable
        /// reports Interacted, which includes an empty array.
        /// </summary>
        public override bool TryToComplete(PlayerController player)
        {
            foreach(Interactable interactable in interactables)
            {
                if (!interactable.Interacted)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
