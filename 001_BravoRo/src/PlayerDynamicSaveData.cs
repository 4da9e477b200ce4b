/*
 * Stores a player's per-career state under the player id and team: card type with its remaining
 * rounds and yellow count, injury rounds and length, and the round and duration of a stat
 * modifier.
 */
using SimpleSQL;

public class PlayerDynamicSaveData
{
    #region DB VARIABLES
    [PrimaryKey]
    public int id { get; set; }
    public int teamId { get; set; }

    public FoulCheck.ECardType cardType { get; set; }
    public int cardRounds { get; set; }
    public int cardYellowCount { get; set; }
    public bool cardYellowToRed { get; set; }

    public float injuredRounds { get; set; }
    public int injuryLength { get; set; }

    public int statModRoundNum { get; set; }
    public int statModDuration { get; set; }
    #endregion
}
