/*
 * Rows listing unlocked competition ids, and unlock info that pairs an unlocksCompetitionId key
 * with a competitionId.
 */
using SimpleSQL;

public class UnlockedCompetitions
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public int competitionId { get; set; }
}

public class CompetitionUnlockInfo
{
    [PrimaryKey]
    public int unlocksCompetitionId { get; set; }

    public int competitionId { get; set; }
}
