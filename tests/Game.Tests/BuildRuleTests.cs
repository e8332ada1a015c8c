using System.Linq;
using TormeTec;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Spot = TormeTec.StructureSpaceDefinition.SpaceSpot;
using Dir = TormeTec.StructureSpaceDefinition.Direction;
using Structures = TormeTec.AirshipStructure.Structures;

namespace Game.Tests
{
    /// <summary>AirshipStructure's support rules, on the airship a new game starts with: the support platform at (5,4,5) and the burner on it.</summary>
    public class BuildRuleTests : GameTest
    {
        AirshipStructure airship;

        bool Can(int x, int y, int z, Spot spot, Dir dir = Dir.None) => airship.CanBuild(new Vector3Int(x, y, z), spot, dir);

        AirshipPart Build(Structures structure, int x, int y, int z, Spot spot = Spot.Floor, Dir dir = Dir.None)
        {
            Play("frames 1"); // parts taken down are gone at the end of a frame
            airship.Server_BuildStructure(structure, x, y, z, spot, dir, Vector3.zero);
            return Part(x, y, z, spot);
        }

        static AirshipPart Part(int x, int y, int z, Spot spot) =>
            Object.FindObjectsOfType<AirshipPart>().Single(p => p.buildLogItem != null && p.buildLogItem.structureType != Structures.None &&
                p.buildLogItem.x == x && p.buildLogItem.y == y && p.buildLogItem.z == z && p.buildLogItem.spot == spot);

        void Start()
        {
            NewGame();
            airship = Find<AirshipStructure>();
        }

        [Fact]
        public void EachPartNeedsItsSupport()
        {
            Start();
            // A platform beside a platform, not across a gap, a corner or on a taken cell; a
            // descender (downwards) also right under one.
            Assert.True(Can(6, 4, 5, Spot.Floor));
            Assert.False(Can(7, 4, 5, Spot.Floor));
            Assert.False(Can(6, 4, 6, Spot.Floor));
            Assert.False(Can(5, 4, 5, Spot.Floor));
            Assert.False(Can(5, 3, 5, Spot.Floor));
            Assert.True(Can(5, 3, 5, Spot.Floor, Dir.Downwards));

            // A wall on its own cell's floor or the neighbour's on its face, or under a floor; a
            // guardrail (downwards) only on one.
            Assert.True(Can(5, 4, 5, Spot.XWall));
            Assert.True(Can(6, 4, 5, Spot.XWall));
            Assert.True(Can(5, 4, 6, Spot.ZWall));
            Assert.False(Can(7, 4, 5, Spot.XWall));
            Assert.False(Can(6, 4, 6, Spot.ZWall));
            Assert.True(Can(5, 3, 5, Spot.XWall));
            Assert.False(Can(5, 3, 5, Spot.XWall, Dir.Downwards));
            Assert.True(Can(5, 4, 5, Spot.XWall, Dir.Downwards));

            // A ramp on its cell's floor, or leading up to the floor it faces; never without a direction.
            Assert.True(Can(5, 4, 5, Spot.Inner, Dir.XWards));
            Assert.True(Can(5, 3, 4, Spot.Inner, Dir.ZWards));
            Assert.False(Can(5, 3, 4, Spot.Inner, Dir.XWards));
            Assert.False(Can(5, 4, 5, Spot.Inner, Dir.None));

            // Walls alone take the far rim: a floor beside the last cell can't go there, its wall can.
            for (int x = 6; x <= 10; x++)
                Build(Structures.Platform, x, 4, 5);
            Assert.False(Can(11, 4, 5, Spot.Floor));
            Assert.True(Can(11, 4, 5, Spot.XWall));
            Assert.False(Can(-1, 4, 5, Spot.XWall));

            Build(Structures.Wall, 5, 4, 5, Spot.XWall);
            Assert.False(Can(5, 4, 5, Spot.XWall));
            AssertNoErrors();
        }

        [Fact]
        public void APartHoldingOthersUpCannotBeTakenDown()
        {
            Start();
            // A support platform stays, even with nothing on it.
            var support = Part(5, 4, 5, Spot.Floor);
            airship.Server_BuildSupport(5, 4, 8, Structures.Platform);
            var bare = Part(5, 4, 8, Spot.Floor);
            Assert.False(airship.CanDeconstructPlatform(bare));
            Assert.True(bare.noDeconstruction);

            // A platform that links another to the support stays; the far one can go, and its cell
            // is free again.
            var near = Build(Structures.Platform, 6, 4, 5);
            var far = Build(Structures.Platform, 7, 4, 5);
            Assert.False(airship.CanDeconstructPlatform(near));
            Assert.True(airship.CanDeconstructPlatform(far));
            airship.Server_Deconstruct(far);
            Assert.True(Can(7, 4, 5, Spot.Floor));

            // A wall resting on it alone holds it; one also on the support's floor does not.
            Build(Structures.Wall, 6, 4, 5, Spot.XWall);
            Assert.True(airship.CanDeconstructPlatform(near));
            var wall = Build(Structures.Wall, 7, 4, 5, Spot.XWall);
            Assert.False(airship.CanDeconstructPlatform(near));
            airship.Server_Deconstruct(wall);
            // So does a ramp on its cell.
            var ramp = Build(Structures.Ramp, 6, 4, 5, Spot.Inner, Dir.XWards);
            Assert.False(airship.CanDeconstructPlatform(near));
            airship.Server_Deconstruct(ramp);
            Assert.True(airship.CanDeconstructPlatform(near));

            // Descenders link decks: the deck below hangs from the support by one, and a platform
            // over another needs no neighbour.
            Build(Structures.Descender, 5, 3, 5, Spot.Floor, Dir.Downwards);
            Build(Structures.Platform, 6, 3, 5);
            Build(Structures.Descender, 7, 3, 5, Spot.Floor, Dir.Downwards);
            Build(Structures.Platform, 7, 4, 5);
            Assert.True(airship.CanDeconstructPlatform(near));

            // A wall, or an appliance, with a decoration on it.
            wall = Build(Structures.Wall, 5, 4, 6, Spot.ZWall);
            Assert.True(airship.CanDeconstructWall(wall));
            airship.Server_BuildDecoration(Host.GameData.PottedCactus, new Vector3(0f, 0f, 1f), Vector3.zero, wall.gameObject);
            Assert.False(airship.CanDeconstructWall(wall));
            airship.Server_BuildAppliance(AirshipStructure.Appliances.Workbench, Vector3.zero, Vector3.zero, support.gameObject);
            var bench = Object.FindObjectsOfType<AirshipPart>().Single(p => p.buildLogItem?.applianceType == AirshipStructure.Appliances.Workbench);
            Assert.True(airship.CanDeconstructAppliance(bench));
            airship.Server_BuildDecoration(Host.GameData.PottedCactus, Vector3.zero, Vector3.zero, bench.gameObject);
            Assert.False(airship.CanDeconstructAppliance(bench));
            AssertNoErrors();
        }
    }
}
