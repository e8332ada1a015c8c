/*
 * Moves a bird along its forward direction each physics step and destroys it once it is at least
 * the despawn distance from the airship. Start caches the required AudioSource and starts a
 * coroutine that plays the clip twice, each time after a random 15 to 30 second wait. OnDestroy
 * stops that coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TormeTec
{
    [RequireComponent(typeof(AudioSource))]
    public class Bird : MonoBehaviour
    {
        /// <summary>
        /// Hidden from the Inspector, so it has to be assigned from code before the first
        /// FixedUpdate, because every FixedUpdate reads its position.
        /// </summary>
        [HideInInspector]
        public Transform airship;

        public AudioClip sound;
        public float volume;

        public float speed = 13;
        private AudioSource audioSource;

        public float distanceFromAirshipDespawn = 800f;

        // Use this for initialization
        void Start()
        {
            audioSource = GetComponent<AudioSource>();
            StartCoroutine(DoPlaySound());
        }

        void FixedUpdate()
        {
            // Moves in world space by forward × speed × fixedDeltaTime. With speed 13 and a 0.02 s
            // step, that is 0.26 units per step.
            transform.Translate(transform.forward * speed * Time.fixedDeltaTime, Space.World);

            if (Vector3.Distance(airship.position, transform.position) >= distanceFromAirshipDespawn)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        IEnumerator DoPlaySound()
        {
            // There are two plays in total: the first comes 15–30 s after Start, and the second
            // 15–30 s after that, so 30–60 s after Start.
            yield return new WaitForSeconds(UnityEngine.Random.Range(15f, 30f));
            audioSource.PlayOneShot(sound, volume);
            yield return new WaitForSeconds(UnityEngine.Random.Range(15f, 30f));
            audioSource.PlayOneShot(sound, volume);
        }
    }
}
