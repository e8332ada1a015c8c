/*
 * Opens and closes an item collection window when its trigger is used. It looks up the collection
 * in CollectionRegistry by a guid, then picks from the scene's DsItemCollectionUI objects the one
 * whose collectionName equals the collection's ToString(). Using it while the window is shown
 * hides the window instead. The guid comes from SetGuid, or on first use from the
 * DsItemCollectionCreator on the same object. With despawnWhenEmpty set, hiding the window over an
 * empty collection destroys the object.
 */
using System.Linq;
using Devdog.Rucksack;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;
using Devdog.General2;
using UnityEngine;
using System;

namespace TormeTec
{
    // Same as ItemCollectionEnabler but for a UNet server for loading and saving
    public class DsUNetTriggerItemCollectionEnabler : MonoBehaviour, ITriggerCallbacks
    {
        [SerializeField]
        public bool alwaysSpawn = false;
        [SerializeField]
        private AudioClip soundOnUse;

        [SerializeField]
        private AudioClip soundOnUnUse;

        [SerializeField]
        private NoiseLevel openNoise = NoiseLevel.Loud;

        [SerializeField]
        private float volume;

        public SerializedGuid _guid;
        public bool despawnWhenEmpty = false;
        private bool hasLinked = false;
        private DsItemCollectionUI _activeUI;
        DsItemCollectionCreator collectionCreator;
        static DsItemCollectionUI[] collectionUIs;
        void Awake()
        {
            collectionCreator = GetComponent<DsItemCollectionCreator>();
            // The UI list is static and shared by every instance, and it is rescanned only when it
            // is empty or its first entry's window reads as null.
            if (collectionUIs == null || collectionUIs.Length == 0 || collectionUIs[0].window == null)
            {
                collectionUIs = FindObjectsOfType<DsItemCollectionUI>();
            }
        }

        /// <summary>
        /// Marks the guid as linked, so OnTriggerUsed will not replace it with the creator
        /// component's guid.
        /// </summary>
        public void SetGuid(Guid guid)
        {
            _guid = new SerializedGuid();
            _guid.guid = guid;
            hasLinked = true;
        }

        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!hasLinked)
            {
                _guid.guid = GetComponent<DsItemCollectionCreator>()._guid.guid;
                hasLinked = true;
            }

            // The window is shown when no UI has been chosen yet or the chosen window is hidden;
            // otherwise the use closes it.
            if (_activeUI == null || _activeUI.window.isVisible == false)
            {
                // If the guid resolves to no item collection, nothing is shown, no sound plays and
                // no noise is registered.
                var collection = CollectionRegistry.byID.Get(_guid) as ICollection<IItemInstance>;
                if (collection != null)
                {
                    if (_activeUI == null)
                    {
                        // If several UIs share the name, the last match wins. Once chosen, that UI
                        // is reused on later opens without searching again.
                        foreach (DsItemCollectionUI ui in collectionUIs)
                        {
                            if (ui.collectionName == collection.ToString())
                            {
                                _activeUI = ui;
                            }
                        }
                    }

                    _activeUI.collection = collection;
                    _activeUI.window.Show();

                    if (despawnWhenEmpty)
                    {
                        // DespawnIfEmpty unsubscribes itself when it runs, so each open adds one
                        // handler and the next hide removes it.
                        _activeUI.window.OnHide += DespawnIfEmpty;
                    }
                    

                    if (soundOnUse != null)
                    {
                        AudioSource.PlayClipAtPoint(soundOnUse, transform.position, volume);
                    }
                    // Opening also registers a noise at the object's position at openNoise level
                    // for the seeker alert system.
                    SeekerAlertSystem.instance.Server_RegisterNoise(transform.position, openNoise);
                    character.GetComponent<DsPlayer>().RefreshTrigger();
                }
            }
            else
            {
                if (soundOnUnUse != null)
                {
                    AudioSource.PlayClipAtPoint(soundOnUnUse, transform.position, volume);
                }

                _activeUI.window.Hide();
                character.GetComponent<DsPlayer>().RefreshTrigger();
            }
        }

        void DespawnIfEmpty()
        {
            // A guid that does not resolve to a Collection leaves the object in place, but the
            // handler is still removed.
            var collection = CollectionRegistry.byID.Get(_guid) as Collection<IItemInstance>;

            if (collection != null)
            {
                if (collection.GetAll().Count() == 0)
                {
                    Destroy(gameObject);
                }
            }

            _activeUI.window.OnHide -= DespawnIfEmpty;
        }

        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
        }

        /// <summary>
        /// Reports only whether the chosen window is visible; the character argument is not used.
        /// </summary>
        public bool IsOpen(Transform character)
        {
            if (_activeUI != null)
            {
                return _activeUI.window.isVisible;
            }
            else
            {
                return false;
            }
        }
    }
}
