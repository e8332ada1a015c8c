/*
 * Plays a serialized particle effect while a Player-tagged collider is inside this trigger:
 * entering starts it, leaving stops it, and other colliders are ignored.
 */
using UnityEngine;

namespace TormeTec
{
    public class FxArea : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem fx;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            fx.Play();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            fx.Stop();
        }
    }
}
