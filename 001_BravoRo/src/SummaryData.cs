/*
 * Keeps one season's results for the player's team: match and goal counts, undefeated-run counters
 * and team skill. UpdateWithGamePlayed folds a finished match into the counters, reports it to
 * AchievementHandler and saves the row. Losses, win percentage and run total are computed on read
 * and are not stored.
 */
using SimpleSQL;
using UnityEngine;

public class SummaryData
{
    public SummaryData() { }

    /// <summary>
    /// Starts a season from the career's season number and team name; every other counter stays at
    /// zero and isArchived stays false.
    /// </summary>
    public SummaryData(CareerPlayerData playerData)
    {
        this.seasonNumber = playerData.seasonNumber;
        this.teamName = playerData.teamName;
        this.matchesPlayed = 0;
        this.matchesWon = 0;
        this.matchesDraw = 0;
        this.lostLastMatch = false;
        this.currentUndefeatedRunWins = 0;
        this.currentUndefeatedRunDraws = 0;
        this.undefeatedRunWins = 0;
        this.undefeatedRunDraws = 0;
    }

    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public bool isArchived { get; set; }
    public int countryId { get; set; }
    public int seasonNumber { get; set; }
    public string teamName { get; set; }
    public int matchesPlayed { get; set; }
    public int matchesWon { get; set; }
    public int matchesDraw { get; set; }
    public int goalsFor { get; set; }
    public int goalsAgainst { get; set; }
    public bool lostLastMatch { get; set; }
    public int currentUndefeatedRunWins { get; set; }
    public int currentUndefeatedRunDraws { get; set; }
    public int undefeatedRunWins { get; set; }
    public int undefeatedRunDraws { get; set; }
    public int totalSkill { get; set; }

    [Ignore]
    public int matchesLost
    {
        get {
            // Losses are whatever is neither a win nor a draw: 10 played, 6 won and 2 drawn gives
            // 2.
            return matchesPlayed - matchesWon - matchesDraw;
        }
    }

    [Ignore]
    public int matchesWinPercentage
    {
        get
        {
            // Rounded up, so 2 wins in 3 matches is 66.67 and is reported as 67. With no matches
            // it returns 0 instead of dividing by zero.
            return matchesPlayed > 0 ? Mathf.CeilToInt((float) matchesWon/ (float) matchesPlayed * 100) : 0;
        }
    }

    [Ignore]
    public int undefeatedRunTotal
    {
        // Adds the two best counts, which are tracked separately and need not come from the same
        // run.
        get { return undefeatedRunWins + undefeatedRunDraws; }
    }

    public void UpdateWithGamePlayed(GameStatistics playerStats, GameStatistics opponentStats)
    {
        // The result is decided on goals alone: more goals is a win, equal goals a draw, anything
        // else a loss.
        var victory = playerStats.Goals > opponentStats.Goals;
        var drawn = playerStats.Goals == opponentStats.Goals;

        matchesPlayed++;
        matchesWon += victory ? 1 : 0;
        matchesDraw += drawn ? 1 : 0;
        goalsFor += playerStats.Goals;
        goalsAgainst += opponentStats.Goals;
        lostLastMatch = !victory && !drawn;

        // Wins and draws in the current unbeaten run are counted, and each best value is raised on
        // its own; a loss resets both current counts. The sequence W, W, L, D leaves the current
        // run at 0 wins and 1 draw, with bests of 2 wins and 1 draw.
        if (!lostLastMatch) {
            currentUndefeatedRunWins += victory ? 1 : 0;
            currentUndefeatedRunDraws += drawn ? 1 : 0;

            if (currentUndefeatedRunWins > undefeatedRunWins) {
                undefeatedRunWins = currentUndefeatedRunWins;
            }

            if (currentUndefeatedRunDraws > undefeatedRunDraws) {
                undefeatedRunDraws = currentUndefeatedRunDraws;
            }
        }
        else {
            currentUndefeatedRunWins = 0;
            currentUndefeatedRunDraws = 0;
        }

        // Achievements see the updated counters before the row is saved.
        AchievementHandler.RegisterMatchEnd(victory, CareerManager.GetCurrentCompetition(), playerStats, opponentStats, this);
        DatabaseManager.Instance.UpdateObject(this);
    }

    public void UpdateTeamSkill(int skill)
    {
        totalSkill = skill;
        // A failed save is only logged as a warning, and totalSkill still holds the new value in
        // memory.
        try
        {
            DatabaseManager.Instance.UpdateObject(this);
        }
        catch
        {
            Debug.LogWarning("Not updated install...");
        }
    }
}
