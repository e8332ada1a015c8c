using System;
using System.Linq;
using System.Collections.Generic;
using Devdog.General2;
using Devdog.Rucksack.Characters;
using Pathfinding;
using TormeTec;
using UnityEngine;
using UnityEngine.Networking;

namespace Host
{
    /// <summary>
    /// The online game scene, built in code with the game's own classes (what the engine would load
    /// from the scene file): the world (Terraformer, Wind, the "Terrain" container), the airship with
    /// its part prefabs, the seeker's alert system, ambience, the UI (GameSceneUI.cs), and the player
    /// prefab that the NetworkManager spawns.
    /// </summary>
    public static partial class GameScene
    {
        /// <summary>
        /// Where the airship starts: it sinks from here onto the ground the Terraformer makes. It is on
        /// the Terraformer's route loop (radius 6000 here), where the loop runs along +z, the way the
        /// world is first made and the start location placed ahead.
        /// </summary>
        static readonly Vector3 AirshipStart = new Vector3(-6000f, 4f, 0f);

        static GameObject playerPrefab;
        static GameObject[] structurePrefabs;
        static GameObject[] appliancePrefabs;

        public static void Build()
        {
            GameData.Build();

            // Lighting: the sun (RenderSettings.sun) with the debug day and night keys.
            var sun = Go("sun", null);
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            RenderSettings.sun = sun.AddComponent<Light>();
            sun.AddComponent<DayNightRotation>();

            // The scene's own settings object: its Awake keeps the settings the menu made (or makes them when
            // the scene is started alone), and the pause menu calls its SetPause.
            var settings = Go("Game Settings", null).AddComponent<DsGameSettings>();
            GameData.Set(settings, "itemDefinitionDatabase", GameData.Database);

            Go("EventSystem", null).AddComponent<UnityEngine.EventSystems.EventSystem>();
            // The UI first: the loading screen's Start must set the count it waits for before the
            // Terraformer's Start registers with it.
            BuildUI(settings);

            // The world: the container the tiles and the walking player are parented to.
            var terrain = Go("Terrain", null);
            terrain.AddComponent<NetworkIdentity>();
            var wind = Go("Wind", null).AddComponent<Wind>();
            var airship = BuildAirship(wind);

            var terraformer = Go("Terraformer", null).AddComponent<Terraformer>();
            terraformer.terrainContainer = terrain.transform;
            terraformer.wind = wind;
            terraformer.airship = airship;
            terraformer.normalZoneDefinition = GameData.NormalZone;
            terraformer.explorationModeZoneDefinition = GameData.ExplorationZone;
            terraformer.hardModeZoneDefinition = GameData.HardZone;
            // The terrain reaches past the route point 6 degrees ahead, where the Terraformer places the
            // next location (21 to 25 tiles away here), so the location is in view from the start and
            // not cleared on its way in; the contents radius is the code's own.
            terraformer.terrainSpawnRadiusTiles = 26;
            terraformer.averagePerTileDistribution = AnimationCurve.Linear(0f, 0.5f, 1f, 1.5f);
            terraformer.locationLoaderPrefab = WorldPrefabs.LocationLoaderPrefab;
            terraformer.birdPrefab = WorldPrefabs.Bird;
            terraformer.tumbleweedPrefab = WorldPrefabs.Tumbleweed;

            BuildSeekerAlertSystem();
            BuildAmbience();
        }

        /// <summary>The player prefab (NetworkManager.playerPrefab), made once.</summary>
        public static GameObject PlayerPrefab()
        {
            if (playerPrefab == null)
                playerPrefab = BuildPlayerPrefab();
            return playerPrefab;
        }

        // ---- the world ----

        static AirshipController BuildAirship(Wind wind)
        {
            var root = Go("Airship", null);
            root.tag = "Airship";
            root.transform.position = AirshipStart;
            var body = root.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            root.AddComponent<NetworkIdentity>();
            Go("Parts", root.transform);
            // The keel under the starting platform: a trigger that tells the airship (OnTriggerStay)
            // when it touches the ground or bumps into something. Build rays and checks pass it by.
            Box(Go("Keel", root.transform), new Vector3(0f, -Cell / 2f - 0.3f, 0f), new Vector3(Cell - 0.1f, 0.2f, Cell - 0.1f),
                "Ignore Raycast", null, true);
            // The space the airship is built in (AirshipStructure's grid): the Terraformer grows nothing
            // on a tile whose spawn_blocker_target reaches it.
            Box(Go("Spawn Blocker", root.transform), Vector3.zero, new Vector3(11 * Cell, 9 * Cell, 11 * Cell), "Spawn Blocker", null, true);

            // Dust blown past the hull while the wind carries it.
            var dustObject = Go("Wind Dust", root.transform);
            dustObject.AddComponent<ParticleSystem>();
            var dust = dustObject.AddComponent<Dust>();

            var controller = root.AddComponent<AirshipController>();
            controller.burnerFuels = GameData.BurnerFuels;
            controller.wind = wind;
            controller.windDust = dust;
            GameData.Set(controller, "landingSound", GameData.Clip("airship landing"));
            GameData.Set(controller, "landingSoundVolume", 0.5f);

            var structure = root.AddComponent<AirshipStructure>();
            structure.structurePrefabs = StructurePrefabs();
            structure.appliancePrefabs = AppliancePrefabs();
            structure.containerName = "Parts";
            root.AddComponent<AirshipBuilder>();

            dust.wind = wind;
            dust.airship = controller;
            return controller;
        }

        static void BuildSeekerAlertSystem()
        {
            var pathfinding = Go("A*", null);
            pathfinding.AddComponent<AstarPath>();
            var gridMover = pathfinding.AddComponent<ProceduralGridMover>();

            var alerts = Go("SeekerAlertSystem", null).AddComponent<SeekerAlertSystem>();
            alerts.respawnStartNoiseLevel = 0.5f;
            alerts.normalQuietNoiseIncrease = 0.05f;
            alerts.normalLoudNoiseIncrease = 0.15f;
            alerts.normalVeryLoudNoiseIncrease = 0.3f;
            alerts.normalDeafeningNoiseIncrease = 0.6f;
            alerts.hardQuietNoiseIncrease = 0.1f;
            alerts.hardLoudNoiseIncrease = 0.25f;
            alerts.hardVeryLoudNoiseIncrease = 0.5f;
            alerts.hardDeafeningNoiseIncrease = 1f;
            alerts.leavingLocationSeekerDespawnDuration = 30f;
            alerts.desertSeekerDespawnDuration = 60f;
            alerts.seekerTrophyItem = GameData.SeekerTrophy;
            alerts.seekerSpawnerPrefab = WorldPrefabs.SeekerSpawnerPrefab;
            alerts.seekerLootContainerPrefab = WorldPrefabs.SeekerLootContainerPrefab;
            alerts.gridMover = gridMover;
        }

        static void BuildAmbience()
        {
            var ambience = Go("Ambience", null).AddComponent<Ambience>();
            ambience.desertAmbient = Sounds("desert wind", 0.3f);
            ambience.flyingAmbient = Sounds("flying wind", 0.3f);
            ambience.ambientMusic = Sounds("ambient music", 0.5f);
            ambience.chaseMusic = Sounds("chase music", 0.6f);
            ambience.fadeDuration = 1f;
        }

        static Ambience.Sound[] Sounds(string clip, float volume) =>
            new[] { new Ambience.Sound { sound = GameData.Clip(clip), volume = volume } };

        // ---- the airship's parts (AirshipStructure's prefabs, indexed by its enums) ----

        const float Cell = 2f;

        static GameObject[] StructurePrefabs()
        {
            if (structurePrefabs != null && structurePrefabs[(int)AirshipStructure.Structures.Platform] != null)
                return structurePrefabs;
            var platform = Platform("Platform");
            var wall = Wall("Wall", Cell, 0.2f);
            var ramp = Ramp("Ramp");
            structurePrefabs = new GameObject[Enum.GetValues(typeof(AirshipStructure.Structures)).Length];
            structurePrefabs[(int)AirshipStructure.Structures.Platform] = platform;
            structurePrefabs[(int)AirshipStructure.Structures.Descender] = Platform("Descender");
            structurePrefabs[(int)AirshipStructure.Structures.Wall] = wall;
            structurePrefabs[(int)AirshipStructure.Structures.Guardrail] = Wall("Guardrail", 1f, 0.1f);
            structurePrefabs[(int)AirshipStructure.Structures.Ramp] = ramp;
            structurePrefabs[(int)AirshipStructure.Structures.Stairs] = Ramp("Stairs");
            structurePrefabs[(int)AirshipStructure.Structures.LatticePlatform] = platform;
            structurePrefabs[(int)AirshipStructure.Structures.LeavesPlatform] = platform;
            structurePrefabs[(int)AirshipStructure.Structures.LatticeWall] = wall;
            structurePrefabs[(int)AirshipStructure.Structures.LeavesWall] = wall;
            // Each part knows the recipe it was built from, for what taking it down gives back.
            foreach (var recipe in GameData.PlatformRecipes.Concat(GameData.WallRecipes).Concat(GameData.RampRecipes))
                structurePrefabs[(int)recipe.outputStructure].GetComponent<AirshipPart>().recipe = recipe;
            return structurePrefabs;
        }

        static GameObject[] AppliancePrefabs()
        {
            if (appliancePrefabs != null && appliancePrefabs[(int)AirshipStructure.Appliances.Burner] != null)
                return appliancePrefabs;
            appliancePrefabs = new GameObject[Enum.GetValues(typeof(AirshipStructure.Appliances)).Length];
            appliancePrefabs[(int)AirshipStructure.Appliances.Burner] = Burner();
            appliancePrefabs[(int)AirshipStructure.Appliances.Workbench] = Crafter("Workbench", null, Crafts(GameData.WorkbenchRecipes));
            appliancePrefabs[(int)AirshipStructure.Appliances.Blacksmith] = Crafter("Blacksmith", null, Craft(GameData.BulletRecipe));
            appliancePrefabs[(int)AirshipStructure.Appliances.Smelter] =
                Crafter("Smelter", new[] { GameData.Coal, GameData.Wood }, Crafts(GameData.SmelterRecipes));
            appliancePrefabs[(int)AirshipStructure.Appliances.Grill] =
                Crafter("Grill", new[] { GameData.Wood, GameData.Coal }, Craft(GameData.BandageRecipe));
            // The lab studies a Seeker sample; what the study teaches must be learned before it can be made.
            appliancePrefabs[(int)AirshipStructure.Appliances.Lab] =
                Crafter("Lab", null, Craft(GameData.ResearchRecipe), Craft(GameData.GoldBulletRecipe, true));
            appliancePrefabs[(int)AirshipStructure.Appliances.SmallStorage] = Storage("Small Storage", 10);
            appliancePrefabs[(int)AirshipStructure.Appliances.MediumStorage] = Storage("Medium Storage", 20);
            foreach (var recipe in GameData.ApplianceRecipes)
                appliancePrefabs[(int)recipe.outputAppliance].GetComponent<AirshipPart>().recipe = recipe;
            return appliancePrefabs;
        }

        /// <summary>A part's root: a prefab with its NetworkIdentity and AirshipPart, on the airship layer.</summary>
        static GameObject Part(string name)
        {
            var root = Go(name, null);
            EngineLoop.MakePrefab(root);
            root.AddComponent<NetworkIdentity>();
            root.AddComponent<AirshipPart>();
            SetLayer(root, "Airship");
            return root;
        }

        /// <summary>A floor: the root stands at the cell's centre, its surface half a cell lower.</summary>
        static GameObject Platform(string name)
        {
            var root = Part(name);
            Model(root.transform, new Vector3(0f, -Cell / 2f - 0.1f, 0f), new Vector3(Cell, 0.2f, Cell), "Airship", "Platform");
            return root;
        }

        /// <summary>
        /// A wall on a cell face, along x before the XWall turn; the root is tagged "Wall" for the parent walks.
        /// Its box stops half its thickness short of each corner, so two walls can meet there.
        /// </summary>
        static GameObject Wall(string name, float height, float thickness)
        {
            var root = Part(name);
            root.tag = "Wall";
            Model(root.transform, new Vector3(0f, -Cell / 2f + height / 2f, 0f), new Vector3(Cell - thickness, height, thickness), "Airship", "Wall");
            return root;
        }

        /// <summary>A ramp in a cell's inner space rising towards +z (ZWards) as steps the player can climb.</summary>
        static GameObject Ramp(string name)
        {
            var root = Part(name);
            const int steps = 6;
            var model = Model(root.transform, Vector3.zero, Vector3.zero, "Airship", "Ramp", false);
            for (int i = 0; i < steps; i++)
            {
                float top = -Cell / 2f + (i + 1) * Cell / steps, depth = Cell / steps;
                var step = Go("Step " + (i + 1), model.transform);
                Box(step, new Vector3(0f, (top - Cell / 2f) / 2f, -Cell / 2f + (i + 0.5f) * depth),
                    new Vector3(Cell, top + Cell / 2f, depth), "Airship", "Ramp");
            }
            return root;
        }

        /// <summary>
        /// The burner: a Devdog trigger whose use (E) ascends or descends and whose alternate uses (F, G) add
        /// fuel; its fire and smoke, its roar (the AudioSource) and the lever the airship animates.
        /// </summary>
        static GameObject Burner()
        {
            var root = Part("Burner");
            Model(root.transform, new Vector3(0f, 0.5f, 0f), new Vector3(0.6f, 1f, 0.6f), "Airship");
            var audio = root.AddComponent<AudioSource>();
            audio.clip = GameData.Clip("burner");
            audio.loop = true;
            audio.playOnAwake = false;
            UseTrigger(root, 3f);
            var burner = root.AddComponent<TormeTec.Burner>();
            burner.fire = Particles("Fire", root.transform, new Vector3(0f, 1.2f, 0f));
            burner.smoke = Particles("Smoke", root.transform, new Vector3(0f, 1.6f, 0f));
            var lever = Go("Lever", root.transform, new Vector3(0.4f, 0.8f, 0f));
            lever.AddComponent<Animator>().runtimeAnimatorController = GameData.LeverController;
            return root;
        }

        static ItemCrafter.Crafting Craft(Recipe recipe, bool mustBeLearned = false) =>
            new ItemCrafter.Crafting { recipe = recipe, mustBeLearned = mustBeLearned };

        static ItemCrafter.Crafting[] Crafts(Recipe[] recipes) => Array.ConvertAll(recipes, r => Craft(r));

        /// <summary>
        /// A crafting station: the ItemCrafter on the part's root, and its trigger children for the
        /// ingredients (E), the recipe (F/G to change it) and, when it burns fuel, the fuel (F/G). Each
        /// crafting's input model plays the crafting animation, whose event ends the craft.
        /// </summary>
        static GameObject Crafter(string name, Devdog.Rucksack.Items.UnityItemDefinition[] fuels, params ItemCrafter.Crafting[] craftings)
        {
            var root = Part(name);
            Model(root.transform, new Vector3(0f, 0.5f, 0f), new Vector3(1.6f, 1f, 0.8f), "Airship");
            var audio = root.AddComponent<AudioSource>();
            audio.clip = GameData.Clip(name.ToLowerInvariant() + " working");
            audio.loop = true;
            audio.playOnAwake = false;
            var crafter = root.AddComponent<ItemCrafter>();

            var input = Go("Ingredients", root.transform, new Vector3(0f, 1.1f, 0f));
            Box(input, Vector3.zero, new Vector3(0.6f, 0.2f, 0.4f), "Interactive Exact");
            UseTrigger(input, 3f);
            input.AddComponent<ItemCrafterInput>().itemCrafter = crafter;

            var recipe = Go("Recipe", root.transform, new Vector3(-0.6f, 1.1f, 0.3f));
            Box(recipe, Vector3.zero, new Vector3(0.3f, 0.3f, 0.1f), "Interactive Exact");
            UseTrigger(recipe, 3f);
            recipe.AddComponent<AirshipPart>();
            var icon = recipe.AddComponent<SpriteRenderer>();
            var recipeInput = recipe.AddComponent<ItemCrafterRecipe>();
            recipeInput.itemCrafter = crafter;
            recipeInput.recipeIcon = icon;
            crafter.recipeIcon = icon;
            crafter.itemCrafterRecipe = recipeInput;

            var output = Go("Output", root.transform, new Vector3(0f, 1.3f, -0.2f));
            foreach (var crafting in craftings)
            {
                var model = Go(crafting.recipe.name + " Input Model", root.transform, new Vector3(0f, 1.05f, 0f));
                var animator = model.AddComponent<Animator>();
                animator.runtimeAnimatorController = GameData.CrafterController;
                model.AddComponent<ItemCrafterAnimationAlert>().itemCrafter = crafter;
                crafting.inputModel = model;
                crafting.outputSpawnPoint = output.transform;
            }
            crafter.craftings = new List<ItemCrafter.Crafting>(craftings);
            crafter.craftingAnimationTime = GameData.CraftingAnimationTime;
            crafter.craftingFX = Particles("Crafting FX", root.transform, new Vector3(0f, 1.2f, 0f));
            crafter.sounds = new AudioClip[0];
            crafter.volume = 0.3f;

            if (fuels == null)
            {
                crafter.maxFuel = 0;
                crafter.fuels = new FuelProfile[0];
                return root;
            }
            crafter.maxFuel = 4;
            var fuel = Go("Fuel", root.transform, new Vector3(0.6f, 0.4f, 0.3f));
            Box(fuel, Vector3.zero, new Vector3(0.4f, 0.4f, 0.2f), "Interactive Exact");
            UseTrigger(fuel, 3f);
            fuel.AddComponent<AirshipPart>();
            var fuelInput = fuel.AddComponent<ItemCrafterFuelInput>();
            fuelInput.itemCrafter = crafter;
            crafter.itemCrafterFuelInput = fuelInput;
            crafter.fuels = new FuelProfile[fuels.Length];
            for (int f = 0; f < fuels.Length; f++)
            {
                // One model in place per fuel item the station holds; each profile has as many.
                var models = new GameObject[crafter.maxFuel];
                for (int i = 0; i < models.Length; i++)
                {
                    models[i] = Go(fuels[f].name + " " + (i + 1), fuel.transform, new Vector3(0f, 0.05f * i, 0f));
                    models[i].SetActive(false);
                }
                crafter.fuels[f] = new FuelProfile { fuelDefinition = fuels[f], secondsPer = 10f, inPlaceFuelModels = models };
            }
            return root;
        }

        /// <summary>A storage box: a container of its own (DsItemCollectionCreator) opened in the "Container" window.</summary>
        static GameObject Storage(string name, int slots)
        {
            var root = Part(name);
            Model(root.transform, new Vector3(0f, 0.4f, 0f), new Vector3(1f, 0.8f, 0.6f), "Airship");
            var creator = root.AddComponent<DsItemCollectionCreator>();
            creator.collectionName = "Container";
            creator.slotCount = slots;
            UseTrigger(root, 3f);
            var enabler = root.AddComponent<DsUNetTriggerItemCollectionEnabler>();
            enabler._guid = new SerializedGuid();
            GameData.Set(enabler, "soundOnUse", GameData.Clip("storage open"));
            GameData.Set(enabler, "soundOnUnUse", GameData.Clip("storage close"));
            GameData.Set(enabler, "volume", 0.3f);
            GameData.Set(enabler, "openNoise", NoiseLevel.Quiet);
            return root;
        }

        // ---- the player ----

        /// <summary>
        /// The player: the Devdog player (DsPlayer) with its inventory, PlayerController and
        /// MovementController (both off until the Terraformer has made the world), the character
        /// controller, the camera (MainCamera) and the hands that hold the tools. It stands on the
        /// airship's starting platform.
        /// </summary>
        static GameObject BuildPlayerPrefab()
        {
            GameData.Build();
            var root = Go("Player", null);
            EngineLoop.MakePrefab(root);
            root.tag = "Player";
            SetLayer(root, "Player");
            root.transform.position = AirshipStart + new Vector3(0.6f, 0.05f, 0.6f);
            root.AddComponent<NetworkIdentity>();
            var character = root.AddComponent<CharacterController>();
            character.height = 1.8f;
            character.radius = 0.4f;
            character.stepOffset = 0.4f;
            var audio = root.AddComponent<AudioSource>();
            audio.playOnAwake = false;

            var inventory = root.AddComponent<InventoryPlayer>();
            inventory.itemCollections = new[]
            {
                new InventoryPlayer.CollectionSettings { name = "Action Bar", slotCount = 10 },
                new InventoryPlayer.CollectionSettings { name = "Inventory", slotCount = 20 },
            };
            root.AddComponent<DsPlayer>();

            var cameraObject = Go("Main Camera", root.transform, new Vector3(0f, 0.7f, 0f));
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.AddComponent<Camera>();
            camera.fieldOfView = 65f;

            // The held tool's model (ToolDefinition.HeldModel, with its animator) is made under this.
            var mount = Go("Held Mount Point", cameraObject.transform, new Vector3(0.3f, -0.3f, 0.5f));

            var movement = root.AddComponent<MovementController>();
            movement.playerCamera = camera;
            movement.mouseLook = new UnityStandardAssets.Characters.FirstPerson.MouseLook();
            movement.sandFootstepsSounds = Clips("sand footstep");
            movement.hardSurfaceFootstepsSounds = Clips("hard footstep");
            movement.gravelFootstepsSounds = Clips("gravel footstep");
            movement.waterFootstepsSounds = Clips("water footstep");
            movement.sprintingBreathSounds = Clips("sprinting breath");
            movement.jumpSound = GameData.Clip("jump");
            movement.landSandSound = GameData.Clip("land on sand");
            movement.landHardSurfaceSound = GameData.Clip("land on hard surface");
            movement.landWaterSplashSound = GameData.Clip("land in water");
            movement.walkingNoise = NoiseLevel.Quiet;
            movement.sprintingNoise = NoiseLevel.Loud;
            movement.gravelNoise = NoiseLevel.VeryLoud;
            movement.landingNoise = NoiseLevel.Loud;

            var player = root.AddComponent<PlayerController>();
            player.heldMountPoint = mount.transform;
            player.coffinPrefab = WorldPrefabs.Coffin;
            player.itemAlertMaterial = GameData.ItemAlertMaterial;
            player.m_Blueprint = GameData.BlueprintMaterial;
            player.m_BlueprintBlocked = GameData.BlueprintBlockedMaterial;
            player.m_BuildDistance = 6f;
            player.platformRecipes = GameData.PlatformRecipes;
            player.wallRecipes = GameData.WallRecipes;
            player.rampRecipes = GameData.RampRecipes;
            player.applianceRecipes = GameData.ApplianceRecipes;

            // Control starts once the world is there (Terraformer enables both).
            player.enabled = false;
            movement.enabled = false;
            return root;
        }

        static AudioClip[] Clips(string name) => new[] { GameData.Clip(name + " 1"), GameData.Clip(name + " 2") };

        // ---- shapes ----

        static GameObject Go(string name, Transform parent, Vector3 localPosition = default)
        {
            var go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>A "Model" child with a placeholder mesh and material, and (if collide) a box collider.</summary>
        static GameObject Model(Transform parent, Vector3 center, Vector3 size, string layer, string tag = null, bool collide = true)
        {
            var model = Go("Model", parent);
            model.AddComponent<MeshFilter>().sharedMesh = GameData.PlainMesh;
            model.AddComponent<MeshRenderer>().sharedMaterial = GameData.PlainMaterial;
            SetLayer(model, layer);
            if (tag != null)
                model.tag = tag;
            if (collide)
                Box(model, center, size, layer, tag);
            return model;
        }

        static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, string layer, string tag = null, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            SetLayer(go, layer);
            if (tag != null)
                go.tag = tag;
            return box;
        }

        /// <summary>A Devdog trigger the player uses with E (and F, G: the input button handler) from within range.</summary>
        static DsUNetTrigger UseTrigger(GameObject go, float range)
        {
            var trigger = go.AddComponent<DsUNetTrigger>();
            go.AddComponent<TriggerRangeHandler>().useRange = range;
            go.AddComponent<DsTriggerInputButtonHandler>();
            return trigger;
        }

        static ParticleSystem Particles(string name, Transform parent, Vector3 localPosition)
        {
            return Go(name, parent, localPosition).AddComponent<ParticleSystem>();
        }

        static void SetLayer(GameObject go, string layer)
        {
            int index = LayerMask.NameToLayer(layer);
            if (index < 0)
                throw new ArgumentException("No layer named " + layer);
            go.layer = index;
        }
    }
}
