/*
 * Sends the enemy to a flee target on its first physics step. It then waits at least one second
 * and, once the enemy reports it is waiting, seeks back toward the position it stood at when the
 * state was entered. The flee target must be set before entry; otherwise the previously stored
 * target is used.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TormeTec
{
    public partial class FleeState : State<EnemyController>
    {
        private bool hasFled;
        private float minimumFleeTime;
        private Vector3 fleeTarget;
        private Vector3 afterFleeTarget;

        public FleeState(EnemyController owner) : base(owner)
        {
        }

        public void SetFleeTarget(Vector3 fleeTarget)
        {
            this.fleeTarget = fleeTarget;
        }

        public override void OnStateEnter()
        {
            Debug.Log("Enemy - Flee");
            hasFled = false;
            // The return point is captured on entry, before the enemy moves.
            afterFleeTarget = owner.transform.position;
            minimumFleeTime = 1f;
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
            // The destination is set only once per entry, not every step.
            if (!hasFled)
            {
                owner.Server_SetDestination(fleeTarget, true, true);
                hasFled = true;
            }
            else if (minimumFleeTime > 0f)
            {
                minimumFleeTime -= Time.fixedDeltaTime;
            }
            else
            {   
                // This runs on every step in which the enemy is waiting, so the seek can be issued
                // more than once.
                if (owner.IsWaiting)
                {
                    owner.Server_SeekTarget(true, afterFleeTarget);
                }
            }
        }
    }
}
