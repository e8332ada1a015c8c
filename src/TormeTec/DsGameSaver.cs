/*
 * Gathers save data from the player, airship, terraformer and terraformer director into one
 * serializable object and writes it as JSON to one of three per-mode files under the persistent
 * data path. Loading reads a file back and passes the stored version through a chain of upgrade
 * steps. Each step rewrites location indexes, positions or item amounts and then stamps the next
 * version string, so an old save is migrated step by step to the current one. Other helpers test
 * for, delete and locate the files, and flatten an item collection into SavedItem records.
 */
using Devdog.General2;
using OdinSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.Collections;

namespace TormeTec{

/// <summary>
/// The whole instance is serialized, including the upgrade flag, so any public field added here
/// ends up in the save file.
/// </summary>
[Serializable]
public class DsGameSaver
{
    /// <summary>
    /// Stamped from DsGameSettings.Version on save; the load methods compare it against known
    /// strings to decide which upgrades to run.
    /// </summary>
    public string gameVersion;
    public PlayerController.SaveData PlayerData;
    public AirshipController.SaveData AirshipData;
    public Terraformer.SaveData TerraformerData;
    public TerraformerDirector.SaveData TerraformerDirectorData;
    /// <summary>
    /// Set to true only by the EA.1.7 upgrade; SaveGame does not change it, so it is written back
    /// with whatever value this instance already holds.
    /// </summary>
    public bool resetCurrentLocationsLoot;

    public DsGameSaver(){}

    // Save the game by calling the save functions on individual components
    public void SaveGame()
    {
        gameVersion = DsGameSettings.Version;
        // Every source must exist before saving: a missing current player, airship controller or
        // singleton instance throws here, before any file is written.
        PlayerData = PlayerManager.currentPlayer.GetComponent<PlayerController>().Save();
        AirshipData = UnityEngine.Object.FindObjectOfType<AirshipController>().Save();
        TerraformerData = Terraformer.instance.Save();
        TerraformerDirectorData = TerraformerDirector.instance.Save();

        string filename;
        // Hard mode is tested first, so if both mode flags are set the save goes to the hard file.
        if(DsGameSettings.settings.hardMode)
        {
            filename = "savegame-hard.txt";
        }
        else if(DsGameSettings.settings.explorationMode)
        {
            filename = "savegame-exploration.txt";
        }
        else
        {
            filename = "savegame.txt";
        }

        string fullPath = Path.Combine(Application.persistentDataPath, filename);  
        byte[] bytes = SerializationUtility.SerializeValue(this, DataFormat.JSON);  
        // WriteAllBytes replaces any earlier save in that slot as a whole.
        File.WriteAllBytes(fullPath, bytes);

        if(HUD.instance != null)
        {
            HUD.instance.ShowLogItem("Game saved");
        }
    }

    /// <summary>
    /// Reads the normal-mode file; ReadAllBytes throws if the file is missing, so callers can check
    /// DoesSaveGameExist first.
    /// </summary>
    public static DsGameSaver LoadGame()
    {
        // Read file as bytes
        byte[] bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "savegame.txt"));
        DsGameSaver data = SerializationUtility.DeserializeValue<DsGameSaver>(bytes, DataFormat.JSON);
        
        // Upgrade save games to the next version
        if(string.IsNullOrEmpty(data.gameVersion))
        {
            // Each upgrade ends by setting gameVersion to the value the next block tests for, so
            // the blocks cascade in one pass. For example, a save stamped EA.1.6.1 runs
            // UpgradeToEA_1_7 and becomes EA.1.7, then runs UpgradeToEA_1_7_1, UpgradeToEA_1_9 and
            // UpgradeToEA_1_9_1, ending at EA.1.9.1. A save with no version runs all seven steps;
            // one at EA.1.9.1, or at any unlisted string, runs none.
            UpgradeToEA_1_3(data);
        }
        // The blocks must stay in ascending version order, because a block placed before the one
        // that produces its version would never see that version.
        if(data.gameVersion == "EA.1.3")
        {
            UpgradeToEA_1_4(data);
        }
        if(data.gameVersion == "EA.1.4" || data.gameVersion == "EA.1.4.1" || data.gameVersion == "EA.1.5")
        {
            UpgradeToEA_1_6(data);
        }
        if(data.gameVersion == "EA.1.6" || data.gameVersion == "EA.1.6.1" || data.gameVersion == "EA.1.6.2")
        {
            UpgradeToEA_1_7(data);
        }
        if(data.gameVersion == "EA.1.7")
        {
            UpgradeToEA_1_7_1(data);
        }
        // Both the EA and vEA spellings of 1.8 are accepted, so saves stamped with either form are
        // migrated.
        if(data.gameVersion == "EA.1.7.1" || data.gameVersion == "EA.1.8" || data.gameVersion == "vEA.1.8" || data.gameVersion == "vEA.1.8.1")
        {
            UpgradeToEA_1_9(data);
        }
        if(data.gameVersion == "EA.1.9")
        {
            UpgradeToEA_1_9_1(data);
        }

        return data;
    }

    /// <summary>
    /// Same upgrade chain as LoadGame, applied to the hard-mode file.
    /// </summary>
    public static DsGameSaver LoadHardGame()
    {
        // Read file as bytes
        byte[] bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "savegame-hard.txt"));
        DsGameSaver data = SerializationUtility.DeserializeValue<DsGameSaver>(bytes, DataFormat.JSON);

        // Upgrade save games to the next version
        if(string.IsNullOrEmpty(data.gameVersion))
        {
            UpgradeToEA_1_3(data);
        }
        if(data.gameVersion == "EA.1.3")
        {
            UpgradeToEA_1_4(data);
        }
        if(data.gameVersion == "EA.1.4" || data.gameVersion == "EA.1.4.1" || data.gameVersion == "EA.1.5")
        {
            UpgradeToEA_1_6(data);
        }
        if(data.gameVersion == "EA.1.6" || data.gameVersion == "EA.1.6.1" || data.gameVersion == "EA.1.6.2")
        {
            UpgradeToEA_1_7(data);
        }
        if(data.gameVersion == "EA.1.7")
        {
            UpgradeToEA_1_7_1(data);
        }
        if(data.gameVersion == "EA.1.7.1" || data.gameVersion == "EA.1.8" || data.gameVersion == "vEA.1.8" || data.gameVersion == "vEA.1.8.1")
        {
            UpgradeToEA_1_9(data);
        }
        if(data.gameVersion == "EA.1.9")
        {
            UpgradeToEA_1_9_1(data);
        }

        return data;
    }

    /// <summary>
    /// Same upgrade chain, applied to the exploration-mode file.
    /// </summary>
    public static DsGameSaver LoadExplorationGame()
    {
        // Read file as bytes
        byte[] bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "savegame-exploration.txt"));
        DsGameSaver data = SerializationUtility.DeserializeValue<DsGameSaver>(bytes, DataFormat.JSON);

        // Upgrade save games to the next version
        if(string.IsNullOrEmpty(data.gameVersion))
        {
            UpgradeToEA_1_3(data);
        }
        if(data.gameVersion == "EA.1.3")
        {
            UpgradeToEA_1_4(data);
        }
        if(data.gameVersion == "EA.1.4" || data.gameVersion == "EA.1.4.1" || data.gameVersion == "EA.1.5")
        {
            UpgradeToEA_1_6(data);
        }
        if(data.gameVersion == "EA.1.6" || data.gameVersion == "EA.1.6.1" || data.gameVersion == "EA.1.6.2")
        {
            UpgradeToEA_1_7(data);
        }
        if(data.gameVersion == "EA.1.7")
        {
            UpgradeToEA_1_7_1(data);
        }
        if(data.gameVersion == "EA.1.7.1" || data.gameVersion == "EA.1.8" || data.gameVersion == "vEA.1.8" || data.gameVersion == "vEA.1.8.1")
        {
            UpgradeToEA_1_9(data);
        }
        if(data.gameVersion == "EA.1.9")
        {
            UpgradeToEA_1_9_1(data);
        }

        return data;
    }

    public static void DeleteSaveGames()
    {
        // Any exception is swallowed, and once one delete throws, the deletes after it in this
        // block are not attempted; File.Delete itself does not throw for a file that is absent.
        try
        {
            File.Delete(Path.Combine(Application.persistentDataPath, "savegame-exploration.txt"));
            File.Delete(Path.Combine(Application.persistentDataPath, "savegame-hard.txt"));
            File.Delete(Path.Combine(Application.persistentDataPath, "savegame.txt"));
        }
        catch{}
    }

    public static bool DoesSaveGameExist()
    {
        return File.Exists(Path.Combine(Application.persistentDataPath, "savegame.txt"));
    }

    public static bool DoesHardSaveGameExist()
    {
        return File.Exists(Path.Combine(Application.persistentDataPath, "savegame-hard.txt"));
    }

    public static bool DoesExplorationSaveGameExist()
    {
        return File.Exists(Path.Combine(Application.persistentDataPath, "savegame-exploration.txt"));
    }

    public static string GetSaveGameFilepath()
    {
        return Path.Combine(Application.persistentDataPath, "savegame.txt");
    }

    public static string GetHardSaveGameFilepath()
    {
        return Path.Combine(Application.persistentDataPath, "savegame-hard.txt");
    }

    public static string GetExplorationSaveGameFilepath()
    {
        return Path.Combine(Application.persistentDataPath, "savegame-exploration.txt");
    }

    /// <summary>
    /// Walks every slot index from 0 to slotCount - 1, skips empty slots and records the slot
    /// number, so items can be placed back in the same slots. For example, a collection with items
    /// only in slots 0 and 3 yields two records, one with slot 0 and one with slot 3. Tool items
    /// also carry their mode and charge count; other items leave both at 0.
    /// </summary>
    public static SavedItem[] GetCollectionData(Devdog.Rucksack.Collections.ICollection<IItemInstance> collection)
    {
        List<SavedItem> savedItems = new List<SavedItem>();
        for(int i = 0; i < collection.slotCount; i++)
        {
            if(collection[i] == null)
            {
                continue;
            }
            IItemDefinition itemDefinition = collection[i].itemDefinition;
            SavedItem savedItem = new SavedItem{itemID = collection[i].ID, 
                                                definitionID = itemDefinition.ID, 
                                                amount = collection.GetAmount(i), 
                                                slot = i, 
                                                name = itemDefinition.name};
            if(itemDefinition is ToolDefinition)
            {
                ToolInstance collectionItem = collection[i] as ToolInstance;
                savedItem.mode = collectionItem.Mode;
                savedItem.charges = collectionItem.ChargeCount;
            }
            savedItems.Add(savedItem);
        }

        return savedItems.ToArray();
    }

    /// <summary>
    /// Shifts stored location cadence indexes of 3 or more up by one, so 3 becomes 4 and 2 stays.
    /// The next location index is shifted only within the 4 to 10 range, so 10 becomes 11 while 11
    /// is left alone.
    /// </summary>
    private static void UpgradeToEA_1_3(DsGameSaver data)
    {
        foreach(LocationLoader.SaveData location in data.TerraformerData.locations)
        {
            if(location.locationCadenceIndex >= 3)
            {
                location.locationCadenceIndex++;
            }
        }
        if(data.TerraformerDirectorData.nextLocationIndex >= 4 && data.TerraformerDirectorData.nextLocationIndex <= 10)
        {
            data.TerraformerDirectorData.nextLocationIndex++;
        }
        data.gameVersion = "EA.1.3";
    }

    /// <summary>
    /// If any stored location has a cadence index of 6 or more, all stored locations are discarded,
    /// not just that one. The foreach keeps walking the original array after the field is replaced,
    /// and the break ends the scan at the first match.
    /// </summary>
    private static void UpgradeToEA_1_4(DsGameSaver data)
    {
        foreach(LocationLoader.SaveData location in data.TerraformerData.locations)
        {
            if(location.locationCadenceIndex >= 6)
            {
                data.TerraformerData.locations = new LocationLoader.SaveData[0];    // Reset the location array as this version added a new section in the middle and so the loaded locations don't work
                break;
            }
        }
        // Example: a next location index of 6 becomes 5, while 5 and 11 are untouched.
        if(data.TerraformerDirectorData.nextLocationIndex >= 6 && data.TerraformerDirectorData.nextLocationIndex <= 10)
        {
            data.TerraformerDirectorData.nextLocationIndex--;   // This version removed a infinite entry from the list so we need to decrement back to the next valid entry
        }
        data.gameVersion = "EA.1.4";
    }

    /// <summary>
    /// The else-if chain tests each value once, so 8 becomes 9 and stops there; separate ifs would
    /// carry it on through 10 to 12. The same mapping is applied to the infinite-mode list below.
    /// </summary>
    private static void UpgradeToEA_1_6(DsGameSaver data)
    {
        foreach(LocationLoader.SaveData location in data.TerraformerData.locations)
        {
            if(location.locationCadenceIndex == 8)
            {
                location.locationCadenceIndex = 9; // The Thunderlands location was changed so the index is now 9
            }
            else if(location.locationCadenceIndex == 9)
            {
                location.locationCadenceIndex = 10; // The Dragon location was changed so the index is now 10
            }
            else if(location.locationCadenceIndex == 10)
            {
                location.locationCadenceIndex = 12; // The Ayle location was changed so the index is now 12
            }
        }
        // A next location index of 9 or 10 moves up one, 11 and 12 both become 13, and values
        // below 9 or above 12 are kept.
        if(data.TerraformerDirectorData.nextLocationIndex >= 9 && data.TerraformerDirectorData.nextLocationIndex <= 10)
        {
            data.TerraformerDirectorData.nextLocationIndex++;   // This version added new entries in the middle of the list, so we need to increment to account for the offset
        }
        else if(data.TerraformerDirectorData.nextLocationIndex > 10 && data.TerraformerDirectorData.nextLocationIndex <= 12)
        {
            data.TerraformerDirectorData.nextLocationIndex = 13; // Ayle is no longer a progression level. It is after Dragon Rock so it becomes 13
        }

        for(int i = 0; i < data.TerraformerDirectorData.infiniteModeCadenceIndexes.Length; i++)
        {
            if(data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] == 8)
            {
                data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] = 9; // The Thunderlands location was changed so the index is now 9
            }
            else if(data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] == 9)
            {
                data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] = 10; // The Dragon location was changed so the index is now 10
            }
            else if(data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] == 10)
            {
                data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] = 12; // The Ayle location was changed so the index is now 12
            }
        }

        data.gameVersion = "EA.1.6";
    }

    /// <summary>
    /// Only raises the loot reset flag; acting on it is left to whichever code reads the loaded
    /// DsGameSaver.
    /// </summary>
    private static void UpgradeToEA_1_7(DsGameSaver data)
    {
        data.resetCurrentLocationsLoot = true;
        data.gameVersion = "EA.1.7";
    }

    /// <summary>
    /// Lowers the y position by 0.11 for build log entries that hold an appliance or a decoration,
    /// so 1.5 becomes 1.39; plain structure entries keep their position.
    /// </summary>
    private static void UpgradeToEA_1_7_1(DsGameSaver data)
    {
        foreach(AirshipStructure.BuildLog buildLog in data.AirshipData.buildLog)
        {
            if(buildLog.applianceType != AirshipStructure.Appliances.None ||
            buildLog.decorationDefinitionID != Guid.Empty)
            {
                buildLog.localPosition.y -= 0.11f;  // This was previously adjusted in the prefab so we need to remove that correction since it is already applied here
            }
        }
        data.gameVersion = "EA.1.7.1";
    }

    /// <summary>
    /// Stored location and infinite-mode indexes of 7 or more move up by one. The next location
    /// index moves only within the 8 to 12 range, so a next index of 7 stays 7 and 12 becomes 13.
    /// </summary>
    private static void UpgradeToEA_1_9(DsGameSaver data)
    {
        foreach(LocationLoader.SaveData location in data.TerraformerData.locations)
        {
            if(location.locationCadenceIndex >= 7)
            {
                location.locationCadenceIndex++;    // Location list changed. There is a new Cultist cache after the Cliff location so we need to increment the index by 1
            }
        }
        if(data.TerraformerDirectorData.nextLocationIndex >= 8 && data.TerraformerDirectorData.nextLocationIndex <= 12)
        {
            data.TerraformerDirectorData.nextLocationIndex++;   // This version added new entries in the middle of the list, so we need to increment to account for the offset
        }

        for(int i = 0; i < data.TerraformerDirectorData.infiniteModeCadenceIndexes.Length; i++)
        {
            if(data.TerraformerDirectorData.infiniteModeCadenceIndexes[i] >= 7)
            {
                data.TerraformerDirectorData.infiniteModeCadenceIndexes[i]++; // Location list changed. There is a new Cultist cache after the Cliff location so we need to increment the index by 1
            }
        }

        data.gameVersion = "EA.1.9";
    }

    /// <summary>
    /// Caps every SavedItem named Bucket at an amount of 1 in the inventory, action bar, coffins
    /// and airship storage, so 3 becomes 1. Matching uses the stored name string. SavedItem is a
    /// class, so setting amount through the foreach variable changes the stored record.
    /// </summary>
    private static void UpgradeToEA_1_9_1(DsGameSaver data)
    {
        foreach(SavedItem savedItem in data.PlayerData.playerInventory)
        {
            if(savedItem.name == "Bucket" && savedItem.amount > 1) { savedItem.amount = 1; }
        }
        foreach(SavedItem savedItem in data.PlayerData.playerActionBar)
        {
            if(savedItem.name == "Bucket" && savedItem.amount > 1) { savedItem.amount = 1; }
        }
        foreach(PlayerController.CoffinData coffinData in data.PlayerData.coffins)
        {
            foreach(SavedItem savedItem in coffinData.items)
            {
                if(savedItem.name == "Bucket" && savedItem.amount > 1) { savedItem.amount = 1; }
            }
        }
        foreach(AirshipStructure.BuildLog buildLog in data.AirshipData.buildLog)
        {
            if(buildLog.storageItems != null && buildLog.storageItems.Length > 0)
            {
                foreach(SavedItem savedItem in buildLog.storageItems)
                {
                    if(savedItem.name == "Bucket" && savedItem.amount > 1) { savedItem.amount = 1; }
                }
            }
        }
        data.gameVersion = "EA.1.9.1";
    }

    /// <summary>
    /// Holds one occupied slot of a saved collection; GetCollectionData fills mode and charges only
    /// for tool items.
    /// </summary>
    [Serializable]
    public class SavedItem
    {
        public Guid definitionID;
        public Guid itemID;
        public string name;
        public int amount;
        public int slot;
        public int mode;
        public int charges;
    }
}

}
