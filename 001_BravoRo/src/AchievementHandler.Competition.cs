using UnityEngine;
using BravoRo.Competition.Cups;

/// <summary>
/// Competition wins of the player's team. No achievement service is signed in to, so the win is
/// only logged.
/// </summary>
public static partial class AchievementHandler
{
    public static void RegisterCompetitionWin(CupCompetition competition)
    {
        Debug.Log("Achievement: competition won: " + competition.Name);
    }
}
