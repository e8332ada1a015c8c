/*
 * Turns this object horizontally toward the current player every frame. When the player first
 * comes within 100 units, it enables the Animator and runs a coroutine that repeatedly fires the
 * "Front Legs Attack" trigger, then disables the Animator again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Devdog.General2;

namespace TormeTec
{
    public class RoarInRange : MonoBehaviour
    {
        Animator animator;

        bool hasRoared;

        private void Update()
        {
            Vector3 playerDirection = (PlayerManager.currentPlayer.transform.position - transform.position).normalized;
            // Zeroing y keeps the turn to a yaw, so the object never tilts toward a player above
            // or below it.
            playerDirection.y = 0;
            transform.rotation = Quaternion.LookRotation(playerDirection);
        }

        private void FixedUpdate()
        {
            // hasRoared is set on the first approach and never cleared, so leaving and returning
            // does not roar again.
            if(!hasRoared && Vector3.Distance(PlayerManager.currentPlayer.transform.position, transform.position) <= 100)
            {
                // The Animator is fetched here rather than in Start, and DoRoaring depends on this
                // assignment.
                animator = GetComponent<Animator>();
                animator.enabled = true;
                hasRoared = true;
                StartCoroutine(DoRoaring());
            }
        }

        IEnumerator DoRoaring()
        {
            int roars = 0;

            while(true)
            {
                animator.SetTrigger("Front Legs Attack");
                roars++;

                // The trigger fires six times, 3 seconds apart, and the animator is disabled 3
                // seconds after the last.
                if(roars > 5)
                {
                    yield return new WaitForSeconds(3);
                    animator.enabled = false;
                    break;
                }
                else
                {
                    yield return new WaitForSeconds(3);
                }
            }
        }
    }
}
