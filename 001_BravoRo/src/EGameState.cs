/// <summary>
/// Where the match stands; each period is first NotStarted (until its kick-off ends) and then
/// Started.
/// </summary>
public enum EGameState
{
    FirstPeriodNotStarted,
    FirstPeriodStarted,
    SecondPeriodNotStarted,
    SecondPeriodStarted,
    FirstOvertimePeriodNotStarted,
    FirstOvertimePeriodStarted,
    SecondOvertimePeriodNotStarted,
    SecondOvertimePeriodStarted,
    PenaltyShootout,
    GameOver
}
