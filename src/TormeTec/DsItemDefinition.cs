/*
 * Base definition for this project's items, adding editor-set fields to UnityItemDefinition: a
 * recipe, a loot level, a pickup message, a pickup sound with its volume, and an onlyOne flag.
 * Each private serialized field is exposed through a read-only property, and ConsumableDefinition
 * extends this type.
 */
using Devdog.General2;
using Devdog.Rucksack.Items;
using UnityEngine;

namespace TormeTec
{
    public class DsItemDefinition : UnityItemDefinition
    {
        [SerializeField]
        private Recipe _recipe;
        public Recipe Recipe { get { return _recipe; } }

        [SerializeField]
        private LootLevel _lootLevel;
        public LootLevel LootLevel { get { return _lootLevel; } }

        [SerializeField]
        private string _pickupMessage;
        public string PickupMessage { get { return _pickupMessage; } }

        [SerializeField]
        private AudioClip pickupSound;
        public AudioClip PickupSound { get { return pickupSound; } }

        [SerializeField]
        private float pickupVolume;
        public float PickupVolume { get { return pickupVolume; } }

        [SerializeField]
        private bool onlyOne;
        public bool OnlyOne { get { return onlyOne; } }
    }
}
