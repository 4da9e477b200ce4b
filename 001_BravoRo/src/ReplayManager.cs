/*
 * Records gameplay video with Everyplay once Start finds recording supported. Recording starts at
 * kick-off, stops at half time, at the outro or when a goal celebration ends, and pauses or
 * resumes with the game. ShowReplay plays the last recording and pauses the game, and pause
 * handling stays detached until the replay view closes. Closing the view reattaches it and raises
 * OnReplayHide.
 */
using UnityEngine;

public class ReplayManager : MonoBehaviour
{
    public static System.Action OnReplayHide = null;

    public static bool IsInitialized { get; private set; }

    private void Start()
    {
		Everyplay.WasClosed += OnViewClosed;
		Everyplay.SetTargetFPS(30);
		// WasClosed is always subscribed, but the other handlers and IsInitialized are set only
		// when recording is supported.
		if(Everyplay.IsRecordingSupported())
		{
            Pause.OnPause += OnPause;
            
            SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
            SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;

            IsInitialized = true;
		}
	}
	
	private void OnDestroy()
	{
		Everyplay.WasClosed -= OnViewClosed;
        Pause.OnPause -= OnPause;

        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;
    }

    public static void ShowReplay()
    {
        if (IsInitialized)
        {
            Everyplay.PlayLastRecording();
            // Detaching OnPause keeps the pause below from pausing recording while the replay
            // plays.
            Pause.OnPause -= OnPause;
            Pause.PauseGame(pause: true, silent: false, forceful: false);
        }
    }

    private void OnSequenceActivated(ESequenceType type)
    {
        if (type == ESequenceType.KickOff)
        {
            Everyplay.StartRecording();
        }
        else if(type == ESequenceType.HalfTime || type == ESequenceType.Outro)
        {
            Everyplay.StopRecording();
        }
    }

    private void OnSequenceDeactivated(ESequenceType type)
    {
        if (type == ESequenceType.GoalCelebration || 
            type == ESequenceType.GameEndGoalCelebration || 
            type == ESequenceType.HalfEndGoalCelebration)
        {
            Everyplay.StopRecording();
        }
    }

    private static void OnPause(bool pause, bool silent)
    {
        if (!Everyplay.IsRecordingSupported())
            return;

        if (pause == true)
        {
            Everyplay.PauseRecording();
        }
        else if (Everyplay.IsPaused())
        {
            Everyplay.ResumeRecording();
        }
        else if(GameSession.State != EGameState.GameOver)
        {
            Everyplay.StartRecording();
        }
    }

    private void OnViewClosed()
    {
        Pause.OnPause += OnPause;
        if(OnReplayHide != null)
            OnReplayHide();
    }
}
