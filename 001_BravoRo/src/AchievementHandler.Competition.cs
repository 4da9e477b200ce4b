using UnityEngine;
using BravoRo.Competition.Cups;

/// <summary>
/// Career results of the player's team. No achievement service is signed in to, so they are only
/// logged.
/// </summary>
public static partial class AchievementHandler
{
    public static void RegisterCompetitionWin(CupCompetition competition)
    {
        Debug.Log("Achievement: competition won: " + competition.Name);
    }

    public static void RegisterMatchEnd(bool victory, Competition competition, GameStatistics playerStats, GameStatistics opponentStats, SummaryData summaryData)
    {
        Debug.Log(string.Format("Achievement: career match {0} {1}-{2}, {3} won in a row", victory ? "won" : "not won", playerStats.Goals, opponentStats.Goals, summaryData.currentUndefeatedRunWins));
    }
}
