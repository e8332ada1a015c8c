using System.Collections.Generic;
using Devdog.General2;
using TormeTec;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The world's prefabs in their plainest working form (terrain and cliff tiles, harvestables with
    /// their activators, props, items' world models, held tools, the location loader, the seeker and
    /// its spawner and remains) and the location scene. Each prefab is made once and kept; as
    /// EngineLoop.Reset destroys them too, GameData.Build() makes them again when they are gone.
    /// </summary>
    public static class WorldPrefabs
    {
        /// <summary>The location scene's name (the zones' fixed and random locations use it).</summary>
        public const string LocationSceneName = "Desert Camp";
        /// <summary>The zone's last location: the same camp, whose leaving ends the zone (gameOverAfterExit).</summary>
        public const string LastLocationSceneName = "Desert Ruin";

        static GameObject terrainTile, cliffTile, treeHarvestable, cactusHarvestable, rockHarvestable;
        static GameObject decoration, cloud, vista, bird, tumbleweed, locationLoader;
        static GameObject seekerSpawner, normalSeeker, hardSeeker, seekerLootContainer, coffin;
        static GameObject decorationBlueprint, decorationPart, thrownBait;
        static readonly Dictionary<DsItemDefinition, GameObject> worldModels = new Dictionary<DsItemDefinition, GameObject>();
        static readonly Dictionary<ToolDefinition, GameObject> heldModels = new Dictionary<ToolDefinition, GameObject>();

        static GameObject Get(ref GameObject prefab)
        {
            GameData.Build();
            return prefab;
        }

        public static GameObject TerrainTile => Get(ref terrainTile);
        public static GameObject CliffTile => Get(ref cliffTile);
        /// <summary>Dead tree: axe, wood. Its activator spawns the harvestable when someone comes near.</summary>
        public static GameObject TreeHarvestable => Get(ref treeHarvestable);
        /// <summary>Cactus: eaten with E.</summary>
        public static GameObject CactusHarvestable => Get(ref cactusHarvestable);
        /// <summary>Boulder: pickaxe, stone (flight-path harvestable and the location's spawner node).</summary>
        public static GameObject RockHarvestable => Get(ref rockHarvestable);
        public static GameObject Decoration => Get(ref decoration);
        public static GameObject Cloud => Get(ref cloud);
        public static GameObject Vista => Get(ref vista);
        public static GameObject Bird => Get(ref bird);
        public static GameObject Tumbleweed => Get(ref tumbleweed);
        public static GameObject LocationLoaderPrefab => Get(ref locationLoader);
        public static GameObject SeekerSpawnerPrefab => Get(ref seekerSpawner);
        public static GameObject NormalSeekerPrefab => Get(ref normalSeeker);
        public static GameObject HardSeekerPrefab => Get(ref hardSeeker);
        /// <summary>The seeker's remains: a container (collection "Container") that goes when emptied.</summary>
        public static GameObject SeekerLootContainerPrefab => Get(ref seekerLootContainer);
        /// <summary>PlayerController.coffinPrefab: a container (collection "Container") of 40 slots.</summary>
        public static GameObject Coffin => Get(ref coffin);
        public static GameObject DecorationBlueprint => Get(ref decorationBlueprint);
        /// <summary>The placed decoration on the airship (AirshipPart, NetworkIdentity, "Model").</summary>
        public static GameObject DecorationPart => Get(ref decorationPart);
        /// <summary>The bait's useModel, thrown from the view: where it lands, its Bait calls the seeker for baitTime seconds.</summary>
        public static GameObject ThrownBait => Get(ref thrownBait);

        /// <summary>The item's pickup in the world (its definition's worldModel).</summary>
        public static GameObject ItemWorldModel(DsItemDefinition item)
        {
            GameData.Build();
            return worldModels.TryGetValue(item, out var model) ? model : null;
        }

        /// <summary>The tool's held model (its definition's HeldModel): HeldItem, ToolAnimationEvent, an Animator with GameData.ToolController.</summary>
        public static GameObject HeldModel(ToolDefinition tool)
        {
            GameData.Build();
            return heldModels.TryGetValue(tool, out var model) ? model : null;
        }

        internal static bool Stale => terrainTile == null;

        /// <summary>Registers the location scenes by name.</summary>
        public static void RegisterLocationScenes()
        {
            SceneManager.Register(LocationSceneName, () => BuildLocationScene(false));
            SceneManager.Register(LastLocationSceneName, () => BuildLocationScene(true));
        }

        // ---------------------------------------------------------------- shapes

        static int Layer(string name) => LayerMask.NameToLayer(name);

        static GameObject NewPrefab(string name, string tag = null, string layer = null)
        {
            var go = new GameObject(name);
            EngineLoop.MakePrefab(go);
            if (tag != null) go.tag = tag;
            if (layer != null) go.layer = Layer(layer);
            return go;
        }

        /// <summary>A child at that local position. Made under its parent before any component, so a prefab's parts never wake.</summary>
        static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            go.layer = parent.layer;
            return go;
        }

        /// <summary>The "Model" child: a blank mesh with a renderer.</summary>
        static GameObject Model(GameObject parent, Material material = null, string name = "Model")
        {
            var model = Child(parent, name);
            model.AddComponent<MeshFilter>().sharedMesh = GameData.PlainMesh;
            model.AddComponent<MeshRenderer>().sharedMaterial = material ?? GameData.PlainMaterial;
            return model;
        }

        static BoxCollider Box(GameObject go, Vector3 size, Vector3 center = default, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = center;
            box.isTrigger = trigger;
            return box;
        }

        static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

        static DsUNetTrigger UseTrigger(GameObject go, float range, bool button = true, bool toolHit = false, string message = null)
        {
            var trigger = go.GetComponent<DsUNetTrigger>();
            if (trigger == null) trigger = go.AddComponent<DsUNetTrigger>();
            trigger.triggeredByToolHit = toolHit;
            trigger.message = message;
            var rangeObject = Child(go, "Range");
            rangeObject.AddComponent<TriggerRangeHandler>().useRange = range;
            if (button && go.GetComponent<DsTriggerInputButtonHandler>() == null)
                go.AddComponent<DsTriggerInputButtonHandler>();
            return trigger;
        }

        static Animator Animate(GameObject go, RuntimeAnimatorController controller)
        {
            var animator = go.GetComponent<Animator>();
            if (animator == null) animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        static ParticleSystem Particles(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<ParticleSystem>();
        }

        // ---------------------------------------------------------------- the prefabs

        internal static void Rebuild()
        {
            // Terrain: the ground collider is on the root (Terraformer keeps the root's collider on
            // far from the player); "Model" gets the zone's material and height. Land tiles are
            // turned by any angle, so the ground is the 30-unit cell's diagonal wide and covers the
            // cell's corners however it is turned.
            terrainTile = NewPrefab("Terrain Tile", "Terrain", "Terrain");
            Box(terrainTile, new Vector3(42.5f, 1f, 42.5f), new Vector3(0f, -0.5f, 0f));
            Model(terrainTile, GameData.TerrainMaterials[0]);
            // The sphere the Terraformer checks for spawn blockers before it fills the tile: only its
            // place and radius are read, so it stays inactive, out of the physics.
            var blockerTarget = Child(terrainTile, "spawn_blocker_target");
            blockerTarget.AddComponent<SphereCollider>().radius = 15f;
            blockerTarget.SetActive(false);
            cliffTile = NewPrefab("Cliff Tile", "Terrain", "Terrain");
            Box(cliffTile, new Vector3(30f, 1f, 30f), new Vector3(0f, -0.5f, 0f));
            Model(cliffTile, GameData.CliffMaterials[0]);

            treeHarvestable = ActivatedHarvestable("Dead Tree", 8f, h =>
            {
                h.madeOf = MadeOfType.Wood;
                h.harvestTools = new[] { ToolType.Axe };
                h.harvestItem = GameData.Wood;
                h.numberOfHarvests = 3;
                h.finalHarvestItemCount = 1;
                h.perHarvestNoise = NoiseLevel.Quiet;
                h.finalHarvestNoise = NoiseLevel.Loud;
            }, new Vector3(1f, 4f, 1f), true);
            cactusHarvestable = ActivatedHarvestable("Cactus", 6f, h =>
            {
                h.madeOf = MadeOfType.Food;
                h.harvestTools = new ToolType[0];
                h.perHarvestToolRecharge = 10;
                h.numberOfHarvests = 2;
                h.perHarvestItemCount = 0;
                h.perHarvestNoise = NoiseLevel.Silent;
                h.finalHarvestNoise = NoiseLevel.None;
            }, new Vector3(1f, 2f, 1f), false);
            rockHarvestable = ActivatedHarvestable("Boulder", 8f, h =>
            {
                h.madeOf = MadeOfType.Stone;
                h.harvestTools = new[] { ToolType.Pickaxe };
                h.harvestItem = GameData.Stone;
                h.numberOfHarvests = 3;
                h.finalHarvestItemCount = 1;
                h.perHarvestNoise = NoiseLevel.Loud;
                h.finalHarvestNoise = NoiseLevel.VeryLoud;
            }, new Vector3(2f, 2f, 2f), true);

            decoration = NewPrefab("Dry Bush");
            Model(decoration);
            cloud = NewPrefab("Cloud");
            Model(cloud);
            vista = NewPrefab("Mesa");
            Model(vista, GameData.TerrainMaterials[0]).tag = "PaintableTerrain";

            bird = NewPrefab("Bird");
            var birdScript = Add<TormeTec.Bird>(bird);
            birdScript.sound = GameData.Clip("Bird Call");
            birdScript.volume = 0.5f;
            Model(bird);
            tumbleweed = NewPrefab("Tumbleweed", null, "Ignore Raycast");
            Add<Rigidbody>(tumbleweed);
            tumbleweed.AddComponent<SphereCollider>().radius = 0.5f;
            Add<TumbleWithWind>(tumbleweed);
            Model(tumbleweed);

            locationLoader = NewPrefab("Location");
            Add<NetworkIdentity>(locationLoader);
            Add<LocationLoader>(locationLoader);
            Child(locationLoader, "batched");

            worldModels.Clear();
            foreach (DsItemDefinition item in GameData.AllItems)
                worldModels[item] = MakeWorldModel(item);
            heldModels.Clear();
            foreach (var tool in new[] { GameData.Hammer, GameData.Axe, GameData.Pickaxe, GameData.Canteen, GameData.Bucket, GameData.Revolver, GameData.PottedCactus })
                heldModels[tool] = MakeHeldModel(tool);

            decorationBlueprint = NewPrefab("Potted Cactus Blueprint");
            Box(Model(decorationBlueprint), new Vector3(0.6f, 1f, 0.6f), new Vector3(0f, 0.5f, 0f));
            decorationPart = NewPrefab("Potted Cactus", null, "Exact");
            Add<NetworkIdentity>(decorationPart);
            Add<AirshipPart>(decorationPart);
            Box(Model(decorationPart), new Vector3(0.6f, 1f, 0.6f), new Vector3(0f, 0.5f, 0f));

            // A body and a box, so its first collision starts the lure; the rattle it plays, then fades.
            thrownBait = NewPrefab("Thrown Bait");
            Add<Rigidbody>(thrownBait);
            Box(thrownBait, new Vector3(0.3f, 0.3f, 0.3f), new Vector3(0f, 0.15f, 0f));
            var rattle = Add<AudioSource>(thrownBait);
            rattle.clip = GameData.Clip("Bait Rattle");
            rattle.loop = true;
            rattle.playOnAwake = false;
            Add<Bait>(thrownBait);
            Model(thrownBait);

            normalSeeker = MakeSeeker("Seeker", 3, 20, 40);
            hardSeeker = MakeSeeker("Hard Seeker", 5, 35, 70);
            seekerSpawner = MakeSeekerSpawner();
            seekerLootContainer = MakeContainer("Seeker Remains", 4, true);
            coffin = MakeContainer("Coffin", 40, true);
        }

        /// <summary>
        /// A harvestable placeholder as the terrain places it: the root (tagged Interactable, so a
        /// depleted harvestable takes it along) with its "Model" and an "Activator" child whose
        /// sphere spawns the networked harvestable in the Model's place.
        /// </summary>
        static GameObject ActivatedHarvestable(string name, float activationRange, System.Action<Harvestable> setup, Vector3 size, bool toolHit)
        {
            var activated = NewPrefab(name + " Harvestable");
            Add<NetworkIdentity>(activated);
            var trigger = UseTrigger(activated, 3f, !toolHit, toolHit);
            var harvestable = Add<Harvestable>(activated);
            harvestable.trigger = trigger;
            harvestable.harvestSounds = new[] { GameData.Clip("Harvest " + name) };
            harvestable.harvestAnimator = Animate(activated, GameData.HarvestableController);
            harvestable.rangeHandler = activated.transform.Find("Range").gameObject;
            setup(harvestable);
            Box(Model(activated), size, new Vector3(0f, size.y / 2f, 0f));

            var placeholder = NewPrefab(name, "Interactable");
            Model(placeholder);
            var activator = Add<DsNetworkActivator>(Child(placeholder, "Activator"));
            GameData.Set(activator, "activationRange", activationRange);
            GameData.Set(activator, "activatedPrefab", activated);
            return placeholder;
        }

        /// <summary>An item lying in the world: a pickup used with E (Item, DsUNetItemPickup, a body).</summary>
        static GameObject MakeWorldModel(DsItemDefinition definition)
        {
            var go = NewPrefab(definition.name, "Item");
            Add<NetworkIdentity>(go);
            Add<Rigidbody>(go);
            Box(go, new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0f, 0.25f, 0f));
            var item = Add<Item>(go);
            item.pickupRange = 3f;
            item.noiseAlertOnCollision = false;
            GameData.Set(item, "hitSandSound", GameData.Clip("Item Hits Sand"));
            GameData.Set(item, "hitSandSoundVolume", 0.3f);
            GameData.Set(item, "hitHardSurfaceSound", GameData.Clip("Item Hits Hard Surface"));
            GameData.Set(item, "hitHardSurfaceSoundVolume", 0.3f);
            GameData.Set(item, "hitWaterSound", GameData.Clip("Item Hits Water"));
            GameData.Set(item, "hitWaterSoundVolume", 0.3f);
            Add<DsUNetTrigger>(go);
            Add<DsTriggerInputButtonHandler>(go);
            var pickup = Add<DsUNetItemPickup>(go);
            pickup.itemDefinition = definition;
            pickup.amount = 1;
            Model(go);
            return go;
        }

        /// <summary>A held tool: the animator's events (Hit, Recharge, DrainCharge, RechargeAnimationFinished) reach HeldItem and ToolAnimationEvent on the same object.</summary>
        static GameObject MakeHeldModel(ToolDefinition tool)
        {
            var go = NewPrefab(tool.name + " (held)");
            Add<AudioSource>(go).playOnAwake = false;
            var held = Add<HeldItem>(go);
            var effects = new List<HeldItem.HeldItemFX>();
            foreach (MadeOfType madeOf in new[] { MadeOfType.Wood, MadeOfType.Sand, MadeOfType.Stone, MadeOfType.Iron, MadeOfType.Cactus, MadeOfType.Building, MadeOfType.Food, MadeOfType.Water })
                effects.Add(new HeldItem.HeldItemFX { madeOf = madeOf, hitSounds = new[] { GameData.Clip(tool.name + " hits " + madeOf) }, volume = 0.05f });
            held.hitFX = effects.ToArray();
            Add<ToolAnimationEvent>(go);
            Animate(go, GameData.ToolController);
            Model(go);
            return go;
        }

        static GameObject MakeSeeker(string name, int health, int normalDamage, int hardDamage)
        {
            var go = NewPrefab(name, null, "Enemy");
            Add<NetworkIdentity>(go);
            Add<AudioSource>(go).playOnAwake = false;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.height = 2f;
            var model = Model(go);
            var animator = Animate(model, GameData.SeekerController);
            Add<EnemyAnimationEvents>(model);
            var damage = Child(go, "Damage", new Vector3(0f, 1f, 1.2f));
            damage.layer = 0;
            Box(damage, new Vector3(1.5f, 2f, 1.5f), default, true);
            var damageCollider = Add<DamageCollider>(damage);
            GameData.Set(damageCollider, "normalDamage", normalDamage);
            GameData.Set(damageCollider, "hardDamage", hardDamage);
            GameData.Set(damageCollider, "explorationDamage", 0);
            damage.SetActive(false);
            var enemy = Add<EnemyController>(go);
            enemy.maxHealth = health;
            enemy.animator = animator;
            enemy.damageCollider = damageCollider;
            enemy.roarSound = GameData.Clip("Seeker Roar", 2f);
            return go;
        }

        static GameObject MakeSeekerSpawner()
        {
            var go = NewPrefab("Seeker Spawner");
            Add<NetworkIdentity>(go);
            var audio = Add<AudioSource>(go);
            audio.clip = GameData.Clip("Seeker Rising", 3f);
            Model(go);
            Particles(go, "Sand Burst");
            var spawner = Add<SeekerSpawner>(go);
            spawner.spawnPoint = Child(go, "Spawn Point").transform;
            spawner.normalSeekerPrefab = normalSeeker;
            spawner.hardSeekerPrefab = hardSeeker;
            Animate(go, GameData.SeekerSpawnerController);
            return go;
        }

        /// <summary>A container opened and closed with E (its window is the DsItemCollectionUI named "Container").</summary>
        static GameObject MakeContainer(string name, int slots, bool despawnWhenEmpty)
        {
            var go = NewPrefab(name);
            Model(go);
            Box(go, new Vector3(1f, 1f, 1f), new Vector3(0f, 0.5f, 0f));
            SetUpContainer(go, slots, despawnWhenEmpty);
            return go;
        }

        static void SetUpContainer(GameObject go, int slots, bool despawnWhenEmpty)
        {
            var creator = Add<DsItemCollectionCreator>(go);
            creator.collectionName = "Container";
            creator.slotCount = slots;
            UseTrigger(go, 3f);
            var enabler = Add<DsUNetTriggerItemCollectionEnabler>(go);
            enabler._guid = new SerializedGuid();
            enabler.despawnWhenEmpty = despawnWhenEmpty;
            GameData.Set(enabler, "soundOnUse", GameData.Clip("Container Opens"));
            GameData.Set(enabler, "soundOnUnUse", GameData.Clip("Container Closes"));
            GameData.Set(enabler, "volume", 0.5f);
        }

        // ---------------------------------------------------------------- the location scene

        /// <summary>
        /// A small camp, one tile across, laid out around the loader: ground ("terrain"), the
        /// LocationController with its spawn points, a chest, item pickups, an NPC (speech, two
        /// trades, a quest with its tracker and quest item), a door, a harvestable spawner, two gravel
        /// patches (the loader keeps half), a book, a well (water source and tool charger), a wind
        /// chime and a tent's ambient area.
        /// </summary>
        static void BuildLocationScene(bool gameOverAfterExit)
        {
            GameData.Build();

            var terrain = new GameObject("terrain");
            var ground = Model(terrain, null, "ground");
            ground.layer = Layer("Terrain");
            Box(ground, new Vector3(30f, 1f, 30f), new Vector3(0f, -0.5f, 0f));

            // The entry trigger, for players on foot: on Ignore Raycast, as the game puts its other
            // large trigger spheres (DsNetworkActivator), so rays and the airship pass it by.
            var location = new GameObject("Location");
            location.layer = Layer("Ignore Raycast");
            var body = Add<Rigidbody>(location);
            body.isKinematic = true;
            body.useGravity = false;
            var sphere = Add<SphereCollider>(location);
            sphere.isTrigger = true;
            sphere.radius = 14f;
            var controller = Add<LocationController>(location);
            controller.onEnterMessage = "An abandoned camp. Someone may still live here.";
            controller.onSeekerNotDeadExitMessage = "The seeker still hunts here.";
            controller.spawnPointsContainer = Child(location, "Spawn Points").transform;
            Child(controller.spawnPointsContainer.gameObject, "Spawn Point 1", new Vector3(10f, 0f, 10f));
            Child(controller.spawnPointsContainer.gameObject, "Spawn Point 2", new Vector3(-10f, 0f, -10f));
            controller.doorsToOpen = new Door[0];
            controller.doorsToUnblock = new Door[0];
            controller.traps = new GameObject[0];
            controller.afterSeekerDeathSound = GameData.Clip("Seeker Dead");
            controller.afterSeekerDeathSoundVolume = 0.5f;
            controller.musicOnExit = GameData.Clip("Leaving Camp");
            controller.musicOnExitVolume = 0.5f;
            controller.gameOverAfterExit = gameOverAfterExit;

            var chest = new GameObject("Chest");
            chest.transform.localPosition = new Vector3(4f, 0f, 3f);
            Model(chest);
            Box(chest, new Vector3(1f, 1f, 1f), new Vector3(0f, 0.5f, 0f));
            SetUpContainer(chest, 10, false); // as many slots as the Container window: loot beyond them is lost

            PlaceItem(GameData.Bucket, new Vector3(-2f, 0f, 3f), true);
            PlaceItem(GameData.Wood, new Vector3(2f, 0f, -3f), false);
            PlaceItem(GameData.Wood, new Vector3(2.5f, 0f, -3f), false);

            // The quest: find the hermit's locket, lying out in the camp.
            var locket = new GameObject("Locket");
            locket.transform.localPosition = new Vector3(10f, 0f, -8f);
            Model(locket);
            Box(locket, new Vector3(0.3f, 0.3f, 0.3f), new Vector3(0f, 0.15f, 0f));
            UseTrigger(locket, 3f);
            var questPickup = Add<QuestItemPickup>(locket);
            GameData.Set(questPickup, "item", GameData.Locket);
            GameData.Set(questPickup, "itemCount", 1);

            var npc = new GameObject("Hermit");
            npc.transform.localPosition = new Vector3(-5f, 0f, 5f);
            var npcModel = Model(npc);
            Animate(npcModel, GameData.NpcAnimatorController);
            var capsule = npc.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.height = 2f;
            var npcController = Add<NpcController>(npc);
            npcController.npcName = "Hermit";
            GameData.Set(npcController, "rotationSpeed", 90f);
            GameData.Set(npcController, "deathSound", GameData.Clip("Hermit Dies"));
            GameData.Set(npcController, "deathVolume", 1f);
            GameData.Set(npcController, "bloodsplatFX", Particles(npc, "Blood"));
            var look = Child(npc, "Look");
            look.AddComponent<SphereCollider>().isTrigger = true;
            look.GetComponent<SphereCollider>().radius = 6f;
            Add<NpcAcquireTargetByTrigger>(look);
            var tracker = Add<ItemCollectionQuestTracker>(npc);
            GameData.Set(tracker, "itemPickups", new[] { questPickup });
            GameData.Set(tracker, "itemHandins", new[] { GameData.Locket });
            UseTrigger(npc, 3f, true, true);
            var interaction = Add<NpcInteraction>(npc);
            interaction.npcName = "Hermit";
            GameData.Set(interaction, "npcController", npcController);
            GameData.Set(interaction, "orderedSpeech", Speeches("Travellers! It has been years.", "The seeker hunts by sound. Keep quiet near the camps."));
            GameData.Set(interaction, "randomSpeech", Speeches("Mind the sand.", "The wind turns west by evening."));
            GameData.Set(interaction, "hurtingTools", new[] { ToolType.Axe, ToolType.Pickaxe, ToolType.Revolver });
            GameData.Set(interaction, "playerKilledCorpseMessage", "The hermit lies still.");
            GameData.Set(interaction, "altTriggerTrade", new NpcInteraction.Trade { take = GameData.Wood, receive = GameData.FoodTin, receiveAmount = 1 });
            GameData.Set(interaction, "alt2TriggerTrade", new NpcInteraction.Trade { take = GameData.Stone, receive = GameData.Bullet, receiveAmount = 2 });
            var quests = new NpcInteraction.QuestList();
            quests.Add(new NpcInteraction.Quest
            {
                name = "Locket",
                questTracker = tracker,
                offerSpeech = Speech("I lost my locket somewhere in the camp. Would you find it?"),
                incompleteSpeech = Speech("No sign of my locket yet?"),
                completeSpeech = Speech("My locket! Take these, with my thanks."),
                reward = GameData.Bandage,
                rewardAmount = 2,
            });
            GameData.Set(interaction, "quests", quests);

            var door = new GameObject("Shed Door");
            door.transform.localPosition = new Vector3(-8f, 0f, -4f);
            Box(Model(door), new Vector3(1f, 2f, 0.1f), new Vector3(0f, 1f, 0f));
            Add<AudioSource>(door).playOnAwake = false;
            var doorScript = Add<Door>(door);
            UseTrigger(door, 3f);
            Animate(door, GameData.DoorController);
            GameData.Set(doorScript, "openSounds", new[] { GameData.Clip("Door Opens") });
            GameData.Set(doorScript, "closeSounds", new[] { GameData.Clip("Door Closes") });
            GameData.Set(doorScript, "creakSounds", new[] { GameData.Clip("Door Creaks") });

            var rocks = new GameObject("Rock Pile");
            rocks.transform.localPosition = new Vector3(8f, 0f, 8f);
            var spawner = Add<HarvestableSpawner>(rocks);
            spawner.harvestablePrefab = rockHarvestable;
            spawner.harvestItem = GameData.Stone;
            spawner.harvestItemMadeOf = MadeOfType.Stone;
            spawner.mountPointsContainer = Child(rocks, "Mounts").transform;
            Child(spawner.mountPointsContainer.gameObject, "Mount 1", new Vector3(0f, 0f, 0f));
            Child(spawner.mountPointsContainer.gameObject, "Mount 2", new Vector3(3f, 0f, 0f));
            Child(spawner.mountPointsContainer.gameObject, "Mount 3", new Vector3(0f, 0f, 3f));
            spawner.minNumberCanRandomSpawn = 1;
            spawner.maxNumberCanRandomSpawn = 3;

            // Two patches: the loader removes half of them.
            foreach (var position in new[] { new Vector3(0f, 0f, -6f), new Vector3(6f, 0f, -6f) })
            {
                var gravel = new GameObject("Gravel Patch");
                gravel.transform.localPosition = position;
                Box(gravel, new Vector3(3f, 1f, 3f), new Vector3(0f, 0.5f, 0f), true);
                var colliderUse = Add<DsUNetTriggerColliderUse>(gravel);
                GameData.Set(colliderUse, "triggerOnExit", true);
                // Used by walking in and out only: out of E's reach.
                UseTrigger(gravel, 0f, false);
                Add<GravelPatch>(gravel);
                Model(gravel);
            }

            var book = new GameObject("Journal");
            book.transform.localPosition = new Vector3(-3f, 0f, -2f);
            Model(book);
            Box(book, new Vector3(0.4f, 0.2f, 0.3f), new Vector3(0f, 0.1f, 0f));
            UseTrigger(book, 3f);
            var story = Add<ShowStory>(book);
            GameData.Set(story, "isBook", true);
            GameData.Set(story, "story", "Day 12. The wind has not stopped for a week.");
            GameData.Set(story, "story2", "Something moves under the sand when we dig.");

            var well = new GameObject("Well");
            well.transform.localPosition = new Vector3(3f, 0f, -10f);
            Model(well);
            Box(well, new Vector3(1.5f, 1f, 1.5f), new Vector3(0f, 0.5f, 0f));
            UseTrigger(well, 3f);
            var charger = Add<ToolCharger>(well);
            charger.maximumCharges = 10;
            charger.startingCharges = 10;
            charger.toolTypes = new[] { ToolType.Canteen, ToolType.Bucket };
            charger.rechargePerUse = -1;
            charger.isWaterSource = true;
            charger.waterSourceDrinkAmount = 20;
            charger.directUseSound = GameData.Clip("Drink");
            charger.directUseVolume = 0.5f;
            charger.indicator = Child(well, "Water").transform;
            charger.indicatorEmptyPosition = new Vector3(0f, -1f, 0f);
            charger.indicatorFullPosition = Vector3.zero;
            charger.indicatorEmptyScale = new Vector3(1f, 0f, 1f);
            charger.indicatorFullScale = Vector3.one;

            var chime = new GameObject("Wind Chime");
            chime.transform.localPosition = new Vector3(-1f, 0f, 8f);
            Model(chime);
            Box(chime, new Vector3(0.3f, 1f, 0.3f), new Vector3(0f, 1.5f, 0f));
            UseTrigger(chime, 3f);
            var sound = Add<SoundPlayer>(chime);
            GameData.Set(sound, "sounds", new[] { GameData.Clip("Chime") });
            GameData.Set(sound, "volume", 0.5f);
            GameData.Set(sound, "message", "E to ring the chime");
            GameData.Set(sound, "alertNoise", NoiseLevel.Loud);

            var tent = new GameObject("Tent");
            tent.transform.localPosition = new Vector3(-8f, 0f, 8f);
            Model(tent);
            Box(tent, new Vector3(6f, 3f, 6f), new Vector3(0f, 1.5f, 0f), true);
            var area = Add<AmbientArea>(tent);
            area.sound = GameData.Clip("Tent Flaps", 5f);
            area.volume = 0.5f;
            area.noMusic = true;

            // Round the camp's edges: a note (a scroll), a flag raised once, a trip wire that starts
            // the location's event (the seeker), the graves' music, a fire pit that glows while the
            // player is near, a pool, a skeleton held in its pose, a canteen (an item instance with
            // its charges) and, in god mode only, the looter.
            var note = Prop("Note", new Vector3(7f, 0f, 0f), new Vector3(0.3f, 0.1f, 0.3f));
            UseTrigger(note, 3f);
            var scroll = Add<ShowStory>(note);
            GameData.Set(scroll, "isBook", false);
            GameData.Set(scroll, "story", "We strung a wire west of the camp to warn us. It only woke what sleeps under the sand.");

            var flag = Prop("Flagpole", new Vector3(11f, 0f, 2f), new Vector3(0.2f, 4f, 0.2f));
            UseTrigger(flag, 3f, true, false, "A furled flag. E to raise it");
            var raise = Add<AnimationPlayer>(flag);
            GameData.Set(raise, "animator", Animate(flag, GameData.ActivateController));
            GameData.Set(raise, "firstTriggerOnly", true);

            var wire = Prop("Trip Wire", new Vector3(-11f, 0f, 0f), new Vector3(0.3f, 0.5f, 4f), true);
            Add<DsUNetTriggerColliderUse>(wire);
            UseTrigger(wire, 0f, false);
            Add<DsEventStarter>(wire).dsEvent = controller;

            var graves = Prop("Graves", new Vector3(0f, 0f, 12f), new Vector3(4f, 2f, 3f), true);
            Add<DsUNetTriggerColliderUse>(graves);
            UseTrigger(graves, 0f, false);
            var music = Add<MusicPlayer>(graves);
            music.music = GameData.Clip("Graveside Hymn", 60f);
            music.volume = 0.5f;
            music.chaseCanInterrupt = true;

            var firePit = Prop("Fire Pit", new Vector3(4f, 0f, 8f), new Vector3(4f, 2f, 4f), true);
            GameData.Set(Add<FxArea>(firePit), "fx", Particles(firePit, "Embers"));

            // Shallow: a jump's top (half a unit) clears it, so the player falls back into the water.
            Add<Water>(Prop("Pool", new Vector3(-4f, 0f, -10f), new Vector3(3f, 0.3f, 3f), true));

            var skeleton = Prop("Skeleton", new Vector3(-11f, 0f, -6f), new Vector3(0.6f, 0.3f, 1.8f));
            Animate(skeleton, GameData.Controller("Skeleton", GameData.TriggerClip("Slumped", 1000f)));
            Add<LockAnimation>(skeleton).trigger = "Slumped";

            var canteen = Prop("Canteen", new Vector3(-1f, 0f, -12f), new Vector3(0.3f, 0.3f, 0.3f));
            UseTrigger(canteen, 3f);
            var full = (ToolInstance)Devdog.Rucksack.Items.ItemFactory.CreateInstance(GameData.Canteen, System.Guid.NewGuid());
            full.Setup(0, GameData.Canteen.MaximumCharges);
            Add<DsUNetItemInstancePickup>(canteen).itemInstance = full;

            var looter = Prop("Location Looter", new Vector3(12f, 0f, -3f), new Vector3(0.5f, 1f, 0.5f));
            UseTrigger(looter, 3f, true, false, "God mode: E to loot the location");
            Add<GodModeLocationLooter>(looter);
        }

        /// <summary>A prop placed in the location: its model and a box of that size standing on the ground (solid, or a trigger).</summary>
        static GameObject Prop(string name, Vector3 position, Vector3 size, bool trigger = false)
        {
            var go = new GameObject(name);
            go.transform.localPosition = position;
            Model(go);
            Box(go, size, new Vector3(0f, size.y / 2f, 0f), trigger);
            return go;
        }

        /// <summary>An item's world model placed in the location; kinematic, so it stays where it lies.</summary>
        static void PlaceItem(DsItemDefinition definition, Vector3 position, bool alwaysSpawn)
        {
            var go = Object.Instantiate(worldModels[definition]);
            go.name = definition.name;
            go.transform.localPosition = position;
            var item = go.GetComponent<Item>();
            item.isKinematic = true;
            item.alwaysSpawn = alwaysSpawn;
        }

        static NpcInteraction.Speech Speech(string text)
        {
            return new NpcInteraction.Speech { text = text, sound = GameData.Clip("Speech"), volume = 0.5f };
        }

        static NpcInteraction.SpeechList Speeches(params string[] texts)
        {
            var list = new NpcInteraction.SpeechList();
            foreach (var text in texts)
                list.Add(Speech(text));
            return list;
        }
    }
}
