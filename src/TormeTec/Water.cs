/*
 * Marks the player as in water while a Player-tagged collider is inside this trigger: the flag is
 * set on entry and cleared on exit, and other colliders are ignored.
 */
using UnityEngine;

namespace TormeTec
{
    public class Water : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if(other.CompareTag("Player"))
            {
                // The Player-tagged collider must have a MovementController on the same
                // GameObject.
                MovementController movementController = other.GetComponent<MovementController>();
                movementController.SetInWater(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                MovementController movementController = other.GetComponent<MovementController>();
                movementController.SetInWater(false);
            }
        }
    }
}
