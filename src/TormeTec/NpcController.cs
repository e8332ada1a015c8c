/*
 * Tracks an NPC's pose and dead state and drives its Animator through an integer "Action" plus
 * "ActionTrigger", a "Talking" integer and a death trigger. Start picks a random starting pose.
 * SetLookTarget starts or stops a coroutine that turns the NPC toward the target while it stands.
 * TakeDamage plays effects and then kills the NPC. Save and Restore carry the name and the dead
 * flag, but Restore only acts on the dead flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TormeTec
{
    /// <summary>
    /// Serializes and restores NPC state
    /// </summary>
    public class NpcController : MonoBehaviour
    {
        public string npcName;
        
        /// <summary>
        /// Any mix of these may be set. Start picks one of the set poses at random, and falls back
        /// to standing when none is set.
        /// </summary>
        [SerializeField] private bool startStanding;
        [SerializeField] private bool startSitting;
        [SerializeField] private bool startLaying;
        
        /// <summary>
        /// Maximum turn, in degrees per second, passed to RotateTowards once it is scaled by the
        /// frame time.
        /// </summary>
        [SerializeField] private float rotationSpeed;
        
        [SerializeField] private AudioClip deathSound;
        [SerializeField] private float deathVolume;
        [SerializeField] private ParticleSystem bloodsplatFX;
        
        /// <summary>
        /// Nothing shown ever clears this. Once it is set, talking, trading, look targeting and
        /// damage all return early.
        /// </summary>
        public bool IsDead { get; private set; }

        /// <summary>
        /// Set in Start to the starting pose; after that only the StandUp, Sit and LayDown
        /// branches of DoAnimation change it.
        /// </summary>
        private NpcAnimation bodyPosition;
        
        private Animator animator;
        private Transform lookTarget;
        private Coroutine lookAtTargetCoroutine;

        /// <summary>
        /// Only StandUp, Sit and LayDown are stored as poses; the other values are one-shot
        /// animations.
        /// </summary>
        enum NpcAnimation
        {
            Yes,
            No,
            LayDown,
            Sit,
            StandUp,
            Talk,
            Die,
            Activate
        }
        
        [System.Serializable]
        public class SaveData
        {
            public string name;
            public bool isDead;
        }
        
        void Start()
        {
            animator = GetComponentInChildren<Animator>();
            
            var possibleStartingPositions = new List<NpcAnimation>();
            if (startSitting)
                possibleStartingPositions.Add(NpcAnimation.Sit);
            if (startLaying)
                possibleStartingPositions.Add(NpcAnimation.LayDown);
            // Example: with sitting and standing both set the list is {Sit, StandUp}, and each has
            // a half chance. With nothing set the list is {StandUp}.
            if (startStanding || possibleStartingPositions.Count == 0)
                possibleStartingPositions.Add(NpcAnimation.StandUp);
            
            var randomStartingPosition = possibleStartingPositions[Random.Range(0, possibleStartingPositions.Count)];

            // A standing start only records the pose. Other poses go through DoAnimation so the
            // Animator action fires.
            if (randomStartingPosition != NpcAnimation.StandUp)
                DoAnimation(randomStartingPosition);
            else
                bodyPosition = NpcAnimation.StandUp;
        }

        public SaveData Save()
        {
            return new SaveData{name = npcName, isDead = IsDead};
        }

        public void Restore(SaveData data)
        {
            // Die runs the death trigger on the restored NPC.
            if (data.isDead)
                Die();
        }
        
        public void SayToPlayer(PlayerController player, string speech)
        {
            if (IsDead) return;
            // Talk time in seconds, never under 5. A 120-character speech gives 10, and a
            // 30-character one gives 2.5, which is raised to 5.
            var talkTime = Mathf.Max(5f, speech.Length / 12f);
            StartCoroutine(Talk());
            player.SetStoryMessage(speech, true, talkTime, true);
        }
        
        public void TradeToPlayer(PlayerController player, string speech)
        {
            if (IsDead) return;
            var talkTime = Mathf.Max(5f, speech.Length / 12f);
            DoAnimation(NpcAnimation.Activate);
            player.SetStoryMessage(speech, true, talkTime, true);
        }

        public void SetLookTarget(Transform target, bool stand = false)
        {
            if (IsDead) return;
            
            if (target != null)
            {
                lookTarget = target;
                // Only one look coroutine runs at a time. A new target while it runs just replaces
                // lookTarget.
                if (lookAtTargetCoroutine == null)
                    lookAtTargetCoroutine = StartCoroutine(LookAtTarget());
            }
            else
            {
                lookTarget = null;
                if (lookAtTargetCoroutine != null)
                {
                    StopCoroutine(lookAtTargetCoroutine);
                    lookAtTargetCoroutine = null;
                }
            }

            // Stand applies whether or not a target was given.
            if (stand)
                DoAnimation(NpcAnimation.StandUp);
        }

        public void TakeDamage(int damage, Vector3 hitPosition, Quaternion hitRotation)
        {
            if (IsDead) return;
            AudioSource.PlayClipAtPoint(deathSound, transform.position, deathVolume);
            bloodsplatFX.transform.position = hitPosition;
            bloodsplatFX.transform.rotation = hitRotation;
            bloodsplatFX.Play();
            Die();
        }

        void Die()
        {
            // IsDead is set first so the look coroutine's loop stops at its next check.
            IsDead = true;
            DoAnimation(NpcAnimation.Die);
        }

        void DoAnimation(NpcAnimation animation)
        {
            switch (animation)
            {
                case NpcAnimation.StandUp:
                    // Rising reuses the action number that went down (0 for Sit, 1 for LayDown).
                    // From any other pose no action fires.
                    if (bodyPosition == NpcAnimation.Sit)
                        DoAnimationAction(0);
                    else if (bodyPosition == NpcAnimation.LayDown)
                        DoAnimationAction(1);
                    bodyPosition = NpcAnimation.StandUp;
                    break;
                
                case NpcAnimation.Sit:
                    DoAnimationAction(0);
                    bodyPosition = NpcAnimation.Sit;
                    break;

                case NpcAnimation.LayDown:
                    DoAnimationAction(1);
                    bodyPosition = NpcAnimation.LayDown;
                    break;
                
                case NpcAnimation.Activate:
                    DoAnimationAction(3);
                    break;
                
                case NpcAnimation.No:
                    DoAnimationAction(7);
                    break;
                
                case NpcAnimation.Yes:
                    DoAnimationAction(8);
                    break;

                case NpcAnimation.Talk:
                    // The integer Random.Range excludes its upper bound, so this picks a value
                    // from 1 to 8.
                    animator.SetInteger("Talking", Random.Range(1, 9));
                    break;
                
                case NpcAnimation.Die:
                    animator.SetTrigger("Death1Trigger");
                    break;
            }
        }

        void DoAnimationAction(int action)
        {
            // The integer is set before the trigger so the transition it fires reads the new
            // action.
            animator.SetInteger("Action", action);
            animator.SetTrigger("ActionTrigger");
        }

        IEnumerator LookAtTarget()
        {
            while (!IsDead)
            {
                if (bodyPosition == NpcAnimation.StandUp) //look at player if standing
                {
                    var direction = (lookTarget.position - transform.position).normalized;
                    // Zeroing the height keeps the turn to yaw only.
                    direction.y = 0;
                    var lookRotation = Quaternion.LookRotation(direction);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, rotationSpeed * Time.deltaTime);
                    // While standing the NPC turns once per frame; in other poses it polls once a
                    // second.
                    yield return new WaitForEndOfFrame();
                }
                else
                    yield return new WaitForSeconds(1);
            }
        }

        IEnumerator Talk()
        {
            DoAnimation(NpcAnimation.Talk);
            yield return new WaitForSeconds(0.25f);
            // Resetting Talking to 0 a quarter second after the random value leaves the Animator
            // to finish the talk clip.
            animator.SetInteger("Talking", 0);
        }
    }
}
