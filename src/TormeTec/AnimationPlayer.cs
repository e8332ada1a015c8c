/*
 * Fires the Animator's "Activate" trigger on the server whenever this object's trigger is used,
 * optionally only the first time. Releasing the trigger does nothing beyond the server check.
 */
using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec
{
    public class AnimationPlayer : NetworkBehaviour, ITriggerCallbacks
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private bool firstTriggerOnly;

        /// <summary>
        /// Set on the first use and never cleared, so with firstTriggerOnly set, every later use is
        /// ignored.
        /// </summary>
        private bool triggered;

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;

            if (firstTriggerOnly && triggered)
                return;

            animator.SetTrigger("Activate");
            triggered = true;
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;
        }
    }
}
