using System.Globalization;
using System.Linq;
using Host;
using TormeTec;
using UnityEngine;
using UnityEngine.Networking;
using UnityStandardAssets.Characters.FirstPerson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start location's props (the hermit, the shed door, the journal), the ambience and the HUD.</summary>
    public class WorldPropsTests : GameTest
    {
        /// <summary>
        /// Puts the player on the ground there, or drops them from a height (the walk there is the
        /// on-foot tests' job). Callers first let the airship land: its landing noise would count
        /// once the player is in the camp.
        /// </summary>
        internal static PlayerController PutAt(Vector3 spot, float height = 1f)
        {
            var player = Find<PlayerController>();
            player.transform.position = spot + Vector3.up * height;
            return player;
        }

        /// <summary>Puts the player 2.5 units south of a point; the lines land them and turn their view onto it.</summary>
        internal static string[] Approach(Vector3 point)
        {
            PutAt(point + Vector3.back * 2.5f);
            return new[] { "frames 30", Aim(point), "frames 2" };
        }

        /// <summary>The mouse move that turns the player's view onto a point.</summary>
        internal static string Aim(Vector3 point)
        {
            Transform view = Camera.main.transform;
            Vector3 to = point - view.position;
            float yaw = Turn(view.eulerAngles.y, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            float down = Turn(view.eulerAngles.x, -Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg);
            return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", yaw / MouseLook.XSensitivity, -down / MouseLook.YSensitivity);
        }

        static float Turn(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

        internal static Vector3 At(string name) => GameObject.Find(name).transform.position;

        /// <summary>The clips the ambience plays aloud (its two faded sources).</summary>
        internal static string Heard() => string.Join(", ", Ambience.instance.GetComponents<AudioSource>().Where(s => s.isPlaying && s.volume > 0f).Select(s => s.clip.name));

        /// <summary>A new game, and the player in the camp before a prop; returns what the screen printed.</summary>
        string Before(string prop)
        {
            NewGame();
            Play("seconds 1");
            return Play(Approach(At(prop)));
        }

        [Fact]
        public void HermitTalks()
        {
            Assert.Contains("prompt: E to talk", Before("Hermit"));

            Assert.Contains("story: Travellers! It has been years.", Play("press E"));
            Assert.Contains("story: The seeker hunts by sound. Keep quiet near the camps.", Play("frames 1", "press E"));
            // Standing, the hermit has turned to face the player who came near (90 degrees a second).
            var hermit = GameObject.Find("Hermit").transform;
            Play("seconds 2");
            var toPlayer = Find<PlayerController>().transform.position - hermit.position;
            Assert.InRange(Vector3.Angle(hermit.forward, new Vector3(toPlayer.x, 0f, toPlayer.z)), 0f, 5f);
            AssertNoErrors();
        }

        [Fact]
        public void HermitTradesFoodForWood()
        {
            Before("Hermit");
            var player = Find<PlayerController>();
            Play("press F");
            Assert.Equal(0, player.GetItemCount(GameData.FoodTin));

            player.CreateAndAddItem(GameData.Wood, 2);
            string screen = Play("frames 2", "press F");

            Assert.Contains("F to trade Wood for Food Tin", screen);
            Assert.Contains("story: Thank you!", screen);
            Assert.Equal(1, player.GetItemCount(GameData.Wood));
            Assert.Equal(1, player.GetItemCount(GameData.FoodTin));
            AssertNoErrors();
        }

        [Fact]
        public void HermitQuestIsCompleted()
        {
            Before("Hermit");
            var player = Find<PlayerController>();
            Play("press E", "frames 1", "press E", "frames 1");
            Assert.Contains("story: I lost my locket somewhere in the camp. Would you find it?", Play("press E", "frames 1"));
            Assert.Equal(0, player.GetItemCount(GameData.Bandage));
            Assert.Contains("story: No sign of my locket yet?", Play("press E"));

            Assert.Contains("prompt: E to pick up Locket", Play(Approach(At("Locket"))));
            Play("press E");
            Assert.Equal(1, player.GetItemCount(GameData.Locket));
            Play(Approach(At("Hermit")));
            string screen = Play("press E");

            Assert.Contains("story: My locket! Take these, with my thanks.", screen);
            Assert.Equal(0, player.GetItemCount(GameData.Locket));
            Assert.Equal(2, player.GetItemCount(GameData.Bandage));
            AssertNoErrors();
        }

        [Fact]
        public void ShedDoorOpensAndCloses()
        {
            Before("Shed Door");
            var door = Find<Door>();

            string opened = Play("press E");
            Assert.True(door.isOpen);
            Assert.Contains("prompt: E to close", opened);
            // The seeker hears the door: the HUD's alert bar shows the noise meter.
            Assert.True(HUD.instance.seekerAlertBar.fillAmount >= 0.3f);

            Assert.Contains("prompt: E to open", Play("seconds 1", "press E"));
            Assert.False(door.isOpen);
            AssertNoErrors();
        }

        /// <summary>ShowStory's two windows: the journal is a book, the note a scroll.</summary>
        [Theory]
        [InlineData("Journal", "StoryBook", "Day 12. The wind has not stopped for a week.\n  Something moves under the sand when we dig.", "Close Book")]
        [InlineData("Note", "StoryScroll", "We strung a wire west of the camp to warn us.", "Close Scroll")]
        public void StoryIsReadInABookOrAScroll(string prop, string window, string text, string close)
        {
            Assert.Contains("prompt: E to read", Before(prop));

            string screen = Play("press E");

            Assert.Contains("[" + window + " opens]\n  " + text, screen.Replace("\r", ""));
            Assert.Contains("[" + window + " closes]", Play("click " + close));
            AssertNoErrors();
        }

        [Fact]
        public void FlagIsRaisedOnce()
        {
            Before("Flagpole");

            Assert.Contains("Flagpole (Activate)", Play("press E", "show"));
            Assert.DoesNotContain("Flagpole (Activate)", Play("seconds 2", "press E", "show"));
            AssertNoErrors();
        }

        [Fact]
        public void TripWireWakesTheSeeker()
        {
            NewGame();
            PutAt(At("Trip Wire") + Vector3.right * 1.5f);
            Play("seconds 1");
            Assert.True(SeekerAlertSystem.instance.SeekerCanSpawn);

            Play("hold A 30");

            Assert.False(SeekerAlertSystem.instance.SeekerCanSpawn);
            // Leaving while it hunts tells so, instead of the camp's own exit line.
            string left = Play("seconds 5", "hold A 120", "seconds 12");
            Assert.Contains("story: The seeker still hunts here.", left);
            Assert.DoesNotContain("The camp falls behind.", left);
            AssertNoErrors();
        }

        [Fact]
        public void GravesPlayTheirMusic()
        {
            NewGame();
            PutAt(At("Graves") + Vector3.back * 3f);
            Play("seconds 1");

            Play("hold W 30", "seconds 1.5");

            Assert.Equal("Graveside Hymn", Heard());
            AssertNoErrors();
        }

        [Fact]
        public void FirePitGlowsWhileThePlayerIsNear()
        {
            NewGame();
            var embers = GameObject.Find("Fire Pit").GetComponentInChildren<ParticleSystem>();
            PutAt(At("Fire Pit"));

            Assert.Contains("Embers", Play("frames 30", "show"));
            Play("hold W 60");
            Assert.False(embers.isPlaying);
            AssertNoErrors();
        }

        [Fact]
        public void PoolSilencesTheLanding()
        {
            NewGame();
            PutAt(At("Pool"));

            Assert.Contains("player's last sound: land in water", Play("frames 30", "press Jump", "seconds 1", "show"));
            AssertNoErrors();
        }

        [Fact]
        public void SkeletonHoldsItsPoseAndNoLooterOutsideGodMode()
        {
            Assert.Contains("Skeleton (Slumped)", NewGame() + Play("show"));
            Assert.Null(GameObject.Find("Location Looter"));
            AssertNoErrors();
        }

        [Fact]
        public void LooterEmptiesTheLocationInGodMode()
        {
            GameScene.PlayerPrefab().GetComponent<PlayerController>().godMode = true;   // as the start's --god-mode
            Before("Location Looter");
            var player = Find<PlayerController>();

            string screen = Play("press E", "seconds 2");

            Assert.Equal(0, AirshipAndWorldTests.LocationLoot(GameData.Wood));
            Assert.Equal(5, player.GetItemCount(GameData.Wood));
            Assert.Equal(1, player.GetItemCount(GameData.Hammer));
            Assert.DoesNotContain("[Container opens]", screen);   // Loot All closed it; the looter leaves it closed
            AssertNoErrors();
        }

        [Fact]
        public void CanteenIsTakenWithItsCharges()
        {
            Assert.Contains("prompt: E to pick up Canteen", Before("Canteen"));

            string screen = Play("press E", "show");

            Assert.Contains("log: +1 Canteen", screen);
            Assert.Contains("0: 1 Canteen (5/5)", screen);
            Assert.Null(GameObject.Find("Canteen"));
            AssertNoErrors();
        }

        [Fact]
        public void AmbienceTurnsToFlyingWindAloft()
        {
            NewGame();
            Assert.Equal("desert wind", Heard());

            // Fuel from the setup (picking up wood is another job's); the wind kicks in 1 m up
            // rather than the host's 10 m, so the climb is short.
            var player = Find<PlayerController>();
            player.CreateAndAddItem(GameData.Wood, 1);
            Find<AirshipController>().yWindKicksIn = 1f;
            Play("frames 30", Aim(Find<TormeTec.Burner>().transform.position), "frames 2", "press F", "press E", "seconds 4");
            Assert.Equal("flying wind", Heard());

            // What a seeker's despawn calls: flying ambience already playing stays.
            Ambience.instance.PlayAmbience();
            Play("seconds 1.5");
            Assert.Equal("flying wind", Heard());
            AssertNoErrors();
        }

        [Fact]
        public void ChestOpensAfterAContainerWokeWhereNoWindowWas()
        {
            // A container woken on the menu, which has no container windows.
            new GameObject("Box", typeof(DsUNetTriggerItemCollectionEnabler));
            Before("Chest");
            Assert.Contains("[Container opens]", Play("press E"));
            AssertNoErrors();
        }

        [Fact]
        public void PlainArtifactIsScaledFromOneAndShownAgainWhenThePlayerLeaves()
        {
            NewGame();
            // An artifact with no harvestable, set on the ground at a scale of 1 to 1.5.
            var relic = new GameObject("Relic", typeof(NetworkIdentity));
            EngineLoop.MakePrefab(relic);
            new GameObject("Model").transform.SetParent(relic.transform, false);
            relic.AddComponent<SpawnY>().maxScale = 1.5f;
            // Raised in its placeholder's place as the player comes near.
            var placeholder = Object.Instantiate(WorldPrefabs.RockHarvestable, Find<PlayerController>().transform.position, Quaternion.identity);
            var activator = placeholder.GetComponentInChildren<DsNetworkActivator>();
            GameData.Set(activator, "activatedPrefab", relic);
            activator.ResetForNewSpawn();
            activator.GetComponent<SphereCollider>().enabled = true;
            Play("frames 2");
            var model = placeholder.transform.Find("Model").gameObject;
            float scale = placeholder.GetComponentInChildren<SpawnY>().transform.localScale.x;
            Assert.False(model.activeSelf);
            Assert.InRange(scale, 1f, 1.5f);
            Assert.NotEqual(1f, scale);

            // Out of the player's range it goes, and the placeholder's model shows again.
            placeholder.transform.position += Vector3.forward * 50f;
            Play("frames 2");
            Assert.True(model.activeSelf);
            Assert.Null(placeholder.GetComponentInChildren<SpawnY>());
            AssertNoErrors();
        }

        [Fact]
        public void HudShowsBarsAndMessages()
        {
            NewGame();
            var hud = HUD.instance;
            Play("seconds 1");
            Assert.True(hud.fuelContainer.gameObject.activeInHierarchy);

            // Dropped 10 m into the camp: fall damage on the health bar, off the airship's fuel bar.
            var player = PutAt(At("Location"), 10f);
            Assert.Contains("story: An abandoned camp. Someone may still live here.", Play("seconds 2"));
            Assert.InRange(player.Health, 1, 99);
            Assert.Equal(player.Health / 100f, hud.healthBar.fillAmount);
            Assert.False(hud.fuelContainer.gameObject.activeInHierarchy);

            // The location's message is pulsed: it fades out after five seconds.
            Play("seconds 6");
            Assert.Equal(string.Empty, hud.storyMessageTextbox.text);

            Play("hold W+LeftShift 60");
            Assert.InRange(hud.staminaBar.fillAmount, 0.01f, 0.99f);

            Play("press F11");
            Assert.Equal(0f, hud.GetComponent<CanvasGroup>().alpha);
            Assert.False(GameObject.Find("action_bar"));
            AssertNoErrors();
        }
    }
}
