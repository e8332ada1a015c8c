using System;
using System.Collections;
using Devdog.General2;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// The seeker. On the server it runs one of its states (explore, seek, chase, flee, baited)
    /// each physics step, walks itself in straight lines toward the destination the state sets,
    /// attacks what it chases through its animator, and roars, defends, takes damage, despawns and
    /// dies through animations whose events (EnemyAnimationEvents) tell it when they are done.
    /// </summary>
    public class EnemyController : NetworkBehaviour
    {
        [Header("Exploring")]
        public float timeBeforeMoving = 3f;
        public float exploreRadiusAroundPlayer = 20f;
        public float exploreRadiusAroundAnchor = 50f;
        /// <summary>
        /// Seconds of exploring without seeing the player before the seeker despawns.
        /// </summary>
        public float timeUntilLostPlayer = 60f;
        /// <summary>
        /// Set by SeekerSpawner right after Instantiate, before the seeker is network spawned.
        /// </summary>
        public Vector3 exploreAnchor;

        [Header("Detection")]
        public float targetDetectionTime = 2f;
        public float sightRange = 30f;

        [Header("Movement")]
        public float walkSpeed = 3f;
        public float runSpeed = 6f;
        /// <summary>
        /// Degrees per second, for turning in place and for turning toward a destination.
        /// </summary>
        public float rotationSpeed = 180f;
        public float bodyRadius = 0.5f;
        public float bodyHeight = 2f;
        /// <summary>
        /// How far away from the player a shot seeker runs before it comes back to search.
        /// </summary>
        public float fleeDistance = 20f;

        [Header("Combat")]
        public int maxHealth = 10;
        public float attackDistance = 2.5f;
        /// <summary>
        /// Inactive child used as a template: each attack switches on a fresh copy, since a
        /// DamageCollider hurts only once.
        /// </summary>
        public DamageCollider damageCollider;

        [Header("Animation and sound")]
        public Animator animator;
        public AudioClip roarSound;
        public float roarVolume = 1f;

        // Ledges lower than this are stepped over, so the check in front starts above them.
        private const float stepHeight = 0.5f;
        private const float arrivalDistance = 0.1f;

        private ExploreState exploreState;
        private SeekState seekState;
        private ChaseState chaseState;
        private FleeState fleeState;
        private BaitedState baitedState;
        private State<EnemyController> currentState;

        private AudioSource audioSource;
        private int blockingMask;
        private int health;

        private Transform chaseTarget;
        private Bait bait;
        private float detectionBarValue;

        private bool isMoving;
        private bool running;
        private bool stopAtDestination;
        private float rotationRemaining;

        private bool defending;
        private bool spawnRoaring;
        private bool stunned;
        private bool attacking;
        private bool takingDamage;
        private bool despawnAfterRoar;
        private bool despawning;
        private bool dying;
        private GameObject activeDamageCollider;

        public Vector3 LastHeardNoise { get; private set; }
        public Vector3 CurrentDestination { get; private set; }
        /// <summary>
        /// True when the last move stopped at something solid in front; cleared by the next
        /// destination.
        /// </summary>
        public bool BlockedFromDestination { get; private set; }
        public bool IsMoving { get { return isMoving; } }
        public bool IsRotating { get { return Mathf.Abs(rotationRemaining) > 0.01f; } }
        /// <summary>
        /// Idle: not moving, not turning and not in the middle of an animation, and neither
        /// despawning nor dying.
        /// </summary>
        public bool IsWaiting { get { return !isMoving && !IsRotating && !Busy && !despawning && !dying; } }

        // While an action animation plays the seeker neither walks, turns nor attacks; its state
        // still runs.
        private bool Busy { get { return spawnRoaring || stunned || attacking || takingDamage; } }

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
            if (damageCollider == null)
            {
                damageCollider = GetComponentInChildren<DamageCollider>(true);
            }
            if (damageCollider != null)
            {
                damageCollider.gameObject.SetActive(false);
            }
            // Solid things the seeker cannot walk through; the ground (Terrain) is under it, and
            // a landed airship is what keeps it from a player on board.
            blockingMask = LayerMask.GetMask("Default", "Airship");
            health = maxHealth;
            CurrentDestination = transform.position;
        }

        /// <summary>
        /// Runs when NetworkServer.Spawn spawns the seeker, which SeekerSpawner does after setting
        /// exploreAnchor.
        /// </summary>
        public override void OnStartServer()
        {
            Transform player = PlayerManager.currentPlayer.transform;
            exploreState = new ExploreState(this, timeBeforeMoving, exploreRadiusAroundPlayer, targetDetectionTime, timeUntilLostPlayer, exploreAnchor, exploreRadiusAroundAnchor, player);
            seekState = new SeekState(this, targetDetectionTime);
            chaseState = new ChaseState(this);
            fleeState = new FleeState(this);
            baitedState = new BaitedState(this);
            CurrentDestination = transform.position;
            EnterState(exploreState);
        }

        private void FixedUpdate()
        {
            if (!isServer || despawning || dying || DsGameSettings.settings.paused) return;

            if (currentState != null)
            {
                currentState.FixedTick();
            }
            if (despawning || dying) return;

            if (!Busy)
            {
                if (!TryToAttack())
                {
                    Move();
                }
            }
            UpdateMovementAnimation();
        }

        private void LateUpdate()
        {
            if (!isServer || currentState == null) return;
            currentState.Tick();
        }

        #region States

        private void EnterState(State<EnemyController> state)
        {
            currentState = state;
            state.OnStateEnter();
        }

        private void ExitCurrentState()
        {
            if (currentState != null)
            {
                currentState.OnStateExit();
                currentState = null;
            }
            Server_ExitDefendState();
            // A bar left part way is hidden; a full one is already pulsing out.
            if (detectionBarValue > 0f && detectionBarValue < 1f)
            {
                SetPlayerDetectionBar(0f);
            }
        }

        /// <summary>
        /// justLostTarget opens ExploreState's three second window of fast detection.
        /// </summary>
        [Server]
        public void Server_Explore(bool justLostTarget)
        {
            if (!isServer || despawning || dying) return;
            ExitCurrentState();
            if (justLostTarget)
            {
                exploreState.SetCanInstantDetect();
            }
            EnterState(exploreState);
        }

        /// <summary>
        /// Searches from position; justLostTarget lets a player seen in the next three seconds be
        /// chased at once.
        /// </summary>
        [Server]
        public void Server_SeekTarget(bool justLostTarget, Vector3 position)
        {
            if (!isServer || despawning || dying) return;
            ExitCurrentState();
            seekState.SetInitialTarget(position);
            if (justLostTarget)
            {
                seekState.SetJustLostTarget();
            }
            EnterState(seekState);
        }

        /// <summary>
        /// spotted is true when the detection bar filled: the seeker roars before it runs. A
        /// target found again just after losing it is chased without the roar.
        /// </summary>
        [Server]
        public void Server_ChaseTarget(bool spotted)
        {
            if (!isServer || despawning || dying) return;
            ExitCurrentState();
            EnterState(chaseState);
            if (spotted)
            {
                Roar();
            }
        }

        [Server]
        public void Server_Baited(Bait bait)
        {
            if (!isServer || despawning || dying) return;
            // The bait registers once a second; the seeker is already on its way.
            if (currentState == baitedState && this.bait == bait) return;
            ExitCurrentState();
            this.bait = bait;
            baitedState.SetBait(bait);
            EnterState(baitedState);
        }

        [Server]
        public void Server_HeardNoise(Vector3 position, NoiseLevel noiseLevel)
        {
            if (!isServer) return;
            // The states compare this with the noise they last knew to decide whether to seek.
            LastHeardNoise = position;
        }

        /// <summary>
        /// Runs fleeDistance straight away from the player; FleeState then brings it back to
        /// search where it was hit.
        /// </summary>
        private void Flee()
        {
            Vector3 away = -transform.forward;
            if (PlayerManager.currentPlayer != null)
            {
                Vector3 fromPlayer = transform.position - PlayerManager.currentPlayer.transform.position;
                fromPlayer.y = 0f;
                if (fromPlayer.sqrMagnitude > 0.0001f)
                {
                    away = fromPlayer.normalized;
                }
            }
            ExitCurrentState();
            fleeState.SetFleeTarget(transform.position + away * fleeDistance);
            EnterState(fleeState);
        }

        #endregion

        #region Sight

        /// <summary>
        /// The player, when within sight range, alive and not protected (cantBeAttacked);
        /// otherwise null.
        /// </summary>
        [Server]
        public Transform Server_LookForChaseTarget()
        {
            chaseTarget = null;
            if (!isServer) return null;
            Player player = PlayerManager.currentPlayer;
            if (player == null) return null;
            PlayerController playerController = player.GetComponent<PlayerController>();
            if (playerController == null || playerController.IsDead || playerController.cantBeAttacked) return null;
            if (Vector3.Distance(transform.position, player.transform.position) > sightRange) return null;
            chaseTarget = player.transform;
            return chaseTarget;
        }

        /// <summary>
        /// Shows how close the seeker is to spotting the player on the HUD's alert bar: 0 hides
        /// it, 1 pulses it once and hides it.
        /// </summary>
        public void SetPlayerDetectionBar(float value)
        {
            detectionBarValue = value;
            if (HUD.instance == null) return;
            if (value >= 1f)
            {
                HUD.instance.DisplayAlertBar(1f);
                HUD.instance.HideAlertBar(true);
            }
            else if (value <= 0f)
            {
                HUD.instance.HideAlertBar(false);
            }
            else
            {
                HUD.instance.DisplayAlertBar(value);
            }
        }

        #endregion

        #region Movement

        /// <summary>
        /// Walks (or runs) in a straight line toward destination. With stopAtDestination false,
        /// as when chasing, it stops within reach of the destination instead of on it.
        /// </summary>
        [Server]
        public void Server_SetDestination(Vector3 destination, bool run, bool stopAtDestination)
        {
            if (!isServer || despawning || dying) return;
            CurrentDestination = destination;
            this.running = run;
            this.stopAtDestination = stopAtDestination;
            isMoving = true;
            rotationRemaining = 0f;
            BlockedFromDestination = false;
        }

        /// <summary>
        /// Turns in place by degrees (positive is clockwise seen from above), e.g. 360 for a
        /// full look around, or the result of GetRotationTo.
        /// </summary>
        [Server]
        public void Server_SetRotationTarget(float degrees)
        {
            if (!isServer || despawning || dying) return;
            isMoving = false;
            rotationRemaining = degrees;
        }

        /// <summary>
        /// Signed degrees about the vertical axis from the seeker's facing to position, in
        /// (-180, 180].
        /// </summary>
        public float GetRotationTo(Vector3 position)
        {
            Vector3 direction = position - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f) return 0f;
            return DeltaYaw(Yaw(transform.forward), Yaw(direction));
        }

        public Coroutine WaitThenDo(float seconds, Action action)
        {
            return StartCoroutine(DoAfter(seconds, action));
        }

        public void Stop(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }

        private IEnumerator DoAfter(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        private void Move()
        {
            float maxTurn = rotationSpeed * Time.fixedDeltaTime;
            if (isMoving)
            {
                Vector3 toDestination = CurrentDestination - transform.position;
                toDestination.y = 0f;
                float distance = toDestination.magnitude;
                float stopDistance = stopAtDestination ? arrivalDistance : attackDistance * 0.5f;
                if (distance <= stopDistance + 0.01f)
                {
                    isMoving = false;
                    return;
                }
                Vector3 direction = toDestination / distance;
                float turn = DeltaYaw(Yaw(transform.forward), Yaw(direction));
                transform.Rotate(0f, Mathf.Clamp(turn, -maxTurn, maxTurn), 0f, Space.World);
                if (IsBlocked(direction))
                {
                    isMoving = false;
                    BlockedFromDestination = true;
                    return;
                }
                float speed = running ? runSpeed : walkSpeed;
                transform.position += direction * Mathf.Min(speed * Time.fixedDeltaTime, distance - stopDistance);
            }
            else if (IsRotating)
            {
                float step = Mathf.Clamp(rotationRemaining, -maxTurn, maxTurn);
                transform.Rotate(0f, step, 0f, Space.World);
                rotationRemaining -= step;
            }
        }

        /// <summary>
        /// Whether a solid collider (layers Default and Airship) stands in the body-sized box just
        /// ahead. Colliders the seeker already stands in, such as its spawner, do not block.
        /// </summary>
        private bool IsBlocked(Vector3 direction)
        {
            Vector3 halfExtents = new Vector3(bodyRadius, (bodyHeight - stepHeight) * 0.5f, bodyRadius);
            Vector3 center = transform.position + Vector3.up * ((bodyHeight + stepHeight) * 0.5f);
            Quaternion orientation = Quaternion.LookRotation(direction);
            Collider[] here = Physics.OverlapBox(center, halfExtents, orientation, blockingMask, QueryTriggerInteraction.Ignore);
            Collider[] ahead = Physics.OverlapBox(center + direction * (bodyRadius * 2f), halfExtents, orientation, blockingMask, QueryTriggerInteraction.Ignore);
            foreach (Collider collider in ahead)
            {
                if (Array.IndexOf(here, collider) >= 0 || collider.CompareTag("Player") || collider.GetComponentInParent<EnemyController>() == this)
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        private void UpdateMovementAnimation()
        {
            bool walking = isMoving && !Busy;
            animator.SetBool("Walk", walking && !running);
            animator.SetBool("Run", walking && running);
            animator.SetBool("Turn", !isMoving && IsRotating && !Busy);
        }

        private void StopMoving()
        {
            isMoving = false;
            rotationRemaining = 0f;
            CurrentDestination = transform.position;
            if (animator != null)
            {
                animator.SetBool("Walk", false);
                animator.SetBool("Run", false);
                animator.SetBool("Turn", false);
            }
        }

        private static float Yaw(Vector3 direction)
        {
            return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }

        private static float DeltaYaw(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f) delta -= 360f;
            if (delta <= -180f) delta += 360f;
            return delta;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Attacks the chased player, or a bait that causes attacks, once it is within
        /// attackDistance.
        /// </summary>
        private bool TryToAttack()
        {
            Transform target = null;
            if (currentState == chaseState)
            {
                target = chaseTarget;
            }
            else if (currentState == baitedState && bait != null && bait.causesAttack)
            {
                target = bait.transform;
            }
            if (target == null || Vector3.Distance(transform.position, target.position) > attackDistance)
            {
                return false;
            }

            transform.Rotate(0f, GetRotationTo(target.position), 0f, Space.World);
            StartAction();
            attacking = true;
            animator.SetTrigger("Attack");
            if (damageCollider != null)
            {
                Transform template = damageCollider.transform;
                activeDamageCollider = Instantiate(damageCollider.gameObject, template.position, template.rotation, template.parent);
                activeDamageCollider.SetActive(true);
            }
            return true;
        }

        /// <summary>
        /// A new action animation replaces the one playing, whose finished event then never
        /// comes, so its flags end here.
        /// </summary>
        private void StartAction()
        {
            spawnRoaring = false;
            stunned = false;
            attacking = false;
            takingDamage = false;
            if (activeDamageCollider != null)
            {
                Destroy(activeDamageCollider);
                activeDamageCollider = null;
            }
        }

        /// <summary>
        /// The roar while SeekerSpawner plays its "Cast Spell" trigger; the seeker stands until
        /// the clip ends (Server_RoarAnimationFinished).
        /// </summary>
        public void SpawnRoar()
        {
            PlayRoarSound();
            StartAction();
            spawnRoaring = true;
        }

        /// <summary>
        /// The roar at the end of a fruitless search; the seeker stands, stunned, until the clip
        /// ends (Server_StunAnimationFinished).
        /// </summary>
        public void FrustratedRoar()
        {
            Roar();
        }

        private void Roar()
        {
            PlayRoarSound();
            StartAction();
            stunned = true;
            animator.SetTrigger("Roar");
        }

        private void PlayRoarSound()
        {
            if (audioSource != null && roarSound != null)
            {
                audioSource.PlayOneShot(roarSound, roarVolume);
            }
        }

        /// <summary>
        /// The guard stance taken while blocked from the target; shots do not hurt in it.
        /// </summary>
        [Server]
        public void Server_EnterDefendState()
        {
            if (!isServer) return;
            defending = true;
            animator.SetBool("Defend", true);
        }

        [Server]
        public void Server_ExitDefendState()
        {
            if (!isServer || !defending) return;
            defending = false;
            animator.SetBool("Defend", false);
        }

        #endregion

        #region Animation events

        [Server]
        public void Server_RoarAnimationFinished()
        {
            if (!isServer) return;
            spawnRoaring = false;
        }

        [Server]
        public void Server_AttackAnimationFinished()
        {
            if (!isServer || !attacking) return;
            StartAction();
        }

        [Server]
        public void Server_StunAnimationFinished()
        {
            if (!isServer || !stunned) return;
            stunned = false;
            if (despawnAfterRoar)
            {
                Server_Despawn();
            }
        }

        [Server]
        public void Server_DamageAnimationFinished()
        {
            if (!isServer) return;
            takingDamage = false;
        }

        /// <summary>
        /// A turn lasts until its angle is reached or its clip ends, whichever comes first.
        /// </summary>
        [Server]
        public void Server_RotationAnimationFinished()
        {
            if (!isServer) return;
            rotationRemaining = 0f;
        }

        public void DespawnAnimationFinished()
        {
            if (!isServer) return;
            NetworkServer.Destroy(gameObject);
        }

        public void DeathAnimationFinished()
        {
            if (!isServer) return;
            // Destroys the seeker and leaves the trophy container where it fell.
            SeekerAlertSystem.instance.Server_SeekerFinishedDying(gameObject);
        }

        #endregion

        #region Endings

        /// <summary>
        /// The hunt is over: the seeker leaves, after a roar when the player died inside the
        /// location. The alert system clears its spawned flag when the player revives, so it does
        /// not hear of this despawn.
        /// </summary>
        [Server]
        public void Server_PlayerIsDead(bool playerInSpawner)
        {
            if (!isServer || despawning || dying) return;
            ExitCurrentState();
            StopMoving();
            if (playerInSpawner)
            {
                despawnAfterRoar = true;
                Roar();
            }
            else
            {
                Server_Despawn();
            }
        }

        /// <summary>
        /// Stops hunting and plays the despawn animation, after which the seeker is destroyed.
        /// The callers (ExploreState, SeekerAlertSystem's timer) tell the alert system themselves.
        /// </summary>
        [Server]
        public void Server_Despawn()
        {
            if (!isServer || despawning || dying) return;
            despawning = true;
            ExitCurrentState();
            StartAction();
            StopMoving();
            animator.SetTrigger("Despawn");
        }

        /// <summary>
        /// A revolver hit. The seeker staggers and flees from the player; at 0 health it dies,
        /// the alert system hears of it at once, and its trophy follows the death animation.
        /// </summary>
        [Server]
        public void Server_TakeDamage(int damage)
        {
            if (!isServer || despawning || dying || defending) return;
            health -= damage;
            if (health <= 0)
            {
                Die();
                return;
            }
            StartAction();
            takingDamage = true;
            animator.SetTrigger("Take Damage");
            Flee();
        }

        private void Die()
        {
            dying = true;
            ExitCurrentState();
            StartAction();
            StopMoving();
            animator.SetTrigger("Die");
            SeekerAlertSystem.instance.Server_SeekerDespawned(true, false);
        }

        #endregion
    }
}
