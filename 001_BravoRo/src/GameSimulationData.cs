using SimpleSQL;

/// <summary>
/// Tuning for simulated matches, one row of the SimulationData table.
/// </summary>
public class GameSimulationData
{
    [PrimaryKey]
    public int id { get; set; }
}
