/*
 * Networked door toggled through its trigger. On use, the server flips isOpen, drives the
 * Animator's IsOpen bool, plays a sound and registers noise with the SeekerAlertSystem. OpenDoor
 * and DoorAnimationFinished ask that system to update its graph around the door. Clients copy
 * isOpen into the animator when they start. A blocked door ignores use and shows a different
 * prompt until OpenDoor clears the block.
 */
using UnityEngine;
using UnityEngine.Networking;
using Devdog.General2;

namespace TormeTec
{
    [RequireComponent(typeof(DsUNetTrigger))]
    [RequireComponent(typeof(NetworkIdentity))]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(DsTriggerInputButtonHandler))]
    public class Door : NetworkBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
    {
        [SerializeField]
        public bool isOpen;

        /// <summary>
        /// While true, OnTriggerUsed returns early and GetMessage reports the door as blocked. In
        /// this class, only OpenDoor resets it.
        /// </summary>
        public bool isBlocked;

        [SerializeField]
        private AudioClip[] openSounds;
        [SerializeField]
        private AudioClip[] closeSounds;
        [SerializeField]
        private AudioClip[] creakSounds;

        private Animator animator;
        private AudioSource audioSource;

        [SerializeField]
        private float openVolume = 0.1f;
        [SerializeField]
        private float closeVolume = 0.1f;
        [SerializeField]
        private float creakVolume = 1f;

        private NoiseLevel openNoise = NoiseLevel.VeryLoud;
        private NoiseLevel creakNoise = NoiseLevel.Deafening;

        /// <summary>
        /// Chance per use of playing a creak instead of the open or close sound. A creak registers
        /// Deafening noise instead of VeryLoud.
        /// </summary>
        private float creakChance = 0.1f;

        private void Awake()
        {
            animator = GetComponent<Animator>();
            audioSource = GetComponent<AudioSource>();
        }

        public override void OnStartClient()
        {
            animator.SetBool("IsOpen", isOpen);
        }

        public string GetMessage(PlayerController player)
        {
            if (isBlocked)
            {
                return "The door is blocked";
            }

            return (isOpen ? "E to close" : "E to open");
        }

        /// <summary>
        /// Clears any block and toggles the door without registering noise, playing a clip from
        /// openSounds in either direction. It then updates the seeker graph in a 2×2×2 box centred
        /// on the door.
        /// </summary>
        public void OpenDoor()
        {
            isBlocked = false;

            isOpen = !isOpen;
            animator.SetBool("IsOpen", isOpen);
            audioSource.PlayOneShot(openSounds[Random.Range(0, openSounds.Length)], openVolume);

            SeekerAlertSystem.instance.UpdateGraphSegment(new Bounds(transform.position, new Vector3(2f, 2f, 2f)));
        }

        [ServerCallback]
        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;

            if (isBlocked)
                return;

            isOpen = !isOpen;
            animator.SetBool("IsOpen", isOpen);
            // Random.Range with float bounds includes both ends, so with creakChance 0.1 roughly
            // one use in ten creaks.
            if (Random.Range(0f, 1f) <= creakChance)
            {
                audioSource.PlayOneShot(creakSounds[Random.Range(0, creakSounds.Length)], creakVolume);
                SeekerAlertSystem.instance.Server_RegisterNoise(transform.position, creakNoise);
            }
            else
            {
                if (isOpen)
                {
                    audioSource.PlayOneShot(openSounds[Random.Range(0, openSounds.Length)], openVolume);
                }
                else
                {
                    audioSource.PlayOneShot(closeSounds[Random.Range(0, closeSounds.Length)], closeVolume);
                }

                SeekerAlertSystem.instance.Server_RegisterNoise(transform.position, openNoise);
            }

            var player = character as DsPlayer;
            player.RefreshTrigger();
        }

        [ServerCallback]
        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {
            if (!NetworkServer.active)
                return;
        }

        /// <summary>
        /// Updates the seeker graph in a 5×5×5 box centred on the door, wider than the 2×2×2 box
        /// OpenDoor uses.
        /// </summary>
        public void DoorAnimationFinished()
        {
            SeekerAlertSystem.instance.UpdateGraphSegment(new Bounds(transform.position, new Vector3(5f, 5f, 5f)));
        }
    }
}
