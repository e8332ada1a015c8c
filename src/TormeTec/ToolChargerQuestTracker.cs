/*
 * Quest tracker that completes once the linked ToolCharger's charge count reaches chargesRequired.
 * Save stores the activated flag and the current charge count; Restore reactivates if needed and
 * writes the count back to the charger.
 */
using UnityEngine;

namespace TormeTec
{
    public class ToolChargerQuestTracker : QuestTracker
    {
        [System.Serializable]
        public class SaveData : QuestTrackerSaveData
        {
            public int chargeCount;
        }

        [SerializeField] ToolCharger toolCharger;
        [SerializeField] int chargesRequired;

        public override QuestTrackerSaveData Save()
        {
            return new SaveData
            {
                activated = activated,
                chargeCount = toolCharger.ChargeCount
            };
        }

        public override void Restore(QuestTrackerSaveData data)
        {
            SaveData saveData = data as SaveData;

            if (saveData.activated)
            {
                Activate();
            }

            // Restores the charges even when the tracker was not activated.
            toolCharger.SetCharges(saveData.chargeCount);
        }

        public override void Activate()
        {
            activated = true;
        }

        public override bool TryToComplete(PlayerController player)
        {
            // For example, with chargesRequired 3, a count of 3 or more completes and 2 does not;
            // a requirement of 0 or less completes at once, whether or not the tracker is
            // activated.
            return toolCharger.ChargeCount >= chargesRequired;
        }
    }
}
