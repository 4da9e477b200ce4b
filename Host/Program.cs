using System;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Plays the Unity player's part: sets the data folder, builds the menu scene, then runs the typed
    /// commands (see Commands.cs) until "quit" or the end of the input.
    /// </summary>
    public static class Program
    {
        public const string DataPathVariable = "BRAVORO_DATA_PATH";

        public static int Main(string[] args)
        {
            string dataPath = Environment.GetEnvironmentVariable(DataPathVariable);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                    dataPath = args[i + 1];
            }
            if (string.IsNullOrEmpty(dataPath))
                dataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = Path.GetFullPath(dataPath);

            Start();
            Commands.Run(Console.In, Console.Out);
            return 0;
        }

        /// <summary>Hooks the scene registry into the engine and loads the first scene.</summary>
        public static void Start()
        {
            EngineLoop.SceneBuilder = SceneRegistry.Build;
            EngineLoop.LoadScene(MenuScene.Name);
        }
    }
}
