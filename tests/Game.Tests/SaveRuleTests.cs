using System;
using System.IO;
using System.Linq;
using OdinSerializer;
using TormeTec;
using UnityEngine;
using Xunit;
using Structures = TormeTec.AirshipStructure.Structures;
using Appliances = TormeTec.AirshipStructure.Appliances;

namespace Game.Tests
{
    /// <summary>DsGameSaver: each mode's save file, and older saves brought up to the current layout.</summary>
    public class SaveRuleTests : GameTest
    {
        [Fact]
        public void EachModeSavesToItsOwnFile()
        {
            NewGame();
            var settings = DsGameSettings.settings;
            string[] Saves() => Directory.GetFiles(Application.persistentDataPath, "savegame*").Select(Path.GetFileName).OrderBy(n => n).ToArray();

            settings.explorationMode = true;
            new DsGameSaver().SaveGame();
            Assert.Equal(new[] { "savegame-exploration.txt" }, Saves());
            settings.hardMode = true; // both set: hard mode wins
            new DsGameSaver().SaveGame();
            settings.hardMode = settings.explorationMode = false;
            new DsGameSaver().SaveGame();
            Assert.Equal(new[] { "savegame-exploration.txt", "savegame-hard.txt", "savegame.txt" }, Saves());
            AssertNoErrors();
        }

        [Fact]
        public void UnversionedSaveTakesEveryUpgradeInEachMode()
        {
            // Cadence 3 moves to 4 (1.3), then stays; the next location 5 goes to 6 (1.3) and back to 5
            // (1.4); the endless draws 7, 8, 9, 10 become 7, 9, 10, 12 (1.6) and 8, 10, 11, 13 (1.9).
            var legacy = Save(null, new[] { 2, 3 }, 5, new[] { 7, 8, 9, 10 });
            Write("savegame.txt", legacy);
            Write("savegame-hard.txt", legacy);
            Write("savegame-exploration.txt", legacy);

            foreach (var data in new[] { DsGameSaver.LoadGame(), DsGameSaver.LoadHardGame(), DsGameSaver.LoadExplorationGame() })
            {
                Assert.Equal("EA.1.9.1", data.gameVersion);
                Assert.Equal(new[] { 2, 4 }, data.TerraformerData.locations.Select(l => l.locationCadenceIndex));
                Assert.Equal(5, data.TerraformerDirectorData.nextLocationIndex);
                Assert.Equal(new[] { 8, 10, 11, 13 }, data.TerraformerDirectorData.infiniteModeCadenceIndexes);
                Assert.True(data.resetCurrentLocationsLoot);
                // 1.7.1 lowers appliances and decorations only; 1.9.1 leaves one bucket a slot.
                Assert.Equal(new[] { 1f, 0.89f, 0.89f }, data.AirshipData.buildLog.Select(b => (float)Math.Round(b.localPosition.y, 3)));
                Assert.Equal(new[] { 1, 5 }, data.PlayerData.playerInventory.Select(i => i.amount));
            }
        }

        [Fact]
        public void LaterVersionsTakeOnlyTheStepsAfterThem()
        {
            // From 1.3: a cadence index of 6 or more clears every location (1.4); the next location 11
            // is past 1.4's range and becomes 13 (1.6), which 1.9 leaves alone.
            Write("savegame.txt", Save("EA.1.3", new[] { 2, 6 }, 11, new int[0]));
            var data = DsGameSaver.LoadGame();
            Assert.Empty(data.TerraformerData.locations);
            Assert.Equal(13, data.TerraformerDirectorData.nextLocationIndex);

            // From 1.5, which takes the step to 1.6 as 1.4 does: each location moves once (8 to 9, not
            // on to 10), then 1.9 adds one from 7 up.
            Write("savegame.txt", Save("EA.1.5", new[] { 6, 8, 9, 10 }, 9, new int[0]));
            data = DsGameSaver.LoadGame();
            Assert.Equal(new[] { 6, 10, 11, 13 }, data.TerraformerData.locations.Select(l => l.locationCadenceIndex));
            Assert.Equal(11, data.TerraformerDirectorData.nextLocationIndex);

            // "vEA.1.8" leads to 1.9 as "EA.1.8" does; 1.9.1 clamps buckets on the action bar, in
            // coffins and in storage too, and passes parts without storage.
            var old = Save("vEA.1.8", new[] { 7 }, 8, new int[0]);
            old.PlayerData.playerActionBar = new[] { Item("Bucket", 2) };
            old.PlayerData.coffins = new[] { new PlayerController.CoffinData { items = new[] { Item("Bucket", 2) } } };
            old.AirshipData.buildLog[1].storageItems = new[] { Item("Bucket", 4), Item("Wood", 4) };
            Write("savegame.txt", old);
            data = DsGameSaver.LoadGame();
            Assert.Equal(new[] { 8 }, data.TerraformerData.locations.Select(l => l.locationCadenceIndex));
            Assert.Equal(9, data.TerraformerDirectorData.nextLocationIndex);
            Assert.Equal(1, data.PlayerData.playerActionBar[0].amount);
            Assert.Equal(1, data.PlayerData.coffins[0].items[0].amount);
            Assert.Equal(new[] { 1, 4 }, data.AirshipData.buildLog[1].storageItems.Select(i => i.amount));
            Assert.False(data.resetCurrentLocationsLoot);
            Assert.Equal(1f, data.AirshipData.buildLog[1].localPosition.y);

            // A current save is loaded as it is.
            Write("savegame.txt", Save("EA.1.9.1", new[] { 7 }, 8, new[] { 8 }));
            data = DsGameSaver.LoadGame();
            Assert.Equal(new[] { 7 }, data.TerraformerData.locations.Select(l => l.locationCadenceIndex));
            Assert.Equal(3, data.PlayerData.playerInventory[0].amount);
        }

        /// <summary>A save as an older version wrote it: a platform, a burner and a decoration, three buckets and five wood.</summary>
        static DsGameSaver Save(string version, int[] locations, int nextLocation, int[] endless)
        {
            return new DsGameSaver
            {
                gameVersion = version,
                TerraformerData = new Terraformer.SaveData
                {
                    locations = locations.Select(i => new LocationLoader.SaveData { locationCadenceIndex = i }).ToArray(),
                },
                TerraformerDirectorData = new TerraformerDirector.SaveData { nextLocationIndex = nextLocation, infiniteModeCadenceIndexes = endless },
                AirshipData = new AirshipController.SaveData
                {
                    buildLog = new[]
                    {
                        new AirshipStructure.BuildLog { structureType = Structures.Platform, localPosition = Vector3.up },
                        new AirshipStructure.BuildLog { applianceType = Appliances.Burner, localPosition = Vector3.up },
                        new AirshipStructure.BuildLog { decorationDefinitionID = Host.GameData.PottedCactus.ID, localPosition = Vector3.up },
                    },
                },
                PlayerData = new PlayerController.SaveData
                {
                    playerInventory = new[] { Item("Bucket", 3), Item("Wood", 5) },
                    playerActionBar = new DsGameSaver.SavedItem[0],
                    coffins = new PlayerController.CoffinData[0],
                },
            };
        }

        static DsGameSaver.SavedItem Item(string name, int amount) => new DsGameSaver.SavedItem { name = name, amount = amount };

        static void Write(string file, DsGameSaver data)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, file), SerializationUtility.SerializeValue(data, DataFormat.JSON));
        }
    }
}
