// Stand-in for the Everyplay SDK (gameplay recording): recording is not supported here, so nothing is
// recorded and the replay view never opens.
using UnityEngine;

public partial class Everyplay : MonoBehaviour
{
    public delegate void WasClosedDelegate();

    public static event WasClosedDelegate WasClosed;

    public static void SetTargetFPS(int fps)
    {
    }

    public static bool IsRecordingSupported()
    {
        return false;
    }

    public static bool IsPaused()
    {
        return false;
    }

    public static void StartRecording()
    {
    }

    public static void StopRecording()
    {
    }

    public static void PauseRecording()
    {
    }

    public static void ResumeRecording()
    {
    }

    public static void PlayLastRecording()
    {
    }
}
