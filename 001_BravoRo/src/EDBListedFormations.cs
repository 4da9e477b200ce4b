/// <summary>
/// The best positions (PlayerData.formationData) the player database lists; transfer searches run
/// once per value.
/// </summary>
public enum EDBListedFormations
{
    GK,
    LB,
    CB,
    RB,
    DM,
    LM,
    CM,
    RM,
    AM,
    LW,
    RW,
    CF
}
