using System.Collections.Generic;

/// <summary>
/// League table of one team pool: one entry per team, updated with every registered result and
/// written to the dynamic database per competition and group.
/// </summary>
public class Standings
{
    private List<StandingsEntry> m_entries;

    public Standings(List<TeamData> teams)
    {
        m_entries = new List<StandingsEntry>(teams.Count);
        foreach (TeamData team in teams)
        {
            StandingsEntry entry = new StandingsEntry();
            entry.teamId = team.id;
            m_entries.Add(entry);
        }
    }

    public IEnumerable<StandingsEntry> StandingsEntries
    {
        get { return m_entries; }
    }

    /// <summary>
    /// A sorted copy; the stored order stays as the teams were added.
    /// </summary>
    public List<StandingsEntry> GetSortedStandings()
    {
        List<StandingsEntry> sorted = new List<StandingsEntry>(m_entries);
        sorted.Sort(new StandingsComparer());
        return sorted;
    }

    public StandingsEntry GetStandingsEntry(int teamId)
    {
        return m_entries.Find(e => e.teamId == teamId);
    }

    public void RegisterWin(int winningTeamId, GameStatistics winningTeamStats, int losingTeamId, GameStatistics losingTeamStats)
    {
        StandingsEntry winner = GetStandingsEntry(winningTeamId);
        StandingsEntry loser = GetStandingsEntry(losingTeamId);

        if (winner != null)
        {
            RegisterGame(winner, winningTeamStats.Goals, losingTeamStats.Goals);
            winner.wins++;
            winner.points += 3;
        }
        if (loser != null)
        {
            RegisterGame(loser, losingTeamStats.Goals, winningTeamStats.Goals);
            loser.losses++;
        }
    }

    public void RegisterDraw(int team1Id, GameStatistics team1Stats, int team2Id, GameStatistics team2Stats)
    {
        StandingsEntry entry1 = GetStandingsEntry(team1Id);
        StandingsEntry entry2 = GetStandingsEntry(team2Id);

        if (entry1 != null)
        {
            RegisterGame(entry1, team1Stats.Goals, team2Stats.Goals);
            entry1.draws++;
            entry1.points += 1;
        }
        if (entry2 != null)
        {
            RegisterGame(entry2, team2Stats.Goals, team1Stats.Goals);
            entry2.draws++;
            entry2.points += 1;
        }
    }

    private void RegisterGame(StandingsEntry entry, int goalsFor, int goalsAgainst)
    {
        entry.played++;
        entry.goalsFor += goalsFor;
        entry.goalsAgainst += goalsAgainst;
    }

    /// <summary>
    /// Replaces the rows of this competition group with the current entries (a new season or a
    /// newly populated cup).
    /// </summary>
    public void SaveNewStandings(int competitionId, int groupNum)
    {
        foreach (StandingsEntry entry in m_entries)
        {
            entry.competitionId = competitionId;
            entry.groupId = groupNum;
        }

        DatabaseManager.Instance.ClearStandingEntries(competitionId, groupNum);
        DatabaseManager.Instance.SaveAllStandingEntries(m_entries);
    }

    /// <summary>
    /// Takes the saved row of each team in the pool; teams without a row keep an empty entry.
    /// </summary>
    public void LoadStandings(int competitionId, int groupNum)
    {
        List<StandingsEntry> saved = DatabaseManager.Instance.GetStandingsEntries(competitionId, groupNum);
        for (int i = 0; i < m_entries.Count; i++)
        {
            StandingsEntry entry = saved.Find(e => e.teamId == m_entries[i].teamId);
            if (entry != null)
            {
                m_entries[i] = entry;
            }
        }
    }
}
