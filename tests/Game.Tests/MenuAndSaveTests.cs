/*
 * Drives the main menu, settings screen, pause menu and save slots through scripted input, then
 * checks PlayerPrefs, DsGameSettings and the save files after each step. Enter clicks a menu
 * button, polls frame by frame until the loading screen asks for a key, then presses Return, so
 * tests that start several games wait no longer than needed. A test that switches games first goes
 * back with Escape and Main Menu and lets two frames pass before its next click. Every test ends
 * with AssertNoErrors.
 */
using Host;
using TormeTec;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuAndSaveTests : GameTest
    {
        // As NewGame, but past the loading screen as soon as the world is made (these tests load many).
        string Enter(string button)
        {
            string screen = Play("click " + button);
            // At most 300 frames; the loop stops as soon as the gathered screen text holds the
            // prompt. If the prompt never shows, Enter still returns after 300 frames, and callers
            // that care assert the prompt themselves.
            for (int i = 0; i < 300 && !screen.Contains("Press any key"); i++)
                screen += Play("frames 1");
            // Return leaves the loading screen, and the second after it lets the world run before
            // any assertion.
            return screen + Play("press Return", "seconds 1");
        }

        [Fact]
        public void MenuShowsAnnouncementsAndDimsContinueWithoutSaves()
        {
            var menu = Find<MenuScreen>();
            Assert.True(menu.announcements.isVisible);
            Assert.Equal(8, PlayerPrefs.GetInt("Last announcement number"));
            Play("click Close Announcements");
            Assert.False(menu.announcements.isVisible);

            // No save exists yet, so each Continue choice should be listed as off, with its own
            // reason.
            string screen = Play("click Continue", "show");
            Assert.Contains("Continue Normal (off: No normal save game found)", screen);
            Assert.Contains("Continue Hard (off: No hard mode save game found)", screen);
            Assert.Contains("Continue Exploration (off: No exploration mode save game found)", screen);
            // All three dimmed labels are expected at a fade alpha of 0.25.
            foreach (var label in new[] { menu.continueNormalText, menu.continueHardText, menu.continueExplorationText })
                Assert.Equal(0.25f, label.fadeAlpha);
            AssertNoErrors();
        }

        [Fact]
        public void HardAndExplorationGamesStartInTheirOwnZones()
        {
            Assert.Contains("Press any key to continue", Enter("New Hard Game"));
            Assert.True(DsGameSettings.settings.hardMode);
            // The hard zone's start camp has no extra wood and no loot buffer: 3, not 5.
            Assert.Equal(3, AirshipAndWorldTests.LocationLoot(GameData.Wood));

            // Back to the menu through the pause menu; the two frames pass before Enter clicks the
            // next new game.
            Play("press Escape", "click Main Menu", "frames 2");
            Assert.Contains("Press any key to continue", Enter("New Exploration Game"));
            Assert.True(DsGameSettings.settings.explorationMode);
            Assert.False(DsGameSettings.settings.hardMode);
            // Exploration mode should leave the location unable to raise alerts while the player
            // still moves.
            Assert.False(Find<LocationController>().alertSettings.canAlert);
            Assert.True(Find<PlayerController>().enabled);
            AssertNoErrors();
        }

        [Fact]
        public void SettingsApplyCancelAndReset()
        {
            Play("click Close Announcements", "click Settings", "click Music Off", "slide Field Of View 90", "click Apply");
            Assert.Equal(0, PlayerPrefs.GetInt("music"));
            Assert.Equal(90f, PlayerPrefs.GetFloat("FOV"));
            Assert.False(DsGameSettings.settings.playMusic);

            // Cancel drops the unapplied slider value, so brightness reads 1 again and its key is
            // never written.
            Play("slide Brightness 1.5", "click Cancel");
            Assert.Contains("Brightness 1 (", Play("show"));
            Assert.False(PlayerPrefs.HasKey("brightness"));

            // Back to the defaults, saved only once applied; the second apply must see the first one's values.
            Assert.Contains("Music Off (dim)", Play("click Reset Settings", "show"));
            // Reset changes only the screen; PlayerPrefs keeps the applied 0 until Apply.
            Assert.Equal(0, PlayerPrefs.GetInt("music"));
            Play("click Apply");
            Assert.Equal(1, PlayerPrefs.GetInt("music"));
            Assert.Equal(65f, PlayerPrefs.GetFloat("FOV"));
            Assert.True(DsGameSettings.settings.playMusic);
            AssertNoErrors();
        }

        [Fact]
        public void SettingsFromThePauseMenuTakeEffectInTheGameAtOnce()
        {
            Enter("New Game");
            Play("press Escape", "click Settings", "slide Field Of View 90");
            // Until Apply, the camera keeps the default field of view of 65.
            Assert.Equal(65f, Camera.main.fieldOfView);

            string screen = Play("click Apply", "click Close Settings", "click Resume", "show");

            Assert.Contains("field of view 90°", screen);
            Assert.Equal(90f, PlayerPrefs.GetFloat("FOV"));
            AssertNoErrors();
        }

        [Fact]
        public void SaveIsRefusedWhileDead()
        {
            Enter("New Game");
            var player = Find<PlayerController>();
            Play("press Escape");
            // Damage equal to current health brings health to zero.
            player.Server_TakeDamage(player.Health);   // killed with the pause menu open
            Assert.Contains("Can't save while dead", Play("click Save"));
            // After a refused save the pause menu shows Save as off, and no file is written.
            Assert.Contains("Save (off)", Play("frames 1", "press Escape", "show"));
            Assert.False(DsGameSaver.DoesSaveGameExist());

            Play("frames 1", "press Escape", "seconds 6");   // revived on the airship
            Assert.Contains("Game saved", Play("press Escape", "click Save"));
            Assert.True(DsGameSaver.DoesSaveGameExist());
            AssertNoErrors();
        }

        [Fact]
        public void SaveAndContinueInEachMode()
        {
            // Each tuple holds the New button suffix, the Continue label and a wood count,
            // different per mode; for example, the hard save gets 2 wood, so each load proves it
            // read its own file.
            var modes = new[] { ("Game", "Normal", 1), ("Hard Game", "Hard", 2), ("Exploration Game", "Exploration", 3) };
            foreach (var (game, _, wood) in modes)
            {
                Enter("New " + game);
                Find<PlayerController>().CreateAndAddItem(GameData.Wood, wood);
                // Saving on the way to the menu gives the next mode a fresh start, with this
                // mode's file left on disk.
                Play("press Escape", "click Save and Main Menu", "frames 2");
            }
            foreach (var (_, mode, wood) in modes)
            {
                // Continue opens the list of modes; Enter then clicks the one named for this mode.
                Play("click Continue");
                Assert.Contains("Press any key to continue", Enter("Continue " + mode));
                Assert.Equal(wood, Find<PlayerController>().GetItemCount(GameData.Wood));
                Assert.Equal(mode == "Hard", DsGameSettings.settings.hardMode);
                Assert.Equal(mode == "Exploration", DsGameSettings.settings.explorationMode);
                Play("press Escape", "click Main Menu", "frames 2");
            }
            AssertNoErrors();
        }

        [Fact]
        public void MainMenuLeavesTheGameForTheMenu()
        {
            Enter("New Game");
            string screen = Play("press Escape", "click Main Menu", "frames 2");
            Assert.Contains("-- scene Menu --", screen);
            Assert.DoesNotContain("Announcements opens", screen);   // shown once, on the first run
            Assert.Null(Find<PlayerController>());
            // Leaving through Main Menu alone writes no save, and the time scale is expected back
            // at 1.
            Assert.False(DsGameSaver.DoesSaveGameExist());
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains("Press any key to continue", NewGame());
            AssertNoErrors();
        }
    }
}
