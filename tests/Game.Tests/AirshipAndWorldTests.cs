using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Devdog.Rucksack.Items;
using Host;
using TormeTec;
using UnityEngine;
using Xunit;
using static Game.Tests.WorldPropsTests;

namespace Game.Tests
{
    public class AirshipAndWorldTests : GameTest
    {
        AirshipController Airship => Find<AirshipController>();

        // A new game, the airship settled on the ground and the player on its deck with this fuel in hand, facing the burner.
        PlayerController AtTheBurner(int wood, int coal)
        {
            NewGame();
            Play("seconds 3");
            var player = Find<PlayerController>();
            player.CreateAndAddItem(GameData.Wood, wood);
            player.CreateAndAddItem(GameData.Coal, coal);
            Play("mouse 112.5 -20");
            return player;
        }

        /// <summary>
        /// How many of the item the start location (or that location) holds: in its containers, lying about, and as
        /// harvestable nodes its spawners will raise.
        /// </summary>
        internal static int LocationLoot(UnityItemDefinition item, LocationLoader location = null)
        {
            location = location ?? Find<LocationController>().GetComponentInParent<LocationLoader>();
            int count = 0;
            foreach (var container in location.GetComponentsInChildren<DsItemCollectionCreator>())
                for (int i = 0; i < container.collection.slotCount; i++)
                    if (container.collection[i]?.itemDefinition == item)
                        count += container.collection.GetAmount(i);
            count += location.GetComponentsInChildren<TriggerItemPickup>().Where(p => p.itemDefinition == item).Sum(p => p.amount);
            count += location.GetComponentsInChildren<HarvestableSpawner>().Where(s => s.harvestItem == item).Sum(s => s.numberOfNodesToSpawn);
            return count;
        }

        /// <summary>
        /// Setup only: the director a tile before its next location, as the flight along the route brings it (24 tiles
        /// and more apart); then the airship, its burner lit, flies on until the location is placed.
        /// </summary>
        LocationLoader FlyToNextLocation()
        {
            var before = Object.FindObjectsOfType<LocationLoader>();
            GameData.Set(TerraformerDirector.instance, "tilesToNextLocation", 1);
            for (int i = 0; i < 60 && Object.FindObjectsOfType<LocationLoader>().Length == before.Length; i++)
                Play("seconds 0.5");
            return Object.FindObjectsOfType<LocationLoader>().Except(before).Single();
        }

        // The z of each row of ground tiles in the world.
        static float[] TileRows() => GameObject.Find("Terrain").GetComponentsInChildren<Transform>()
            .Where(t => t.name.StartsWith("Terrain Tile")).Select(t => Mathf.Round(t.position.z)).Distinct().OrderBy(z => z).ToArray();

        [Fact]
        public void BurnerTakesWoodWithFCoalWithGAndGoesUpAndDown()
        {
            var player = AtTheBurner(2, 2);
            string screen = Play("press F", "frames 1", "press G", "frames 1");
            Assert.Contains("2/4 fuel", screen);
            Assert.Contains("F to add Wood (1)", screen);
            Assert.Contains("G to add Coal (1)", screen);
            Assert.Equal(new[] { 0, 1 }, Airship.GetBurnerFuelIndexes());
            Assert.Equal(1, player.GetItemCount(GameData.Coal));

            float grounded = Airship.transform.position.y;
            Assert.Contains("E to descend", Play("press E", "seconds 3"));
            Assert.True(Airship.IsBurnerAscending);
            float risen = Airship.transform.position.y;
            Assert.InRange(risen - grounded, 1.5f, 3f);             // 1 a second after the burner warms up

            Assert.Contains("E to ascend", Play("press E", "seconds 3"));
            Assert.False(Airship.IsBurnerAscending);
            Assert.True(Airship.transform.position.y < risen - 0.5f);   // slowing, then 2 a second down
            AssertNoErrors();
        }

        [Fact]
        public void FuelBurnsInTurnOnlyWhileAirborne()
        {
            AtTheBurner(1, 1);
            Play("press F", "frames 1", "press G", "frames 1", "seconds 2");
            Assert.Equal(90f, Airship.GetFuelTimeLeft());           // 30 s of wood and 60 of coal, none burnt aground

            Play("press E", "seconds 31");
            Assert.Equal(new[] { 1 }, Airship.GetBurnerFuelIndexes());   // the wood is spent, the coal burns
            Assert.InRange(Airship.GetFuelTimeLeft(), 58.5f, 59.5f);
            Assert.Equal(Airship.GetFuelTimeLeft() / 240f, HUD.instance.fuelBar.fillAmount, 3);
            AssertNoErrors();
        }

        [Fact]
        public void WindCarriesTheAirshipOnlyAboveItsHeight()
        {
            AtTheBurner(0, 1);
            Play("press G", "frames 1", "press E");
            var grounded = Vector3.Scale(Airship.transform.position, new Vector3(1f, 0f, 1f));
            for (int i = 0; i < 40 && Airship.transform.position.y < Terraformer.elevationHeight + Airship.yWindKicksIn; i++)
            {
                Assert.Equal(grounded, Vector3.Scale(Airship.transform.position, new Vector3(1f, 0f, 1f)));   // becalmed below
                Play("seconds 0.5");
            }
            var start = Airship.transform.position;
            float yaw = Airship.transform.eulerAngles.y;
            Play("seconds 3");
            var drift = Vector3.Scale(Airship.transform.position - start, new Vector3(1f, 0f, 1f));
            Assert.True(drift.magnitude > 5f, "drifted " + drift);
            Assert.True(Vector3.Angle(drift, Wind.instance.Velocity) < 10f);
            Assert.InRange(Airship.transform.eulerAngles.y - yaw, 0.5f, 1.5f);   // turning about 0.35° a second to the wind's heading, right of +z here
            AssertNoErrors();
        }

        [Fact]
        public void TilesAreMadeAheadAndClearedBehindAsTheAirshipFlies()
        {
            AtTheBurner(0, 1);
            var before = TileRows();
            float z = Airship.transform.position.z;
            Play("press G", "frames 1", "press E");
            for (int i = 0; i < 40 && Airship.transform.position.z < z + 16f; i++)
                Play("seconds 0.5");                                // up into the wind and on into the next tile, 30 ahead
            var after = TileRows();
            Assert.Equal(before.Select(z => z + 30f), after);
            AssertNoErrors();
        }

        // Issue 33, 22: a player left behind on the ground walks on where the tiles were cleared.
        [Fact]
        public void PlayerLeftBehindWalksOnWhereTheGroundWasCleared()
        {
            var player = AtTheBurner(0, 4);
            Play("press G", "frames 1", "press G", "frames 1", "press G", "frames 1", "press G", "frames 1", "press E", "seconds 3");
            Play("mouse -112.5 20", "hold W 60", "seconds 2");
            Assert.True(player.OnGround);

            Play("seconds 100");
            Assert.True(Vector3.Distance(player.transform.position, Airship.transform.position) > 900f);
            Play("hold W 400");
            AssertNoErrors();
        }

        [Fact]
        public void NothingGrowsOnTheAirshipsTile()
        {
            NewGame();
            var at = Airship.transform.position;
            bool OnItsTile(Transform t) => Mathf.Abs(t.position.x - at.x) < 15f && Mathf.Abs(t.position.z - at.z) < 15f;

            // Trees, cacti and boulders (their activators) and bushes grow all around, but not where it stands.
            var harvestables = Object.FindObjectsOfType<DsNetworkActivator>().Select(a => a.transform.parent).ToArray();
            var bushes = Object.FindObjectsOfType<MeshRenderer>().Select(r => r.transform.parent).Where(t => t != null && t.name.StartsWith("Dry Bush")).ToArray();
            Assert.NotEmpty(harvestables);
            Assert.NotEmpty(bushes);
            Assert.DoesNotContain(harvestables, OnItsTile);
            Assert.DoesNotContain(bushes, OnItsTile);
            AssertNoErrors();
        }

        [Fact]
        public void TumbleweedsRollThroughTheHarvestablesActivators()
        {
            NewGame();
            var player = Find<PlayerController>().transform.position;
            var activator = Object.FindObjectsOfType<DsNetworkActivator>()
                .First(a => a.GetComponent<SphereCollider>().enabled && Vector3.Distance(a.transform.position, player) > 12f);

            var tumbleweed = Object.Instantiate(WorldPrefabs.Tumbleweed, activator.transform.position + Vector3.up, Quaternion.identity);
            tumbleweed.GetComponent<TumbleWithWind>().airship = Airship.transform;
            Play("seconds 1");

            // Nobody is near: the harvestable is not raised.
            Assert.Null(activator.transform.parent.GetComponentInChildren<Harvestable>());
            // It rolls on, faster and faster with the wind, and is gone 800 units from the airship.
            Play("seconds 30");
            Assert.True(tumbleweed == null);
            AssertNoErrors();
        }

        [Fact]
        public void AlongTheRouteTheCampAndWhatGrowsOnTheWayComeAheadOnTheGround()
        {
            AtTheBurner(0, 1);
            Play("press G", "frames 1", "press E");
            // Setup only: a vista at every pass, and a boulder by the flight path at the next one, as the director
            // draws them now and then.
            var director = TerraformerDirector.instance;
            GameData.Set(director, "vistaSpawnChance", 1f);
            var camp = FlyToNextLocation();
            int pass = (int)typeof(TerraformerDirector).GetField("numberOfPrimaryGenerations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(director);
            ((List<TerraformerDirector.FlightPathHarvestable>)typeof(TerraformerDirector).GetField("flightPathHarvestables", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(director))
                .Add(new TerraformerDirector.FlightPathHarvestable { flightPathHarvestable = GameData.NormalZone.flightPathHarvestables[0], primaryGenerationNumsToSpawnAt = new[] { pass } });
            float bearing = Bearing(Airship.transform.position);
            Play("seconds 8");

            // The airship keeps to the loop (radius 6000, give or take 500) and goes round it.
            var at = Airship.transform.position;
            Assert.InRange(new Vector2(at.x, at.z).magnitude, 5500f, 6500f);
            Assert.True(Bearing(at) > bearing + 0.5f, "bearing " + Bearing(at) + " from " + bearing);
            // The camp, ahead on the route, with the revolver its loot gives in its chest.
            Assert.True(Bearing(camp.transform.position) > Bearing(at) + 4f);
            Assert.Equal("Another camp left behind.", camp.GetComponentInChildren<LocationController>().onExitMessage);
            Assert.Equal(1, LocationLoot(GameData.Revolver, camp));
            // The boulder by the flight path, ahead, stands on a ground tile (it goes with the tile).
            var boulder = Object.FindObjectsOfType<DsNetworkActivator>().Select(a => a.transform.parent).Single(t => t.name.StartsWith("Boulder") && t.GetComponentInParent<LocationLoader>() == null);
            Assert.True(boulder.parent.CompareTag("Terrain"));
            Assert.True(Bearing(boulder.position) > Bearing(at) + 4f);
            // The vistas stand ahead, off to the side, and stay after the passes that made them.
            var vistas = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Mesa")).ToArray();
            Assert.True(vistas.Length >= 2, vistas.Length + " vistas");
            Assert.All(vistas, v => Assert.True(Bearing(v.position) > Bearing(at)));
            string sights = Play("show");                           // what the player sees of them
            Assert.Matches("in sight: .*location [0-9]+ at", sights);
            Assert.Matches("in sight: .*boulder [0-9]+ at", sights);
            AssertNoErrors();
        }

        // Degrees round the origin, the way the route runs.
        static float Bearing(Vector3 point) => Mathf.Atan2(point.x, point.z) * Mathf.Rad2Deg;

        [Fact]
        public void LeavingTheZonesLastLocationEndsItAndLocationsGoOn()
        {
            AtTheBurner(0, 2);
            Play("press F", "frames 1", "press G", "frames 1", "press G", "frames 1", "press E");
            GameData.Set(TerraformerDirector.instance, "nextLocationIndex", 2);   // past the camp
            var ruin = FlyToNextLocation().GetComponentInChildren<LocationController>();
            Assert.True(ruin.gameOverAfterExit);

            // Five tiles on, the zone's end: the ground drops a level.
            float ground = Terraformer.elevationHeight;
            for (int i = 0; i < 60 && Terraformer.elevationHeight == ground; i++)
                Play("seconds 0.5");
            Assert.Equal(ground - GameData.NormalZone.tileElevationPerLevelUnits, Terraformer.elevationHeight);

            // On foot into the ruin and out again, past the edge of its trigger.
            PutAt(ruin.transform.position);
            Assert.Contains("story: An abandoned camp. Someone may still live here.", Play("seconds 2"));
            for (int i = 0; i < 20 && HUD.instance.storyMessageTextbox.text != ""; i++)
                Play("seconds 0.5");                                // a look round while the line fades
            PutAt(ruin.transform.position + Vector3.right * 14.6f);
            Assert.Contains("story: The ruin sinks back into the sand.", Play("seconds 1"));
            Assert.True(TerraformerDirector.instance.infiniteMode);

            // The airship flies on, and locations go on being placed, drawn from the cadence after the start.
            var next = FlyToNextLocation().GetComponentInChildren<LocationController>();
            Assert.Contains(next.onExitMessage, new[] { "Another camp left behind.", "The ruin sinks back into the sand." });
            AssertNoErrors();
        }

        [Fact]
        public void StartLocationLoadsWithItsLoot()
        {
            NewGame();
            var location = Find<LocationController>();
            Assert.Equal(new Vector3(0f, 0f, 30f), location.GetComponentInParent<LocationLoader>().transform.position - Vector3.Scale(Find<AirshipController>().transform.position, new Vector3(1f, 0f, 1f)));
            Assert.Equal("The camp falls behind. The desert opens ahead.", location.onExitMessage);
            // The start cadence's loot, with the zone's 25% buffer on the wood.
            Assert.Equal(5, LocationLoot(GameData.Wood));
            Assert.Equal(2, LocationLoot(GameData.Stone));
            Assert.Equal(1, LocationLoot(GameData.FoodTin));
            Assert.Equal(1, LocationLoot(GameData.Waterskin));
            Assert.Equal(2, LocationLoot(GameData.Fibre));
            Assert.Single(Object.FindObjectsOfType<GravelPatch>());   // of two
            AssertNoErrors();
        }
    }
}
