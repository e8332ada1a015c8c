/*
 * A trigger volume that, while the player is inside, overrides or silences the ambient sound, can
 * block attacks on the player and can turn off the sun. A count of player colliders makes the
 * first one entering apply these effects and the last one leaving undo them through
 * ReturnToNormal.
 */
using UnityEngine;

namespace TormeTec
{
    public class AmbientArea : MonoBehaviour
    {
        public bool noAmbientSound;
        public bool noMusic;
        public AudioClip sound;
        public float volume;
        public bool turnOffSun;
        public bool preventSeekerAttack = true;
        /// <summary>
        /// Counting colliders makes a player with several colliders trigger the area only once.
        /// </summary>
        private int playerCollidersInside;

        public void ReturnToNormal()
        {
            playerCollidersInside = 0;

            if (sound != null || noAmbientSound)
                    Ambience.instance.ClearAmbientOverride();

            // Checking that the sun is off keeps a second call from rotating it back twice.
            if (turnOffSun && !RenderSettings.sun.enabled)
            {
                RenderSettings.sun.transform.Rotate(new Vector3(90f, 0f, 0f), Space.World);
                RenderSettings.sun.enabled = true;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
                return;

            ++playerCollidersInside;

            if (playerCollidersInside > 1)
                return;

            if (sound != null)
                Ambience.instance.SetAmbientOverride(sound, volume, noMusic);
            else if (noAmbientSound)
                Ambience.instance.SetAmbientOverride(null, 0, noMusic);

            if (preventSeekerAttack)
                other.GetComponent<PlayerController>().cantBeAttacked = true;

            if (turnOffSun)
            {
                // The sun is turned 90 degrees about the world X axis and disabled; ReturnToNormal
                // reverses both.
                RenderSettings.sun.transform.Rotate(new Vector3(-90f, 0f, 0f), Space.World);
                RenderSettings.sun.enabled = false;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
                return;

            --playerCollidersInside;

            if (playerCollidersInside > 0)
                return;

            if (preventSeekerAttack)
                other.GetComponent<PlayerController>().cantBeAttacked = false;

            ReturnToNormal();
        }
    }
}
