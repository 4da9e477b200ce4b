/// <summary>
/// Formations a team can play. The names equal the formation asset names, and the integer values
/// are stored in the databases (TeamData.defaultFormation, TeamFormationData.formationType).
/// </summary>
public enum EFormationType
{
    T442,
    T433,
    T451,
    T352,
    T343,
    T4231,
    T424,
    T3412,
    T523,
    T532,
    T541,
    T2314,
    T1531,
    T442D
}
