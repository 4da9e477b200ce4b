using SimpleSQL;

/// <summary>
/// One match of a competition week. A score of -1 means the match has no result yet.
/// </summary>
public class MatchUp
{
    public enum EMatchUpType
    {
        AI,
        HomeTeamPC,
        AwayTeamPC
    }

    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int weekNum { get; set; }
    public int competitionId { get; set; }
    public int homeTeamId { get; set; }
    public int awayTeamId { get; set; }
    public int homeTeamScore { get; set; }
    public int awayTeamScore { get; set; }
    public int homeTeamPenaltyScore { get; set; }
    public int awayTeamPenaltyScore { get; set; }

    public MatchUp()
    {
    }

    public MatchUp(int weekNum, int competitionId, int homeTeamId, int awayTeamId, int homeTeamScore = -1, int awayTeamScore = -1, int homeTeamPenaltyScore = 0, int awayTeamPenaltyScore = 0)
    {
        this.weekNum = weekNum;
        this.competitionId = competitionId;
        this.homeTeamId = homeTeamId;
        this.awayTeamId = awayTeamId;
        this.homeTeamScore = homeTeamScore;
        this.awayTeamScore = awayTeamScore;
        this.homeTeamPenaltyScore = homeTeamPenaltyScore;
        this.awayTeamPenaltyScore = awayTeamPenaltyScore;
    }

    [Ignore]
    public TeamData HomeTeam
    {
        get { return CareerTeamDataManager.GetTeam(homeTeamId); }
    }

    [Ignore]
    public TeamData AwayTeam
    {
        get { return CareerTeamDataManager.GetTeam(awayTeamId); }
    }

    [Ignore]
    public EMatchUpType MatchUpType
    {
        get
        {
            if (homeTeamId == CareerManager.PlayerTeamId)
            {
                return EMatchUpType.HomeTeamPC;
            }
            return awayTeamId == CareerManager.PlayerTeamId ? EMatchUpType.AwayTeamPC : EMatchUpType.AI;
        }
    }

    [Ignore]
    public bool IsAIMatch
    {
        get { return MatchUpType == EMatchUpType.AI; }
    }

    /// <summary>
    /// A team against the dummy team (id 0) or no team (-1) is a bye.
    /// </summary>
    [Ignore]
    public bool IsBye
    {
        get { return homeTeamId <= 0 || awayTeamId <= 0; }
    }

    public void SetResult(bool isHome, int goals, int penaltyGoals)
    {
        if (isHome)
        {
            homeTeamScore = goals;
            homeTeamPenaltyScore = penaltyGoals;
        }
        else
        {
            awayTeamScore = goals;
            awayTeamPenaltyScore = penaltyGoals;
        }
    }

    /// <summary>
    /// The winner's id: a bye is won by the real team, a draw is decided by penalties, and -1
    /// means no result (or still level).
    /// </summary>
    public int GetWinningTeam()
    {
        if (IsBye)
        {
            return homeTeamId > 0 ? homeTeamId : awayTeamId;
        }
        if (homeTeamScore < 0 || awayTeamScore < 0)
        {
            return -1;
        }

        int home = homeTeamScore * 100 + homeTeamPenaltyScore;
        int away = awayTeamScore * 100 + awayTeamPenaltyScore;
        if (home == away)
        {
            return -1;
        }
        return home > away ? homeTeamId : awayTeamId;
    }

    public int GetLosingTeam()
    {
        int winner = GetWinningTeam();
        if (winner == -1)
        {
            return -1;
        }
        return winner == homeTeamId ? awayTeamId : homeTeamId;
    }

    /// <summary>
    /// "2 - 1", with the penalty score added when it decided the match; "-" without a result.
    /// </summary>
    public string GetScoreAsString(bool includePenalties)
    {
        if (homeTeamScore < 0 || awayTeamScore < 0)
        {
            return "-";
        }

        string score = string.Format("{0} - {1}", homeTeamScore, awayTeamScore);
        if (includePenalties && homeTeamScore == awayTeamScore && (homeTeamPenaltyScore > 0 || awayTeamPenaltyScore > 0))
        {
            score += string.Format(" ({0} - {1})", homeTeamPenaltyScore, awayTeamPenaltyScore);
        }
        return score;
    }
}
