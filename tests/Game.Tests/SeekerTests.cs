using Host;
using TormeTec;
using UnityEngine;
using Xunit;
using static Game.Tests.WorldPropsTests;

namespace Game.Tests
{
    /// <summary>The seeker in the start location: spawned by noise, hunting, despawning, and shot for its trophy.</summary>
    public class SeekerTests : GameTest
    {
        /// <summary>
        /// The player stands in the camp (after NewGame), at its centre or at a spot; then, unless quiet,
        /// the seeker comes. Setup: rather than making noise until it comes, the game's own call that
        /// doors and footsteps make fills the meter at once; then the spawner's rise.
        /// </summary>
        PlayerController InCampWithSeeker(string spot = "Location", bool quiet = false)
        {
            Play("seconds 1");
            var player = PutAt(At(spot));
            Play("frames 30");
            if (!quiet)
            {
                SeekerAlertSystem.instance.Server_RegisterNoise(player.transform.position, NoiseLevel.InstantSpawn);
                Play("seconds 4");
            }
            return player;
        }

        [Fact]
        public void NoiseSpawnsTheSeeker()
        {
            NewGame();
            var player = InCampWithSeeker(quiet: true);
            var alerts = SeekerAlertSystem.instance;

            // The noise a sprinting footstep makes: the HUD's alert bar shows the noise meter.
            alerts.Server_RegisterNoise(player.transform.position, NoiseLevel.Loud);
            Assert.Equal(0.15f, HUD.instance.seekerAlertBar.fillAmount, 3);
            Assert.Null(Find<SeekerSpawner>());

            // A door's creak and a slam fill it: the seeker rises from its spawner.
            alerts.Server_RegisterNoise(player.transform.position, NoiseLevel.Deafening);
            alerts.Server_RegisterNoise(player.transform.position, NoiseLevel.VeryLoud);
            string screen = Play("seconds 4");

            Assert.Contains("story: Something stirs beneath the sand", screen);
            Assert.NotNull(Find<SeekerSpawner>());
            Assert.NotNull(alerts.SpawnedSeeker);
            Assert.Same(Find<EnemyController>().gameObject, alerts.SpawnedSeeker);
            AssertNoErrors();
        }

        [Fact]
        public void SeekerHuntsThePlayerDown()
        {
            NewGame();
            // It rises at the spawn point nearest the player, with open ground between (from the other, the chest and the rock pile stand in the way).
            Find<LocationController>().spawnAtClosestPoint = true;
            var player = InCampWithSeeker("Journal");

            // It spots the player, roars and runs at them (to the chase music), and strikes.
            Play("seconds 3");

            Assert.Equal("chase music", Heard());
            Assert.InRange(player.Health, 1, 99);
            Assert.Equal(player.Health / 100f, HUD.instance.healthBar.fillAmount);
            Assert.True(Vector3.Distance(Find<EnemyController>().transform.position, player.transform.position) < 3f);
            AssertNoErrors();
        }

        [Fact]
        public void ThrownBaitLuresTheSeeker()
        {
            NewGame();
            Find<PlayerController>().CreateAndAddItem(GameData.Bait, 1); // as looted from the camp's chest
            var player = InCampWithSeeker();

            // Thrown from the action bar (eastwards, a little down) onto the sand ahead, it rattles there, and the
            // seeker goes to it.
            Play(WorldPropsTests.Aim(Camera.main.transform.position + new Vector3(10f, -2.7f, 0f)), "press 1", "seconds 1");
            var bait = Find<Bait>();
            Assert.True(bait.IsBaiting);
            Assert.True(bait.transform.position.x - player.transform.position.x > 5f, "landed at " + bait.transform.position);
            Assert.Equal(0, player.GetItemCount(GameData.Bait));
            Play("seconds 3");

            Assert.True(Vector3.Distance(Find<EnemyController>().transform.position, bait.transform.position) < 2f);
            Assert.Equal(100, player.Health);
            AssertNoErrors();
        }

        [Fact]
        public void SeekerGivesUpOnAPlayerHidingInTheTent()
        {
            // Its 60 s search shortened to 4 s (past the spawner's 3.5 s rise), so the test stays short.
            WorldPrefabs.NormalSeekerPrefab.GetComponent<EnemyController>().timeUntilLostPlayer = 4f;
            NewGame();
            var player = InCampWithSeeker("Tent");
            Assert.True(player.cantBeAttacked);

            Play("seconds 3");

            Assert.Null(Find<EnemyController>());
            Assert.Null(SeekerAlertSystem.instance.SpawnedSeeker);
            Assert.Equal(100, player.Health);
            // It can come again: the meter starts again half full.
            Assert.Equal(0.5f, HUD.instance.seekerAlertBar.fillAmount, 3);
            AssertNoErrors();
        }

        [Fact]
        public void ShotSeekerLeavesItsTrophy()
        {
            NewGame();
            Find<PlayerController>().CreateAndAddItem(GameData.Revolver, 1);
            var player = InCampWithSeeker();
            Play("press 1", "frames 30");

            // Three shots (it flees after each), aimed at its body.
            for (int shot = 0; shot < 3 && Find<EnemyController>(); shot++)
                Play(Aim(Find<EnemyController>().transform.position + Vector3.up), "press Mouse0", "seconds 0.7");
            Play("seconds 2.5");
            Assert.Null(Find<EnemyController>());

            Play(Approach(At("Seeker Remains(Clone)")));
            string screen = Play("press E", "press Space", "frames 2");

            Assert.Contains("Seeker Sample", screen);
            Assert.Equal(1, player.GetItemCount(GameData.SeekerTrophy));
            AssertNoErrors();
        }
    }
}
