/*
 * Moves everything that fits from the collection shown by the sibling DsItemCollectionUI into the
 * current player's inventory when "Loot All" is pressed while this window is visible. A simulation
 * of the player's collection group measures how much of each slot still fits, and is updated after
 * each slot so later slots see the space already used. Each moved stack adds a "+amount name" line
 * to a log shown to the player. A sound plays if anything moved, and the window is hidden at end
 * of frame only when every occupied slot moved in full.
 */
using Devdog.General2;
using Devdog.General2.UI;
using Devdog.Rucksack;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TormeTec
{
    public class DsItemCollectionLootAllHandler : MonoBehaviour
    {
        public KeyCode lootAllKey = KeyCode.Space;
        public AudioSource audioSource;
        public AudioClip lootAllSound;
        public float volume;
        UIWindow window;
        PlayerController player;
        public string collectionName;

        void Awake()
        {
            window = GetComponent<UIWindow>();
        }

        void Update()
        {
            // Input is polled only while the window is visible, so the button does nothing for
            // hidden windows.
            if (window.isVisible)
            {
                if (Input.GetButtonDown("Loot All"))
                {
                    LootAll();
                }
            }
        }

        public void LootAll()
        {
            // The player is looked up on the first loot and cached, so PlayerManager.currentPlayer
            // must be set by then.
            if (player == null)
            {
                player = PlayerManager.currentPlayer.GetComponent<PlayerController>();
            }

            // Only collections of this concrete base type can be looted; any other type returns
            // without moving anything.
            CollectionBase<CollectionSlot<IItemInstance>, IItemInstance> source = GetComponent<DsItemCollectionUI>().collection as CollectionBase<CollectionSlot<IItemInstance>, IItemInstance>;
            if (source == null)
            {
                return;
            }

            // The source is wrapped in a group because Move transfers between groups, here into
            // the player's inventory group.
            CollectionGroup<IItemInstance> sourceGroup = new CollectionGroup<IItemInstance>(new Devdog.Rucksack.Collections.ICollection<IItemInstance>[] { source });

            InventoryPlayer playerInventory = PlayerManager.currentPlayer.GetComponent<InventoryPlayer>();
            if (playerInventory == null)
            {
                return;
            }

            bool anyAdded = false;
            bool allAdded = true;
            StringBuilder builder = new StringBuilder();
            // Adding to simulation.group after each slot keeps later GetCanAddAmount results
            // honest: two slots of 10 arrows with room for 15 give 10 for the first and 5 for the
            // second.
            using (var simulation = new CollectionGroupSimulation<IItemInstance>(playerInventory.itemCollectionGroup))
            {
                foreach (var slot in source.slots)
                {
                    if (slot.isOccupied)
                    {
                        Result<int> canAdd = simulation.group.GetCanAddAmount(slot.item, int.MaxValue);
                        if (canAdd.error == null && canAdd.result > 0)
                        {
                            // A partial fit clears allAdded, so the window stays open showing the
                            // leftovers.
                            if(canAdd.result < slot.amount)
                            {
                                allAdded = false;
                            }

                            int adding = Mathf.Min(slot.amount, canAdd.result);
                            builder.AppendFormat("+{0} {1}\n", adding, slot.item.itemDefinition.name);

                            simulation.group.Add(slot.item, adding);
                            sourceGroup.Move(slot.item, adding, playerInventory.itemCollectionGroup);
                            anyAdded = true;
                        }
                        else
                        {
                            // A slot that fits nothing, or whose check reports an error, also
                            // keeps the window open.
                            allAdded = false;
                        }
                    }
                }
            }

            if (anyAdded)
            {
                audioSource.PlayOneShot(lootAllSound, volume);
                player.ShowLogItem(builder.ToString());
            }

            if(allAdded)
            {
                StartCoroutine(CloseWindow(player.GetComponent<DsPlayer>()));
            }
        }

        /// <summary>
        /// Waits until the end of the frame, then hides the window and calls RefreshTrigger on the
        /// player.
        /// </summary>
        IEnumerator CloseWindow(DsPlayer player)
        {
            yield return new WaitForEndOfFrame();
            GetComponent<UIWindow>().Hide();
            player.RefreshTrigger();
        }
    }
}
