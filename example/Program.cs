// Plays the engine's part and no more: a scene with one GameObject holding the game's root object, Hammer,
// and the frame loop, driven by commands read from standard input until it ends.
using System;
using UnityEngine;

namespace EVVONEX.Example
{
    public static class Program
    {
        public static int Main()
        {
            var root = new GameObject("Hammer");
            root.AddComponent<EVVONEX.Hammer.Hammer>();
            PlayerLoop.RunFrame();

            string line;
            while (PlayerLoop.Running && (line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                switch (words[0])
                {
                    case "wait":
                        int frames;
                        PlayerLoop.Run(words.Length > 1 && int.TryParse(words[1], out frames) ? frames : 1);
                        break;
                    default:
                        Console.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            Console.WriteLine("input ended after frame " + Time.frameCount);
            return 0;
        }
    }
}
