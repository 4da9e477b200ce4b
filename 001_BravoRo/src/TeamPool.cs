using System.Collections.Generic;

/// <summary>
/// The teams of one group of a competition and, once generated, their standings.
/// </summary>
public class TeamPool
{
    private int m_competitionId;
    private List<TeamData> m_teams = new List<TeamData>();

    public TeamPool(int competitionId, int groupNum)
    {
        m_competitionId = competitionId;
        GroupNum = groupNum;
    }

    public int GroupNum { get; private set; }

    public List<TeamData> Teams
    {
        get { return m_teams; }
    }

    /// <summary>
    /// Null until GenerateStandings runs.
    /// </summary>
    public Standings Standings { get; private set; }

    public void AddTeam(TeamData team)
    {
        m_teams.Add(team);
    }

    /// <summary>
    /// Fresh standings with one empty entry per team now in the pool.
    /// </summary>
    public void GenerateStandings()
    {
        Standings = new Standings(m_teams);
    }
}
