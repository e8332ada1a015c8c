/*
 * Drives the game from typed lines and prints what changed. Execute splits each line into a verb
 * and its words, then dispatches. Key names resolve through Boot's Buttons and Axes tables. Frames
 * advance only through Run, which calls EngineLoop.Frame and then Watch. Watch compares the scene,
 * HUD texts, log lines, loading screen and error list with the last-seen fields, so only
 * differences print. Report runs after every command; it adds window openings and closings and
 * opened web pages. Keys from an untimed hold stay in `held` across commands until a release.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Devdog.General2;
using Devdog.General2.UI;
using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;
using Devdog.Rucksack.UI.DragAndDropUtility;
using TMPro;
using TormeTec;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The typed commands: a person's keys, mouse and pointer, the player loop run by frames or seconds,
    /// and what the screen shows. After each frame the HUD's prompt, story and log lines, the loading
    /// screen's text and the engine's errors that changed are printed; after each command the windows
    /// that opened or closed.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Printed verbatim by the help verb; the verbs it lists match the cases of the switch in
        /// Execute.
        /// </summary>
        public const string Help =
@"Commands (one a line; names are case-insensitive):
  press KEY               press a key or named button for one frame (press E, press Jump, press 1)
  hold KEY [N]            hold it for N frames, then release; without N it stays held until released
                          (hold W 30, hold W+LeftShift 60, hold Alt Use 1)
  release [KEY]           release a held key, or all of them
  mouse DX DY [N]         move the mouse by DX, DY pixels in each of the next N frames (default 1)
  scroll AMOUNT           turn the mouse wheel for one frame
  click NAME              left-click the active UI object with that name (rightclick NAME: right button)
  hover NAME / unhover NAME   move the pointer onto or off it (tooltips)
  slot WINDOW INDEX [right]   click a slot of an item window (WINDOW: its object or collection name)
  drag WINDOW INDEX to WINDOW INDEX   drag a slot's stack onto another slot
  slide NAME VALUE        set a slider
  frames N                run N frames (1/60 s each); seconds S: run S seconds
  show                    what the screen shows
  help, quit              (lines starting with # are skipped)";

        /// <summary>
        /// Matches any rich-text tag from '&lt;' to the next '&gt;', so Plain turns
        /// "&lt;b&gt;Hot&lt;/b&gt;" into "Hot".
        /// </summary>
        static readonly Regex tags = new Regex("<[^>]*>");
        readonly TextWriter output;
        /// <summary>
        /// Keys pressed by a hold without a frame count. Press and a timed hold skip releasing any
        /// key in this set, so they never cut short an open-ended hold.
        /// </summary>
        readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        // What was last seen, so only changes are printed.
        string scene, prompt, story, loadingMessage, loadingStory;
        /// <summary>
        /// Instance IDs of the HUD log lines present after the last frame. A line prints only when
        /// its ID is new, and the set is replaced each frame so removed lines drop out.
        /// </summary>
        HashSet<int> logItems = new HashSet<int>();
        /// <summary>
        /// Instance IDs of the UIWindows that were visible at the last Report; comparing them with
        /// the current ones gives the opens and closes.
        /// </summary>
        HashSet<int> windows = new HashSet<int>();
        /// <summary>
        /// How many entries of EngineLoop.errors and EngineLoop.openedURLs are already printed;
        /// both reset to 0 when their list gets shorter.
        /// </summary>
        int errorsSeen, urlsSeen;
        /// <summary>
        /// Looked up again on each scene change; it turns into a destroyed Unity object when the
        /// loading screen goes away, which Watch detects.
        /// </summary>
        LoadingScreen loadingScreen;

        public Commands(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>Runs one command line; false once the game is to end.</summary>
        public bool Execute(string line)
        {
            // Blank lines and lines starting with # return at once, with no frame run and no
            // Report.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return true;
            // The verb is lowercased, but `rest` keeps its case so Find can try an exact name
            // match first. `words` drops empty pieces, so "hold  W 30" gives ["W", "30"].
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (verb)
                {
                    // With no count, one frame runs.
                    case "frames": Run(words.Length > 0 ? int.Parse(words[0]) : 1); break;
                    // Seconds become a frame count, rounded up. With the help text's 1/60 s
                    // frames, "seconds 0.5" gives 30. The 1e-4 keeps a quotient that float error
                    // puts a hair above 30 from rounding up to 31.
                    case "seconds": Run((int)Math.Ceiling(Number(words[0]) / EngineLoop.frameDeltaTime - 1e-4)); break;
                    case "press": Press(rest); break;
                    case "hold": Hold(words); break;
                    case "release": Release(rest); break;
                    case "mouse":
                        // DX and DY are parsed before the lambda, so a bad number fails before any
                        // frame runs. The same delta is applied before each of the N frames, so
                        // "mouse 10 0 3" moves 30 pixels in all.
                        float dx = Number(words[0]), dy = Number(words[1]);
                        Run(words.Length > 2 ? int.Parse(words[2]) : 1, () => Input.MoveMouse(dx, dy));
                        break;
                    case "scroll":
                        float amount = Number(words[0]);
                        Run(1, () => Input.ScrollMouse(amount));
                        break;
                    // Passing "click" as the label also turns on Pointer's greyed-out check.
                    // Rightclick passes the same label, so it gets that check too.
                    case "click": Pointer(rest, t => EventSystem.Click(t), "click"); break;
                    case "rightclick": Pointer(rest, t => EventSystem.Click(t, PointerEventData.InputButton.Right), "click"); break;
                    case "hover": Pointer(rest, EventSystem.PointerEnter, "hover over"); break;
                    case "unhover": Pointer(rest, EventSystem.PointerExit, "leave"); break;
                    case "slot": Slot(words); break;
                    case "drag": Drag(words); break;
                    case "slide": Slide(words); break;
                    case "show": Show(); break;
                    case "help": output.WriteLine(Help); break;
                    // Returns before Report, so nothing more is printed for quit.
                    case "quit": return false;
                    default: output.WriteLine("Unknown command '" + verb + "'. Type 'help' for the commands."); break;
                }
            }
            catch (Exception e) when (Misread(e))
            {
                // Only misreads as judged by Misread get this message, for example "mouse" with no
                // numbers. Every other exception goes to Debug.LogException in the catch below.
                output.WriteLine("Can't read '" + line + "'. Type 'help' for the commands.");
            }
            catch (Exception e)
            {
                // As the engine does with a script's exception in an event: logged, and play goes on.
                Debug.LogException(e);
            }
            // Report runs even after unknown verbs and caught exceptions. The quitRequested check
            // after it also ends the session when the game itself asked to quit, for example
            // through a menu button.
            Report();
            if (EngineLoop.quitRequested)
            {
                output.WriteLine("The game quit.");
                return false;
            }
            return true;
        }

        // A number that doesn't parse or a word missing from the line: thrown by this file's own reading, not by the game.
        static bool Misread(Exception e)
        {
            // Only parse, overflow and index errors qualify. The stack walk skips frames in the
            // core library (the assembly of object, where int.Parse and friends throw). The error
            // counts as a misread when the first remaining frame belongs to the assembly holding
            // Commands.
            if (!(e is FormatException || e is IndexOutOfRangeException || e is OverflowException)) return false;
            var frame = new System.Diagnostics.StackTrace(e).GetFrames()
                .FirstOrDefault(f => f.GetMethod()?.DeclaringType?.Assembly != typeof(object).Assembly);
            return frame?.GetMethod()?.DeclaringType?.Assembly == typeof(Commands).Assembly;
        }

        /// <summary>
        /// Uses the invariant culture, so "0.5" parses the same on every machine locale.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // ---- keys and the loop ----

        /// <summary>Runs frames one by one, printing what changed after each.</summary>
        public void Run(int frames, Action beforeEachFrame = null)
        {
            // Stops early once the game asks to quit. The callback runs before each Frame, so
            // input such as a mouse move is set up for that frame.
            for (int i = 0; i < frames && !EngineLoop.quitRequested; i++)
            {
                beforeEachFrame?.Invoke();
                EngineLoop.Frame();
                Watch();
            }
        }

        void Press(string spec)
        {
            // A null key list means Keys has already printed why, so nothing is pressed and no
            // frame runs.
            var keys = Keys(spec);
            if (keys == null) return;
            foreach (var k in keys) Input.PressKey(k);
            // Every key is pressed, then each one not in `held` is released, and only after that
            // does the single frame run. A key already held stays down.
            foreach (var k in keys) if (!held.Contains(k)) Input.ReleaseKey(k);
            Run(1);
        }

        void Hold(string[] words)
        {
            // -1 means no count, so the hold is open-ended. The last word is taken as a count only
            // when at least two words are given. Thus "hold 1" holds the 1 key, while "hold Alt
            // Use 1" holds Alt Use for one frame.
            int frames = -1;
            if (words.Length > 1 && int.TryParse(words[words.Length - 1], out int n))
            {
                frames = n;
                words = words.Take(words.Length - 1).ToArray();
            }
            var keys = Keys(string.Join(" ", words));
            if (keys == null) return;
            foreach (var k in keys) Input.PressKey(k);
            // An open-ended hold adds its keys to `held` and runs no frame; they stay down through
            // later commands.
            if (frames < 0)
            {
                held.UnionWith(keys);
                output.WriteLine("Holding " + string.Join(", ", held) + ".");
                return;
            }
            // A timed hold runs its frames, then releases its keys unless an earlier open-ended
            // hold owns them. With "hold W 0" the key is pressed and released with no frame
            // between.
            Run(frames);
            foreach (var k in keys) if (!held.Contains(k)) Input.ReleaseKey(k);
        }

        void Release(string spec)
        {
            // With no key named, every held key is released. ToList copies the set first, because
            // removing from a HashSet while enumerating it throws.
            var keys = spec.Length == 0 ? held.ToList() : Keys(spec);
            if (keys == null) return;
            foreach (var k in keys) { Input.ReleaseKey(k); held.Remove(k); }
        }

        /// <summary>Keys from "W", "Jump", "Alt Use", "1", "-Horizontal", "W+LeftShift": keys, named buttons and axes.</summary>
        List<KeyCode> Keys(string spec)
        {
            // Each '+'-separated part adds one key. Button names are tried first, then axis names,
            // then a single digit, then a KeyCode name. One unknown part makes the whole spec fail
            // and return null.
            var keys = new List<KeyCode>();
            foreach (var part in spec.Split('+'))
            {
                string name = part.Trim();
                bool negative = name.StartsWith("-");
                string axisName = negative ? name.Substring(1) : name;
                // Searching the dictionaries yields a default pair with a null Key when nothing
                // matches, hence the Key != null tests. A button contributes only its first key,
                // so "Crouch" gives C, not LeftControl.
                var button = Boot.Buttons.FirstOrDefault(b => string.Equals(b.Key, name, StringComparison.OrdinalIgnoreCase));
                var axis = Boot.Axes.FirstOrDefault(a => string.Equals(a.Key, axisName, StringComparison.OrdinalIgnoreCase));
                // For axes, a leading '-' picks the negative key: "-Horizontal" gives A and
                // "Horizontal" gives D. Button lookup uses the unstripped name, so "-Jump" matches
                // no button.
                if (button.Key != null) keys.Add(button.Value[0]);
                else if (axis.Key != null) keys.Add(negative ? axis.Value.negative : axis.Value.positive);
                else if (name.Length == 1 && char.IsDigit(name[0])) keys.Add(KeyCode.Alpha0 + (name[0] - '0'));
                else if (name.Length > 0 && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out KeyCode key)) keys.Add(key);
                else
                {
                    // Names starting with a digit are barred from Enum.TryParse because it also
                    // accepts numeric strings, so "32" would otherwise parse as whatever key has
                    // that value.
                    output.WriteLine("No key or button named '" + name + "'. The buttons: " + string.Join(", ", Boot.Buttons.Keys.Concat(Boot.Axes.Keys)) + ".");
                    return null;
                }
            }
            return keys;
        }

        // ---- the pointer ----

        void Pointer(string name, Func<GameObject, bool> send, string what)
        {
            // An object on a '/' path or with a matching name is looked up. A frame always runs
            // afterwards, even when nothing was found or nothing reacted.
            var target = Find(name);
            var button = target == null ? null : target.GetComponent<Button>();
            if (target == null)
                output.WriteLine("There is no active '" + name + "' to " + what + ".");
            else if (button != null && what == "click" && !button.IsInteractable())
                output.WriteLine("Nothing happens: '" + target.name + "' is greyed out.");
            else if (!send(target))
                output.WriteLine("Nothing happens: '" + target.name + "' can't be reached or doesn't react.");
            Run(1);
        }

        /// <summary>The active object with that name (or path), preferring one that takes pointer events.</summary>
        static GameObject Find(string name)
        {
            // A path goes to GameObject.Find, which only finds active objects. Otherwise an exact
            // name match is tried first, and a case-insensitive one only when that finds nothing.
            if (name.Contains("/")) return GameObject.Find(name);
            var named = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name).ToList();
            if (named.Count == 0)
                named = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                    .Where(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            // Among equally named objects, one with any pointer-event handler wins, for example a
            // button over its same-named label.
            return named.FirstOrDefault(g => g.GetComponent<IEventSystemHandler>() != null) ?? named.FirstOrDefault();
        }

        /// <summary>
        /// The first item collection UI whose object name or collection name matches, ignoring
        /// case.
        /// </summary>
        static DsItemCollectionUI FindWindow(string name) =>
            Object.FindObjectsOfType<DsItemCollectionUI>().FirstOrDefault(ui =>
                string.Equals(ui.name, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ui.collectionName, name, StringComparison.OrdinalIgnoreCase));

        CollectionSlotUIBase<IItemInstance> FindSlot(string window, string index)
        {
            var ui = FindWindow(window);
            if (ui == null) { output.WriteLine("There is no item window '" + window + "'."); return null; }
            // A UI with a UIWindow that is not visible is refused. A UI with no UIWindow at all is
            // always usable; Show lists those separately.
            if (ui.window != null && !ui.window.isVisible) { output.WriteLine("'" + ui.name + "' is not open."); return null; }
            // A non-numeric index throws FormatException here, which Execute reports as a misread.
            int i = int.Parse(index);
            // A slot must belong to this very UI and carry this collection index, so slots of
            // nested collection UIs and the children's order do not matter.
            var slot = ui.GetComponentsInChildren<CollectionSlotUIBase<IItemInstance>>()
                .FirstOrDefault(s => s.collectionUI == ui && s.collectionIndex == i);
            if (slot == null) output.WriteLine("'" + ui.name + "' shows no slot " + i + ".");
            return slot;
        }

        // slot WINDOW... INDEX [left|right]
        void Slot(string[] words)
        {
            // An optional trailing left or right picks the button. Of the remaining words, the
            // last is the index and the rest is the window name, which may contain spaces. "slot
            // Chest 3 right" gives window "Chest", index 3, right button.
            var button = PointerEventData.InputButton.Left;
            string last = words[words.Length - 1].ToLowerInvariant();
            if (last == "right" || last == "left")
            {
                if (last == "right") button = PointerEventData.InputButton.Right;
                words = words.Take(words.Length - 1).ToArray();
            }
            var slot = FindSlot(string.Join(" ", words.Take(words.Length - 1)), words[words.Length - 1]);
            if (slot != null && !EventSystem.Click(slot.gameObject, button))
                output.WriteLine("Nothing happens: the slot can't be reached.");
            Run(1);
        }

        // drag WINDOW... INDEX to WINDOW... INDEX
        void Drag(string[] words)
        {
            // In "drag Chest 0 to Backpack 2", `to` is 2, so the source is window "Chest", index
            // 0. The target window is the one word after "to" and its index is "2". Without a
            // "to", words[to - 1] throws IndexOutOfRangeException, reported as a misread.
            int to = Array.FindIndex(words, w => w.ToLowerInvariant() == "to");
            var from = FindSlot(string.Join(" ", words.Take(to - 1)), words[to - 1]);
            // The target is only looked up when the source was found, so at most one "not found"
            // message prints.
            var onto = from == null ? null : FindSlot(string.Join(" ", words.Skip(to + 1).Take(words.Length - to - 2)), words[words.Length - 1]);
            if (onto != null)
            {
                // The drop goes straight to the target slot's drag handler. It gets a new Model
                // built from the source slot's object and a fresh PointerEventData, so no pointer
                // movement is simulated.
                var drop = onto.GetComponent<CollectionSlotDragHandlerBase<IItemInstance>>();
                if (from.current == null) output.WriteLine("That slot is empty.");
                else if (drop == null) output.WriteLine("That slot takes no drop.");
                else drop.DropDraggingItem(new Model(from.gameObject), new PointerEventData(EventSystem.current));
            }
            Run(1);
        }

        void Slide(string[] words)
        {
            // The last word is the value and the words before it are the slider's name. Setting
            // Slider.value clamps it to the slider's range and fires onValueChanged as a player's
            // drag would.
            var target = Find(string.Join(" ", words.Take(words.Length - 1)));
            var slider = target == null ? null : target.GetComponent<Slider>();
            if (slider == null || !slider.IsInteractable()) output.WriteLine("There is no active slider by that name.");
            else slider.value = Number(words[words.Length - 1]);
            Run(1);
        }

        // ---- what changed ----

        /// <summary>After each frame: scene, HUD prompt, story and log lines, loading screen, errors.</summary>
        public void Watch()
        {
            // On a scene change the header prints, the loading screen is found again, and the
            // remembered texts are cleared. The new scene's texts then print even when they equal
            // the old ones.
            string sceneName = SceneManager.GetActiveScene().name;
            if (sceneName != scene)
            {
                scene = sceneName;
                output.WriteLine("-- scene " + scene + " --");
                loadingScreen = Object.FindObjectOfType<LoadingScreen>();
                prompt = story = loadingMessage = loadingStory = null;
            }

            var hud = HUD.instance;
            if (hud != null)
            {
                // Changed prints only when the text differs from the remembered one.
                Changed("prompt", hud.crosshairMessageTextbox.text, ref prompt);
                Changed("story", hud.storyMessageTextbox.text, ref story);
                var now = new HashSet<int>();
                // Log lines are the HUD's direct children carrying the prefab's clone name, which
                // Unity gives copies made by Instantiate. Without a prefab, logName is null and no
                // child matches.
                string logName = hud.playerLogItemPrefab != null ? hud.playerLogItemPrefab.name + "(Clone)" : null;
                foreach (Transform child in hud.transform)
                {
                    if (child.name != logName) continue;
                    now.Add(child.GetInstanceID());
                    if (!logItems.Contains(child.GetInstanceID()))
                        Say("log", child.GetComponent<TextMeshProUGUI>()?.text);
                }
                logItems = now;
            }

            // `is null` is a plain reference test and is true only when no loading screen is
            // tracked. Unity's `== null` is also true for a destroyed object, so the second branch
            // reports the closing once and clears the field so it is not reported again.
            if (loadingScreen is null) { }
            else if (loadingScreen == null)
            {
                loadingScreen = null;
                output.WriteLine("[the loading screen closes]");
            }
            else
            {
                Changed("loading", loadingScreen.message.text, ref loadingMessage);
                Changed("loading", loadingScreen.story.text, ref loadingStory);
            }

            // Each new error prints once, first line only, with "null" for a null entry.
            var errors = EngineLoop.errors;
            if (errors.Count < errorsSeen) errorsSeen = 0;
            for (; errorsSeen < errors.Count; errorsSeen++)
                output.WriteLine("error: " + (errors[errorsSeen] ?? "null").Split('\n')[0].TrimEnd());
        }

        /// <summary>After each command: what Watch sees, windows that opened or closed, links opened.</summary>
        public void Report()
        {
            // Watch runs here too, so commands that run no frame (show, help, an open-ended hold)
            // still report changes.
            Watch();
            var visible = new HashSet<int>();
            // The search includes inactive objects; visibility is judged only by isVisible. A
            // newly visible window also prints its contents through Describe.
            foreach (var window in Object.FindObjectsOfType<UIWindow>(true))
            {
                if (!window.isVisible) continue;
                visible.Add(window.GetInstanceID());
                if (!windows.Contains(window.GetInstanceID()))
                {
                    output.WriteLine("[" + window.name + " opens]");
                    foreach (var l in Describe(window.gameObject)) output.WriteLine("  " + l);
                }
            }
            // A window counts as closed when it was visible at the last Report and is not now.
            foreach (var window in Object.FindObjectsOfType<UIWindow>(true))
                if (windows.Contains(window.GetInstanceID()) && !visible.Contains(window.GetInstanceID()))
                    output.WriteLine("[" + window.name + " closes]");
            windows = visible;

            // Same counting scheme as the errors: each opened address prints once, and the count
            // restarts when the list shrinks.
            var urls = EngineLoop.openedURLs;
            if (urls.Count < urlsSeen) urlsSeen = 0;
            for (; urlsSeen < urls.Count; urlsSeen++)
                output.WriteLine("(opens the web page " + urls[urlsSeen] + ")");
        }

        /// <summary>
        /// The new text is remembered even when Say prints nothing for it, so a blank text does not
        /// repeat.
        /// </summary>
        void Changed(string label, string text, ref string last)
        {
            if (text == last) return;
            last = text;
            Say(label, text);
        }

        void Say(string label, string text)
        {
            // Tags, trailing spaces and blank lines are dropped. Continuation lines are indented
            // past "label: ", so a two-line log reads "log: a" then five spaces and "b".
            text = string.Join("\n", Plain(text).Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0));
            if (text.Length == 0) return;
            string indent = new string(' ', label.Length + 2);
            output.WriteLine(label + ": " + text.Replace("\n", "\n" + indent));
        }

        /// <summary>
        /// Null becomes the empty string, so Say prints nothing for it.
        /// </summary>
        static string Plain(string text) => text == null ? string.Empty : tags.Replace(text, string.Empty).Trim();

        // ---- show ----

        void Show()
        {
            // The header gives the active scene, frame count and game time, and marks the game
            // paused when timeScale is exactly 0.
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "== {0}, frame {1}, {2:0.0} s{3} ==",
                SceneManager.GetActiveScene().name, Time.frameCount, Time.time, Time.timeScale == 0f ? " (paused)" : ""));

            var hud = HUD.instance;
            if (hud != null)
            {
                // Health, hunger and thirst are always listed. Stamina, fuel and seeker alert
                // appear only while their containers are active in the hierarchy.
                var bars = new List<string>
                {
                    Percent("health", hud.healthBar), Percent("hunger", hud.hungerBar), Percent("thirst", hud.thirstBar)
                };
                if (hud.staminaContainer.gameObject.activeInHierarchy) bars.Add(Percent("stamina", hud.staminaBar));
                if (hud.fuelContainer.gameObject.activeInHierarchy) bars.Add(Percent("fuel", hud.fuelBar));
                if (hud.seekerAlertContainer.gameObject.activeInHierarchy) bars.Add(Percent("seeker alert", hud.seekerAlertBar));
                // The noise icon counts only while it is active and not fully faded out.
                if (hud.seekerHeardNoiseIcon.gameObject.activeInHierarchy && hud.seekerHeardNoiseIcon.fadeAlpha > 0f) bars.Add("the Seeker heard a noise");
                var group = hud.GetComponent<CanvasGroup>();
                if (group != null && group.alpha == 0f) bars.Add("(HUD hidden)");
                output.WriteLine("HUD: " + string.Join(", ", bars));
                // Show uses Say rather than Changed, so it prints the current texts without
                // touching the remembered ones. Watch still reports only real changes afterwards.
                Say("prompt", hud.crosshairMessageTextbox.text);
                Say("story", hud.storyMessageTextbox.text);
                foreach (Transform child in hud.transform)
                    if (hud.playerLogItemPrefab != null && child.name == hud.playerLogItemPrefab.name + "(Clone)")
                        Say("log", child.GetComponent<TextMeshProUGUI>()?.text);
            }

            var loading = Object.FindObjectOfType<LoadingScreen>();
            if (loading != null)
            {
                Say("loading", loading.message.text);
                Say("loading", loading.story.text);
            }

            var player = PlayerManager.currentPlayer;
            if (player != null)
            {
                var controller = player.GetComponent<PlayerController>();
                var camera = Camera.main;
                // eulerAngles.x lies in 0..360; this maps it to -180..180, where positive means
                // tilted down. An x of 350 gives (530 % 360) - 180 = -10, printed as "looking 10°
                // up".
                float pitch = camera != null ? (camera.transform.eulerAngles.x + 180f) % 360f - 180f : 0f;
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "player at {0}, facing {1:0}°, looking {2:0}° {3}, field of view {5:0}°{4}",
                    Position(player.transform.position), player.transform.eulerAngles.y, Mathf.Abs(pitch), pitch > 0f ? "down" : "up",
                    controller != null && controller.IsDead ? " (dead)" : "", camera != null ? camera.fieldOfView : 0f));
            }

            var airship = Object.FindObjectOfType<AirshipController>();
            if (airship != null)
            {
                string fuel;
                // A NullReferenceException from any of these airship getters is shown as "burner
                // not started".
                try
                {
                    fuel = string.Format(CultureInfo.InvariantCulture, "burner fuel {0}/{1}, {2:0.0} s left of {3:0} s{4}",
                        airship.GetBurnerFuelIndexes().Length, airship.maxBurnerFuel, airship.GetFuelTimeLeft(),
                        airship.MaxBurnerFuelTime, airship.IsBurnerAscending ? ", ascending" : "");
                }
                catch (NullReferenceException) { fuel = "burner not started"; }
                // The ground below it, which the zone's end drops a level.
                string ground = Physics.Raycast(airship.transform.position, Vector3.down, out RaycastHit hit, 500f, LayerMask.GetMask("Terrain"))
                    ? string.Format(CultureInfo.InvariantCulture, ", over ground at {0:0.0}", hit.point.y) : "";
                output.WriteLine("airship at " + Position(airship.transform.position) + ground + ", " + fuel);
            }
            if (Wind.instance != null)
                output.WriteLine("wind " + Position(Wind.instance.Velocity));
            // What is heard and seen playing: the ambience or music, the player's last sound, effects, animations.
            if (Ambience.instance != null)
                Say("hearing", string.Join(", ", Ambience.instance.GetComponents<AudioSource>().Where(s => s.isPlaying && s.volume > 0f).Select(s => s.clip.name)));
            // With no player or no AudioSource, the chain gives null, and Say prints nothing.
            Say("player's last sound", player?.GetComponent<AudioSource>()?.lastOneShot?.name);
            // Every playing particle system by name, then every animator's playing clips as
            // "object (clip)".
            Say("effects", string.Join(", ", Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isPlaying).Select(p => p.name)));
            Say("animating", string.Join(", ", Object.FindObjectsOfType<Animator>().SelectMany(a => a.playingClips.Select(c => a.name + " (" + c + ")"))));
            var seeker = Object.FindObjectOfType<EnemyController>();
            if (seeker != null)
                output.WriteLine("seeker at " + Position(seeker.transform.position));
            if (player != null)
                Sights(player.transform.position);

            // Item UIs without a UIWindow are always shown. Windowed ones appear in the next loop
            // only while visible.
            foreach (var ui in Object.FindObjectsOfType<DsItemCollectionUI>())
                if (ui.window == null)
                {
                    output.WriteLine("[" + ui.name + "]");
                    foreach (var l in Describe(ui.gameObject)) output.WriteLine("  " + l);
                }
            foreach (var window in Object.FindObjectsOfType<UIWindow>())
                if (window.isVisible)
                {
                    output.WriteLine("[" + window.name + "]");
                    foreach (var l in Describe(window.gameObject)) output.WriteLine("  " + l);
                }

            // Buttons inside item collection UIs, such as slots, are left out; Describe covers
            // those.
            var buttons = Object.FindObjectsOfType<Button>()
                .Where(b => b.GetComponentInParent<DsItemCollectionUI>() == null)
                .Select(ButtonName).ToList();
            if (buttons.Count > 0) output.WriteLine("buttons: " + string.Join(", ", buttons));
            var sliders = Object.FindObjectsOfType<Slider>()
                .Select(s => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##} ({2:0.##}..{3:0.##})", s.name, s.value, s.minValue, s.maxValue)).ToList();
            if (sliders.Count > 0) output.WriteLine("sliders: " + string.Join(", ", sliders));
            if (held.Count > 0) output.WriteLine("holding " + string.Join(", ", held));
        }

        /// <summary>
        /// fillAmount runs from 0 to 1, so 0.456 prints as "46%".
        /// </summary>
        static string Percent(string label, Image bar) => string.Format(CultureInfo.InvariantCulture, "{0} {1:0}%", label, bar.fillAmount * 100f);

        // What stands out in the world around: the locations, the vistas, the boulders by the flight path (not in a
        // location) and the trees within 50, nearest first, by distance and compass bearing from the player; and how many
        // tumbleweeds roll.
        void Sights(Vector3 from)
        {
            // Harvestables are the parents of the activator objects. Bearings come from Atan2(x,
            // z): 0° is +z and angles grow toward +x, so a sight at (1, 0, 1) is at 45° and one at
            // (-1, 0, 0) at 270°.
            var harvestables = Object.FindObjectsOfType<DsNetworkActivator>().Select(a => a.transform.parent).ToList();
            // Sights are sorted by full 3D distance, but the printed distance is horizontal only,
            // from x and z.
            var sights = Object.FindObjectsOfType<LocationLoader>().Select(l => ("location", l.transform))
                .Concat(Object.FindObjectsOfType<Transform>().Where(t => t.name == "Mesa(Clone)").Select(t => ("vista", t)))
                .Concat(harvestables.Where(t => t.name.StartsWith("Boulder") && t.GetComponentInParent<LocationLoader>() == null).Select(t => ("boulder", t)))
                .Concat(harvestables.Where(t => t.name.StartsWith("Dead Tree") && Vector3.Distance(t.position, from) < 50f).Select(t => ("tree", t)))
                .Select(s => (s.Item1, to: s.Item2.position - from)).OrderBy(s => s.to.magnitude)
                .Select(s => string.Format(CultureInfo.InvariantCulture, "{0} {1:0} at {2:0}°", s.Item1, new Vector2(s.to.x, s.to.z).magnitude,
                    (Mathf.Atan2(s.to.x, s.to.z) * Mathf.Rad2Deg + 360f) % 360f)).ToList();
            if (sights.Count > 0)
                output.WriteLine("in sight: " + string.Join(", ", sights));
            // Counts only active objects with a TumbleWithWind component.
            int tumbleweeds = Object.FindObjectsOfType<TumbleWithWind>().Length;
            if (tumbleweeds > 0)
                output.WriteLine("tumbleweeds rolling: " + tumbleweeds);
        }

        /// <summary>
        /// One decimal per axis, with the invariant culture so the decimal point never becomes a
        /// comma.
        /// </summary>
        static string Position(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);

        // A button by its object name; dimmed when its label is faded or not in the plain colour, off when not interactable.
        static string ButtonName(Button button)
        {
            var label = button.GetComponentInChildren<TextMeshProUGUI>();
            string name = button.name;
            // The reason shown for a disabled button is the last line of its label. It is used
            // only when the raw label text has several lines. A button "CraftButton" with label
            // "Craft\nNeeds wood" prints "CraftButton (off: Needs wood)".
            string why = label == null ? "" : Plain(label.text).Split('\n').Last().Trim();
            if (!button.IsInteractable()) name += why.Length > 0 && label.text.Contains('\n') ? " (off: " + why + ")" : " (off)";
            else if (label != null && (label.fadeAlpha < 1f || label.color != Color.white)) name += " (dim)";
            return name;
        }

        /// <summary>An item window's slots, or a window's texts (labels of buttons left out).</summary>
        static List<string> Describe(GameObject window)
        {
            // An item window gives one line: collection name, slot count, and each filled slot as
            // "index: amount name". Tools with a charge limit add "(charges/maximum)". Empty slots
            // are skipped, and "empty" appears when none are filled.
            var lines = new List<string>();
            var ui = window.GetComponent<DsItemCollectionUI>();
            if (ui != null)
            {
                var collection = ui.collection;
                if (collection == null) { lines.Add("(no collection)"); return lines; }
                var slots = new List<string>();
                for (int i = 0; i < collection.slotCount; i++)
                {
                    var item = collection[i];
                    if (item == null) continue;
                    string name = item.itemDefinition.name;
                    if (item is ToolInstance tool && tool.ToolDefinition != null && tool.ToolDefinition.MaximumCharges > 0)
                        name += " (" + tool.ChargeCount + "/" + tool.ToolDefinition.MaximumCharges + ")";
                    slots.Add(i + ": " + collection.GetAmount(i) + " " + name);
                }
                lines.Add((ui.collectionName ?? "") + ", " + collection.slotCount + " slots" + (slots.Count == 0 ? ", empty" : ": " + string.Join(", ", slots)));
                return lines;
            }
            // Otherwise every active text in the window that does not sit under a Button becomes a
            // line, with its later lines indented.
            foreach (var text in window.GetComponentsInChildren<TextMeshProUGUI>())
            {
                if (text.GetComponentInParent<Button>() != null) continue;
                string plain = Plain(text.text);
                if (plain.Length > 0) lines.Add(plain.Replace("\n", "\n  "));
            }
            return lines;
        }
    }
}
