using UnityEngine;

/// <summary>
/// Collects what the achievements are earned from: the match being tracked (career matches),
/// shots on target and the training feats. No achievement service is connected; progress is only
/// logged.
/// </summary>
public static partial class AchievementHandler
{
    private static bool s_isTrackingGame = false;

    public static bool IsTrackingGame
    {
        get { return s_isTrackingGame; }
    }

    public static void StartGameTracking()
    {
        s_isTrackingGame = true;
    }

    public static void StopGameTracking()
    {
        s_isTrackingGame = false;
    }

    /// <summary>
    /// Shots on target by the player's team in the tracked match so far.
    /// </summary>
    public static void RegisterAttemptOnTarget(int attemptsOnTarget)
    {
        if (s_isTrackingGame)
        {
            Report("attempts_on_target", attemptsOnTarget);
        }
    }

    public static void RegisterTrainingComplete()
    {
        Report("training_complete", 1);
    }

    public static void RegisterTrainingOneTwo()
    {
        Report("training_one_two", 1);
    }

    public static void RegisterTrainingScore()
    {
        Report("training_score", 1);
    }

    public static void RegisterTrainingThroughBall()
    {
        Report("training_through_ball", 1);
    }

    internal static void Report(string achievement, int progress)
    {
        Debug.Log("Achievement progress: " + achievement + " = " + progress);
    }
}
