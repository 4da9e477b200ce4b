using SimpleSQL;

/// <summary>
/// One multiplayer match against an opponent (multiplayer database).
/// </summary>
public class MatchupLocal
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int opponentId { get; set; }
    public bool isFinished { get; set; }
}
