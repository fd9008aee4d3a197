using UnityEngine;
using System;
using System.Globalization;

// Plays the game from standard input, one command a line, and prints what the screen shows after each:
//   left|right|up|down [SECONDS]   hold keyboard 1's axis (one frame by default)
//   space|enter|escape             press a key for one frame (escape quits)
//   wait SECONDS                   run frames
// An optional first argument is a seed for Random.
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length > 0)
        {
            UnityEngine.Random.InitState(int.Parse(args[0], CultureInfo.InvariantCulture));
        }

        GameScene scene = GameScene.Build();
        scene.Step();
        Console.WriteLine(scene.Describe());

        string line;
        while (!Host.QuitRequested && null != (line = Console.ReadLine()))
        {
            string[] words = line.Trim().ToLowerInvariant().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            float seconds = GameScene.FRAME_TIME;
            if (words.Length > 1 && !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                Console.WriteLine("not a number of seconds: " + words[1]);
                continue;
            }

            switch (words[0])
            {
                case "left": scene.Hold("keyboard1_x", -1.0f, seconds); break;
                case "right": scene.Hold("keyboard1_x", 1.0f, seconds); break;
                case "up": scene.Hold("keyboard1_y", 1.0f, seconds); break;
                case "down": scene.Hold("keyboard1_y", -1.0f, seconds); break;
                case "space":
                case "enter":
                case "escape": scene.Press(words[0]); break;
                case "wait": scene.Wait(seconds); break;
                default:
                    Console.WriteLine("commands: left|right|up|down [seconds], space, enter, escape, wait SECONDS");
                    continue;
            }
            Console.WriteLine("> " + line.Trim());
            Console.WriteLine(scene.Describe());
        }

        if (Host.QuitRequested)
        {
            Console.WriteLine("The game asked to quit.");
        }
        return 0;
    }
}
