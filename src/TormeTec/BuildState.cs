/*
 * Runs the player's build mode on an airship as a per-frame state. Each Tick reads input and then
 * refreshes a blueprint preview that follows the camera's aim, and a Build press turns that
 * preview into a build command on the owner. Platforms, walls and ramps snap to the airship grid
 * through AirshipStructure, while appliances and decorations snap to raycast hits on tagged
 * colliders. Deconstruction instead picks a part under the crosshair, vets it and needs two
 * presses on the same part. Preview state is shared across methods and reset through
 * ClearBlueprint and SetBuildingMode, and OnStateEnter must run first because it caches the
 * airship id and structure that the commands and grid lookups use.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using Devdog.Rucksack.Collections;
using Devdog.Rucksack.Items;

namespace TormeTec
{
    /// <summary>
    /// The generic argument makes owner a PlayerController; every preview, story message, material
    /// and network command in this state goes through that owner.
    /// </summary>
    public class BuildState : State<PlayerController>
    {
        /// <summary>
        /// None has no branch in UpdateBlueprint or BuildBlueprint, so in that mode Tick only
        /// clears the story message and handles the menu, exit and action bar keys.
        /// </summary>
        public enum BuildingMode { None, Platform, Wall, Ramp, Appliance, Decoration, Deconstruction };

        /// <summary>
        /// Compared with the requested mode in SetBuildingMode; a real change clears the preview
        /// and, for ramps, restarts the inner direction.
        /// </summary>
        private BuildingMode buildingMode;

        /// <summary>
        /// Cached in OnStateEnter and passed with every build command so the receiving side knows
        /// which airship to change.
        /// </summary>
        private NetworkInstanceId airshipNetId;
        /// <summary>
        /// Supplies grid conversion, bounds and CanBuild checks for platforms, walls and ramps.
        /// </summary>
        private AirshipStructure airshipStructure;

        // blueprint
        private GameObject blueprint;
        /// <summary>
        /// Hit point the appliance or decoration preview was created at; an exact Vector3
        /// comparison with each new hit point decides whether the preview is rebuilt, so any change
        /// in aim recreates it.
        /// </summary>
        private Vector3 blueprintPosition;
        /// <summary>
        /// Yaw for structure models, sent with the structure build command; kept inside (-360, 360)
        /// by UpdateStructureBlueprint and zeroed by SetBuildingMode.
        /// </summary>
        private Vector3 blueprintModelRotationAngles;
        /// <summary>
        /// Euler angles for appliances and decorations; they persist across preview rebuilds, so a
        /// turn chosen earlier survives moving the aim until SetBuildingMode zeroes them.
        /// </summary>
        private Vector3 blueprintRotationAngles;
        /// <summary>
        /// True while blueprint holds a displayed preview; Tick accepts a Build press for a preview
        /// only while this is set.
        /// </summary>
        private bool isShowingBlueprint;
        /// <summary>
        /// Grid cell of the shown structure preview; compared each frame with the newly computed
        /// target, and reset to zero by ClearBlueprint.
        /// </summary>
        private Vector3Int blueprintGridPosition;
        /// <summary>
        /// Set by UpdateBlueprintCollisionStatus; while true a Build press is ignored and the
        /// preview uses the blocked material.
        /// </summary>
        private bool blueprintCollision;
        /// <summary>
        /// Cell face or interior the shown structure occupies; a change in it forces the preview to
        /// be rebuilt.
        /// </summary>
        private StructureSpaceDefinition.SpaceSpot blueprintSpaceSpot;
        /// <summary>
        /// Orientation inside the cell: Downwards for descenders and guardrails, one of four
        /// horizontal directions for ramps; sent with the structure build command.
        /// </summary>
        private StructureSpaceDefinition.Direction blueprintInnerDirection;
        /// <summary>
        /// Degrees per second; at 60 frames per second a held rotate key turns an appliance or
        /// decoration by 3 degrees each frame.
        /// </summary>
        private float blueprintRotationSpeed = 180f;

        // appliances
        private AirshipPart targetPart;

        // deconstruction
        private int deconstructionMask;
        /// <summary>
        /// Part under the crosshair that passed every check in UpdateDeconstructionTarget this
        /// frame, or null; Tick deconstructs only when it is set.
        /// </summary>
        private AirshipPart deconstructionPart;
        /// <summary>
        /// Part picked by the first Build press and glowing red; a second press while aiming at the
        /// same part deconstructs it.
        /// </summary>
        private AirshipPart selectedDeconstructionPart;

        // building mode
        private int buildingIndex;

        // masks
        private int applianceSnapMask;
        /// <summary>
        /// Adds the Exact layer to the Airship layer used for appliances, so decorations can also
        /// land on colliders in that layer.
        /// </summary>
        private int decorationSnapMask;

        // delay states
        private bool justEnteredBuildMode;
        /// <summary>
        /// Set after building an appliance so the preview stays hidden until a newly computed spot
        /// is free of collisions.
        /// </summary>
        private bool justBuiltAppliance;

        /// <summary>
        /// Starts in platform mode with the first platform recipe.
        /// </summary>
        public BuildState(PlayerController owner)
            : this(owner, BuildingMode.Platform, 0)
        {
        }

        /// <summary>
        /// Layer masks are resolved by name once here; mode and index are only stored and take
        /// effect through SetBuildingMode when the state is entered.
        /// </summary>
        public BuildState(PlayerController owner, BuildingMode mode, int index)
            : base(owner)
        {
            applianceSnapMask = LayerMask.GetMask("Airship");
            decorationSnapMask = LayerMask.GetMask("Airship", "Exact");
            // Deconstruction also hits the Interactive Exact layer, which neither snap mask
            // includes.
            deconstructionMask = LayerMask.GetMask("Airship", "Exact", "Interactive Exact");

            this.buildingMode = mode;
            this.buildingIndex = index;
        }

        /// <summary>
        /// Expects the player to be on an airship: CurrentAirship and its NetworkIdentity and
        /// AirshipStructure components are used directly.
        /// </summary>
        public override void OnStateEnter()
        {
            base.OnStateEnter();

            AirshipController airship = owner.CurrentAirship;
            airshipNetId = airship.GetComponent<NetworkIdentity>().netId;
            airshipStructure = airship.GetComponent<AirshipStructure>();

            justEnteredBuildMode = true;
            justBuiltAppliance = false;
            targetPart = null;
            deconstructionPart = null;
            selectedDeconstructionPart = null;

            // The mode equals the stored one, so SetBuildingMode takes its same-mode branch: it
            // keeps the index, clears any old preview and sets the one-tick input delay.
            SetBuildingMode(buildingMode, buildingIndex);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // StopDeconstructionGlow must run before the selection is nulled, because it finds the
            // renderers through selectedDeconstructionPart; the other order would leave the part
            // glowing.
            ClearBlueprint();
            StopDeconstructionGlow();
            targetPart = null;
            deconstructionPart = null;
            selectedDeconstructionPart = null;
        }

        public override void Tick()
        {
            // While the owner is busy interacting, neither input nor preview updates run, so the
            // preview stays where it was.
            if (owner.IsBusyInteracting)
            {
                return;
            }

            if (!justEnteredBuildMode) // to prevent using your action item right at the start of building
            {
                // Action bar keys are read first, and the exiting check right after keeps a slot
                // that left this state from also triggering a build.
                UseActionBarSlot();

                // The action you clicked may have made you exit build mode
                if (exiting)
                {
                    return;
                }

                // Resetting the appliance flag lets a preview appear at once when the player
                // returns from the menu.
                if (Input.GetButtonDown("Build Mode")) // back to regular mode
                {
                    justBuiltAppliance = false;
                    owner.ShowBuildMenu();

                    return;
                }

                // A colliding preview doesn't consume the press; it falls through to the later
                // checks, none of which act on the Build key outside deconstruction mode.
                if (isShowingBlueprint && !blueprintCollision && Input.GetButtonDown("Build")) // build blueprint
                {
                    BuildBlueprint();

                    return;
                }

                // Deconstruction mode never shows a blueprint, so the branch above can't take this
                // press; deconstructionPart is non-null only when UpdateDeconstructionTarget
                // accepted a part on an earlier tick.
                if (buildingMode == BuildingMode.Deconstruction && Input.GetButtonDown("Build") && deconstructionPart != null) // delete
                {
                    DoDeconstruction();

                    return;
                }

                if (Input.GetButtonDown("Exit Build Mode")) // exit build mode
                {
                    owner.UnequipCurrentTool(true);

                    return;
                }
            }
            else
            {
                // Cleared here so only one tick is skipped; this tick still falls through to
                // refresh the preview below.
                justEnteredBuildMode = false;

                // there's the occasional stutter where the tick gets called again even after exit was set to true
                if (exiting)
                {
                    return;
                }
            }

            // Structures turn once per key press, while appliances and rotatable decorations turn
            // continuously while the key is held; clockwise wins when both keys are down.
            bool allowRotation = false;
            bool rotationDirection = false;
            if (isShowingBlueprint)
            {
                // check if appliance is of a type that can rotate
                bool applianceRotate = buildingMode == BuildingMode.Appliance;
                if (!applianceRotate)
                {
                    // Wall decorations are left out, so they only get the per-press check, and
                    // UpdateDecorationBlueprint ignores rotation for them anyway.
                    applianceRotate = buildingMode == BuildingMode.Decoration &&
                                      (owner.CurrentTool.ToolDefinition.ToolType == ToolType.Decoration ||
                                      owner.CurrentTool.ToolDefinition.ToolType == ToolType.SurfaceDecoration);
                }

                // check for rotation
                if ((applianceRotate && Input.GetButton("Rotate Blueprint")) || Input.GetButtonDown("Rotate Blueprint")) // rotate clockwise
                {
                    allowRotation = true;
                    rotationDirection = true;
                }
                else if ((applianceRotate && Input.GetButton("Rotate Blueprint Anticlockwise")) || Input.GetButtonDown("Rotate Blueprint Anticlockwise")) // rotate anticlockwise
                {
                    allowRotation = true;
                    rotationDirection = false;
                }
            }

            // Runs on every tick that gets this far, including the first after entering, even when
            // no rotation was requested.
            UpdateBlueprint(allowRotation, rotationDirection);
        }

        /// <summary>
        /// Nothing in build mode uses the physics step; all raycasts and overlap checks run from
        /// Tick.
        /// </summary>
        public override void FixedTick()
        {
        }

        /// <summary>
        /// Only the first pressed key in the order 1 to 10 counts, mapping to slot indices 0 to 9;
        /// with no key pressed slotIndex stays -1 and no slot is used.
        /// </summary>
        private void UseActionBarSlot()
        {
            int slotIndex = -1;

            if (Input.GetButtonDown("Action Bar 1"))
            {
                slotIndex = 0;
            }
            else if (Input.GetButtonDown("Action Bar 2"))
            {
                slotIndex = 1;
            }
            else if (Input.GetButtonDown("Action Bar 3"))
            {
                slotIndex = 2;
            }
            else if (Input.GetButtonDown("Action Bar 4"))
            {
                slotIndex = 3;
            }
            else if (Input.GetButtonDown("Action Bar 5"))
            {
                slotIndex = 4;
            }
            else if (Input.GetButtonDown("Action Bar 6"))
            {
                slotIndex = 5;
            }
            else if (Input.GetButtonDown("Action Bar 7"))
            {
                slotIndex = 6;
            }
            else if (Input.GetButtonDown("Action Bar 8"))
            {
                slotIndex = 7;
            }
            else if (Input.GetButtonDown("Action Bar 9"))
            {
                slotIndex = 8;
            }
            else if (Input.GetButtonDown("Action Bar 10"))
            {
                slotIndex = 9;
            }

            if (slotIndex >= 0)
            {
                owner.UseActionBarSlot(slotIndex);
            }
        }

        /// <summary>
        /// Resets every per-target value and forces a one-tick input delay. Both branches store the
        /// new index and clear the preview; only a real mode change also updates buildingMode and,
        /// for ramps, restarts the inner direction at ZWards. Rotation angles are zeroed in both
        /// cases, so a newly chosen recipe starts unrotated.
        /// </summary>
        public void SetBuildingMode(BuildingMode mode, int startingIndex = 0)
        {
            justEnteredBuildMode = true;
            blueprintModelRotationAngles = Vector3.zero;
            blueprintRotationAngles = Vector3.zero;

            targetPart = null;
            deconstructionPart = null;
            // The glow is removed while selectedDeconstructionPart still points at the part;
            // nulling it first would leave the glow on.
            StopDeconstructionGlow();
            selectedDeconstructionPart = null;

            if (mode != this.buildingMode) // switching from one building mode to another
            {
                this.buildingIndex = startingIndex;
                this.buildingMode = mode;

                ClearBlueprint();

                // Reached only on a switch into Ramp mode; a state constructed in Ramp mode takes
                // the other branch from OnStateEnter and keeps its earlier direction, and
                // GetStructureBlueprintTarget treats None as XWards.
                if (mode == BuildingMode.Ramp)
                {
                    blueprintInnerDirection = StructureSpaceDefinition.Direction.ZWards;
                }
            }
            else // selecting a different structure of the current building mode
            {
                this.buildingIndex = startingIndex;

                ClearBlueprint();
            }
        }

        /// <summary>
        /// Asks the owner to remove the preview object and resets preview tracking;
        /// blueprintPosition, blueprintSpaceSpot and the rotation angles are left as they were.
        /// </summary>
        private void ClearBlueprint()
        {
            owner.RemoveBlueprint(blueprint);
            isShowingBlueprint = false;
            blueprintGridPosition = Vector3Int.zero;
            blueprint = null;
            blueprintCollision = false;
        }

        /// <summary>
        /// Clears the story message every tick, so a message only stays visible while the mode's
        /// update keeps setting it.
        /// </summary>
        private void UpdateBlueprint(bool rotate, bool rotationDirection)
        {
            owner.SetStoryMessage(string.Empty);

            if (buildingMode == BuildingMode.Appliance)
            {
                UpdateApplianceBlueprint(rotate, rotationDirection);
            }
            else if (buildingMode == BuildingMode.Decoration)
            {
                UpdateDecorationBlueprint(rotate, rotationDirection);
            }
            else if (buildingMode == BuildingMode.Deconstruction)
            {
                UpdateDeconstructionTarget();
            }
            else if (buildingMode == BuildingMode.Platform || buildingMode == BuildingMode.Ramp || buildingMode == BuildingMode.Wall)
            {
                UpdateStructureBlueprint(rotate, rotationDirection);
            }
        }

        /// <summary>
        /// Sends the placement stored by the latest update to the owner's command methods, so it
        /// relies on Tick calling it only while a preview is showing and not colliding.
        /// </summary>
        private void BuildBlueprint()
        {
            switch (buildingMode)
            {
                case BuildingMode.Platform: // platforms and ramps
                case BuildingMode.Wall:
                case BuildingMode.Ramp:
                    owner.CallCmd_BuildStructure(buildingIndex, airshipNetId, blueprintSpaceSpot, blueprintInnerDirection, blueprintGridPosition.x, blueprintGridPosition.y, blueprintGridPosition.z, blueprintModelRotationAngles);

                    break;
                case BuildingMode.Appliance: // appliances
                    // Appliances send the preview transform's local position rather than the
                    // stored hit point, together with the part they were placed on.
                    owner.CallCmd_BuildAppliance(buildingIndex, airshipNetId, blueprint.transform.localPosition, blueprintRotationAngles, targetPart.gameObject);
                    // Makes the next UpdateApplianceBlueprint drop this preview and hide new ones
                    // until a collision-free spot appears.
                    justBuiltAppliance = true;

                    break;
                case BuildingMode.Decoration:
                    // Decorations send no recipe index, only position, rotation and the part they
                    // sit on.
                    owner.CallCmd_BuildDecoration(airshipNetId, blueprint.transform.localPosition, blueprintRotationAngles, targetPart.gameObject);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tests each collider of the preview as an oriented box and stops at the first blocking
        /// overlap. Appliances and decorations are blocked by any overlap; structures only by
        /// colliders not tagged as one of the other two structure kinds. Materials are swapped only
        /// when the result changes.
        /// </summary>
        private void UpdateBlueprintCollisionStatus()
        {
            bool wasCollision = blueprintCollision;
            blueprintCollision = false;

            // Covers the airship, world, platform, exact, interactive, enemy and player layers, so
            // creatures and players also block a placement.
            int mask = LayerMask.GetMask("Airship", "Terrain", "Platform", "Exact", "Interactive Exact", "Enemy", "Player");

            Collider[] colliders = blueprint.GetComponentsInChildren<Collider>();

            foreach (Collider collider in colliders)
            {
                Vector3 center = collider.bounds.center;
                // Bounds are world axis-aligned, so a rotated collider reports larger extents: a 1
                // by 1 box turned 45 degrees has half-widths of about 0.71 instead of 0.5. Zeroing
                // the rotation before reading the extents and restoring it afterwards gives the
                // box's own size, which CheckBox then orients with colliderRotation.
                Quaternion colliderRotation = collider.transform.rotation;
                collider.transform.rotation = Quaternion.identity;

                Vector3 extents = collider.bounds.extents;
                collider.transform.rotation = colliderRotation;

                // Trigger colliders count as well, because of QueryTriggerInteraction.Collide.
                bool checkCollide = Physics.CheckBox(center, extents, colliderRotation, mask, QueryTriggerInteraction.Collide);

                if (checkCollide)
                {
                    if (buildingMode == BuildingMode.Appliance || buildingMode == BuildingMode.Decoration) // appliance or decoration that can't be placed here
                    {
                        blueprintCollision = true;
                        break;
                    }

                    // doing an overlapbox here for caching reasons
                    Collider[] overlaps = Physics.OverlapBox(center, extents, colliderRotation, mask, QueryTriggerInteraction.Collide);

                    // Example: a platform preview touching only walls or ramps is allowed, but
                    // touching another platform or anything not tagged Wall or Ramp blocks it.
                    // Ramps may touch walls and platforms, and walls may touch ramps and
                    // platforms.
                    foreach (Collider overlap in overlaps)
                    {
                        if ((buildingMode == BuildingMode.Platform && !overlap.CompareTag("Wall") && !overlap.CompareTag("Ramp")) || 
                            (buildingMode == BuildingMode.Ramp && !overlap.CompareTag("Wall") && !overlap.CompareTag("Platform")) || 
                            (buildingMode == BuildingMode.Wall && !overlap.CompareTag("Ramp") && !overlap.CompareTag("Platform"))) // structure that can't be placed here
                        {
                            blueprintCollision = true;
                            break;
                        }
                    }
                }
                
                // Ends the outer loop once the inner loop found a block.
                if (blueprintCollision)
                {
                    break;
                }
            }

            // Materials are reassigned only on a change rather than every frame; a preview created
            // in a blocked spot starts with wasCollision false after ClearBlueprint, so it
            // switches to the blocked material on its first check.
            if (wasCollision != blueprintCollision)
            {
                Renderer[] rendererChildren = blueprint.GetComponentsInChildren<Renderer>();
                foreach (Renderer rendererChild in rendererChildren)
                {
                    rendererChild.material = blueprintCollision ? owner.m_BlueprintBlocked : owner.m_Blueprint;
                }
            }
        }

        /// <summary>
        /// Chooses each frame between four outcomes: rotate the shown preview, re-check its
        /// collisions, explain why nothing can be built, or create a new preview. A shown preview
        /// is dropped first when the target becomes impossible or moves to another cell or spot, so
        /// the later branches then treat it as absent.
        /// </summary>
        private void UpdateStructureBlueprint(bool rotate, bool rotationDirection)
        {
            StructureSpaceDefinition.SpaceSpot targetSpaceSpot;
            StructureSpaceDefinition.Direction targetInnerDirection;
            Vector3Int targetGridPosition;
            bool inBounds;
            // Starts from the stored angle, so a platform or wall turned earlier keeps its turn
            // when the preview is rebuilt at a new cell.
            Vector3 modelRotation = blueprintModelRotationAngles;

            // compute what the target is
            bool targetPossible = GetStructureBlueprintTarget(out targetSpaceSpot, out targetInnerDirection, out targetGridPosition, out inBounds);

            // there's already a blueprint displayed, but we moved to a different target
            if (isShowingBlueprint)
            {
                // Inner direction isn't compared; for ramps the target takes it from
                // blueprintInnerDirection, so the two already match.
                if (!targetPossible || targetGridPosition != blueprintGridPosition || targetSpaceSpot != blueprintSpaceSpot)
                {
                    ClearBlueprint();
                }
            }

            // Rotation and the collision check are exclusive, so a turned preview is re-checked on
            // the following tick.
            if (isShowingBlueprint && rotate) // update rotation
            {
                Vector3 localRotationAngles = Vector3.zero;
                if (buildingMode == BuildingMode.Platform)
                {
                    // Platforms and walls flip by half turns, ramps turn by quarter turns.
                    localRotationAngles.y = rotationDirection ? 180 : -180;
                }
                else if (buildingMode == BuildingMode.Ramp)
                {
                    localRotationAngles.y = rotationDirection ? 90 : -90;
                }
                else if (buildingMode == BuildingMode.Wall)
                {
                    localRotationAngles.y = rotationDirection ? 180 : -180;
                }
                blueprintModelRotationAngles += localRotationAngles;
                // Keeps the yaw inside (-360, 360): 180 + 180 = 360 becomes 0, and -180 - 180 =
                // -360 becomes 0.
                while (blueprintModelRotationAngles.y >= 360)
                {
                    blueprintModelRotationAngles.y -= 360;
                }
                while (blueprintModelRotationAngles.y <= -360)
                {
                    blueprintModelRotationAngles.y += 360;
                }

                if (buildingMode == BuildingMode.Ramp)
                {
                    StructureSpaceDefinition.Direction oldInnerDirection = blueprintInnerDirection;

                    // One step clockwise follows the cycle ZWards, XWards, NegZWards, NegXWards.
                    blueprintInnerDirection = GetNextInnerDirection(oldInnerDirection);
                    // Anticlockwise is three quarter turns on, one back, as the model angle turns.
                    if (!rotationDirection)
                        blueprintInnerDirection = GetNextInnerDirection(GetNextInnerDirection(blueprintInnerDirection));

                    // The ramp turns by the difference between the old and new direction values,
                    // which the code treats as degrees. Each step moves one quarter turn either
                    // way, so the ramp ends up matching its new inner direction.
                    blueprint.transform.Rotate(new Vector3(0, (int)blueprintInnerDirection - (int)oldInnerDirection, 0), Space.Self);
                }
                else
                {
                    // model is the one that's rotating so that we get rid of the blueprint bulb on the side of walls
                    Transform model = blueprint.transform.Find("Model");
                    // Expects a child named Model on every platform and wall preview.
                    model.Rotate(localRotationAngles, Space.World);
                }
            }
            else if (isShowingBlueprint)
            {
                UpdateBlueprintCollisionStatus();
            }
            else if (!targetPossible) // no current blueprint and no possible target, explain the player what's going on
            {
                // GetStructureBlueprintTarget fills targetInnerDirection before any failure
                // return, so it still tells descenders and guardrails apart here.
                if (!inBounds)
                {
                    owner.SetStoryMessage("<#D45A49>Outside the bounds of the airship</color>\nRight click to exit build mode");
                }
                else
                {
                    if (buildingMode == BuildingMode.Platform)
                    {
                        if (targetInnerDirection != StructureSpaceDefinition.Direction.Downwards)
                        {
                            owner.SetStoryMessage("Platforms can be built next to other platforms\nRight click to exit build mode");
                        }
                        else
                        {
                            owner.SetStoryMessage("Descender platforms can be built next to and below other platforms\nRight click to exit build mode");
                        }
                    }
                    else if (buildingMode == BuildingMode.Ramp)
                    {
                        // The ramp recipe's isAlternate flag selects the stairs wording.
                        if (owner.rampRecipes[buildingIndex].isAlternate)
                        {
                            owner.SetStoryMessage("Stairs can be built on or underneath platforms\nRight click to exit build mode");
                        }
                        else
                        {
                            owner.SetStoryMessage("Ramp can be built on or underneath platforms\nRight click to exit build mode");
                        }
                    }
                    else if (buildingMode == BuildingMode.Wall)
                    {
                        if (targetInnerDirection != StructureSpaceDefinition.Direction.Downwards)
                        {
                            owner.SetStoryMessage("Walls can be built on or underneath platforms\nRight click to exit build mode");
                        }
                        else
                        {
                            owner.SetStoryMessage("Guardrail can be built on platforms\nRight click to exit build mode");
                        }
                    }
                }
            }
            else // no current blueprint, display a new one
            {
                // Stored before display so a later rotation starts from it. For ramps the enum
                // value is used as a yaw in degrees and also stored, so BuildBlueprint sends the
                // angle the preview was created with.
                blueprintInnerDirection = targetInnerDirection;
                if (buildingMode == BuildingMode.Ramp)
                {
                    modelRotation = new Vector3(0, (int)targetInnerDirection, 0);
                    blueprintModelRotationAngles = modelRotation;
                }

                blueprint = owner.DisplayStructureBlueprint(buildingIndex, targetSpaceSpot, targetGridPosition, modelRotation);
                UpdateBlueprintCollisionStatus();
                // Recording cell and spot lets next frame's comparison tell whether the aim left
                // this target.
                blueprintGridPosition = targetGridPosition;
                blueprintSpaceSpot = targetSpaceSpot;
                isShowingBlueprint = true;
            }
        }

        /// <summary>
        /// Figure out what structure the player is pointing at
        /// </summary>
        /// <returns>true if a buildable spot in bounds was found 2.5 meters in front of the player's camera</returns>
        private bool GetStructureBlueprintTarget(out StructureSpaceDefinition.SpaceSpot targetSpaceSpot, out StructureSpaceDefinition.Direction targetInnerDirection, out Vector3Int targetGridPosition, out bool inBounds)
        {
            // Every out value has a default so callers can read them after a failure;
            // targetGridPosition stays zero unless the method succeeds.
            targetSpaceSpot = StructureSpaceDefinition.SpaceSpot.Floor;
            targetInnerDirection = StructureSpaceDefinition.Direction.None;
            targetGridPosition = Vector3Int.zero;
            inBounds = true;

            // The aim point is a fixed 2.5 units along the camera's forward with no raycast, so it
            // may lie in open air.
            Vector3 rayPosition = Camera.main.transform.position + Camera.main.transform.forward * 2.5f;

            Vector3Int gridPosition = Vector3Int.zero;
            if (buildingMode == BuildingMode.Platform)
            {
                targetSpaceSpot = StructureSpaceDefinition.SpaceSpot.Floor;

                // Descenders use the raw cell of the aim point and point Downwards; ordinary
                // platforms snap to the closest platform cell.
                if (owner.platformRecipes[buildingIndex].isAlternate) // for descenders
                {
                    gridPosition = airshipStructure.ToGridPosition(rayPosition);
                    targetInnerDirection = StructureSpaceDefinition.Direction.Downwards;
                }
                else
                {
                    gridPosition = airshipStructure.GetClosestGridPlatform(rayPosition);
                }
            }
            else if (buildingMode == BuildingMode.Ramp)
            {
                gridPosition = airshipStructure.ToGridPosition(rayPosition);
                targetSpaceSpot = StructureSpaceDefinition.SpaceSpot.Inner;
            }
            else if (buildingMode == BuildingMode.Wall)
            {
                // The wall lookup also chooses which face of the cell the wall occupies.
                gridPosition = airshipStructure.GetClosestGridWall(rayPosition, out targetSpaceSpot);

                if (owner.wallRecipes[buildingIndex].isAlternate) // for guardrails
                {
                    targetInnerDirection = StructureSpaceDefinition.Direction.Downwards;
                }
            }

            // Returns before the ramp direction is chosen; inBounds false is how the caller tells
            // this failure apart.
            if (!airshipStructure.IsInBounds(gridPosition))
            {
                inBounds = false;
                return false;
            }

            // check inner rotation
            if (buildingMode == BuildingMode.Ramp)
            {
                // A ramp keeps the preview's current direction so a rotation isn't undone by the
                // next lookup; None falls back to XWards.
                if (blueprintInnerDirection == StructureSpaceDefinition.Direction.None)
                {
                    targetInnerDirection = StructureSpaceDefinition.Direction.XWards;
                }
                else
                {
                    targetInnerDirection = blueprintInnerDirection;
                }
            }

            // check building possible
            if (!airshipStructure.CanBuild(gridPosition, targetSpaceSpot, targetInnerDirection))
            {
                // CanBuild decides for all three structure kinds; on failure the spot and
                // direction are still filled for the caller's messages.
                return false;
            }

            targetGridPosition = gridPosition;

            return true;
        }

        /// <summary>
        /// Tries the current direction and up to three more in rotation order, stopping at the
        /// first CanBuild success. After four failures the direction has come full circle: starting
        /// at ZWards it tries ZWards, XWards, NegZWards, NegXWards and ends back on ZWards.
        /// Starting from None it stays None, since GetNextInnerDirection maps None to None.
        /// </summary>
        private bool FindSupportedRampDirection(Vector3Int gridPosition, out StructureSpaceDefinition.Direction innerDirection)
        {
            bool directionFound = false;
            innerDirection = blueprintInnerDirection;

            // walk around the ramps until one is found that can be built
            for (int i = 0; i < 4; i++)
            {
                if (airshipStructure.CanBuild(gridPosition, StructureSpaceDefinition.SpaceSpot.Inner, innerDirection))
                {
                    directionFound = true;
                    break;
                }

                innerDirection = GetNextInnerDirection(innerDirection);
            }

            return directionFound;
        }

        /// <summary>
        /// Same four-way shape as the structure update, but the target is a raycast hit point, so
        /// any change of aim rebuilds the preview. Wall appliances, picked by the recipe's
        /// isAlternate flag, take their rotation from the wall and never turn; floor appliances
        /// turn smoothly while the rotate key is held.
        /// </summary>
        private void UpdateApplianceBlueprint(bool rotate, bool rotationDirection)
        {
            bool isWallAppliance = owner.applianceRecipes[buildingIndex].isAlternate;
            Vector3 targetPosition;
            Quaternion targetRotation;
            // Local out value that shadows the field; it is copied to the field only when a new
            // preview is created.
            AirshipPart targetPart;

            bool targetPossible = GetApplianceBlueprintTarget(isWallAppliance, out targetPosition, out targetRotation, out targetPart);

            // if already showing a blueprint update it according to player aim
            if (isShowingBlueprint)
            {
                // justBuiltAppliance forces the preview that was just built from to be dropped on
                // the next tick.
                if (justBuiltAppliance || !targetPossible || targetPosition != blueprintPosition)
                {
                    ClearBlueprint();
                }
            }

            if (isShowingBlueprint) // currently showing a blueprint, just update its position
            {
                if (rotate && !isWallAppliance) // update rotation
                {
                    // Turns by speed times frame time and applies the turn to both the preview
                    // transform and the stored angles, so BuildBlueprint sends what is displayed.
                    Vector3 localRotationAngles = new Vector3(0, blueprintRotationSpeed * Time.deltaTime, 0);
                    if (!rotationDirection)
                    {
                        localRotationAngles.y *= -1;
                    }
                    blueprint.transform.Rotate(localRotationAngles, Space.Self);
                    blueprintRotationAngles += localRotationAngles;
                }

                UpdateBlueprintCollisionStatus();
            }
            else if (!targetPossible) // no current blueprint and no possible target, explain the player what's going on
            {
                if (isWallAppliance)
                {
                    owner.SetStoryMessage("Find a spot on a wall to build this on\nRight click to exit build mode");
                }
                else
                {
                    owner.SetStoryMessage("Find a spot on a platform to build this on\nRight click to exit build mode");
                }
            }
            else // no current blueprint, display a new one
            {
                // While the aim keeps moving the preview is rebuilt every frame, so a held rotate
                // key acts through this branch, changing only the stored angles the new preview is
                // created with.
                if (rotate && !isWallAppliance) // update rotation
                {
                    Vector3 localRotationAngles = new Vector3(0, blueprintRotationSpeed * Time.deltaTime, 0);
                    if (!rotationDirection)
                    {
                        localRotationAngles.y *= -1;
                    }
                    blueprintRotationAngles += localRotationAngles;
                }
                else if (isWallAppliance) // fixed rotation on wall appliances
                {
                    // Wall appliances face out of whichever wall side the player is on.
                    blueprintRotationAngles = targetRotation.eulerAngles;
                }
                else
                {
                    // A zero rotation counts as unset. The preview then faces away from the player
                    // horizontally: the player-to-target direction loses its vertical part and
                    // LookRotation turns it into a yaw. Example: a target along world +X from the
                    // player gives a yaw of 90 degrees.
                    if (blueprintRotationAngles == Vector3.zero) // initial rotation
                    {
                        blueprintRotationAngles = (targetPosition - owner.transform.position).normalized;
                        blueprintRotationAngles.y = 0;
                        blueprintRotationAngles = Quaternion.LookRotation(blueprintRotationAngles).eulerAngles;
                    }
                }

                // The field is set only here, so BuildBlueprint sends the part the current preview
                // was created on.
                this.targetPart = targetPart;
                blueprint = owner.DisplayApplianceBlueprint(buildingIndex, targetPosition, blueprintRotationAngles);
                UpdateBlueprintCollisionStatus();
                blueprintPosition = targetPosition;
                isShowingBlueprint = true;

                // After a build, a new preview that collides is removed again and the flag stays
                // set; the first collision-free preview clears the flag.
                if (justBuiltAppliance)
                {
                    if (blueprintCollision)
                    {
                        ClearBlueprint();
                    }
                    else
                    {
                        justBuiltAppliance = false;
                    }
                }
            }
        }

        /// <summary>
        /// Casts from the camera up to the owner's build distance against the Airship layer only.
        /// Floor appliances need a Platform-tagged hit and keep identity rotation; wall appliances
        /// need a Wall-tagged hit. Any other hit, or none, returns false with zeroed outputs.
        /// </summary>
        private bool GetApplianceBlueprintTarget(bool isWallAppliance, out Vector3 targetPosition, out Quaternion targetRotation, out AirshipPart targetPart)
        {
            targetPosition = Vector3.zero;
            targetRotation = Quaternion.identity;
            targetPart = null;

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, owner.m_BuildDistance, applianceSnapMask) && hit.collider != null)
            {
                if (isWallAppliance)
                {
                    if (hit.collider.CompareTag("Wall")) // place the wall thing at the hit point facing into the persons general direction
                    {
                        Vector3 direction = (owner.transform.position - hit.point).normalized;
                        Transform wall = hit.collider.transform.parent;
                        // The search skips the hit collider itself, starts at its parent and
                        // climbs until a transform tagged Wall is found, whose forward axis
                        // defines the two wall faces.
                        while (!wall.CompareTag("Wall"))
                        {
                            wall = wall.parent;
                        }

                        // A non-negative dot product means the player is on the forward side.
                        // Example: with wall.forward = (0,0,1) and the player toward +Z, the
                        // preview sits 0.001 in front facing +Z; from the other side it sits 0.001
                        // behind facing -Z, just off the wall surface.
                        if (Vector3.Dot(wall.forward, direction) >= 0)
                        {
                            targetPosition = hit.point + 0.001f * wall.forward;
                            targetRotation = Quaternion.LookRotation(wall.forward);
                        }
                        else
                        {
                            targetPosition = hit.point - 0.001f * wall.forward;
                            targetRotation = Quaternion.LookRotation(-wall.forward);
                        }

                        targetPart = hit.collider.GetComponentInParent<AirshipPart>();

                        return true;
                    }
                }
                else
                {
                    if (hit.collider.CompareTag("Platform")) // place the platform thing at the hit point
                    {
                        // Raised 0.001 so the preview sits just above the floor.
                        targetPosition = hit.point + new Vector3(0, 0.001f, 0);
                        targetPart = hit.collider.GetComponentInParent<AirshipPart>();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors the appliance update, with the tool type choosing the rules: floor and surface
        /// decorations turn while the rotate key is held, wall decorations take a fixed facing.
        /// There is no after-build hiding here, and a new unrotated decoration faces toward the
        /// player rather than away.
        /// </summary>
        private void UpdateDecorationBlueprint(bool rotate, bool rotationDirection)
        {
            Vector3 targetPosition;
            Quaternion targetRotation;
            AirshipPart targetPart;

            bool targetPossible = GetDecorationBlueprintTarget(out targetPosition, out targetRotation, out targetPart);

            // if already showing a blueprint update it according to player aim
            if (isShowingBlueprint)
            {
                if (!targetPossible || targetPosition != blueprintPosition)
                {
                    ClearBlueprint();
                }
            }

            if (isShowingBlueprint) // currently showing a blueprint, just update its position
            {
                if (rotate && (owner.CurrentTool.ToolDefinition.ToolType == ToolType.Decoration ||
                               owner.CurrentTool.ToolDefinition.ToolType == ToolType.SurfaceDecoration)) // update rotation
                {
                    Vector3 localRotationAngles = new Vector3(0, blueprintRotationSpeed * Time.deltaTime, 0);
                    if (!rotationDirection)
                    {
                        localRotationAngles.y *= -1;
                    }
                    blueprint.transform.Rotate(localRotationAngles, Space.Self);
                    blueprintRotationAngles += localRotationAngles;
                }

                UpdateBlueprintCollisionStatus();
            }
            else if (!targetPossible) // no current blueprint and no possible target, explain the player what's going on
            {
                if (owner.CurrentTool.ToolDefinition.ToolType == ToolType.Decoration)
                {
                    owner.SetStoryMessage("Find a spot on a platform to place the decoration\nRight click to exit build mode");
                }
                else if (owner.CurrentTool.ToolDefinition.ToolType == ToolType.SurfaceDecoration)
                {
                    owner.SetStoryMessage("Find a spot on a table or shelf to place the decoration\nRight click to exit build mode");
                }
                else if (owner.CurrentTool.ToolDefinition.ToolType == ToolType.WallDecoration)
                {
                    owner.SetStoryMessage("Find a spot on a wall to place the decoration\nRight click to exit build mode");
                }
            }
            else // no current blueprint, display a new one
            {
                if (rotate && (owner.CurrentTool.ToolDefinition.ToolType == ToolType.Decoration ||
                               owner.CurrentTool.ToolDefinition.ToolType == ToolType.SurfaceDecoration)) // update rotation
                {
                    Vector3 localRotationAngles = new Vector3(0, blueprintRotationSpeed * Time.deltaTime, 0);
                    if (!rotationDirection)
                    {
                        localRotationAngles.y *= -1;
                    }
                    blueprintRotationAngles += localRotationAngles;
                }
                else if (targetRotation != Quaternion.identity) // fixed rotation
                {
                    // The target lookup sets a rotation only for wall decorations; a non-identity
                    // value is taken as their fixed facing.
                    blueprintRotationAngles = targetRotation.eulerAngles;
                }
                else
                {
                    if (blueprintRotationAngles == Vector3.zero) // initial rotation
                    {
                        // The direction runs from target to player, so the decoration faces the
                        // player horizontally; a player along +X from the target gives a yaw of 90
                        // degrees.
                        blueprintRotationAngles = (owner.transform.position - targetPosition).normalized;
                        blueprintRotationAngles.y = 0;
                        blueprintRotationAngles = Quaternion.LookRotation(blueprintRotationAngles).eulerAngles;
                    }
                }

                this.targetPart = targetPart;
                blueprint = owner.DisplayDecorationBlueprint(targetPosition, blueprintRotationAngles);
                UpdateBlueprintCollisionStatus();
                blueprintPosition = targetPosition;
                isShowingBlueprint = true;
            }
        }

        /// <summary>
        /// Raycasts as for appliances, but the mask adds the Exact layer and the accepted tag
        /// depends on the tool type: Platform for floor decorations, Decoration Surface for surface
        /// ones, Wall for wall ones. Any other tool type finds no target.
        /// </summary>
        private bool GetDecorationBlueprintTarget(out Vector3 targetPosition, out Quaternion targetRotation, out AirshipPart targetPart)
        {
            targetPosition = Vector3.zero;
            targetRotation = Quaternion.identity;
            targetPart = null;

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, owner.m_BuildDistance, decorationSnapMask) && hit.collider != null)
            {
                if (owner.CurrentTool.ToolDefinition.ToolType == ToolType.Decoration) // place it on the hit platform anywhere
                {
                    if (hit.collider.CompareTag("Platform")) // place the platform thing at the hit point
                    {
                        targetPosition = hit.point + new Vector3(0, 0.001f, 0);
                        targetPart = hit.collider.GetComponentInParent<AirshipPart>();

                        return true;
                    }
                }
                else if (owner.CurrentTool.ToolDefinition.ToolType == ToolType.SurfaceDecoration) // place it according to surface requirements
                {
                    if (hit.collider.CompareTag("Decoration Surface")) // place the platform thing at the hit point
                    {
                        targetPosition = hit.point + new Vector3(0, 0.001f, 0);
                        targetPart = hit.collider.GetComponentInParent<AirshipPart>();

                        return true;
                    }
                }
                else if (owner.CurrentTool.ToolDefinition.ToolType == ToolType.WallDecoration)
                {
                    // Same facing rule as wall appliances: the preview sits 0.001 out on the
                    // player's side of the wall and faces that way.
                    if (hit.collider.CompareTag("Wall")) // place the wall thing at the hit point facing into the persons general direction
                    {
                        Vector3 direction = (owner.transform.position - hit.point).normalized;
                        Transform wall = hit.collider.transform.parent;
                        while (!wall.CompareTag("Wall"))
                        {
                            wall = wall.parent;
                        }

                        if (Vector3.Dot(wall.forward, direction) >= 0)
                        {
                            targetPosition = hit.point + 0.001f * wall.forward;
                            targetRotation = Quaternion.LookRotation(wall.forward);
                        }
                        else
                        {
                            targetPosition = hit.point - 0.001f * wall.forward;
                            targetRotation = Quaternion.LookRotation(-wall.forward);
                        }

                        targetPart = hit.collider.GetComponentInParent<AirshipPart>();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes deconstructionPart every tick and runs it through the checks in order; the
        /// first failing check nulls it and shows why, so a Build press in Tick does nothing. A
        /// part passing every check stays set, and the message tells whether the next press selects
        /// it or deconstructs it.
        /// </summary>
        private void UpdateDeconstructionTarget()
        {
            // The out argument writes straight into the field.
            bool targetPossible = GetDeconstructionTarget(out deconstructionPart);

            if (!targetPossible)
            {
                owner.SetStoryMessage("Right click to exit deconstruct mode");

                deconstructionPart = null;

                return;
            }

            // check that platforms being deconstructed can be deconstructed
            if (deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.Descender || deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.Platform ||
                deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.LatticePlatform || deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.LeavesPlatform)
            {
                // Platform-type structures must pass the owner's support test before they can be
                // removed.
                if (!owner.CanDeconstructPlatform(deconstructionPart))
                {
                    owner.SetStoryMessage("<#D45A49>This platform is supporting other structures and can't be deconstructed.</color>\nRight click to exit deconstruct mode");

                    deconstructionPart = null;

                    return;
                }
            }

            // Wall-type structures, guardrails included, get the matching support test.
            if (deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.Wall || deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.Guardrail ||
                deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.LatticeWall || deconstructionPart.buildLogItem.structureType == AirshipStructure.Structures.LeavesWall)
            {
                if (!owner.CanDeconstructWall(deconstructionPart))
                {
                    owner.SetStoryMessage("<#D45A49>This wall is supporting something and can't be deconstructed.</color>\nRight click to exit deconstruct mode");

                    deconstructionPart = null;

                    return;
                }
            }

            // check that appliances being deconstructed can be deconstructed
            if (deconstructionPart.buildLogItem.applianceType != AirshipStructure.Appliances.None)
            {
                // Any part with an appliance type is checked for decorations resting on it.
                if (!owner.CanDeconstructAppliance(deconstructionPart))
                {
                    owner.SetStoryMessage("<#D45A49>This is supporting a decoration and can't be deconstructed.</color>\nRight click to exit deconstruct mode");

                    deconstructionPart = null;

                    return;
                }
            }

            // check if crafting should be stopped
            if (deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.Blacksmith || deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.Grill ||
                deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.Lab || deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.Smelter ||
                deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.Workbench)
            {
                // Expects every crafting station type listed above to carry an ItemCrafter
                // component.
                ItemCrafter itemCrafter = deconstructionPart.GetComponent<ItemCrafter>();
                if (itemCrafter.IsCrafting)
                {
                    deconstructionPart = null;
                    owner.SetStoryMessage("<#D45A49>Wait until crafting is finished to deconstruct</color>\nRight click to exit deconstruct mode");
                    return;
                }
            }

            // check if there are items inside
            if (deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.MediumStorage || deconstructionPart.buildLogItem.applianceType == AirshipStructure.Appliances.SmallStorage)
            {
                // A storage container counts as non-empty when its collection lists any entry.
                DsItemCollectionCreator itemCollectionCreator = deconstructionPart.GetComponent<DsItemCollectionCreator>();
                if (itemCollectionCreator.collection.GetAll().Count() > 0)
                {
                    deconstructionPart = null;
                    owner.SetStoryMessage("<#D45A49>Empty the container to deconstruct</color>\nRight click to exit deconstruct mode");
                    return;
                }
            }

            // The message depends on whether this part is already the one selected by
            // DoDeconstruction.
            if (selectedDeconstructionPart != null && deconstructionPart == selectedDeconstructionPart)
            {
                owner.SetStoryMessage("Left click to deconstruct\nRight click to exit deconstruct mode");
            }
            else
            {
                owner.SetStoryMessage("Left click to select for deconstruction\nRight click to exit deconstruct mode");
            }
        }

        /// <summary>
        /// Finds the AirshipPart that owns the hit collider. A part without a build log entry is
        /// treated as a crafter's recipe or fuel input and replaced by the crafter's own part.
        /// Parts flagged noDeconstruction and Burner appliances are never returned.
        /// </summary>
        private bool GetDeconstructionTarget(out AirshipPart part)
        {
            part = null;

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, owner.m_BuildDistance, deconstructionMask) && hit.collider != null)
            {
                AirshipPart target = hit.collider.transform.GetComponentInParent<AirshipPart>();
                if (target != null)
                {
                    if (target.buildLogItem == null) // we might have selected a crafting recipe somehow
                    {
                        ItemCrafterRecipe itemCrafterRecipe = target.GetComponent<ItemCrafterRecipe>();
                        if (itemCrafterRecipe != null)
                        {
                            target = itemCrafterRecipe.itemCrafter.GetComponent<AirshipPart>();
                        }
                        else
                        {
                            ItemCrafterFuelInput itemCrafterFuelInput = target.GetComponent<ItemCrafterFuelInput>();
                            if (itemCrafterFuelInput != null)
                            {
                                target = itemCrafterFuelInput.itemCrafter.GetComponent<AirshipPart>();
                            }
                        }
                    }

                    // Both exclusions leave part null, so such pieces show only the plain exit
                    // message.
                    if (!target.noDeconstruction && target.buildLogItem.applianceType != AirshipStructure.Appliances.Burner)
                    {
                        part = target;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A first press on a part selects it and makes it glow; a second press while still aiming
        /// at it sends the deconstruct command. Pressing on a different part moves the glow there
        /// instead.
        /// </summary>
        private void DoDeconstruction()
        {
            if (deconstructionPart == selectedDeconstructionPart)
            {
                // actually do the deconstruct
                owner.CallCmd_Deconstruct(selectedDeconstructionPart.gameObject);
            }
            else // the player selected something different get ready to ask if they're sure
            {
                StopDeconstructionGlow();
                selectedDeconstructionPart = deconstructionPart;
                MakeDeconstructionGlow();
            }
        }

        /// <summary>
        /// Sets a red emission on the part's renderer and its child renderers, skipping any that
        /// use the owner's item alert material. Renderer.material gives each renderer its own
        /// material instance, so other objects sharing the original material don't glow.
        /// </summary>
        private void MakeDeconstructionGlow()
        {
            if (selectedDeconstructionPart == null)
            {
                return;
            }

            Renderer renderer = selectedDeconstructionPart.gameObject.GetComponent<Renderer>();
            if (renderer != null && renderer.sharedMaterial != owner.itemAlertMaterial)
            {
                renderer.material.SetColor("_EmissionColor", new Color(1, 0, 0, 1));
                renderer.material.EnableKeyword("_EMISSION");
            }

            // GetComponentsInChildren also returns the part's own renderer, so the root is set
            // again here with the same values.
            Renderer[] rendererChildren = selectedDeconstructionPart.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer rendererChild in rendererChildren)
            {
                if (rendererChild.sharedMaterial != owner.itemAlertMaterial)
                {
                    rendererChild.material.SetColor("_EmissionColor", new Color(1, 0, 0, 1));
                    rendererChild.material.EnableKeyword("_EMISSION");
                }
            }
        }

        /// <summary>
        /// Turns the emission keyword off on the same renderers; the emission colour set earlier is
        /// left on each material.
        /// </summary>
        private void StopDeconstructionGlow()
        {
            if (selectedDeconstructionPart == null)
            {
                return;
            }

            Renderer[] rendererChildren = selectedDeconstructionPart.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer rendererChild in rendererChildren)
            {
                // Renderers destroyed since selection compare equal to null in Unity and are
                // skipped.
                if (rendererChild != null && rendererChild.sharedMaterial != owner.itemAlertMaterial)
                {
                    rendererChild.material.DisableKeyword("_EMISSION");
                }
            }
        }

        /// <summary>
        /// Steps a horizontal direction a quarter turn in the cycle ZWards, XWards, NegZWards,
        /// NegXWards and back to ZWards. Any other value, None included, maps to None.
        /// </summary>
        private StructureSpaceDefinition.Direction GetNextInnerDirection(StructureSpaceDefinition.Direction innerDirection)
        {
            switch (innerDirection)
            {
                case StructureSpaceDefinition.Direction.ZWards:
                    return StructureSpaceDefinition.Direction.XWards;
                case StructureSpaceDefinition.Direction.XWards:
                    return StructureSpaceDefinition.Direction.NegZWards;
                case StructureSpaceDefinition.Direction.NegZWards:
                    return StructureSpaceDefinition.Direction.NegXWards;
                case StructureSpaceDefinition.Direction.NegXWards:
                    return StructureSpaceDefinition.Direction.ZWards;
                default:
                    break;
            }

            return StructureSpaceDefinition.Direction.None;
        }
    }
}
