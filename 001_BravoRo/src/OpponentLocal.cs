using SimpleSQL;

/// <summary>
/// A multiplayer opponent met on this device (multiplayer database).
/// </summary>
public class OpponentLocal
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public string identifier { get; set; }
    public int identifierType { get; set; }
    public string displayName { get; set; }
}
