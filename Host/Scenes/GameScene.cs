using UnityEngine;

namespace Host
{
    /// <summary>The match scene: the objects of it whose classes are in the build.</summary>
    public static class GameScene
    {
        public const string Name = "Game";

        public static void Build()
        {
            GameObject canvas = SceneObjects.Create("Canvas", null, typeof(RectTransform), typeof(Canvas));
            MenuScene.BuildPopup(canvas.transform);

            GameObject tapHelper = SceneObjects.Create("PenaltyTapHelper", canvas.transform, typeof(RectTransform));
            UIPenaltyTapHelper helper = tapHelper.AddComponent<UIPenaltyTapHelper>();
            helper.leftSideContent = SceneObjects.Create("Left", tapHelper.transform);
            helper.rightSideContent = SceneObjects.Create("Right", tapHelper.transform);
            helper.leftSideContent.SetActive(false);
            helper.rightSideContent.SetActive(false);
        }
    }
}
