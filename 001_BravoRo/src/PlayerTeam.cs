using System.Reflection;

/// <summary>
/// The player's own team in a career (dynamic table PlayerTeam), a copy of the chosen team.
/// </summary>
public partial class PlayerTeam : FullTeamData
{
    public PlayerTeam()
    {
    }

    public PlayerTeam(FullTeamData team)
    {
        foreach (PropertyInfo property in typeof(FullTeamData).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                property.SetValue(this, property.GetValue(team, null), null);
            }
        }
    }

    public override bool IsPlayerTeam
    {
        get { return true; }
    }
}
