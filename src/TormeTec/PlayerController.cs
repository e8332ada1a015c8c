using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Devdog.General2;
using Devdog.General2.UI;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Database;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;
using ItemCollection = Devdog.Rucksack.Collections.ICollection<Devdog.Rucksack.Items.IItemInstance>;

namespace TormeTec
{
    /// <summary>
    /// The player's own class, beside DsPlayer, InventoryPlayer, MovementController and
    /// CharacterController. It drives FreeState and BuildState, keeps the condition bars, holds
    /// the equipped tool, carries out tool hits and build commands, and saves and restores the
    /// player. It starts disabled: Terraformer enables it once the first generation is done.
    /// </summary>
    public class PlayerController : NetworkBehaviour
    {
        [Header("Condition")]
        public int maxHealth = 100;
        public int maxHunger = 100;
        public int maxThirst = 100;
        public float maxStamina = 100f;
        public float staminaLossPerSecond = 20f;
        public float staminaGainPerSecond = 10f;
        public float staminaDelayBeforeRecharge = 2f;
        [SerializeField] private bool staminaActive = true;
        /// <summary>
        /// Seconds of play per point of hunger and of thirst lost. At zero of either, health drops a
        /// point every starvingDamageSeconds.
        /// </summary>
        public float secondsPerHungerPoint = 36f;
        public float secondsPerThirstPoint = 24f;
        public float starvingDamageSeconds = 5f;
        /// <summary>
        /// Each sprinting footstep (Sprint) counts as this many extra seconds of hunger and thirst.
        /// </summary>
        public float sprintStepSeconds = 0.5f;
        [SerializeField] private float fallDamageHeight = 5f;
        [SerializeField] private float fallHeightSeekerCanHear = 2f;
        /// <summary>
        /// A fall of FallDamageHeight costs this much health, and each unit further as much again.
        /// </summary>
        public int fallDamagePerUnit = 10;
        public bool godMode;
        /// <summary>
        /// Set by AmbientArea while the player is in a protected place: attacks do no damage.
        /// </summary>
        [HideInInspector] public bool cantBeAttacked;

        /// <summary>
        /// Left where the player died, holding the player's items: needs a DsItemCollectionCreator
        /// with room for the inventory and the action bar.
        /// </summary>
        [Header("Death")]
        public GameObject coffinPrefab;
        public float respawnDelay = 5f;
        [Multiline] public string deathMessage = "You died. Your belongings are in a coffin where you fell.";

        /// <summary>
        /// The held tool model is its first child.
        /// </summary>
        [Header("Moving")]
        public Transform heldMountPoint;
        public float crouchHeight = 1f;

        [Header("Items")]
        public Material itemAlertMaterial;
        public float spottedItemsPulseSeconds = 5f;
        public string actionBarCollectionName = "Action Bar";
        public string inventoryCollectionName = "Inventory";

        /// <summary>
        /// Damage of a revolver shot, by ammunition type (the tool's mode, an index into its
        /// resources).
        /// </summary>
        [Header("Tools")]
        public int[] revolverDamage = { 1, 3 };
        public float throwSpeed = 10f;
        public int canteenDrinkAmount = 10;

        [Header("Building")]
        public Recipe[] platformRecipes;
        public Recipe[] wallRecipes;
        public Recipe[] rampRecipes;
        public Recipe[] applianceRecipes;
        public Material m_Blueprint;
        public Material m_BlueprintBlocked;
        public float m_BuildDistance = 5f;

        public event Action<string> OnCrosshairMessageChanged;
        public event Action<string, bool, float, bool> OnStoryMessageChanged;
        public event Action OnStatsChanged;

        [HideInInspector] public SeekerAlertSystem seekerAlertSystem;

        private DsPlayer player;
        private InventoryPlayer inventory;
        private MovementController movement;
        private CharacterController characterController;
        private State<PlayerController> currentState;
        private FreeState freeState;

        private int health;
        private int hunger;
        private int thirst;
        private float stamina;
        private float hungerTime;
        private float thirstTime;
        private float starvingTime;
        private float standingHeight;
        private Vector3 standingCenter;
        private Vector3 respawnLocalPosition;

        private ToolInstance currentTool;
        private GameObject heldModel;
        private GameObject unequippingModel;
        private float busyUntil;
        private bool isCharging;
        private bool chargePending;
        private bool pendingDrain;
        private int pendingCharge;
        private Action pendingChargeDone;

        private bool buildMenuShown;
        private List<ConsumableDefinition> learnedFrom = new List<ConsumableDefinition>();
        private List<DsItemCollectionCreator> coffins = new List<DsItemCollectionCreator>();

        public DsPlayer Player { get { return player; } }
        public int Health { get { return health; } }
        public int Hunger { get { return hunger; } }
        public int Thirst { get { return thirst; } }
        public float Stamina { get { return stamina; } }
        /// <summary>
        /// Whether sprinting spends stamina; the HUD shows the stamina bar only then.
        /// </summary>
        public bool StaminaActive { get { return staminaActive && !godMode; } }
        public float FallDamageHeight { get { return fallDamageHeight; } }
        public float FallHeightSeekerCanHear { get { return fallHeightSeekerCanHear; } }
        public bool IsDead { get; private set; }
        /// <summary>
        /// True on terrain, false on an airship.
        /// </summary>
        public bool OnGround { get; private set; }
        /// <summary>
        /// The player's airship; it stays set while the player is on the ground.
        /// </summary>
        public AirshipController CurrentAirship { get; private set; }
        public AirshipStructure CurrentAirshipStructure { get { return CurrentAirship != null ? CurrentAirship.GetComponent<AirshipStructure>() : null; } }
        public LocationController CurrentLocationController { get; private set; }
        /// <summary>
        /// The equipped tool, or null.
        /// </summary>
        public ToolInstance CurrentTool { get { return currentTool; } }
        /// <summary>
        /// True for the use time of the last tool or consumable used, and while a charge moves.
        /// </summary>
        public bool IsBusyInteracting { get { return Time.time < busyUntil || isCharging; } }
        /// <summary>
        /// True while a tool hit uses a trigger, so its callbacks can tell a hit from a use.
        /// </summary>
        public bool IsToolHitActivation { get; private set; }

        private IEnumerable<ItemCollection> Collections { get { return inventory.itemCollectionGroup.collections; } }
        private ItemCollection ActionBar { get { return FindCollection(actionBarCollectionName); } }
        private Animator HeldAnimator { get { return heldModel != null ? heldModel.GetComponentInChildren<Animator>() : null; } }

        // ---------------------------------------------------------------- Driving its states

        private void Awake()
        {
            player = GetComponent<DsPlayer>();
            inventory = GetComponent<InventoryPlayer>();
            movement = GetComponent<MovementController>();
            characterController = GetComponent<CharacterController>();
            standingHeight = characterController.height;
            standingCenter = characterController.center;
            seekerAlertSystem = SeekerAlertSystem.instance;
            CurrentAirship = FindObjectOfType<AirshipController>();
            // The player is revived where it first stands on the airship.
            if (CurrentAirship != null)
            {
                respawnLocalPosition = CurrentAirship.transform.InverseTransformPoint(transform.position);
            }
            health = maxHealth;
            hunger = maxHunger;
            thirst = maxThirst;
            stamina = maxStamina;
            freeState = new FreeState(this);
        }

        public override void OnStartLocalPlayer()
        {
            // A loaded player gets its items back before the world generation asks what it holds.
            SaveData data = LoadedData();
            if (data != null)
            {
                Restore(data);
            }
            if (HUD.instance != null)
            {
                HUD.instance.RegisterPlayer(this);
                HUD.instance.SetStaminaVisibility(StaminaActive);
            }
            ChangeState(freeState);
        }

        /// <summary>
        /// Runs when Terraformer enables this, after the first generation.
        /// </summary>
        private void Start()
        {
            if (!isLocalPlayer) { return; }

            // By now the airship stands where the save put it.
            SaveData data = LoadedData();
            if (data != null && CurrentAirship != null)
            {
                transform.position = CurrentAirship.transform.TransformPoint(data.airshipLocalPosition);
            }

            // The loading screen counts from one: this is the call that no registration pairs.
            LoadingScreen loadingScreen = FindObjectOfType<LoadingScreen>();
            if (loadingScreen != null) { loadingScreen.ItemFinishedLoading(); }
        }

        private void LateUpdate()
        {
            if (!isLocalPlayer || IsDead || currentState == null || DsGameSettings.settings.paused) { return; }
            currentState.Tick();
        }

        private void FixedUpdate()
        {
            if (!isLocalPlayer || IsDead || DsGameSettings.settings.paused) { return; }
            if (currentState != null) { currentState.FixedTick(); }
            if (!godMode) { Starve(Time.fixedDeltaTime); }
        }

        private void ChangeState(State<PlayerController> state)
        {
            if (currentState != null) { currentState.OnStateExit(); }
            currentState = state;
            currentState.OnStateEnter();
        }

        // ---------------------------------------------------------------- Messages

        public void SetCrosshairMessage(string message)
        {
            OnCrosshairMessageChanged?.Invoke(message);
        }

        public void SetStoryMessage(string message, bool pulse = false, float pulseTime = 5f, bool overrideCurrentMessage = false)
        {
            OnStoryMessageChanged?.Invoke(message, pulse, pulseTime, overrideCurrentMessage);
        }

        public void ShowLogItem(string message)
        {
            if (HUD.instance != null) { HUD.instance.ShowLogItem(message); }
        }

        // ---------------------------------------------------------------- Condition

        /// <summary>
        /// Kept within 0 and maxStamina, so running dry holds it at exactly zero.
        /// </summary>
        public void SetStamina(float value)
        {
            stamina = Mathf.Clamp(value, 0f, maxStamina);
            OnStatsChanged?.Invoke();
        }

        public void Drink(int amount)
        {
            thirst = Mathf.Clamp(thirst + amount, 0, maxThirst);
            OnStatsChanged?.Invoke();
        }

        public void Eat(int amount)
        {
            hunger = Mathf.Clamp(hunger + amount, 0, maxHunger);
            OnStatsChanged?.Invoke();
        }

        private void Heal(int amount)
        {
            health = Mathf.Clamp(health + amount, 0, maxHealth);
            OnStatsChanged?.Invoke();
        }

        [Server]
        public void Server_TakeDamage(int damage)
        {
            if (!isServer || cantBeAttacked) { return; }
            Hurt(damage);
        }

        [Server]
        public void Server_TakeFallDamage(float fallHeight)
        {
            if (!isServer) { return; }
            Hurt(Mathf.RoundToInt((fallHeight - fallDamageHeight + 1f) * fallDamagePerUnit));
        }

        private void Hurt(int damage)
        {
            if (IsDead || godMode || damage <= 0) { return; }
            health = Mathf.Max(0, health - damage);
            OnStatsChanged?.Invoke();
            if (health == 0) { Die(); }
        }

        /// <summary>
        /// Hunger and thirst run down with time; at zero of either, health follows.
        /// </summary>
        private void Starve(float seconds)
        {
            hungerTime += seconds;
            thirstTime += seconds;
            if (hungerTime >= secondsPerHungerPoint) { hungerTime -= secondsPerHungerPoint; Eat(-1); }
            if (thirstTime >= secondsPerThirstPoint) { thirstTime -= secondsPerThirstPoint; Drink(-1); }
            starvingTime = hunger == 0 || thirst == 0 ? starvingTime + seconds : 0f;
            if (starvingTime >= starvingDamageSeconds) { starvingTime = 0f; Hurt(1); }
        }

        /// <summary>
        /// Called by MovementController on each sprinting footstep.
        /// </summary>
        public void Sprint()
        {
            if (!IsDead && !godMode) { Starve(sprintStepSeconds); }
        }

        /// <summary>
        /// The player's items go into a coffin where it died; it comes back on the airship after
        /// respawnDelay.
        /// </summary>
        private void Die()
        {
            IsDead = true;
            UnequipCurrentTool(false);
            DropCoffin();
            seekerAlertSystem.Server_SetPlayerDeadStatus(true);
            SetStoryMessage(deathMessage, true, respawnDelay, true);
            StartCoroutine(Revive());
        }

        private IEnumerator Revive()
        {
            yield return new WaitForSeconds(respawnDelay);
            if (CurrentAirship != null)
            {
                transform.SetParent(CurrentAirship.transform, true);
                transform.position = CurrentAirship.transform.TransformPoint(respawnLocalPosition);
                SetOnGround(false);
            }
            health = maxHealth;
            hunger = maxHunger;
            thirst = maxThirst;
            stamina = maxStamina;
            IsDead = false;
            seekerAlertSystem.Server_SetPlayerDeadStatus(false);
            movement.ResetAfterDeath();
            OnStatsChanged?.Invoke();
        }

        private void DropCoffin()
        {
            if (coffinPrefab == null || !Collections.Any(c => c.GetAll().Any())) { return; }
            // It goes on what the player lies on: after a fatal fall from the airship the player is still
            // the airship's child, as the fall damage comes before the move to the ground.
            RaycastHit ground;
            Transform airship = Physics.Raycast(transform.TransformPoint(characterController.center), Vector3.down, out ground, characterController.height,
                ~LayerMask.GetMask("Player"), QueryTriggerInteraction.Ignore) ? DsGameHelper.FindAirshipParent(ground.transform) : null;
            GameObject coffin = Instantiate(coffinPrefab, transform.position, Quaternion.Euler(0f, transform.eulerAngles.y, 0f), airship != null ? airship : GameObject.Find("Terrain").transform);
            DsItemCollectionCreator creator = coffin.GetComponent<DsItemCollectionCreator>();
            foreach (ItemCollection collection in Collections)
            {
                for (int i = 0; i < collection.slotCount; i++)
                {
                    // The instances themselves go in, so tools keep their mode and charges.
                    if (collection[i] != null && creator.collection.Add(collection[i], collection.GetAmount(i)).error == null)
                    {
                        collection.Set(i, null, 0);
                    }
                }
            }
            coffins.Add(creator);
        }

        // ---------------------------------------------------------------- Moving

        public void Crouch()
        {
            float drop = standingHeight - crouchHeight;
            characterController.height = crouchHeight;
            characterController.center = standingCenter - new Vector3(0f, drop / 2f, 0f);
            movement.playerCamera.transform.localPosition -= new Vector3(0f, drop, 0f);
        }

        /// <summary>
        /// Looks up from inside the crouched body (which the ray does not hit) to where the standing
        /// head would be.
        /// </summary>
        public bool CanStand()
        {
            return !Physics.Raycast(transform.TransformPoint(characterController.center), transform.up, out _,
                standingHeight - crouchHeight / 2f, ~LayerMask.GetMask("Player"), QueryTriggerInteraction.Ignore);
        }

        public void Stand()
        {
            float rise = standingHeight - characterController.height;
            characterController.height = standingHeight;
            characterController.center = standingCenter;
            movement.playerCamera.transform.localPosition += new Vector3(0f, rise, 0f);
        }

        /// <summary>
        /// MovementController calls this when the player moves between terrain (true) and an airship
        /// (false). The fuel bar shows while aboard.
        /// </summary>
        public void SetOnGround(bool onGround)
        {
            OnGround = onGround;
            if (onGround)
            {
                if (HUD.instance != null) { HUD.instance.DeregisterAirship(); }
                seekerAlertSystem.Server_PlayerTouchedGround(transform.position);
            }
            else
            {
                AirshipController airship = GetComponentInParent<AirshipController>();
                if (airship != null) { CurrentAirship = airship; }
                if (HUD.instance != null && CurrentAirship != null) { HUD.instance.RegisterAirship(CurrentAirship); }
            }
        }

        /// <summary>
        /// Every landing; one on terrain tells the seeker the player is on the ground. Landing noise
        /// and fall damage are MovementController's.
        /// </summary>
        public void Land(bool justJumped, float fallHeight)
        {
            if (OnGround) { seekerAlertSystem.Server_PlayerTouchedGround(transform.position); }
        }

        public void EnterGravelPatch()
        {
            movement.inGravelPatch++;
        }

        public void ExitGravelPatch()
        {
            movement.inGravelPatch = Mathf.Max(0, movement.inGravelPatch - 1);
        }

        // ---------------------------------------------------------------- Where it is

        public void SetLocationController(LocationController locationController)
        {
            CurrentLocationController = locationController;
        }

        public void LocationSpotted(Transform location, string message, bool pulseItems)
        {
            if (!string.IsNullOrEmpty(message)) { SetStoryMessage(message, true); }
            if (pulseItems) { StartCoroutine(PulseItems(location, spottedItemsPulseSeconds)); }
        }

        public void PulseCurrentLocationItems(float seconds)
        {
            if (CurrentLocationController == null) { return; }
            LocationLoader location = CurrentLocationController.GetComponentInParent<LocationLoader>();
            StartCoroutine(PulseItems(location != null ? location.transform : CurrentLocationController.transform, seconds));
        }

        /// <summary>
        /// The items lying in the location wear itemAlertMaterial for a while, then their own
        /// materials again.
        /// </summary>
        private IEnumerator PulseItems(Transform location, float seconds)
        {
            var lit = new List<(Renderer renderer, Material[] materials)>();
            foreach (Item item in location.GetComponentsInChildren<Item>())
            {
                foreach (Renderer renderer in item.GetComponentsInChildren<Renderer>())
                {
                    if (renderer.sharedMaterial == itemAlertMaterial) { continue; }
                    lit.Add((renderer, renderer.sharedMaterials));
                    renderer.sharedMaterials = Enumerable.Repeat(itemAlertMaterial, Mathf.Max(1, renderer.sharedMaterials.Length)).ToArray();
                }
            }
            yield return new WaitForSeconds(seconds);
            foreach (var (renderer, materials) in lit)
            {
                if (renderer != null) { renderer.sharedMaterials = materials; }
            }
        }

        // ---------------------------------------------------------------- Inventory

        private ItemCollection FindCollection(string collectionName)
        {
            return Collections.FirstOrDefault(c => c.ToString() == collectionName);
        }

        private IItemInstance FindItem(Func<IItemInstance, bool> match)
        {
            foreach (ItemCollection collection in Collections)
            {
                for (int i = 0; i < collection.slotCount; i++)
                {
                    if (collection[i] != null && match(collection[i])) { return collection[i]; }
                }
            }
            return null;
        }

        private ToolInstance FindTool(ToolType toolType)
        {
            return FindItem(i => i is ToolInstance tool && tool.ToolDefinition.ToolType == toolType) as ToolInstance;
        }

        /// <summary>
        /// Counts the inventory and the action bar.
        /// </summary>
        public int GetItemCount(UnityItemDefinition definition)
        {
            int count = 0;
            foreach (ItemCollection collection in Collections)
            {
                for (int i = 0; i < collection.slotCount; i++)
                {
                    if (collection[i] != null && ReferenceEquals(collection[i].itemDefinition, definition)) { count += collection.GetAmount(i); }
                }
            }
            return count;
        }

        /// <summary>
        /// All or nothing. The inventory gives first, so the action bar keeps its items as long as
        /// it can.
        /// </summary>
        public bool RemoveItem(UnityItemDefinition definition, int amount = 1)
        {
            if (definition == null || GetItemCount(definition) < amount) { return false; }
            foreach (ItemCollection collection in Collections.OrderBy(c => c.ToString() == actionBarCollectionName))
            {
                for (int i = 0; i < collection.slotCount && amount > 0; i++)
                {
                    if (collection[i] != null && ReferenceEquals(collection[i].itemDefinition, definition))
                    {
                        int taken = Mathf.Min(amount, collection.GetAmount(i));
                        collection.Set(i, collection[i], collection.GetAmount(i) - taken);
                        amount -= taken;
                    }
                }
            }
            UpdateSelectedTool(false);
            return true;
        }

        /// <summary>
        /// Adds as many as fit; showLogItem logs "+n name".
        /// </summary>
        public void CreateAndAddItem(UnityItemDefinition definition, int amount, bool showLogItem = false)
        {
            if (definition == null || amount <= 0) { return; }
            IItemInstance item = ItemFactory.CreateInstance(definition, Guid.NewGuid());
            int adding = Mathf.Min(amount, inventory.itemCollectionGroup.GetCanAddAmount(item, amount).result);
            if (adding <= 0 || inventory.itemCollectionGroup.Add(item, adding).error != null)
            {
                ItemRegistry.UnRegister(item.ID);
                adding = 0;
            }
            if (showLogItem && adding > 0) { ShowLogItem(string.Format("+{0} {1}", adding, definition.name)); }
            if (adding < amount) { ShowLogItem("<#D45A49>Inventory is full</color>"); }
        }

        /// <summary>
        /// Whether one more of the item fits in the inventory or the action bar.
        /// </summary>
        public bool CanLootItem(DsItemDefinition definition)
        {
            if (definition == null) { return false; }
            IItemInstance item = ItemFactory.CreateInstance(definition, Guid.NewGuid());
            bool fits = inventory.itemCollectionGroup.GetCanAddAmount(item, 1).result > 0;
            ItemRegistry.UnRegister(item.ID);
            return fits;
        }

        /// <summary>
        /// Recipes are learned by using a consumable that teaches them.
        /// </summary>
        public bool HasLearned(Recipe recipe)
        {
            return learnedFrom.Exists(c => c.LearnRecipe == recipe);
        }

        /// <summary>
        /// Puts the tool away once it has left the player's collections (moved into a container,
        /// used up).
        /// </summary>
        public void UpdateSelectedTool(bool animate)
        {
            if (currentTool != null && FindItem(i => ReferenceEquals(i, currentTool)) == null) { UnequipCurrentTool(animate); }
        }

        // ---------------------------------------------------------------- Tools and the action bar

        /// <summary>
        /// Uses the tool or consumable in the slot (its DoUse); other items do nothing on the bar.
        /// </summary>
        public bool UseActionBarSlot(int slot)
        {
            ItemCollection actionBar = ActionBar;
            if (IsDead || IsBusyInteracting || slot < 0 || slot >= actionBar.slotCount) { return false; }
            UnityItemInstance item = actionBar[slot] as UnityItemInstance;
            if (!(item is ToolInstance || item is ConsumableInstance)) { return false; }
            var used = item.DoUse(player, new ItemContext());
            if (used.error != null) { return false; }
            if (used.result.reduceStackSize) { actionBar.Set(slot, item, actionBar.GetAmount(slot) - used.result.usedAmount); }
            return true;
        }

        public int GetNextActionBarSlotWithTool()
        {
            return FindActionBarSlotWithTool(1);
        }

        public int GetPreviousActionBarSlotWithTool()
        {
            return FindActionBarSlotWithTool(-1);
        }

        /// <summary>
        /// The nearest other slot that way from the held tool's slot that holds a tool, wrapping; -1
        /// if there is none. The repair hammer opens the build menu rather than being held, so it is
        /// passed by.
        /// </summary>
        private int FindActionBarSlotWithTool(int step)
        {
            ItemCollection actionBar = ActionBar;
            int count = actionBar.slotCount;
            int current = -1;
            for (int i = 0; currentTool != null && i < count; i++)
            {
                if (ReferenceEquals(actionBar[i], currentTool)) { current = i; }
            }
            int start = current >= 0 ? current : (step > 0 ? -1 : count);
            for (int k = 1; k <= count; k++)
            {
                int slot = ((start + step * k) % count + count) % count;
                ToolInstance tool = actionBar[slot] as ToolInstance;
                if (slot != current && tool != null && tool.ToolDefinition.ToolType != ToolType.RepairHammer) { return slot; }
            }
            return -1;
        }

        /// <summary>
        /// Holds the tool with that item id. Using the held tool again with toggle puts it away. A
        /// decoration is placed on the airship in build mode; any other tool is used roaming.
        /// </summary>
        public void EquipTool(string itemGuid, bool toggle)
        {
            Guid id = new Guid(itemGuid);
            ToolInstance tool = FindItem(i => i.ID == id) as ToolInstance;
            if (tool == null || IsDead) { return; }
            if (tool == currentTool)
            {
                if (toggle) { UnequipCurrentTool(true); }
                return;
            }
            Hold(tool);
            ToolType toolType = tool.ToolDefinition.ToolType;
            if (toolType == ToolType.Decoration || toolType == ToolType.WallDecoration || toolType == ToolType.SurfaceDecoration)
            {
                if (CurrentAirship != null) { ChangeState(new BuildState(this, BuildState.BuildingMode.Decoration, 0)); }
            }
            else if (currentState != freeState)
            {
                ChangeState(freeState);
            }
        }

        private void Hold(ToolInstance tool)
        {
            PutAway(unequippingModel);
            PutAway(heldModel);
            unequippingModel = null;
            heldModel = null;
            CancelCharge();
            currentTool = tool;
            if (tool.ToolDefinition.HeldModel != null) { heldModel = Instantiate(tool.ToolDefinition.HeldModel, heldMountPoint, false); }
        }

        private static void PutAway(GameObject model)
        {
            // Unparented at once, so the mount point's first child is the model now held.
            if (model != null)
            {
                model.transform.SetParent(null, true);
                Destroy(model);
            }
        }

        /// <summary>
        /// Leaves build mode and puts the tool away. With animate the held model plays "Unequip"
        /// and goes in UnequipFinished.
        /// </summary>
        public void UnequipCurrentTool(bool animate)
        {
            if (buildMenuShown) { SetBuildMenuVisible(false); }
            if (currentState is BuildState) { ChangeState(freeState); }
            if (currentTool == null) { return; }
            currentTool = null;
            CancelCharge();
            Animator animator = HeldAnimator;
            if (animate && animator != null)
            {
                PutAway(unequippingModel);
                unequippingModel = heldModel;
                animator.SetTrigger("Unequip");
            }
            else
            {
                PutAway(heldModel);
            }
            heldModel = null;
        }

        /// <summary>
        /// UnequipBehaviour, as the unequip animation ends.
        /// </summary>
        public void UnequipFinished()
        {
            PutAway(unequippingModel);
            unequippingModel = null;
        }

        /// <summary>
        /// Drinks from the canteen, swings the held tool, or fires the revolver (reloading when it is
        /// empty). The hit lands on the held model's Hit animation event (HeldItem), or at once
        /// without an animator.
        /// </summary>
        public void UseCurrentTool()
        {
            ToolInstance tool = currentTool;
            if (tool == null || IsDead || IsBusyInteracting) { return; }
            if (tool.ToolDefinition.ToolType == ToolType.Canteen)
            {
                // A sip: one charge, taken on the drain animation.
                Server_DrainChargeTool(ToolType.Canteen, 1, () => Drink(canteenDrinkAmount));
                return;
            }
            if (tool.ToolDefinition.ToolType == ToolType.Revolver)
            {
                if (!tool.DrainCharge(1))
                {
                    Reload();
                    return;
                }
            }
            else if (!tool.ToolDefinition.CanHit)
            {
                return;
            }
            busyUntil = Time.time + tool.ToolDefinition.UseBusyTime;
            Animator animator = HeldAnimator;
            if (animator != null) { animator.SetTrigger("Use"); }
            else { DoCurrentToolHit(); }
        }

        /// <summary>
        /// The hit on what the camera faces within the tool's HitRange. A revolver shot hurts an
        /// enemy; otherwise a trigger made for tool hits is used, with the hit recorded on the
        /// player's trigger selector.
        /// </summary>
        public void DoCurrentToolHit()
        {
            ToolInstance tool = currentTool;
            if (tool == null) { return; }
            Transform view = Camera.main.transform;
            RaycastHit hit;
            if (!Physics.Raycast(view.position, view.forward, out hit, tool.ToolDefinition.HitRange, ~LayerMask.GetMask("Player"), QueryTriggerInteraction.Ignore)) { return; }

            EnemyController enemy = hit.collider.GetComponentInParent<EnemyController>();
            if (tool.ToolDefinition.ToolType == ToolType.Revolver && enemy != null)
            {
                enemy.Server_TakeDamage(revolverDamage[Mathf.Clamp(tool.Mode, 0, revolverDamage.Length - 1)]);
                return;
            }

            DsUNetTrigger trigger = hit.collider.GetComponentInParent<DsUNetTrigger>();
            if (trigger == null || !trigger.triggeredByToolHit) { return; }
            player.triggerSelector.TriggerHitPosition = hit.point;
            player.triggerSelector.TriggerHitRotation = Quaternion.LookRotation(hit.normal);
            IsToolHitActivation = true;
            try
            {
                trigger.Use(player);
            }
            finally
            {
                IsToolHitActivation = false;
            }
        }

        public void PerformCurrentToolHitFX(MadeOfType madeOf)
        {
            HeldItem heldItem = heldModel != null ? heldModel.GetComponentInChildren<HeldItem>() : null;
            if (heldItem != null) { heldItem.PerformHitFX(madeOf); }
        }

        /// <summary>
        /// Loads the held tool from its resources in the inventory (the revolver's ammunition), each
        /// item worth ChargeValue charges. changeAmmoType first unloads it and moves to the next
        /// resource.
        /// </summary>
        public void Reload(bool changeAmmoType = false)
        {
            ToolInstance tool = currentTool;
            if (tool == null || IsDead || IsBusyInteracting) { return; }
            DsItemDefinition[] resources = tool.ToolDefinition.Resources;
            if (resources == null || resources.Length == 0) { return; }
            int perItem = Mathf.Max(1, tool.ToolDefinition.ChargeValue);
            if (changeAmmoType)
            {
                if (resources.Length < 2) { return; }
                CreateAndAddItem(resources[Mathf.Clamp(tool.Mode, 0, resources.Length - 1)], tool.ChargeCount / perItem);
                tool.ClearCharges();
                tool.ChangeMode((tool.Mode + 1) % resources.Length);
                ShowLogItem(resources[tool.Mode].name);
            }
            DsItemDefinition resource = resources[Mathf.Clamp(tool.Mode, 0, resources.Length - 1)];
            int items = Mathf.Min(GetItemCount(resource), Mathf.CeilToInt((float)tool.ChargesNeeded / perItem));
            if (items <= 0)
            {
                if (tool.ChargesNeeded > 0) { ShowLogItem("No " + resource.name); }
                return;
            }
            Server_RechargeTool(tool.ToolDefinition.ToolType, items * perItem, () => RemoveItem(resource, items));
        }

        /// <summary>
        /// Charges the held tool of that type on its Recharge animation event; onRecharged runs only
        /// if the charge moved.
        /// </summary>
        [Server]
        public void Server_RechargeTool(ToolType toolType, int amount, Action onRecharged)
        {
            if (!isServer) { return; }
            StartCharge(toolType, amount, onRecharged, false);
        }

        /// <summary>
        /// Drains the held tool of that type on its DrainCharge animation event; onDrained runs only
        /// if the charge moved.
        /// </summary>
        [Server]
        public void Server_DrainChargeTool(ToolType toolType, int amount, Action onDrained)
        {
            if (!isServer) { return; }
            StartCharge(toolType, amount, onDrained, true);
        }

        private void StartCharge(ToolType toolType, int amount, Action done, bool drain)
        {
            if (currentTool == null || currentTool.ToolDefinition.ToolType != toolType || isCharging) { return; }
            isCharging = true;
            chargePending = true;
            pendingDrain = drain;
            pendingCharge = amount;
            pendingChargeDone = done;
            Animator animator = HeldAnimator;
            if (animator != null)
            {
                animator.SetTrigger(drain ? "DrainCharge" : "Recharge");
            }
            else if (drain)
            {
                DoDrainChargeTool();
            }
            else
            {
                DoRechargeTool();
                RechargeAnimationFinished();
            }
        }

        private void CancelCharge()
        {
            isCharging = false;
            chargePending = false;
            pendingChargeDone = null;
        }

        public void DoRechargeTool()
        {
            MoveCharge(false);
        }

        public void DoDrainChargeTool()
        {
            MoveCharge(true);
            isCharging = false;
        }

        /// <summary>
        /// ToolAnimationEvent, as the recharge animation ends.
        /// </summary>
        public void RechargeAnimationFinished()
        {
            isCharging = false;
        }

        private void MoveCharge(bool drain)
        {
            if (!chargePending || pendingDrain != drain || currentTool == null) { return; }
            chargePending = false;
            Action done = pendingChargeDone;
            pendingChargeDone = null;
            ToolDefinition definition = currentTool.ToolDefinition;
            if (drain ? !currentTool.DrainCharge(pendingCharge) : !currentTool.Recharge(pendingCharge)) { return; }
            AudioClip clip = drain ? definition.DrainChargeSound : definition.RechargeSound;
            if (clip != null) { AudioSource.PlayClipAtPoint(clip, transform.position, drain ? definition.DrainChargeVolume : definition.RechargeVolume); }
            done?.Invoke();
        }

        /// <summary>
        /// Applies a consumable by its type and use values, and learns the recipe it teaches.
        /// </summary>
        [Server]
        public void Server_UseConsumable(ConsumableDefinition consumable)
        {
            if (!isServer || IsDead) { return; }
            busyUntil = Time.time + consumable.UseBusyTime;
            switch (consumable.ConsumableType)
            {
                case ConsumableType.Bandage:
                case ConsumableType.Antidote:
                    Heal(consumable.UseValue);
                    break;
                case ConsumableType.FoodTin:
                case ConsumableType.CookedFoodTin:
                case ConsumableType.RedMushroom:
                case ConsumableType.CactusFruit:
                    Eat(consumable.UseValue);
                    Drink(consumable.UseValue2);
                    break;
                case ConsumableType.Waterskin:
                    Drink(consumable.UseValue);
                    break;
                case ConsumableType.Stone:
                case ConsumableType.Bait:
                    Throw(consumable.useModel);
                    break;
            }
            if (consumable.LearnRecipe != null && !HasLearned(consumable.LearnRecipe))
            {
                learnedFrom.Add(consumable);
                ShowLogItem("Learned " + consumable.LearnRecipe.name);
            }
        }

        private void Throw(GameObject model)
        {
            if (model == null) { return; }
            Transform view = Camera.main.transform;
            GameObject thrown = Instantiate(model, view.position + view.forward, view.rotation);
            Rigidbody body = thrown.GetComponent<Rigidbody>();
            if (body != null) { body.velocity = view.forward * throwSpeed; }
        }

        // ---------------------------------------------------------------- Building

        /// <summary>
        /// Needs a repair hammer. From build mode the menu comes back to choose again; otherwise it
        /// opens or closes.
        /// </summary>
        public bool ShowBuildMenu()
        {
            if (IsDead || FindTool(ToolType.RepairHammer) == null) { return false; }
            bool show = currentState is BuildState || !buildMenuShown;
            if (currentState is BuildState) { ChangeState(freeState); }
            SetBuildMenuVisible(show);
            return true;
        }

        /// <summary>
        /// The menu is the UIWindow beside BuildMenu. While it is open the pointer is for its
        /// buttons, and walking and looking wait.
        /// </summary>
        private void SetBuildMenuVisible(bool visible)
        {
            BuildMenu buildMenu = FindObjectOfType<BuildMenu>();
            UIWindow window = buildMenu != null ? buildMenu.GetComponent<UIWindow>() : null;
            if (window == null) { return; }
            if (visible) { window.Show(); }
            else { window.Hide(); }
            buildMenuShown = visible;
            movement.SetInputActive(!visible);
            Cursor.visible = visible;
            Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
        }

        /// <summary>
        /// From the build menu: holds the repair hammer and builds in that mode, with the recipe at
        /// index of the mode's list.
        /// </summary>
        public void EquipForBuildingIfAble(BuildState.BuildingMode mode, int index)
        {
            ToolInstance hammer = FindTool(ToolType.RepairHammer);
            if (IsDead || hammer == null || CurrentAirship == null) { return; }
            SetBuildMenuVisible(false);
            if (currentTool != hammer) { Hold(hammer); }
            if (currentState is BuildState buildState) { buildState.SetBuildingMode(mode, index); }
            else { ChangeState(new BuildState(this, mode, index)); }
        }

        /// <summary>
        /// Platforms sit on a floor spot, ramps on the inner spot, walls on a wall spot.
        /// </summary>
        private Recipe[] StructureRecipes(StructureSpaceDefinition.SpaceSpot spot)
        {
            if (spot == StructureSpaceDefinition.SpaceSpot.Floor) { return platformRecipes; }
            return spot == StructureSpaceDefinition.SpaceSpot.Inner ? rampRecipes : wallRecipes;
        }

        public GameObject DisplayStructureBlueprint(int index, StructureSpaceDefinition.SpaceSpot spot, Vector3Int gridPosition, Vector3 modelRotation)
        {
            AirshipStructure airship = CurrentAirshipStructure;
            GameObject blueprint = MakeBlueprint(airship.GetStructurePrefab(StructureRecipes(spot)[index].outputStructure),
                airship.ToWorldPosition(gridPosition.x, gridPosition.y, gridPosition.z, spot), airship.ToWorldRotation(spot));
            // Turned as a built part is: only its Model child, about its own axes.
            Transform model = blueprint.transform.Find("Model");
            if (model != null) { model.Rotate(modelRotation, Space.Self); }
            return blueprint;
        }

        public GameObject DisplayApplianceBlueprint(int index, Vector3 position, Vector3 euler)
        {
            return MakeBlueprint(CurrentAirshipStructure.GetAppliancePrefab(applianceRecipes[index].outputAppliance), position, Quaternion.Euler(euler));
        }

        public GameObject DisplayDecorationBlueprint(Vector3 position, Vector3 euler)
        {
            ToolDefinition decoration = currentTool.ToolDefinition;
            return MakeBlueprint(decoration.BlueprintModel != null ? decoration.BlueprintModel : decoration.DecorationModel, position, Quaternion.Euler(euler));
        }

        /// <summary>
        /// A copy of the prefab on the airship in m_Blueprint. It is copied inactive and stripped of
        /// its scripts, so nothing of the part runs; its colliders stay for BuildState's overlap test,
        /// as triggers on a layer that no build ray or check looks at.
        /// </summary>
        private GameObject MakeBlueprint(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject blueprint = Instantiate(prefab, position, rotation, CurrentAirship.transform);
            prefab.SetActive(wasActive);
            foreach (MonoBehaviour behaviour in blueprint.GetComponentsInChildren<MonoBehaviour>(true)) { DestroyImmediate(behaviour); }
            foreach (Transform part in blueprint.GetComponentsInChildren<Transform>(true)) { part.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast"); }
            foreach (Collider collider in blueprint.GetComponentsInChildren<Collider>(true)) { collider.isTrigger = true; }
            foreach (Renderer renderer in blueprint.GetComponentsInChildren<Renderer>(true))
            {
                renderer.sharedMaterials = Enumerable.Repeat(m_Blueprint, Mathf.Max(1, renderer.sharedMaterials.Length)).ToArray();
            }
            blueprint.SetActive(true);
            return blueprint;
        }

        public void RemoveBlueprint(GameObject blueprint)
        {
            if (blueprint != null) { Destroy(blueprint); }
        }

        public bool CanDeconstructPlatform(AirshipPart part)
        {
            return CurrentAirshipStructure.CanDeconstructPlatform(part);
        }

        public bool CanDeconstructWall(AirshipPart part)
        {
            return CurrentAirshipStructure.CanDeconstructWall(part);
        }

        public bool CanDeconstructAppliance(AirshipPart part)
        {
            return CurrentAirshipStructure.CanDeconstructAppliance(part);
        }

        // The CallCmd_ wrappers are what the weaver makes of a [Command]: on the host, the command runs at once.
        public void CallCmd_BuildStructure(int index, NetworkInstanceId airshipNetId, StructureSpaceDefinition.SpaceSpot spot, StructureSpaceDefinition.Direction innerDirection, int x, int y, int z, Vector3 modelRotation)
        {
            Cmd_BuildStructure(index, airshipNetId, spot, innerDirection, x, y, z, modelRotation);
        }

        public void CallCmd_BuildAppliance(int index, NetworkInstanceId airshipNetId, Vector3 localPosition, Vector3 euler, GameObject targetPart)
        {
            Cmd_BuildAppliance(index, airshipNetId, localPosition, euler, targetPart);
        }

        public void CallCmd_BuildDecoration(NetworkInstanceId airshipNetId, Vector3 localPosition, Vector3 euler, GameObject targetPart)
        {
            Cmd_BuildDecoration(airshipNetId, localPosition, euler, targetPart);
        }

        public void CallCmd_Deconstruct(GameObject part)
        {
            Cmd_Deconstruct(part);
        }

        [Command]
        private void Cmd_BuildStructure(int index, NetworkInstanceId airshipNetId, StructureSpaceDefinition.SpaceSpot spot, StructureSpaceDefinition.Direction innerDirection, int x, int y, int z, Vector3 modelRotation)
        {
            Recipe recipe = StructureRecipes(spot)[index];
            AirshipStructure airship = FindAirship(airshipNetId);
            if (airship != null && TakeInputs(recipe))
            {
                airship.Server_BuildStructure(recipe.outputStructure, x, y, z, spot, innerDirection, modelRotation);
            }
        }

        [Command]
        private void Cmd_BuildAppliance(int index, NetworkInstanceId airshipNetId, Vector3 localPosition, Vector3 euler, GameObject targetPart)
        {
            Recipe recipe = applianceRecipes[index];
            AirshipStructure airship = FindAirship(airshipNetId);
            if (airship != null && TakeInputs(recipe))
            {
                airship.Server_BuildAppliance(recipe.outputAppliance, localPosition, euler, targetPart);
            }
        }

        /// <summary>
        /// The decoration is the held item itself: one of it is placed, and the tool goes once the
        /// last is.
        /// </summary>
        [Command]
        private void Cmd_BuildDecoration(NetworkInstanceId airshipNetId, Vector3 localPosition, Vector3 euler, GameObject targetPart)
        {
            ToolInstance decoration = currentTool;
            AirshipStructure airship = FindAirship(airshipNetId);
            if (decoration == null || airship == null || (!godMode && !RemoveOne(decoration))) { return; }
            airship.Server_BuildDecoration(decoration.ToolDefinition, localPosition, euler, targetPart);
            UpdateSelectedTool(false);
        }

        /// <summary>
        /// What the part cost comes back: its recipe's inputs, or the decoration itself.
        /// </summary>
        [Command]
        private void Cmd_Deconstruct(GameObject partObject)
        {
            AirshipPart part = partObject.GetComponent<AirshipPart>();
            if (part == null || CurrentAirshipStructure == null) { return; }
            if (part.recipe != null)
            {
                foreach (Recipe.RecipeInput input in part.recipe.inputs) { CreateAndAddItem(input.itemDefinition, input.count, true); }
            }
            else if (part.buildLogItem != null && part.buildLogItem.decorationDefinitionID != Guid.Empty)
            {
                CreateAndAddItem(Definition(part.buildLogItem.decorationDefinitionID), 1, true);
            }
            CurrentAirshipStructure.Server_Deconstruct(part);
        }

        private static AirshipStructure FindAirship(NetworkInstanceId airshipNetId)
        {
            GameObject airship = NetworkServer.FindLocalObject(airshipNetId);
            return airship != null ? airship.GetComponent<AirshipStructure>() : null;
        }

        /// <summary>
        /// Takes the recipe's inputs, all or none; god mode builds for free.
        /// </summary>
        private bool TakeInputs(Recipe recipe)
        {
            if (godMode) { return true; }
            foreach (Recipe.RecipeInput input in recipe.inputs)
            {
                if (GetItemCount(input.itemDefinition) < input.count)
                {
                    ShowLogItem(string.Format("<#D45A49>Not enough {0} to build {1}</color>", input.itemDefinition.name, recipe.name));
                    return false;
                }
            }
            foreach (Recipe.RecipeInput input in recipe.inputs) { RemoveItem(input.itemDefinition, input.count); }
            return true;
        }

        private bool RemoveOne(IItemInstance item)
        {
            foreach (ItemCollection collection in Collections)
            {
                for (int i = 0; i < collection.slotCount; i++)
                {
                    if (ReferenceEquals(collection[i], item))
                    {
                        collection.Set(i, item, collection.GetAmount(i) - 1);
                        return true;
                    }
                }
            }
            return false;
        }

        // ---------------------------------------------------------------- Saving

        [Serializable]
        public class SaveData
        {
            public DsGameSaver.SavedItem[] playerInventory;
            public DsGameSaver.SavedItem[] playerActionBar;
            public CoffinData[] coffins;
            public int health;
            public int hunger;
            public int thirst;
            /// <summary>
            /// Where the player stood, relative to the airship (which is put back first).
            /// </summary>
            public Vector3 airshipLocalPosition;
            /// <summary>
            /// The consumables whose recipes were learned.
            /// </summary>
            public Guid[] learnedFrom;
        }

        [Serializable]
        public class CoffinData
        {
            public bool onAirship;
            public Vector3 localPosition;
            public Quaternion localRotation;
            public DsGameSaver.SavedItem[] items;
        }

        public SaveData Save()
        {
            return new SaveData
            {
                playerInventory = DsGameSaver.GetCollectionData(FindCollection(inventoryCollectionName)),
                playerActionBar = DsGameSaver.GetCollectionData(ActionBar),
                // Emptied coffins are left out.
                coffins = coffins.Where(c => c != null && c.collection.GetAll().Any()).Select(c => new CoffinData
                {
                    onAirship = CurrentAirship != null && c.transform.parent == CurrentAirship.transform,
                    localPosition = c.transform.localPosition,
                    localRotation = c.transform.localRotation,
                    items = DsGameSaver.GetCollectionData(c.collection),
                }).ToArray(),
                health = health,
                hunger = hunger,
                thirst = thirst,
                airshipLocalPosition = CurrentAirship != null ? CurrentAirship.transform.InverseTransformPoint(transform.position) : transform.position,
                learnedFrom = learnedFrom.Select(c => c.ID).ToArray(),
            };
        }

        private static SaveData LoadedData()
        {
            return DsGameSettings.isLoadingGame && DsGameSettings.gameSaver != null ? DsGameSettings.gameSaver.PlayerData : null;
        }

        private static UnityItemDefinition Definition(Guid definitionID)
        {
            return DsGameSettings.ItemDefinitionDatabase.Get(new Identifier(definitionID)).result;
        }

        private void Restore(SaveData data)
        {
            RestoreItems(FindCollection(inventoryCollectionName), data.playerInventory);
            RestoreItems(ActionBar, data.playerActionBar);
            GameObject terrain = GameObject.Find("Terrain");
            foreach (CoffinData coffinData in data.coffins ?? new CoffinData[0])
            {
                if (coffinPrefab == null) { break; }
                Transform parent = coffinData.onAirship && CurrentAirship != null ? CurrentAirship.transform : (terrain != null ? terrain.transform : null);
                GameObject coffin = Instantiate(coffinPrefab, parent);
                coffin.transform.localPosition = coffinData.localPosition;
                coffin.transform.localRotation = coffinData.localRotation;
                DsItemCollectionCreator creator = coffin.GetComponent<DsItemCollectionCreator>();
                RestoreItems(creator.collection, coffinData.items);
                coffins.Add(creator);
            }
            // A player saved while dead comes back alive.
            health = data.health > 0 ? Mathf.Min(data.health, maxHealth) : maxHealth;
            hunger = Mathf.Clamp(data.hunger, 0, maxHunger);
            thirst = Mathf.Clamp(data.thirst, 0, maxThirst);
            foreach (Guid id in data.learnedFrom ?? new Guid[0])
            {
                ConsumableDefinition consumable = Definition(id) as ConsumableDefinition;
                if (consumable != null) { learnedFrom.Add(consumable); }
            }
        }

        /// <summary>
        /// Each item comes back with its saved id, in its slot (or wherever it fits), a tool with its
        /// mode and charges.
        /// </summary>
        private static void RestoreItems(ItemCollection collection, DsGameSaver.SavedItem[] items)
        {
            foreach (DsGameSaver.SavedItem saved in items ?? new DsGameSaver.SavedItem[0])
            {
                UnityItemDefinition definition = Definition(saved.definitionID);
                if (definition == null) { continue; }
                IItemInstance item = ItemFactory.CreateInstance(definition, saved.itemID);
                (item as ToolInstance)?.Setup(saved.mode, saved.charges);
                if (saved.slot >= 0 && saved.slot < collection.slotCount && collection[saved.slot] == null)
                {
                    collection.Set(saved.slot, item, saved.amount);
                }
                else
                {
                    collection.Add(item, saved.amount);
                }
            }
        }
    }
}
