/*
 * Runs a networked crafting station on the server. A player loads a recipe's ingredients, the
 * station burns queued fuel while an animation plays, and the finished output item then waits for
 * pickup. Server_InputItems and Server_InputFuel both end in TryToCraft, which starts the
 * DoCrafting coroutine. That coroutine advances progress in timed steps and pauses when fuel runs
 * out. Fuel is a first-in-first-out queue of profile indexes, and currentFuelSeconds holds the
 * time left on its front entry. The craft ends when the input model's animation calls
 * Server_CraftingAnimationFinished, which spawns the output and resets state, while five SyncVars
 * mirror busy, lock, fuel-room and recipe-index state to clients.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    [System.Serializable]
    public partial class FuelProfile
    {
        /// <summary>
        /// Item definition taken from the player's inventory, one unit per fuel input.
        /// </summary>
        public UnityItemDefinition fuelDefinition;
        /// <summary>
        /// Burn time of one unit in seconds, loaded into currentFuelSeconds when the unit becomes
        /// the front of the queue and summed by GetFuelTimeLeft for each unit waiting behind it.
        /// </summary>
        public float secondsPer;
        /// <summary>
        /// Scene models shown one per queued unit; AddFuel indexes every profile's array with this
        /// profile's slot numbers, so all profiles need arrays at least this long.
        /// </summary>
        public GameObject[] inPlaceFuelModels;
    }

    public partial class ItemCrafter : NetworkBehaviour
    {
        [System.Serializable]
        public partial class Crafting
        {
            public Recipe recipe;
            /// <summary>
            /// Position, rotation and parent reference point for the spawned output model.
            /// </summary>
            public Transform outputSpawnPoint;
            /// <summary>
            /// Shown once ingredients are in and hidden when the craft finishes; DoCrafting drives
            /// its Animator, so it needs one.
            /// </summary>
            public GameObject inputModel;
            /// <summary>
            /// Recipes with this flag are skipped by recipe cycling until a cycling player has
            /// learned them; hasBeenLearned then caches that on the station, so later cycling by
            /// any player includes the recipe.
            /// </summary>
            public bool mustBeLearned;
            public bool hasBeenLearned;
        }

        /// <summary>
        /// Selectable recipes; craftingIndex points into this list and starts at entry 0, whose
        /// icon Start shows.
        /// </summary>
        public List<Crafting> craftings;
        public FuelProfile[] fuels;
        /// <summary>
        /// Capacity of the fuel queue; 0 makes the station fuel-free, bypassing the fuel checks,
        /// burning and pausing.
        /// </summary>
        public int maxFuel = 4;

        public ParticleSystem craftingFX;

        /// <summary>
        /// Seconds the craft animation takes at normal speed; DoCrafting scales the Animator so
        /// this span stretches over the recipe's craftingSeconds.
        /// </summary>
        public float craftingAnimationTime = 10f;

        public SpriteRenderer recipeIcon;

        [HideInInspector]
        public ItemCrafterFuelInput itemCrafterFuelInput;
        [HideInInspector]
        public ItemCrafterRecipe itemCrafterRecipe;

        /// <summary>
        /// When non-empty, DoCrafting plays random clips from here as one-shots at the given volume
        /// instead of calling Play on the AudioSource.
        /// </summary>
        public AudioClip[] sounds;
        public float volume;

        
        /// <summary>
        /// Stays true while a craft is paused for fuel, so the busy guards keep blocking new inputs
        /// and recipe changes until the animation finishes the craft.
        /// </summary>
        [SyncVar]
        private bool isCrafting;
        public bool IsCrafting { get { return isCrafting; } }

        /// <summary>
        /// Raised when ingredients go in and cleared when the craft finishes.
        /// </summary>
        [SyncVar]
        private bool recipeChangeLocked;
        public Recipe CurrentRecipe { get { return craftings[craftingIndex].recipe; } }
        public bool RecipeChangeLocked { get { return recipeChangeLocked; } }

        /// <summary>
        /// Fuel queue to restore on the server; Start replays it through AddFuel and then clears
        /// it.
        /// </summary>
        [HideInInspector]
        public int[] startingFuelIndexes;
        /// <summary>
        /// If positive, replaces the front unit's remaining seconds after that replay, so the front
        /// unit starts partly burned.
        /// </summary>
        [HideInInspector]
        public float startingFuelSeconds;

        /// <summary>
        /// Tells whether the queue has room; AddFuel and UseFuel recompute it, and GetFuelMessage
        /// offers fuel keys only while it is true.
        /// </summary>
        [SyncVar]
        private bool canTakeFuel = true;

        /// <summary>
        /// Index into craftings of the selected recipe, changed only by the recipe cycling methods.
        /// </summary>
        [SyncVar]
        private int craftingIndex;
        /// <summary>
        /// True from a successful Server_InputItems until the craft finishes; TryToCraft needs it
        /// to start a fresh craft.
        /// </summary>
        [SyncVar]
        private bool hasInputItems;
        /// <summary>
        /// Set when DoCrafting stops for lack of fuel, which lets TryToCraft restart the coroutine
        /// even though isCrafting is still true.
        /// </summary>
        private bool pausedMidCrafting;

        /// <summary>
        /// Seconds of crafting done so far, kept across fuel pauses and reset to zero when the
        /// craft finishes.
        /// </summary>
        public float craftingProgressSeconds { get; private set; }

        /// <summary>
        /// Seconds left on the front unit of fuelIndexes; it ends at or below zero once the queue
        /// runs dry.
        /// </summary>
        private float currentFuelSeconds;
        /// <summary>
        /// First-in-first-out queue of indexes into fuels, with the front entry burning; it is
        /// created only on the server in Start.
        /// </summary>
        private List<int> fuelIndexes;

        private AudioSource audioSource;

        /// <summary>
        /// Last spawned output, which blocks new crafts while it is set; it is not reset in this
        /// class, so Unity's null check on a destroyed object and the isActiveAndEnabled checks
        /// decide when it counts as gone.
        /// </summary>
        private Item outputItem;


        private void Start()
        {
            // Everything below is server state; clients keep only the SyncVars.
            if (!isServer) { return; }

            fuelIndexes = new List<int>();
            if (startingFuelIndexes != null)
            {
                foreach (int fuelIndex in startingFuelIndexes)
                {
                    // Replaying through AddFuel rebuilds the queue, canTakeFuel and the visible
                    // fuel models together.
                    AddFuel(fuelIndex);
                }
                startingFuelIndexes = null;
            }
            // Must follow the replay, because AddFuel sets currentFuelSeconds to the first unit's
            // full time and this value overrides it.
            if (startingFuelSeconds > 0f) { currentFuelSeconds = startingFuelSeconds; }

            audioSource = GetComponent<AudioSource>();
            // Shows the first recipe's icon, matching craftingIndex's initial value of 0; the
            // override sprite takes priority over the output item's icon.
            if (craftings[0].recipe.craftIconOverride != null)
            {
                recipeIcon.sprite = craftings[0].recipe.craftIconOverride;
            }
            else
            {
                recipeIcon.sprite = craftings[0].recipe.outputItem.icon;
            }
        }

        /// <summary>
        /// Builds the interaction prompt. While busy it gives a progress line or an add-fuel line;
        /// when idle it lists the recipe with the player's ingredient counts; and it returns null
        /// while a live output item waits. It reads fuelIndexes, which exists only on the server.
        /// </summary>
        public string GetInputMessage(PlayerController player)
        {
            if (isCrafting || hasInputItems)
            {
                // Inputs are loaded but the queue is empty, so the craft is waiting on fuel,
                // whether paused or not yet started.
                if (maxFuel > 0 && fuelIndexes.Count == 0)
                {
                    return "Add fuel to finish crafting " + CurrentRecipe.outputItem.name;
                }
                else
                {
                    return "Crafting " + CurrentRecipe.outputItem.name + "...";
                }
            }
            else if (outputItem == null || !outputItem.isActiveAndEnabled)
            {
                bool hasIngredients = true;
                int playerCount;

                System.Text.StringBuilder message = new System.Text.StringBuilder();
                if (CurrentRecipe.outputCount > 1)
                {
                    message.AppendFormat("Craft {0} {1}", CurrentRecipe.outputCount, CurrentRecipe.outputItem.name);
                }
                else
                {
                    message.Append("Craft " + CurrentRecipe.outputItem.name);
                }
                foreach (Recipe.RecipeInput recipeInput in CurrentRecipe.inputs)
                {
                    playerCount = player.GetItemCount(recipeInput.itemDefinition);
                    // Each line shows the needed count, the name and the player's count in
                    // brackets, wrapped in the colour tag when the player is short. For example,
                    // needing 3 and holding 1 gives "3 <name> (1)" highlighted and marks the
                    // recipe as not craftable.
                    message.AppendFormat("\n{0}{1} {2} ({3}){4}",
                        recipeInput.count > playerCount ? "<#D45A49>" : string.Empty,
                        recipeInput.count, recipeInput.itemDefinition.name, playerCount,
                        recipeInput.count > playerCount ? "</color>" : string.Empty);
                    if (recipeInput.count > playerCount) { hasIngredients = false; }
                }

                if (hasIngredients)
                {
                    message.Append("\n\nE to craft ");
                }
                else
                {
                    message.Append("\n\n<#D45A49>Gather all of the ingredients</color>");
                }

                return message.ToString();
            }
            else
            {
                // A live output item is waiting, so there is no prompt.
                return null;
            }
        }

        /// <summary>
        /// Shows how full the queue is and, while there is room, the F and G keys for the first two
        /// fuel profiles with the player's stock, highlighted at zero; profiles past the second get
        /// no key here.
        /// </summary>
        public string GetFuelMessage(PlayerController player)
        {
            System.Text.StringBuilder message = new System.Text.StringBuilder();

            message.AppendFormat("{0}/{1} fuel", fuelIndexes.Count, maxFuel);

            if (canTakeFuel)
            {
                int playerCount = player.GetItemCount(fuels[0].fuelDefinition);
                message.AppendFormat("\n\n{0}F to add {1} ({2}){3}",
                    playerCount == 0 ? "<#D45A49>" : string.Empty,
                    fuels[0].fuelDefinition.name, playerCount,
                    playerCount == 0 ? "</color>" : string.Empty);
                if (fuels.Length > 1)
                {
                    playerCount = player.GetItemCount(fuels[1].fuelDefinition);
                    message.AppendFormat("\n{0}G to add {1} ({2}){3}",
                        playerCount == 0 ? "<#D45A49>" : string.Empty,
                        fuels[1].fuelDefinition.name, playerCount,
                        playerCount == 0 ? "</color>" : string.Empty);
                }
            }

            return message.ToString();
        }

        /// <summary>
        /// Recipe-panel prompt that switches to research wording when the output is a consumable of
        /// type GoldBulletInstructions. Unlike GetInputMessage, any non-null output blocks here,
        /// whether active or not.
        /// </summary>
        public string GetRecipeMessage(PlayerController player)
        {
            bool isResearch = CurrentRecipe.outputItem != null &&
                (CurrentRecipe.outputItem is ConsumableDefinition) &&
                ((ConsumableDefinition)CurrentRecipe.outputItem).ConsumableType == ConsumableType.GoldBulletInstructions;

            if (isCrafting)
            {
                if (isResearch)
                {
                    return "Studying Seeker sample...";
                }
                else
                {
                    return "Crafting " + CurrentRecipe.outputItem.name + "...";
                }
            }
            else if (outputItem != null)
            {
                return "Pick up the current item first";
            }
            else
            {
                bool hasIngredients = true;
                int playerCount;

                System.Text.StringBuilder message = new System.Text.StringBuilder();
                if (isResearch)
                {
                    message.Append("Study Seeker sample");
                }
                else
                {
                    message.Append(CurrentRecipe.outputItem.name);
                }
                foreach (Recipe.RecipeInput recipeInput in CurrentRecipe.inputs)
                {
                    playerCount = player.GetItemCount(recipeInput.itemDefinition);
                    message.AppendFormat("\n{0}{1} {2} ({3}){4}",
                        recipeInput.count > playerCount ? "<#D45A49>" : string.Empty,
                        recipeInput.count, recipeInput.itemDefinition.name, playerCount,
                        recipeInput.count > playerCount ? "</color>" : string.Empty);
                    if (recipeInput.count > playerCount) { hasIngredients = false; }
                }
                // Blockers are reported in order: missing ingredients first, then too little total
                // fuel (the same check Server_InputItems makes), then the craft prompt.
                if (!hasIngredients)
                {
                    if (isResearch)
                    {
                        message.Append("\n\n<#D45A49>Gather all of the ingredients to study</color>");
                    }
                    else
                    {
                        message.Append("\n\n<#D45A49>Gather all of the ingredients to craft</color>");
                    }
                }
                else if (maxFuel > 0 && CurrentRecipe.craftingSeconds > GetFuelTimeLeft())
                {
                    message.Append("\n\n<#D45A49>Add more fuel to the brazier to craft</color>");
                }
                else
                {
                    if (isResearch)
                    {
                        message.Append("\n\nE to study");
                    }
                    else
                    {
                        message.Append("\n\nE to craft");
                    }
                }
                // The cycling hint appears only when there is another recipe to cycle to.
                if (craftings.Count > 1)
                {
                    if (isResearch)
                    {
                        message.Append("\nF/G to change research option");
                    }
                    else
                    {
                        message.Append("\nF/G to change recipe");
                    }
                }

                return message.ToString();
            }
        }

        /// <summary>
        /// Total burn time available: the front unit's remaining seconds plus the full secondsPer
        /// of every unit queued behind it. For example, a front unit at 3s with two 10s units
        /// queued gives 23. With an empty queue it returns the leftover currentFuelSeconds, which
        /// is zero or below.
        /// </summary>
        private float GetFuelTimeLeft()
        {
            float fuelSeconds = currentFuelSeconds;
            if (fuelIndexes.Count > 1)
            {
                for (int i = 1; i < fuelIndexes.Count; i++)
                {
                    fuelSeconds += fuels[fuelIndexes[i]].secondsPer;
                }
            }
            return fuelSeconds;
        }

        /// <summary>
        /// Takes the current recipe's ingredients from the character's inventory and starts
        /// crafting. It refuses while busy, while an output exists, if anything is missing, or if
        /// queued fuel can't cover the whole craftingSeconds, so a craft begins only when the fuel
        /// already queued is enough to finish it.
        /// </summary>
        [Server]
        public void Server_InputItems(Character character)
        {
            if (isCrafting) { return; }
            if (hasInputItems) { return; }
            if (!CharacterHasInputItems(character)) { return; }
            if (outputItem != null) { return; }
            if (maxFuel > 0 && CurrentRecipe.craftingSeconds > GetFuelTimeLeft()) { return; }

            bool passed = true;
            InventoryPlayer charInv = character.GetComponent<InventoryPlayer>();
            foreach (Recipe.RecipeInput recipeInput in CurrentRecipe.inputs)
            {
                // Removal goes by item definition: a throwaway instance with a fresh Guid is built
                // to query the inventory group, then unregistered so it doesn't remain in
                // ItemRegistry.
                IItemInstance itemInstance = ItemFactory.CreateInstance(recipeInput.itemDefinition, System.Guid.NewGuid());

                if (charInv.itemCollectionGroup.CanRemove(itemInstance, recipeInput.count).error == null)
                {
                    if (charInv.itemCollectionGroup.Remove(itemInstance, recipeInput.count).error != null)
                    {
                        passed = false;
                    }
                }
                else
                {
                    passed = false;
                }
                ItemRegistry.UnRegister(itemInstance.ID);
            }
            // Only a fully successful pass marks the inputs as loaded and locks the recipe choice.
            if (passed)
            {
                hasInputItems = true;
                recipeChangeLocked = true;

                // Showing the input model gives DoCrafting the Animator it drives.
                if (!craftings[craftingIndex].inputModel.activeInHierarchy)
                {
                    craftings[craftingIndex].inputModel.SetActive(true);
                }

                TryToCraft();
            }
        }

        /// <summary>
        /// Moves one unit of the chosen fuel profile from the character into the queue, refusing
        /// when the queue is full. TryToCraft runs afterwards either way, which is how a craft
        /// paused for fuel resumes.
        /// </summary>
        [Server]
        public void Server_InputFuel(Character character, int fuelIndex)
        {
            if (fuelIndexes.Count >= maxFuel) { return; }
            if (!CharacterHasFuel(character, fuelIndex)) { return; }

            InventoryPlayer charInv = character.GetComponent<InventoryPlayer>();
            IItemInstance itemInstance = ItemFactory.CreateInstance(fuels[fuelIndex].fuelDefinition, System.Guid.NewGuid());

            if (charInv.itemCollectionGroup.CanRemove(itemInstance, 1).error == null)
            {
                if (charInv.itemCollectionGroup.Remove(itemInstance, 1).error == null)
                {
                    AddFuel(fuelIndex);
                }
            }
            ItemRegistry.UnRegister(itemInstance.ID);
            TryToCraft();
        }

        [Server]
        public void Server_NextRecipe(Character character)
        {
            if (isCrafting) { return; }
            if (hasInputItems) { return; }

            // Steps forward with wrap-around, so 3 recipes at index 2 go to 0; locked recipes are
            // skipped unless this character has learned them.
            craftingIndex = (craftingIndex + 1) % craftings.Count;
            while (craftings[craftingIndex].mustBeLearned && !craftings[craftingIndex].hasBeenLearned)
            {
                if (character.GetComponent<PlayerController>().HasLearned(craftings[craftingIndex].recipe))
                {
                    craftings[craftingIndex].hasBeenLearned = true;
                    break;
                }
                else
                {
                    craftingIndex = (craftingIndex + 1) % craftings.Count;
                }
            }

            // The icon follows the same override-then-output-icon rule as Start.
            if (craftings[craftingIndex].recipe.craftIconOverride != null)
            {
                recipeIcon.sprite = craftings[craftingIndex].recipe.craftIconOverride;
            }
            else
            {
                recipeIcon.sprite = craftings[craftingIndex].recipe.outputItem.icon;
            }
        }

        [Server]
        public void Server_PreviousRecipe(Character character)
        {
            if (isCrafting) { return; }
            if (hasInputItems) { return; }

            // Adding Count before the modulo keeps the index non-negative: from 0 with 3 recipes,
            // (0 - 1 + 3) % 3 = 2.
            craftingIndex = (craftingIndex - 1 + craftings.Count) % craftings.Count;
            while (craftings[craftingIndex].mustBeLearned && !craftings[craftingIndex].hasBeenLearned)
            {
                if (character.GetComponent<PlayerController>().HasLearned(craftings[craftingIndex].recipe))
                {
                    craftings[craftingIndex].hasBeenLearned = true;
                    break;
                }
                else
                {
                    craftingIndex = (craftingIndex - 1 + craftings.Count) % craftings.Count;
                }
            }

            if (craftings[craftingIndex].recipe.craftIconOverride != null)
            {
                recipeIcon.sprite = craftings[craftingIndex].recipe.craftIconOverride;
            }
            else
            {
                recipeIcon.sprite = craftings[craftingIndex].recipe.outputItem.icon;
            }
        }

        /// <summary>
        /// Called through ItemCrafterAnimationAlert when the input model's animation ends; this
        /// method, not DoCrafting, completes the craft. It spawns the output's world model at the
        /// spawn point under this station and records this station's netId on the Item. It sets the
        /// stack amount only when outputCount exceeds 1.
        /// </summary>
        [Server]
        public void Server_CraftingAnimationFinished()
        {
            GameObject model = Instantiate(CurrentRecipe.outputItem.worldModel, craftings[craftingIndex].outputSpawnPoint.position, craftings[craftingIndex].outputSpawnPoint.rotation, transform);
            outputItem = model.GetComponent<Item>();
            outputItem.parentNetId = GetComponent<NetworkIdentity>().netId;
            outputItem.isKinematic = true;
            if (CurrentRecipe.outputCount > 1)
            {
                DsUNetItemPickup outputItemPickup = model.GetComponent<DsUNetItemPickup>();
                outputItemPickup.amount = CurrentRecipe.outputCount;
            }
            NetworkServer.Spawn(model);

            // Clearing these reopens ingredient input and recipe cycling, while the new outputItem
            // blocks the next craft until it is gone.
            isCrafting = false;
            hasInputItems = false;
            recipeChangeLocked = false;
            craftingProgressSeconds = 0f;
            if (craftingFX != null && !craftingFX.isStopped)
            {
                craftingFX.Stop();
            }
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            craftings[craftingIndex].inputModel.SetActive(false);
        }

        /// <summary>
        /// Returns a new array copy of the queue, front first, in the same int[] form Start accepts
        /// through startingFuelIndexes.
        /// </summary>
        [Server]
        public int[] Server_GetFuelIndexes()
        {
            return fuelIndexes.ToArray();
        }

        /// <summary>
        /// Tests each input's count through CanRemove with a throwaway instance; either an error or
        /// a false result counts as missing.
        /// </summary>
        private bool CharacterHasInputItems(Character character)
        {
            InventoryPlayer charInv = character.GetComponent<InventoryPlayer>();
            foreach (Recipe.RecipeInput recipeInput in CurrentRecipe.inputs)
            {
                IItemInstance itemInstance = ItemFactory.CreateInstance(recipeInput.itemDefinition, System.Guid.NewGuid());

                Result<bool> result = charInv.itemCollectionGroup.CanRemove(itemInstance, recipeInput.count);
                ItemRegistry.UnRegister(itemInstance.ID);

                if (result.error != null || !result.result)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same CanRemove test as CharacterHasInputItems, for one unit of the given fuel profile.
        /// </summary>
        private bool CharacterHasFuel(Character character, int fuelIndex)
        {
            UnityItemDefinition itemDef = fuels[fuelIndex].fuelDefinition;
            InventoryPlayer charInv = character.GetComponent<InventoryPlayer>();
            IItemInstance itemInstance = ItemFactory.CreateInstance(itemDef, System.Guid.NewGuid());

            Result<bool> result = charInv.itemCollectionGroup.CanRemove(itemInstance, 1);
            ItemRegistry.UnRegister(itemInstance.ID);

            if (result.error != null || !result.result) { return false; }
            return true;
        }

        /// <summary>
        /// Appends a unit to the queue. Only a unit that lands in an empty queue becomes the
        /// burning one and sets currentFuelSeconds, so a leftover value at or below zero from an
        /// earlier burn-out is replaced rather than carried.
        /// </summary>
        private void AddFuel(int fuelIndex)
        {
            fuelIndexes.Add(fuelIndex);
            if (fuelIndexes.Count == 1)
            {
                currentFuelSeconds = fuels[fuelIndex].secondsPer;
            }
            canTakeFuel = (fuelIndexes.Count < maxFuel);

            // Shows one in-place model. Slot i counts as free only when no profile has its i-th
            // model active, and this profile's model in the first free slot is switched on. For
            // example, if slots 0 and 1 are shown by any fuel, slot 2 is used. If no slot is free,
            // no new model appears.
            for (int i = 0; i < fuels[fuelIndex].inPlaceFuelModels.Length; i++)
            {
                bool activateFuel = true;
                foreach (FuelProfile fuel in fuels)
                {
                    if (fuel.inPlaceFuelModels[i].activeInHierarchy)
                    {
                        activateFuel = false;
                    }
                }
                if (activateFuel)
                {
                    fuels[fuelIndex].inPlaceFuelModels[i].SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Burns seconds from the front unit. When that unit runs out, one active model of its
        /// profile is hidden, the unit is dequeued, and the next unit's full time is added to what
        /// remains. Only one unit is dequeued per call, and DoCrafting caps each step at
        /// currentFuelSeconds, so a step does not span two units.
        /// </summary>
        private void UseFuel(float seconds)
        {
            if (maxFuel == 0) { return; }

            currentFuelSeconds -= seconds;
            if (currentFuelSeconds <= 0f)
            {
                GameObject[] oldFuelModels = fuels[fuelIndexes[0]].inPlaceFuelModels;
                foreach (GameObject oldFuel in oldFuelModels)
                {
                    if (oldFuel.activeInHierarchy)
                    {
                        oldFuel.SetActive(false);
                        break;
                    }
                }
                fuelIndexes.RemoveAt(0);

                if (fuelIndexes.Count > 0)
                {
                    currentFuelSeconds += fuels[fuelIndexes[0]].secondsPer;
                }
            }
            canTakeFuel = (fuelIndexes.Count < maxFuel);
        }

        /// <summary>
        /// Starts DoCrafting for a fresh craft (idle with inputs loaded) or to resume a paused one.
        /// It does so only when the front unit still has fuel, unless the station is fuel-free, and
        /// no live output is waiting.
        /// </summary>
        private void TryToCraft()
        {
            if ((isCrafting == false && hasInputItems == true) || pausedMidCrafting)
            {
                if (maxFuel == 0 || currentFuelSeconds > 0f)
                {
                    if (outputItem == null || !outputItem.isActiveAndEnabled)
                    {
                        StartCoroutine(DoCrafting());
                    }
                }
            }
        }

        /// <summary>
        /// Drives one stretch of crafting until the recipe time is reached, fuel runs out, or the
        /// animation completes the craft. Each step waits for the smallest of the remaining craft
        /// time, the remaining front fuel and, when clips are set, the current clip slot. It then
        /// burns that much fuel and adds the same amount to progress.
        /// </summary>
        private IEnumerator DoCrafting()
        {
            Animator craftAnimator = craftings[craftingIndex].inputModel.GetComponent<Animator>();
            // A resumed craft still has isCrafting true, so the trigger fires only on a fresh
            // start; resuming just restores the speed below.
            if (!isCrafting)
            {
                craftAnimator.SetTrigger("DoCrafting");
            }
            // Stretches the animation over the recipe time: 10 animation seconds over a 20-second
            // recipe gives speed 0.5.
            craftAnimator.speed = craftingAnimationTime / CurrentRecipe.craftingSeconds;

            if (craftingFX != null && !craftingFX.isPlaying)
            {
                craftingFX.Play();
            }

            // When clips are set, random one-shots replace calling Play on the AudioSource.
            bool shouldSpamSounds = sounds != null && sounds.Length > 0;
            if (!shouldSpamSounds && audioSource != null && !audioSource.isPlaying)
            {
                audioSource.Play();
            }

            isCrafting = true;
            pausedMidCrafting = false;
            float leftOverDelay = 0f;
            // Ends with the craft too: once the animation event has finished it, no more fuel burns.
            while (isCrafting && craftingProgressSeconds < CurrentRecipe.craftingSeconds)
            {
                // Out of fuel: the animation and effects are frozen, and isCrafting stays true
                // with pausedMidCrafting set. Server_InputFuel's TryToCraft can then start a new
                // coroutine that continues from craftingProgressSeconds.
                if (maxFuel > 0 && currentFuelSeconds <= 0f)
                {
                    if (craftingFX != null && !craftingFX.isStopped)
                    {
                        craftingFX.Stop();
                    }
                    if (audioSource != null && audioSource.isPlaying)
                    {
                        audioSource.Stop();
                    }
                    craftAnimator.speed = 0f;

                    pausedMidCrafting = true;
                    break;
                }

                float time;
                if (shouldSpamSounds)
                {
                    AudioClip sound = sounds[Random.Range(0, sounds.Length)];
                    // The previous clip outlasted its step, so this step only waits out the rest
                    // of that clip without starting another one.
                    if (leftOverDelay > 0f)
                    {
                        if (maxFuel > 0)
                        {
                            time = Mathf.Min(CurrentRecipe.craftingSeconds - craftingProgressSeconds, currentFuelSeconds, leftOverDelay);
                        }
                        else
                        {
                            time = Mathf.Min(CurrentRecipe.craftingSeconds - craftingProgressSeconds, leftOverDelay);
                        }
                        leftOverDelay -= time;
                    }
                    else
                    {
                        // A new clip slot begins. The clip plays only if it fits entirely in this
                        // step; otherwise the step is cut short and the rest becomes
                        // leftOverDelay. For example, a 4s clip with 3s of craft left gives a 3s
                        // step, a leftOverDelay of 1, and no sound.
                        if (maxFuel > 0)
                        {
                            time = Mathf.Min(CurrentRecipe.craftingSeconds - craftingProgressSeconds, currentFuelSeconds, sound.length);
                        }
                        else
                        {
                            time = Mathf.Min(CurrentRecipe.craftingSeconds - craftingProgressSeconds, sound.length);
                        }
                        leftOverDelay = sound.length - time;
                        if (sound.length <= time)
                        {
                            audioSource.PlayOneShot(sound, volume);
                        }
                    }
                }
                else if (maxFuel > 0)
                {
                    time = Mathf.Min(CurrentRecipe.craftingSeconds - craftingProgressSeconds, currentFuelSeconds);
                }
                else
                {
                    time = CurrentRecipe.craftingSeconds - craftingProgressSeconds;
                }

                yield return new WaitForSeconds(time);

                // Fuel burns for every completed wait, but progress counts only while the craft is
                // still running.
                UseFuel(time);
                if (isCrafting)
                {
                    craftingProgressSeconds += time;
                }
            }
        }
    }
}
