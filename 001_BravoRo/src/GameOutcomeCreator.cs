using UnityEngine;

/// <summary>
/// Statistics for a skipped player match with a chosen outcome: 1 the player's team wins, 2 a
/// draw, 3 the player's team loses.
/// </summary>
public static class GameOutcomeCreator
{
    private const int Win = 1;
    private const int Draw = 2;
    private const int Loss = 3;

    /// <summary>
    /// Hands the statistics out as home and away, so playerIsHome tells which side is the player's.
    /// </summary>
    public static void Get(bool playerIsHome, int playerOutcome, out GameStatistics homeTeamStats, out GameStatistics awayTeamStats)
    {
        int playerGoals;
        int aiGoals;
        switch (playerOutcome)
        {
            case Win:
                playerGoals = Random.Range(1, 4);
                aiGoals = Random.Range(0, playerGoals);
                break;
            case Loss:
                aiGoals = Random.Range(1, 4);
                playerGoals = Random.Range(0, aiGoals);
                break;
            default:
                playerGoals = aiGoals = Random.Range(0, 3);
                break;
        }

        GameStatistics playerStats = new GameStatistics(false);
        GameStatistics aiStats = new GameStatistics(false);
        GameSimulator.RegisterGoals(playerStats, playerGoals, false);
        GameSimulator.RegisterGoals(aiStats, aiGoals, false);

        homeTeamStats = playerIsHome ? playerStats : aiStats;
        awayTeamStats = playerIsHome ? aiStats : playerStats;
    }
}
