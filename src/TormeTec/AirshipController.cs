/*
 * Server-side flight controller for the airship. Each FixedUpdate moves three velocity components
 * (engine, burner and wind) one fixed step toward their targets, sums them in the hull's local
 * space and translates the transform. The burner burns through a queue of fuel items: when the
 * head item's seconds run out, the next item takes over, and an empty queue forces a descent.
 * Trigger contacts either break cloth roof structures or halt the ship, which then lands if it was
 * descending and snaps back to its last recorded position. Public Server_ methods change the
 * targets, events report fuel changes, takeoff and landing, and Save captures position, rotation,
 * build log and fuel state.
 */
using System;
using System.Collections.Generic;
using Devdog.General2;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Text;

namespace TormeTec
{
    public partial class AirshipController : NetworkBehaviour
    {
        /// <summary>
        /// Seconds a velocity component takes to reach a new target. Each step is (target -
        /// current) * fixedDeltaTime / this, fixed when the target is set; for example, 0 to 5 at a
        /// 0.02 tick gives 0.05 per tick, which arrives in 100 ticks, or 2 s.
        /// </summary>
        public float velocityTransitionTime = 2f;
        /// <summary>
        /// Height above elevationHeight at which a climb is levelled out.
        /// </summary>
        public float yMaxAirshipHeight = 20f;
        public float ascensionSpeed = 1f;
        public float descensionSpeed = 2f;
        /// <summary>
        /// Maximum number of fuel items the burner queue can hold.
        /// </summary>
        public int maxBurnerFuel = 4;
        /// <summary>
        /// Indexed by the fuel index that is stored in the queue; only entries 0 and 1 get add
        /// lines (F and G) in the burner message.
        /// </summary>
        public FuelProfile[] burnerFuels;
        public Wind wind;
        /// <summary>
        /// Height above elevationHeight at or above which wind is applied.
        /// </summary>
        public float yWindKicksIn = 10f;
        public Dust windDust;
        [SerializeField] private AudioClip landingSound;
        [SerializeField] private float landingSoundVolume;

        /// <summary>
        /// Synced to clients so they can read it in GetBurnerMessage; it stays true while the queue
        /// is below maxBurnerFuel.
        /// </summary>
        [SyncVar] private bool canTakeBurnerFuel = true;
        /// <summary>
        /// Ground reference for the height checks, set through Server_SetElevation.
        /// </summary>
        private float elevationHeight;
        /// <summary>
        /// Fuel queue; element 0 is the item now burning, and currentBurnerFuelSeconds holds its
        /// remaining time.
        /// </summary>
        private List<int> burnerFuelIndexes;
        private Rigidbody airshipRigidbody;
        private Burner burner;
        private AudioSource burnerAudio;
        private Animator leverAnimator;
        /// <summary>
        /// Vector3.zero means no position is recorded; OnTriggerStay restores any other value once.
        /// </summary>
        private Vector3 lastPosition = Vector3.zero;

        private bool isAscending;
        private bool isLanded;
        private bool isWindActive;
        /// <summary>
        /// RotateTowards takes degrees per call, so 0.35 * fixedDeltaTime per tick turns the hull
        /// at 0.35 degrees per second.
        /// </summary>
        private float windTurningDegreesPerTick;
        /// <summary>
        /// Latest wind from the Wind event; targetWindVelocity takes this value only while the ship
        /// is above yWindKicksIn.
        /// </summary>
        private Vector3 actualWindVelocity = Vector3.zero;
        /// <summary>
        /// Each component has a current value, a target and a per-tick delta; the delta is
        /// recomputed only when the target changes.
        /// </summary>
        private Vector3 engineVelocity = Vector3.zero;
        private Vector3 targetEngineVelocity = Vector3.zero;
        private Vector3 burnerVelocity = Vector3.zero;
        private Vector3 targetBurnerVelocity = Vector3.zero;
        private Vector3 windVelocity = Vector3.zero;
        private Vector3 targetWindVelocity = Vector3.zero;
        private Vector3 engineTransitionDelta = Vector3.zero;
        private Vector3 burnerTransitionDelta = Vector3.zero;
        private Vector3 windTransitionDelta = Vector3.zero;

        public event Action OnFuelChanged;
        public event Action OnTakeoff;
        public event Action OnLand;

        public bool IsBurnerAscending
        {
            get { return isAscending; }
        }

        /// <summary>
        /// Zero when the ship has not moved. While ascending, lastPosition is shifted up by one
        /// tick of the target burner velocity, so the climb at that rate drops out of this
        /// direction.
        /// </summary>
        public Vector3 DirectionMoving
        {
            get { return (transform.position - lastPosition).normalized; }
        }

        /// <summary>
        /// For example, 4 items times a largest secondsPer of 30 gives 120.
        /// </summary>
        public float MaxBurnerFuelTime { get; private set; }
        /// <summary>
        /// Remaining seconds of the item at the head of the queue.
        /// </summary>
        public float currentBurnerFuelSeconds { get; private set; }

        private void Start()
        {
            // All state below exists only on the server; on clients burnerFuelIndexes stays null.
            if (!isServer) return;

            burnerFuelIndexes = new List<int>();
            airshipRigidbody = GetComponent<Rigidbody>();
            MaxBurnerFuelTime = maxBurnerFuel*burnerFuels.Max(f => f.secondsPer);
            windTurningDegreesPerTick = 0.35f*Time.fixedDeltaTime;
            actualWindVelocity = wind.Velocity;
            wind.OnWindChanged += Wind_OnWindChanged;
            if (DsGameSettings.isLoadingGame) {
                var data = DsGameSettings.gameSaver.AirshipData;
                transform.SetPositionAndRotation(data.position, data.rotation);
                Server_SetBurnerFuel(data.burnerFuelIndexes, data.currentBurnerFuelSeconds);
            }
        }

        private void OnDestroy()
        {
            if (!isServer) return;

            wind.OnWindChanged -= Wind_OnWindChanged;
        }

        private void FixedUpdate()
        {
            if (!isServer || DsGameSettings.settings.paused) return;

            if (burner == null) {
                // Fetched on the first tick instead of in Start, so a burner added as a child
                // after Start still gets found; SetBurnerFX at the end of the tick needs it.
                burner = GetComponentInChildren<Burner>();
                burnerAudio = burner.GetComponent<AudioSource>();
            }

            // The y >= 0 and target > 0 tests make Descend and LevelOut run once per change
            // instead of every tick.
            if (currentBurnerFuelSeconds <= 0f && targetBurnerVelocity.y >= 0f && !isLanded) {
                Descend();
            } else if (transform.position.y >= elevationHeight + yMaxAirshipHeight &&
                       targetBurnerVelocity.y > 0f)
            {
                LevelOut();
            }
            // The inequality checks keep ApplyWind from recomputing the delta every tick; a delta
            // recomputed from the shrinking gap would make the approach slow down without end.
            if (transform.position.y < elevationHeight + yWindKicksIn && targetWindVelocity != Vector3.zero) {
                ApplyWind(Vector3.zero);
            } else if (transform.position.y >= elevationHeight + yWindKicksIn && targetWindVelocity != actualWindVelocity) {
                ApplyWind(actualWindVelocity);
            }

            // Each component moves one delta step toward its target and is clamped so it never
            // passes it.
            engineVelocity = GetNewVelocity(engineVelocity, targetEngineVelocity, engineTransitionDelta);
            burnerVelocity = GetNewVelocity(burnerVelocity, targetBurnerVelocity, burnerTransitionDelta);
            windVelocity = GetNewVelocity(windVelocity, targetWindVelocity, windTransitionDelta);
            var velocity = engineVelocity + burnerVelocity + Quaternion.Inverse(transform.rotation)*windVelocity;
            if (velocity != Vector3.zero) {
                // Recorded before moving so that a trigger contact can undo this tick's movement.
                lastPosition = transform.position;
                if (targetBurnerVelocity.y > 0f) {
                    lastPosition += targetBurnerVelocity*Time.fixedDeltaTime;
                }
                // Translate is in local space, so the engine's +z pushes along the hull's forward;
                // the wind's world velocity was turned into the hull's space above.
                transform.Translate(velocity*Time.fixedDeltaTime);
            }

            // Fuel burns every tick, whether climbing, level or descending, until the ship is
            // landed.
            UseBurnerFuel(Time.fixedDeltaTime);

            // Dust and ambience change only when the wind velocity crosses between zero and
            // non-zero.
            if (isWindActive && windVelocity == Vector3.zero) {
                isWindActive = false;
                if (windDust != null && windDust.isActiveAndEnabled) {
                    windDust.Hide();
                }
                Ambience.instance.SetFlying(false);
            } else if (!isWindActive && windVelocity != Vector3.zero) {
                isWindActive = true;
                if (windDust != null && windDust.isActiveAndEnabled) {
                    windDust.Show();
                }
                Ambience.instance.SetFlying(true);
            }
            
            // While the wind blows, the hull turns toward the wind's goal direction at
            // windTurningDegreesPerTick.
            if (isWindActive && transform.forward != wind.GoalDirection) {
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                    Quaternion.LookRotation(wind.GoalDirection), windTurningDegreesPerTick);
            }

            SetBurnerFX();
        }

        private void OnTriggerStay(Collider other)
        {
            // Players, items and children of items never stop the ship.
            if (other.CompareTag("Player") || other.CompareTag("Item") ||
                (other.transform.parent != null && other.transform.parent.CompareTag("Item"))) return;
            if (other.CompareTag("Breakable")) {
                // try to destroy the structure the cloth roof is a part of
                Transform parent = other.transform.parent;
                // Climbs to the nearest Interactable ancestor; this object and, if it is
                // Interactable, its great-grandparent are despawned, and the ship keeps flying.
                while (parent != null && !parent.CompareTag("Interactable")) {
                    parent = parent.parent;
                }
                if (parent != null) {
                    // despawn the roof structure
                    SimplePool.Despawn(parent.gameObject);
                    
                    // despawn the appliance attached to the structure
                    if (parent.parent != null && parent.parent.parent != null
                        && parent.parent.parent.CompareTag("Interactable"))
                    {
                        SimplePool.Despawn(parent.parent.parent.gameObject);
                    }
                    return;
                }
            }

            // Only the current velocities are zeroed. Targets and deltas stay, so a component with
            // a non-zero target ramps up again from zero on the next ticks.
            burnerVelocity = Vector3.zero;
            engineVelocity = Vector3.zero;
            windVelocity = Vector3.zero;
            
            // A contact while the burner is aiming downward counts as touching ground.
            if (targetBurnerVelocity.y < 0f) {
                Land();
            }

            // player bonked into a tree or something
            if (lastPosition != Vector3.zero) {
                transform.position = lastPosition;
                // Cleared so that a contact lasting several ticks restores the position only once.
                lastPosition = Vector3.zero;
            }
        }

        private void Wind_OnWindChanged(Vector3 velocity)
        {
            actualWindVelocity = velocity;
        }

        /// <summary>
        /// Builds UI text such as "2/4 fuel", then one action hint picked in the order shown, then
        /// add-fuel lines for the first two fuel types, tinted red when the player holds none.
        /// </summary>
        public string GetBurnerMessage(PlayerController player)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}/{1} fuel", burnerFuelIndexes.Count, maxBurnerFuel);

            if (isAscending) {
                sb.Append("\n\nE to descend");
            } else if (currentBurnerFuelSeconds > 0f && !player.OnGround) {
                sb.Append("\n\nE to ascend");
            } else if (currentBurnerFuelSeconds <= 0f) {
                sb.Append("\n\n<#D45A49>Add fuel to ascend</color>");
            } else if (player.OnGround) {
                sb.Append("\n\n<#D45A49>Board airship before ascending</color>");
            }
            
            if (canTakeBurnerFuel) {
                var fuelCount = player.GetItemCount(burnerFuels[0].fuelDefinition);
                sb.AppendFormat("\n{0}F to add {1} ({2}){3}", fuelCount == 0 ? "<#D45A49>" : string.Empty,
                    burnerFuels[0].fuelDefinition.name, fuelCount, fuelCount == 0 ? "</color>" : string.Empty);
                if (burnerFuels.Length > 1) {
                    fuelCount = player.GetItemCount(burnerFuels[1].fuelDefinition);
                    sb.AppendFormat("\n{0}G to add {1} ({2}){3}", fuelCount == 0 ? "<#D45A49>" : string.Empty,
                        burnerFuels[1].fuelDefinition.name, fuelCount, fuelCount == 0 ? "</color>" : string.Empty);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The head item's remaining seconds plus the full secondsPer of every item queued behind
        /// it. For example, queue [0, 1, 0] with secondsPer 30 and 60 and 12 s left gives 12 + 60 +
        /// 30 = 102.
        /// </summary>
        public float GetFuelTimeLeft()
        {
            float fuelLeft = currentBurnerFuelSeconds;
            if (burnerFuelIndexes.Count > 1) {
                for (var i = 1; i < burnerFuelIndexes.Count; i++) {
                    fuelLeft += burnerFuels[burnerFuelIndexes[i]].secondsPer;
                }
            }

            return fuelLeft;
        }

        [Server]
        public void Server_AttachLeverAnimator(GameObject lever)
        {
            leverAnimator = lever.GetComponentInChildren<Animator>();
        }
        
        [Server]
        public void Server_TurnOnEngine()
        {
            // Forward thrust along the hull's local z; the delta is fixed here for the whole ramp.
            targetEngineVelocity = new Vector3(0f, 0f, 5f);
            engineTransitionDelta = (targetEngineVelocity - engineVelocity)*Time.fixedDeltaTime/velocityTransitionTime;
        }

        [Server]
        public void Server_TurnOffEngine()
        {
            targetEngineVelocity = Vector3.zero;
            engineTransitionDelta = (targetEngineVelocity - engineVelocity)*Time.fixedDeltaTime/velocityTransitionTime;
        }

        [Server]
        public void Server_Ascend(PlayerController player)
        {
            // In a location that demands all loot, takeoff is refused while any Item remains under
            // its LocationLoader or any container collection is not empty.
            if (player.CurrentLocationController != null && player.CurrentLocationController.mustGetAllLoot) {
                LocationLoader loc = player.CurrentLocationController.GetComponentInParent<LocationLoader>();
                if (loc.GetComponentsInChildren<Item>().Length > 0) {
                    // failsafe in case something didn't get picked up
                    player.SetStoryMessage("I have a feeling I missed something. There were several items lying " +
                                           "around, I should check again.", true, 5f);
                    player.PulseCurrentLocationItems(10f);
                    return;
                }
                var containers = loc.GetComponentsInChildren<DsItemCollectionCreator>();
                foreach (var container in containers) {
                    if (container.collection.GetAll().Count() > 0) {
                        player.SetStoryMessage("I have a feeling I missed something. I should check those " +
                                               "containers again.", true, 5f);
                        return;
                    }
                }
            }
            
            // Takeoff also needs fuel left and the player aboard rather than on the ground.
            if (currentBurnerFuelSeconds > 0 && !isAscending && !player.OnGround) {
                Ascend();
            }
        }
        
        [Server]
        public void Server_Descend()
        {
            if (isAscending) {
                Descend();
            }
        }

        [Server]
        public void Server_SetElevation(float elevationHeight)
        {
            this.elevationHeight = elevationHeight;
        }

        [Server]
        public void Server_InputBurnerFuel(Character character, int fuelIndex)
        {
            // Rejected when the queue is full or the character holds none of this fuel.
            if (burnerFuelIndexes.Count >= maxBurnerFuel || !CharacterHasFuel(character, fuelIndex)) return;
            var characterInventory = character.GetComponent<InventoryPlayer>();
            // A temporary instance of the fuel definition identifies one matching item to remove
            // from the inventory; it is unregistered afterwards whether or not removal succeeded.
            var itemInstance = ItemFactory.CreateInstance(burnerFuels[fuelIndex].fuelDefinition, Guid.NewGuid());
            if (characterInventory.itemCollectionGroup.CanRemove(itemInstance).error == null) {
                if (characterInventory.itemCollectionGroup.Remove(itemInstance).error == null) {
                    AddBurnerFuel(fuelIndex);
                }
            }
            ItemRegistry.UnRegister(itemInstance.ID);
        }
        
        [Server]
        public void Server_SetBurnerFuel(int[] burnerFuelIndexes, float currentBurnerFuelSeconds)
        {
            // Replaces the queue and head time, which is how a loaded game restores fuel.
            this.burnerFuelIndexes = burnerFuelIndexes.ToList();
            this.currentBurnerFuelSeconds = currentBurnerFuelSeconds;
            canTakeBurnerFuel = this.burnerFuelIndexes.Count < maxBurnerFuel;
            // With fuel left, the burner target is set downward, so a restored ship starts by
            // descending.
            if (currentBurnerFuelSeconds > 0f) Descend();
            if (OnFuelChanged != null) OnFuelChanged();
        }

        public int[] GetBurnerFuelIndexes()
        {
            return burnerFuelIndexes.ToArray();
        }

        private void Ascend()
        {
            targetBurnerVelocity = new Vector3(0f, ascensionSpeed, 0f);
            // The delta is computed once from the current burner velocity, giving a linear ramp
            // over velocityTransitionTime.
            burnerTransitionDelta = (targetBurnerVelocity - burnerVelocity)*Time.fixedDeltaTime/velocityTransitionTime;
            isLanded = false;
            isAscending = true;
            leverAnimator.SetBool("IsAscending", true);
            SeekerAlertSystem.instance.Server_AirshipLeftGround();
            if (OnTakeoff != null) OnTakeoff();
        }

        private void Descend()
        {
            targetBurnerVelocity = new Vector3(0f, -descensionSpeed, 0f);
            burnerTransitionDelta = (targetBurnerVelocity - burnerVelocity)*Time.fixedDeltaTime/velocityTransitionTime;
            isAscending = false;
            leverAnimator.SetBool("IsAscending", false);
        }

        private void LevelOut()
        {
            targetBurnerVelocity = Vector3.zero;
            burnerTransitionDelta = GetVelocityDelta(burnerVelocity, targetBurnerVelocity);
        }

        /// <summary>
        /// Unlike the other changes, the burner velocity is zeroed at once; isLanded stops fuel use
        /// and burner effects until Ascend.
        /// </summary>
        private void Land()
        {
            burnerVelocity = Vector3.zero;
            targetBurnerVelocity = Vector3.zero;
            isAscending = false;
            isLanded = true;
            leverAnimator.SetBool("IsAscending", false);
            SeekerAlertSystem.instance.Server_RegisterNoise(transform.position, NoiseLevel.Deafening);
            AudioSource.PlayClipAtPoint(landingSound, transform.position, landingSoundVolume);
            if (OnLand != null) OnLand();
        }

        private void ApplyWind(Vector3 wind)
        {
            targetWindVelocity = wind;
            windTransitionDelta = GetVelocityDelta(windVelocity, targetWindVelocity);
        }

        private void AddBurnerFuel(int fuelIndex)
        {
            burnerFuelIndexes.Add(fuelIndex);
            // Only an item added to an empty queue sets the head time; later items wait their
            // turn.
            if (burnerFuelIndexes.Count == 1) {
                currentBurnerFuelSeconds = burnerFuels[fuelIndex].secondsPer;
            }
            canTakeBurnerFuel = burnerFuelIndexes.Count < maxBurnerFuel;
            if (OnFuelChanged != null) OnFuelChanged();
        }

        /// <summary>
        /// Fires OnFuelChanged on every tick it runs, not only when the queue changes.
        /// </summary>
        private void UseBurnerFuel(float seconds)
        {
            if (isLanded || burnerFuelIndexes.Count == 0) return;
            // Taken before subtracting: an item is dropped only if it was actually burning, so a
            // head that starts at zero gets its seconds added instead.
            bool firstFuelBurning = currentBurnerFuelSeconds > 0f;
            currentBurnerFuelSeconds -= seconds;

            if (currentBurnerFuelSeconds <= 0f) {
                if (firstFuelBurning && burnerFuelIndexes.Count > 0) {
                    burnerFuelIndexes.RemoveAt(0);
                }
                
                if (burnerFuelIndexes.Count > 0) {
                    // The overdraw carries over: 0.01 s left minus a 0.02 tick gives -0.01, and a
                    // next item of 30 s gives 29.99.
                    currentBurnerFuelSeconds += burnerFuels[burnerFuelIndexes[0]].secondsPer;
                } else {
                    currentBurnerFuelSeconds = 0f;
                }
            }
            canTakeBurnerFuel = burnerFuelIndexes.Count < maxBurnerFuel;
            if (OnFuelChanged != null) OnFuelChanged();
        }

        /// <summary>
        /// Particle module structs write through to their system, so assigning to these local
        /// copies takes effect. Effects are strongest when the burner target points up, medium when
        /// level and weakest when descending.
        /// </summary>
        private void SetBurnerFX()
        {
            var fireMain = burner.fire.main;
            var fireEmission = burner.fire.emission;
            var smokeMain = burner.smoke.main;
            var smokeEmission = burner.smoke.emission;
            
            if (isLanded || currentBurnerFuelSeconds <= 0f) {
                if (burner.fire.isPlaying) burner.fire.Stop();
                if (burner.smoke.isPlaying) burner.smoke.Stop();
                if (burnerAudio.isPlaying) burnerAudio.Stop();
            } else {
                if (burner.fire.isStopped) burner.fire.Play();
                if (burner.smoke.isStopped) burner.smoke.Play();
                if (!burnerAudio.isPlaying) burnerAudio.Play();
                
                if (targetBurnerVelocity.y > 0f) {
                    smokeMain.startLifetime = 1f;
                    smokeMain.startSpeed = 0.7f;
                    smokeEmission.rateOverTime = 7f;
                    fireMain.startSpeed = 0.1f;
                    fireMain.startSize = 0.3f;
                    fireEmission.rateOverTime = 12f;
                } else if (targetBurnerVelocity.y == 0f) {
                    smokeMain.startLifetime = 1f;
                    smokeMain.startSpeed = 0.5f;
                    smokeEmission.rateOverTime = 4f;
                    fireMain.startSpeed = 0.05f;
                    fireMain.startSize = 0.2f;
                    fireEmission.rateOverTime = 8f;
                } else {
                    smokeMain.startLifetime = 2f;
                    smokeMain.startSpeed = 0.3f;
                    smokeEmission.rateOverTime = 2f;
                    fireMain.startSpeed = 0.02f;
                    fireMain.startSize = 0.15f;
                    fireEmission.rateOverTime = 4f;
                }
            }
        }

        /// <summary>
        /// For example, current 0, target 5, a 0.02 tick and 2 s transition give a step of 0.05.
        /// </summary>
        private Vector3 GetVelocityDelta(Vector3 current, Vector3 target)
        {
            return ((target - current)*Time.fixedDeltaTime)/velocityTransitionTime;
        }

        /// <summary>
        /// Each axis is clamped between its current and target values, so 4.98 plus 0.05 toward 5
        /// returns 5, and a delta pointing away from the target cannot move that axis.
        /// </summary>
        private Vector3 GetNewVelocity(Vector3 current, Vector3 target, Vector3 delta)
        {
            if (current == target) return current;
            current.x = Mathf.Clamp(current.x + delta.x, Mathf.Min(current.x, target.x), Mathf.Max(current.x, target.x));
            current.y = Mathf.Clamp(current.y + delta.y, Mathf.Min(current.y, target.y), Mathf.Max(current.y, target.y));
            current.z = Mathf.Clamp(current.z + delta.z, Mathf.Min(current.z, target.z), Mathf.Max(current.z, target.z));
            return current;
        }

        /// <summary>
        /// Probes the inventory with a temporary instance and then unregisters it; the answer is
        /// true only with no error and a true result.
        /// </summary>
        private bool CharacterHasFuel(Character character, int fuelIndex)
        {
            var definition = burnerFuels[fuelIndex].fuelDefinition;
            var characterInventory = character.GetComponent<InventoryPlayer>();
            var itemInstance = ItemFactory.CreateInstance(definition, Guid.NewGuid());
            var canRemove = characterInventory.itemCollectionGroup.CanRemove(itemInstance);
            ItemRegistry.UnRegister(itemInstance.ID);
            return canRemove.error == null && canRemove.result;
        }

        public SaveData Save()
        {
            SaveData data = new SaveData();
            data.position = transform.position;
            // A ship below wind height is saved just under it; with elevation 0 and yWindKicksIn
            // 10, y becomes 9.9.
            if (transform.position.y < elevationHeight + yWindKicksIn) {
                data.position.y = elevationHeight + yWindKicksIn - 0.1f;
            }
            data.rotation = transform.rotation;
            data.buildLog = GetComponent<AirshipStructure>().GetBuildLog();
            data.burnerActivated = isAscending;
            data.burnerFuelIndexes = GetBurnerFuelIndexes();
            data.currentBurnerFuelSeconds = currentBurnerFuelSeconds;
            return data;
        }

        [Serializable]
        public partial class SaveData
        {
            public Vector3 position;
            public Quaternion rotation;
            /// <summary>
            /// The value of isAscending at save time.
            /// </summary>
            public bool burnerActivated;
            public AirshipStructure.BuildLog[] buildLog;
            /// <summary>
            /// Fuel queue in burning order, head first.
            /// </summary>
            public int[] burnerFuelIndexes;
            public float currentBurnerFuelSeconds;
        }
    }
}
