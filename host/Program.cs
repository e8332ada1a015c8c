using System;
using System.IO;
using UnityEngine;

namespace Host
{
    // The start: what the engine host does. It runs the player loop and reads typed commands, one a line.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Ready. Type 'help' for the commands.");
            return Run(Console.In, Console.Out);
        }

        public static int Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                switch (words[0])
                {
                    case "frames":
                        EngineLoop.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                        break;
                    case "show":
                        output.WriteLine("frame " + EngineLoop.frameCount);
                        break;
                    case "quit":
                        return 0;
                    case "help":
                        output.WriteLine("frames N | show | quit");
                        break;
                    default:
                        output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            return 0;
        }
    }
}
