/*
 * Plays a lure sound for a set time while registering itself with the seeker alert system about
 * once per second, then fades out and destroys its object. It starts either right away in Start or
 * on its first collision, depending on activatedByCollision. After an optional fuse delay it plays
 * the AudioSource on the same object, and after the last registration a second coroutine lowers
 * the volume over one second and then destroys the object.
 */
using System.Collections;
using UnityEngine;

namespace TormeTec
{
    public class Bait : MonoBehaviour
    {
        public float fuseTime;
        public bool causesAttack;
        public bool activatedByCollision = true;
        public float baitTime = 10f;
        public bool IsBaiting { get; private set; }
        private bool hasActivated;
        private int volumeChangesPerSecond = 15;

        void Start()
        {
            if(!activatedByCollision)
            {
                StartCoroutine(DoBait());
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if(!activatedByCollision || hasActivated)
            {
                return;
            }

            StartCoroutine(DoBait());
        }

        private IEnumerator DoBait()
        {
            // Set before the fuse wait, so collisions during the fuse cannot start a second
            // DoBait.
            hasActivated = true;
            if(fuseTime > 0f)
            {
                yield return new WaitForSeconds(fuseTime);
            }

            var audioSource = GetComponent<AudioSource>();
            audioSource.Play();
            IsBaiting = true;
            // With baitTime 10 the loop registers at 9, 8, … 1 (nine times, one second apart), and
            // the call after the loop adds a tenth; the one-second fade then brings the total to
            // about ten seconds.
            var baitTimeLeft = baitTime - 1f;
            while (baitTimeLeft > 0f)
            {
                SeekerAlertSystem.instance.Server_RegisterBait(this);
                yield return new WaitForSeconds(1f);
                baitTimeLeft--;
            }

            SeekerAlertSystem.instance.Server_RegisterBait(this);
            StartCoroutine(FadeAudioSourceAndDestroy(audioSource, 1f, 0f));
        }


        private IEnumerator FadeAudioSourceAndDestroy(AudioSource source, float duration, float targetVolume)
        {
            // With 15 changes per second and a duration of 1, steps is 15, each wait is about
            // 0.067 s and each step removes a fifteenth of the starting volume; the loop runs from
            // 1, so 14 steps are applied before Stop ends the sound.
            var steps = (int)(volumeChangesPerSecond * duration);
            var waitTime = duration / steps;
            var stepSize = (targetVolume - source.volume) / steps;

            for (int i = 1; i < steps; i++)
            {
                source.volume += stepSize;
                yield return new WaitForSeconds(waitTime);
            }
            source.Stop();
            Destroy(gameObject);
        }
    }
}
