using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Host;
using TormeTec;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;
using Instructions = TormeTec.TerraformerDirector.GenerationInstructions;

namespace Game.Tests
{
    /// <summary>TerraformerDirector's locations, terrain style and loot; LocationLoader's loot budget.</summary>
    public class WorldRuleTests : GameTest
    {
        static TerraformerDirector Director => TerraformerDirector.instance;

        [Fact]
        public void LocationsFollowTheCadenceThenAlternateAndTheZoneEndsWithADrop()
        {
            Director.Configure(GameData.NormalZone);
            var placed = new List<(int gen, Instructions at)>();
            var all = new List<Instructions>();
            for (int gen = 0; placed.Count < 6; gen++)
            {
                // Side generations (off the primary direction) never count towards a location.
                Assert.Equal(-1, Director.GetGenerationInstructions(false).locationIndex);
                var instructions = Director.GetGenerationInstructions(true);
                all.Add(instructions);
                if (instructions.locationIndex >= 0)
                    placed.Add((gen, instructions));
            }

            // The start location first, then (in this zone) 24 + 2 per cadence index apart; after
            // the cadence the draw never repeats the last one and skips the start.
            Assert.Equal(new[] { 0, 24, 50, 78, 104, 132 }, placed.Select(p => p.gen));
            Assert.Equal(new[] { 0, 1, 2, 1, 2, 1 }, placed.Select(p => p.at.locationCadenceIndex));
            var start = placed[0].at;
            Assert.True(start.isFixedLocation && start.startLocation);
            Assert.Equal(GameData.NormalZone.startLocationGridOffset, start.locationGridOffset);
            Assert.All(placed.Skip(1), p => Assert.False(p.at.startLocation));
            // The camp is drawn from the random locations; the ruin, the last, is the zone's fixed one.
            Assert.Equal(placed.Skip(1).Select(p => p.at.locationCadenceIndex == 2), placed.Skip(1).Select(p => p.at.isFixedLocation));

            // The last cadence location (at 50) ends the zone: four generations on the ground drops a
            // level, and the generations after are in end-of-zone mode.
            Assert.Equal(new[] { 54 }, Enumerable.Range(0, 78).Where(g => all[g].isCliff));
            Assert.Equal(-1, all[54].cliffTerrainElevationModifier);
            Assert.Equal(all[53].terrainElevation - 1, all[54].terrainElevation);
            Assert.Equal(all[54].terrainElevation, all[77].terrainElevation);
            Assert.Equal(Enumerable.Range(55, 23), Enumerable.Range(0, 78).Where(g => all[g].endOfZoneMode));
        }

        [Fact]
        public void TerrainStartsFlatThenBlendsToAnotherStyleThatHolds()
        {
            var zone = GameData.NormalZone;
            Director.Configure(zone);
            var start = Director.GetGenerationInstructions(true);
            Assert.Equal(zone.terrainPreStartScaleY, start.terrainMinScaleY);
            Assert.Same(zone.terrainMaterials[0], start.terrainMaterial);
            Assert.Same(zone.cliffMaterials[0], start.cliffTerrainMaterial);

            // The next generation picks a new style: a blend towards the other material, with the
            // matching cliff material, and a new height reached step by step.
            var steps = new List<Instructions> { Director.GetGenerationInstructions(true) };
            Assert.DoesNotContain(steps[0].terrainMaterial, zone.terrainMaterials);
            Assert.Same(zone.cliffMaterials[1], steps[0].cliffTerrainMaterial);
            // Side generations carry the blend on as well.
            for (int i = 0; i < 10; i++)
                steps.Add(Director.GetGenerationInstructions(false));
            for (int i = 0; i < 30; i++)
                steps.Add(Director.GetGenerationInstructions(true));
            Assert.All(steps.Skip(10), s => Assert.Same(zone.terrainMaterials[1], s.terrainMaterial));

            float goal = steps.Last().terrainMinScaleY;
            var heights = steps.Select(s => s.terrainMinScaleY).ToList();
            Assert.All(steps, s => Assert.Equal(s.terrainMinScaleY + zone.terrainVariationScaleY, s.terrainMaxScaleY, 4));
            Assert.All(heights.Skip(10), h => Assert.Equal(goal, h));
            Assert.All(heights.Zip(heights.Skip(1)), p => Assert.True(Mathf.Abs(p.Second - goal) <= Mathf.Abs(p.First - goal) + 1e-5f));
            Assert.InRange(goal, zone.terrainMinScaleY, zone.terrainMaxScaleY);
        }

        [Fact]
        public void RestoredDirectorWaitsBeforeItsNextLocationAndStyle()
        {
            var zone = GameData.NormalZone;
            Director.Configure(zone);
            for (int i = 0; i < 15; i++)
                Director.GetGenerationInstructions(true);
            var saved = Director.Save();
            // An older save could hold a spent or negative count.
            saved.tilesToNextLocation = -3;
            saved.tilesToNextStyleChange = 0;
            DsGameSettings.gameSaver = new DsGameSaver { TerraformerDirectorData = saved };
            try { Director.Restore(zone); }
            finally { DsGameSettings.gameSaver = null; }

            var after = Enumerable.Range(0, 3).Select(_ => Director.GetGenerationInstructions(true)).ToList();
            Assert.Equal(new[] { -1, -1, 0 }, after.Select(i => i.locationIndex));
            Assert.Equal(1, after[2].locationCadenceIndex);
            // The first generation keeps the restored style; the second picks a new one (a blend).
            Assert.Contains(after[0].terrainMaterial, zone.terrainMaterials);
            Assert.DoesNotContain(after[1].terrainMaterial, zone.terrainMaterials);
        }

        [Fact]
        public async Task ZoneWithoutASpecialStartAndTwoCadenceEntriesGeneratesPastItsCadence()
        {
            // A copy of the zone: no special start, only the start and the camp, locations 20
            // generations apart, and a boulder by the flight path that rolls two each time.
            var zone = Object.Instantiate(GameData.NormalZone);
            zone.specialStartLocation = false;
            zone.generationsBetweenLocationsStart = zone.generationsBetweenLocationsMaximum = 20;
            zone.generationsBetweenLocationsIncrease = 0;
            zone.locationCadence = new ZoneDefinition.LocationCadenceList { zone.locationCadence[0], zone.locationCadence[1] };
            var boulder = zone.flightPathHarvestables[0];
            boulder.spawnAfterLocationIndex = 0;
            boulder.minNumBetweenLocations = boulder.maxNumBetweenLocations = 2;
            Director.Configure(zone);

            // The first style blends from its own material; a hang fails too, timed out.
            var all = new List<Instructions>();
            await Task.Run(() => { while (all.Count < 61) all.Add(Director.GetGenerationInstructions(true)); }).WaitAsync(TimeSpan.FromSeconds(10));
            // After the cadence the camp, the only one left, comes again; each stretch has one slot
            // for a boulder, ten generations after its location.
            var at = Enumerable.Range(0, 61).Where(g => all[g].locationIndex >= 0);
            Assert.Equal(new[] { 20, 40, 60 }, at);
            Assert.Equal(new[] { 0, 1, 1 }, at.Select(g => all[g].locationCadenceIndex));
            Assert.Equal(new[] { 30, 50 }, Enumerable.Range(0, 61).Where(g => all[g].flightPathHarvestables.Count > 0));
        }

        [Fact]
        public void LocationLootTakesSpecificItemsBreaksDownRecipesAndAddsABuffer()
        {
            Director.Configure(GameData.NormalZone); // a 25% buffer
            var cadence = Cadence(true,
                Need(GameData.Wood, 4),
                Need(GameData.Stone, 2),
                Need(GameData.Coal, 2, specific: false), // no recipe: taken as it is
                new ZoneDefinition.LootRequirement { recipe = GameData.BulletRecipe, count = 3, mustBeSpecificItem = true, dontUseContainers = true },
                Need(GameData.FoodTin, 1, chance: 0f));
            cadence.excludeHarvestablesFor.Add(GameData.Stone);
            var instructions = new Instructions();
            Director.SetLocationLoot(instructions, cadence);
            var loot = instructions.locationLoot.ToDictionary(l => l.itemDefinition);

            // Three bullets are one craft: an ingot and a coal, the coal joining the coal entry.
            Assert.Equal(new DsItemDefinition[] { GameData.Wood, GameData.Stone, GameData.Coal, GameData.IronIngot }, loot.Keys);
            Assert.Equal(5, loot[GameData.Wood].required); // 4 and a quarter, rounded up
            Assert.Equal(2, loot[GameData.Stone].required); // under 3: no buffer
            Assert.Equal(4, loot[GameData.Coal].required); // 2 + 1, and its buffer
            Assert.Equal(1, loot[GameData.IronIngot].required);
            Assert.True(loot[GameData.Stone].dontIncludeHarvestables);
            Assert.False(loot[GameData.Wood].dontIncludeHarvestables);
            Assert.True(loot[GameData.Coal].dontUseContainers && loot[GameData.IronIngot].dontUseContainers);
            Assert.False(loot[GameData.Wood].dontUseContainers);

            // Items that need not be specific come whole or as their recipe's inputs, down to items
            // without a recipe: an ingot as two ore, a rope as three fibre.
            instructions = new Instructions();
            Director.SetLocationLoot(instructions, Cadence(false, Need(GameData.IronIngot, 4, specific: false), Need(GameData.Rope, 4, specific: false)));
            loot = instructions.locationLoot.ToDictionary(l => l.itemDefinition);
            int Count(DsItemDefinition item) => loot.TryGetValue(item, out var l) ? l.required : 0;
            Assert.Equal(4, Count(GameData.IronIngot) + Count(GameData.IronOre) / 2);
            Assert.Equal(4, Count(GameData.Rope) + Count(GameData.Fibre) / 3);
            Assert.True(Count(GameData.IronOre) > 0 && Count(GameData.Fibre) > 0);
        }

        [Fact]
        public void LocationKeepsOnlyThePickupsItsLootNeeds()
        {
            NewGame();
            // Without containers: one wood of the two lies there, no fibre goes into the chest, and
            // the rock pile (no stone wanted) is gone; the bucket always spawns.
            var wood = new TerraformerDirector.Loot(GameData.Wood, 1) { dontUseContainers = true };
            var location = Load(wood, new TerraformerDirector.Loot(GameData.Fibre, 2) { dontUseContainers = true });
            Assert.Equal(new[] { "Bucket", "Wood" }, Pickups(location));
            Assert.Empty(location.GetComponentInChildren<DsItemCollectionCreator>().collection.GetAll());
            Assert.Null(location.GetComponentInChildren<HarvestableSpawner>());
            Assert.Equal(1, wood.spawnedAsItems);

            // No wood wanted: both go.
            location = Load(new TerraformerDirector.Loot(GameData.Stone, 2));
            Assert.Equal(new[] { "Bucket" }, Pickups(location));
            AssertNoErrors();
        }

        /// <summary>The location scene loaded by a new loader with that loot, as Terraformer loads one.</summary>
        GameObject Load(params TerraformerDirector.Loot[] loot)
        {
            var instructions = new Instructions { locationLootAmount = ZoneDefinition.LocationType.Small };
            instructions.locationLoot.AddRange(loot);
            var go = Object.Instantiate(WorldPrefabs.LocationLoaderPrefab, new Vector3(0f, -50f, 300f), Quaternion.identity);
            NetworkServer.Spawn(go);
            go.GetComponent<LocationLoader>().Server_Load(WorldPrefabs.LocationSceneName, instructions, new ZoneDefinition.LocationAlertSettings());
            Play("frames 3");
            return go;
        }

        static IEnumerable<string> Pickups(GameObject location) =>
            location.GetComponentsInChildren<DsUNetItemPickup>().Select(p => p.itemDefinition.name).OrderBy(n => n);

        static ZoneDefinition.LootRequirement Need(DsItemDefinition item, int count, bool specific = true, float chance = 1f) =>
            new ZoneDefinition.LootRequirement { itemDefinition = item, count = count, mustBeSpecificItem = specific, chance = chance };

        static ZoneDefinition.LocationCadence Cadence(bool buffer, params ZoneDefinition.LootRequirement[] loot)
        {
            var cadence = new ZoneDefinition.LocationCadence
            {
                addBufferLoot = buffer,
                loot = new ZoneDefinition.LootRequirementList(),
                excludeHarvestablesFor = new ZoneDefinition.DsItemDefinitionList(),
            };
            foreach (var need in loot)
                cadence.loot.Add(need);
            return cadence;
        }
    }
}
