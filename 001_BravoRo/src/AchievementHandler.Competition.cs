using BravoRo.Competition.Cups;

/// <summary>
/// Career results of the player's team, reported like the other achievement progress.
/// </summary>
public static partial class AchievementHandler
{
    public static void RegisterCompetitionWin(CupCompetition competition)
    {
        Report("competition_win_" + competition.CompetitionData.id, 1);
    }

    public static void RegisterMatchEnd(bool victory, Competition competition, GameStatistics playerStats, GameStatistics opponentStats, SummaryData summaryData)
    {
        if (victory)
        {
            Report("career_matches_won", summaryData.matchesWon);
        }
        Report("career_undefeated_run", summaryData.undefeatedRunTotal);
    }
}
