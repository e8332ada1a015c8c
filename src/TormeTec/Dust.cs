/*
 * Aligns a particle system with the wind. It subscribes to the Wind's OnWindChanged in Start,
 * unsubscribes in OnDestroy, and each time the event fires it yaws this transform to match the new
 * wind direction. Show and Hide start or stop the particles only when they are not already in that
 * state.
 */
using UnityEngine;

namespace TormeTec
{
    public class Dust : MonoBehaviour
    {
        public Wind wind;
        public AirshipController airship;

        private ParticleSystem particles;

        // Use this for initialization
        void Start()
        {
            wind.OnWindChanged += wind_OnWindChanged;

            particles = GetComponent<ParticleSystem>();
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the wind from calling back into this component after it is
            // destroyed.
            wind.OnWindChanged -= wind_OnWindChanged;
        }

        public void Show()
        {
            if(particles.isStopped)
            {
                particles.Play();
            }
        }

        public void Hide()
        {
            if (particles.isPlaying)
            {
                particles.Stop();
            }
        }

        private void wind_OnWindChanged(Vector3 velocity)
        {
            // Atan2(x, z) gives the heading measured from +Z toward +X. For example, a velocity of
            // (1, 0, 0) gives 90°, and the +90 offset below makes the yaw 180°.
            float windAngle = Mathf.Atan2(velocity.x, velocity.z);

            transform.rotation = Quaternion.Euler(0, windAngle * Mathf.Rad2Deg + 90, 0);
        }
    }
}
