/*
 * Builds the main menu scene from code, setting the same fields that are normally set in the Unity
 * editor. Build creates the camera and event system, a network manager pointed at the Game and
 * Menu scenes, and one "Main Menu" object that carries the music source and the settings, screen
 * and function scripts. It then creates buttons whose click listeners call into those scripts, so
 * each script must exist before its buttons are made. MenuScreen's public fields are assigned
 * directly, and private serialized fields are set through reflection with Set. SettingsPanel is
 * internal so that another scene can build the same settings window.
 */
using System.Reflection;
using Devdog.General2.UI;
using TMPro;
using TormeTec;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The menu scene: camera, event system, the network manager, the game settings with the item
    /// database, the main menu (its music, announcements, continue and settings panels) and the
    /// buttons wired to MenuFunctions, MenuScreen and SettingsMenu as the inspector would.
    /// </summary>
    public static class MenuScene
    {
        public const string WebLink = "https://example.com/airship-game";
        /// <summary>
        /// Opaque mid grey, passed to SettingsMenu as notSelectedOptionColour so that options which
        /// are not chosen look dimmer than the white chosen one.
        /// </summary>
        static readonly Color dimmed = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static void Build()
        {
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();

            // Kept across scenes (DontDestroyOnLoad); the one made when the menu loads again gives way to it.
            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            // The player prefab comes from GameScene. NetworkManager loads onlineScene when a
            // session starts and offlineScene when it stops.
            network.playerPrefab = GameScene.PlayerPrefab();
            network.onlineScene = "Game";
            network.offlineScene = "Menu";

            // A bare RectTransform that every menu panel and button is parented under.
            var canvas = new GameObject("Canvas", typeof(RectTransform)).transform;

            // One object carries the menu music, so DsGameSettings and SettingsMenu set its volume and MenuScreen plays it.
            var menu = new GameObject("Main Menu", typeof(RectTransform));
            menu.transform.SetParent(canvas, false);
            var music = menu.AddComponent<AudioSource>();
            music.clip = GameData.Clip("Menu Music");
            music.loop = true;
            music.playOnAwake = false;
            var gameSettings = menu.AddComponent<DsGameSettings>();
            // The field is found by name, so if DsGameSettings renames it, GetField returns null
            // and SetValue throws.
            Set(gameSettings, "itemDefinitionDatabase", GameData.Database);
            var screen = menu.AddComponent<MenuScreen>();
            var settings = menu.AddComponent<SettingsMenu>();
            var functions = menu.AddComponent<MenuFunctions>();

            // The New Game button is kept so that SelectOnInput can give it the first selection.
            var newGame = Button("New Game", canvas, "New game", functions.StartLocalGame);
            Button("New Hard Game", canvas, "New game: hard mode", functions.StartLocalHardGame);
            Button("New Exploration Game", canvas, "New game: exploration mode", functions.StartLocalExplorationGame);
            var select = canvas.gameObject.AddComponent<SelectOnInput>();
            select.eventSystem = eventSystem;
            select.selectedObject = newGame.gameObject;

            // Continue panel (an overlay: MenuScreen hides it on start).
            var continuePanel = Panel("Continue Panel", canvas);
            // The panel is activated before RefreshContinueScreen, so the refresh runs on objects
            // that are already visible.
            Button("Continue", canvas, "Continue", () => { continuePanel.SetActive(true); screen.RefreshContinueScreen(); });
            screen.continueNormalButton = Button("Continue Normal", continuePanel.transform, "<u>NORMAL MODE</u>\nContinue your game", functions.ContinueGame);
            screen.continueHardButton = Button("Continue Hard", continuePanel.transform, "<u>HARD MODE</u>\nContinue your game", functions.ContinueHardGame);
            screen.continueExplorationButton = Button("Continue Exploration", continuePanel.transform, "<u>EXPLORATION MODE</u>\nContinue your game", functions.ContinueExplorationGame);
            // The continue labels are the text children of those buttons, so MenuScreen can
            // rewrite the text shown for each mode.
            screen.continueNormalText = Label(screen.continueNormalButton);
            screen.continueHardText = Label(screen.continueHardButton);
            screen.continueExplorationText = Label(screen.continueExplorationButton);
            Button("Back From Continue", continuePanel.transform, "Back", () => continuePanel.SetActive(false));

            // Settings panel (an overlay): loads the settings when opened; edits stay pending until applied.
            var settingsPanel = SettingsPanel(canvas, settings);
            // The stored settings are loaded each time the panel opens, so the window never shows
            // edits left over from a session that was not applied.
            Button("Settings", canvas, "Settings", () => { settingsPanel.SetActive(true); settings.LoadSettings(); });

            Button("Quit", canvas, "Quit", functions.Quit);
            // The link is passed to OpenWeb only when the button is clicked, not when the listener
            // is built.
            Button("Website", canvas, "News and updates", () => functions.OpenWeb(WebLink));

            // Announcements: a window whose content (child 0) starts hidden.
            var announcements = new GameObject("Announcements", typeof(RectTransform));
            announcements.transform.SetParent(canvas, false);
            var window = announcements.AddComponent<UIWindow>();
            var content = Panel("Announcements Content", announcements.transform);
            content.SetActive(false);
            Text("Announcement", content.transform, "<b>Welcome aboard</b>\nYour airship waits in the desert. Gather, build, and keep quiet: something out there listens.");
            Button("Close Announcements", content.transform, "Close", window.Hide);

            screen.announcementNumber = 8;
            screen.announcements = window;
            // Only the continue and settings panels are listed here. The announcements window
            // reaches MenuScreen through the announcements field instead.
            screen.overlays = new[] { continuePanel.transform, settingsPanel.transform };
        }

        /// <summary>
        /// The settings window, the main menu's and the pause menu's: SettingsMenu's buttons and
        /// sliders, wired as the inspector would.
        /// </summary>
        internal static GameObject SettingsPanel(Transform parent, SettingsMenu settings)
        {
            var settingsPanel = Panel("Settings Panel", parent);
            var panel = settingsPanel.transform;
            // The label, not the button, goes into each text field, which lets SettingsMenu paint
            // the chosen option with the selected or dimmed colour.
            Set(settings, "normalMouseButtonText", Label(Button("Normal Mouse", panel, "Normal", () => settings.SetMouseInvertY(false))));
            Set(settings, "invertMouseButtonText", Label(Button("Invert Mouse", panel, "Inverted", () => settings.SetMouseInvertY(true))));
            Set(settings, "musicOnButtonText", Label(Button("Music On", panel, "On", () => settings.SetMusicEnabled(true))));
            Set(settings, "musicOffButtonText", Label(Button("Music Off", panel, "Off", () => settings.SetMusicEnabled(false))));
            // Slider ranges: sensitivity runs from 0.1 to 10, volume from 0 to 1, brightness from
            // 0 to 2 and field of view from 40 to 100. The setters take no argument, because the
            // Slider helper drops the new value.
            Set(settings, "mouseSensitivitySlider", Slider("Mouse Sensitivity", panel, 0.1f, 10f, settings.SetMouseSensitivity));
            Set(settings, "musicVolumeSlider", Slider("Music Volume", panel, 0f, 1f, settings.SetMusicVolume));
            Set(settings, "brightnessSlider", Slider("Brightness", panel, 0f, 2f, settings.SetBrightness));
            Set(settings, "fieldOfViewSlider", Slider("Field Of View", panel, 40f, 100f, settings.SetFieldOfView));
            Set(settings, "selectedOptionColour", Color.white);
            Set(settings, "notSelectedOptionColour", dimmed);
            Button("Apply", panel, "Apply", settings.ApplyChanges);
            Button("Cancel", panel, "Cancel", settings.CancelChanges);
            Button("Reset Settings", panel, "Reset to defaults", settings.ResetToDefaults);
            // Back cancels before hiding, so closing without Apply throws away any pending edits.
            Button("Close Settings", panel, "Back", () => { settings.CancelChanges(); settingsPanel.SetActive(false); });
            return settingsPanel;
        }

        /// <summary>
        /// The object is created with a RectTransform, and SetParent with false keeps its local
        /// defaults instead of its world position.
        /// </summary>
        static GameObject Panel(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            var label = Panel(name, parent).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// The Image gives the button a graphic, and the child named "Text" carries the label that
        /// Label later finds.
        /// </summary>
        static Button Button(string name, Transform parent, string label, UnityAction onClick)
        {
            var go = Panel(name, parent);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            Text("Text", go.transform, label);
            return button;
        }

        /// <summary>
        /// The true argument includes inactive children, so the text is found even while its panel
        /// is hidden.
        /// </summary>
        static TextMeshProUGUI Label(Button button) => button.GetComponentInChildren<TextMeshProUGUI>(true);

        static Slider Slider(string name, Transform parent, float min, float max, UnityAction onChanged)
        {
            var slider = Panel(name, parent).AddComponent<Slider>();
            slider.maxValue = max;
            slider.minValue = min;
            // The slider's float value is discarded, and only the parameterless callback is
            // invoked on each change.
            slider.onValueChanged.AddListener(_ => onChanged());
            return slider;
        }

        // An inspector field the script keeps private ([SerializeField]).
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
