/*
 * Steers an enemy toward a bait object on each physics step. When the bait moves it sets a new
 * path, and when the path is blocked it turns the enemy to face the bait. Once the bait is missing
 * or no longer baiting, the enemy is sent back to exploring. If SetBait has not been called, the
 * first FixedTick does that at once.
 */
using UnityEngine;

namespace TormeTec
{
    public class BaitedState : State<EnemyController>
    {
        private Bait bait;

        public BaitedState(EnemyController owner) : base(owner)
        {
        }

        public void SetBait(Bait bait)
        {
            this.bait = bait;
        }

        public override void OnStateEnter()
        {
            Debug.Log("Enemy - Baited");
            base.OnStateEnter();
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        public override void Tick()
        {
        }

        public override void FixedTick()
        {
            if (bait == null || !bait.IsBaiting)
            {
                owner.Server_Explore(false);
                return;
            }
            // A new path is only set when the bait is more than 0.1 units from the current
            // destination, so a still bait does not cause a new path every step.
            if (Vector3.Distance(bait.transform.position, owner.CurrentDestination) > 0.1f)
            {
                owner.Server_SetDestination(bait.transform.position, true, true);
            }
            if (owner.BlockedFromDestination && !owner.IsRotating)
            {
                float angle = owner.GetRotationTo(bait.transform.position);
                // Angles of 1 degree or less are ignored, so the enemy does not keep making tiny
                // turns.
                if (Mathf.Abs(angle) > 1f)
                {
                    owner.Server_SetRotationTarget(angle);
                }
            }
        }
    }
}
