using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: plays the engine's part. It registers the game's scenes, loads the first one and
    /// runs the frame loop until the game quits or the frame or time budget given by --frames or
    /// --seconds runs out. Every other argument is the game's own (--map, --editor, --save, ...).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            double seconds = double.MaxValue;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--frames")
                {
                    frames = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--seconds")
                {
                    seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
                }
            }
            GameScenes.Register();
            GameScenes.Start();
            EngineLoop.Run(frames, seconds);
            if (!EngineLoop.QuitRequested)
            {
                Application.Quit();
            }
            return EngineLoop.ExitCode;
        }
    }
}
