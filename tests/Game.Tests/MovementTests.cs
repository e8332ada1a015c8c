using Host;
using TormeTec;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MovementTests : GameTest
    {
        PlayerController player;

        Vector3 At => player.transform.position;

        // A new game, settled on the airship's deck (a few metres above the sand), facing +z.
        void Aboard()
        {
            NewGame();
            Play("seconds 1");
            player = Find<PlayerController>();
        }

        // Walks off the deck onto the sand.
        void Ashore()
        {
            Aboard();
            Play("hold W 60", "seconds 1");
            Assert.True(player.OnGround);
        }

        // How far half a second with these keys held takes the player forward.
        float Forward(string keys)
        {
            float z = At.z;
            Play("hold " + keys + " 30");
            return At.z - z;
        }

        [Fact]
        public void WalkAndSprintUntilStaminaRunsOut()
        {
            Ashore();
            Assert.InRange(Forward("W"), 2.2f, 2.6f);               // 5 a second
            Assert.InRange(Forward("W+LeftShift"), 4.6f, 5.1f);     // 10 a second
            Assert.InRange(player.Stamina, 89f, 92f);               // for 20 stamina a second

            Play("hold W+LeftShift 300");
            Assert.Equal(0f, player.Stamina);
            Assert.InRange(Forward("W+LeftShift"), 2.2f, 2.6f);     // spent: back to a walk
            Assert.Equal(0f, player.Stamina);                       // no recharge for 2 s after running out
            Play("seconds 2");
            Assert.InRange(player.Stamina, 1f, 20f);
            AssertNoErrors();
        }

        [Fact]
        public void CrouchLowersTheViewAndSlowsTheWalk()
        {
            Ashore();
            var body = player.GetComponent<CharacterController>();
            var view = Camera.main.transform;
            Play("hold C");
            Assert.InRange(Forward("W"), 0.55f, 0.7f);              // 1.35 a second
            Assert.Equal(1f, body.height);
            Assert.Equal(-0.1f, view.localPosition.y, 3);
            Play("release C", "frames 5");
            Assert.Equal(1.8f, body.height);
            Assert.Equal(0.7f, view.localPosition.y, 3);
            AssertNoErrors();
        }

        [Fact]
        public void JumpRisesAndLands()
        {
            Ashore();
            float ground = At.y, top = ground;
            Play("press Jump");
            for (int i = 0; i < 60; i++)
            {
                Play("frames 1");
                top = Mathf.Max(top, At.y);
            }
            Assert.InRange(top - ground, 0.4f, 0.55f);              // 3 a second up against gravity
            Assert.Equal(ground, At.y, 3);
            AssertNoErrors();
        }

        [Fact]
        public void FallFromTheRisenAirshipHurts()
        {
            Aboard();
            player.CreateAndAddItem(GameData.Coal, 1);
            Play("mouse 112.5 -20", "press G", "frames 1", "press E", "seconds 8", "mouse -112.5 20");
            float deck = At.y;
            Play("hold W 60", "seconds 1");
            float fall = deck - At.y;
            Assert.True(fall > 6f, "fell " + fall);
            // 10 health for 5 m, and 10 for each metre more.
            Assert.InRange(player.Health, 100 - Mathf.RoundToInt((fall - 4f) * 10f) - 3, 100 - Mathf.RoundToInt((fall - 4f) * 10f) + 3);
            AssertNoErrors();
        }
    }
}
