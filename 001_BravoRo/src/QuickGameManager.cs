using UnityEngine;

/// <summary>
/// Runs a quick match: added by GameMode.StartGame, it starts the session with the match length
/// chosen in the quick match menu and drives the clock every frame. A quick match has no extra
/// time.
/// </summary>
public class QuickGameManager : MonoBehaviour
{
    /// <summary>
    /// Real minutes a full 90-minute match lasts.
    /// </summary>
    public static int gameTimeRealMinutes = 6;

    private void Start()
    {
        GameSession.OnOvertimeCheck += OnOverTimeCheck;
        GameSession.OnPreGameEnd += OnPreGameEnd;
        GameSession.RegisterEvents();
        GameSession.StartGame(true, 90.0f / gameTimeRealMinutes);
    }

    private void OnDestroy()
    {
        GameSession.OnOvertimeCheck -= OnOverTimeCheck;
        GameSession.OnPreGameEnd -= OnPreGameEnd;
    }

    private void Update()
    {
        if (!GameSession.Exists())
        {
            return;
        }

        GameSession.Run();
    }

    private bool OnOverTimeCheck()
    {
        return false;
    }

    /// <summary>
    /// Back to the main menu without a message.
    /// </summary>
    private string OnPreGameEnd()
    {
        return string.Empty;
    }
}
