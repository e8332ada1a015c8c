using System;
using Devdog.General2;
using Devdog.Rucksack.Characters;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// The player's Devdog character, beside PlayerController and InventoryPlayer. Each frame it
    /// picks the usable trigger in range that the camera faces most directly and raises
    /// OnTriggerChanged when that trigger changes. AltTrigger and Alt2Trigger are true while a use
    /// is made with F or with G.
    /// </summary>
    public class DsPlayer : Player
    {
        /// <summary>
        /// Largest angle, in degrees, between the camera's forward and the direction to a trigger
        /// for the player to face it.
        /// </summary>
        public float facingAngle = 45f;

        [NonSerialized]
        public DsTriggerSelector triggerSelector = new DsTriggerSelector();

        public event Action<ITrigger> OnTriggerChanged;

        public bool AltTrigger { get; set; }
        public bool Alt2Trigger { get; set; }

        private ITrigger _bestTriggerInRange;

        /// <summary>
        /// Null when no trigger is faced, or when the faced one has been destroyed since.
        /// </summary>
        public ITrigger bestTriggerInRange
        {
            get
            {
                if ((_bestTriggerInRange as UnityEngine.Object) == null)
                {
                    return null;
                }
                return _bestTriggerInRange;
            }
        }

        private void Start()
        {
            // Only the local player's collections go into the scene's windows.
            NetworkIdentity identity = GetComponent<NetworkIdentity>();
            if (identity != null && !identity.isLocalPlayer)
            {
                return;
            }

            // Windows named after the player's collections (e.g. "Inventory", "Action Bar") show them.
            InventoryPlayer inventory = GetComponent<InventoryPlayer>();
            if (inventory == null)
            {
                return;
            }

            foreach (DsItemCollectionUI ui in FindObjectsOfType<DsItemCollectionUI>(true))
            {
                foreach (var collection in inventory.itemCollectionGroup.collections)
                {
                    if (ui.collectionName == collection.ToString())
                    {
                        ui.collection = collection;
                    }
                }
            }
        }

        private void Update()
        {
            ITrigger best = FindBestTrigger();
            // A trigger destroyed while faced also counts as a change.
            if (!ReferenceEquals(best, _bestTriggerInRange))
            {
                _bestTriggerInRange = best;
                if (OnTriggerChanged != null)
                {
                    OnTriggerChanged(best);
                }
            }
        }

        /// <summary>
        /// Raises OnTriggerChanged again for the current trigger, so its prompt shows the new state.
        /// </summary>
        public void RefreshTrigger()
        {
            if (OnTriggerChanged != null)
            {
                OnTriggerChanged(bestTriggerInRange);
            }
        }

        /// <summary>
        /// Of the triggers this player can use and is within the use range of, the one nearest to
        /// the camera's forward, within facingAngle.
        /// </summary>
        private ITrigger FindBestTrigger()
        {
            Camera viewCamera = Camera.main;
            Transform view = viewCamera != null ? viewCamera.transform : transform;

            Trigger best = null;
            float bestAngle = facingAngle;
            foreach (Trigger trigger in FindObjectsOfType<Trigger>())
            {
                if (!trigger.isActiveAndEnabled || !trigger.CanUse(this))
                {
                    continue;
                }

                // CanUse skips the range check in god mode; the range still decides what is faced.
                TriggerRangeHandler range = trigger.GetComponentInChildren<TriggerRangeHandler>(true);
                if (range != null && !range.IsCharacterInRange(this))
                {
                    continue;
                }

                float angle = Vector3.Angle(view.forward, trigger.transform.position - view.position);
                if (angle <= bestAngle)
                {
                    best = trigger;
                    bestAngle = angle;
                }
            }

            return best;
        }
    }
}
