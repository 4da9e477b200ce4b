/// <summary>
/// A made-up name for a filler team's player, put together from names in the player database.
/// </summary>
public class FillerPlayerName
{
    public string firstName { get; set; }
    public string lastName { get; set; }
}
