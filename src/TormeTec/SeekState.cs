/*
 * Enemy state that searches after a target is lost or a noise is heard. Each FixedTick works down
 * a priority ladder and stops at the first step that applies: a visible target fills the detection
 * bar and may start a chase, otherwise the bar drains back; a new noise restarts the search and
 * sends the enemy there; a pending initial target is visited once; then, only while the owner is
 * waiting, the enemy turns a full circle, roars once, visits four random nearby points, and
 * finally switches to exploring. SetInitialTarget and SetJustLostTarget seed the search, and
 * OnStateExit clears what they set.
 */
using UnityEngine;

namespace TormeTec
{
    public class SeekState : State<EnemyController>
    {
        private bool hasDone360;
        private int waypointIndex;
        private float targetDetectionTime;
        private float targetDetectionTimeLeft;
        private float instantDetectionTimeLeft;
        private bool hasRoared;
        private Vector3 initialTarget;
        private Vector3 lastHeardNoise;
        private Vector3[] waypoints;

        public SeekState(EnemyController owner, float targetDetectionTime) : base(owner)
        {
            this.targetDetectionTime = targetDetectionTime;
            // positiveInfinity serves as the "no initial target" marker, tested with Equals before
            // the initial target is visited.
            initialTarget = Vector3.positiveInfinity;
        }

        public void SetInitialTarget(Vector3 target)
        {
            this.initialTarget = target;
        }

        public void SetJustLostTarget()
        {
            // For three seconds, seeing a target again starts a chase at once, skipping the
            // detection build-up.
            this.instantDetectionTimeLeft = 3f;
        }

        public override void OnStateEnter()
        {
            Debug.Log("Enemy - Seeking");
            base.OnStateEnter();
            this.hasDone360 = false;
            this.lastHeardNoise = owner.LastHeardNoise;
            this.waypointIndex = 0;
            // Detection starts from its full duration on every entry, while initialTarget and
            // instantDetectionTimeLeft are left as set, so values seeded before entry survive.
            this.targetDetectionTimeLeft = this.targetDetectionTime;
            this.hasRoared = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
            this.waypoints = null;
            this.initialTarget = Vector3.positiveInfinity;
            instantDetectionTimeLeft = 0f;
        }

        public override void Tick()
        {
        }

        public override void FixedTick()
        {
            if (instantDetectionTimeLeft > 0f)
            {
                // Counted down in fixed-step time and clamped at 0.
                instantDetectionTimeLeft = Mathf.Max(0, instantDetectionTimeLeft - Time.fixedDeltaTime);
            }

            Transform chaseTarget = owner.Server_LookForChaseTarget();
            if (chaseTarget != null)
            {
                Debug.Log("Enemy - Seeking - Spotted chase target");
                if (instantDetectionTimeLeft > 0f)
                {
                    owner.Server_ChaseTarget(false);
                    return;
                }
                else if (Vector3.Distance(owner.transform.position, chaseTarget.position) <= 10f)
                {
                    // Within 10 units detection drains three times as fast: with a
                    // targetDetectionTime of 2 and a fixed step of 0.02, a distant target takes
                    // 100 ticks and a near one about 34.
                    targetDetectionTimeLeft = Mathf.Max(0, targetDetectionTimeLeft - (3 * Time.fixedDeltaTime));
                }
                else
                {
                    targetDetectionTimeLeft = Mathf.Max(0, targetDetectionTimeLeft - Time.fixedDeltaTime);
                }
                if (targetDetectionTimeLeft <= 0f)
                {
                    owner.SetPlayerDetectionBar(1f);
                    owner.Server_ChaseTarget(true);
                }
                else
                {
                    // The bar shows the fraction already spent; with a duration of 2 and 0.5 left
                    // it reads 0.75.
                    owner.SetPlayerDetectionBar(1f - (targetDetectionTimeLeft / targetDetectionTime));
                }
                return;
            }

            // Once the target is out of sight, the bar refills at one unit per second, and no
            // search step runs until it is full again.
            if (targetDetectionTimeLeft < targetDetectionTime)
            {
                targetDetectionTimeLeft = Mathf.Min(targetDetectionTime, targetDetectionTimeLeft + Time.fixedDeltaTime);
                owner.SetPlayerDetectionBar(1f - (targetDetectionTimeLeft / targetDetectionTime));
                return;
            }

            // A changed LastHeardNoise on the owner restarts the whole sequence from the new
            // noise, dropping any initial target, turn, roar and waypoints.
            if (!lastHeardNoise.Equals(owner.LastHeardNoise))
            {
                Debug.Log("Enemy - Seeking - Seeking new noise");
                owner.Server_SetDestination(owner.LastHeardNoise, true, true);
                this.lastHeardNoise = owner.LastHeardNoise;
                this.initialTarget = Vector3.positiveInfinity;
                this.hasDone360 = false;
                hasRoared = false;
                waypoints = null;
                waypointIndex = 0;
                return;
            }

            // The initial target is issued once and then cleared, so later ticks move on down the
            // ladder.
            if (!this.initialTarget.Equals(Vector3.positiveInfinity))
            {
                Debug.Log("Enemy - Seeking - Seeking initial target");
                owner.Server_SetDestination(this.initialTarget, true, true);
                this.initialTarget = Vector3.positiveInfinity;
                return;
            }

            // The remaining steps advance only while owner.IsWaiting is true, and each issues one
            // order and returns, so every step gets its own tick.
            if (!owner.IsWaiting)
            {
                return;
            }

            if (!hasDone360)
            {
                Debug.Log("Enemy - Seeking - Doing initial 360");
                // Random.Range(0, 2) yields 0 or 1, choosing the turn direction with equal odds.
                owner.Server_SetRotationTarget(Random.Range(0, 2) == 0 ? -360f : 360f);
                this.hasDone360 = true;
                return;
            }

            if (!hasRoared)
            {
                Debug.Log("Enemy - Seeking - Frustrated roar");
                hasRoared = true;
                owner.FrustratedRoar();
                return;
            }

            // Waypoints are generated on the first waypoint step after the roar; a new noise
            // resets the index to 0, so a fresh set is made.
            if (waypointIndex == 0)
            {
                this.SetWaypoints();
            }

            if (waypointIndex < waypoints.Length)
            {
                Debug.Log("Enemy - Seeking - Seeking waypoint " + (waypointIndex + 1));
                owner.Server_SetDestination(waypoints[waypointIndex], false, true);
                waypointIndex++;
                return;
            }

            // Reached after all four waypoints have been issued.
            owner.Server_Explore(false);
        }


        /// <summary>
        /// Makes four points within 20 units of the owner's current position on the horizontal
        /// plane, keeping its height.
        /// </summary>
        private void SetWaypoints()
        {
            this.waypoints = new Vector3[4];
            for (var j = 0; j < this.waypoints.Length; j++)
            {
                Vector2 offset = 20f * Random.insideUnitCircle;
                this.waypoints[j] = this.owner.transform.position + new Vector3(offset.x, 0f, offset.y);
            }
        }
    }
}
