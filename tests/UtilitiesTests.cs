/*
 * Tests three helpers across engine frames: Coroutiner running and stopping routines on a shared
 * object, BuildVersion parsing and incrementing its four-part version text, and Encryption
 * refusing to decrypt when no key data is loaded.
 */
using System.Collections;
using UnityEngine;
using Velverix.Utilities;
using Xunit;

namespace Game.Tests
{
    public class UtilitiesTests : EngineTest
    {
        [Fact]
        public void CoroutinerRunsARoutineOnItsSharedObjectUntilStopped()
        {
            int steps = 0;
            Coroutiner.StartRoutine(Count(() => steps++));
            EngineLoop.RunFrames(3);
            // The count is 4 because the first step runs at StartRoutine and then one step runs in
            // each of the three frames.
            Assert.Equal(4, steps);
            Assert.Contains(EngineLoop.Objects, go => go.name == "Coroutiner");

            Coroutiner.StopAllRoutines();
            EngineLoop.RunFrames(3);
            // After StopAllRoutines, three more frames leave the count unchanged.
            Assert.Equal(4, steps);
        }

        private static IEnumerator Count(System.Action step)
        {
            while (true)
            {
                step();
                yield return 0;
            }
        }

        [Fact]
        public void BuildVersionParsesFormatsAndRollsOver()
        {
            BuildVersion version = ScriptableObject.CreateInstance<BuildVersion>();
            version.ParseVersion("x.5");
            // The expected text shows the unparsable "x" read as 0 and the two missing parts
            // filled as 01 and 001.
            Assert.Equal("0.5.01.001", version.GetVersionNumber());

            version.ParseVersion("1.8.98.998");
            version.IncrementVersionNumber();
            Assert.Equal("2.0.00.000", version.GetVersionNumber());
            version.IncrementVersionNumber();
            Assert.Equal("2.0.00.001", version.GetVersionNumber());
        }

        [Fact]
        public void DecryptWithoutKeyDataThrows()
        {
            // Decrypt is called before any key data has been set up.
            UnityException e = Assert.Throws<UnityException>(() => Encryption.Decrypt("AAAA"));
            Assert.Contains("No encryption data", e.Message);
        }
    }
}
