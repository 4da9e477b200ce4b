/*
 * Runs the LoadingScene overlay and level loading on the Host's scene, which Program.Start builds
 * before each test.
 */
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LoadingSceneTests : EngineTest
    {
        public LoadingSceneTests()
        {
            Program.Start();
        }

        [Fact]
        public void ShowOverlayCallsBackAfterATenthOfARealSecondAndHideOverlayHidesIt()
        {
            GameObject overlay = Commands.Find("LoadingScene");
            Assert.False(overlay.activeSelf);
            // With the time scale at zero only unscaled time moves, so the callback still comes
            // after a tenth of a second's worth of frames.
            Time.timeScale = 0f;
            bool called = false;

            LoadingScene.ShowOverlay("Loading.Game", () => called = true);

            Assert.True(overlay.activeSelf);
            Assert.Equal("Loading.Game", overlay.GetComponentsInChildren<Text>()[0].text);
            EngineLoop.RunFrames(5);
            Assert.False(called);
            EngineLoop.RunFrames(3);
            Assert.True(called);

            LoadingScene.HideOverlay();
            Assert.False(overlay.activeSelf);
            Assert.Equal(0f, overlay.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void LoadLevelHasTheHostBuildTheSceneThenCallsOnDone()
        {
            GameObject menuLoader = Commands.Find("Loader");
            bool done = false;

            LoadingScene.LoadLevel(GameScene.Name, "Loading.Game", null, () => done = true);

            // Up to 60 frames for the Host to build the game scene and for the overlay to go away.
            Assert.True(RunUntil(() => done, 60));
            Assert.Equal(GameScene.Name, EngineLoop.LoadedSceneName);
            // Unity's == reports a destroyed object as null, which Assert.Null would not see: the
            // menu's Loader went away with the old scene.
            Assert.True(menuLoader == null);
            Assert.NotNull(Commands.Find("Canvas/PenaltyTapHelper"));
            Assert.False(Commands.Find("LoadingScene").activeSelf);
        }
    }
}
