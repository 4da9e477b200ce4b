/// <summary>
/// Positions on the pitch, from the goal forwards. Benched is the default value (FormationDataHandler
/// relies on it); the names are stored in PlayerData.formationData/startPosition and name the
/// formation role assets, and the integer values are stored in TeamFormationData.formationLayout.
/// </summary>
public enum EFormationPosition
{
    Unknown = -1,
    Benched = 0,
    GK,
    SW,
    LB,
    LCB,
    CB,
    RCB,
    RB,
    LWB,
    LDM,
    DM,
    RDM,
    RWB,
    LM,
    LCM,
    CM,
    RCM,
    RM,
    LAM,
    AM,
    RAM,
    LW,
    LSS,
    SS,
    RSS,
    RW,
    LF,
    LCF,
    CF,
    RCF,
    RF
}
