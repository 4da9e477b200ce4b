using SimpleSQL;

/// <summary>
/// One team's line in the table of a competition group.
/// </summary>
public class StandingsEntry
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int competitionId { get; set; }
    public int groupId { get; set; }
    public int teamId { get; set; }
    public int played { get; set; }
    public int wins { get; set; }
    public int draws { get; set; }
    public int losses { get; set; }
    public int goalsFor { get; set; }
    public int goalsAgainst { get; set; }
    public int points { get; set; }

    [Ignore]
    public int TeamID
    {
        get { return teamId; }
    }

    [Ignore]
    public int GoalDifference
    {
        get { return goalsFor - goalsAgainst; }
    }

    /// <summary>
    /// The statement that writes this line's results back to its row.
    /// </summary>
    public string GetUpdateSQL()
    {
        return string.Format("UPDATE StandingsEntry SET played={0}, wins={1}, draws={2}, losses={3}, goalsFor={4}, goalsAgainst={5}, points={6} WHERE id={7}",
            played, wins, draws, losses, goalsFor, goalsAgainst, points, id);
    }
}
