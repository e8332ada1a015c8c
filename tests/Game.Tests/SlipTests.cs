using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using TormeTec;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The rules behind the mended slips of issues 17, 24 and 32, each played or called as the game does.</summary>
    public class SlipTests : GameTest
    {
        const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        static PlayerController Player => Find<PlayerController>();

        static object Field(object target, string name) => target.GetType().GetField(name, AnyMember).GetValue(target);

        static object Call(object target, string name, params object[] args) =>
            target.GetType().GetMethods(AnyMember).Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

        void SaveAndContinue() => Play("press Escape", "click Save and Main Menu", "seconds 1", "click Continue", "click Continue Normal", "seconds 5", "press Space", "frames 2");

        // Slip 1: leaving build mode must let FreeState use tools again.
        [Fact]
        public void ToolStillWorksAfterLeavingBuildMode()
        {
            NewGame();
            Player.CreateAndAddItem(GameData.Hammer, 1);
            Player.CreateAndAddItem(GameData.Canteen, 1);

            Assert.Contains("Right click to exit deconstruct mode", Play("press B", "press 6", "frames 2"));
            Play("press Mouse1", "press 2", "frames 2", "press Mouse0", "seconds 1");

            Assert.Contains("1 Canteen (2/5)", Play("show"));
            AssertNoErrors();
        }

        // Slip 2: a location of even width put beside the route on its left (the side that takes the
        // extra tile) keeps two tiles from the route, as on its right.
        [Fact]
        public void EvenWidthLocationOffTheRouteKeepsTwoTilesFromIt()
        {
            NewGame();
            var terraformer = Terraformer.instance;
            var location = GameData.NormalZone.randomLocations[0];
            var size = location.size;
            location.size = new Vector3Int(2, 0, 1);
            try
            {
                var generateTiles = typeof(Terraformer).GetMethod("GenerateTiles", AnyMember);
                var noTiles = Activator.CreateInstance(generateTiles.GetParameters()[0].ParameterType);
                var instructions = new TerraformerDirector.GenerationInstructions
                {
                    locationIndex = 0, isFixedLocation = false, locationLoot = new List<TerraformerDirector.Loot>(),
                    flightPathHarvestables = new List<ZoneDefinition.FlightPathHarvestable>(),
                };
                // A seed whose first draw puts the location on the side that takes the extra tile.
                int seed = 0;
                do UnityEngine.Random.InitState(++seed); while (UnityEngine.Random.Range(0, 2) != 0);
                UnityEngine.Random.InitState(seed);
                var before = Object.FindObjectsOfType<LocationLoader>();
                generateTiles.Invoke(terraformer, new object[] { noTiles, noTiles, true, new Vector3Int(0, 0, 1), false, instructions });

                var placed = Object.FindObjectsOfType<LocationLoader>().Except(before).Single();
                var route = (Vector3)Call(terraformer, "GetWaveRouteTarget", 6f, 0f);
                float tile = GameData.NormalZone.tileWidthUnits;
                int routeColumn = Mathf.FloorToInt((route.x + tile / 2f) / tile);
                int nearestColumn = Mathf.RoundToInt(placed.transform.position.x / tile) + location.size.x - 1;
                Assert.Equal(2, routeColumn - nearestColumn);
            }
            finally
            {
                location.size = size;
            }
        }

        // Slip 3: a water spring with a fixed count adds its own harvests to the water loot, up to
        // what the location still needs.
        [Fact]
        public void FixedCountSpringCountsItsOwnHarvestsOfTheWaterLoot()
        {
            NewGame();
            SceneManager.Register("Spring", () =>
            {
                var spring = new GameObject("Spring").AddComponent<Harvestable>();
                spring.madeOf = MadeOfType.Water;
                spring.alwaysSpawn = true;
                spring.dontControlNumberOfHarvests = true;
                spring.numberOfHarvests = 2;
            });
            var water = new TerraformerDirector.Loot(GameData.Waterskin, 5);
            var instructions = new TerraformerDirector.GenerationInstructions { locationLoot = new List<TerraformerDirector.Loot> { water } };

            // Loaded as the Terraformer loads a location, far from the player.
            var loader = Object.Instantiate(WorldPrefabs.LocationLoaderPrefab, new Vector3(3000f, 0f, 3000f), Quaternion.identity);
            NetworkServer.Spawn(loader);
            loader.GetComponent<LocationLoader>().Server_Load("Spring", instructions, new ZoneDefinition.LocationAlertSettings());
            Play("frames 3");

            Assert.Equal(2, water.spawnedAsHarvestable);
            AssertNoErrors();
        }

        // Slip 4: a camp keeps the zone's share of its traps (half, rounded down), when first made
        // and when restored from a save.
        [Fact]
        public void CampKeepsItsShareOfTrapsWhenMadeAndWhenRestored()
        {
            SceneManager.Register(WorldPrefabs.LocationSceneName, () =>
            {
                var location = new GameObject("Location");
                location.AddComponent<Rigidbody>().isKinematic = true;
                location.AddComponent<SphereCollider>().isTrigger = true;
                var controller = location.AddComponent<LocationController>();
                controller.traps = Enumerable.Range(1, 5).Select(i => new GameObject("Trap " + i)).ToArray();
                foreach (var trap in controller.traps)
                    trap.transform.SetParent(location.transform);
            });
            static int Traps() => Find<LocationController>().traps.Count(t => t != null);

            NewGame();
            Assert.Equal(2, Traps());

            SaveAndContinue();
            Assert.Equal(2, Traps());
        }

        // Slips 8 and 5: in a camp the alert bar shows the noise meter; the seeker that the full
        // meter calls up spawns and goes though nothing listens for it, and the meter restarts.
        [Fact]
        public void AlertBarShowsTheNoiseMeterAndTheSeekerComesAndGoes()
        {
            NewGame();
            Play("hold W 250", "hold D+LeftShift 60");
            Assert.Contains("seeker alert 15%", Play("show"));

            // As the airship's landing does, twice: the meter fills and the camp calls the seeker.
            var alerts = SeekerAlertSystem.instance;
            alerts.Server_RegisterNoise(Player.transform.position, NoiseLevel.Deafening);
            alerts.Server_RegisterNoise(Player.transform.position, NoiseLevel.Deafening);
            Play("seconds 4");
            var seeker = alerts.SpawnedSeeker;
            Assert.NotNull(seeker);

            // As the seeker does when it has lost the player.
            seeker.GetComponent<EnemyController>().Server_Despawn();
            alerts.Server_SeekerDespawned(false, true);
            Assert.Contains("seeker alert 50%", Play("show"));
            AssertNoErrors();
        }

        // Slip 6: while flying, replaying the ambience keeps the flying ambience.
        [Fact]
        public void FlyingAmbienceStaysWhenReplayed()
        {
            NewGame();
            var ambience = Ambience.instance;
            ambience.SetFlying(true);
            Play("seconds 2");

            ambience.PlayAmbience();
            Play("seconds 2");

            var audible = ambience.GetComponents<AudioSource>().Where(s => s.volume > 0f).Select(s => s.clip.name);
            Assert.Equal(new[] { "flying wind" }, audible);
        }

        // Slip 7: at a station with two fuels, F adds the first and G the second, as its prompt says.
        [Fact]
        public void FuelKeysAddTheFuelThePromptNames()
        {
            NewGame();
            Player.CreateAndAddItem(GameData.Coal, 2);
            Player.CreateAndAddItem(GameData.Wood, 2);
            // A smelter (coal, then wood) just ahead of the player, its fuel box in view.
            Find<AirshipStructure>().Server_BuildAppliance(AirshipStructure.Appliances.Smelter, new Vector3(0f, 0f, 2f), Vector3.zero,
                5, 4, 5, StructureSpaceDefinition.SpaceSpot.Floor);

            string prompt = Play("frames 2");
            Assert.Contains("F to add Coal (2)", prompt);
            Assert.Contains("G to add Wood (2)", prompt);

            Play("press F");
            Assert.Equal((1, 2), (Player.GetItemCount(GameData.Coal), Player.GetItemCount(GameData.Wood)));
            Play("press G");
            Assert.Equal((1, 1), (Player.GetItemCount(GameData.Coal), Player.GetItemCount(GameData.Wood)));
            AssertNoErrors();
        }

        // Slip 9: music turned off and applied, then on and applied, is saved and played on.
        [Fact]
        public void MusicTurnedOffThenOnIsSavedOn()
        {
            Play("click Settings", "click Music Off", "click Apply", "click Music On", "click Apply");

            Assert.Equal(1, PlayerPrefs.GetInt("music"));
            Assert.True(DsGameSettings.settings.playMusic);
        }

        // Slip 10: clearing a tile destroys every child of its "batched" meshes, not every other one.
        [Fact]
        public void ClearingATileDestroysAllItsBatchedMeshes()
        {
            NewGame();
            var terraformer = Terraformer.instance;
            var tile = ((Array)Field(terraformer, "terrainGrid")).Cast<object>()
                .First(gp => Field(gp, "tileConfig") is var config && !(bool)Field(config, "isLocation") && (GameObject)Field(config, "tile") != null);
            var batched = new GameObject("batched");
            batched.transform.SetParent(((GameObject)Field(Field(tile, "tileConfig"), "tile")).transform);
            for (int i = 0; i < 4; i++)
            {
                var mesh = new GameObject("Baked " + i);
                mesh.transform.SetParent(batched.transform);
                mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            }

            Call(terraformer, "DestroyTileContents", tile);

            Assert.Equal(0, batched.transform.childCount);
        }

        // Issue 24, 1: a story message that comes while another fades is shown when the fade ends.
        [Fact]
        public void StoryMessageThatComesWhileAnotherFadesIsShownAfterIt()
        {
            NewGame();
            Player.SetStoryMessage("An abandoned camp.", true);
            Player.SetStoryMessage("Something stirs beneath the sand");

            Assert.Contains("story: Something stirs beneath the sand", Play("seconds 7"));

            // Issue 32, 19: a message that cuts a fade short ends the fade, so the next one shows.
            Player.SetStoryMessage("An abandoned camp.", true);
            Play("seconds 5.5");
            Player.SetStoryMessage("E to open", false, 5f, true);
            Player.SetStoryMessage("Someone may still live here.");
            Assert.Contains("story: Someone may still live here.", Play("frames 2"));
        }

        // Issue 24, 2: a door left open is still open after Save and Continue.
        [Fact]
        public void DoorLeftOpenIsStillOpenAfterContinue()
        {
            NewGame();
            Find<Door>().OnTriggerUsed(Player.GetComponent<DsPlayer>(), null);

            SaveAndContinue();
            Assert.True(Find<Door>().isOpen);
            AssertNoErrors();
        }

        // Issue 24, 3: after a fatal fall from the airship the coffin lies where the player landed,
        // through Save and Continue, with the items in it.
        [Fact]
        public void CoffinOfAFatalFallFromTheAirshipStaysWhereThePlayerLanded()
        {
            NewGame();
            Play("seconds 3");
            Player.CreateAndAddItem(GameData.Wood, 1);
            Player.CreateAndAddItem(GameData.Axe, 1);
            // At the burner, up some 15 above the ground, then off the deck.
            Play("mouse 112.5 -20", "press F", "press E", "seconds 17", "mouse -67.5 20", "hold W 60", "seconds 3");
            Assert.True(Player.IsDead);
            var landed = Player.transform.position;

            Play("seconds 6");
            SaveAndContinue();
            var coffin = Object.FindObjectsOfType<DsItemCollectionCreator>().Single(c => c.name.StartsWith("Coffin")).transform;
            Assert.InRange(Vector3.Distance(landed, coffin.position), 0f, 0.1f);
            Assert.Equal(1, coffin.GetComponent<DsItemCollectionCreator>().collection.GetAll().Count(i => i.itemDefinition == GameData.Axe));
            AssertNoErrors();
        }

        // Issue 24, 4: show tells of the Seeker's heard-noise icon only while the HUD shows it.
        [Fact]
        public void ShowTellsOfTheHeardNoiseIconOnlyWhileItShows()
        {
            NewGame();
            HUD.instance.ShowEnemyHeardNoiseIcon();

            Assert.Contains("the Seeker heard a noise", Play("show"));
            Assert.DoesNotContain("the Seeker heard a noise", Play("seconds 1", "show"));
        }

        // Issue 21: the wind's push is a world vector, whichever way the hull faces (only the engine's is
        // the hull's own): turned from the wind, the airship still drifts with it.
        [Fact]
        public void HullTurnedFromTheWindStillDriftsWithIt()
        {
            NewGame();
            Play("seconds 3");
            var airship = Find<AirshipController>();
            Player.CreateAndAddItem(GameData.Coal, 1);
            Play("mouse 112.5 -20", "press G", "frames 1", "press E");
            for (int i = 0; i < 40 && airship.transform.position.y < Terraformer.elevationHeight + airship.yWindKicksIn; i++)
                Play("seconds 0.5");
            airship.transform.rotation = Quaternion.Euler(0f, airship.transform.eulerAngles.y + 90f, 0f);

            var start = airship.transform.position;
            Play("seconds 2");

            var drift = Vector3.Scale(airship.transform.position - start, new Vector3(1f, 0f, 1f));
            Assert.True(drift.magnitude > 5f, "drifted " + drift);
            Assert.True(Vector3.Angle(drift, Wind.instance.Velocity) < 5f, "drifted " + drift + " in the wind " + Wind.instance.Velocity);
        }
    }
}
