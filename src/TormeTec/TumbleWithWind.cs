/*
 * Each physics step, pushes this object's rigidbody along with the wind and destroys the object
 * once it drifts far from the airship.
 */
using UnityEngine;

namespace TormeTec
{
    public class TumbleWithWind : MonoBehaviour
    {
        /// <summary>
        /// Must be set before the first physics step, as it is read every step.
        /// </summary>
        [HideInInspector] public Transform airship;

        private Rigidbody rb;

        public float distanceFromAirshipDespawn = 800;

        void Start()
        {
            rb = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            // Acceleration mode ignores mass, so a wind of 10 gives a push of 5 to any body.
            rb.AddForce(Wind.instance.Velocity * 0.5f, ForceMode.Acceleration);

            // despawn when it gets far from the player in the air ship
            if (Vector3.Distance(airship.position, transform.position) >= distanceFromAirshipDespawn)
            {
                Destroy(gameObject);
            }
        }
    }
}
