/*
 * Enemy state run on fixed steps. It turns steady sight of a chase target into a chase, seeks any
 * newly heard noise, and otherwise wanders to random points near the player, held near an anchor.
 * OnStateEnter resets the timers and records the noise position. FixedTick makes every decision.
 * SetNewDestination queues a delayed move through the owner's WaitThenDo, and OnStateExit stops
 * any queued move. The actionPending flag is shared between FixedTick and the delayed callback, so
 * at most one move is queued, and a sighting cancels it. When the lost-player timer runs out, the
 * enemy despawns.
 */
using System;
using UnityEngine;

namespace TormeTec
{
    public partial class ExploreState : State<EnemyController>
    {
        private Transform player;
        private Vector3 anchorPosition;
        private float exploreRadiusAroundAnchor;
        private float exploreRadiusAroundPlayer;
        private float timeBeforeMoving;
        private float targetDetectionTime;
        private float timeUntilLostPlayer;
        /// <summary>
        /// Seconds during which sighting drains detection five times faster; it is set by
        /// SetCanInstantDetect and cleared only on exit, not on enter.
        /// </summary>
        private float instantDetectionTimeLeft;
        /// <summary>
        /// True until the first wander move after entering, which skips the timeBeforeMoving delay.
        /// </summary>
        private bool firstMove;
        /// <summary>
        /// Set while a wander move is queued; clearing it makes the queued callback return without
        /// moving.
        /// </summary>
        private bool actionPending;
        /// <summary>
        /// Noise position captured on entry; any later difference from owner.LastHeardNoise
        /// triggers a seek.
        /// </summary>
        private Vector3 lastHeardNoise;
        /// <summary>
        /// Counts down from targetDetectionTime while a target is seen and back up while none is;
        /// reaching 0 means spotted.
        /// </summary>
        private float targetDetectionTimeLeft;
        private float timeUntilLostPlayerLeft;
        private Coroutine setNewDestinationCoroutine;

        public ExploreState(
            EnemyController owner,

            float timeBeforeMoving,
            float exploreRadiusAroundPlayer,
            float targetDetectionTime,
            float timeUntilLostPlayer,
            Vector3 anchorPosition,
            float exploreRadiusAroundAnchor,
            Transform player
        ) : base(owner)
        {
            this.player = player;

            this.anchorPosition = anchorPosition;
            this.exploreRadiusAroundAnchor = exploreRadiusAroundAnchor;

            this.exploreRadiusAroundPlayer = exploreRadiusAroundPlayer;
            this.timeBeforeMoving = timeBeforeMoving;
            this.targetDetectionTime = targetDetectionTime;
            this.timeUntilLostPlayer = timeUntilLostPlayer;
        }

        /// <summary>
        /// Grants three seconds of fast detection, which FixedTick counts down.
        /// </summary>
        public void SetCanInstantDetect()
        {
            instantDetectionTimeLeft = 3f;
        }

        public override void OnStateEnter()
        {
            Debug.Log("Enemy - Exploring");
            base.OnStateEnter();

            firstMove = true;
            actionPending = false;

            lastHeardNoise = owner.LastHeardNoise;
            // Detection starts full on every entry, so the bar computed below starts at 0.
            targetDetectionTimeLeft = targetDetectionTime;
            timeUntilLostPlayerLeft = timeUntilLostPlayer;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // Stops a queued wander move so its callback cannot set a destination after the state
            // is left.
            if (setNewDestinationCoroutine != null)
            {
                owner.Stop(setNewDestinationCoroutine);
            }

            instantDetectionTimeLeft = 0f;
        }

        /// <summary>
        /// Empty; all per-step work runs in FixedTick.
        /// </summary>
        public override void Tick()
        {
        }

        public override void FixedTick()
        {
            // Clamping with Mathf.Max lands exactly on 0, which is what lets the later == 0f
            // despawn test fire.
            if (timeUntilLostPlayerLeft > 0f)
            {
                timeUntilLostPlayerLeft = Mathf.Max(
                    0f,
                    timeUntilLostPlayerLeft - Time.fixedDeltaTime
                );
            }

            if (instantDetectionTimeLeft > 0f)
            {
                instantDetectionTimeLeft = Mathf.Max(
                    0f,
                    instantDetectionTimeLeft - Time.fixedDeltaTime
                );
            }

            var chaseTarget = owner.Server_LookForChaseTarget();
            if (chaseTarget != null)
            {
                // Seeing a target cancels any queued wander move through the callback's
                // actionPending check.
                actionPending = false;

                // The drain is five times faster when instant detection is active or the target is
                // within 10 units. With targetDetectionTime 2 and a fixedDeltaTime of 0.02, a near
                // target drains 0.1 per step, taking 20 steps (0.4 s), while a far one takes 100
                // steps (2 s).
                if (
                    instantDetectionTimeLeft > 0f
                    || Vector3.Distance(owner.transform.position, chaseTarget.position) <= 10f
                )
                {
                    targetDetectionTimeLeft = Mathf.Max(
                        0f,
                        targetDetectionTimeLeft - 5f * Time.fixedDeltaTime
                    );
                }
                else
                {
                    targetDetectionTimeLeft = Mathf.Max(
                        0f,
                        targetDetectionTimeLeft - Time.fixedDeltaTime
                    );
                }

                if (targetDetectionTimeLeft <= 0f)
                {
                    Debug.Log("Enemy - Exploring - Spotted chase target");

                    owner.SetPlayerDetectionBar(1f);

                    owner.Server_ChaseTarget(true);
                }
                else
                {
                    // The bar shows the drained fraction; for example, 1.5 left of 2 gives 0.25.
                    owner.SetPlayerDetectionBar(1f - targetDetectionTimeLeft / targetDetectionTime);
                }
            }
            else if (targetDetectionTimeLeft < targetDetectionTime)
            {
                // With no target in view, detection refills at real-time rate up to full and the
                // bar falls back; while it refills, the noise and wander branches below are
                // skipped.
                targetDetectionTimeLeft = Mathf.Min(
                    targetDetectionTime,
                    targetDetectionTimeLeft + Time.fixedDeltaTime
                );
                owner.SetPlayerDetectionBar(1f - targetDetectionTimeLeft / targetDetectionTime);
            }
            else if (!lastHeardNoise.Equals(owner.LastHeardNoise))
            {
                // Reached only once detection has fully refilled; a noise position different from
                // the one captured on entry sends the enemy to seek it.
                owner.Server_SeekTarget(false, owner.LastHeardNoise);
            }
            else
            {
                // The despawn test runs only in this idle branch, so it waits while a target is
                // seen, detection refills or a new noise is sought.
                if (timeUntilLostPlayerLeft == 0f)
                {
                    owner.Server_Despawn();
                    SeekerAlertSystem.instance.Server_SeekerDespawned(false, true);
                }

                // actionPending keeps the waiting owner from queuing a second move while the delay
                // runs.
                if (owner.IsWaiting && !actionPending)
                {
                    actionPending = true;

                    SetNewDestination();
                }
            }
        }

        private void SetNewDestination()
        {
            var timeToWait = timeBeforeMoving;
            // The first move after entry is immediate; later moves wait timeBeforeMoving.
            if (firstMove)
            {
                timeToWait = 0f;

                firstMove = false;
            }

            setNewDestinationCoroutine = owner.WaitThenDo(
                timeToWait,
                () =>
                {
                    // Bails out if a sighting cleared actionPending during the delay.
                    if (!actionPending)
                        return;

                    // Picks a random point within exploreRadiusAroundPlayer on the horizontal
                    // plane around the player, keeping the player's height. With radius 10 and a
                    // unit-circle sample of (0.3, -0.5), the offset is (3, 0, -5).
                    var circle = exploreRadiusAroundPlayer * UnityEngine.Random.insideUnitCircle;
                    var newPosition = player.position + new Vector3(circle.x, 0, circle.y);

                    // Resamples at most five times to land within exploreRadiusAroundAnchor of the
                    // anchor; if every sample misses, the last one is used anyway.
                    int iterations = 0;
                    while (Vector3.Distance(newPosition, anchorPosition) > exploreRadiusAroundAnchor)
                    {
                        circle = exploreRadiusAroundPlayer * UnityEngine.Random.insideUnitCircle;
                        newPosition = player.position + new Vector3(circle.x, 0, circle.y);

                        iterations++;

                        if (iterations == 5)
                            break;
                    }

                    owner.Server_SetDestination(newPosition, false, true);

                    // Clearing the flag lets FixedTick queue the next move once the owner is
                    // waiting again.
                    actionPending = false;
                    setNewDestinationCoroutine = null;
                }
            );
        }
    }
}
