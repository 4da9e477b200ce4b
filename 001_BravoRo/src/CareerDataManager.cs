using System.Collections.Generic;
using BravoRo.Competition;

/// <summary>
/// Save queues of the running career: competitions hand over their team mappings, fixtures and
/// standings while a round is worked out, and CareerManager writes them to the dynamic database in
/// one go. Reads and immediate writes go straight to DatabaseManager.
/// </summary>
public static class CareerDataManager
{
    static List<TeamCompetitionMapping> s_teamCompMappingsToSave = new List<TeamCompetitionMapping>();
    static List<Fixtures> s_fixturesToSave = new List<Fixtures>();
    static List<Standings> s_standingsToSave = new List<Standings>();

    public static void AddTeamCompMappings(List<TeamCompetitionMapping> mappings)
    {
        s_teamCompMappingsToSave.AddRange(mappings);
    }

    /// <summary>
    /// Inserts the queued mappings; they get their ids from the database.
    /// </summary>
    public static void SaveTeamCompMappings()
    {
        if (s_teamCompMappingsToSave.Count > 0)
        {
            DatabaseManager.Instance.InsertObjects(s_teamCompMappingsToSave);
            s_teamCompMappingsToSave.Clear();
        }
    }

    public static void AddFixtureForSaving(Fixtures fixtures)
    {
        if (fixtures != null && !s_fixturesToSave.Contains(fixtures))
        {
            s_fixturesToSave.Add(fixtures);
        }
    }

    public static void AddFixtureForSaving(SortedList<int, Fixtures> fixtures)
    {
        foreach (Fixtures f in fixtures.Values)
        {
            AddFixtureForSaving(f);
        }
    }

    /// <summary>
    /// insert is true for fixtures that are not in the database yet (a new season), false to update
    /// the rows of played rounds.
    /// </summary>
    public static void SaveAllFixtures(bool insert)
    {
        if (s_fixturesToSave.Count > 0)
        {
            DatabaseManager.Instance.SaveFixtures(s_fixturesToSave, insert);
            s_fixturesToSave.Clear();
        }
    }

    public static void AddStandingsForSaving(Standings standings)
    {
        // Pools of a cup that is not populated yet have no standings.
        if (standings != null && !s_standingsToSave.Contains(standings))
        {
            s_standingsToSave.Add(standings);
        }
    }

    public static void SaveAllStandings()
    {
        if (s_standingsToSave.Count > 0)
        {
            List<StandingsEntry> entries = new List<StandingsEntry>();
            foreach (Standings standings in s_standingsToSave)
            {
                entries.AddRange(standings.StandingsEntries);
            }
            DatabaseManager.Instance.UpdateStandingsEntries(entries);
            s_standingsToSave.Clear();
        }
    }
}
