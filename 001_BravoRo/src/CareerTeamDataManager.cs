/*
 * Serves team lookups by two routes, picked by whether Prepare has set the static Instance. With
 * no instance, calls go straight to DatabaseManager. With an instance, lookups run against an
 * in-memory list of all teams, loaded on first use. In career mode the player's own team object
 * from CareerManager.PlayerData replaces the stored copy, both in single lookups and in lists
 * through ReplaceTeamWithPlayerTeam. Full team data is cached separately, one entry per requested
 * id. FreeMemory drops both caches and clears Instance, so later lookups go back to the database
 * route.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CareerTeamDataManager : MemoryCacher
{
    /// <summary>
    /// Prepare sets this and FreeMemory clears it; whether it is null decides, in every static
    /// lookup, between querying the database and reading the cache.
    /// </summary>
    static CareerTeamDataManager Instance = null;

    // Cached team data 
    List<TeamData> cachedTeams;
    /// <summary>
    /// Grows one entry per successful GetStaticFullTeamData lookup and is only emptied by
    /// FreeMemory.
    /// </summary>
    List<FullTeamData> cachedFullTeams;

    public CareerTeamDataManager()
    {

    }

    public override void Prepare()
    {
        Instance = this;
    }

    /// <summary>
    /// Loads the full team list only when nothing is cached yet or force is set. Swapping in the
    /// player team right after loading means every later Find on the cache returns the career
    /// object for the player's id.
    /// </summary>
    void CacheTeams(bool force = false)
    {
        if (cachedTeams == null || force)
        {
            cachedTeams = DatabaseManager.Instance.GetAllTeams();
            ReplaceTeamWithPlayerTeam(ref cachedTeams);
        }
    }

    // Memory cache free memory
    public override void FreeMemory()
    {
        if (cachedTeams != null)
        {
            cachedTeams.Clear();
            cachedTeams = null;
        }
        if (cachedFullTeams != null)
        {
            cachedFullTeams.Clear();
            cachedFullTeams = null;
        }
        Instance = null;
    }


    /// <summary>
    /// The checks run in a fixed order: the player's career team first, then the database when
    /// there is no instance, and only then the filler rejection. A filler mapping is therefore
    /// accepted on the database route and rejected only on the cached route.
    /// </summary>
    public static TeamData GetTeam(TeamCompetitionMapping mapping)
    {
        if (CareerManager.InCareer && CareerManager.PlayerData.TeamId == mapping.teamId)
            return CareerManager.PlayerData.Team;

        // If in frontend, get team from database
        if (Instance == null)
        {
            return DatabaseManager.Instance.GetTeam(mapping);
        }

        // Filler teams are not supported from a mapping
        if (mapping.isFillerTeam)
            throw new Exception("FILLER TEAM FROM MAPPING IS NOT SUPPORTED");



        TeamData team = GetTeam(mapping.teamId);
        if (team == null)
        {
            Debug.LogError("Failed to find team from mapping: " + mapping.ToString());
        }
        else
        {
            // The object came from the shared cache, so clearing the flag changes it for every
            // other holder of that team.
            team.isFillerTeam = false;
        }

        return team;
    }


    /// <summary>
    /// Fetch a team from the database.
    /// </summary>
    /// <param name="teamId">The database ID of the team.</param>
    /// <returns>Return a <see cref="TeamData"/> class that represents the team.</returns>
    public static TeamData GetTeam(int teamId)
    {
        // Id 0 gets a new placeholder team named "Footy" with league rank 0 on each call, without
        // touching the database or the cache; Competition.SaveTeamMappings skips id 0 when saving.
        if (teamId == 0)
        {
            return new TeamData
            {
                id = 0,
                name = "Footy",
                leagueRank = 0
            };
        }

        if (CareerManager.InCareer && CareerManager.PlayerData.TeamId == teamId)
            return CareerManager.PlayerData.Team;

        // If in frontend, get team from database
        if (Instance == null)
        {
            return DatabaseManager.Instance.GetTeam(teamId);
        }

        // Here we are in career, fetch it from cache
        Instance.CacheTeams();
        // Returns the cached reference itself, so callers that modify it change the cached entry.
        TeamData team = Instance.cachedTeams.Find(t => t.id == teamId);

        if (team == null)
        {
            Debug.LogError("Failed to find team from id: " + teamId);
        }

        return team;
    }


    /// <summary>
    /// Get all teams with the given IDs.
    /// </summary>
    /// <param name="teamIds">The database IDs of the teams to fetch</param>
    /// <returns>A list of the teams with the given IDs.</returns>
    public static List<TeamData> GetTeams(List<int> teamIds)
    {
        List<TeamData> teams = null;
        if (Instance == null)
        {
            // Then we are in the UI, query database
            teams = DatabaseManager.Instance.GetTeams(teamIds);
        }
        else
        {
            // In simulation
            Instance.CacheTeams();
            // A count mismatch can come from missing ids or repeated ones: ids [3, 3] match one
            // team, so the count is 1 against 2. The error is logged and the shorter list is still
            // returned.
            teams = Instance.cachedTeams.FindAll(t => teamIds.Contains(t.id));

            if (teams.Count != teamIds.Count)
            {
                Debug.LogError("Failed to get all teams!");
            }
        }

        ReplaceTeamWithPlayerTeam(ref teams);
        return teams;
    }

    public static FullTeamData GetFullTeamData(int teamId)
    {
        if (CareerManager.InCareer && CareerManager.PlayerData.TeamId == teamId)
            return CareerManager.PlayerData.Team;

        // If in frontend, get team from database
        if (Instance == null)
        {
            return DatabaseManager.Instance.GetFullTeamData(teamId);
        }

        return GetStaticFullTeamData(teamId);
    }

    /// <summary>
    /// Reached only from GetFullTeamData after Instance has been checked. The cache is searched
    /// first and a miss goes to the database, which appends the result. A null result is not
    /// cached, so each retry for that id queries the database again.
    /// </summary>
    static FullTeamData GetStaticFullTeamData(int teamId)
    {
        if (Instance.cachedFullTeams != null)
        {
            FullTeamData cachedTeam = Instance.cachedFullTeams.Find(t => t.id == teamId);
            if (cachedTeam != null)
            {
                return cachedTeam;
            }
        }
        FullTeamData team = DatabaseManager.Instance.GetStaticFullTeamData(teamId);
        if (team != null)
        {
            if (Instance.cachedFullTeams == null)
            {
                Instance.cachedFullTeams = new List<FullTeamData>();
            }
            Instance.cachedFullTeams.Add(team);

        }
        else
        {
            Debug.LogError("Failed to get static full data from ID: " + teamId);
        }

        return team;
    }

    /// <summary>
    /// A negative countryId or leagueRank drops that filter, a negative ignoreTeamId excludes no
    /// team, and numTeams of -1 keeps all matches. With numTeams 3 and 5 matches, the last 2 are
    /// removed.
    /// </summary>
    public static List<TeamData> GetTeamsByLeagueRank(int countryId, int leagueRank, int ignoreTeamId = -1, int numTeams = -1, bool randomOrder = false)
    {
        List<TeamData> teams = null;
        if (Instance == null)
        {
            teams = DatabaseManager.Instance.GetTeamsByLeagueRank(countryId, leagueRank, ignoreTeamId, numTeams, randomOrder);
        }
        else
        {
            Instance.CacheTeams();
            if (countryId < 0 && leagueRank < 0)
            {
                teams = Instance.cachedTeams.FindAll(t => ignoreTeamId < 0 || t.id != ignoreTeamId);
            }
            else if (countryId < 0)
            {
                teams = Instance.cachedTeams.FindAll(t => t.leagueRank == leagueRank && (ignoreTeamId < 0 || t.id != ignoreTeamId));
            }
            else if (leagueRank < 0)
            {
                teams = Instance.cachedTeams.FindAll(t => t.countryId == countryId && (ignoreTeamId < 0 || t.id != ignoreTeamId));
            }
            else
            {
                teams = Instance.cachedTeams.FindAll(t => t.leagueRank == leagueRank && t.countryId == countryId && (ignoreTeamId < 0 || t.id != ignoreTeamId));
            }


            // Shuffling before truncation makes the kept subset random, not just the first teams
            // in cache order.
            if (randomOrder)
            {
                teams.Shuffle();
            }
            if (numTeams > -1 && teams.Count > numTeams)
            {
                teams.RemoveRange(numTeams, teams.Count - numTeams);
            }
        }

        // Runs after truncation on both routes, so the player team is moved to the end of the list
        // and the list order changes.
        ReplaceTeamWithPlayerTeam(ref teams);
        return teams;
    }


    public static int CountTeamsByLeagueRank(int countryId, int leagueRank, int ignoreTeamId = -1)
    {
        // Counts after the same filters, ignoreTeamId included, so a caller can leave one team out
        // of the count.
        return GetTeamsByLeagueRank(countryId, leagueRank, ignoreTeamId).Count;
    }

    /// <summary>
    /// Does nothing outside career. Only the first entry with the player's id is considered; if it
    /// is already the career object, the list is left as is. Otherwise the entry is removed and the
    /// career object is appended, so the player team ends up last.
    /// </summary>
    static void ReplaceTeamWithPlayerTeam(ref List<TeamData> teams)
    {
        if (!CareerManager.InCareer)
            return;

        TeamData playerTeam = teams.Find(t => t.id == CareerManager.PlayerData.TeamId);

        if (playerTeam == null || playerTeam == CareerManager.PlayerData.Team)
            return;

        teams.Remove(playerTeam);
        teams.Add(CareerManager.PlayerData.Team);
    }

}
