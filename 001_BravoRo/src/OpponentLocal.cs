using SimpleSQL;

/// <summary>
/// A multiplayer opponent met on this device (multiplayer database).
/// </summary>
public class OpponentLocal : OpponentBase
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
}
