using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Scene name to the class that builds its objects. Application.LoadLevelAsync reaches Build
    /// through EngineLoop.SceneBuilder, after the old scene's objects are destroyed.
    /// </summary>
    public static class SceneRegistry
    {
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>
        {
            { MenuScene.Name, MenuScene.Build },
            { GameScene.Name, GameScene.Build },
        };

        public static void Build(string sceneName)
        {
            Action build;
            if (!s_scenes.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the scene registry.");
                return;
            }
            build();
        }
    }
}
