/*
 * A location trigger volume that, on the server, tracks players entering and leaving, spawns a
 * seeker at a chosen spawn point, shows story messages and opens doors. Entering registers this
 * controller with the player and the SeekerAlertSystem, announces the location after a delay the
 * first time, and can spawn the seeker at once. Leaving clears the registration, shows an exit
 * message chosen by whether the seeker is alive, and may switch the director to infinite mode.
 * SeekerDead marks the seeker killed and, when configured, unlocks doors and plays a sound two
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Devdog.General2;
using UnityEngine.Networking;

namespace TormeTec
{
    [RequireComponent(typeof(SphereCollider))]
    [RequireComponent(typeof(Rigidbody))]
    public class LocationController : DsEvent
    {
        [Header("Location")]
        public string onEnterMessage;
        [Multiline]
        public string onExitMessage;        
        [Multiline]
        public string onSeekerNotDeadExitMessage;
        public AudioClip musicOnExit;
        public float musicOnExitVolume;
        public Door[] doorsToOpen;
        public Door[] doorsToUnblock;
        public GameObject[] traps;
        public bool mustGetAllLoot;
        public bool gameOverAfterExit;
        public bool pulseItems = true;
        public bool playAmbienceOnEntry = true;

        [Header("Seeker")]
        public bool instantSpawn;

        public bool spawnEvenIfSeekerRecentlyKilled;
        public Transform spawnPointsContainer;
        public bool spawnAtClosestPoint;

        public bool openDoorsOnSeekerDeath;

        public AudioClip afterSeekerDeathSound;
        public float afterSeekerDeathSoundVolume;

        /// <summary>
        /// Hidden from the Inspector, so it is filled from code; Server_Activate reads its
        /// onSpawnMessage.
        /// </summary>
        [HideInInspector]
        public ZoneDefinition.LocationAlertSettings alertSettings;

        /// <summary>
        /// Guards the one-time location announcement and the exploration-mode door unlock on first
        /// entry.
        /// </summary>
        [HideInInspector]
        public bool hasBeenTriggered;
        
        /// <summary>
        /// Set by SeekerDead and never cleared here. OnTriggerExit uses it to choose the exit
        /// message and to allow the game-over switch.
        /// </summary>
        private bool seekerDead;

        public void SeekerDead()
        {
            seekerDead = true;

            if(openDoorsOnSeekerDeath)
            {
                // Doors open and unblock immediately; only the sound waits for the coroutine.
                UnlockDoors();

                StartCoroutine(AfterSeekerDeath());
            }
        }

        private void UnlockDoors()
        {
            foreach (var d in doorsToOpen)
            {
                d.OpenDoor();
            }

            foreach (var d in doorsToUnblock)
            {
                d.isBlocked = false;
            }
        }

        IEnumerator AfterSeekerDeath()
        {
            yield return new WaitForSeconds(2);            
            
            // Plays on the current player's AudioSource, so that object must carry one.
            PlayerManager.currentPlayer.GetComponent<AudioSource>().PlayOneShot(afterSeekerDeathSound, afterSeekerDeathSoundVolume);
        }

        /// <summary>
        /// UNet's Server attribute makes this method run only on a server; on a client it returns
        /// with a warning.
        /// </summary>
        [Server]
        public override void Server_Activate(Vector3 triggerPosition)
        {
            // When the alert system refuses or exploration mode is on, nothing spawns and no
            // message is shown.
            if (!SeekerAlertSystem.instance.SeekerCanSpawn || DsGameSettings.settings.explorationMode)
            {
                return;
            }

            Vector3 spawnPosition = triggerPosition;
            // A linear scan where ties keep the earlier child. If the container has no children,
            // the spawn position stays at the trigger position.
            if (spawnAtClosestPoint)
            {
                float distance;
                float closestDistance = float.MaxValue;
                
                for(int i = 0; i < spawnPointsContainer.childCount; i++)
                {
                    distance = Vector3.Distance(triggerPosition, spawnPointsContainer.GetChild(i).position);
                    if(distance < closestDistance)
                    {
                        closestDistance = distance;
                        spawnPosition = spawnPointsContainer.GetChild(i).position;
                    }
                }
            }
            else
            {
                // Integer Random.Range excludes the count, so any child from 0 to count − 1 can be
                // chosen; this path needs at least one child.
                spawnPosition = spawnPointsContainer.GetChild(Random.Range(0, spawnPointsContainer.childCount)).position;
            }

            // Turns the seeker to face the trigger point, with y zeroed so it stays upright. For
            // example, spawning at the origin with the trigger at (3, 4, 4) gives a yaw of
            // atan2(3, 4) ≈ 36.9°.
            Vector3 spawnDirection = (triggerPosition - spawnPosition).normalized;
            spawnDirection.y = 0;
            Quaternion spawnRotation = Quaternion.LookRotation(spawnDirection);

            // The spawn message goes to the current player, who is not necessarily the player that
            // triggered the spawn.
            PlayerController player = PlayerManager.currentPlayer.GetComponent<PlayerController>();
            if(!string.IsNullOrEmpty(alertSettings.onSpawnMessage))
            {
                player.SetStoryMessage(alertSettings.onSpawnMessage, true, 5f, false);
            }
            
            SeekerAlertSystem.instance.Server_SpawnSeeker(spawnPosition, spawnRotation);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only the server handles entry, so spawning and registration happen in one place.
            if(!isServer)
            {
                return;
            }

            if (other.CompareTag("Player"))
            {
                Debug.Log("SEEKER SPAWN MANAGER - Player entered seeker spawner radius");

                PlayerController player = other.GetComponent<PlayerController>();
                player.SetLocationController(this);
                SeekerAlertSystem.instance.Server_PlayerEnteredSpawner(this);

                if(!hasBeenTriggered)
                {
                    LocationLoader locationLoader = GetComponentInParent<LocationLoader>();
                    // The loader is looked up now and captured by the delayed callback, which runs
                    // with WaitThenDo's delay of 1.
                    DsGameHelper.WaitThenDo(this, 1, () =>
                    {
                        player.LocationSpotted(locationLoader.transform, onEnterMessage, pulseItems);
                    });

                    // Set immediately rather than inside the delayed callback, so re-entering
                    // during the delay does not queue a second announcement.
                    hasBeenTriggered = true;

                    // In exploration mode Server_Activate never spawns a seeker, so the doors that
                    // SeekerDead would open are unlocked here on first entry instead.
                    if(openDoorsOnSeekerDeath && DsGameSettings.settings.explorationMode)
                    {
                        UnlockDoors();
                    }
                }

                if(instantSpawn)
                {
                    // Uses the entering player's position as the trigger point, still subject to
                    // the checks in Server_Activate.
                    Server_Activate(player.transform.position);
                }

                if(playAmbienceOnEntry)
                {
                    Ambience.instance.PlayAmbience(false);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!isServer)
            {
                return;
            }

            if (other.CompareTag("Player"))
            {
                Debug.Log("SEEKER SPAWN MANAGER - Player left seeker spawner radius");

                PlayerController player = other.GetComponent<PlayerController>();
                player.SetLocationController(null);
                // The player is passed here, whereas entry passes this controller.
                SeekerAlertSystem.instance.Server_PlayerLeftSpawner(player);

                // No exit message in infinite mode. Since the check comes before gameOverAfterExit
                // sets it, the exit that ends the game still shows its message. While the seeker
                // still hunts, its own exit message shows instead and the game goes on.
                bool seekerAlive = !seekerDead && SeekerAlertSystem.instance.SpawnedSeeker != null;
                // If no seeker has been spawned, SpawnedSeeker is null and onExitMessage is used.
                string exitMessage = seekerAlive ? onSeekerNotDeadExitMessage : onExitMessage;
                if (!TerraformerDirector.instance.infiniteMode && !string.IsNullOrEmpty(exitMessage))
                {
                    player.SetStoryMessage(exitMessage, true, 10f, false);
                }

                if(gameOverAfterExit && !seekerAlive)
                {
                    // Once set, infinite mode suppresses the exit messages of every later exit
                    // through the check above.
                    TerraformerDirector.instance.infiniteMode = true;
                    Ambience.instance.PlayAmbience(false);
                }
            }
        }
    }
}
