/// <summary>
/// A player's slot in the formation: entry i of FormationData.positions is pitch index i, the ten
/// outfield slots first and the goalkeeper's last (BuildFormation skips entry 10).
/// </summary>
public enum EPitchIndex
{
    Player1 = 0,
    Player2,
    Player3,
    Player4,
    Player5,
    Player6,
    Player7,
    Player8,
    Player9,
    Player10,
    GoalKeeper,
    Benched
}
