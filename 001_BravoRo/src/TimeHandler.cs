using UnityEngine;

/// <summary>
/// Sets the game's time scale. While the game is paused the scale is held back and applied when
/// play resumes.
/// </summary>
public static class TimeHandler
{
    private static float? s_queuedTimeScale = null;

    /// <summary>
    /// While set, every player moves at the maximum move speed (used while players walk into
    /// position for a set piece).
    /// </summary>
    public static bool UsePlayerMaxSpeed { get; set; }

    /// <summary>
    /// With queueUntilResume the scale is kept until the next resume even when the game runs.
    /// </summary>
    public static void SetTimeScale(float timeScale, bool queueUntilResume = false)
    {
        if (queueUntilResume || Pause.IsGamePaused())
        {
            s_queuedTimeScale = timeScale;
            return;
        }

        Time.timeScale = timeScale;
    }

    public static void ClearQueuedTimeScale()
    {
        s_queuedTimeScale = null;
    }

    /// <summary>
    /// The scale to use when play resumes: the queued one if any, otherwise the given one.
    /// </summary>
    public static float TakeQueuedTimeScale(float timeScaleBeforePause)
    {
        float timeScale = s_queuedTimeScale.HasValue ? s_queuedTimeScale.Value : timeScaleBeforePause;
        s_queuedTimeScale = null;
        return timeScale;
    }
}
