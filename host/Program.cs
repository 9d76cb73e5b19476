// The start: does the engine's part (loads the first scene, steps the player loop) and hands typed lines to the screen, mouse and
// keyboard (Devices) or, any other line, to the developer console.
// Usage: dotnet run --project host -- [scene] [--data <dir>]   (scene: a DEScene name or a scene name; the intro, IntroSequence, by default)
using System;
using System.IO;
using DavidFDev.DevConsole;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.GetFullPath(args[++i]));
                }
                else
                {
                    scene = args[i];
                }
            }

            string sceneName = BootScene.SceneName(scene);
            Debug.Log($"[Host] Loading {sceneName}, data in {Application.persistentDataPath}");
            if (!BootScene.Boot(sceneName))
            {
                Debug.LogWarning("[Host] The boot did not complete within 3600 frames");
            }
            Debug.Log($"[Host] Ready at frame {Time.frameCount}; type developer console commands");

            string line;
            // Until the input ends or the game quits (Application.Quit).
            var quit = Application.exitCancellationToken;
            while (!quit.IsCancellationRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line);
                if (!Devices.RunNextFrame(line)) RunCommandNextFrame(line);
                EngineLoop.RunFrames(30);
            }

            if (quit.IsCancellationRequested)
            {
                Debug.Log("[Host] The game quit");
                return 0;
            }
            Application.Quit();
            EngineLoop.RunFrames(30);
            return 0;
        }

        // The console runs a submitted line inside a frame, as the game's console does from its Update.
        private static void RunCommandNextFrame(string line)
        {
            Action run = null;
            run = () =>
            {
                EngineLoop.EarlyUpdate -= run;
                DevConsole.RunCommand(line);
            };
            EngineLoop.EarlyUpdate += run;
        }
    }
}
