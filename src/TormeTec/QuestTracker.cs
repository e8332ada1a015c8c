/*
 * Base for quest trackers. Each subclass saves its state as a QuestTrackerSaveData subclass,
 * restores from it, activates its objects, and reports completion for a player. The shared
 * activated flag goes into every save.
 */
using UnityEngine;

namespace TormeTec
{
    public abstract class QuestTracker : MonoBehaviour
    {
        [System.Serializable]
        public abstract class QuestTrackerSaveData
        {
            public bool activated;
        }

        protected bool activated;

        public abstract QuestTrackerSaveData Save();

        public abstract void Restore(QuestTrackerSaveData data);

        public abstract void Activate();
        public abstract bool TryToComplete(PlayerController player);
    }
}
