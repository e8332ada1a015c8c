/*
 * Starts a new game and checks that play is reached: the screen asks for any key, and the player
 * controller is enabled.
 */
using TormeTec;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void NewGameReachesPlay()
        {
            string screen = NewGame();

            Assert.Contains("Press any key to continue", screen);
            Assert.True(Find<PlayerController>().enabled);
            AssertNoErrors();
        }
    }
}
