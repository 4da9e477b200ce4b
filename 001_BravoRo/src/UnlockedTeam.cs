/*
 * Rows listing unlocked team ids, and unlock info keyed by team id with a competitionId.
 */
using SimpleSQL;

public class UnlockedTeams
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public int teamId { get; set; }
}

public class TeamUnlockInfo
{
    [PrimaryKey]
    public int teamId { get; set; }

    public int competitionId { get; set; }
}
