using SimpleSQL;

/// <summary>
/// One side's result of a multiplayer match (multiplayer database).
/// </summary>
public class MatchupTeamResult
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int matchupId { get; set; }
    public int teamId { get; set; }
    public bool isOpponent { get; set; }
    public int goals { get; set; }
}
