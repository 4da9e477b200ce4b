using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Pauses and resumes the game by stopping time. A pause comes from the user (pause menu) or from
/// the device (app sent to the background); listeners learn of both through OnPause.
/// </summary>
public static class Pause
{
    /// <summary>
    /// (paused, silent): silent pauses are not mirrored to the other device in multiplayer.
    /// </summary>
    public static event Action<bool, bool> OnPause;

    /// <summary>
    /// Raised right before a resume takes effect.
    /// </summary>
    public static event Action OnPreResume;

    private static bool s_isPaused = false;
    private static bool s_isDevicePaused = false;
    private static float s_timeScaleBeforePause = 1.0f;

    /// <summary>
    /// A pause lasts while time stands still: when the match is quit from the pause menu,
    /// GameSession sets the time scale back to 1, which ends it.
    /// </summary>
    public static bool IsGamePaused()
    {
        return s_isPaused && Time.timeScale == 0.0f;
    }

    public static bool IsDevicePaused()
    {
        return IsGamePaused() && s_isDevicePaused;
    }

    /// <summary>
    /// pause: the device (or a full-screen view) takes the game away, rather than the user's pause
    /// menu. forceful: raised again even when already paused.
    /// </summary>
    public static void PauseGame(bool pause, bool silent, bool forceful = false)
    {
        if (IsGamePaused() && !forceful)
        {
            return;
        }

        if (!IsGamePaused())
        {
            s_timeScaleBeforePause = Time.timeScale;
        }

        s_isPaused = true;
        s_isDevicePaused = pause;
        Time.timeScale = 0.0f;

        if (OnPause != null)
        {
            OnPause(true, silent);
        }
    }

    public static void ResumeGame(bool silent = false, Action onResumed = null, bool forceful = false)
    {
        if (!IsGamePaused() && !forceful)
        {
            return;
        }

        if (OnPreResume != null)
        {
            OnPreResume();
        }

        s_isPaused = false;
        s_isDevicePaused = false;
        Time.timeScale = TimeHandler.TakeQueuedTimeScale(s_timeScaleBeforePause);

        if (OnPause != null)
        {
            OnPause(false, silent);
        }

        if (onResumed != null)
        {
            onResumed();
        }
    }

    public static void TogglePause()
    {
        if (IsGamePaused())
        {
            ResumeGame();
        }
        else
        {
            PauseGame(false, false);
        }
    }

    /// <summary>
    /// Waits in real time, since game time stands still while paused.
    /// </summary>
    public static IEnumerator WaitForRealTime(float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;

        while (Time.realtimeSinceStartup < end)
        {
            yield return null;
        }
    }
}
