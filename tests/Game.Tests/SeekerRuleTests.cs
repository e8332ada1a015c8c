using TormeTec;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>SeekerAlertSystem's noise meter, as the HUD's alert bar shows it, from the start of a new game (aboard, outside the camp).</summary>
    public class SeekerRuleTests : GameTest
    {
        static SeekerAlertSystem Alerts => SeekerAlertSystem.instance;
        static float Meter => HUD.instance.seekerAlertBar.fillAmount;
        static bool MeterShown => HUD.instance.seekerAlertContainer.gameObject.activeSelf;

        [Fact]
        public void NoiseFillsTheMeterOnlyWhereASeekerMayRise()
        {
            NewGame();
            var player = Find<PlayerController>();
            var camp = Find<LocationController>();
            var at = player.transform.position;

            // Landing outside a camp before any camp let seekers rise in the desert: no meter, and
            // no noise counts.
            Alerts.Server_PlayerTouchedGround(at);
            Alerts.Server_RegisterNoise(at, NoiseLevel.Deafening);
            Assert.False(MeterShown);
            Alerts.Server_AirshipLeftGround();

            // In the camp the meter shows; quiet noise never counts; hard mode counts more.
            Alerts.Server_PlayerEnteredSpawner(camp);
            Assert.True(MeterShown);
            Alerts.Server_RegisterNoise(at, NoiseLevel.Quiet);
            Assert.Equal(0f, Meter);
            Alerts.Server_RegisterNoise(at, NoiseLevel.VeryLoud);
            Assert.Equal(0.3f, Meter, 3);
            DsGameSettings.settings.hardMode = true;
            Alerts.Server_RegisterNoise(at, NoiseLevel.VeryLoud);
            DsGameSettings.settings.hardMode = false;
            Assert.Equal(0.8f, Meter, 3);

            // Out of the camp aboard, noise is ignored and the meter drains, 0.1 a second.
            Alerts.Server_PlayerLeftSpawner(player);
            Assert.False(MeterShown);
            Alerts.Server_RegisterNoise(at, NoiseLevel.Deafening);
            Play("seconds 1");

            // On the ground (this camp lets a seeker rise in the desert) it shows again and holds.
            Alerts.Server_PlayerTouchedGround(at);
            Assert.True(MeterShown);
            Assert.Equal(0.7f, Meter, 2);
            Play("seconds 1");
            Alerts.Server_RegisterNoise(at, NoiseLevel.Loud);
            Assert.Equal(0.85f, Meter, 2);

            // Full, it brings a seeker up out of the sand.
            Assert.Null(Find<SeekerSpawner>());
            Alerts.Server_RegisterNoise(at, NoiseLevel.Deafening);
            Assert.NotNull(Find<SeekerSpawner>());
            Assert.False(Alerts.SeekerCanSpawn);
            AssertNoErrors();
        }

        [Fact]
        public void AKilledSeekerStaysAwayForTwoNewCamps()
        {
            NewGame();
            var at = Find<PlayerController>().transform.position;
            Alerts.Server_PlayerEnteredSpawner(Find<LocationController>());

            // A seeker that went away and may come again leaves the meter half full.
            Alerts.Server_SeekerDespawned(false, true);
            Assert.True(MeterShown);
            Assert.Equal(0.5f, Meter, 3);

            // Killed, no noise counts, here or in the next two camps; the third counts again.
            Alerts.Server_SeekerDespawned(true, false);
            Alerts.Server_RegisterNoise(at, NoiseLevel.Deafening);
            Assert.Equal(0.5f, Meter, 3);
            for (int i = 1; i <= 3; i++)
            {
                Alerts.Server_PlayerEnteredSpawner(Camp(i));
                Assert.Equal(i == 3, MeterShown);
            }
            Alerts.Server_RegisterNoise(at, NoiseLevel.Loud);
            Assert.Equal(0.65f, Meter, 3);
            AssertNoErrors();
        }

        [Fact]
        public void ExplorationHasNoSeeker()
        {
            NewGame("New Exploration Game");
            Alerts.Server_PlayerEnteredSpawner(Camp(1));
            Alerts.Server_RegisterNoise(Vector3.zero, NoiseLevel.InstantSpawn);
            Assert.False(MeterShown);
            Assert.Null(Find<SeekerSpawner>());
            AssertNoErrors();
        }

        /// <summary>Another camp's seeker spawner, far off, with the default alert settings (it can alert).</summary>
        static LocationController Camp(int i)
        {
            var camp = new GameObject("Camp " + i).AddComponent<LocationController>();
            camp.transform.position = new Vector3(1000f * i, 0f, 0f);
            camp.alertSettings = new ZoneDefinition.LocationAlertSettings();
            return camp;
        }
    }
}
