/// <summary>
/// The period shown on the scoreboard; First is the default until half time.
/// </summary>
public enum EGamePeriod
{
    First,
    Second,
    FirstOvertime,
    SecondOvertime,
    Penalties,
    End
}
