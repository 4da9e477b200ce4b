using SimpleSQL;

/// <summary>
/// One career save slot in the lifetime database; the id names the slot files
/// gamesave_{id}.bytes and gamesave_{id}_b.bytes.
/// </summary>
public class GameSaveInfo
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public string teamName { get; set; }
    public string competitionName { get; set; }
    public int week { get; set; }
    public int startCompetitionId { get; set; }
    public bool lastLoaded { get; set; }
}
