/*
 * Uses a trigger collider to call Server_Use on the ITrigger found on this object or a parent
 * whenever a Player enters or leaves. Entry handling has three inspector-chosen modes: fire on
 * every entry, fire on the first entry and then fire 15 seconds after each later entry, or ignore
 * entries until 120 seconds after the first one. The player and hasEntered fields are shared
 * between the collider callbacks and the delayed coroutines.
 */
using Devdog.General2;
using UnityEngine;
using System.Collections;

namespace TormeTec
{
    [RequireComponent(typeof(Collider))]
    public class DsUNetTriggerColliderUse : MonoBehaviour, ITriggerColliderUse
    {
        [SerializeField]
        private bool triggerOnEnter = true;
        [SerializeField]
        private bool triggerOnExit = false;

        [SerializeField]
        private bool triggerOnSecondEnterAfterDelay = false;

        [SerializeField]
        private bool subsequentTriggersHave15sDelay = false;

        private bool hasEntered = false;

        void Awake()
        {
            _trigger = GetComponentInParent<ITrigger>();

        }
        void Start()
        {
            Collider col = GetComponent<Collider>();
            // Forced on so that OnTriggerEnter and OnTriggerExit are raised.
            col.isTrigger = true;
        }

        Player player;
        void OnTriggerEnter(Collider other)
        {
            if ((triggerOnEnter == false) && (triggerOnSecondEnterAfterDelay == false))
            {
                return;
            }

            player = other.GetComponent<Player>();
            if (player != null)
            {
                // In this mode the first entry only starts a 120 s timer, and each entry before it
                // ends restarts it. Once the timer has run, every entry fires at once.
                if (triggerOnSecondEnterAfterDelay)
                {
                    if (hasEntered)
                    {
                        _trigger.Server_Use(player);
                    }
                    else
                    {
                         StopAllCoroutines();
                         StartCoroutine(DoWaitBeforeRegisteringSecondEnter());
                    }
                    
                }
                else
                {
                    // Later entries fire after 15 s. The coroutine reads the player field when it
                    // fires, so it uses whichever player entered most recently by then.
                    if (hasEntered && subsequentTriggersHave15sDelay)
                    {
                        StartCoroutine(TriggerAfterDelay(15));
                    }
                    else
                    {
                        hasEntered = true;
                        _trigger.Server_Use(player);
                    }
                }
                
            }
        }

        private ITrigger _trigger;

        IEnumerator TriggerAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            _trigger.Server_Use(player);
        }
        IEnumerator DoWaitBeforeRegisteringSecondEnter()
        {
            // Sets hasEntered without firing the trigger, so the next entry is the one that uses
            // it.
            yield return new WaitForSeconds(120f);
            hasEntered = true;
        }

        /// <summary>
        /// Exit fires at once whatever the entry mode, with no delay or once-only rule.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            if (!triggerOnExit)
            {
                return;
            }

            player = other.GetComponent<Player>();
            if (player != null)
            {
                _trigger.Server_Use(player);
            }
        }
    }
}
