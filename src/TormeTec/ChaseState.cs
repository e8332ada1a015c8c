/*
 * Chases a target the enemy can see, setting a path to it and playing chase music. When sight is
 * lost, it waits until the enemy is neither moving nor rotating. It then seeks any noise heard
 * since the last sighting, or turns toward the last target if it is within 10 units. After 3
 * seconds of standing idle it gives up and explores. The noise position stored on entry and on
 * each sighting is the baseline for telling whether a new noise was heard.
 */
using System;
using UnityEngine;

namespace TormeTec
{
    public partial class ChaseState : State<EnemyController>
    {
        private Transform lastChaseTarget;
        private float timeUntilGiveUp;
        private bool targetSide;
        private float targetSideSwitchTime;
        private Vector3 lastHeardNoise;
        private Vector3 lastChasePosition;

        public ChaseState(EnemyController owner) : base(owner)
        {
        }

        public override void OnStateEnter()
        {
            Debug.Log("Enemy - Chasing");
            // Three seconds without sight before giving up; every sighting resets the timer to
            // this value.
            timeUntilGiveUp = 3f;
            targetSideSwitchTime = 0.75f;
            lastHeardNoise = owner.LastHeardNoise;
            base.OnStateEnter();
        }

        public override void OnStateExit()
        {
            // The remaining give-up time goes to StopChaseMusic; after a normal give-up it is zero
            // or below.
            Ambience.instance.StopChaseMusic(timeUntilGiveUp);
            base.OnStateExit();
        }

        public override void Tick()
        {
        }

        public override void FixedTick()
        {
            Transform visionTarget = owner.Server_LookForChaseTarget();
            if (visionTarget != null)
            {
                timeUntilGiveUp = 3f;
                lastChaseTarget = visionTarget;
                lastChasePosition = visionTarget.position;
                lastHeardNoise = owner.LastHeardNoise;

                // A new path is set only when the target has moved more than 0.25 units from the
                // current destination. Defend state is left and chase music is replayed only then
                // too, not on every sighted step.
                if (Vector3.Distance(lastChasePosition, owner.CurrentDestination) > 0.25f)
                {
                    owner.Server_ExitDefendState();
                    Ambience.instance.PlayChaseMusic();
                    owner.Server_SetDestination(lastChasePosition, true, false);
                }
                // When blocked and not already turning, the enemy enters defend state and faces
                // the target instead of walking.
                if (owner.BlockedFromDestination && !owner.IsRotating)
                {
                    owner.Server_EnterDefendState();
                    float angle = owner.GetRotationTo(lastChasePosition);
                    if (Mathf.Abs(angle) > 1f)
                    {
                        owner.Server_SetRotationTarget(angle);
                    }
                }
            }
            else
            {
                if (!owner.IsMoving && !owner.IsRotating)
                {
                    // A changed noise position means a noise arrived after the last sighting.
                    // Seeking it leaves the give-up timer as it is.
                    if (!lastHeardNoise.Equals(owner.LastHeardNoise))
                    {
                        owner.Server_SeekTarget(true, owner.LastHeardNoise);
                        return;
                    }
                    else if (lastChaseTarget != null && Vector3.Distance(lastChaseTarget.position, owner.transform.position) <= 10f)
                    {
                        float angle = owner.GetRotationTo(lastChaseTarget.position);
                        if (Mathf.Abs(angle) > 1f)
                        {
                            owner.Server_SetRotationTarget(angle);
                        }
                    }
                    // The timer counts down only while the enemy stands still. Time spent moving
                    // or turning does not count toward giving up.
                    timeUntilGiveUp -= Time.fixedDeltaTime;
                    if (timeUntilGiveUp <= 0f)
                    {
                        owner.Server_Explore(true);
                        return;
                    }
                }
            }
        }
    }
}
