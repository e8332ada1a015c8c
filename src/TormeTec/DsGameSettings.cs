/*
 * Holds process-wide game state in statics: the version string, the item database, the current
 * settings, pause state and a pending loaded save. Awake fills the settings and the mouse, music
 * and brightness options from PlayerPrefs, using defaults for keys that are absent. The Load
 * methods read a save into gameSaver and raise isLoadingGame until GameLoadFinished clears both.
 */
using Devdog.General2;
using Devdog.Rucksack.Database;
using System;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;

namespace TormeTec{
public class DsGameSettings : MonoBehaviour
{
    // Version number
    public static readonly string Version = "EA.1.9.1";

    // Only load (e.g. when loading the game directly to the world scene in the editor)
    public bool loadOnly = false;

    // Item database
    [Required]
    [SerializeField] UnityItemDefinitionDatabase itemDefinitionDatabase = null;
    /// <summary>
    /// Set from the serialized field by the first Awake that finds it empty, so later instances
    /// keep the first database.
    /// </summary>
    public static UnityItemDefinitionDatabase ItemDefinitionDatabase { get { return staticItemDefinitionDatabase; } }
    private static UnityItemDefinitionDatabase staticItemDefinitionDatabase = null;

    // Game state:
    public static bool isLoadingGame = false;
    /// <summary>
    /// Holds the save read by a Load call until GameLoadFinished drops it.
    /// </summary>
    public static DsGameSaver gameSaver = null;

    // Settings
    public static Settings settings { get; protected set; }

    private void Awake(){ 
        // Settings is created once and kept across later Awake calls, so flags such as hardMode
        // survive; the PlayerPrefs values below are reloaded each time.
        if(settings == null){ settings = new Settings(); }
        if(staticItemDefinitionDatabase == null){ staticItemDefinitionDatabase = itemDefinitionDatabase; }
        
        if(PlayerPrefs.HasKey("invert mouse"))
        {
            MouseLook.invertY = (PlayerPrefs.GetInt("invert mouse") == 1);
        }
        else
        {
            MouseLook.invertY = false; // Defaults to false (non-inverted)
        }
        if(PlayerPrefs.HasKey("mouse sensitivity"))
        {
            MouseLook.XSensitivity = PlayerPrefs.GetFloat("mouse sensitivity");
            // Only one sensitivity is stored, so Y always mirrors X.
            MouseLook.YSensitivity = MouseLook.XSensitivity;
        }
        else
        {
            MouseLook.XSensitivity = 2.0f;  // Defaults to 2.0
            MouseLook.YSensitivity = MouseLook.XSensitivity;
        }

        if(PlayerPrefs.HasKey("music"))
        {
            settings.playMusic = PlayerPrefs.GetInt("music") == 1;
        }
        else
        {
            settings.playMusic = true;  // Defaults to true (playing)
        }

        if(PlayerPrefs.HasKey("music volume"))
        {
            settings.musicVolumeModifier = PlayerPrefs.GetFloat("music volume");
        }
        else
        {
            settings.musicVolumeModifier = 0.80f; // Defaults to 0.8 (80%)
        }

        AudioSource source = GetComponent<AudioSource>();
        if(source != null)
        {
            // The music volume scales a base of 0.15; with the default 0.8 modifier this gives
            // 0.12.
            source.volume = 0.15f * settings.musicVolumeModifier;
        }

        if(PlayerPrefs.HasKey("brightness"))
        {
            RenderSettings.ambientIntensity = PlayerPrefs.GetFloat("brightness");
        }
        else
        {
            RenderSettings.ambientIntensity = 1f; // Defaults to 1 (normal brightness)
        }
    }

    /// <summary>
    /// Needs Camera.main to exist. The saved FOV applies only in game, and leaving the game
    /// restores 65.
    /// </summary>
    public static void SetInGame(bool inGame)
    {
        settings.inGame = inGame;
        if(inGame)
        {
            if(PlayerPrefs.HasKey("FOV"))
            {
                Camera.main.fieldOfView = PlayerPrefs.GetFloat("FOV");
            }
            else
            {
                Camera.main.fieldOfView = 65.0f; // Set the default FOV
            }
        }
        else
        {
            Camera.main.fieldOfView = 65.0f; // Reset the default FOV
        }
    }

    public static void SetInMenu(bool inMenu)
    {
        settings.inMenu = inMenu;
    }

    public static void LoadGame()
    {
        isLoadingGame = true;
        gameSaver = DsGameSaver.LoadGame();
    }

    public static void LoadHardGame()
    {
        isLoadingGame = true;
        gameSaver = DsGameSaver.LoadHardGame();
    }

    public static void LoadExplorationGame()
    {
        isLoadingGame = true;
        gameSaver = DsGameSaver.LoadExplorationGame();
    }

    public static void GameLoadFinished()
    {
        gameSaver = null;
        isLoadingGame = false;
    }

    public void SetPause(bool pause)
    {
        settings.paused = pause;
        // SetPause, Pause and Unpause keep settings.paused and Time.timeScale in step; anything
        // driven by scaled time stops at 0.
        Time.timeScale = pause ? 0 : 1;
    }

    public static void Pause()
    {
        settings.paused = true;
        Time.timeScale = 0;
    }

    public static void Unpause()
    {
        settings.paused = false;
        Time.timeScale = 1;
    }
}

public class Settings
{
    public bool hardMode;
    public bool explorationMode;
    public bool inGame;
    public bool inMenu;
    public bool paused;
    /// <summary>
    /// Awake does not set showHints, so it stays true unless it is changed elsewhere.
    /// </summary>
    public bool showHints = true;
    public bool playMusic;
    public float musicVolumeModifier;
}

}
