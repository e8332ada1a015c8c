using System;
using System.Collections.Generic;
using System.Linq;
using Devdog.General2;
using Devdog.Rucksack.Database;
using Devdog.Rucksack.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    /// <summary>
    /// The airship's build grid and build log. Every structure, appliance and decoration is a
    /// network-spawned part under the airship's container child, with an AirshipPart holding its
    /// build log entry. Cells are in the airship's local space: a cell owns its floor, the wall on
    /// its low-x face (XWall), the wall on its low-z face (ZWall) and its inner space (a ramp).
    /// </summary>
    public class AirshipStructure : NetworkBehaviour
    {
        public enum Structures
        {
            None,
            Platform,
            Descender,
            Wall,
            Guardrail,
            Ramp,
            Stairs,
            LatticePlatform,
            LeavesPlatform,
            LatticeWall,
            LeavesWall,
        }

        public enum Appliances
        {
            None,
            Burner,
            Workbench,
            Blacksmith,
            Smelter,
            Grill,
            Lab,
            SmallStorage,
            MediumStorage,
        }

        /// <summary>
        /// One built part, in build order; enough to build it again when a game is loaded.
        /// Structures keep their cell, spot and direction; appliances and decorations keep their
        /// position and rotation in the airship's local space and the part they stand on.
        /// </summary>
        [Serializable]
        public class BuildLog
        {
            public Structures structureType;
            public Appliances applianceType;
            public Guid decorationDefinitionID;
            public bool isSupport;
            public int x, y, z;
            public StructureSpaceDefinition.SpaceSpot spot;
            public StructureSpaceDefinition.Direction innerDirection;
            public Vector3 modelRotation;
            public Vector3 localPosition;
            public Vector3 euler;
            /// <summary>
            /// Index in the saved build log of the part this one stands on, or -1; set by GetBuildLog.
            /// </summary>
            public int supportIndex = -1;
            public DsGameSaver.SavedItem[] storageItems;
            [NonSerialized] public BuildLog support;
        }

        /// <summary>
        /// Indexed by the Structures and Appliances values.
        /// </summary>
        public GameObject[] structurePrefabs;
        public GameObject[] appliancePrefabs;
        public string containerName = "Parts";
        /// <summary>
        /// Cells for floors and ramps; walls also take the far faces, at x == gridSize.x or
        /// z == gridSize.z.
        /// </summary>
        public Vector3Int gridSize = new Vector3Int(11, 9, 11);
        /// <summary>
        /// The cell whose centre is the airship's local origin.
        /// </summary>
        public Vector3Int originCell = new Vector3Int(5, 4, 5);
        public Vector3 cellSize = new Vector3(2f, 2f, 2f);

        private StructureSpaceDefinition[,,] spaces;
        private List<AirshipPart> parts = new List<AirshipPart>();

        private void Awake()
        {
            spaces = new StructureSpaceDefinition[gridSize.x + 1, gridSize.y, gridSize.z + 1];
        }

        /// <summary>
        /// Fresh games are built by AirshipBuilder; a loaded game rebuilds the vessel from the
        /// saved build log here, before AirshipController.Start restores its fuel.
        /// </summary>
        public override void OnStartServer()
        {
            if (DsGameSettings.isLoadingGame)
            {
                Rebuild(DsGameSettings.gameSaver.AirshipData.buildLog);
            }
        }

        public GameObject GetStructurePrefab(Structures structure)
        {
            return structurePrefabs[(int)structure];
        }

        public GameObject GetAppliancePrefab(Appliances appliance)
        {
            return appliancePrefabs[(int)appliance];
        }

        public Vector3Int ToGridPosition(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            return new Vector3Int(Mathf.FloorToInt(local.x / cellSize.x + 0.5f) + originCell.x,
                Mathf.FloorToInt(local.y / cellSize.y + 0.5f) + originCell.y,
                Mathf.FloorToInt(local.z / cellSize.z + 0.5f) + originCell.z);
        }

        /// <summary>
        /// Spots are at mid-height of the cell: the centre for Floor and Inner, the face centre
        /// for walls. The floor surface is half a cell lower.
        /// </summary>
        public Vector3 ToWorldPosition(int x, int y, int z, StructureSpaceDefinition.SpaceSpot spot)
        {
            return transform.TransformPoint(ToLocalPosition(x, y, z, spot));
        }

        /// <summary>
        /// A wall faces along z on a ZWall and along x on an XWall.
        /// </summary>
        public Quaternion ToWorldRotation(StructureSpaceDefinition.SpaceSpot spot)
        {
            return spot == StructureSpaceDefinition.SpaceSpot.XWall ? transform.rotation * Quaternion.Euler(0f, 90f, 0f) : transform.rotation;
        }

        /// <summary>
        /// The cell near the point, one step around it at most, where a platform can go and whose
        /// floor is closest; the point's own cell if there is none.
        /// </summary>
        public Vector3Int GetClosestGridPlatform(Vector3 worldPosition)
        {
            Vector3Int cell = ToGridPosition(worldPosition);
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            Vector3Int closest = cell;
            float closestDistance = float.MaxValue;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        Vector3Int candidate = cell + new Vector3Int(dx, dy, dz);
                        if (!CanBuild(candidate, StructureSpaceDefinition.SpaceSpot.Floor, StructureSpaceDefinition.Direction.None))
                        {
                            continue;
                        }
                        Vector3 floor = ToLocalPosition(candidate.x, candidate.y, candidate.z, StructureSpaceDefinition.SpaceSpot.Floor) - new Vector3(0f, cellSize.y / 2f, 0f);
                        float distance = Vector3.Distance(floor, local);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closest = candidate;
                        }
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// The nearest of the four wall faces of the point's cell.
        /// </summary>
        public Vector3Int GetClosestGridWall(Vector3 worldPosition, out StructureSpaceDefinition.SpaceSpot spot)
        {
            Vector3Int cell = ToGridPosition(worldPosition);
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            Vector3Int[] cells = { cell, cell + new Vector3Int(1, 0, 0), cell, cell + new Vector3Int(0, 0, 1) };
            StructureSpaceDefinition.SpaceSpot[] spots = { StructureSpaceDefinition.SpaceSpot.XWall, StructureSpaceDefinition.SpaceSpot.XWall,
                StructureSpaceDefinition.SpaceSpot.ZWall, StructureSpaceDefinition.SpaceSpot.ZWall };
            int closest = 0;
            for (int i = 1; i < cells.Length; i++)
            {
                if (Vector3.Distance(ToLocalPosition(cells[i].x, cells[i].y, cells[i].z, spots[i]), local) <
                    Vector3.Distance(ToLocalPosition(cells[closest].x, cells[closest].y, cells[closest].z, spots[closest]), local))
                {
                    closest = i;
                }
            }
            spot = spots[closest];
            return cells[closest];
        }

        public bool IsInBounds(Vector3Int cell)
        {
            return cell.x >= 0 && cell.y >= 0 && cell.z >= 0 &&
                   cell.x < spaces.GetLength(0) && cell.y < spaces.GetLength(1) && cell.z < spaces.GetLength(2);
        }

        /// <summary>
        /// The spot must be in bounds and free, and supported: a platform next to a platform (a
        /// descender also right below one), a guardrail on a platform beside it, a wall on or
        /// under one, a ramp on its cell's platform or leading up to the platform it faces.
        /// </summary>
        public bool CanBuild(Vector3Int cell, StructureSpaceDefinition.SpaceSpot spot, StructureSpaceDefinition.Direction direction)
        {
            if (!IsInBounds(cell))
            {
                return false;
            }
            StructureSpaceDefinition space = spaces[cell.x, cell.y, cell.z];
            bool rim = cell.x == gridSize.x || cell.z == gridSize.z;
            switch (spot)
            {
                case StructureSpaceDefinition.SpaceSpot.Floor:
                    if (rim || space.hasFloor) return false;
                    break;
                case StructureSpaceDefinition.SpaceSpot.Inner:
                    if (rim || space.hasInner) return false;
                    break;
                case StructureSpaceDefinition.SpaceSpot.XWall:
                    if (space.hasXWall) return false;
                    break;
                case StructureSpaceDefinition.SpaceSpot.ZWall:
                    if (space.hasZWall) return false;
                    break;
            }
            return IsSupported(cell.x, cell.y, cell.z, spot, direction);
        }

        [Server]
        public void Server_BuildSupport(int x, int y, int z, Structures structure)
        {
            BuildStructure(new BuildLog { structureType = structure, isSupport = true, x = x, y = y, z = z,
                spot = StructureSpaceDefinition.SpaceSpot.Floor, innerDirection = StructureSpaceDefinition.Direction.None });
        }

        [Server]
        public void Server_BuildStructure(Structures structure, int x, int y, int z, StructureSpaceDefinition.SpaceSpot spot,
            StructureSpaceDefinition.Direction innerDirection, Vector3 modelRotation)
        {
            BuildStructure(new BuildLog { structureType = structure, x = x, y = y, z = z, spot = spot,
                innerDirection = innerDirection, modelRotation = modelRotation });
        }

        /// <summary>
        /// On the structure at the given cell and spot. The position is in the airship's local
        /// space, the euler angles a world rotation.
        /// </summary>
        [Server]
        public void Server_BuildAppliance(Appliances appliance, Vector3 localPosition, Vector3 euler, int x, int y, int z, StructureSpaceDefinition.SpaceSpot spot)
        {
            AirshipPart support = parts.FirstOrDefault(p => p.buildLogItem.structureType != Structures.None && p.buildLogItem.spot == spot &&
                                                            p.buildLogItem.x == x && p.buildLogItem.y == y && p.buildLogItem.z == z);
            BuildAppliance(new BuildLog { applianceType = appliance, localPosition = localPosition, euler = ToLocalEuler(euler) }, support);
        }

        [Server]
        public void Server_BuildAppliance(Appliances appliance, Vector3 localPosition, Vector3 euler, GameObject targetPart)
        {
            BuildAppliance(new BuildLog { applianceType = appliance, localPosition = localPosition, euler = ToLocalEuler(euler) },
                targetPart.GetComponent<AirshipPart>());
        }

        [Server]
        public void Server_BuildDecoration(DsItemDefinition decoration, Vector3 localPosition, Vector3 euler, GameObject targetPart)
        {
            BuildDecoration(new BuildLog { decorationDefinitionID = decoration.ID, localPosition = localPosition, euler = ToLocalEuler(euler) },
                decoration, targetPart.GetComponent<AirshipPart>());
        }

        /// <summary>
        /// Removes the part and its cell entry; the CanDeconstruct checks come first.
        /// </summary>
        [Server]
        public void Server_Deconstruct(AirshipPart part)
        {
            if (part.buildLogItem.structureType != Structures.None)
            {
                SetSpace(part.buildLogItem, false);
            }
            parts.Remove(part);
            NetworkServer.Destroy(part.gameObject);
        }

        /// <summary>
        /// A platform can go unless it is the support, something stands on it, a wall or ramp
        /// rests on it alone, or other platforms would lose their link to the support.
        /// </summary>
        public bool CanDeconstructPlatform(AirshipPart part)
        {
            BuildLog log = part.buildLogItem;
            if (log.isSupport || IsSupporting(log))
            {
                return false;
            }
            SetSpace(log, false);
            bool canDeconstruct = AllFloorsLinkedToSupport() && parts.All(p => p == part || p.buildLogItem.structureType == Structures.None ||
                p.buildLogItem.spot == StructureSpaceDefinition.SpaceSpot.Floor ||
                IsSupported(p.buildLogItem.x, p.buildLogItem.y, p.buildLogItem.z, p.buildLogItem.spot, p.buildLogItem.innerDirection));
            SetSpace(log, true);
            return canDeconstruct;
        }

        public bool CanDeconstructWall(AirshipPart part)
        {
            return !IsSupporting(part.buildLogItem);
        }

        public bool CanDeconstructAppliance(AirshipPart part)
        {
            return !IsSupporting(part.buildLogItem);
        }

        /// <summary>
        /// The build log in build order, with each storage appliance's items.
        /// </summary>
        public BuildLog[] GetBuildLog()
        {
            BuildLog[] buildLog = new BuildLog[parts.Count];
            for (int i = 0; i < parts.Count; i++)
            {
                BuildLog log = parts[i].buildLogItem;
                log.supportIndex = parts.FindIndex(p => log.support != null && p.buildLogItem == log.support);
                DsItemCollectionCreator storage = parts[i].GetComponent<DsItemCollectionCreator>();
                if (storage != null)
                {
                    log.storageItems = DsGameSaver.GetCollectionData(storage.collection);
                }
                buildLog[i] = log;
            }
            return buildLog;
        }

        public bool HasItemInStorage(UnityItemDefinition definition)
        {
            foreach (AirshipPart part in parts)
            {
                DsItemCollectionCreator storage = part.GetComponent<DsItemCollectionCreator>();
                if (storage != null && storage.collection.GetAll().Any(i => i.itemDefinition.ID == definition.ID))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasDecoration(UnityItemDefinition definition)
        {
            return parts.Any(p => p.buildLogItem.decorationDefinitionID == definition.ID);
        }

        /// <summary>
        /// Builds each entry in order, so a part's support is built before it.
        /// </summary>
        private void Rebuild(BuildLog[] buildLog)
        {
            List<AirshipPart> built = new List<AirshipPart>();
            foreach (BuildLog log in buildLog)
            {
                AirshipPart support = log.supportIndex >= 0 ? built[log.supportIndex] : null;
                if (log.structureType != Structures.None)
                {
                    built.Add(BuildStructure(log));
                }
                else if (log.applianceType != Appliances.None)
                {
                    built.Add(BuildAppliance(log, support));
                }
                else
                {
                    DsItemDefinition decoration = (DsItemDefinition)DsGameSettings.ItemDefinitionDatabase.Get(new Identifier(log.decorationDefinitionID)).result;
                    built.Add(BuildDecoration(log, decoration, support));
                }
            }
        }

        private AirshipPart BuildStructure(BuildLog log)
        {
            SetSpace(log, true);
            return BuildPart(GetStructurePrefab(log.structureType), ToWorldPosition(log.x, log.y, log.z, log.spot), ToWorldRotation(log.spot), log);
        }

        private AirshipPart BuildAppliance(BuildLog log, AirshipPart support)
        {
            log.support = support != null ? support.buildLogItem : null;
            return BuildPart(GetAppliancePrefab(log.applianceType), transform.TransformPoint(log.localPosition), transform.rotation * Quaternion.Euler(log.euler), log);
        }

        private AirshipPart BuildDecoration(BuildLog log, DsItemDefinition decoration, AirshipPart support)
        {
            log.support = support != null ? support.buildLogItem : null;
            return BuildPart(((ToolDefinition)decoration).DecorationModel, transform.TransformPoint(log.localPosition), transform.rotation * Quaternion.Euler(log.euler), log);
        }

        /// <summary>
        /// The part is set up before it is spawned: AirshipPart.OnStartClient reparents it and
        /// turns its model from these values, and saved storage contents go in before the
        /// collection starts.
        /// </summary>
        private AirshipPart BuildPart(GameObject prefab, Vector3 position, Quaternion rotation, BuildLog log)
        {
            GameObject partObject = Instantiate(prefab, position, rotation, transform.Find(containerName));
            AirshipPart part = partObject.GetOrAddComponent<AirshipPart>();
            part.NetworkairshipNetId = netId;
            part.NetworkcontainerName = containerName;
            part.NetworkmodelRotation = log.modelRotation;
            if (log.isSupport)
            {
                part.NetworknoDeconstruction = true;
            }
            part.buildLogItem = log;
            if (log.storageItems != null && log.storageItems.Length > 0)
            {
                DsUNetItemCollectionGenerator generator = partObject.GetOrAddComponent<DsUNetItemCollectionGenerator>();
                foreach (DsGameSaver.SavedItem item in log.storageItems)
                {
                    generator.AddItem(DsGameSettings.ItemDefinitionDatabase.Get(new Identifier(item.definitionID)).result, item.amount, item.slot);
                }
            }
            NetworkServer.Spawn(partObject);
            parts.Add(part);
            return part;
        }

        private Vector3 ToLocalEuler(Vector3 worldEuler)
        {
            return (Quaternion.Inverse(transform.rotation) * Quaternion.Euler(worldEuler)).eulerAngles;
        }

        private Vector3 ToLocalPosition(int x, int y, int z, StructureSpaceDefinition.SpaceSpot spot)
        {
            Vector3 center = Vector3.Scale(new Vector3(x - originCell.x, y - originCell.y, z - originCell.z), cellSize);
            if (spot == StructureSpaceDefinition.SpaceSpot.XWall)
            {
                center.x -= cellSize.x / 2f;
            }
            else if (spot == StructureSpaceDefinition.SpaceSpot.ZWall)
            {
                center.z -= cellSize.z / 2f;
            }
            return center;
        }

        private void SetSpace(BuildLog log, bool isBuilt)
        {
            StructureSpaceDefinition space = spaces[log.x, log.y, log.z];
            space.x = log.x;
            space.y = log.y;
            space.z = log.z;
            switch (log.spot)
            {
                case StructureSpaceDefinition.SpaceSpot.Floor:
                    space.hasFloor = isBuilt;
                    space.hasDescender = isBuilt && log.innerDirection == StructureSpaceDefinition.Direction.Downwards;
                    space.isSupport = isBuilt && log.isSupport;
                    break;
                case StructureSpaceDefinition.SpaceSpot.XWall:
                    space.hasXWall = isBuilt;
                    break;
                case StructureSpaceDefinition.SpaceSpot.ZWall:
                    space.hasZWall = isBuilt;
                    break;
                case StructureSpaceDefinition.SpaceSpot.Inner:
                    space.hasInner = isBuilt;
                    space.innerDirection = isBuilt ? log.innerDirection : StructureSpaceDefinition.Direction.None;
                    break;
            }
            space.isSet = space.hasFloor || space.hasXWall || space.hasZWall || space.hasInner;
            spaces[log.x, log.y, log.z] = space;
        }

        private bool HasFloor(int x, int y, int z)
        {
            return IsInBounds(new Vector3Int(x, y, z)) && spaces[x, y, z].hasFloor;
        }

        /// <summary>
        /// Direction Downwards marks descenders and guardrails.
        /// </summary>
        private bool IsSupported(int x, int y, int z, StructureSpaceDefinition.SpaceSpot spot, StructureSpaceDefinition.Direction direction)
        {
            bool downwards = direction == StructureSpaceDefinition.Direction.Downwards;
            switch (spot)
            {
                case StructureSpaceDefinition.SpaceSpot.Floor:
                    return HasFloor(x - 1, y, z) || HasFloor(x + 1, y, z) || HasFloor(x, y, z - 1) || HasFloor(x, y, z + 1) ||
                           (downwards && HasFloor(x, y + 1, z));
                case StructureSpaceDefinition.SpaceSpot.XWall:
                    return HasFloor(x, y, z) || HasFloor(x - 1, y, z) || (!downwards && (HasFloor(x, y + 1, z) || HasFloor(x - 1, y + 1, z)));
                case StructureSpaceDefinition.SpaceSpot.ZWall:
                    return HasFloor(x, y, z) || HasFloor(x, y, z - 1) || (!downwards && (HasFloor(x, y + 1, z) || HasFloor(x, y + 1, z - 1)));
                case StructureSpaceDefinition.SpaceSpot.Inner:
                    Vector3Int step = GetStep(direction);
                    return step != Vector3Int.zero && (HasFloor(x, y, z) || HasFloor(x + step.x, y + 1, z + step.z));
            }
            return false;
        }

        private static Vector3Int GetStep(StructureSpaceDefinition.Direction direction)
        {
            switch (direction)
            {
                case StructureSpaceDefinition.Direction.ZWards:
                    return new Vector3Int(0, 0, 1);
                case StructureSpaceDefinition.Direction.XWards:
                    return new Vector3Int(1, 0, 0);
                case StructureSpaceDefinition.Direction.NegZWards:
                    return new Vector3Int(0, 0, -1);
                case StructureSpaceDefinition.Direction.NegXWards:
                    return new Vector3Int(-1, 0, 0);
            }
            return Vector3Int.zero;
        }

        private bool IsSupporting(BuildLog log)
        {
            return parts.Any(p => p.buildLogItem.support == log);
        }

        /// <summary>
        /// Floods from the support floors through neighbouring floors, and between a descender
        /// and the floor right above it; true if every floor is reached.
        /// </summary>
        private bool AllFloorsLinkedToSupport()
        {
            bool[,,] reached = new bool[spaces.GetLength(0), spaces.GetLength(1), spaces.GetLength(2)];
            Queue<Vector3Int> queue = new Queue<Vector3Int>();
            foreach (StructureSpaceDefinition space in spaces)
            {
                if (space.hasFloor && space.isSupport)
                {
                    reached[space.x, space.y, space.z] = true;
                    queue.Enqueue(new Vector3Int(space.x, space.y, space.z));
                }
            }
            while (queue.Count > 0)
            {
                Vector3Int cell = queue.Dequeue();
                List<Vector3Int> linked = new List<Vector3Int> { cell + new Vector3Int(1, 0, 0), cell + new Vector3Int(-1, 0, 0),
                    cell + new Vector3Int(0, 0, 1), cell + new Vector3Int(0, 0, -1) };
                if (spaces[cell.x, cell.y, cell.z].hasDescender)
                {
                    linked.Add(cell + new Vector3Int(0, 1, 0));
                }
                if (IsInBounds(cell + new Vector3Int(0, -1, 0)) && spaces[cell.x, cell.y - 1, cell.z].hasDescender)
                {
                    linked.Add(cell + new Vector3Int(0, -1, 0));
                }
                foreach (Vector3Int next in linked)
                {
                    if (HasFloor(next.x, next.y, next.z) && !reached[next.x, next.y, next.z])
                    {
                        reached[next.x, next.y, next.z] = true;
                        queue.Enqueue(next);
                    }
                }
            }
            foreach (StructureSpaceDefinition space in spaces)
            {
                if (space.hasFloor && !reached[space.x, space.y, space.z])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
