// Plays the engine's part and no more: a scene with one GameObject holding the game's root object, Hammer,
// and the frame loop; typed lines become what a touch screen and the hardware back button give, and the
// screen (the visible controls) is printed after each.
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
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                if (!Run(words))
                {
                    Console.WriteLine("usage: click PATH | type PATH TEXT | back | wait N");
                }
                PlayerLoop.RunFrame();
                Console.Write(dfGUIManager.RenderText());
            }
            Console.WriteLine("input ended after frame " + Time.frameCount);
            return 0;
        }

        private static bool Run(string[] words)
        {
            switch (words[0])
            {
                case "wait":
                    int frames;
                    PlayerLoop.Run(words.Length > 1 && int.TryParse(words[1], out frames) ? frames : 1);
                    return true;
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    return true;
                case "click":
                    if (words.Length < 2)
                    {
                        return false;
                    }
                    dfControl control = dfGUIManager.Find(words[1]);
                    if (control == null || !control.DoClick())
                    {
                        Console.WriteLine("no visible control at " + words[1]);
                    }
                    return true;
                case "type":
                    if (words.Length < 3)
                    {
                        return false;
                    }
                    dfTextbox box = dfGUIManager.Find(words[1]) as dfTextbox;
                    if (box == null)
                    {
                        Console.WriteLine("no text box at " + words[1]);
                    }
                    else
                    {
                        box.EnterText(words[2]);
                    }
                    return true;
                default:
                    return false;
            }
        }
    }
}
