/*
 * Server-side control over when one seeker enemy appears and disappears, reached through a static
 * instance. Player events (landing, the airship leaving the ground, entering or leaving a location
 * spawner, dying) set flags that decide whether noise counts. Counted noise raises a 0-to-1
 * accumulation; at 1 it activates the location or places a spawner in the desert. SeekerSpawner
 * reports the finished spawn through Server_SeekerSpawned, after which noise and bait go to the
 * seeker. Despawn timers and death end in Server_SeekerDespawned. Each Server_ method warns and
 * returns when no server is active.
 */
using Devdog.General2;
using OdinSerializer;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    public partial class SeekerAlertSystem : NetworkBehaviour
    {
        [Header("Noise System")]
        public float respawnStartNoiseLevel = 0.5f;
        /// <summary>
        /// These amounts are added per noise to the 0-to-1 accumulation; the hard set applies when
        /// hardMode is on. For example, an increase of 0.25 means four such noises from zero reach
        /// a spawn.
        /// </summary>
        public float normalQuietNoiseIncrease;
        public float normalLoudNoiseIncrease;
        public float normalVeryLoudNoiseIncrease;
        public float normalDeafeningNoiseIncrease;

        public float hardQuietNoiseIncrease;
        public float hardLoudNoiseIncrease;
        public float hardVeryLoudNoiseIncrease;
        public float hardDeafeningNoiseIncrease;

        /// <summary>
        /// Clamped to 0..1; reaching 1 triggers a spawn. It decays only while the player is neither
        /// on the ground nor in a spawner.
        /// </summary>
        private float currentNoiseAccumulation;
        /// <summary>
        /// Set in Awake to fixedDeltaTime / 10 per physics step, which is 0.1 per second. A full
        /// bar drains in 10 seconds, for example 0.002 per step at a 0.02 step.
        /// </summary>
        private float noiseAccumulationDecay;

        [Header("Durations")]
        public float leavingLocationSeekerDespawnDuration;
        public float desertSeekerDespawnDuration;

        private LocationController activeLocationController;
        private EnemyController spawnedSeekerController;
        private GameObject spawnedSeeker;
        private Vector3 lastNoisePosition;

        private bool playerIsDead;
        private bool playerOnGround;
        private bool playerInSpawner;
        private bool seekerCanSpawn;
        private bool seekerCanDesertSpawn;
        /// <summary>
        /// Set to 2 on each despawn and counted down on each different location entered. While it
        /// is above zero, entering a location does not clear seekerDead.
        /// </summary>
        private int noSeekerLocationsRemaining;

        private bool seekerSpawning;
        private bool seekerSpawned;
        private bool isLocationSeeker;
        private bool seekerDead;
        private bool firstSeekerHasSpawned;

        private bool noSeekerMode;

        private Coroutine seekerDespawnTimer;
        private float seekerDespawnDurationRemaining;

        public event Action OnSeekerSpawned;
        public event Action OnSeekerDespawned;

        public bool disableSeekerForTesting = false;

        /// <summary>
        /// True only when no seeker is spawning, none is out and none is dead. It is separate from
        /// the seekerCanSpawn field, which reflects the location's settings.
        /// </summary>
        public bool SeekerCanSpawn { get { return !seekerSpawning && !seekerSpawned && !seekerDead; } }

        public DsItemDefinition seekerTrophyItem;
        public GameObject seekerSpawnerPrefab;
        public GameObject seekerLootContainerPrefab;

        public GameObject SpawnedSeeker { get { return spawnedSeeker; } }

        public ProceduralGridMover gridMover;

        public static SeekerAlertSystem instance { get; protected set; }
        private void Awake()
        {
            // The most recently awakened instance becomes the shared one.
            instance = this;
            if (disableSeekerForTesting || DsGameSettings.settings.explorationMode)
            {
                noSeekerMode = true;
            }

            // Only whether the key exists is checked; Server_SeekerSpawned writes it.
            firstSeekerHasSpawned = PlayerPrefs.HasKey("First Seeker Has Spawned");

            noiseAccumulationDecay = Time.fixedDeltaTime / 10;
        }

        private void FixedUpdate()
        {
            // Decay runs only while the player is away in the airship, so an alert bar left partly
            // filled drains between landings.
            if (!playerOnGround && !playerInSpawner && currentNoiseAccumulation > 0f)
            {
                currentNoiseAccumulation = Mathf.Max(0f, currentNoiseAccumulation - noiseAccumulationDecay);
            }
        }

        /// <summary>
        /// Graphs inside the bounds are rebuilt only while a live seeker exists.
        /// </summary>
        public void UpdateGraphSegment(Bounds bounds)
        {
            GraphUpdateObject guo = new GraphUpdateObject(bounds);
            guo.updatePhysics = true;
            if (seekerSpawned && !seekerDead)
            {
                AstarPath.active.UpdateGraphs(bounds);
            }
        }

        public bool IsLocationSeekerPresent(LocationController locationController)
        {
            // True only for a live seeker spawned by this location while the player is on foot
            // inside it.
            return seekerSpawned && !seekerDead && isLocationSeeker && playerInSpawner && playerOnGround && activeLocationController == locationController;
        }

        [Server]
        public void Server_PlayerTouchedGround(Vector3 position)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_PlayerTouchedGround(UnityEngine.Vector3)' called on client");
                return;
            }
            {
                // The landing point is stored before any early return, so a desert spawn uses it
                // if no later noise arrives.
                lastNoisePosition = position;
                // Repeated landing events while already on the ground change nothing more.
                if (noSeekerMode || playerOnGround)
                {
                    return;
                }
                playerOnGround = true;
                if (seekerDead)
                {
                    return;
                }
                // Landing cancels a pending despawn, so a seeker that is already out stays.
                StopSeekerDespawnTimer();
                if (!seekerSpawned)
                {
                    // Outside spawners, the alert bar is shown only where desert spawns are
                    // allowed.
                    if (!playerInSpawner)
                    {
                        if (seekerCanDesertSpawn)
                        {
                            StartNoiseAccumulation();
                        }
                        else
                        {
                            StopNoiseAccumulation();
                        }
                    }
                }
            }
        }

        [Server]
        public void Server_AirshipLeftGround()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_AirshipLeftGround()' called on client");
                return;
            }
            {
                if (noSeekerMode || !playerOnGround)
                {
                    return;
                }
                playerOnGround = false;
                if (seekerDead)
                {
                    return;
                }
                // Inside a spawner, flying off changes nothing. In the desert it starts the desert
                // despawn timer, which does nothing if no seeker is out, and hides the bar.
                if (!playerInSpawner)
                {
                    StartSeekerDespawnTimer(desertSeekerDespawnDuration);
                    StopNoiseAccumulation();
                }
            }
        }

        [Server]
        public void Server_PlayerEnteredSpawner(LocationController locationController)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_PlayerEnteredSpawner(TormeTec.LocationController)' called on client");
                return;
            }
            {
                if (noSeekerMode)
                {
                    return;
                }
                // Settings reload only for a different location; re-entering the same one keeps
                // its flags and the counter.
                if (activeLocationController != locationController)
                {
                    // For example, after a despawn the counter is 2. The first new location leaves
                    // it at 1, the second at 0, and the third clears seekerDead. A location
                    // flagged spawnEvenIfSeekerRecentlyKilled clears it at once.
                    if (noSeekerLocationsRemaining > 0 && !locationController.spawnEvenIfSeekerRecentlyKilled)
                    {
                        noSeekerLocationsRemaining--;
                    }
                    else
                    {
                        noSeekerLocationsRemaining = 0;
                        seekerDead = false;
                    }
                    activeLocationController = locationController;
                    // Cleared so that the entry block below runs for the new location even if the
                    // player was still marked inside the previous one.
                    playerInSpawner = false;
                    // Locations that may alert only after the first spawn check the persisted
                    // PlayerPrefs flag.
                    seekerCanSpawn = locationController.alertSettings.canAlert || (locationController.alertSettings.canAlertOnlyAfterFirstSpawn && firstSeekerHasSpawned);
                    seekerCanDesertSpawn = TerraformerDirector.instance.infiniteMode || locationController.alertSettings.canDesertSpawn;
                }
                // When a seeker is out and the new location cannot spawn one, the location despawn
                // timer starts.
                if (seekerSpawned)
                {
                    if (!seekerCanSpawn)
                    {
                        StartSeekerDespawnTimer(leavingLocationSeekerDespawnDuration);
                    }
                }
                if (!playerInSpawner)
                {
                    playerInSpawner = true;
                    // With a seeker already spawning or out, no alert bar is shown.
                    if (seekerSpawning || seekerSpawned)
                    {
                        return;
                    }
                    if (seekerDead || !seekerCanSpawn)
                    {
                        StopNoiseAccumulation();
                    }
                    else
                    {
                        StartNoiseAccumulation();
                    }
                }
            }
        }

        [Server]
        public void Server_PlayerLeftSpawner(PlayerController player)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_PlayerLeftSpawner(TormeTec.PlayerController)' called on client");
                return;
            }
            {
                // The bar is hidden before any early return, including in no-seeker mode.
                HUD.instance.HideAlertBar(false);
                if (noSeekerMode || !playerInSpawner)
                {
                    return;
                }
                playerInSpawner = false;
                if (seekerDead || seekerSpawning)
                {
                    return;
                }
                // Walking out on foot switches to desert rules. Leaving by air starts the location
                // despawn timer.
                if (playerOnGround)
                {
                    if (!seekerSpawned)
                    {
                        if (seekerCanDesertSpawn)
                        {
                            StartNoiseAccumulation();
                        }
                    }
                }
                else
                {
                    StartSeekerDespawnTimer(leavingLocationSeekerDespawnDuration);
                    StopNoiseAccumulation();
                }
            }
        }

        [Server]
        public void Server_RegisterBait(Bait bait)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_RegisterBait(TormeTec.Bait)' called on client");
                return;
            }
            if (noSeekerMode)
            {
                return;
            }
            // Bait reaches only a seeker that is already out; otherwise it is ignored.
            if (seekerSpawned)
            {
                spawnedSeekerController.Server_Baited(bait);
            }
        }

        [Server]
        public void Server_RegisterNoise(Vector3 noisePosition, NoiseLevel noiseLevel)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_RegisterNoise(UnityEngine.Vector3,TormeTec.NoiseLevel)' called on client");
                return;
            }
            {
                // Quiet noises return here, so they are neither forwarded nor accumulated.
                if (noSeekerMode || noiseLevel == NoiseLevel.Quiet)
                {
                    return;
                }
                if (seekerSpawned)
                {
                    if (noiseLevel != NoiseLevel.Quiet)
                    {
                        spawnedSeekerController.Server_HeardNoise(noisePosition, noiseLevel);
                        HUD.instance.ShowEnemyHeardNoiseIcon();
                    }
                }
                else if (seekerSpawning)
                {
                    if (noiseLevel != NoiseLevel.Quiet)
                    {
                        // While a spawn is in progress, the position is stored and the icon shown,
                        // but nothing is accumulated.
                        lastNoisePosition = noisePosition;
                        HUD.instance.ShowEnemyHeardNoiseIcon();
                    }
                }
                else
                {
                    // Noise is ignored when the seeker is dead, when inside a spawner whose
                    // location cannot spawn, or when outside a spawner unless the player is on
                    // foot where desert spawns are allowed.
                    if (seekerDead || (playerInSpawner && !seekerCanSpawn) || (!playerInSpawner && (!seekerCanDesertSpawn || !playerOnGround)))
                    {
                        return;
                    }
                    lastNoisePosition = noisePosition;
                    switch (noiseLevel)
                    {
                        case NoiseLevel.Quiet:
                            UpdateNoiseAccumulation(DsGameSettings.settings.hardMode == false ? normalQuietNoiseIncrease : hardQuietNoiseIncrease);
                            break;
                        case NoiseLevel.Loud:
                            UpdateNoiseAccumulation(DsGameSettings.settings.hardMode == false ? normalLoudNoiseIncrease : hardLoudNoiseIncrease);
                            break;
                        case NoiseLevel.VeryLoud:
                            UpdateNoiseAccumulation(DsGameSettings.settings.hardMode == false ? normalVeryLoudNoiseIncrease : hardVeryLoudNoiseIncrease);
                            break;
                        case NoiseLevel.Deafening:
                            UpdateNoiseAccumulation(DsGameSettings.settings.hardMode == false ? normalDeafeningNoiseIncrease : hardDeafeningNoiseIncrease);
                            break;
                        case NoiseLevel.InstantSpawn:
                            // An increase of 1 always reaches the threshold, because the clamp in
                            // UpdateNoiseAccumulation leaves it at exactly 1.
                            UpdateNoiseAccumulation(1f);
                            break;
                    }
                    // Inside a spawner the location activates at the last noise position. Outside,
                    // a desert spawner is placed, and isLocationSeeker records which kind of spawn
                    // it was.
                    if (currentNoiseAccumulation >= 1f)
                    {
                        StopNoiseAccumulation(true);
                        if (playerInSpawner)
                        {
                            activeLocationController.Server_Activate(lastNoisePosition);
                            isLocationSeeker = true;
                        }
                        else
                        {
                            SpawnInDesert();
                            isLocationSeeker = false;
                        }
                    }
                }
            }
        }

        [Server]
        public void Server_SpawnSeeker(Vector3 position, Quaternion rotation, bool doSpawnY = false)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_SpawnSeeker(UnityEngine.Vector3,UnityEngine.Quaternion,System.Boolean)' called on client");
                return;
            }
            {
                // Also blocks a second spawn while one is still in progress.
                if (noSeekerMode || seekerSpawned || seekerSpawning)
                {
                    return;
                }
                Debug.Log("SEEKER ALERT SYSTEM - Spawning seeker");
                // The spawner gets a random yaw; the seeker's own facing is passed separately
                // through seekerRotation.
                GameObject seekerSpawner = Instantiate(seekerSpawnerPrefab, position, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                SeekerSpawner spawnerController = seekerSpawner.GetComponent<SeekerSpawner>();
                spawnerController.seekerRotation = rotation;
                // SeekerSpawner copies this anchor's position into the seeker's explore anchor:
                // the location when there is one, otherwise the spawner itself.
                if (activeLocationController != null)
                {
                    spawnerController.anchorPoint = activeLocationController.transform;
                }
                else
                {
                    spawnerController.anchorPoint = seekerSpawner.transform;
                }
                // Desert spawns hand height placement to SpawnY with maxY 10. Other spawns cast a
                // ray 10 units down from 3 units above the position, reaching 7 units below it,
                // and parent the spawner to the location or terrain that was hit.
                if (doSpawnY)
                {
                    SpawnY spawnY = seekerSpawner.GetOrAddComponent<SpawnY>();
                    spawnY.maxY = 10f;
                    spawnY.setTerrainParent = true;
                }
                else
                {
                    int terrainMask = LayerMask.GetMask("Terrain");
                    Vector3 rayOrigin = position;
                    rayOrigin.y += 3f;
                    RaycastHit hit;
                    if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out hit, 10f, terrainMask))
                    {
                        Transform parent = DsGameHelper.FindLocationParent(hit.transform);
                        if (parent == null)
                        {
                            parent = DsGameHelper.FindTerrainParent(hit.transform);
                        }
                        seekerSpawner.transform.SetParent(parent, true);
                    }
                }
                NetworkServer.Spawn(seekerSpawner);

                // seekerSpawning stays true until Server_SeekerSpawned, blocking further spawns
                // and noise accumulation. The grid mover follows the spawner meanwhile.
                seekerSpawning = true;
                gridMover.target = seekerSpawner.transform;
            }
        }

        [Server]
        public void Server_SeekerSpawned(GameObject seeker)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_SeekerSpawned(UnityEngine.GameObject)' called on client");
                return;
            }
            {
                if (noSeekerMode)
                {
                    return;
                }
                // Saved in PlayerPrefs, so it persists across sessions and unlocks locations that
                // may alert only after the first spawn.
                if (!firstSeekerHasSpawned)
                {
                    PlayerPrefs.SetInt("First Seeker Has Spawned", 1);
                    PlayerPrefs.Save();
                    firstSeekerHasSpawned = true;
                }

                spawnedSeeker = seeker;
                seekerSpawning = false;
                seekerSpawned = true;
                spawnedSeekerController = spawnedSeeker.GetComponent<EnemyController>();

                // The pathfinding grid now follows the seeker and is rebuilt at once.
                gridMover.target = spawnedSeekerController.transform;
                gridMover.UpdateGraph();

                // If the player is already away in the airship when the spawn finishes, the desert
                // despawn timer starts immediately.
                if (!playerOnGround && !playerInSpawner)
                {
                    StartSeekerDespawnTimer(desertSeekerDespawnDuration);
                }

                if (OnSeekerSpawned != null) OnSeekerSpawned();
            }
        }

        [Server]
        public void Server_SeekerDespawned(bool seekerDead, bool canRespawn)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_SeekerDespawned(System.Boolean,System.Boolean)' called on client");
                return;
            }
            {
                gridMover.target = null;

                seekerSpawned = false;
                this.seekerDead = seekerDead;
                // Every despawn, whether by death or by timer, sets this counter to 2.
                noSeekerLocationsRemaining = 2;
                spawnedSeeker = null;

                StopSeekerDespawnTimer();

                Ambience.instance.SetNoAmbientMusic(false);
                Ambience.instance.PlayAmbience(false);

                if (activeLocationController != null)
                {
                    activeLocationController.SeekerDead();
                }

                if (OnSeekerDespawned != null) OnSeekerDespawned();
                // A respawn starts the bar at respawnStartNoiseLevel instead of zero. For example,
                // 0.5 with a loud increase of 0.25 needs only two loud noises.
                if (canRespawn)
                {
                    seekerCanSpawn = true;
                    currentNoiseAccumulation = respawnStartNoiseLevel;
                    StartNoiseAccumulation();
                }
            }
        }

        [Server]
        public void Server_SeekerFinishedDying(GameObject seeker)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_SeekerFinishedDying(UnityEngine.GameObject)' called on client");
                return;
            }
            {
                // The loot container is placed at the seeker's position, rotation and parent and
                // holds one trophy item.
                NetworkServer.Destroy(seeker);
                GameObject seekerLoot = Instantiate(seekerLootContainerPrefab, seeker.transform.position, seeker.transform.rotation, seeker.transform.parent);
                var lootGenerator = seekerLoot.GetOrAddComponent<DsUNetItemCollectionGenerator>();
                lootGenerator.AddItem(seekerTrophyItem, 1, -1);
            }
        }

        [Server]
        public void Server_SetPlayerDeadStatus(bool dead)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TormeTec.SeekerAlertSystem::Server_SetPlayerDeadStatus(System.Boolean)' called on client");
                return;
            }
            {
                // The status is stored before the no-seeker check, so it is kept in every mode.
                playerIsDead = dead;
                if (noSeekerMode)
                {
                    return;
                }
                if (playerIsDead)
                {
                    StopSeekerDespawnTimer();
                    if (seekerSpawned && !seekerDead)
                    {
                        // The seeker is told whether the player died inside a spawner.
                        spawnedSeekerController.Server_PlayerIsDead(playerInSpawner);
                    }
                }
                else
                {
                    if (seekerDead)
                    {
                        return;
                    }
                    // On revival, any live seeker is marked as not spawned.
                    seekerSpawned = false;
                }
            }
        }

        private void SpawnInDesert()
        {
            // For example, a noise 10 units from the airship is pushed 30 units further along the
            // airship-to-noise line, ending 40 away. A noise 50 away moves only 3, ending 53 away.
            // A noise exactly at the airship gets a zero direction and is not moved.
            Vector3 spawnPosition = lastNoisePosition;
            Vector3 airshipPos = PlayerManager.currentPlayer.GetComponent<PlayerController>().CurrentAirship.transform.position;
            if (Vector3.Distance(spawnPosition, airshipPos) < 30)
            {
                spawnPosition += (spawnPosition - airshipPos).normalized * 30;
            }
            else
            {
                spawnPosition += (spawnPosition - airshipPos).normalized * 3;
            }
            Vector3 direction = (PlayerManager.currentPlayer.transform.position - spawnPosition).normalized;
            // The y component is zeroed after normalising, so LookRotation gets a yaw-only facing
            // toward the player.
            direction.y = 0;
            Server_SpawnSeeker(spawnPosition, Quaternion.LookRotation(direction), true);
            isLocationSeeker = false;
        }

        private void StartNoiseAccumulation()
        {
            // Start and Stop only show or hide the HUD bar; the accumulation changes only through
            // noise, decay and respawn.
            HUD.instance.DisplayAlertBar(currentNoiseAccumulation);
        }

        private void UpdateNoiseAccumulation(float noise)
        {
            // Clamped at 1; for example, 0.9 plus 0.25 gives 1.
            currentNoiseAccumulation = Mathf.Min(1f, currentNoiseAccumulation + noise);
            HUD.instance.UpdateAlertBar(currentNoiseAccumulation, true, false);
        }

        private void StopNoiseAccumulation(bool stopBecauseSeekerSpawned = false)
        {
            HUD.instance.HideAlertBar(stopBecauseSeekerSpawned);
        }

        private void StartSeekerDespawnTimer(float duration)
        {
            // Does nothing without a seeker out. Otherwise it replaces any running timer, so the
            // duration counts from this call.
            if (!seekerSpawned)
            {
                return;
            }
            StopSeekerDespawnTimer();
            Debug.Log("SEEKER ALERT SYSTEM - Starting seeker despawn timer");
            seekerDespawnTimer = StartCoroutine(SeekerDespawnTimer(duration));
        }

        private void StopSeekerDespawnTimer()
        {
            if (seekerDespawnTimer != null)
            {
                Debug.Log("SEEKER ALERT SYSTEM - Stopping seeker despawn timer");
                StopCoroutine(seekerDespawnTimer);
                seekerDespawnTimer = null;
            }
            // The remaining time is reset even when no timer was running.
            seekerDespawnDurationRemaining = 0f;
        }

        /// <summary>
        /// Counts down in 0.5-second steps and skips steps while the game is paused. For example, a
        /// duration of 5 needs 10 unpaused steps. On expiry a live seeker is despawned and
        /// Server_SeekerDespawned runs without allowing a respawn.
        /// </summary>
        private IEnumerator SeekerDespawnTimer(float duration)
        {
            seekerDespawnDurationRemaining = duration;
            while (true)
            {
                yield return new WaitForSeconds(0.5f);
                if (DsGameSettings.settings.paused)
                {
                    continue;
                }
                seekerDespawnDurationRemaining -= 0.5f;
                if (seekerDespawnDurationRemaining <= 0f)
                {
                    seekerSpawned = false;
                    if (!seekerDead && spawnedSeeker != null)
                    {
                        spawnedSeekerController.Server_Despawn();
                        Server_SeekerDespawned(false, false);
                    }
                    yield break;
                }
            }
        }
    }
}
