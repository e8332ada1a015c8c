/*
 * Asset holding one zone's generation settings: terrain tile sizes and scale ranges, tile and
 * material lists, spawn settings for harvestables, decorations, clouds and vistas, fixed and
 * random locations with their cadence, and loot rules. CreateAssetMenu adds it to the Assets
 * create menu. Reorderable gives each list a reorderable inspector, while Header and Space only
 * group fields visually.
 */
using UnityEngine;
using Malee;

namespace TormeTec
{
    [CreateAssetMenu(fileName = "ZoneDefinition", menuName = "TormeTec/Zone Definition", order = 2)]
    public partial class ZoneDefinition : ScriptableObject
    {
        /// <summary>
        /// Values are explicit and start at 1, so a field of this type left at its default holds 0,
        /// which names no member.
        /// </summary>
        public enum LocationType
        {
            Small = 1, Medium = 2, Large = 3, Massive = 4, Oasis = 5
        }

        [Header("Terrain")]
        public int tileWidthUnits = 30;
        public float tileElevationPerLevelUnits = 8f;
        public int generationsBeforeFirstTerrainStyleChange = 0;
        /// <summary>
        /// Like the other min/max pairs in this asset, these are independent fields; keeping min at
        /// or below max is left to whoever edits the asset.
        /// </summary>
        public int minGenerationsBeforeTerrainStyleChange = 12;
        public int maxGenerationsBeforeTerrainStyleChange = 17;
        public float terrainPreStartScaleY = 1f;
        public float terrainPostStartScaleY = 1f;
        public float terrainMinScaleY = 1f;
        public float terrainMaxScaleY = 1f;
        public float terrainVariationScaleY = 0.2f;
        public float preStartPerlinScale = 1f;
        public float postStartPerlinScale = 1f;
        public float minPerlinScale = 0.25f;
        public float maxPerlinScale = 3f;

        [Reorderable]
        public GameObjectList terrainTiles;

        [Reorderable]
        public GameObjectList cliffTiles;

        [Reorderable]
        public MaterialList terrainMaterials;

        [Reorderable]
        public MaterialList cliffMaterials;

        [Space(10)]
        [Header("Harvestables")]
        [Reorderable]
        public TerrainHarvestableList harvestables;

        [Reorderable]
        public FlightPathHarvestableList flightPathHarvestables;

        [Header("Decorations")]
        [Space(10)]
        [Reorderable]
        public TerrainDecorationList decorations;

        /// <summary>
        /// Clouds and Vistas are single serializable objects rather than lists, so a zone carries
        /// one settings block of each.
        /// </summary>
        public Clouds clouds;

        [Header("Vistas")]
        [Space(10)]
        public Vistas vistas;

        [Space(10)]
        [Header("Locations")]
        public bool specialStartLocation = false;
        /// <summary>
        /// No initializer, so it starts at (0, 0, 0). The generationsBetweenLocations fields below
        /// likewise start at 0.
        /// </summary>
        public Vector3Int startLocationGridOffset;
        public bool specialSecondLocation;
        public bool cliffAfterFirstLocation;
        public int generationsBetweenLocationsStart;
        public int generationsBetweenLocationsIncrease;
        public int generationsBetweenLocationsMaximum;
        public int generationsBetweenFirstAndSecondLocations;

        [Reorderable]
        public TerrainLocationList fixedLocations;

        [Reorderable]
        public TerrainLocationList randomLocations;

        [Reorderable]
        public LocationCadenceList locationCadence;

        [Space(10)]
        [Header("Loot")]
        public float itemBufferPercent;

        /// <summary>
        /// One terrain harvestable kind. It gives per-tile averages both as a min/max range and as
        /// separate pre-start and post-start values, plus a scale range. maxY defaults to 1 and
        /// sinkDistance to 0.1.
        /// </summary>
        [System.Serializable]
        public class TerrainHarvestable
        {
            [Reorderable]
            public GameObjectList harvestablePrefabs;

            public float minAveragePerTile;
            public float maxAveragePerTile;
            public float preStartAveragePerTile;
            public float postStartAveragePerTile;

            public bool randomPlacement;

            public float minScale = 1f;
            public float maxScale = 1f;

            public float maxY = 1f;
            public float sinkDistance = 0.1f;
            /// <summary>
            /// Defaults to -1, the only negative default among these nested classes.
            /// </summary>
            public int linkedToHarvestable = -1;
        }

        /// <summary>
        /// Counts and distances here are ints, unlike the float per-tile averages of
        /// TerrainHarvestable.
        /// </summary>
        [System.Serializable]
        public class FlightPathHarvestable
        {
            [Reorderable]
            public GameObjectList harvestablePrefabs;

            public int spawnAfterLocationIndex;
            public int maxDistanceFromFlightPath;
            public int minNumBetweenLocations;
            public int maxNumBetweenLocations;
            public float minScale = 1f;
            public float maxScale = 1f;

            public float maxY = 1f;
            public float sinkDistance = 0.1f;
        }

        /// <summary>
        /// Same fields as TerrainHarvestable, except it adds combineMeshes, has no
        /// linkedToHarvestable, and sinkDistance defaults to 0.05 instead of 0.1.
        /// </summary>
        [System.Serializable]
        public class TerrainDecoration
        {
            [Reorderable]
            public GameObjectList decorationPrefabs;

            public float minAveragePerTile;
            public float maxAveragePerTile;
            public float preStartAveragePerTile;
            public float postStartAveragePerTile;

            public bool randomPlacement;
            public bool combineMeshes;

            public float minScale = 1f;
            public float maxScale = 1f;

            public float maxY = 1f;
            public float sinkDistance = 0.05f;
        }

        /// <summary>
        /// Unlike the other spawn settings, minScale and maxScale have no initializer here and
        /// start at 0.
        /// </summary>
        [System.Serializable]
        public class Vistas
        {
            [Reorderable]
            public GameObjectList vistaPrefabs;

            public float minSpawnChance;
            public float maxSpawnChance;
            public float minScale;
            public float maxScale;
        }

        /// <summary>
        /// spawnLocations is a plain int array, not a Reorderable list. cloudHeight defaults to
        /// 100.
        /// </summary>
        [System.Serializable]
        public class Clouds
        {
            [Reorderable]
            public GameObjectList cloudPrefabs;

            public int[] spawnLocations;

            public float minAveragePerTile;
            public float maxAveragePerTile;
            public float preStartAveragePerTile;
            public float postStartAveragePerTile;

            public bool randomPlacement;

            public float minScale = 1f;
            public float maxScale = 1f;
            public float cloudHeight = 100f;
        }

        /// <summary>
        /// size defaults to (2, 0, 2) and terrainScale to 1. lootAmount starts at 0 unless set,
        /// which is not a named LocationType.
        /// </summary>
        [System.Serializable]
        public class TerrainLocation
        {
            public string name;

            public LocationType lootAmount;

            public Vector3Int size = new Vector3Int(2, 0, 2);
            public float terrainScale = 1f;

            public int fixedIndex;

            public bool spawnOnGoalLine;
            public int fixedOffsetRelativeToGoal;
        }

        /// <summary>
        /// Bundles alert settings, a multi-line exit message, loot size, harvestable exclusions and
        /// required loot. trapsPercentToKeep defaults to 0.5 and addBufferLoot to true.
        /// </summary>
        [System.Serializable]
        public class LocationCadence
        {
            public string name;
            public bool fixedLocation;

            public LocationAlertSettings alertSettings;

            [Multiline]
            public string locationExitMessage;

            public LocationType locationLootAmount;

            [Reorderable]
            public DsItemDefinitionList excludeHarvestablesFor;

            [Reorderable]
            public LootRequirementList loot;

            public float trapsPercentToKeep = 0.5f;
            public bool addBufferLoot = true;
        }

        /// <summary>
        /// Defaults: 20 before the first alert check and 10 between checks, with a 0.05 first
        /// chance rising by 0.1 each time. This class does not fix the units.
        /// </summary>
        [System.Serializable]
        public class LocationAlertSettings
        {
            public bool canAlert = true;
            public bool canAlertOnlyAfterFirstSpawn;
            public bool canDesertSpawn = true;

            public string onSpawnMessage;

            public float delayBeforeFirstAlertCheck = 20f;
            public float alertCheckInterval = 10f;
            public float firstAlertCheckChance = 0.05f;
            public float alertCheckChanceIncrease = 0.1f;
        }

        /// <summary>
        /// Holds both an item definition and a recipe. count and chance default to 1; nothing here
        /// picks which of the two is used.
        /// </summary>
        [System.Serializable]
        public class LootRequirement
        {
            public DsItemDefinition itemDefinition;
            public Recipe recipe;
            public bool mustBeSpecificItem;
            public bool dontUseContainers;

            public int count = 1;
            public float chance = 1f;
        }

        /// <summary>
        /// Each list is a concrete subclass of ReorderableArray&lt;T&gt;, giving the field a
        /// non-generic type that Unity can serialize and the Reorderable drawer can display.
        /// </summary>
        [System.Serializable]
        public class TerrainHarvestableList : ReorderableArray<TerrainHarvestable> { }

        [System.Serializable]
        public class FlightPathHarvestableList : ReorderableArray<FlightPathHarvestable> { }

        [System.Serializable]
        public class TerrainDecorationList : ReorderableArray<TerrainDecoration> { }

        [System.Serializable]
        public class MaterialList : ReorderableArray<Material> { }

        [System.Serializable]
        public class TerrainLocationList : ReorderableArray<TerrainLocation> { }

        [System.Serializable]
        public class LocationCadenceList : ReorderableArray<LocationCadence> { }

        [System.Serializable]
        public class DsItemDefinitionList : ReorderableArray<DsItemDefinition> { }

        [System.Serializable]
        public class LootRequirementList : ReorderableArray<LootRequirement> { }
    }
}
