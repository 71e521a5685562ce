// Plays the engine's part and no more: a scene with its main camera and one GameObject holding the game's root
// object, Hammer, and the frame loop; typed lines become what a touch screen and the hardware back button give, and the
// screen (the visible controls) is printed after each.
using System;
using UnityEngine;

namespace EVVONEX.Example
{
    public static class Program
    {
        public static int Main()
        {
            // The game server is not rebuilt: unless EVVONEX_SERVER_URL names one, its stand-in runs on loopback.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("EVVONEX_SERVER_URL")))
            {
                Environment.SetEnvironmentVariable("EVVONEX_SERVER_URL", new GameServer.LocalGameServer().Url);
            }
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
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
                    Console.WriteLine("usage: click PATH | hold PATH N | type PATH TEXT | back | wait N");
                }
                PlayerLoop.RunFrame();
                Console.Write(dfGUIManager.RenderText());
            }
            Console.WriteLine("input ended after frame " + Time.frameCount);
            // The engine ends the process on quit, with the threads the game started (BundleComp's unpack thread runs until stopped).
            Environment.Exit(0);
            return 0;
        }

        // Frames at the engine's pace, so that network replies arrive between them as on a device.
        private static void Wait(int frames)
        {
            for (int i = 0; i < frames && PlayerLoop.RunFrame(); i++)
            {
                System.Threading.Thread.Sleep((int)(PlayerLoop.FrameTime * 1000));
            }
        }

        private static bool Run(string[] words)
        {
            switch (words[0])
            {
                case "wait":
                    int frames;
                    frames = words.Length > 1 && int.TryParse(words[1], out frames) ? frames : 1;
                    Wait(frames);
                    return true;
                case "hold":
                    // A finger on the control for N frames (the screen printed while it is held), then lifted.
                    if (words.Length < 2)
                    {
                        return false;
                    }
                    dfControl held = dfGUIManager.Find(words[1]);
                    if (held == null || !held.Press())
                    {
                        Console.WriteLine("no visible control at " + words[1]);
                        return true;
                    }
                    Wait(words.Length > 2 && int.TryParse(words[2], out frames) ? frames : 1);
                    Console.WriteLine("(held)");
                    Console.Write(dfGUIManager.RenderText());
                    held.Release();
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
