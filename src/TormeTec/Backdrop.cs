/*
 * Keeps this backdrop under the airship at ground level on each physics step. While the airship
 * moves, child meshes that start below their parent are slowly raised until none is below zero.
 */
using UnityEngine;

namespace TormeTec
{
    public partial class Backdrop : MonoBehaviour
    {
        public Transform airship;
        private float distanceTravelled = 0.0f;
        private bool startingBackdropRaised = false;
        private Vector3 newPosition;

        void FixedUpdate()
        {
            newPosition = airship.position;
            // Zeroing the height means only horizontal airship motion moves the backdrop.
            newPosition.y = 0;

            if (newPosition != transform.position)
            {
                distanceTravelled = Vector3.Distance(transform.position, newPosition);
                transform.position = newPosition;

                // Each sunken child rises 0.02 units per second, clamped at 0, so a child at -0.1
                // needs 5 s of movement. The flag stays false while any child is still below 0.
                if (!startingBackdropRaised)
                {
                    startingBackdropRaised = true;
                    Vector3 tempPosition;
                    MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer m in meshRenderers)
                    {
                        tempPosition = m.transform.localPosition;
                        if (tempPosition.y < 0)
                        {
                            tempPosition.y = Mathf.Min(0, tempPosition.y + 0.02f * Time.fixedDeltaTime);
                            m.transform.localPosition = tempPosition;
                            if (tempPosition.y < 0)
                                startingBackdropRaised = false;
                        }
                    }
                }
            }
        }
    }
}
