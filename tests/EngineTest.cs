using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Base of every test: a fresh engine (no objects, clock at 0) and its own data folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "bravoro-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = m_dataPath;
        }

        /// <summary>Runs frames until the condition holds, waiting real time for network replies.</summary>
        protected static bool RunUntil(Func<bool> condition, int maxFrames = 500)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            if (Directory.Exists(m_dataPath))
                Directory.Delete(m_dataPath, true);
        }
    }
}
