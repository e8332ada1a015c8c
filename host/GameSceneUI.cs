using System;
using System.Collections.Generic;
using Devdog.General2.UI;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;
using TMPro;
using TormeTec;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The game scene's UI: the HUD, the loading screen, the story book and scroll, the build menu and
    /// its tooltip, the inventory, action-bar and container windows, and the pause menu. A window's
    /// content is its child 0 (UIWindow); buttons are clicked by their object names.
    /// </summary>
    public static partial class GameScene
    {
        static GameObject logItemPrefab;
        static readonly Dictionary<string, GameObject> slotPrefabs = new Dictionary<string, GameObject>();

        static void BuildUI(DsGameSettings settings)
        {
            var canvas = UI("Canvas", null);
            BuildHUD(canvas);
            BuildLoadingScreen(canvas);
            BuildStory(canvas);
            BuildBuildMenu(canvas);
            BuildItemWindows(canvas);
            BuildPauseMenu(canvas, settings);
        }

        // ---- HUD ----

        static void BuildHUD(Transform canvas)
        {
            var root = UI("HUD", canvas);
            root.gameObject.AddComponent<CanvasGroup>();
            var hud = root.gameObject.AddComponent<HUD>();
            hud.healthBar = Bar("Health Bar", root);
            hud.hungerBar = Bar("Hunger Bar", root);
            hud.thirstBar = Bar("Thirst Bar", root);
            hud.staminaContainer = UI("Stamina", root);
            hud.staminaBar = Bar("Stamina Bar", hud.staminaContainer);
            hud.staminaContainer.gameObject.SetActive(false);
            hud.fuelContainer = UI("Fuel", root);
            hud.fuelBar = Bar("Fuel Bar", hud.fuelContainer);
            hud.fuelContainer.gameObject.SetActive(false);
            hud.seekerHeardNoiseIcon = Bar("Seeker Heard Noise Icon", root);
            hud.seekerAlertContainer = UI("Seeker Alert", root);
            hud.seekerAlertIcon = Bar("Seeker Alert Icon", hud.seekerAlertContainer);
            hud.seekerAlertBar = Bar("Seeker Alert Bar", hud.seekerAlertContainer);
            hud.seekerAlertIconBaseColour = new Color(1f, 1f, 1f, 0.6f);
            hud.seekerAlertIconPulseColour = new Color(0.83f, 0.35f, 0.29f, 1f);
            hud.crosshairMessageTextbox = Text("Crosshair Message", root);
            hud.storyMessageTextbox = Text("Story Message", root);
            hud.storyMessageTextbox.gameObject.AddComponent<CanvasGroup>();
            hud.playerLogItemPrefab = LogItemPrefab();
        }

        static GameObject LogItemPrefab()
        {
            if (logItemPrefab == null)
            {
                logItemPrefab = new GameObject("Log Item", typeof(RectTransform));
                EngineLoop.MakePrefab(logItemPrefab);
                logItemPrefab.AddComponent<TextMeshProUGUI>();
            }
            return logItemPrefab;
        }

        // ---- loading screen and story ----

        static void BuildLoadingScreen(Transform canvas)
        {
            var root = UI("LoadingScreen", canvas);
            var loading = root.gameObject.AddComponent<LoadingScreen>();
            loading.icon = UI("Icon", root);
            loading.message = Text("Loading Message", root);
            loading.story = Text("Loading Story", root,
                "The sand has swallowed the old roads. Only the airship still moves across the desert.");
            loading.changeHint = true;
        }

        static void BuildStory(Transform canvas)
        {
            var book = Window("StoryBook", canvas, out var bookContent);
            var storyBook = book.gameObject.AddComponent<StoryBook>();
            GameData.Set(storyBook, "text", Text("StoryBook Text", bookContent));
            GameData.Set(storyBook, "text2", Text("StoryBook Text 2", bookContent));
            Button("Close Book", bookContent, "Close", book.Hide);

            var scroll = Window("StoryScroll", canvas, out var scrollContent);
            var storyScroll = scroll.gameObject.AddComponent<StoryScroll>();
            GameData.Set(storyScroll, "text", Text("StoryScroll Text", scrollContent));
            Button("Close Scroll", scrollContent, "Close", scroll.Hide);
        }

        // ---- build menu ----

        /// <summary>
        /// The build menu: six main buttons (hotkeys 1 to 6 take them in reverse hierarchy order, so
        /// "Platforms" is 1) that open the panels of recipe buttons, whose indexes are those of the
        /// player's recipe lists; and the tooltip the recipe buttons show.
        /// </summary>
        static void BuildBuildMenu(Transform canvas)
        {
            // The window is beside BuildMenu: the player opens it from there.
            var window = Window("BuildMenu", canvas, out var content);
            var menu = window.gameObject.AddComponent<BuildMenu>();

            var decorations = Panel("Decorations Panel", content);
            var appliances = Panel("Appliances Panel", content);
            var ramps = Panel("Ramps Panel", content);
            var walls = Panel("Walls Panel", content);
            var platforms = Panel("Platforms Panel", content);
            var panels = new[] { decorations, appliances, ramps, walls, platforms };

            var hotkeys = new CanvasGroup[6];
            hotkeys[0] = MainButton("Deconstruct", content, "6", () => { menu.SetDeconstructionMode(); window.Hide(); });
            hotkeys[1] = MainButton("Decorations", content, "5", () => Open(menu, panels, decorations));
            hotkeys[2] = MainButton("Appliances", content, "4", () => Open(menu, panels, appliances));
            hotkeys[3] = MainButton("Ramps", content, "3", () => Open(menu, panels, ramps));
            hotkeys[4] = MainButton("Walls", content, "2", () => Open(menu, panels, walls));
            hotkeys[5] = MainButton("Platforms", content, "1", () => Open(menu, panels, platforms));

            RecipeButtons(platforms, GameData.PlatformRecipes, i => menu.SetPlatformBuilding(i), window);
            RecipeButtons(walls, GameData.WallRecipes, i => menu.SetWallBuilding(i), window);
            RecipeButtons(ramps, GameData.RampRecipes, i => menu.SetRampBuilding(i), window);
            RecipeButtons(appliances, GameData.ApplianceRecipes, i => menu.SetApplianceBuilding(i), window);

            GameData.Set(menu, "mainBuildMenu", window);
            GameData.Set(menu, "decorationsPanel", decorations);
            GameData.Set(menu, "appliancesPanel", appliances);
            GameData.Set(menu, "rampsPanel", ramps);
            GameData.Set(menu, "wallsPanel", walls);
            GameData.Set(menu, "platformsPanel", platforms);
            GameData.Set(menu, "mainHotkeys", hotkeys);

            // Each time the menu opens it shows the main buttons again.
            window.OnShow += () =>
            {
                foreach (var panel in panels)
                    panel.gameObject.SetActive(false);
                menu.ShowMainHotkeys();
            };

            var tooltip = Window("BuildTooltip", canvas, out var tooltipContent);
            var buildTooltip = tooltip.gameObject.AddComponent<BuildTooltip>();
            buildTooltip.title = Text("Tooltip Title", tooltipContent);
            buildTooltip.description = Text("Tooltip Description", tooltipContent);
            // The pointer leaves the recipe buttons when the menu closes.
            window.OnHide += tooltip.Hide;
        }

        static RectTransform Panel(string name, Transform parent)
        {
            var panel = UI(name, parent);
            panel.gameObject.SetActive(false);
            return panel;
        }

        static void Open(BuildMenu menu, RectTransform[] panels, RectTransform panel)
        {
            foreach (var other in panels)
                other.gameObject.SetActive(other == panel);
            menu.HideMainHotkeys();
        }

        /// <summary>A main button with its hotkey label, whose CanvasGroup the menu fades.</summary>
        static CanvasGroup MainButton(string name, Transform parent, string hotkey, UnityAction onClick)
        {
            var button = Button(name, parent, name, onClick);
            var label = Text(name + " Hotkey", button.transform, hotkey);
            return label.gameObject.AddComponent<CanvasGroup>();
        }

        /// <summary>One BuildMenuButton per recipe; clicking it chooses that recipe's index and closes the menu.</summary>
        static void RecipeButtons(Transform panel, Recipe[] recipes, Action<int> choose, UIWindow window)
        {
            if (recipes == null)
                return;
            for (int i = 0; i < recipes.Length; i++)
            {
                int index = i;
                var button = Button(recipes[i].name, panel, recipes[i].name, () => { choose(index); window.Hide(); });
                var recipeButton = button.gameObject.AddComponent<BuildMenuButton>();
                recipeButton.recipe = recipes[i];
                recipeButton.hotkey = KeyCode.Alpha1 + i;
                recipeButton.hotkeyText = Text(recipes[i].name + " Hotkey", button.transform);
            }
        }

        // ---- item windows ----

        /// <summary>
        /// The player's action bar (always shown, named "action_bar" for the HUD) and inventory, and
        /// the container window that chests and storage open. A right click on a slot sends its item
        /// to the first open window of its targets; "Loot All" takes everything from a container.
        /// </summary>
        static void BuildItemWindows(Transform canvas)
        {
            var actionBar = ItemWindow("action_bar", canvas, "Action Bar", 10, new[] { "Container", "Inventory" });
            actionBar.Show();

            var inventory = ItemWindow("Inventory", canvas, "Inventory", 20, new[] { "Container", "Action Bar" });
            var toggle = inventory.gameObject.AddComponent<WindowKey>();
            toggle.key = KeyCode.Tab;
            toggle.window = inventory;

            var container = ItemWindow("Container", canvas, "Container", 10, new[] { "Inventory", "Action Bar" });
            container.GetComponent<DsItemCollectionUI>().showPickupMessage = true;
            var lootAll = container.gameObject.AddComponent<DsItemCollectionLootAllHandler>();
            lootAll.collectionName = "Container";
            lootAll.audioSource = container.GetComponent<AudioSource>();
            lootAll.lootAllSound = GameData.Clip("loot all");
            lootAll.volume = 0.3f;
            Button("Loot All", container.transform.GetChild(0), "Loot all", lootAll.LootAll);
        }

        static UIWindow ItemWindow(string name, Transform canvas, string collectionName, int slots, string[] targets)
        {
            var window = Window(name, canvas, out var content);
            var audio = window.gameObject.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            var ui = window.gameObject.AddComponent<DsItemCollectionUI>();
            ui.collectionName = collectionName;
            ui.slotContainer = UI("Slots", content);
            var template = SlotPrefab(collectionName, targets);
            for (int i = 0; i < slots; i++)
                UnityEngine.Object.Instantiate(template, ui.slotContainer).name = collectionName + " Slot " + i;
            // Collections larger than this get more slots of the same kind.
            ui.slotPrefab = template.GetComponent<CollectionSlotUIBase<IItemInstance>>();
            return window;
        }

        /// <summary>
        /// A slot of one window, made once: the slot UI, a drop handler and a right-click handler to the
        /// target windows; a container's slot takes its item on a left click too ("Left click to take item").
        /// </summary>
        static GameObject SlotPrefab(string collectionName, string[] targets)
        {
            if (slotPrefabs.TryGetValue(collectionName, out var cached) && cached != null)
                return cached;
            var slot = new GameObject(collectionName + " Slot", typeof(RectTransform));
            EngineLoop.MakePrefab(slot);
            slot.AddComponent<CollectionSlotUIBase<IItemInstance>>();
            slot.AddComponent<DsItemCollectionSlotDragHandler>();
            var buttons = collectionName == "Container"
                ? new[] { PointerEventData.InputButton.Right, PointerEventData.InputButton.Left }
                : new[] { PointerEventData.InputButton.Right };
            foreach (var button in buttons)
            {
                var switcher = slot.AddComponent<DsItemCollectionSlotSwitchCollectionInputHandler>();
                switcher.switchButton = button;
                switcher.targetCollections = targets;
                switcher.switchSound = GameData.Clip("item switch");
                switcher.switchVolume = 0.2f;
            }
            return slotPrefabs[collectionName] = slot;
        }

        // ---- pause menu ----

        /// <summary>
        /// Escape opens it, in build mode too (the right click leaves build mode); it pauses
        /// the game while open. Its buttons call MenuFunctions and SettingsMenu; "Save" is off while the player is dead.
        /// </summary>
        static void BuildPauseMenu(Transform canvas, DsGameSettings settings)
        {
            var window = Window("PauseMenu", canvas, out var content);
            var functions = window.gameObject.AddComponent<MenuFunctions>();
            var toggle = window.gameObject.AddComponent<WindowKey>();
            toggle.key = KeyCode.Escape;
            toggle.window = window;

            Button("Resume", content, "Resume", window.Hide);
            var save = Button("Save", content, "Save", null);
            var saveFunctions = save.gameObject.AddComponent<MenuFunctions>();
            save.onClick.AddListener(saveFunctions.Save);
            save.onClick.AddListener(window.Hide);
            // The main menu's settings window; in the game its changes reach the ambience and the camera.
            var settingsMenu = window.gameObject.AddComponent<SettingsMenu>();
            var settingsPanel = MenuScene.SettingsPanel(content, settingsMenu);
            settingsPanel.SetActive(false);
            Button("Settings", content, "Settings", () => { settingsPanel.SetActive(true); settingsMenu.LoadSettings(); });
            Button("Save and Main Menu", content, "Save and main menu", () => { window.Hide(); functions.SaveAndLoadMainMenu(); });
            Button("Save and Quit", content, "Save and quit", () => { window.Hide(); functions.SaveAndQuit(); });
            Button("Main Menu", content, "Main menu", () => { window.Hide(); functions.LoadMainMenu(); });

            window.OnShow += () =>
            {
                settings.SetPause(true);
                saveFunctions.DisableThisButtonIfPlayerDead();
            };
            window.OnHide += () =>
            {
                settings.SetPause(false);
                settingsPanel.SetActive(false);
            };
        }

        // ---- UI shapes ----

        static RectTransform UI(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
                go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        static Image Bar(string name, Transform parent) => UI(name, parent).gameObject.AddComponent<Image>();

        static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var label = UI(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        static Button Button(string name, Transform parent, string label, UnityAction onClick)
        {
            var rect = UI(name, parent);
            rect.gameObject.AddComponent<Image>();
            var button = rect.gameObject.AddComponent<Button>();
            Text(name + " Label", rect, label);
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>A hidden window: the UIWindow on the object, its content as child 0.</summary>
        static UIWindow Window(string name, Transform parent, out RectTransform content)
        {
            var rect = UI(name, parent);
            content = UI(name + " Content", rect);
            content.gameObject.SetActive(false);
            return rect.gameObject.AddComponent<UIWindow>();
        }
    }

    /// <summary>
    /// Stands in for Devdog's window input handler: a key shows or hides a window (the inventory on
    /// Tab, the pause menu on Escape).
    /// </summary>
    public class WindowKey : MonoBehaviour
    {
        public KeyCode key;
        public UIWindow window;

        void Update()
        {
            if (!Input.GetKeyDown(key))
                return;
            if (window.isVisible)
                window.Hide();
            else
                window.Show();
        }
    }
}
