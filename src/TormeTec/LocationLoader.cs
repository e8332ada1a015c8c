/*
 * Loads a location scene additively on the server and on every client, moves its root objects
 * under this loader, and on the server either sets up a fresh level from loot instructions or
 * restores it from saved data. Server_Load stores the instructions, starts the local load, tells
 * clients to load the same scene and marks all clients not ready. Each peer runs LoadSceneAsync,
 * which assigns scene ids, applies terrain materials, combines meshes and merges the scene. The
 * server then counts down one finish per connection: its own load plus a SCENE_LOADED message from
 * each client. When the count reaches zero it spawns the network objects and activates colliders,
 * harvestables and spawners. Save walks the loaded children to build the SaveData that Restore
 * later matches by position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fentetia.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Devdog.General2;
using Devdog.Rucksack;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.Database;

namespace TormeTec {
  /// <summary>
  /// Meant to be used once per location: Server_Load sets the per-load state that the coroutine,
  /// Configure and Restore read, and Server_SceneLoaded finishes the load.
  /// </summary>
  public class LocationLoader : NetworkBehaviour {
    /// <summary>
    /// Only Server_Load assigns this, so it stays unset on a peer where that method returns early.
    /// </summary>
    public Material TerrainMaterial { get; private set; }

    [System.Serializable]
    public class SaveData {
      public bool isFixedLocation;
      public int locationIndex; // origin is global
      public int locationCadenceIndex; // origin is global
      public int xGrid; // origin is global
      public int zGrid; // origin is global
      public int locationAngle; // 0=0%90=1%180=2%270=3 // origin is global
      /// <summary>
      /// Local position of each active pickup at save time. Restore keeps a pickup only if its
      /// position equals one of these or lies within 0.1 units of one, and destroys the rest.
      /// </summary>
      public Vector3[] items;
      /// <summary>
      /// Restore matches each entry to a container by position and replays the saved items into it,
      /// slot by slot.
      /// </summary>
      public ContainerData[] containers; // origin is level
      public HarvestableData[] harvestables; // origin is level
      /// <summary>
      /// Count is the number of spawned nodes that still had uses left. Restore writes it back as
      /// the spawner's numberOfNodesToSpawn.
      /// </summary>
      public HarvestableSpawnerData[] harvestableSpawners; // origin is level
      /// <summary>
      /// Save fills this from transform.position, so unlike the other level entries it holds a
      /// world position.
      /// </summary>
      public DoorData[] doors; // origin is level
      /// <summary>
      /// Restore copies this to the location controller only when it is true.
      /// </summary>
      public bool hasBeenTriggered;
      /// <summary>
      /// When true, Restore sets the controller's instantSpawn.
      /// </summary>
      public bool isSeekerPresent;
      /// <summary>
      /// Save fills this, but Restore applies the alertSettings passed to Server_Load, not this
      /// field.
      /// </summary>
      public ZoneDefinition.LocationAlertSettings alertSettings;
      /// <summary>
      /// May be null. Restore then skips NPC restoration, and otherwise matches entries to NPCs by
      /// name.
      /// </summary>
      public NpcController.SaveData[] npcs;
      public NpcInteraction.SaveData[] npcInteractions;
    }
    [System.Serializable]
    public class HarvestableData {
      public Vector3 localPosition;
      /// <summary>
      /// Filled from RemainingNumberOfHarvests on save and written back to numberOfHarvests on
      /// restore.
      /// </summary>
      public int count;
    }
    [System.Serializable]
    public class HarvestableSpawnerData {
      public Vector3 localPosition;
      public int count;
    }
    [System.Serializable]
    public class ContainerData {
      public Vector3 localPosition;
      public DsGameSaver.SavedItem[] items;
    }
    [System.Serializable]
    public class DoorData {
      public Vector3 position;
      public bool isOpen;
    }

    /// <summary>
    /// Message id clients send when their load finishes. Only the server registers a handler for
    /// it.
    /// </summary>
    private static readonly short SCENE_LOADED = 101;
    /// <summary>
    /// Root names are matched exactly. Clients destroy these roots in LoadSceneAsync, and the
    /// server destroys them in Configure or Restore.
    /// </summary>
    private static string[] rootObjectsToExclude = new string[] { 
      "Directional Light",
      "sun",
      "Main Camera",
      "ProSurfaceSnap",
      "uncombined",
      "editor"
    };

    /// <summary>
    /// Static, so every loader in the process shares it. Each network identity loaded here takes
    /// the next value, counting up from half of int.MaxValue.
    /// </summary>
    private static int nextSceneId = int.MaxValue / 2;
    private Material cliffTerrainMaterial;
    private ZoneDefinition.LocationType locationType;
    private List<TerraformerDirector.Loot> locationLoot;
    private string locationExitMessage;
    private ZoneDefinition.LocationAlertSettings alertSettings;
    private float locationTrapsPercentToKeep;
    /// <summary>
    /// Set only in Server_Load. When true, one item is registered with the loading screen and
    /// marked finished once all peers have loaded.
    /// </summary>
    private bool isStartingLoad;
    /// <summary>
    /// Connection count captured at load time. Each finished peer takes one off, e.g. a count of 2
    /// reaches zero after the server's own load plus one client message.
    /// </summary>
    private int connections;

    /// <summary>
    /// The handler lives only on the server, because only the server counts load confirmations.
    /// </summary>
    private void Start() {
      if (isServer)
        NetworkServer.RegisterHandler(SCENE_LOADED, Message_ClientLoadedScene);
    }
    
    private void OnDestroy() {
      if (isServer)
        NetworkServer.UnregisterHandler(SCENE_LOADED);
    }

    [Server]
    // this should only be called one time per instance of location loader
    public void Server_Load(string sceneName,  TerraformerDirector.GenerationInstructions instructions, ZoneDefinition.LocationAlertSettings alertSettings, bool isStartingLoad = false, SaveData saveData = null) {
      // Guard for calls made without an active server; it only logs and returns.
      if (!NetworkServer.active) {
        Debug.LogWarning("[Server] function 'System.Void TormeTec.LocationLoader::Server_Load(System.String,TormeTec.TerraformerDirector/GenerationInstructions,TormeTec.ZoneDefinition/LocationAlertSettings,System.Boolean,TormeTec.LocationLoader/SaveData)' called on client");
        return;
      }
      TerrainMaterial = instructions.terrainMaterial;
      cliffTerrainMaterial = instructions.cliffTerrainMaterial;
      locationType = instructions.locationLootAmount;
      locationLoot = instructions.locationLoot;
      locationExitMessage = instructions.locationExitMessage;
      locationTrapsPercentToKeep = instructions.locationTrapsPercentToKeep;
      this.alertSettings = alertSettings;

      this.isStartingLoad = isStartingLoad;
      // Captured before loading starts, so the countdown in Server_SceneLoaded expects one finish
      // per connection present at this moment.
      connections = NetworkServer.connections.Count;
      // LoadSceneAsync yields on the async load first, so the RPC and the not-ready call below go
      // out before any peer can finish.
      LoadScene(sceneName, saveData);
      Rpc_LoadScene(sceneName);
      // UNet sends no spawn or state updates to clients marked not ready until they are ready
      // again.
      NetworkServer.SetAllClientsNotReady();
    }

    [ClientRpc]
    private void Rpc_LoadScene(string sceneName) {
      // A host already started its load in Server_Load, so only pure clients load here, always
      // without save data.
      if (!isServer)
        LoadScene(sceneName, null);
    }

    private void LoadScene(string sceneName, SaveData saveData) {
      if (isStartingLoad) {
        // Each registration is balanced by ItemFinishedLoading in Server_SceneLoaded.
        FindObjectOfType<LoadingScreen>().RegisterItemToWaitFor();
      }
      StartCoroutine(LoadSceneAsync(sceneName, saveData));
    }

    private IEnumerator LoadSceneAsync(string sceneName, SaveData saveData) {
      // Additive mode keeps the current scene; the new scene's objects are later merged into the
      // active one.
      yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
      var scene = SceneManager.GetSceneByName(sceneName);
      var rootGameObjects = scene.GetRootGameObjects();

      if (isServer) {
        // A save is applied only when a game is being loaded and data exists for this location; in
        // every other case the level is configured from scratch.
        if (DsGameSettings.isLoadingGame && saveData != null)
          Restore(rootGameObjects, saveData);
        else
          Configure(rootGameObjects);
      }

      foreach (var root in rootGameObjects) {
        // Only clients drop these roots here. On the server they were already handed to Destroy in
        // Configure or Restore.
        if (!isServer && rootObjectsToExclude.Contains(root.name)) {
          Destroy(root);
          continue;
        }
        // Inactive roots are not reparented or processed; they end up top-level in the active
        // scene after the merge.
        if (!root.activeInHierarchy)
          continue;
        // Passing false keeps the root's local values, so the level is placed relative to this
        // loader.
        root.transform.SetParent(transform, false);
        // enable and set up network identities
        foreach (var identity in root.transform.GetComponentsInChildren<NetworkIdentity>(true)) {
          identity.gameObject.SetActive(true);
          identity.ForceSceneId(nextSceneId++);
        }
        // A tile gets the cliff material when its own name or its parent's contains "cliff" (any
        // case), and the normal terrain material otherwise.
        if (root.name == "terrain") {
          foreach (var tile in root.GetComponentsInChildren<MeshRenderer>(true)) {
            if (tile.name.ToLower().Contains("cliff") || tile.transform.parent.name.ToLower().Contains("cliff"))
              tile.material = cliffTerrainMaterial;
            else
              tile.material = TerrainMaterial;
          }
        }
        CombineMeshes(root.transform);
      }

      // prevent initial lag spike
      Resources.UnloadUnusedAssets();

      // Moves everything left in the loaded scene into the active scene and unloads the emptied
      // additive scene.
      SceneManager.MergeScenes(scene, SceneManager.GetActiveScene());

      // The server counts its own finish directly, while clients report theirs through the
      // registered message.
      if (isServer)
        Server_SceneLoaded();
      else
        NetworkManager.singleton.client.Send(SCENE_LOADED, new UnityEngine.Networking.NetworkSystem.EmptyMessage());
    }

    /// <summary>
    /// Sets up a freshly generated level on the server. It gathers components from the kept roots,
    /// thins traps, gravel and containers, then removes or keeps pickups, harvestables and spawners
    /// so each loot entry's totals come from pickups, harvestables, spawners and containers.
    /// </summary>
    private void Configure(GameObject[] rootGameObjects) {
      List<GravelPatch> gravelPatches = new List<GravelPatch>();
      List<TriggerItemPickup> itemPickups = new List<TriggerItemPickup>();
      List<DsUNetTriggerItemCollectionEnabler> itemCollectionEnablers = new List<DsUNetTriggerItemCollectionEnabler>();
      List<Harvestable> harvestables = new List<Harvestable>();
      List<HarvestableSpawner> harvestableSpawners = new List<HarvestableSpawner>();
      LocationController locationController = null;
      // Inactive or excluded roots are destroyed. Only the first LocationController found is used.
      foreach (var root in rootGameObjects) {
        if (root.activeInHierarchy && !rootObjectsToExclude.Contains(root.name)) {
          gravelPatches.AddRange(root.transform.GetComponentsInChildren<GravelPatch>(true));
          itemPickups.AddRange(root.transform.GetComponentsInChildren<TriggerItemPickup>(true));
          itemCollectionEnablers.AddRange(root.transform.GetComponentsInChildren<DsUNetTriggerItemCollectionEnabler>(true));
          harvestables.AddRange(root.transform.GetComponentsInChildren<Harvestable>(true));
          harvestableSpawners.AddRange(root.transform.GetComponentsInChildren<HarvestableSpawner>(true));
          if (locationController == null)
            locationController = root.transform.GetComponentInChildren<LocationController>(true);
        } else {
          Destroy(root);
        }
      }

      if (locationController != null) {
        locationController.alertSettings = alertSettings;
        locationController.onExitMessage = locationExitMessage;
        // Keeps floor(percent × traps) in random order, e.g. 0.5 with 7 traps keeps 3 and passes
        // the other 4 to Destroy. A percent of 1 or more skips thinning.
        if (locationTrapsPercentToKeep < 1f && locationController.traps != null && locationController.traps.Length > 0) {
          var numberOfTrapsToKeep = Mathf.FloorToInt(locationTrapsPercentToKeep * locationController.traps.Length);
          // Ordering by a fresh random key for each element gives a random shuffle; the same
          // pattern is used below.
          var allTraps = locationController.traps.OrderBy(t => Random.Range(0, int.MaxValue)).ToArray();
          for (int i = numberOfTrapsToKeep; i < allTraps.Length; i++) {
            Destroy(allTraps[i]);
          }
        }
      }

      // The loop compares an int with this float, so odd counts round up, e.g. 5 patches give 2.5
      // and indexes 0 to 2 are destroyed.
      float gravelPatchesToRemove = gravelPatches.Count * 0.5f;
      var randomGravelPatches = gravelPatches.OrderBy(i => Random.Range(0, int.MaxValue)).ToArray();
      for (var i = 0; i < gravelPatchesToRemove; i++) {
        Destroy(randomGravelPatches[i].gameObject);
      }

      // The default of 5 covers any location type the switch doesn't list.
      int maximumItemCollections = 5;
      switch (locationType) {
        case ZoneDefinition.LocationType.Oasis:
          maximumItemCollections = 2;
          break;
        case ZoneDefinition.LocationType.Small:
          maximumItemCollections = 4;
          break;
        case ZoneDefinition.LocationType.Medium:
          maximumItemCollections = 5;
          break;
        case ZoneDefinition.LocationType.Large:
          maximumItemCollections = 6;
          break;
        case ZoneDefinition.LocationType.Massive:
          maximumItemCollections = 8;
          break;
      }

      // Containers are thinned only when there are more than the type allows.
      if (maximumItemCollections < itemCollectionEnablers.Count) {
        // Keeps about a third of the containers but never fewer than the type maximum, e.g. Medium
        // with 21 keeps 7, and with 9 keeps 5.
        int numToKeep = Mathf.Clamp(Mathf.RoundToInt(itemCollectionEnablers.Count / 3f), maximumItemCollections, itemCollectionEnablers.Count);
        if (numToKeep < itemCollectionEnablers.Count) {
          // Always-spawn containers are never removed, and the removal count is reduced so they
          // count toward the kept total. E.g. 21 containers, 7 to keep and 2 always-spawn remove
          // 14 of the other 19. If every container is always-spawn, none is removed.
          int alwaysSpawnCount = itemCollectionEnablers.Count(lc => lc.alwaysSpawn);
          if (alwaysSpawnCount < itemCollectionEnablers.Count) {
            foreach (var container in itemCollectionEnablers.Where(lc => !lc.alwaysSpawn)
              .OrderBy(i => Random.Range(0, int.MaxValue))
              .Take(itemCollectionEnablers.Count - Mathf.Max(numToKeep, alwaysSpawnCount))
              .ToList()) {
              Destroy(container.gameObject);
              itemCollectionEnablers.Remove(container);
            }
          }
        }
      }

      // The cast assumes every pickup's definition is a DsItemDefinition.
      var onlyOnePickups = itemPickups.Where(i => ((DsItemDefinition)i.itemDefinition).OnlyOne).ToList();
      var playerController = PlayerManager.currentPlayer.GetComponent<PlayerController>();
      foreach(var pickup in onlyOnePickups) {
        // items that allow only one:
        // remove them if player has them, unless it's a key which we only spawn if we don't have enough
        bool removeOnlyOneItem = playerController.GetItemCount(pickup.itemDefinition) > 0;
        if (!removeOnlyOneItem)
          removeOnlyOneItem = playerController.CurrentAirshipStructure.HasItemInStorage(pickup.itemDefinition);
        if (!removeOnlyOneItem)
          removeOnlyOneItem = playerController.CurrentAirshipStructure.HasDecoration(pickup.itemDefinition);
        if (removeOnlyOneItem) {
          Destroy(pickup.gameObject);
          itemPickups.Remove(pickup);
        }
      }

      // DESTROY EXTRA ALWAYS SPAWN ITEMS
      var alwaysSpawnItems = itemPickups.Where(i => i.GetComponent<Item>().alwaysSpawn).ToList();
      foreach (var alwaysSpawnItem in alwaysSpawnItems) {
        // SingleOrDefault throws when more than one loot entry has the same definition, so entries
        // must be distinct.
        var correspondingLootItem = locationLoot.SingleOrDefault(l => l.itemDefinition == alwaysSpawnItem.itemDefinition);
        if (correspondingLootItem != null)
          correspondingLootItem.spawnedAsItems++;
        itemPickups.Remove(alwaysSpawnItem);
      }

      // DESTROY ALL ITEMS THAT ARE LEFTOVERS - INCLUDES QUEST KEYS SINCE THEY WILL BE SPAWNED BELOW IF NEEDED
      var itemPickupsToDestroy = itemPickups.Where(i => !locationLoot.Any(l => l.itemDefinition == i.itemDefinition)).ToList();
      foreach (var pickup in itemPickupsToDestroy) {
        Destroy(pickup.gameObject);
        itemPickups.Remove(pickup);
      }

      // SPAWN ALWAYS HARVEST ITEMS
      var alwaysSpawnHarvestables = harvestables.Where(h => h.alwaysSpawn).ToList();
      foreach (var alwaysSpawnHarvestable in alwaysSpawnHarvestables) {
        if (alwaysSpawnHarvestable.madeOf == MadeOfType.Water) {
          var lootEntryForLocation = locationLoot.SingleOrDefault(l => l.itemDefinition is ConsumableDefinition  && (l.itemDefinition as ConsumableDefinition).ConsumableType == ConsumableType.Waterskin);
          if (lootEntryForLocation != null && !lootEntryForLocation.dontIncludeHarvestables && lootEntryForLocation.Remaining > 0) {
            if (!alwaysSpawnHarvestable.dontControlNumberOfHarvests) {
              // The int overload of Random.Range excludes its upper bound, e.g. 6 harvests with 4
              // remaining gives 2 or 3.
              alwaysSpawnHarvestable.numberOfHarvests = Random.Range(2, Mathf.Min(alwaysSpawnHarvestable.numberOfHarvests, lootEntryForLocation.Remaining));
              lootEntryForLocation.spawnedAsHarvestable += alwaysSpawnHarvestable.numberOfHarvests;
            } else {
              // This harvestable keeps its own harvest count; only the entry's total is raised,
              // capped at Remaining.
              lootEntryForLocation.spawnedAsHarvestable = Mathf.Clamp(lootEntryForLocation.spawnedAsHarvestable + alwaysSpawnHarvestable.numberOfHarvests, 0, lootEntryForLocation.Remaining);
            }
          }
        } else if (alwaysSpawnHarvestable.madeOf == MadeOfType.Food) {
          var lootEntryForLocation = locationLoot.SingleOrDefault(l => l.itemDefinition is ConsumableDefinition  && (l.itemDefinition as ConsumableDefinition).ConsumableType == ConsumableType.FoodTin);
          if (lootEntryForLocation != null && !lootEntryForLocation.dontIncludeHarvestables && lootEntryForLocation.Remaining > 0) {
            // Same exclusive upper bound with a floor of 1, e.g. a minimum of 3 gives 1 or 2.
            alwaysSpawnHarvestable.numberOfHarvests = Random.Range(1, Mathf.Min(alwaysSpawnHarvestable.numberOfHarvests, lootEntryForLocation.Remaining));
            lootEntryForLocation.spawnedAsHarvestable += alwaysSpawnHarvestable.numberOfHarvests;
          }
        } else {
         var lootEntryForLocation = locationLoot.SingleOrDefault(l => l.itemDefinition == alwaysSpawnHarvestable.harvestItem);
          if (lootEntryForLocation != null && !lootEntryForLocation.dontIncludeHarvestables) {
            lootEntryForLocation.spawnedAsHarvestable += alwaysSpawnHarvestable.TotalHarvestCount;
          }
        }
        // Taking it out of the list keeps it safe from the leftover pass and from being counted
        // again per loot entry.
        harvestables.Remove(alwaysSpawnHarvestable);
      }

      // DESTROY ALL HARVESTABLES THAT ARE LEFTOVERS
      var harvestablesToDestroy = harvestables.Where(h => !locationLoot.Any(l => l.itemDefinition == h.harvestItem)).ToList();
      foreach (var harvestable in harvestablesToDestroy) {
        Destroy(harvestable.gameObject);
        harvestables.Remove(harvestable);
      }
      // DESTROY ALL HARVESTABLE SPAWNERS THAT ARE LEFTOVERS
      var harvestableSpawnersToDestroy = harvestableSpawners
        .Where(h => !h.alwaysSpawn && !locationLoot.Any(l => l.itemDefinition == h.harvestItem))
        .ToList();
      foreach (var harvestableSpawner in harvestableSpawnersToDestroy) {
        Destroy(harvestableSpawner.gameObject);
        harvestableSpawners.Remove(harvestableSpawner);
      }

      // For each loot entry, the remaining quantity is split among harvestables, spawners, loose
      // pickups and container contents.
      foreach (var loot in locationLoot) {
        // prepare containers with items
        var prefabItems = itemPickups.Where(i => i.itemDefinition == loot.itemDefinition).OrderBy(i => Random.Range(0, int.MaxValue)).ToList();

        // prepare pre made harvestables to add
        var prefabHarvestables = harvestables.Where(h => h.harvestItem == loot.itemDefinition 
        || (h.madeOf == MadeOfType.Water && loot.itemDefinition is ConsumableDefinition && (loot.itemDefinition as ConsumableDefinition).ConsumableType == ConsumableType.Waterskin)
        || (h.madeOf == MadeOfType.Food && loot.itemDefinition is ConsumableDefinition && (loot.itemDefinition as ConsumableDefinition).ConsumableType == ConsumableType.FoodTin))
        .OrderBy(i => Random.Range(0, int.MaxValue))
        .ToList();

        // spawners are added the same as above
        var prefabHarvestableSpawners = harvestableSpawners
        .Where(hs => hs.harvestItem == loot.itemDefinition
        || (hs.harvestItemMadeOf == MadeOfType.Water && loot.itemDefinition is ConsumableDefinition && (loot.itemDefinition as ConsumableDefinition).ConsumableType == ConsumableType.Waterskin)
        || (hs.harvestItemMadeOf == MadeOfType.Food && loot.itemDefinition is ConsumableDefinition && (loot.itemDefinition as ConsumableDefinition).ConsumableType == ConsumableType.FoodTin))
        .OrderBy(i => Random.Range(0, int.MaxValue))
        .ToList();

        // determine amount of harvestables to keep
        int keepCount;
        if (loot.dontIncludeHarvestables)
          keepCount = 0;
        else {
          // Targets 75–95% of required, rounded up and capped at Remaining, e.g. required 10 × 0.8
          // = 8, capped to 6 if 6 remain.
          keepCount = Mathf.Min(loot.Remaining, Mathf.CeilToInt(loot.required * Random.Range(0.75f, 0.95f)));
          if (loot.dontUseContainers || itemCollectionEnablers.Count == 0) {
            // adding more because not using containers and there aren't any
            if (prefabItems.Count < loot.Remaining - keepCount)
              keepCount = loot.Remaining - prefabItems.Count;
          }
        }

        // add spawned harvestables
        foreach (var harvestable in prefabHarvestables) {
          // Greedy in shuffled order, counting earlier contributions. E.g. a target of 5, 2
          // already counted and two harvestables of 2: the first brings it to 4 and the second
          // would reach 6, so it is destroyed.
          if (loot.spawnedAsHarvestable + harvestable.TotalHarvestCount <= keepCount) {
            loot.spawnedAsHarvestable += harvestable.TotalHarvestCount;
          } else {
            Destroy(harvestable.gameObject);
            harvestables.Remove(harvestable);
          }
        }

        // add harvestable spawners
        int remainingCountForSpawners = prefabHarvestableSpawners.Count;
        foreach (var harvestableSpawner in prefabHarvestableSpawners) {
          remainingCountForSpawners--;
          if (remainingCountForSpawners == 0) {
            // The last spawner in the shuffled order gets the full amount it may spawn, up to
            // Remaining.
            harvestableSpawner.numberOfNodesToSpawn = Mathf.Min(harvestableSpawner.MaxNumberCanSpawn, loot.Remaining);
          } else {
            // The upper bound is raised by one so the maximum itself can be chosen, with a floor
            // of 1 unless nothing remains.
            harvestableSpawner.numberOfNodesToSpawn = Random.Range(Mathf.Min(1, loot.Remaining), Mathf.Min(harvestableSpawner.MaxNumberCanSpawn, loot.Remaining) + 1);
          }
          loot.spawnedAsHarvestable += harvestableSpawner.numberOfNodesToSpawn;
          // A non-always spawner set to zero nodes is destroyed three times in four, since the
          // roll picks 1–3 of 0–3.
          if (!harvestableSpawner.alwaysSpawn && harvestableSpawner.numberOfNodesToSpawn == 0 && Random.Range(0, 4) > 0) {
            Destroy(harvestableSpawner.gameObject);
            harvestableSpawners.Remove(harvestableSpawner);
          }
        }

        // determine amount to put in containers
        int containerCount;
        // This holds the count of always-spawn pickups added earlier. It is reset here and added
        // back in below, so that count does not stack.
        int totalFromIC = loot.spawnedAsItems;
        loot.spawnedAsItems = 0;
        if (!loot.dontUseContainers && itemCollectionEnablers.Any()) {
          // put into containers
          containerCount = Mathf.Min(Mathf.CeilToInt(loot.Remaining * Random.Range(0.5f, 0.75f)), prefabItems.Count);
          if (containerCount < totalFromIC)
            containerCount = totalFromIC; // either we equal or have more
          keepCount = Mathf.Max(loot.Remaining - containerCount, 0);
          // A copy for this loot entry, so containers ruled out here are still candidates for
          // later entries.
          var itemCollectionEnablersRemaining = itemCollectionEnablers.ToList();
          for(int i = 0; i < keepCount; i++) {
            var container = itemCollectionEnablersRemaining[Random.Range(0, itemCollectionEnablersRemaining.Count)];
            var itemCollectionCreator = container.GetComponent<DsItemCollectionCreator>();
            var itemCollectionGenerator = container.GetOrAddComponent<DsUNetItemCollectionGenerator>();
            // A container that doesn't hold this item yet and whose slots are full is ruled out,
            // and another is drawn until one fits or none are left.
            while (!itemCollectionGenerator.HasItem(loot.itemDefinition) && itemCollectionGenerator._items.Length >= itemCollectionCreator.slotCount) {
              itemCollectionEnablersRemaining.Remove(container);
              if (itemCollectionEnablersRemaining.Any()) {
                container = itemCollectionEnablersRemaining[Random.Range(0, itemCollectionEnablersRemaining.Count)];
                itemCollectionCreator = container.GetComponent<DsItemCollectionCreator>();
                itemCollectionGenerator = container.GetOrAddComponent<DsUNetItemCollectionGenerator>();
              } else
                break;
            }
            if (itemCollectionEnablersRemaining.Any()) {
              itemCollectionGenerator.AddItem(loot.itemDefinition, 1, -1);
              loot.spawnedInContainers++;
            } else {
              // When candidates run out, the unplaced items go back to loose pickups, e.g. a
              // target of 5 failing at i = 3 moves 2 back and leaves 3 placed.
              containerCount += keepCount - i;
              keepCount = i;
              break;
            }
          }
        } else {
          // Without containers, pickups up to Remaining stay loose and nothing is placed in
          // containers.
          containerCount = Mathf.Min(loot.Remaining, prefabItems.Count);
          if (containerCount < totalFromIC)
            containerCount = totalFromIC; // either we equal or have more
          keepCount = 0;
        }

        // add containers
        int deleteCount = totalFromIC + prefabItems.Count - containerCount;
        loot.spawnedAsItems += totalFromIC + containerCount + keepCount;
        for (int i = 0; i < deleteCount; i++) {
          Destroy(prefabItems[i].gameObject);
        }
      }
    }

    /// <summary>
    /// Rebuilds a saved location on the server. Pickups, containers, spawners and harvestables
    /// survive only if they match a saved entry by position; doors, NPCs and the location
    /// controller take their saved state.
    /// </summary>
    private void Restore(GameObject[] rootGameObjects, SaveData saveData) {
      List<GravelPatch> gravelPatches = new List<GravelPatch>();
      List<TriggerItemPickup> itemPickups = new List<TriggerItemPickup>();
      List<DsUNetTriggerItemCollectionEnabler> itemCollectionEnablers = new List<DsUNetTriggerItemCollectionEnabler>();
      List<Harvestable> harvestables = new List<Harvestable>();
      List<HarvestableSpawner> harvestableSpawners = new List<HarvestableSpawner>();
      List<Door> doors = new List<Door>();
      List<NpcController> npcs = new List<NpcController>();
      List<NpcInteraction> npcInteractions = new List<NpcInteraction>();
      LocationController locationController = null;
      foreach (var root in rootGameObjects) {
        if (root.activeInHierarchy && !rootObjectsToExclude.Contains(root.name)) {
          gravelPatches.AddRange(root.transform.GetComponentsInChildren<GravelPatch>(true));
          itemPickups.AddRange(root.transform.GetComponentsInChildren<TriggerItemPickup>(true));
          itemCollectionEnablers.AddRange(root.transform.GetComponentsInChildren<DsUNetTriggerItemCollectionEnabler>(true));
          harvestables.AddRange(root.transform.GetComponentsInChildren<Harvestable>(true));
          harvestableSpawners.AddRange(root.transform.GetComponentsInChildren<HarvestableSpawner>(true));
          doors.AddRange(root.transform.GetComponentsInChildren<Door>(true));
          npcs.AddRange(root.transform.GetComponentsInChildren<NpcController>(true));
          npcInteractions.AddRange(root.transform.GetComponentsInChildren<NpcInteraction>(true));
          if (locationController == null)
            locationController = root.transform.GetComponentInChildren<LocationController>(true);
        } else {
          Destroy(root);
        }
      }

      // Gravel thinning is rolled again rather than read from the save, so the patches kept can
      // differ from the saved session.
      float gravelPatchesToRemove = gravelPatches.Count * 0.5f;
      var randomGravelPatches = gravelPatches.OrderBy(i => Random.Range(0, int.MaxValue)).ToArray();
      for (var i = 0; i < gravelPatchesToRemove; i++) {
        Destroy(randomGravelPatches[i].gameObject);
      }

      int count = itemPickups.Count;
      foreach (var item in itemPickups) {
        // A pickup is kept if its local position equals a saved one or lies within 0.1 units of
        // one.
        if (!saveData.items.Any(i => i == item.transform.localPosition) && !saveData.items.Any(i => Vector3.Distance(i, item.transform.localPosition) < 0.1f)) {
          count--;
          Destroy(item.gameObject);
        }
      }
      Debug.Log($"{count} items in level, {saveData.items.Length} items in save");

      count = itemCollectionEnablers.Count;
      foreach (var container in itemCollectionEnablers) {
        // An exact match is tried first, then any entry within 0.1 units. SingleOrDefault throws
        // if more than one saved entry matches.
        var containerData = saveData.containers.SingleOrDefault(c => c.localPosition == container.transform.localPosition);
        if (containerData == null)
          containerData = saveData.containers.SingleOrDefault(c => Vector3.Distance(c.localPosition, container.transform.localPosition) < 0.1f);
        if (containerData == null) {
          // Unmatched always-spawn containers are left as they are in the scene instead of being
          // destroyed.
          if (container.alwaysSpawn) {
            continue;
          }
          count--;
          Destroy(container.gameObject);
        } else {
          var itemCollectionGenerator = container.gameObject.GetOrAddComponent<DsUNetItemCollectionGenerator>();
          foreach (var item in containerData.items) {
            // Items are looked up in the item database by their saved identifier and put back with
            // their saved amount and slot.
            itemCollectionGenerator.AddItem(DsGameSettings.ItemDefinitionDatabase.Get(new Identifier(item.definitionID)).result, item.amount, item.slot);
          }
        }
      }
      Debug.Log($"{count} containers in level, {saveData.containers.Length} containers in save");

      count = harvestableSpawners.Count;
      foreach (var harvestableSpawner in harvestableSpawners) {
        var harvestableSpawnerData = saveData.harvestableSpawners.SingleOrDefault(hs => hs.localPosition == harvestableSpawner.transform.localPosition);
        if (harvestableSpawnerData == null)
          harvestableSpawnerData = saveData.harvestableSpawners.SingleOrDefault(hs => Vector3.Distance(hs.localPosition, harvestableSpawner.transform.localPosition) < 0.1f);
        if (harvestableSpawnerData == null) {
          if (harvestableSpawner.alwaysSpawn) {
            continue;
          }
          count--;
          Destroy(harvestableSpawner.gameObject);
        } else {
          // The spawner spawns exactly the number of nodes that still had uses when saved.
          harvestableSpawner.numberOfNodesToSpawn = harvestableSpawnerData.count;
        }
      }
      Debug.Log($"{count} harvestable spawners in level, {saveData.harvestableSpawners.Length} harvestable spawners in save");

      count = harvestables.Count;
      foreach (var harvestable in harvestables) {
        var harvestableData = saveData.harvestables.SingleOrDefault(h => h.localPosition == harvestable.transform.localPosition);
        if (harvestableData == null)
          harvestableData = saveData.harvestables.SingleOrDefault(h => Vector3.Distance(h.localPosition, harvestable.transform.localPosition) < 0.1f);
        if (harvestableData == null) {
          if (harvestable.alwaysSpawn) {
            continue;
          }
          count--;
          Destroy(harvestable.gameObject);
        } else {
          harvestable.numberOfHarvests = harvestableData.count;
        }
      }
      Debug.Log($"{count} harvestables in level, {saveData.harvestables.Length} harvestables in save");

      // Doors are saved at world positions; the level is not yet parented under this loader here.
      foreach (var door in doors) {
        var doorData = saveData.doors.SingleOrDefault(d => Vector3.Distance(d.position, transform.TransformPoint(door.transform.position)) < 0.1f);
        if (doorData != null)
          door.isOpen = doorData.isOpen;
      }

      // The count is not decremented here, so the log reports every NPC in the level.
      if (saveData.npcs != null) {
        count = npcs.Count;
        foreach (var npc in npcs) {
          // NPCs are matched by name, and NPCs with no saved entry keep their scene state.
          var npcData = saveData.npcs.SingleOrDefault(n => n.name == npc.npcName);
          if (npcData != null) {
            npc.Restore(npcData);
          }
        }
        Debug.Log($"{count} NPCs in level, {saveData.npcs.Length} NPCs in save");
      }
      if (saveData.npcInteractions != null) {
        count = npcInteractions.Count;
        foreach (var npcInteraction in npcInteractions) {
          var npcInteractionData = saveData.npcInteractions.SingleOrDefault(n => n.name == npcInteraction.npcName);
          if (npcInteractionData != null) {
            npcInteraction.Restore(npcInteractionData);
          }
        }
        Debug.Log($"{count} NPC interactions in level, {saveData.npcInteractions.Length} NPC interactions in save");
      }

      if (locationController != null) {
        locationController.alertSettings = alertSettings;
        locationController.onExitMessage = locationExitMessage;
        // A saved false never clears a trigger flag already set on the controller.
        if (saveData.hasBeenTriggered) {
          locationController.hasBeenTriggered = saveData.hasBeenTriggered;
        }
        if (saveData.isSeekerPresent) {
          locationController.instantSpawn = true;
        }
        // Trap thinning is rolled again with the same rule as in Configure, not read from the
        // save.
        if (locationTrapsPercentToKeep < 1f && locationController.traps != null && locationController.traps.Length > 0) {
          var numberOfTrapsToKeep = Mathf.FloorToInt(locationTrapsPercentToKeep * locationController.traps.Length);
          var allTraps = locationController.traps.OrderBy(t => Random.Range(0, int.MaxValue)).ToArray();
          for (int i = numberOfTrapsToKeep; i < allTraps.Length; i++) {
            Destroy(allTraps[i]);
          }
        }
      }
    }

    /// <summary>
    /// A name starting with "+" marks a container to bake into the loader's "batched" child. A name
    /// starting with "@" is a group whose children are checked in turn. Any other name is left
    /// alone, so recursion continues only through "@" chains.
    /// </summary>
    void CombineMeshes(Transform container) {
      if (container.name.StartsWith("+")) {
        MeshBakery meshBakery = container.GetOrAddComponent<MeshBakery>();
        meshBakery.Init(transform.Find("batched"), true);
      } else if (container.name.StartsWith("@")) {
        for (int i = 0; i < container.childCount; i++) {
          CombineMeshes(container.GetChild(i));
        }
      }
    }

    [Server]
    private void Server_SceneLoaded() {
      if (!NetworkServer.active) {
        Debug.LogWarning("[Server] function 'System.Void TormeTec.LocationLoader::Server_SceneLoaded()' called on client");
        return;
      }
      connections -= 1;
      if (connections <= 0) {
        // everyone has loaded the scene, and the scene is active
        foreach (var identity in transform.GetComponentsInChildren<NetworkIdentity>(true)) {
          // The loader's own identity is skipped; every other identity below it is spawned,
          // including inactive ones.
          if (identity.gameObject != gameObject)
            NetworkServer.Spawn(identity.gameObject);
        }

        // activate colliders
        foreach (var collider in transform.GetComponentsInChildren<Collider>(true)) {
          // Includes inactive colliders, so every collider under the loaded level is turned on.
          collider.enabled = true;
        }

        // activate harvestables
        foreach (var harvestable in transform.GetComponentsInChildren<Harvestable>(true)) {
          harvestable.Activate();
        }

        // activate harvestable spawners
        foreach (var harvestableSpawner in transform.GetComponentsInChildren<HarvestableSpawner>(true)) {
          harvestableSpawner.fixedSpawnCount = true; // don't spawn and then try to grow the required number when it's too small
          harvestableSpawner.Activate();
        }
        if (isStartingLoad) {
          FindObjectOfType<LoadingScreen>().ItemFinishedLoading();
        }

        // Called directly, this only unregisters the message handler; the component stays alive,
        // and later SCENE_LOADED messages are no longer routed here.
        OnDestroy();
      }
    }

    private void Message_ClientLoadedScene(NetworkMessage message) {
      // The sender is not checked, so every message takes one off the count, duplicates included.
      Server_SceneLoaded();
    }

    /// <summary>
    /// Builds the location's SaveData from the active objects under this loader; inactive ones are
    /// left out, so Restore destroys their counterparts unless they are always-spawn.
    /// </summary>
    public SaveData Save() {
      var saveData = new SaveData();

      // Save all items
      var itemSaveData = new List<Vector3>();

      foreach (var item in transform.GetComponentsInChildren<DsUNetItemPickup>()) {
        if (item.itemDefinition.name.ToLower().Contains("coal")) {
          itemSaveData.Add(item.transform.localPosition);
        }
        else {
          itemSaveData.Add(item.transform.localPosition);
        }
      }
      saveData.items = itemSaveData.ToArray();

      // Save containers
      var containerSaveData = new List<ContainerData>();
      
      // Restore matches these positions against the container enablers it finds in the level.
      foreach(var container in transform.GetComponentsInChildren<DsItemCollectionCreator>()) {
        containerSaveData.Add(new ContainerData {
          localPosition = container.transform.localPosition,
          items = DsGameSaver.GetCollectionData(container.collection)
        });
      }

      saveData.containers = containerSaveData.ToArray();

      // Save harvestables
      var harvestableSaveData = new List<HarvestableData>();

      foreach (var harvestable in transform.GetComponentsInChildren<Harvestable>()) {
        harvestableSaveData.Add(new HarvestableData {
          localPosition = harvestable.transform.localPosition,
          count = harvestable.RemainingNumberOfHarvests
        });
      }
      saveData.harvestables = harvestableSaveData.ToArray();

      var harvestableSpawnerSaveData = new List<HarvestableSpawnerData>();
      int nodesWithUsesLeft;
      foreach (var harvestableSpawner in transform.GetComponentsInChildren<HarvestableSpawner>()) {
        nodesWithUsesLeft = 0;
        // Counts every node under the spawner, including inactive ones, whose remaining uses are
        // not zero.
        foreach (var node in harvestableSpawner.GetComponentsInChildren<DsNetworkActivator>(true)) {
          if (node.GetRemainingNumberOfUses() != 0)
            nodesWithUsesLeft++;
        }
        harvestableSpawnerSaveData.Add(new HarvestableSpawnerData {
          localPosition = harvestableSpawner.transform.localPosition,
          count = nodesWithUsesLeft
        });
      }
      saveData.harvestableSpawners = harvestableSpawnerSaveData.ToArray();

      // Save doors
      var doorSaveData = new List<DoorData>();

      foreach (var door in transform.GetComponentsInChildren<Door>()) {
        // Doors store their world position, unlike the local positions used above.
        doorSaveData.Add(new DoorData {
          position = door.transform.position,
          isOpen = door.isOpen
        });
      }
      saveData.doors = doorSaveData.ToArray();

      // save npc
      var npcSaveData = new List<NpcController.SaveData>();

      foreach (var npc in transform.GetComponentsInChildren<NpcController>()) {
        npcSaveData.Add(npc.Save());
      }
      saveData.npcs = npcSaveData.ToArray();

      // save npc interactions
      var npcInteractionsSaveData = new List<NpcInteraction.SaveData>();
      foreach (var npcInteraction in transform.GetComponentsInChildren<NpcInteraction>()) {
        npcInteractionsSaveData.Add(npcInteraction.Save());
      }
      saveData.npcInteractions = npcInteractionsSaveData.ToArray();

      var locationController = transform.GetComponentInChildren<LocationController>();
      if (locationController != null) {
        saveData.hasBeenTriggered = locationController.hasBeenTriggered;
        // Records whether a seeker is currently present, which Restore turns into instantSpawn.
        saveData.isSeekerPresent = SeekerAlertSystem.instance.IsLocationSeekerPresent(locationController);
        saveData.alertSettings = locationController.alertSettings;
      }

      return saveData;
    }
  }
}
