/*
 * Streams tiled terrain around the airship on the server over a 501 by 501 grid of cell records
 * centred on the world origin. Start picks a zone definition, builds the grid and three offset
 * masks, aims the wind along a ring route and runs InitialWorldCreation, which preloads pools and
 * builds the first terrain, either fresh or from a save. On each cell the airship enters,
 * FixedUpdate clears the outer ring and may call GenerateTiles, which sets elevation, cliffs and
 * locations and then builds at once or through AsyncTerraform. Otherwise the local player's cell
 * switches nearby tile colliders on and farther ones off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Devdog.General2;
using Fentetia.Utility;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    public partial class Terraformer : NetworkBehaviour
    {
        /// <summary>
        /// Radius in tiles of the circular terrain mask; the despawn ring lies one to two tiles
        /// beyond it. It also scales the vista cleanup distance (1.5 times), the bird spawn circle
        /// (radius plus 3) and the tumbleweed spawn disk.
        /// </summary>
        public int terrainSpawnRadiusTiles = 18;
        /// <summary>
        /// Radius in tiles of the content mask, measured with the same floored distance as the
        /// terrain mask. It also sets how far vistas sit to the side of the route target (0.6 to
        /// 0.8 of it).
        /// </summary>
        public int contentsSpawnRadiusTiles = 15;
        public int locationSpawnMaxDistanceFromAirship = 2;
        
        /// <summary>
        /// When true, content goes under a "batchable" child of each tile so MeshBakery can bake
        /// it, and those children then go back to the pool. Decorations whose own combineMeshes
        /// flag is set also have their renderers switched off on first spawn.
        /// </summary>
        public bool combineDecorationMeshes = true;
        public Material testMat;

        /// <summary>
        /// Assigned in Start on every peer, before the server check, so clients can reach the
        /// component too.
        /// </summary>
        public static Terraformer instance;
        public Transform terrainContainer;
        public Wind wind;
        public AirshipController airship;
        public GameObject locationLoaderPrefab;
        public GameObject birdPrefab;
        public GameObject tumbleweedPrefab;
        
        /// <summary>
        /// Start chooses one of these three: hard mode wins over exploration mode, and normal is
        /// used when neither is set.
        /// </summary>
        public ZoneDefinition normalZoneDefinition;
        public ZoneDefinition explorationModeZoneDefinition;
        public ZoneDefinition hardModeZoneDefinition;
        
        /// <summary>
        /// Sampled at a random point in 0..1 and multiplied by averagePerTile to get counts for
        /// randomly placed decorations, harvestables and clouds whose average is 1 or more.
        /// </summary>
        public AnimationCurve averagePerTileDistribution;
        private ZoneDefinition zoneDefinition;
        /// <summary>
        /// World Y of the terrain level from the last GenerateTiles call (elevation times
        /// tileElevationPerLevelUnits). Spawn raycasts start 8 units above it, birds and
        /// tumbleweeds spawn relative to it, and FixedUpdate treats a player below it plus 20 as on
        /// the ground.
        /// </summary>
        [HideInInspector] public static float elevationHeight;
        /// <summary>
        /// Set by GenerateLocation to the location index in the instructions it built from,
        /// including locations rebuilt on restore.
        /// </summary>
        public int LastLocationIndex { get; private set; }

        private NetworkInstanceId terrainContainerNetId;
        
        /// <summary>
        /// Cell records indexed [x, z]; index 250 on each axis is the tile centred on the world
        /// origin, so the array spans tiles -250..250. Mask offsets are added to the airship cell
        /// without bounds checks, so any index outside 0..500 throws.
        /// </summary>
        private GridPosition[,] terrainGrid;
        /// <summary>
        /// Cell under the airship, refreshed by UpdateAirshipGrid; all mask offsets are applied
        /// relative to it.
        /// </summary>
        private GridPosition airshipGrid;
        private int terrainGridSize;
        private int terrainGridZeroTile;
        /// <summary>
        /// Holds tileWidthUnits / 2 computed in integer arithmetic before widening to float, e.g. a
        /// width of 15 gives 7, not 7.5.
        /// </summary>
        private float halfTileWidthUnits;

        /// <summary>
        /// Integer offsets from 0 to 999, chosen once per session to shift the content and terrain
        /// Perlin samples so each run gets a different pattern.
        /// </summary>
        private float contentsPerlinOffset;
        private float terrainPerlinOffset;

        /// <summary>
        /// Relative cell offsets built by CreateTileGensAndClears: terrain cells within the terrain
        /// radius, content cells within the content radius, and the despawn ring just outside the
        /// terrain radius.
        /// </summary>
        private Vector3Int[] tileGenerationMask;
        private Vector3Int[] contentGenerationMask;
        private Vector3Int[] tileDespawnMask;
        /// <summary>
        /// Terrain and Platform layers, used by the GetSpawnY raycasts.
        /// </summary>
        private LayerMask terrainMask;

        /// <summary>
        /// True while an AsyncTerraform run is building; later runs wait on it so only one builds
        /// at a time.
        /// </summary>
        private bool generating;
        /// <summary>
        /// Holds off FixedUpdate streaming until InitialWorldCreation has finished.
        /// </summary>
        private bool doingInitialGeneration;
        private GridPosition previousAirshipGrid;
        private Vector3 previousAirshipPosition;
        /// <summary>
        /// Last cell the local player stood in on the ground; collider switching runs only when
        /// this changes.
        /// </summary>
        private GridPosition previousPlayerGrid;
        private GridPosition previousHunterGrid;
        /// <summary>
        /// Cliff state. GenerateTiles sets it when instructions mark a cliff, Save writes it, and
        /// AsyncTerraform clears hasCliff once no cliff cell is left inside the terrain mask.
        /// cliffGridCoordinate is the cliff's row or column on the axis of cliffDirection; tiles
        /// behind it are lowered by cliffTerrainElevationModifier.
        /// </summary>
        private bool hasCliff;
        private Vector3Int cliffDirection;
        private int cliffGridCoordinate;
        private int cliffTerrainElevationModifier;

        /// <summary>
        /// Vista transforms spawned so far; AsyncTerraform removes those that fall too far from the
        /// airship.
        /// </summary>
        private List<Transform> spawnedVistas;
        
        private void Start()
        {
            // Set before the isServer check so the static reference exists on clients as well.
            instance = this;

            // Clients never generate terrain; everything below runs only on the server.
            if (!isServer)
                return;
            
            // Paired with ItemFinishedLoading at the end of InitialWorldCreation, so the loading
            // screen stays up until the first terrain is built.
            FindObjectOfType<LoadingScreen>().RegisterItemToWaitFor();

            if (DsGameSettings.settings.hardMode)
            {
                zoneDefinition = hardModeZoneDefinition;
            }
            else if (DsGameSettings.settings.explorationMode)
            {
                zoneDefinition = explorationModeZoneDefinition;
            }
            else
            {
                zoneDefinition = normalZoneDefinition;
            }
            
            terrainMask = LayerMask.GetMask("Terrain", "Platform");
            
            contentsPerlinOffset = Random.Range(0, 1000);
            terrainPerlinOffset = Random.Range(0, 1000);
            
            terrainContainerNetId = terrainContainer.GetComponent<NetworkIdentity>().netId;
                
            // These grid values must be set before CreateTerrainGrid and UpdateAirshipGrid, which
            // read them.
            halfTileWidthUnits = zoneDefinition.tileWidthUnits / 2;
            // 501 cells with the zero tile at index 250 leave 250 tiles of room on each side of
            // the origin.
            terrainGridSize = 501;
            terrainGridZeroTile = 250;

            spawnedVistas = new List<Transform>();
            previousAirshipPosition = Vector3.zero;
            
            // Order matters: the grid must exist before the masks are applied and before
            // UpdateAirshipGrid indexes it.
            CreateTerrainGrid();
            CreateTileGensAndClears();
            UpdateAirshipGrid();
            // Seeding with the corner cell makes the first ground check in FixedUpdate see a
            // change, so collider activation runs.
            previousPlayerGrid = terrainGrid[0, 0];
            previousHunterGrid = terrainGrid[0, 0];
            
            // A loaded game takes the director state and the wind direction from the save instead
            // of computing them.
            if (DsGameSettings.isLoadingGame)
            {
                TerraformerDirector.instance.Restore(zoneDefinition);
                
                wind.Server_StartWind(DsGameSettings.gameSaver.TerraformerData.windDirection, 1);
            }
            else
            {
                TerraformerDirector.instance.Configure(zoneDefinition);

                // New game: the wind starts pointing from the airship toward the route target one
                // degree ahead of its bearing, flattened to the ground plane.
                float routeRadius;
                var target = GetWaveRouteTarget(1f, out routeRadius);
                var x = target.x - airship.transform.position.x;
                var z = target.z - airship.transform.position.z;
                wind.Server_StartWind(new Vector3(x, 0f, z).normalized, 1);
            }
            
            // Started after the zone, masks and wind are set, since the coroutines read them.
            StartCoroutine(InitialWorldCreation(DsGameSettings.isLoadingGame));
            StartCoroutine(BirdGenerator());
            StartCoroutine(TumbleweedGenerator());
        }
        
        private void FixedUpdate()
        {
            // Streaming is server-only and waits until the initial world exists.
            if (!isServer || doingInitialGeneration)
                return;
            
            // Keeps the old cell so a boundary crossing can be detected and its direction
            // compared.
            previousAirshipGrid = airshipGrid;
            UpdateAirshipGrid();
            
            // The two branches are exclusive: a pass that crossed a cell does not also run the
            // player collider update.
            if (previousAirshipGrid.x != airshipGrid.x || previousAirshipGrid.z != airshipGrid.z)
            {
                // The wind is retargeted once per cell crossed.
                UpdateWind();
                
                // figure out which grids need generation and clearance
                List<GridPosition> generateGridPositions;
                List<GridPosition> contentGridPositions;
                List<GridPosition> clearGridPositions;
                DetermineGenAndClearTilesForPass(
                    out generateGridPositions, out contentGridPositions, out clearGridPositions);
                
                // clear distant pieces
                foreach (var gridPosition in clearGridPositions)
                {
                    // Cells in the despawn ring are torn down before any new tiles are built.
                    DestroyTile(gridPosition);
                }

                // generate new map
                if (generateGridPositions.Count > 0 || contentGridPositions.Count > 0)
                {
                    // Only the dominant horizontal axis of the airship's movement counts; when
                    // both components are equal neither branch runs and nothing is generated.
                    // Example: DirectionMoving (0.3, 0, -0.8) gives directionMoving (0, 0, -1),
                    // and generation happens only if the cell's z index went down.
                    bool isPrimaryDirectionGen = false;
                    Vector3Int directionMoving = Vector3Int.zero;
                    if (Mathf.Abs(airship.DirectionMoving.z) > Mathf.Abs(airship.DirectionMoving.x))
                    {
                        if (airship.DirectionMoving.z > 0f)
                            directionMoving.z = 1;
                        else 
                            directionMoving.z = -1;
                        
                        isPrimaryDirectionGen =
                            (airship.DirectionMoving.z > 0f && airshipGrid.z > previousAirshipGrid.z) ||
                            (airship.DirectionMoving.z < 0f && airshipGrid.z < previousAirshipGrid.z);
                    }
                    else if (Mathf.Abs(airship.DirectionMoving.x) > Mathf.Abs(airship.DirectionMoving.z))
                    {
                        if (airship.DirectionMoving.x > 0f)
                            directionMoving.x = 1;
                        else
                            directionMoving.x = -1;
                        
                        isPrimaryDirectionGen =
                            (airship.DirectionMoving.x > 0f && airshipGrid.x > previousAirshipGrid.x) ||
                            (airship.DirectionMoving.x < 0f && airshipGrid.x < previousAirshipGrid.x);
                    }
                    // Crossings along the side axis or against travel build nothing now. Their
                    // empty cells keep no tile and are collected again on the next forward
                    // crossing, since DetermineGenAndClearTilesForPass picks up every plain mask
                    // cell without a tile.
                    if (isPrimaryDirectionGen)
                        GenerateTiles(generateGridPositions, contentGridPositions, isPrimaryDirectionGen,
                            directionMoving);
                }
            }
            else
            {
                // No cell change: run collider switching around the local player instead.
                var player = PlayerManager.currentPlayer;
                if (player != null)
                {
                    var curPlayerGrid = GetGrid(player.transform.position);

                    // Only a player within 20 units above the terrain level counts as on the
                    // ground; higher up, no colliders change.
                    if (player.transform.position.y < elevationHeight + 20f)
                    {
                        // Ground
                        if (previousPlayerGrid.x != curPlayerGrid.x || previousPlayerGrid.z != curPlayerGrid.z)
                        {
                            // Activate first, then switch off the band 6 to 7 cells out, then
                            // remember the cell so this runs once per change.
                            ActivateAround(curPlayerGrid);
                            DeactivateAwayFrom(curPlayerGrid);

                            previousPlayerGrid = curPlayerGrid;
                        }
                    }
                }
            }
        }

        private IEnumerator InitialWorldCreation(bool restore)
        {
            // Keeps FixedUpdate from streaming while this coroutine spans several fixed steps.
            doingInitialGeneration = true;
            
            // preload prefabs
            var numPreload = Mathf.CeilToInt(2f * tileGenerationMask.Length / zoneDefinition.terrainTiles.Length);
            foreach (GameObject tilePrefab in zoneDefinition.terrainTiles)
            {
                SimplePool.Preload(tilePrefab, numPreload);
            }
            // Each preload group and each generation phase yields a fixed step, spreading the work
            // over frames.
            yield return new WaitForFixedUpdate();

            // Vistas: the highest spawn chance times twice the terrain radius, rounded up, per
            // prefab.
            numPreload = Mathf.CeilToInt(
                zoneDefinition.vistas.maxSpawnChance * 2f * terrainSpawnRadiusTiles);
            foreach (GameObject vistaPrefab in zoneDefinition.vistas.vistaPrefabs)
            {
                SimplePool.Preload(vistaPrefab, numPreload);
            }
            yield return new WaitForFixedUpdate();
            
            // Clouds and harvestables: 1.5 times the highest per-tile average over the content
            // mask, split across their prefabs.
            numPreload = Mathf.CeilToInt(zoneDefinition.clouds.maxAveragePerTile * 1.5f * contentGenerationMask.Length /
                                         zoneDefinition.clouds.cloudPrefabs.Length);
            foreach (GameObject cloudPrefab in zoneDefinition.clouds.cloudPrefabs)
            {
                SimplePool.Preload(cloudPrefab, numPreload);
            }
            yield return new WaitForFixedUpdate();
            
            foreach (var terrainHarvestable in zoneDefinition.harvestables)
            {
                numPreload = Mathf.CeilToInt(1.5f * terrainHarvestable.maxAveragePerTile * contentGenerationMask.Length /
                                             terrainHarvestable.harvestablePrefabs.Length);
                foreach (GameObject harvestablePrefab in terrainHarvestable.harvestablePrefabs)
                {
                    SimplePool.Preload(harvestablePrefab, numPreload);
                }
            }
            yield return new WaitForFixedUpdate();
            
            foreach (var terrainDecoration in zoneDefinition.decorations)
            {
                if (combineDecorationMeshes && terrainDecoration.combineMeshes)
                {
                    // Baked decorations only need about 1.5 times the per-tile average in total,
                    // since their copies go back to the pool right after baking. Unbaked ones are
                    // sized like harvestables.
                    numPreload = Mathf.CeilToInt(1.5f * terrainDecoration.maxAveragePerTile);
                }
                else
                {
                    numPreload = Mathf.CeilToInt(1.5f * terrainDecoration.maxAveragePerTile * 
                                                 contentGenerationMask.Length / terrainDecoration.decorationPrefabs.Length);
                }
                foreach (GameObject decorationPrefab in terrainDecoration.decorationPrefabs)
                {
                    SimplePool.Preload(decorationPrefab, numPreload);
                }
            }
            yield return new WaitForFixedUpdate();

            // restore
            if (restore)
            {
                // Restore: one set of instructions is shared, and its terrainElevation is changed
                // for each location and each band, then put back.
                var instructions = TerraformerDirector.instance.GetGenerationInstructions(true);
                var normalElevation = instructions.terrainElevation;
                
                // The saved direction is a Vector3 and is rounded back to whole grid steps.
                Vector3Int restoreCliffDirection = Vector3Int.RoundToInt(DsGameSettings.gameSaver.TerraformerData.cliffDirection);
                foreach (var locationData in DsGameSettings.gameSaver.TerraformerData.locations)
                {
                    // Same test as the cliff lowering in GenerateTiles: a location behind the
                    // saved cliff line is built at the normal elevation minus the saved modifier.
                    // Example: direction +x, line at 260, location at x 255, so it is lowered.
                    if (DsGameSettings.gameSaver.TerraformerData.hasCliff)
                    {
                        if ((restoreCliffDirection.x > 0 && locationData.xGrid < DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate) ||
                            (restoreCliffDirection.x < 0 && locationData.xGrid > DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate) ||
                            (restoreCliffDirection.z > 0 && locationData.zGrid < DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate) ||
                            (restoreCliffDirection.z < 0 && locationData.zGrid > DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate))
                        {
                            instructions.terrainElevation = normalElevation - DsGameSettings.gameSaver.TerraformerData.cliffTerrainElevationModifier;
                        }
                    }
                    
                    // The spawn cell's elevation is set before ConfigureLocation, which copies it
                    // to the other footprint cells.
                    var locationGp = terrainGrid[locationData.xGrid, locationData.zGrid];
                    locationGp.terrainElevation = instructions.terrainElevation;

                    var location = locationData.isFixedLocation
                        ? zoneDefinition.fixedLocations[locationData.locationIndex]
                        : zoneDefinition.randomLocations[locationData.locationIndex];
                    // The saved cadence index selects the trap percentage and exit message from
                    // the zone's cadence list.
                    instructions.locationCadenceIndex = locationData.locationCadenceIndex;
                    instructions.locationTrapsPercentToKeep = 
                        zoneDefinition.locationCadence[instructions.locationCadenceIndex].trapsPercentToKeep;
                    instructions.locationExitMessage =
                        zoneDefinition.locationCadence[instructions.locationCadenceIndex].locationExitMessage;
                    ConfigureLocation(locationGp, locationData.locationAngle,
                        locationData.isFixedLocation, locationData.locationIndex, instructions);
                    
                    // When the save asks for a loot reset, the director rolls fresh loot and the
                    // location is built without save data; otherwise the saved LocationLoader data
                    // is passed through.
                    if (DsGameSettings.gameSaver.resetCurrentLocationsLoot)
                    {
                        instructions.locationLoot = new List<TerraformerDirector.Loot>();
                        TerraformerDirector.instance.SetLocationLoot(instructions,
                            zoneDefinition.locationCadence[instructions.locationCadenceIndex]);
                        GenerateLocation(locationGp, locationData.locationAngle, instructions, true);
                    }
                    else
                    {
                        GenerateLocation(locationGp, locationData.locationAngle, instructions, true, locationData);
                    }

                    // Put back so the next location starts from the normal elevation.
                    instructions.terrainElevation = normalElevation;
                }
                
                // Locations are placed first, so their cells are already left out of the terrain
                // list computed here.
                List<GridPosition> restoreTerrainPositions, restoreContentPositions, restoreDespawnPositions;
                DetermineGenAndClearTilesForPass(out restoreTerrainPositions, out restoreContentPositions,
                    out restoreDespawnPositions);
                // With a saved cliff, tiles are built in three bands along the saved direction:
                // behind the line at the lowered elevation, on the line as cliff pieces, and past
                // the line at the normal elevation.
                if (DsGameSettings.gameSaver.TerraformerData.hasCliff)
                {
                    var preTerrainGrids = GetGridPositionsBeforeLine(restoreTerrainPositions.ToList(),
                        restoreCliffDirection, DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate);
                    var preContentGrids = GetGridPositionsBeforeLine(restoreContentPositions.ToList(),
                        restoreCliffDirection, DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate);
                    instructions.terrainElevation = normalElevation - DsGameSettings.gameSaver.TerraformerData.cliffTerrainElevationModifier;
                    GenerateTiles(preTerrainGrids, preContentGrids, true, restoreCliffDirection, true, instructions);
                    
                    var cliffTerrainGrids = GetGridPositionsOnLine(restoreTerrainPositions.ToList(),
                        restoreCliffDirection, DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate);
                    var cliffContentGrids = GetGridPositionsOnLine(restoreContentPositions.ToList(),
                        restoreCliffDirection, DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate);
                    // The on-line band marks a cliff with spawnCliffAtStartOfNewArea off, so
                    // GenerateTiles takes the leading edge of these tiles as the cliff coordinate.
                    // All of them lie on the saved line, so it equals the saved coordinate, and
                    // hasCliff, cliffDirection and the modifier are set again.
                    instructions.terrainElevation = normalElevation;
                    instructions.isCliff = true;
                    instructions.spawnCliffAtStartOfNewArea = false;
                    instructions.cliffTerrainElevationModifier = DsGameSettings.gameSaver.TerraformerData.cliffTerrainElevationModifier;
                    GenerateTiles(cliffTerrainGrids, cliffContentGrids, true, restoreCliffDirection, true, instructions);

                    // check if we are overlapping endzone boundary
                    if (DsGameSettings.gameSaver.TerraformerData.hasEndZone)
                    {
                        // Only the band past the cliff is stamped with endOfZoneMode.
                        instructions.endOfZoneMode = true;
                    }
                    
                    var postTerrainGrids = GetGridPositionsAfterLine(restoreTerrainPositions.ToList(),
                        restoreCliffDirection, DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate);
                    var postContentGrids = GetGridPositionsAfterLine(restoreContentPositions.ToList(),
                        restoreCliffDirection, DsGameSettings.gameSaver.TerraformerData.cliffGridCoordinate);
                    // isCliff and the modifier are cleared so GenerateTiles keeps the cliff state
                    // from the previous call rather than recomputing it; tiles past the line are
                    // not lowered.
                    instructions.terrainElevation = normalElevation;
                    instructions.isCliff = false;
                    instructions.cliffTerrainElevationModifier = 0;
                    GenerateTiles(postTerrainGrids, postContentGrids, true, restoreCliffDirection, true, instructions);
                }
                else
                {
                    // Without a cliff, everything is built in one synchronous call.
                    GenerateTiles(restoreTerrainPositions.ToList(), restoreContentPositions.ToList(), true,
                        Vector3Int.zero, true, instructions);
                }
            }
            else
            {
                // generate the map
                var pregenDirection = new Vector3Int(0, 0, 1);
                // A fresh world is built in four synchronous phases with +z as the travel
                // direction: rows at or behind the airship, rows 1 and 2 ahead, row 3, then row 4
                // onward, which together cover the whole mask. No instructions are passed, so each
                // call asks the director for its own.
                GenerateTiles(GetPreStartGridPositions(), GetPreStartContentsPositions(), true, pregenDirection, true);
                yield return new WaitForFixedUpdate();
                
                GenerateTiles(GetPostStartGridPositions(1, 2), 
                    GetPostStartContentsPositions(1, 2), true, pregenDirection, true);
                yield return new WaitForFixedUpdate();
                
                GenerateTiles(GetPostStartGridPositions(3), 
                    GetPostStartContentsPositions(3), true, pregenDirection, true);
                yield return new WaitForFixedUpdate();
                
                GenerateTiles(GetPostStartGridPositionsOnwards(4),
                    GetPostStartContentsPositionsOnwards(4), true, pregenDirection, true);
                yield return new WaitForFixedUpdate();
            }
            
            // The airship cell now has its elevation, so the airship height can be set from it.
            airship.Server_SetElevation(airshipGrid.terrainElevation * zoneDefinition.tileElevationPerLevelUnits);
            
            // Turns on colliders in the 11 by 11 block around the airship before control is handed
            // over.
            ActivateAround(airshipGrid);
            
            FindObjectOfType<LoadingScreen>().ItemFinishedLoading();
            // Player control is enabled only after the first terrain exists; a current player must
            // be set at this point.
            PlayerManager.currentPlayer.GetComponent<PlayerController>().enabled = true;
            PlayerManager.currentPlayer.GetComponent<MovementController>().enabled = true;

            doingInitialGeneration = false;
        }
        
        /// <summary>
        /// Turns on colliders for plain land tiles in the 11 by 11 block centred on the cell (5
        /// cells each way) and marks them activated so later calls skip them. Locations, location
        /// footprints, cliffs and cells without a tile are left as they are.
        /// </summary>
        private void ActivateAround(GridPosition gridPosition)
        {
            for (int x = gridPosition.x - 5; x <= gridPosition.x + 5; x++)
            {
                for (int z = gridPosition.z - 5; z <= gridPosition.z + 5; z++)
                {
                    var tile = terrainGrid[x, z];
                    if (!tile.isActivated && !tile.isMultiTileLocation && !tile.tileConfig.isLocation &&
                        !tile.tileConfig.isCliff && tile.tileConfig.tile != null)
                    {
                        foreach (var col in tile.tileConfig.tile.GetComponentsInChildren<Collider>(false))
                        {
                            col.enabled = true;
                        }

                        tile.isActivated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Switches off tiles in the 2-cell band between the 11 by 11 and 15 by 15 blocks around
        /// the cell; tiles farther out are not visited. Example: a player at (260, 260) visits x
        /// and z 253..267 but skips 255..265.
        /// </summary>
        private void DeactivateAwayFrom(GridPosition gridPosition)
        {
            for (int x = gridPosition.x - 7; x <= gridPosition.x + 7; x++)
            {
                for (int z = gridPosition.z - 7; z <= gridPosition.z + 7; z++)
                {
                    if (x >= gridPosition.x - 5 && x <= gridPosition.x + 5 && z >= gridPosition.z - 5 && z <= gridPosition.z + 5)
                        continue;
                    
                    var tile = terrainGrid[x, z];
                    if (tile.isActivated && !tile.isMultiTileLocation && !tile.tileConfig.isLocation &&
                        !tile.tileConfig.isCliff)
                    {
                        // collider
                        foreach (var col in tile.tileConfig.tile.GetComponentsInChildren<Collider>(false))
                        {
                            // The collider on the tile's root object stays on; only child
                            // colliders are disabled.
                            if (col.gameObject == tile.tileConfig.tile)
                                continue;
                            
                            col.enabled = false;
                        }
                        
                        // harvestables
                        var harvestables = tile.tileConfig.tile.GetComponentsInChildren<Harvestable>(false);
                        for (int i = 0; i < harvestables.Length; i++)
                        {
                            harvestables[i].Deactivate();
                        }

                        tile.isActivated = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one batch of terrain cells and content cells. It sets elevation and any cliff
        /// line for the terrain cells, places a location if the instructions carry one, gives plain
        /// cells fresh TileConfigs, then builds land, vista and content synchronously when
        /// startGeneration is set, or hands the batch to AsyncTerraform.
        /// </summary>
        private void GenerateTiles(List<GridPosition> terrainPositions, List<GridPosition> contentPositions,
            bool isPrimaryDirectionGen, Vector3Int directionMoving,
            bool startGeneration = false, TerraformerDirector.GenerationInstructions instructions = null)
        {
            // Streaming passes leave instructions null and get them from the director; restore
            // passes supply their own.
            if (instructions == null)
                instructions = TerraformerDirector.instance.GetGenerationInstructions(isPrimaryDirectionGen);

            // Updates the shared terrain level that spawn raycasts and ground checks use.
            elevationHeight = instructions.terrainElevation * zoneDefinition.tileElevationPerLevelUnits;

            if (instructions.isCliff)
            {
                hasCliff = true;
                cliffDirection = directionMoving;
                cliffTerrainElevationModifier = instructions.cliffTerrainElevationModifier;
                
                // With spawnCliffAtStartOfNewArea the cliff goes at the lowest z in the batch
                // whatever the direction; otherwise at the leading edge along travel, e.g. moving
                // -x over x 270..280 puts it at x 270.
                if (instructions.spawnCliffAtStartOfNewArea)
                {
                    cliffGridCoordinate = terrainPositions.Min(gp => gp.z);
                }
                else if (directionMoving.x != 0)
                {
                    if (directionMoving.x > 0)
                        cliffGridCoordinate = terrainPositions.Max(gp => gp.x);
                    else
                        cliffGridCoordinate = terrainPositions.Min(gp => gp.x);
                }
                else if (directionMoving.z > 0)
                {
                    cliffGridCoordinate = terrainPositions.Max(gp => gp.z);
                }
                else
                {
                    cliffGridCoordinate = terrainPositions.Min(gp => gp.z);
                }
            }

            // Every terrain cell in the batch gets the instruction elevation, lowered by the
            // modifier when it lies behind the current cliff line. hasCliff stays set across
            // calls, so later batches keep lowering cells behind the same line. Example: elevation
            // 5, modifier 2, +z cliff at z 270: a cell at z 268 gets 3, cells at 270 and beyond
            // get 5.
            foreach (var gridPosition in terrainPositions)
            {
                var terrainElevation = instructions.terrainElevation;
                if (hasCliff)
                {
                    if ((cliffDirection.x > 0 && gridPosition.x < cliffGridCoordinate) || 
                        (cliffDirection.x < 0 && gridPosition.x > cliffGridCoordinate) ||
                        (cliffDirection.z > 0 && gridPosition.z < cliffGridCoordinate) || 
                        (cliffDirection.z < 0 && gridPosition.z > cliffGridCoordinate))
                    {   
                        terrainElevation -= cliffTerrainElevationModifier;
                    }
                }
                gridPosition.terrainElevation = terrainElevation;
            }

            if (instructions.locationIndex >= 0)
            {
                var location = instructions.isFixedLocation
                    ? zoneDefinition.fixedLocations[instructions.locationIndex]
                    : zoneDefinition.randomLocations[instructions.locationIndex];
                int angle = 0;
                GridPosition locationGridPosition;
                // A start location is placed at a fixed offset from the airship cell.
                if (instructions.startLocation)
                {
                    locationGridPosition =
                        terrainGrid[airshipGrid.x + instructions.locationGridOffset.x,
                            airshipGrid.z + instructions.locationGridOffset.z];
                }
                else
                {
                    float routeRadius;
                    // Otherwise placement is measured from the route target six degrees ahead of
                    // the airship's bearing.
                    var target = GetWaveRouteTarget(6f, out routeRadius);

                    // For locations wider than 2, shift by half the width minus one, floored,
                    // across travel: width 5 gives 2, width 4 gives 1, widths 1 and 2 give 0.
                    int xOffset = 0;
                    if (directionMoving.z != 0 && location.size.x > 2)
                    {
                        xOffset = Mathf.FloorToInt((location.size.x - 1) / 2f);
                    }
                    int zOffset = 0;
                    if (directionMoving.x != 0 && location.size.x > 2)
                    {
                        zOffset = Mathf.FloorToInt((location.size.x - 1) / 2f);
                    }

                    // Locations not tied to the goal line, and every location in infinite mode, go
                    // to a random side: half the width minus one, floored, plus 2, negated half
                    // the time with one extra for even widths. Example: width 4 gives 3 or -4;
                    // width 5 gives 4 or -4.
                    int goalLineOffset = location.fixedOffsetRelativeToGoal;
                    if (!location.spawnOnGoalLine || TerraformerDirector.instance.infiniteMode)
                    {
                        goalLineOffset = Mathf.FloorToInt((location.size.x - 1) / 2f) + 2;
                        if (Random.Range(0, 2) == 0)
                        {
                            if (location.size.x % 2 == 0)
                            {
                                goalLineOffset++;
                            }
                            goalLineOffset *= -1;
                        }
                    }

                    var goalGridPosition = GetGrid(target);

                    // The angle follows the travel direction; a zero direction leaves it at 0.
                    if (directionMoving.z > 0)
                    {
                        angle = 0;
                    }
                    else if (directionMoving.x > 0)
                    {
                        angle = 90;
                    }
                    else if (directionMoving.z < 0)
                    {
                        angle = 180;
                    }
                    else if (directionMoving.x < 0)
                    {
                        angle = 270;
                    }
                    // Sideways offsets are applied along the axis across travel. For +Z travel, x
                    // moves by -xOffset + goalLineOffset; for travel along x, z moves instead.
                    int x = goalGridPosition.x - directionMoving.z * xOffset + directionMoving.z * goalLineOffset;
                    // Worked: moving -z from goal x 300 with xOffset 2 and goalLineOffset 3 gives
                    // x = 300 + 2 - 3 = 299; moving +x from goal z 300 with the same offsets gives
                    // z = 305.
                    int z = goalGridPosition.z + directionMoving.x * zOffset + directionMoving.x * goalLineOffset;
                    locationGridPosition = terrainGrid[x, z];
                }
                
                // location tile
                ConfigureLocation(locationGridPosition, angle, instructions.isFixedLocation, 
                    instructions.locationIndex, instructions);
                // ConfigureLocation runs first because GenerateLocation reads the location it
                // stored on the spawn cell.
                GenerateLocation(locationGridPosition, angle, instructions, startGeneration);
            }
            
            // Runs after location setup so location cells keep their config. Every other cell gets
            // a new TileConfig, which also drops flags such as hasContent and dontSpawnContent
            // left by an earlier tile there.
            foreach (var gp in terrainPositions)
            {
                if (!gp.tileConfig.isLocation && !gp.isMultiTileLocation)
                {
                    // fresh tile config for land tiles.
                    gp.tileConfig = new TileConfig();
                    gp.tileConfig.instructions = instructions;
                }

                if (instructions.endOfZoneMode)
                {
                    gp.tileConfig.endOfZoneMode = true;
                }
                
                // Cells on the cliff line are flagged so GenerateLandPieces builds cliff pieces
                // there and content skips them.
                if (hasCliff)
                {
                    if ((cliffDirection.x != 0 && gp.x == cliffGridCoordinate) ||
                        (cliffDirection.z != 0 && gp.z == cliffGridCoordinate))
                    {
                        gp.tileConfig.isCliff = true;
                    }
                }
            }

            if (startGeneration)
            {
                // Synchronous path: land, an optional vista, blocker checks and content are all
                // done before this call returns.
                GenerateLandPieces(terrainPositions, instructions);

                if (Random.Range(0f, 1f) < instructions.vistaSpawnChance)
                {
                    GenerateVista(instructions, true);
                }
                
                // Only flags blocked cells here; no list is filled.
                CheckContentsForSpawnBlocker(contentPositions);

                foreach (var gp in contentPositions)
                {
                    // Location, footprint and cliff cells get no content; GenerateContent also
                    // returns early on blocked cells.
                    if (!gp.tileConfig.isLocation && !gp.isMultiTileLocation && !gp.tileConfig.isCliff)
                    {
                        GenerateContent(gp, instructions);

                        if (combineDecorationMeshes)
                        {
                            // Bakes the tile's "batchable" children, then every child of that
                            // container is returned to the pool.
                            var meshBake = gp.tileConfig.tile.GetOrAddComponent<MeshBakery>();
                            meshBake.Init(null, false, "batchable");

                            var combinedParent = gp.tileConfig.tile.transform.Find("batchable");
                            if (combinedParent != null)
                            {
                                for (int i = 0; i < combinedParent.childCount; i++)
                                {
                                    var go = combinedParent.GetChild(i).gameObject;
                                    SimplePool.Despawn(go);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Streaming path: the rest is built over several fixed steps by AsyncTerraform.
                StartCoroutine(AsyncTerraform(terrainPositions, contentPositions, instructions));
            }
        }

        /// <summary>
        /// Claims the cells a location occupies, rotated by angle, and clears whatever stood there.
        /// It then tapers terrain scale around the footprint, reseats content on the rescaled
        /// neighbours, and finally turns the spawn cell into the location record.
        /// </summary>
        private void ConfigureLocation(GridPosition locationSpawnGridPosition, int angle, bool isFixedLocation, 
                                      int locationIndex, TerraformerDirector.GenerationInstructions instructions)
        {
            var location = isFixedLocation
                ? zoneDefinition.fixedLocations[locationIndex]
                : zoneDefinition.randomLocations[locationIndex];
            
            // destroy grid tiles locations will take up
            GridPosition gp;
            int x, z;
            // Holds every footprint cell except the spawn cell, so a 3 by 2 location has 5 entries
            // and a 1 by 1 location has none.
            var locationGridPositions = new GridPosition[(location.size.x * location.size.z) - 1];
            if (location.size.x > 1 || location.size.z > 1)
            {
                int extraCellIndex = 0;
                for (int i = 0; i < location.size.x; i++)
                {
                    for (int j = 0; j < location.size.z; j++)
                    {
                        // Footprint rotation: i runs along size.x and j along size.z. At 90
                        // degrees i goes toward -z and j toward +x; e.g. a 3 by 2 location spawned
                        // at (100, 100) covers x 100..101 and z 98..100.
                        if (angle == 90)
                        {
                            x = locationSpawnGridPosition.x + j;
                            z = locationSpawnGridPosition.z - i;
                        }
                        else if (angle == 180)
                        {
                            x = locationSpawnGridPosition.x - i;
                            z = locationSpawnGridPosition.z - j;
                        }
                        else if (angle == 270)
                        {
                            x = locationSpawnGridPosition.x - j;
                            z = locationSpawnGridPosition.z + i;
                        }
                        else
                        {
                            x = locationSpawnGridPosition.x + i;
                            z = locationSpawnGridPosition.z + j;
                        }

                        gp = terrainGrid[x, z];
                        // Overwriting mode empties the cell without the location keep-alive
                        // checks; the cell then joins this footprint at the spawn cell's
                        // elevation.
                        DestroyTile(gp, true);
                        
                        gp.isMultiTileLocation = true;
                        gp.multiTileLocationSpawnGridPosition = locationSpawnGridPosition;
                        gp.terrainElevation = locationSpawnGridPosition.terrainElevation;

                        // The spawn cell is visited at i = 0, j = 0 but kept out of the extras
                        // list.
                        if (gp != locationSpawnGridPosition)
                        {
                            locationGridPositions[extraCellIndex++] = gp;
                        }
                    }
                }
            }

            // account for slope / terrain variance on tiles physically adjacent to location tile piece(s)
            List<GridPosition> toAdjust = new List<GridPosition>();
            // Border cells up to 4 away on each axis, with corners trimmed where the distances
            // past the footprint on both axes add up to 6 or more: (-3, -3) is skipped, (-3, -2)
            // is kept. Cells beside the footprint on one axis always pass, since the other axis
            // then adds zero or less.
            for (int i = -4; i < location.size.x + 4; i++)
            {
                for (int j = -4; j < location.size.z + 4; j++)
                {
                    var iAmt = (i < 0) ? Mathf.Abs(i) : i - location.size.x + 1;
                    var jAmt = (j < 0) ? Mathf.Abs(j) : j - location.size.z + 1;
                    if (iAmt + jAmt >= 6)
                        continue;
                    
                    // Footprint cells themselves are skipped.
                    if (i >= 0 && i < location.size.x && j >= 0 && j < location.size.z)
                        continue;

                    if (angle == 90)
                    {
                        x = locationSpawnGridPosition.x + j;
                        z = locationSpawnGridPosition.z - i;
                    }
                    else if (angle == 180)
                    {
                        x = locationSpawnGridPosition.x - i;
                        z = locationSpawnGridPosition.z - j;
                    }
                    else if (angle == 270)
                    {
                        x = locationSpawnGridPosition.x - j;
                        z = locationSpawnGridPosition.z + i;
                    }
                    else
                    {
                        x = locationSpawnGridPosition.x + i;
                        z = locationSpawnGridPosition.z + j;
                    }
                    gp = terrainGrid[x, z];
                    gp.terrainScaleGoal = location.terrainScale;
                    // The pull toward the location's terrain scale falls off by square ring: 0.8
                    // for cells touching the footprint, then 0.6, 0.4 and 0.2 out to four cells.
                    if (i >= -1 && i <= location.size.x && j >= -1 && j <= location.size.z)
                    {
                        gp.terrainScaleGoalLerp = 0.8f;
                    }
                    else if (i >= -2 && i <= location.size.x + 1 && j >= -2 && j <= location.size.z + 1)
                    {
                        gp.terrainScaleGoalLerp = 0.6f;
                    }
                    else if (i >= -3 && i <= location.size.x + 2 && j >= -3 && j <= location.size.z + 2)
                    {
                        gp.terrainScaleGoalLerp = 0.4f;
                    }
                    else if (i >= -4 && i <= location.size.x + 3 && j >= -4 && j <= location.size.z + 3)
                    {
                        gp.terrainScaleGoalLerp = 0.2f;
                    }
                    
                    // Tiles already built are rescaled now; cells without a tile pick up the goal
                    // later in GenerateLandPiece.
                    if (gp.tileConfig != null && gp.tileConfig.tile != null)
                    {
                        var scale = Mathf.Lerp(
                            Random.Range(instructions.terrainMinScaleY, instructions.terrainMaxScaleY),
                            gp.terrainScaleGoal, gp.terrainScaleGoalLerp);
                        var tileModel = gp.tileConfig.tile.transform.Find("Model");
                        tileModel.localScale = new Vector3(tileModel.localScale.x, scale,
                            tileModel.localScale.z);

                        
                        toAdjust.Add(gp);
                    }
                }
            }

            // raise clipping content up due to terrain scaling
            foreach (var gridPosition in toAdjust)
            {
                Transform tileModel = gridPosition.tileConfig.tile.transform.Find("Model");
                for (int i = 0; i < gridPosition.tileConfig.tile.transform.childCount; i++)
                {
                    var child = gridPosition.tileConfig.tile.transform.GetChild(i);
                    if (child.gameObject.activeInHierarchy && child != tileModel && !child.name.Contains("Cloud"))
                    {
                        child.position = GetSpawnY(child.position, instructions.terrainElevation * zoneDefinition.tileElevationPerLevelUnits + 8f, 0.05f);
                    }
                }
            }

            // location tile
            DestroyTile(locationSpawnGridPosition, true);
            
            locationSpawnGridPosition.isMultiTileLocation = false;
            locationSpawnGridPosition.tileConfig = new TileConfig();
            locationSpawnGridPosition.tileConfig.instructions = instructions;
            locationSpawnGridPosition.tileConfig.isLocation = true;
            locationSpawnGridPosition.tileConfig.location = location;
            locationSpawnGridPosition.tileConfig.locationMultiTiles = locationGridPositions;
            locationSpawnGridPosition.tileConfig.isFixedLocation = isFixedLocation;
            locationSpawnGridPosition.tileConfig.locationIndex = locationIndex;
            locationSpawnGridPosition.tileConfig.locationCadenceIndex = instructions.locationCadenceIndex;
            locationSpawnGridPosition.tileConfig.locationAngle = angle;
        }
        
        private IEnumerator AsyncTerraform(List<GridPosition> terrainPositions, List<GridPosition> contentPositions,
                                           TerraformerDirector.GenerationInstructions instructions)
        {
            // Waits while another run is building. Coroutines resume one at a time, so only the
            // first waiter to resume sets the flag and the others keep waiting.
            while (generating)
            {
                yield return new WaitForFixedUpdate();
            }

            generating = true;
            
            // Land tiles and clouds for the whole batch are placed in one step, then blocker
            // checks run on the new tiles.
            GenerateLandPieces(terrainPositions, instructions);
            CheckContentsForSpawnBlocker(contentPositions);
            yield return new WaitForFixedUpdate();
            // Vistas farther than 1.5 times the terrain radius in units from the airship go back
            // to the pool, e.g. radius 18 and width 15 give 405 units. i is stepped back after
            // each removal so the next item is not skipped.
            for (int i = 0; i < spawnedVistas.Count; i++)
            {
                var vista = spawnedVistas[i];
                if (Vector3.Distance(vista.position, airship.transform.position)
                    > 1.5f * terrainSpawnRadiusTiles * zoneDefinition.tileWidthUnits)
                {
                    SimplePool.Despawn(vista.gameObject);
                    spawnedVistas.Remove(vista);
                    i--;
                }
            }
            if (Random.Range(0f, 1f) < instructions.vistaSpawnChance)
            {
                GenerateVista(instructions, false);
            }
            
            // Content is built one tile per fixed step, so a large batch finishes over many
            // frames.
            foreach (var gp in contentPositions)
            {
                if (!gp.tileConfig.isLocation && !gp.isMultiTileLocation && !gp.tileConfig.isCliff && !gp.tileConfig.dontSpawnContent)
                {
                    GenerateContent(gp, instructions);

                    if (combineDecorationMeshes)
                    {
                        var meshBake = gp.tileConfig.tile.GetOrAddComponent<MeshBakery>();
                        // The baking coroutine is stepped by hand, passing its yields on, so
                        // baking is also spread over frames.
                        var combiner = meshBake.InitCoroutine(null, false, "batchable");
                        while (combiner.MoveNext())
                        {
                            yield return combiner.Current;
                        }

                        Transform combinedParent = gp.tileConfig.tile.transform.Find("batchable");
                        if (combinedParent != null)
                        {
                            for (int i = 0; i < combinedParent.childCount; i++)
                            {
                                var go = combinedParent.GetChild(i).gameObject;
                                SimplePool.Despawn(go);
                            }
                        }
                        yield return new WaitForFixedUpdate();
                    }
                    else
                    {
                        yield return new WaitForFixedUpdate();
                    }
                }
            }

            // Flight path harvestables are placed after the batch's content.
            foreach (var flightPathHarvestable in instructions.flightPathHarvestables)
            {
                GenerateFlightPathHarvestable(flightPathHarvestable);
            }

            // Frees assets no longer referenced once baking is done.
            if (combineDecorationMeshes)
            {
                Resources.UnloadUnusedAssets();
            }

            // check if cliff is onloaded
            if (hasCliff)
            {
                bool hasCliffSpawned = false;
                foreach (var gridPos in tileGenerationMask)
                {
                    if (terrainGrid[airshipGrid.x + gridPos.x, airshipGrid.z + gridPos.z].tileConfig.isCliff)
                    {
                        hasCliffSpawned = true;
                        break;
                    }
                }
                if (!hasCliffSpawned)
                {
                    hasCliff = false;
                }
            }
            // Released last, letting the next waiting run begin.
            generating = false;
        }
        /// <summary>
        /// Builds a land or cliff tile for each plain cell and adds clouds to every cell, location
        /// cells included.
        /// </summary>
        private void GenerateLandPieces(IEnumerable<GridPosition> gridPositions, TerraformerDirector.GenerationInstructions instructions)
        {
            foreach (var gridPosition in gridPositions)
            {
                if (!gridPosition.tileConfig.isLocation && !gridPosition.isMultiTileLocation)
                {
                    if (gridPosition.tileConfig.isCliff)
                    {
                        GenerateCliffPiece(gridPosition, instructions);
                    }
                    else
                    {
                        GenerateLandPiece(gridPosition, instructions);
                    }
                }
                GenerateClouds(gridPosition, instructions);
            }
        }

        /// <summary>
        /// Takes a random terrain prefab from the pool, places it at the cell centre and elevation
        /// with a random yaw, then sets the Model's height scale and the terrain material.
        /// </summary>
        private GameObject GenerateLandPiece(GridPosition gridPosition, TerraformerDirector.GenerationInstructions instructions)
        {
            var worldPosition = GetWorldPosition(gridPosition.x, gridPosition.z, gridPosition.terrainElevation);
            var worldRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            var prefab = zoneDefinition.terrainTiles[Random.Range(0, zoneDefinition.terrainTiles.Length)];

            bool newSpawn;
            var terrainTile = SimplePool.Spawn(prefab, worldPosition, worldRotation, out newSpawn);
            // Colliders on a reused pooled tile are switched back on whatever state they were left
            // in.
            foreach (var col in terrainTile.GetComponentsInChildren<Collider>(false))
            {
                col.enabled = true;
            }
            terrainTile.transform.SetParent(terrainContainer);
            gridPosition.tileConfig.tile = terrainTile;
            gridPosition.tileConfig.hasTile = true;

            var terrainModel = terrainTile.transform.Find("Model");
            // A zero scale goal means no location nearby: the height comes from Perlin noise
            // sampled 0.25 per cell, so neighbours vary smoothly. Otherwise a random height is
            // pulled toward the goal; e.g. random 1.2, goal 0.5, lerp 0.8 gives 0.64.
            if (gridPosition.terrainScaleGoal == 0f)
            {
                var perlin = Mathf.PerlinNoise(terrainPerlinOffset + gridPosition.x * 0.25f,
                    terrainPerlinOffset + gridPosition.z * 0.25f);
                terrainModel.localScale = new Vector3(terrainModel.localScale.x,
                    Mathf.Lerp(instructions.terrainMinScaleY, instructions.terrainMaxScaleY, perlin),
                    terrainModel.localScale.z);
            }
            else
            {
                var scale = Mathf.Lerp(Random.Range(instructions.terrainMinScaleY, instructions.terrainMaxScaleY),
                    gridPosition.terrainScaleGoal, gridPosition.terrainScaleGoalLerp);
                terrainModel.localScale = new Vector3(terrainModel.localScale.x,
                    scale, terrainModel.localScale.z);
            }
            terrainModel.GetComponentInChildren<Renderer>().material = instructions.terrainMaterial;

            return terrainTile;
        }

        /// <summary>
        /// Instantiates a random cliff prefab on the cliff line, turned according to travel
        /// direction and drop sign, with the cliff material.
        /// </summary>
        private GameObject GenerateCliffPiece(GridPosition gridPosition, TerraformerDirector.GenerationInstructions instructions)
        {
            // decrement the cliff tile by one elevation unit, so we maintain a drop 
            var terrainElevation = instructions.terrainElevation;
            // Elevation by modifier m: positive m gives e - m, negative m gives e - (m + 1). For e
            // 5, m 2 gives 3 and m -2 gives 6.
            if (cliffTerrainElevationModifier > 0)
            {
                terrainElevation -= cliffTerrainElevationModifier;
            }
            else if (cliffTerrainElevationModifier < 0)
            {
                terrainElevation -= cliffTerrainElevationModifier + 1;
            }
            var worldPosition = GetWorldPosition(gridPosition.x, gridPosition.z, terrainElevation);
            var cliffTerrainTile = zoneDefinition.cliffTiles[Random.Range(0, zoneDefinition.cliffTiles.Length)];
            var worldRotation = Quaternion.identity;
            // Yaw from travel direction and modifier sign: 180 for +z with m < 0 or -z with m > 0,
            // 90 for +x with m > 0 or -x with m < 0, -90 for +x with m < 0 or -x with m > 0, and
            // no turn otherwise, such as +z with m > 0.
            if (cliffDirection.z > 0 && cliffTerrainElevationModifier < 0 ||
                cliffDirection.z < 0 && cliffTerrainElevationModifier > 0)
            {
                worldRotation *= Quaternion.Euler(0f, 180f, 0f);
            }
            else if (cliffDirection.x > 0 && cliffTerrainElevationModifier > 0 ||
                     cliffDirection.x < 0 && cliffTerrainElevationModifier < 0)
            {
                worldRotation *= Quaternion.Euler(0f, 90f, 0f);
            }
            else if (cliffDirection.x > 0 && cliffTerrainElevationModifier < 0 ||
                     cliffDirection.x < 0 && cliffTerrainElevationModifier > 0)
            {
                worldRotation *= Quaternion.Euler(0f, -90f, 0f);
            }
            var terrainTile = Instantiate(cliffTerrainTile, worldPosition, worldRotation, terrainContainer);
            foreach (var col in terrainTile.GetComponentsInChildren<Collider>(false))
            {
                col.enabled = true;
            }

            terrainTile.transform.SetParent(terrainContainer);
            gridPosition.tileConfig.tile = terrainTile;
            gridPosition.tileConfig.hasTile = true;

            var terrainModel = terrainTile.transform.Find("Model");
            terrainModel.GetComponentInChildren<Renderer>().material = instructions.cliffTerrainMaterial;
            
            return terrainTile;
        }

        /// <summary>
        /// Creates and network-spawns a location loader at the cell, rotated by angle, asks it to
        /// load the named location with the cadence's alert settings and any save data, and records
        /// the loader as the cell's tile.
        /// </summary>
        private GameObject GenerateLocation(GridPosition gridPosition, int angle,
                                           TerraformerDirector.GenerationInstructions instructions,
                                           bool startGeneration, LocationLoader.SaveData saveData = null)
        {
            LastLocationIndex = instructions.locationIndex;
            
            // Placed at the instruction elevation, which the restore path adjusts for locations
            // behind a cliff.
            var worldPosition = GetWorldPosition(gridPosition.x, gridPosition.z, instructions.terrainElevation);
            var locationLoader = Instantiate(locationLoaderPrefab, worldPosition, Quaternion.identity, terrainContainer);
            locationLoader.transform.Rotate(0f, angle, 0f, Space.Self);
            
            NetworkServer.Spawn(locationLoader);

            var loader = locationLoader.GetComponent<LocationLoader>();
            ZoneDefinition.LocationAlertSettings locationAlertSettings =
                zoneDefinition.locationCadence[instructions.locationCadenceIndex].alertSettings;
                
            loader.Server_Load(gridPosition.tileConfig.location.name, instructions, locationAlertSettings, startGeneration, saveData);
            
            gridPosition.tileConfig.tile = locationLoader;
            gridPosition.tileConfig.hasTile = true;
            gridPosition.tileConfig.tileId = locationLoader.GetComponent<NetworkIdentity>().netId;
            
            return locationLoader;
        }

        /// <summary>
        /// Fills one tile with decorations, then harvestables. Each type is either placed on random
        /// free inner cells, or given a count driven by the tile's average noise and placed on
        /// cells accepted by local noise. Inner cells are one world unit apart, tileWidthUnits per
        /// side.
        /// </summary>
        private void GenerateContent(GridPosition gridPosition, TerraformerDirector.GenerationInstructions instructions)
        {
            if (gridPosition.tileConfig.dontSpawnContent)
                return;
            
            var contentParent = gridPosition.tileConfig.tile.transform;
            
            int numberToSpawn;
            float perlin, genNumber;
            float totalPerlin = 0;
            List<Vector2Int> innerGrids = new List<Vector2Int>();
            Vector2Int innerGrid = new Vector2Int();

            // Sorted by descending average so the densest types claim inner cells first.
            List<TerraformerDirector.Harvestable> harvestables =
                instructions.harvestables.OrderByDescending(h => h.averagePerTile).ToList();
            List<TerraformerDirector.Decoration> decorations =
                instructions.decorations.OrderByDescending(d => d.averagePerTile).ToList();

            // One noise sample per inner cell: a width of 15 gives 225 samples.
            float innerCellCount = Mathf.Pow(zoneDefinition.tileWidthUnits, 2);
            // Scaled so crossing a whole tile of inner cells advances the noise by perlinScale,
            // the same step as moving one cell; e.g. perlinScale 0.3 and width 15 give 0.02 per
            // inner cell.
            float innerPerlinScale = instructions.perlinScale / zoneDefinition.tileWidthUnits;
            // Set before anything is placed, so blocker checks will not queue this tile for
            // content again.
            gridPosition.tileConfig.hasContent = true;

            // Baked content needs a "batchable" container; one is created under the tile if it has
            // none.
            if (combineDecorationMeshes)
            {
                contentParent = gridPosition.tileConfig.tile.transform.Find("batchable");
                if (contentParent == null)
                {
                    contentParent = new GameObject("batchable").transform;
                    contentParent.SetParent(gridPosition.tileConfig.tile.transform);
                }
            }

            for (int x = 0; x < zoneDefinition.tileWidthUnits; x++)
            {
                for (int z = 0; z < zoneDefinition.tileWidthUnits; z++)
                {
                    // Only the x coordinate carries the content offset.
                    totalPerlin += Mathf.PerlinNoise(
                        contentsPerlinOffset + gridPosition.x * instructions.perlinScale + x * innerPerlinScale,
                        gridPosition.z * instructions.perlinScale + z * innerPerlinScale);
                }
            }
            
            float adjustedAverageSpawn;
            var avgPerlinValue = totalPerlin / innerCellCount;
            // The tile average is split at 0.5: below it is halved, above it doubled, so 0.4 gives
            // 0.2 and 0.6 gives 1.2, a jump from 0.25 to 1.0 at the split.
            if (avgPerlinValue <= 0.5f)
            {
                adjustedAverageSpawn = avgPerlinValue / 2f;
            }
            else
            {
                adjustedAverageSpawn = avgPerlinValue * 2f;
            }

            foreach (var decoration in decorations)
            {
                // Random placement ignores noise. Averages under 1 act as a chance of one item;
                // larger ones are scaled by the distribution curve. A taken cell makes the
                // iteration retry, so the count must not exceed the free inner cells.
                if (decoration.decoration.randomPlacement)
                {
                    if (decoration.averagePerTile < 1)
                    {
                        numberToSpawn = Random.value <= decoration.averagePerTile ? 1 : 0;
                    }
                    else
                    {
                        numberToSpawn =
                            Mathf.RoundToInt(
                                decoration.averagePerTile * averagePerTileDistribution.Evaluate(Random.value));
                    }
                    
                    for (int i = 0; i < numberToSpawn; i++)
                    {
                        innerGrid.x = Random.Range(0, zoneDefinition.tileWidthUnits);
                        innerGrid.y = Random.Range(0, zoneDefinition.tileWidthUnits);
                        if (!innerGrids.Contains(innerGrid))
                        {
                            GenerateDecoration(gridPosition, innerGrid.x, innerGrid.y, decoration, contentParent,
                                gridPosition.terrainElevation);
                            innerGrids.Add(innerGrid);
                        }
                        else
                        {
                            i--;
                        }
                    }
                }
                else
                {
                    // Noise placement: the count is the tile factor times the average, e.g. 1.2
                    // times 3 is 3.6, rounded to 4; under 1 it becomes a chance of one.
                    genNumber = adjustedAverageSpawn * decoration.averagePerTile;
                    if (genNumber < 1)
                    {
                        numberToSpawn = Random.value < genNumber ? 1 : 0;
                    }
                    else
                    {
                        numberToSpawn = Mathf.RoundToInt(genNumber);
                    }
                    
                    for (int i = 0; i < numberToSpawn; i++)
                    {
                        innerGrid.x = Random.Range(0, zoneDefinition.tileWidthUnits);
                        innerGrid.y = Random.Range(0, zoneDefinition.tileWidthUnits);

                        // Each candidate inner cell is accepted with its own noise value as the
                        // chance, cut to an eighth below 0.5 and always accepted above 0.9.
                        // Rejects retry, so the count stays fixed and items gather where noise is
                        // high; noise 0.4 accepts 5 percent of the time.
                        perlin = Mathf.PerlinNoise(contentsPerlinOffset + gridPosition.x * instructions.perlinScale + innerGrid.x * innerPerlinScale,
                                     gridPosition.z * instructions.perlinScale + innerGrid.y * innerPerlinScale);
                        if (perlin < 0.5f)
                        {
                            perlin /= 8;
                        }

                        if (perlin > 0.9f || Random.value <= perlin)
                        {
                            GenerateDecoration(gridPosition, innerGrid.x, innerGrid.y, decoration, contentParent,
                                gridPosition.terrainElevation);
                            innerGrids.Add(innerGrid);
                        }
                        else
                        {
                            i--;
                        }
                    }
                }
            }

            // Harvestables use the same two schemes and claim cells after all decorations.
            foreach (var harvestable in harvestables)
            {
                if (harvestable.harvestable.randomPlacement)
                {
                    if (harvestable.averagePerTile < 1)
                    {
                        numberToSpawn = Random.value <= harvestable.averagePerTile ? 1 : 0;
                    }
                    else
                    {
                        numberToSpawn =
                            Mathf.RoundToInt(
                                harvestable.averagePerTile * averagePerTileDistribution.Evaluate(Random.value));
                    }
                    
                    for (int i = 0; i < numberToSpawn; i++)
                    {
                        innerGrid.x = Random.Range(0, zoneDefinition.tileWidthUnits);
                        innerGrid.y = Random.Range(0, zoneDefinition.tileWidthUnits);
                        if (!innerGrids.Contains(innerGrid))
                        {
                            GenerateHarvestable(gridPosition, innerGrid.x, innerGrid.y, harvestable,
                                gridPosition.terrainElevation);
                            innerGrids.Add(innerGrid);
                        }
                        else
                        {
                            i--;
                        }
                    }
                }
                else
                {
                    genNumber = adjustedAverageSpawn * harvestable.averagePerTile;
                    if (genNumber < 1)
                    {
                        numberToSpawn = Random.value < genNumber ? 1 : 0;
                    }
                    else
                    {
                        numberToSpawn = Mathf.RoundToInt(genNumber);
                    }
                    
                    for (int i = 0; i < numberToSpawn; i++)
                    {
                        innerGrid.x = Random.Range(0, zoneDefinition.tileWidthUnits);
                        innerGrid.y = Random.Range(0, zoneDefinition.tileWidthUnits);
                        // Here a taken cell is retried before the noise test is made.
                        if (!innerGrids.Contains(innerGrid))
                        {
                            perlin = Mathf.PerlinNoise(contentsPerlinOffset + gridPosition.x * instructions.perlinScale + innerGrid.x * innerPerlinScale,
                                         gridPosition.z * instructions.perlinScale + innerGrid.y * innerPerlinScale);
                            if (perlin < 0.5f)
                            {
                                perlin /= 8;
                            }

                            if (perlin > 0.9f || Random.value <= perlin)
                            {
                                GenerateHarvestable(gridPosition, innerGrid.x, innerGrid.y, harvestable,
                                    gridPosition.terrainElevation);
                                innerGrids.Add(innerGrid);
                            }
                            else
                            {
                                i--;
                            }
                        }
                        else
                        {
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clouds are placed only when their settings use random placement; otherwise a tile gets
        /// none. Their taken-cell list is separate from content's, so clouds can share inner cells
        /// with decorations.
        /// </summary>
        private void GenerateClouds(GridPosition gp, TerraformerDirector.GenerationInstructions instructions)
        {
            if (instructions.clouds.clouds.randomPlacement)
            {
                int numberToSpawn;

                if (instructions.clouds.averagePerTile < 1)
                {
                    numberToSpawn = Random.value <= instructions.clouds.averagePerTile ? 1 : 0;
                }
                else
                {
                    numberToSpawn = Mathf.RoundToInt(instructions.clouds.averagePerTile *
                                                     averagePerTileDistribution.Evaluate(Random.value));
                }
                    
                List<Vector2Int> innerGrids = new List<Vector2Int>();
                Vector2Int innerGrid = Vector2Int.zero;
                for (int j = 0; j < numberToSpawn; j++)
                {
                    innerGrid.x = Random.Range(0, zoneDefinition.tileWidthUnits);
                    innerGrid.y = Random.Range(0, zoneDefinition.tileWidthUnits);
                    if (!innerGrids.Contains(innerGrid))
                    {
                        GenerateCloud(gp, innerGrid.x, innerGrid.y, instructions.clouds, instructions);
                        innerGrids.Add(innerGrid);
                    }
                    else
                    {
                        j--;
                    }
                }
            }
        }

        /// <summary>
        /// Places a vista beside the route: from the target 3 (start) or 6 degrees ahead it moves
        /// sideways, left or right at random, by 0.6 to 0.8 of the content radius; radius 15 and
        /// width 15 give 135 to 180 units.
        /// </summary>
        private void GenerateVista(TerraformerDirector.GenerationInstructions instructions, bool startVista = false)
        {
            float routeRadius;
            var target = GetWaveRouteTarget(startVista ? 3f : 6f, out routeRadius);
            target.y = 0;
            var airshipPosition = airship.transform.position;
            airshipPosition.y = 0;
            // Heights are zeroed first so the heading and the sideways vector stay flat.
            var headingTarget = (target - airshipPosition).normalized;
            var vectorRotated90 = Quaternion.Euler(0, Random.Range(0, 2) == 0 ? 90f : -90f, 0) * headingTarget;
            var distanceFromRouteTarget = Random.Range(0.6f, 0.8f) * contentsSpawnRadiusTiles * zoneDefinition.tileWidthUnits;
            var worldPosition = target + (distanceFromRouteTarget * vectorRotated90);
            worldPosition.y = instructions.terrainElevation * zoneDefinition.tileElevationPerLevelUnits;
            var worldRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            
            var vista = Instantiate(zoneDefinition.vistas.vistaPrefabs[
                Random.Range(0, zoneDefinition.vistas.vistaPrefabs.Length)],
                worldPosition, worldRotation);
                
            var model = vista.transform.Find("Model");
            var renderers = model.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                // Only renderers tagged PaintableTerrain take the zone's terrain material.
                if (r.CompareTag("PaintableTerrain"))
                {
                    r.material = instructions.terrainMaterial;
                }
            }
            // The scale is rounded to tenths, e.g. 1.27 becomes 1.3, and left alone when min
            // equals max.
            if (zoneDefinition.vistas.minScale != zoneDefinition.vistas.maxScale)
            {
                var scale = Mathf.Round(10f * Random.Range(
                    zoneDefinition.vistas.minScale, zoneDefinition.vistas.maxScale)) / 10f;
                model.localScale = new Vector3(scale, scale, scale);
            }
            
            spawnedVistas.Add(vista.transform);
        }

        /// <summary>
        /// Places a pooled harvestable on one inner cell, drops it onto the terrain capped at the
        /// level plus maxY and sunk by sinkDistance, parents it to the tile, and resets its network
        /// activator and spawner.
        /// </summary>
        private void GenerateHarvestable(GridPosition gridPosition, int xInnerGrid, int zInnerGrid,
                                         TerraformerDirector.Harvestable harvestable, int terrainElevation)
        {
            var worldPosition = GetWorldPosition(gridPosition.x, gridPosition.z, xInnerGrid, zInnerGrid,
                terrainElevation);
            worldPosition = GetSpawnY(worldPosition,
                terrainElevation * zoneDefinition.tileElevationPerLevelUnits + harvestable.harvestable.maxY, harvestable.harvestable.sinkDistance);
            var worldRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);

            bool newSpawn;
            var harvestableObj = SimplePool.Spawn(harvestable.harvestable.harvestablePrefabs[
                Random.Range(0, harvestable.harvestable.harvestablePrefabs.Length)],
                worldPosition, worldRotation, out newSpawn);
            // Scale is set only on a new spawn, so a reused pooled object keeps the scale it
            // already had.
            if (newSpawn)
            {
                // scale?
                if (harvestable.harvestable.minScale != 1f || harvestable.harvestable.maxScale != 1f)
                {
                    float scale;
                    // Equal min and max use that value directly; otherwise a random scale rounded
                    // to tenths.
                    if (harvestable.harvestable.minScale == harvestable.harvestable.maxScale)
                    {
                        scale = harvestable.harvestable.minScale;
                    }
                    else
                    {
                        scale = Mathf.Round(10f * Random.Range(
                            harvestable.harvestable.minScale, harvestable.harvestable.maxScale)) / 10f;
                    }
                    harvestableObj.transform.Find("Model").localScale = new Vector3(scale, scale, scale);
                }
            }
            
            harvestableObj.transform.SetParent(gridPosition.tileConfig.tile.transform);
            var activator = harvestableObj.GetComponent<DsNetworkActivator>();
            if (activator != null)
            {
                activator.ResetForNewSpawn();
            }
            var spawner = harvestableObj.GetComponent<HarvestableSpawner>();
            if (spawner != null)
            {
                spawner.Activate();
            }
        }

        /// <summary>
        /// Same placement as harvestables, but baked decorations go under the batchable container
        /// and the rest directly under the tile.
        /// </summary>
        private void GenerateDecoration(GridPosition gridPosition, int xInnerGrid, int zInnerGrid, 
                                        TerraformerDirector.Decoration decoration, Transform decorationContainer,
                                        int terrainElevation)
        {
            var worldPosition = GetWorldPosition(gridPosition.x, gridPosition.z, xInnerGrid, zInnerGrid,
                terrainElevation);
            worldPosition = GetSpawnY(worldPosition,
                terrainElevation * zoneDefinition.tileElevationPerLevelUnits + decoration.decoration.maxY, decoration.decoration.sinkDistance);
            var worldRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            
            bool newSpawn;
            var decorationObj = SimplePool.Spawn(decoration.decoration.decorationPrefabs[
                    Random.Range(0, decoration.decoration.decorationPrefabs.Length)],
                worldPosition, worldRotation, out newSpawn);
            if (newSpawn)
            {
                // child mesh renderers
                if (combineDecorationMeshes && decoration.decoration.combineMeshes)
                {
                    var childrenMRs = decorationObj.GetComponentsInChildren<MeshRenderer>();
                    foreach (var mr in childrenMRs)
                    {
                        mr.enabled = false;
                    }
                }
                
                // scale
                if (decoration.decoration.minScale != 1f || decoration.decoration.maxScale != 1f)
                {
                    float scale;
                    if (decoration.decoration.minScale == decoration.decoration.maxScale)
                    {
                        scale = decoration.decoration.minScale;
                    }
                    else
                    {
                        scale = Mathf.Round(10f * Random.Range(
                            decoration.decoration.minScale, decoration.decoration.maxScale)) / 10f;
                    }
                    decorationObj.transform.localScale = new Vector3(scale, scale, scale);
                }
            }

            if (combineDecorationMeshes && decoration.decoration.combineMeshes)
            {
                decorationObj.transform.SetParent(decorationContainer);
            }
            else
            {
                decorationObj.transform.SetParent(gridPosition.tileConfig.tile.transform);
            }
        }
        
        private void GenerateCloud(GridPosition gridPosition, int xInnerGrid, int zInnerGrid, TerraformerDirector.Clouds clouds, TerraformerDirector.GenerationInstructions instructions)
        {
            var worldPosition = GetWorldPosition(gridPosition.x, gridPosition.z, xInnerGrid, zInnerGrid, gridPosition.terrainElevation);
            // Cloud height is the configured height times 0.8 to 1.2, independent of the terrain
            // level.
            worldPosition.y = instructions.clouds.clouds.cloudHeight * Random.Range(0.8f, 1.2f);
            // Clouds face the wind's goal direction.
            var worldRotation = Quaternion.LookRotation(wind.GoalDirection);

            bool newSpawn;
            var cloudObj = SimplePool.Spawn(clouds.clouds.cloudPrefabs[Random.Range(0, clouds.clouds.cloudPrefabs.Length)],
                worldPosition, worldRotation, out newSpawn);
            if (newSpawn)
            {
                // scale
                if (clouds.clouds.minScale != 1f || clouds.clouds.maxScale != 1f)
                {
                    float scale;
                    if (clouds.clouds.minScale == clouds.clouds.maxScale)
                    {
                        scale = clouds.clouds.minScale;
                    }
                    else
                    {
                        scale = Mathf.Round(10f * Random.Range(
                            clouds.clouds.minScale, clouds.clouds.maxScale)) / 10f;
                    }
                    cloudObj.transform.localScale = new Vector3(scale, scale, scale);
                }
            }

            // Clouds on a footprint cell go under the location loader held by the spawn cell,
            // since footprint cells hold no tile.
            if (gridPosition.isMultiTileLocation)
            {
                cloudObj.transform.SetParent(gridPosition.multiTileLocationSpawnGridPosition.tileConfig.tile.transform);
            }
            else
            {
                cloudObj.transform.SetParent(gridPosition.tileConfig.tile.transform);
            }
        }

        /// <summary>
        /// Places one harvestable near the flight path: from the route target 5 degrees ahead it
        /// moves sideways between 10 and maxDistanceFromFlightPath units, drops onto the terrain
        /// and is parented to the terrain object that was hit.
        /// </summary>
        private void GenerateFlightPathHarvestable(ZoneDefinition.FlightPathHarvestable flightPathHarvestable)
        {
            float routeRadius;
            var target = GetWaveRouteTarget(5f, out routeRadius);
            target.y = 0;
            var airshipPosition = airship.transform.position;
            airshipPosition.y = 0;
            var headingTarget = (target - airshipPosition).normalized;
            var vectorRotated90 = Quaternion.Euler(0f, Random.Range(0, 2) == 0 ? 90f : -90f, 0f) * headingTarget;
            var distanceFromFlightPath = Random.Range(10f, flightPathHarvestable.maxDistanceFromFlightPath);
            
            // get terrainTransform
            Transform terrainTransform;
            // maxY here is added straight to the terrain level, with no per-tile elevation term.
            var worldPosition = GetSpawnY(target + (distanceFromFlightPath * vectorRotated90),
                flightPathHarvestable.maxY, flightPathHarvestable.sinkDistance, out terrainTransform);
            
            var worldRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);

            bool newSpawn;
            var harvestableObj = SimplePool.Spawn(flightPathHarvestable.harvestablePrefabs[
                Random.Range(0, flightPathHarvestable.harvestablePrefabs.Length)],
                worldPosition, worldRotation, out newSpawn);
            if (newSpawn)
            {
                // scale?
                if (flightPathHarvestable.minScale != 1f || flightPathHarvestable.maxScale != 1f)
                {
                    float scale;
                    if (flightPathHarvestable.minScale == flightPathHarvestable.maxScale)
                    {
                        scale = flightPathHarvestable.minScale;
                    }
                    else
                    {
                        scale = Mathf.Round(10f * Random.Range(
                            flightPathHarvestable.minScale, flightPathHarvestable.maxScale)) / 10f;
                    }
                    harvestableObj.transform.Find("Model").localScale = new Vector3(scale, scale, scale);
                }
            }
            
            // parent to terrainTransform
            harvestableObj.transform.SetParent(terrainTransform);
            var spawner = harvestableObj.GetComponent<HarvestableSpawner>();
            if (spawner != null)
            {
                spawner.Activate();
            }
            
        }

        /// <summary>
        /// Checks every 10 seconds and, when not paused, spawns a bird with a 1 in 12 chance, about
        /// one every two minutes.
        /// </summary>
        private IEnumerator BirdGenerator()
        {
            while (true)
            {
                yield return new WaitForSeconds(10);

                if (!DsGameSettings.settings.paused && Random.Range(0, 12) == 0)
                {
                    GenerateBird();
                }
            }
        }
        
        private void GenerateBird()
        {
            // Spawns on a circle of terrain radius plus 3 tiles around the airship, facing the
            // route target 6 degrees ahead. The aim is computed at y 0, so it is level; the height
            // is the terrain level plus yMaxAirshipHeight plus 3.
            var randomRotatedVector = Random.insideUnitCircle.normalized;
            var spawnPoint = new Vector3(
                airship.transform.position.x + randomRotatedVector.x * (terrainSpawnRadiusTiles + 3) * zoneDefinition.tileWidthUnits, 0, 
                airship.transform.position.z + randomRotatedVector.y * (terrainSpawnRadiusTiles + 3) * zoneDefinition.tileWidthUnits);

            float routeRadius;
            var target = GetWaveRouteTarget(6f, out routeRadius);
            var lookRotation = Quaternion.LookRotation(target - spawnPoint);
            
            spawnPoint.y = elevationHeight + airship.yMaxAirshipHeight + 3f;
            var birdObj = Instantiate(birdPrefab, spawnPoint, lookRotation);
            birdObj.GetComponent<Bird>().airship = airship.transform;
        }

        /// <summary>
        /// Checks every second and, when not paused, spawns a tumbleweed with a 1 in 6 chance.
        /// </summary>
        private IEnumerator TumbleweedGenerator()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);

                if (!DsGameSettings.settings.paused && Random.Range(0, 6) == 0)
                {
                    GenerateTumbleweed();
                }
            }
        }
        
        /// <summary>
        /// Spawns anywhere in the disk of terrain radius around the airship, 3 units above the
        /// terrain level.
        /// </summary>
        private void GenerateTumbleweed()
        {
            var randomVector = Random.insideUnitCircle * terrainSpawnRadiusTiles * zoneDefinition.tileWidthUnits;
            var spawnPoint = new Vector3(
                airship.transform.position.x + randomVector.x, elevationHeight + 3f,
                airship.transform.position.z + randomVector.y);
            var tumbleweedObj = Instantiate(tumbleweedPrefab, spawnPoint, Quaternion.identity);
            tumbleweedObj.GetComponent<TumbleWithWind>().airship = airship.transform;
        }
        
        /// <summary>
        /// Spawns the activated version of an object at attachTo. The object comes from the pool
        /// and is network-spawned only on first creation, then parented and given the activator
        /// model's local transform. It is linked to the activator, any harvestable is activated
        /// with the given remaining uses (-1 by default), and all its colliders are enabled.
        /// </summary>
        public void SpawnActivatedObject(DsNetworkActivator activator, Transform attachTo, Transform activatorModel,
                                          GameObject prefab, int remainingNumberOfUses = -1)
        {
            bool newSpawn;
            var objectToSpawn =
                SimplePool.Spawn(prefab, attachTo.position, attachTo.rotation, out newSpawn);
            if (newSpawn)
            {
                NetworkServer.Spawn(objectToSpawn);
            }
            // Reparenting is skipped when the object is already under attachTo.
            if (objectToSpawn.transform.parent != attachTo)
            {
                objectToSpawn.transform.SetParent(attachTo);    
            }
            var modelTransform = objectToSpawn.transform.Find("Model");
            modelTransform.localPosition = activatorModel.localPosition;
            modelTransform.localRotation = activatorModel.localRotation;
            modelTransform.localScale = activatorModel.localScale;

            activator.SetActivatedObject(objectToSpawn);
            
            var harvestable = objectToSpawn.GetComponentInChildren<Harvestable>(false);
            if (harvestable != null)
            {
                harvestable.Activate(remainingNumberOfUses);
            }
            foreach (var col in objectToSpawn.transform.GetComponentsInChildren<Collider>(false))
            {
                col.enabled = true;
            }
        }
        
        /// <summary>
        /// Detaches from its parent before returning to the pool, so it is no longer found among a
        /// tile's children.
        /// </summary>
        public void DespawnActivatedObject(GameObject activatedObject)
        {
            activatedObject.transform.SetParent(null);            
            SimplePool.Despawn(activatedObject);
        }

        /// <summary>
        /// Allocates all 251,001 cell records up front, each with its own empty TileConfig.
        /// </summary>
        private void CreateTerrainGrid()
        {
            terrainGrid = new GridPosition[terrainGridSize, terrainGridSize];
            for (int x = 0; x < terrainGridSize; x++)
            {
                for (int z = 0; z < terrainGridSize; z++)
                {
                    terrainGrid[x, z] = new GridPosition(x, z);
                }
            }
        }

        /// <summary>
        /// Scans a square of offsets and sorts each by floored Euclidean distance into the masks.
        /// With terrain radius 18 the square is 41 wide (-20..20); offset (3, 4) has distance 5 and
        /// joins both generation masks for a content radius of 15, while (13, 14) gives about 19.1,
        /// floored 19, so it falls in the despawn ring.
        /// </summary>
        private void CreateTileGensAndClears()
        {
            int xDist, zDist, distance;
            List<Vector3Int> tileGenMask = new List<Vector3Int>();
            List<Vector3Int> contentGenMask = new List<Vector3Int>();
            List<Vector3Int> tileClearMask = new List<Vector3Int>();
            
            // +1 at terrain and content perimeter, +2 for clean up perimeter
            var boundsWidth = 2 * (terrainSpawnRadiusTiles + 2) + 1;
            for (int i = 0; i < boundsWidth; i++)
            {
                xDist = i - (terrainSpawnRadiusTiles + 2);
                var xDistSqrd = xDist * xDist;
                for (int j = 0; j < boundsWidth; j++)
                {
                    zDist = j - (terrainSpawnRadiusTiles + 2);
                    distance = Mathf.FloorToInt(
                        Mathf.Sqrt(xDistSqrd + (zDist * zDist)));
                    
                    if (distance <= contentsSpawnRadiusTiles)
                    {
                        contentGenMask.Add(new Vector3Int(xDist, 0, zDist));
                    }
                    // The content mask is tested separately; it sits inside the terrain mask only
                    // while the content radius does not exceed the terrain radius.
                    if (distance <= terrainSpawnRadiusTiles)
                    {
                        tileGenMask.Add(new Vector3Int(xDist, 0, zDist));
                    }
                    else if (distance  <= terrainSpawnRadiusTiles + 2)
                    {
                        tileClearMask.Add(new Vector3Int(xDist, 0, zDist));
                    }
                }
            }
            
            tileGenerationMask = tileGenMask.ToArray();
            tileDespawnMask = tileClearMask.ToArray();
            contentGenerationMask = contentGenMask.ToArray();
        }
        
        /// <summary>
        /// Applies the masks around the current airship cell and fills three lists: terrain cells
        /// to build, content cells to fill, and despawn ring cells to clear.
        /// </summary>
        private void DetermineGenAndClearTilesForPass(out List<GridPosition> generateGridPositions,
                                                      out List<GridPosition> contentGridPositions, 
                                                      out List<GridPosition> clearGridPositions)
        {
            generateGridPositions = new List<GridPosition>();
            contentGridPositions = new List<GridPosition>();
            clearGridPositions = new List<GridPosition>();            
            
            
            GridPosition gridPosition = null;
            foreach (var gridPos in tileGenerationMask)
            {
                gridPosition = terrainGrid[airshipGrid.x + gridPos.x, airshipGrid.z + gridPos.z];
                // Plain cells without a tile need terrain. Location cells inside the mask are
                // marked visible, which keeps DestroyTile from removing their location while any
                // marked cell remains.
                if (!gridPosition.isMultiTileLocation && !gridPosition.tileConfig.isLocation &&
                    !gridPosition.tileConfig.hasTile)
                {
                    generateGridPositions.Add(gridPosition);
                }
                else if (gridPosition.isMultiTileLocation || gridPosition.tileConfig.isLocation)
                {
                    gridPosition.isMultiTileWithinVisibleZone = true;
                }
            }
            
            List<GridPosition> blockerCheckBeforeContentGridPositions = new List<GridPosition>(contentGenerationMask.Length);
            foreach (var gridContentPos in contentGenerationMask)
            {
                blockerCheckBeforeContentGridPositions.Add(terrainGrid[airshipGrid.x + gridContentPos.x, airshipGrid.z + gridContentPos.z]);
            }
            // Content candidates are found from tiles already in place. Tiles added this pass are
            // not filtered here; AsyncTerraform checks them again after their terrain exists.
            CheckContentsForSpawnBlocker(blockerCheckBeforeContentGridPositions, contentGridPositions);
            
            foreach (var despawnPos in tileDespawnMask)
            {
                gridPosition = terrainGrid[airshipGrid.x + despawnPos.x, airshipGrid.z + despawnPos.z];
                
                // clean boundary tile
                if (gridPosition.tileConfig != null &&
                    (gridPosition.tileConfig.tile != null || gridPosition.isMultiTileLocation))
                {
                    clearGridPositions.Add(gridPosition);
                }
            }
        }

        /// <summary>
        /// Marks cells as dontSpawnContent when their tile's spawn blocker sphere overlaps the
        /// Spawn Blocker layer, triggers included, and adds the remaining eligible cells to
        /// pushOntoContentGrids when it is given. Location cells, footprint cells, filled cells and
        /// already blocked cells are skipped.
        /// </summary>
        private void CheckContentsForSpawnBlocker(List<GridPosition> checkFromContentGrids, List<GridPosition> pushOntoContentGrids = null)
        {
            foreach (var checkFromContentGrid in checkFromContentGrids)
            {
                if (!checkFromContentGrid.tileConfig.isLocation && !checkFromContentGrid.isMultiTileLocation && 
                     !checkFromContentGrid.tileConfig.hasContent && !checkFromContentGrid.tileConfig.dontSpawnContent)
                {
                    // check if tile should host coentnt
                    if (checkFromContentGrid.tileConfig.tile != null)
                    {
                        var blocker = checkFromContentGrid.tileConfig.tile.transform.Find("spawn_blocker_target");
                        if (blocker != null)
                        {
                            var target = blocker.GetComponent<SphereCollider>();
                            var layerMask = LayerMask.GetMask("Spawn Blocker");
                            bool spawnBlock = Physics.CheckSphere(blocker.position, target.radius, layerMask, QueryTriggerInteraction.Collide);
                            if (spawnBlock)
                            {
                                // dont spawn content on this tile
                                checkFromContentGrid.tileConfig.dontSpawnContent = true;
                            }
                        }
                    }

                    if (!checkFromContentGrid.tileConfig.dontSpawnContent && pushOntoContentGrids != null)
                    {
                        // generate content after clear up
                        pushOntoContentGrids.Add(checkFromContentGrid);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the airship position, or the saved one while loading, to its cell; returns early
        /// when the position is unchanged and sets the airship elevation when the cell changes.
        /// With width 15 (half 7): x 7 gives cell 250, x 8 gives 251 and x -8 gives 249, so cell
        /// 250 covers [-7, 8).
        /// </summary>
        private void UpdateAirshipGrid()
        {
            var airshipPosition = airship.transform.position;
            if (DsGameSettings.isLoadingGame)
            {
                airshipPosition = DsGameSettings.gameSaver.AirshipData.position;
            }
            
            if (airshipPosition == previousAirshipPosition)
                return;
            
            previousAirshipPosition = airshipPosition;

            int x = terrainGridZeroTile + Mathf.FloorToInt((airshipPosition.x + halfTileWidthUnits) / zoneDefinition.tileWidthUnits);
            int z = terrainGridZeroTile + Mathf.FloorToInt((airshipPosition.z + halfTileWidthUnits) / zoneDefinition.tileWidthUnits);

            // airshipGrid is null only before the first mapping succeeds.
            if (airshipGrid == null || (x != airshipGrid.x || z != airshipGrid.z))
            {
                airshipGrid = terrainGrid[x, z];
                airship.Server_SetElevation(airshipGrid.terrainElevation * zoneDefinition.tileElevationPerLevelUnits);
            }
        }

        /// <summary>
        /// Turns the wind toward the route target 1 degree ahead. Transition intensity grows with
        /// the room left before the route ring: 3 for 1000 units or more, 2 for 600 or more,
        /// otherwise 1. E.g. ring radius 6300 with the airship 5500 from the origin leaves 800, so
        /// 2.
        /// </summary>
        private void UpdateWind()
        {
            float routeRadius;
            var target = GetWaveRouteTarget(1f, out routeRadius);
            var distance = Mathf.Sqrt(Mathf.Pow(airship.transform.position.x, 2) +
                                      Mathf.Pow(airship.transform.position.z, 2));
            var x = target.x - airship.transform.position.x;
            var z = target.z - airship.transform.position.z;
            var goalDirection = new Vector3(x, 0f, z).normalized;

            int transitionIntensity = 1; 
            var distanceUntilEnd = routeRadius - distance;
            if (distanceUntilEnd >= 1000f)
            {
                transitionIntensity = 3;
            }
            else if (distanceUntilEnd >= 600f)
            {
                transitionIntensity = 2;
            }
            wind.Server_SetGoalDirection(goalDirection, transitionIntensity);
        }
        
        /// <summary>
        /// Empties one cell. Plain tiles lose their contents and go back to the pool. A location is
        /// removed only when not overwriting and no cell of it is still marked visible: then every
        /// footprint cell is reset, the loader is network-destroyed and the spawn cell reset. The
        /// given cell is reset at the end unless the location was kept.
        /// </summary>
        private void DestroyTile(GridPosition gp, bool overwritingForLocation = false)
        {
            // Nothing to do for a missing cell or config, or for a non-footprint cell without a
            // tile.
            if (gp == null || gp.tileConfig == null || (!gp.isMultiTileLocation && gp.tileConfig.tile == null))
            {
                return;
            }
            
            if (gp.tileConfig.isLocation || gp.isMultiTileLocation)
            {
                if (!overwritingForLocation)
                {
                    var responsibleLocationGp = gp.isMultiTileLocation
                        ? gp.multiTileLocationSpawnGridPosition
                        : gp;
                    var locationGrids = responsibleLocationGp.tileConfig.locationMultiTiles;
                    // Keeping the location only clears this cell's visible mark; once later passes
                    // have cleared every mark, the next call removes it.
                    if (responsibleLocationGp.isMultiTileWithinVisibleZone)
                    {
                        gp.isMultiTileWithinVisibleZone = false;
                        return;
                    }
                    else
                    {
                        foreach (var locationGrid in locationGrids)
                        {
                            if (locationGrid.isMultiTileWithinVisibleZone)
                            {
                                gp.isMultiTileWithinVisibleZone = false;
                                return;
                            }
                        }
                    }
                    
                    foreach (var locationGrid in locationGrids)
                    {
                        ResetGridPosition(locationGrid);
                    }
                    NetworkServer.Destroy(responsibleLocationGp.tileConfig.tile);
                    // reset location spawn grid position so get adjusted terrain scale
                    
                    ResetGridPosition(responsibleLocationGp);
                }
            }
            else
            {
                // Contents are released before the tile itself returns to the pool.
                DestroyTileContents(gp);
                SimplePool.Despawn(gp.tileConfig.tile);
            }

            ResetGridPosition(gp);
        }

        /// <summary>
        /// Releases everything under a plain tile: baked meshes are destroyed with their shared
        /// mesh assets, spawners deactivated, pooled children despawned, and seeker spawners and
        /// items network-destroyed.
        /// </summary>
        private void DestroyTileContents(GridPosition gp)
        {
            var combinedParent = gp.tileConfig.tile.transform.Find("batched");
            if (combinedParent != null)
            {
                // Walked backward because children are destroyed during the loop.
                for (int i = combinedParent.childCount - 1; i >= 0; i--)
                {
                    var go = combinedParent.GetChild(i).gameObject;
                    DestroyImmediate(go.GetComponent<MeshFilter>().sharedMesh, true);
                    DestroyImmediate(go);
                }
            }
            var harvestableSpawners = gp.tileConfig.tile.GetComponentsInChildren<HarvestableSpawner>();
            for (int i = 0; i < harvestableSpawners.Length; i++)
            {
                harvestableSpawners[i].Deactivate();
            }
            var poolMembers = gp.tileConfig.tile.GetComponentsInChildren<SimplePool.PoolMember>();
            for (int i = 0; i < poolMembers.Length; i++)
            {
                // The tile itself is also a pool member; DestroyTile despawns it separately.
                if (poolMembers[i].gameObject != gp.tileConfig.tile)
                {
                    SimplePool.Despawn(poolMembers[i].gameObject);
                }
            }
            var seekerSpawners = gp.tileConfig.tile.GetComponentsInChildren<SeekerSpawner>(false);
            for (int i = 0; i < seekerSpawners.Length; i++)
            {
                NetworkServer.Destroy(seekerSpawners[i].gameObject);
            }
            var items = gp.tileConfig.tile.GetComponentsInChildren<Item>(false);
            for (int i = 0; i < items.Length; i++)
            {
                NetworkServer.Destroy(items[i].gameObject);
            }
        }

        /// <summary>
        /// Clears tile, location, cliff, activation and scale-goal state. terrainElevation,
        /// instructions and the content flags stay until GenerateTiles gives the cell a fresh
        /// TileConfig.
        /// </summary>
        private void ResetGridPosition(GridPosition gp)
        {
            gp.tileConfig.isLocation = false;
            gp.tileConfig.hasTile = false;
            gp.tileConfig.tile = null;
            gp.tileConfig.tileId = NetworkInstanceId.Invalid;
            gp.tileConfig.locationMultiTiles = null;
            gp.tileConfig.isCliff = false;
            gp.isActivated = false;
            gp.isMultiTileLocation = false;
            gp.isMultiTileWithinVisibleZone = false;
            gp.multiTileLocationSpawnGridPosition = null;
            gp.terrainScaleGoal = 0f;
            gp.terrainScaleGoalLerp = 0f;
        }

        /// <summary>
        /// Keeps cells strictly behind the line along travel: for +x, x &lt; coord; for -x, x &gt;
        /// coord; likewise on z. A zero direction returns an empty list.
        /// </summary>
        private List<GridPosition> GetGridPositionsBeforeLine(List<GridPosition> gridPositions, Vector3Int direction, int coord)
        {
            var retGrids = new List<GridPosition>();
            if (direction.x > 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.x < coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.x < 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.x > coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.z > 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.z < coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.z < 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.z > coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            return retGrids;
        }
        
        /// <summary>
        /// Mirror of GetGridPositionsBeforeLine: cells strictly past the line along travel, e.g. x
        /// &gt; coord for +x.
        /// </summary>
        private List<GridPosition> GetGridPositionsAfterLine(List<GridPosition> gridPositions, Vector3Int direction, int coord)
        {
            var retGrids = new List<GridPosition>();
            if (direction.x > 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.x > coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.x < 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.x < coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.z > 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.z > coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.z < 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.z < coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            return retGrids;
        }
        
        /// <summary>
        /// Cells exactly on the line on the axis of travel; x is checked whenever direction.x is
        /// non-zero.
        /// </summary>
        private List<GridPosition> GetGridPositionsOnLine(List<GridPosition> gridPositions, Vector3Int direction, int coord)
        {
            var retGrids = new List<GridPosition>();
            if (direction.x != 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.x == coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            else if (direction.z != 0)
            {
                foreach (var gp in gridPositions)
                {
                    if (gp.z == coord)
                    {
                        retGrids.Add(gp);
                    }
                }
            }
            return retGrids;
        }

        /// <summary>
        /// Mask cells in the airship's row and behind it (offset z of 0 or less).
        /// </summary>
        private List<GridPosition> GetPreStartGridPositions()
        {
            var gridPositions = new List<GridPosition>();
            foreach (var gridPos in tileGenerationMask)
            {
                if (gridPos.z <= 0)
                    gridPositions.Add(terrainGrid[airshipGrid.x + gridPos.x, airshipGrid.z + gridPos.z]);
            }
            return gridPositions;
        }
        
        private List<GridPosition> GetPreStartContentsPositions()
        {
            var gridContentPositions = new List<GridPosition>();
            foreach (var gridContentPos in contentGenerationMask)
            {
                if (gridContentPos.z <= 0)
                    gridContentPositions.Add(
                        terrainGrid[airshipGrid.x + gridContentPos.x, airshipGrid.z + gridContentPos.z]);
            }
            return gridContentPositions;
        }
        
        /// <summary>
        /// Mask cells whose z offset equals one of the given values.
        /// </summary>
        private List<GridPosition> GetPostStartGridPositions(params int[] zs)
        {
            var gridPositions = new List<GridPosition>();
            foreach (var gridPos in tileGenerationMask)
            {
                if (zs.Contains(gridPos.z))
                    gridPositions.Add(terrainGrid[airshipGrid.x + gridPos.x, airshipGrid.z + gridPos.z]);
            }
            return gridPositions;
        }
        
        private List<GridPosition> GetPostStartContentsPositions(params int[] zs)
        {
            var gridContentPositions = new List<GridPosition>();
            foreach (var gridContentPos in contentGenerationMask)
            {
                if (zs.Contains(gridContentPos.z))
                    gridContentPositions.Add(
                        terrainGrid[airshipGrid.x + gridContentPos.x, airshipGrid.z + gridContentPos.z]);
            }
            return gridContentPositions;
        }
        
        /// <summary>
        /// Mask cells at or beyond the given z offset.
        /// </summary>
        private List<GridPosition> GetPostStartGridPositionsOnwards(int zFrom)
        {
            var gridPositions = new List<GridPosition>();
            foreach (var gridPos in tileGenerationMask)
            {
                if (gridPos.z >= zFrom)
                    gridPositions.Add(terrainGrid[airshipGrid.x + gridPos.x, airshipGrid.z + gridPos.z]);
            }
            return gridPositions;
        }
        
        private List<GridPosition> GetPostStartContentsPositionsOnwards(int zFrom)
        {
            var gridContentPositions = new List<GridPosition>();
            foreach (var gridContentPos in contentGenerationMask)
            {
                if (gridContentPos.z >= zFrom)
                    gridContentPositions.Add(
                        terrainGrid[airshipGrid.x + gridContentPos.x, airshipGrid.z + gridContentPos.z]);
            }
            return gridContentPositions;
        }

        /// <summary>
        /// Same cell mapping as UpdateAirshipGrid, for any world position.
        /// </summary>
        private GridPosition GetGrid(Vector3 worldPosition)
        {
            int x = terrainGridZeroTile + Mathf.FloorToInt((worldPosition.x + halfTileWidthUnits) / zoneDefinition.tileWidthUnits);
            int z = terrainGridZeroTile + Mathf.FloorToInt((worldPosition.z + halfTileWidthUnits) / zoneDefinition.tileWidthUnits);
            return terrainGrid[x, z];
        }

        /// <summary>
        /// World position of a cell centre: cell 252 with width 15 gives 30; the height is
        /// elevation times units per level.
        /// </summary>
        private Vector3 GetWorldPosition(int xTileGrid, int zTileGrid, int terrainElevation)
        {
            float y = terrainElevation * zoneDefinition.tileElevationPerLevelUnits;
            int x = (xTileGrid - terrainGridZeroTile) * zoneDefinition.tileWidthUnits;
            int z = (zTileGrid - terrainGridZeroTile) * zoneDefinition.tileWidthUnits;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Inner cell offset from the tile centre using the integer half width: width 15 maps inner
        /// 0..14 to -7..+7.
        /// </summary>
        private Vector3 GetWorldPosition(int xTileGrid, int zTileGrid, int xInnerGrid, int zInnerGrid, int terrainElevation)
        {
            var worldPosition = GetWorldPosition(xTileGrid, zTileGrid, terrainElevation);
            worldPosition.x += xInnerGrid - zoneDefinition.tileWidthUnits / 2;
            worldPosition.z += zInnerGrid - zoneDefinition.tileWidthUnits / 2;
            return worldPosition;
        }
        
        /// <summary>
        /// Casts down 10 units from 8 above the terrain level, so only surfaces from 8 above to 2
        /// below the level are found. A hit returns the hit point with y capped at the level plus
        /// maxY and sunk by sinkDistance; a miss returns the input sunk by sinkDistance.
        /// </summary>
        public Vector3 GetSpawnY(Vector3 position, float maxY, float sinkDistance)
        {
            var rayStart = position;
            rayStart.y = elevationHeight + 8f;
            var rayDirection = Vector3.down;
            var ray = new Ray(rayStart, rayDirection);
            if (Physics.Raycast(ray, out RaycastHit hit, 10f, terrainMask))
            {
                return new Vector3(hit.point.x,
                    Mathf.Min(elevationHeight + maxY, hit.point.y) - sinkDistance, hit.point.z);
            }

            position.y -= sinkDistance;
            return position;
        }
        /// <summary>
        /// As GetSpawnY, but the ray starts 0.25 above the given position, so it finds the surface
        /// under that point's own height rather than under the terrain level.
        /// </summary>
        public Vector3 GetSpawnYNoHeightBuffer(Vector3 position, float maxY, float sinkDistance)
        {
            var rayStart = position + Vector3.up * 0.25f;
            var rayDirection = Vector3.down;
            var ray = new Ray(rayStart, rayDirection);
            if (Physics.Raycast(ray, out RaycastHit hit, 10f, terrainMask))
            {
                return new Vector3(hit.point.x,
                    Mathf.Min(elevationHeight + maxY, hit.point.y) - sinkDistance, hit.point.z);
            }

            position.y -= sinkDistance;
            return position;
        }
        
        /// <summary>
        /// As GetSpawnY, also reporting the terrain parent of what was hit, or null on a miss.
        /// </summary>
        public Vector3 GetSpawnY(Vector3 position, float maxY, float sinkDistance, out Transform terrainTransform)
        {
            var rayStart = position;
            rayStart.y = elevationHeight + 8f;
            var rayDirection = Vector3.down;
            var ray = new Ray(rayStart, rayDirection);
            if (Physics.Raycast(ray, out RaycastHit hit, 10f, terrainMask))
            {
                terrainTransform = DsGameHelper.FindTerrainParent(hit.transform);
                return new Vector3(hit.point.x,
                    Mathf.Min(elevationHeight + maxY, hit.point.y) - sinkDistance, hit.point.z);
            }

            terrainTransform = null;
            position.y -= sinkDistance;
            return position;
        }

        /// <summary>
        /// Rounds to whole tiles the horizontal distance from the cell centre to the route point at
        /// the cell's own bearing from the origin.
        /// </summary>
        private int GetTilesFromFlightPath(GridPosition gp)
        {
            var realPos = GetWorldPosition(gp.x, gp.z, 0);
            realPos.y = 0;
            // Atan2(x, z) measures from +z toward +x, matching the yaw used in GetWaveRouteTarget.
            var tileBearing = Mathf.Atan2(realPos.x, realPos.z) * Mathf.Rad2Deg;
            var targetPos = GetWaveRouteTarget(tileBearing);
            targetPos.y = 0;
            return Mathf.RoundToInt(Vector3.Distance(targetPos, realPos) / zoneDefinition.tileWidthUnits);
        }
        
        /// <summary>
        /// The route is a ring around the origin with radius 6000 plus 500 times the sine of six
        /// times the bearing, giving six lobes. Example: bearing 15 degrees gives sin 90 and radius
        /// 6500; bearing 45 gives sin 270 and radius 5500.
        /// </summary>
        private Vector3 GetWaveRouteTarget(float angle)
        {
            var radians = angle * Mathf.Deg2Rad;
            var distance = 6000f + 500f * Mathf.Sin(6f * radians);
            // Back in degrees, so the point is (sin, 0, cos) of the bearing times the radius.
            var rotation = Quaternion.Euler(0f, radians * Mathf.Rad2Deg, 0f);
            return rotation * Vector3.forward * distance;
        }
        
        /// <summary>
        /// Route point at the airship's bearing from the origin plus angleAheadOfAirship degrees,
        /// also returning its radius. Example: airship at (0, 0, 6000) with 6 ahead gives bearing
        /// 6, sin 36 about 0.588, radius about 6294.
        /// </summary>
        private Vector3 GetWaveRouteTarget(float angleAheadOfAirship, out float distanceWaveRouteTarget)
        {
            var currentRadians = Mathf.Atan2(airship.transform.position.x, airship.transform.position.z);
            var radians = currentRadians + (angleAheadOfAirship * Mathf.Deg2Rad);
            distanceWaveRouteTarget = 6000f + 500f * Mathf.Sin(6f * radians);
            var rotation = Quaternion.Euler(0f, radians * Mathf.Rad2Deg, 0f);
            return rotation * Vector3.forward * distanceWaveRouteTarget;
        }

        /// <summary>
        /// Scans the whole grid for location spawn cells, asks each loader for its save data and
        /// adds the cell coordinates, angle, fixed flag, index and cadence index; the wind goal
        /// direction and the cliff state are stored too.
        /// </summary>
        public SaveData Save()
        {
            var saveData = new SaveData();
            saveData.windDirection = wind.GoalDirection;
            var locations = new List<LocationLoader.SaveData>();
            for (int x = 0; x < terrainGrid.GetLength(0); x++)
            {
                for (int z = 0; z < terrainGrid.GetLength(1); z++)
                {
                    var gp = terrainGrid[x, z];
                    // Only spawn cells are marked isLocation, so footprint cells are not saved
                    // separately.
                    if (gp.tileConfig != null && gp.tileConfig.isLocation)
                    {
                        var locationData = gp.tileConfig.tile.GetComponent<LocationLoader>().Save();
                        locationData.xGrid = gp.x;
                        locationData.zGrid = gp.z;
                        locationData.locationAngle = gp.tileConfig.locationAngle;
                        locationData.isFixedLocation = gp.tileConfig.isFixedLocation;
                        locationData.locationIndex = gp.tileConfig.locationIndex;
                        locationData.locationCadenceIndex = gp.tileConfig.locationCadenceIndex;
                        locations.Add(locationData);
                    }
                }
            }
            saveData.locations = locations.ToArray();
            saveData.hasCliff = hasCliff;
            saveData.cliffDirection = cliffDirection;
            saveData.cliffGridCoordinate = cliffGridCoordinate;
            saveData.cliffTerrainElevationModifier = cliffTerrainElevationModifier;
            return saveData;
        }

        /// <summary>
        /// Per-cell generation record: the instructions that built it, what stands there, and
        /// content flags. Location fields are filled only on a location's spawn cell.
        /// </summary>
        private class TileConfig
        {
            public TerraformerDirector.GenerationInstructions instructions;
            public bool isLocation, isCliff;

            public ZoneDefinition.TerrainLocation location;
            public bool isFixedLocation;
            public int locationIndex, locationCadenceIndex;
            /// <summary>
            /// The location's other footprint cells, not counting the spawn cell.
            /// </summary>
            public GridPosition[] locationMultiTiles;
            public float locationOffset;
            
            public int locationAngle;

            public bool hasTile;
            public GameObject tile;
            public NetworkInstanceId tileId;
            /// <summary>
            /// hasContent is set when content generation starts on the tile; dontSpawnContent when
            /// a spawn blocker overlaps it.
            /// </summary>
            public bool hasContent, dontSpawnContent;
            public bool endOfZoneMode;
        }
        
        /// <summary>
        /// Grid cell holding array indices x and z (not world units) and its streaming state.
        /// </summary>
        private class GridPosition
        {
            public int x;
            public int z;

            public bool isActivated;
            public TileConfig tileConfig;

            /// <summary>
            /// isMultiTileLocation marks footprint cells other than the spawn cell;
            /// isMultiTileWithinVisibleZone is the keep-alive mark set by
            /// DetermineGenAndClearTilesForPass and cleared by DestroyTile.
            /// </summary>
            public bool isMultiTileLocation, isMultiTileWithinVisibleZone;
            public GridPosition multiTileLocationSpawnGridPosition;

            public Vector3Int spawnDirection;
            /// <summary>
            /// A zero terrainScaleGoal means no location is nearby, so Perlin height is used.
            /// </summary>
            public float terrainScaleGoal, terrainScaleGoalLerp;
            public int terrainElevation;

            public GridPosition(int x, int z)
            {
                this.x = x;
                this.z = z;

                isMultiTileLocation = false;
                tileConfig = new TileConfig();
            }

            public Vector3Int ToVector3Int()
            {
                return new Vector3Int(x, 0, z);
            }
            
            /// <summary>
            /// Cells compare equal by coordinates.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is GridPosition other))
                {
                    return false;
                }

                return other.x == x &&
                       other.z == z;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Serialized terraformer state, read back by Start and InitialWorldCreation when a game is
        /// loaded.
        /// </summary>
        [System.Serializable]
        public class SaveData
        {
            public Vector3 windDirection;
            public LocationLoader.SaveData[] locations;
            public bool hasCliff;
            public Vector3 cliffDirection;
            public int cliffGridCoordinate;
            public int cliffTerrainElevationModifier;
            /// <summary>
            /// Read on restore to stamp tiles past the cliff with endOfZoneMode.
            /// </summary>
            public bool hasEndZone;
            public int endZoneGridCoordinate;
        }
    }
}
