using System.Linq;
using Host;
using TormeTec;
using UnityEngine;
using Xunit;
using Spot = TormeTec.StructureSpaceDefinition.SpaceSpot;

namespace Game.Tests
{
    public class BuildingTests : PlayTest
    {
        readonly AirshipStructure ship;
        /// <summary>The floor of the cell beside the starting platform (cell 5,4,5), where the tests build.</summary>
        readonly Vector3 floor;
        readonly Vector3 wall;

        public BuildingTests()
        {
            Settle();
            ship = Find<AirshipStructure>();
            floor = ship.ToWorldPosition(5, 4, 6, Spot.Floor) - Vector3.up;
            wall = ship.ToWorldPosition(5, 4, 7, Spot.ZWall);
            // The hammer as looted from the camp's chest, and the wood that trees and chests would give.
            Give(GameData.Hammer);
            Give(GameData.Wood, 10);
        }

        /// <summary>Opens the build menu (B), picks the recipe with the pointer, aims and left-clicks to build.</summary>
        void Build(string group, string recipe, Vector3 at)
        {
            Play("press B", "click " + group, "click " + recipe);
            Aim(at);
            Play("press Build", "frames 1");
        }

        AirshipStructure.BuildLog[] Built(AirshipStructure.Structures structure) =>
            ship.GetBuildLog().Where(l => l.structureType == structure).ToArray();

        [Fact]
        public void BuildingAPlatformAWallAndAWorkbench()
        {
            Build("Platforms", "Platform", floor);
            Assert.Contains(Built(AirshipStructure.Structures.Platform), l => (l.x, l.y, l.z, l.spot) == (5, 4, 6, Spot.Floor));
            Assert.Equal(8, Player.GetItemCount(GameData.Wood));

            Build("Walls", "Wall", wall);
            Assert.Contains(Built(AirshipStructure.Structures.Wall), l => (l.x, l.y, l.z, l.spot) == (5, 4, 7, Spot.ZWall));
            Assert.Equal(6, Player.GetItemCount(GameData.Wood));

            Build("Appliances", "Workbench", floor);
            Assert.Contains(ship.GetBuildLog(), l => l.applianceType == AirshipStructure.Appliances.Workbench);
            Assert.Equal(3, Player.GetItemCount(GameData.Wood));
            AssertNoErrors();
        }

        [Fact]
        public void RampTurnedAnticlockwiseFacesTheWayItsModelTurned()
        {
            Build("Platforms", "Platform", floor);
            Play("press B", "click Ramps", "click Ramp");
            Aim(ship.ToWorldPosition(5, 4, 6, Spot.Inner));

            Play("press Rotate Blueprint Anticlockwise", "frames 1", "press Build", "frames 1");

            // Direction values are the model's y angle in degrees.
            var ramp = Assert.Single(Built(AirshipStructure.Structures.Ramp));
            Assert.Equal((int)ramp.innerDirection, ((int)ramp.modelRotation.y % 360 + 360) % 360);
            AssertNoErrors();
        }

        [Fact]
        public void EscapePausesBuildingWhichGoesOnAfter()
        {
            Play("press B", "click Platforms", "click Platform");
            Aim(floor);
            Assert.Contains("[PauseMenu opens]", Play("press Escape"));

            Play("frames 1", "press Escape", "press Build", "frames 1");

            Assert.Single(Built(AirshipStructure.Structures.Platform), l => l.z == 6);
            AssertNoErrors();
        }

        [Fact]
        public void TakingDownAWorkbenchAndAWallGivesTheirWoodBack()
        {
            Build("Platforms", "Platform", floor);
            Build("Walls", "Wall", wall);
            Build("Appliances", "Workbench", floor);
            Play("press B", "click Deconstruct");
            // The first click selects the workbench (it glows, its recipe icon too), the second takes it down.
            Aim(Find<ItemCrafter>().transform.position + Vector3.up * 0.5f);
            string screen = Play("press Build", "frames 1", "press Build", "frames 1");

            Assert.DoesNotContain(ship.GetBuildLog(), l => l.applianceType == AirshipStructure.Appliances.Workbench);
            Assert.Contains("log: +3 Wood", screen);
            Aim(wall + Vector3.up * 0.5f);
            Assert.StartsWith("Left click to select for deconstruction", HUD.instance.storyMessageTextbox.text);

            screen = Play("press Build", "frames 1", "press Build", "frames 1");

            Assert.Empty(Built(AirshipStructure.Structures.Wall));
            Assert.Contains("log: +2 Wood", screen);
            Assert.Equal(8, Player.GetItemCount(GameData.Wood));
            AssertNoErrors();
        }

        [Fact]
        public void CraftingRopeAtTheWorkbench()
        {
            Give(GameData.Fibre, 3); // as looted from the camp's chest
            Build("Platforms", "Platform", floor);
            Build("Appliances", "Workbench", floor);
            Play("press Exit Build Mode");
            var workbench = Find<ItemCrafter>();
            Aim(workbench.GetComponentInChildren<ItemCrafterInput>().transform.position);
            Assert.StartsWith("Craft Rope", Prompt);

            Play("press Use", "seconds 5");
            var rope = Nearest<DsUNetItemPickup>(p => p.itemDefinition == GameData.Rope);
            // It waits where the workbench made it, held there rather than dropped.
            Assert.InRange(Vector3.Distance(rope.transform.position, workbench.craftings[0].outputSpawnPoint.position), 0f, 0.01f);
            Aim(rope.transform.position);
            string screen = Play("press Use");

            Assert.Contains("log: +1 Rope", screen);
            Assert.Equal(1, Player.GetItemCount(GameData.Rope));
            Assert.Equal(0, Player.GetItemCount(GameData.Fibre));
            AssertNoErrors();
        }

        /// <summary>Picks up what the station made (it waits at the station until taken).</summary>
        string TakeOutput()
        {
            Aim(Nearest<DsUNetItemPickup>().transform.position);
            return Play("press Use");
        }

        [Fact]
        public void SmelterBurnsItsWoodAndAWaitingCraftGoesOnWithMore()
        {
            Give(GameData.Stone, 4);   // as mined from the camp's boulders
            Give(GameData.IronOre, 4); // as looted from the camp's chest
            Build("Platforms", "Platform", floor);
            Build("Appliances", "Smelter", floor);
            Play("press Exit Build Mode");
            var smelter = Find<ItemCrafter>();
            Vector3 fuel = smelter.GetComponentInChildren<ItemCrafterFuelInput>().transform.position;
            Vector3 ore = smelter.GetComponentInChildren<ItemCrafterInput>().transform.position;
            Vector3 board = smelter.GetComponentInChildren<ItemCrafterRecipe>().transform.position;

            // A piece of wood (G) burns 10 s: one 6 s ingot; it burns only while the smelter works, so what
            // is left stays for the next.
            Aim(fuel);
            Play("press Alt2 Use");
            Aim(ore);
            Play("press Use", "seconds 6.5");
            Assert.Contains("log: +1 Iron Ingot", TakeOutput());
            Play("seconds 5");
            Aim(fuel);
            Assert.StartsWith("1/4 fuel", Prompt);

            // Too little for the next: it waits, the ore kept, until more wood goes in.
            Aim(board);
            Assert.Contains("Add more fuel", Prompt);
            Aim(ore);
            Play("press Use");
            Assert.Equal(2, Player.GetItemCount(GameData.IronOre));
            Aim(fuel);
            Play("press Alt2 Use");
            Assert.StartsWith("2/4 fuel", Prompt);
            Aim(ore);
            Play("press Use", "seconds 4.5");
            Aim(fuel);
            Assert.StartsWith("1/4 fuel", Prompt);
            Play("seconds 2");

            Assert.Contains("log: +1 Iron Ingot", TakeOutput());
            Assert.Equal(2, Player.GetItemCount(GameData.IronIngot));
            Assert.Equal(0, Player.GetItemCount(GameData.IronOre));
            AssertNoErrors();
        }

        [Fact]
        public void TwoWallsMeetAtACorner()
        {
            Build("Platforms", "Platform", floor);
            Build("Walls", "Wall", wall);
            Build("Walls", "Wall", ship.ToWorldPosition(5, 4, 6, Spot.XWall));

            Assert.Equal(2, Built(AirshipStructure.Structures.Wall).Length);
            AssertNoErrors();
        }
    }
}
