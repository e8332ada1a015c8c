/*
 * Server-side noise maker. Using its trigger registers an alert noise of level alertNoise at its
 * position with SeekerAlertSystem and plays one randomly chosen clip there. With firstTriggerOnly
 * set, this happens just once.
 */
using Devdog.General2;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
	public class SoundPlayer : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
	{
        [SerializeField]
        private AudioClip[] sounds;
        [SerializeField]
        private float volume;
        [SerializeField]
        private string message;
        [SerializeField]
        private NoiseLevel alertNoise;
        [SerializeField]
        private bool firstTriggerOnly;

        /// <summary>
        /// Set after each use that plays a sound, and read only when firstTriggerOnly is on.
        /// </summary>
        private bool triggered;

		public string GetMessage(PlayerController player)
				{
			return message;
		}

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            if (firstTriggerOnly && triggered)
            {
                return;
            }

            SeekerAlertSystem.instance.Server_RegisterNoise(transform.position, alertNoise);
            // Random.Range with int bounds excludes the upper bound, so the index stays inside
            // sounds.
            AudioSource.PlayClipAtPoint(sounds[Random.Range(0, sounds.Length)], transform.position, volume);
            triggered = true;
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
            {
                return;
            }
        }
    }
}
