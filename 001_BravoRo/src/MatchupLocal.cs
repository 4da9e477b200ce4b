using SimpleSQL;

/// <summary>
/// One multiplayer match against an opponent (multiplayer database); startTime in ticks.
/// </summary>
public class MatchupLocal
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int opponentId { get; set; }
    public long startTime { get; set; }
    public bool endedPrematurely { get; set; }
    public bool localDisconnect { get; set; }
}
