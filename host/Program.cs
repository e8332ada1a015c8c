using System;
using System.IO;

namespace Host
{
    // The start: what the engine host does. It boots the game at its main menu, runs the player loop and
    // reads typed commands, one a line (README lists them).
    public static class Program
    {
        public static int Main(string[] args)
        {
            Boot.Start();
            // The inspector's part: "--god-mode" ticks PlayerController.godMode on the player prefab.
            if (Array.IndexOf(args, "--god-mode") >= 0)
                GameScene.PlayerPrefab().GetComponent<TormeTec.PlayerController>().godMode = true;
            bool piped = Console.IsInputRedirected;
            if (!piped)
                Console.WriteLine("Type 'help' for the commands.");
            return Run(Console.In, Console.Out, echo: piped);
        }

        /// <summary>
        /// Runs the first frame, then each command line until quit or the end of input. With echo each
        /// command is printed before what it brings, so a piped run reads like play.
        /// </summary>
        public static int Run(TextReader input, TextWriter output, bool echo = false)
        {
            var commands = new Commands(output);
            commands.Run(1);
            commands.Report();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                    output.WriteLine("> " + line.Trim());
                if (!commands.Execute(line))
                    break;
            }
            output.Flush();
            return 0;
        }
    }
}
