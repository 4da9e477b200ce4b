/// <summary>
/// Names of the two scenes: the menu (first in the build) and the match.
/// </summary>
public static class Scenes
{
    public const string MenuSceneName = "Menu";
    public const string GameSceneName = "Game";
}
