using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts the game afresh at its main menu, as the start does, with its own folder for
    /// saves and settings, and plays it with the start's typed commands.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        readonly StringWriter screen = new StringWriter();
        readonly Commands commands;

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dataPath);
            EngineLoop.Reset();
            // The loading screen keeps its last hint in a static and draws random numbers until the
            // next one differs, so the world a test gets would hang on the tests before it.
            typeof(TormeTec.LoadingScreen).GetField("loadingMessageIndex",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1);
            UnityEngine.Random.InitState(1);
            Boot.Start();
            commands = new Commands(screen);
            commands.Run(1);
        }

        /// <summary>Runs command lines, one each, and returns what the screen printed meanwhile.</summary>
        protected string Play(params string[] lines)
        {
            int start = screen.GetStringBuilder().Length;
            foreach (string line in lines)
                commands.Execute(line);
            return screen.ToString().Substring(start);
        }

        /// <summary>Starts a new game from the main menu and plays past "Press any key to continue".</summary>
        protected string NewGame(string button = "New Game")
        {
            return Play("click " + button, "seconds 5", "press Space", "frames 2");
        }

        protected static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>The engine logged no error (a script exception is logged, not thrown).</summary>
        protected static void AssertNoErrors()
        {
            Assert.Empty(EngineLoop.errors);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }
    }
}
