/*
 * Stores a team's lineup for one formation type as two strings: formationLayout holds
 * comma-separated "playerId pitchIndex position" triples, and benchLayout holds comma-separated
 * player ids. Load returns a cached instance, or reads the row and parses both strings into
 * private lists. Save writes the lists back into the strings, refreshes a static cache shared by
 * all instances, and updates or inserts the row. A lineup is rebuilt with StartMapping, AddMapping
 * and AddBenchedMapping followed by EndMapping, and UpdateTeamFromData applies the lists to the
 * players' dynamic info.
 */
using SimpleSQL;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeamFormationData
{
    public TeamFormationData()
    {
    }

    public TeamFormationData(int teamId, EFormationType formationType)
    {
        this.teamId = teamId;
        this.formationType = formationType;
    }

    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public int teamId { get; set; }
    public EFormationType formationType { get; set; }

    public string formationLayout { get; set; }
    public string benchLayout { get; set; }

    /// <summary>
    /// Process-wide cache with at most one entry per team and formation type, as Save maintains it;
    /// Load reuses entries and ClearCache empties it.
    /// </summary>
    [Ignore]
    private static List<TeamFormationData> loadedFormations = new List<TeamFormationData>();

    public static TeamFormationData Load(int teamId, EFormationType formationType)
    {
        // A cache hit returns the same instance, so changes made to it are visible to later
        // callers even before saving.
        TeamFormationData formation = loadedFormations.Find(f => f.teamId == teamId && f.formationType == formationType);
        if (formation != null) {
            return formation;
        }

        formation = DatabaseManager.Instance.GetTeamFormationData(teamId, formationType);

        // A missing row is returned as null and is not cached.
        if (formation == null) {
            return null;
        }

        try {
            // For example, the layout "12 3 5,14 4 7" gives player 12 at pitch index 3 with
            // position value 5 and player 14 at index 4 with value 7, and the bench "21,22" gives
            // benched ids 21 then 22.
            formation.playerMappings.Clear();
            //Parse the mapping
            string[] playerPairs = formation.formationLayout.Split(',');
            foreach (string pair in playerPairs) {
                string[] data = pair.Split(' ');
                formation.playerMappings.Add(new FormationPositionMapping { playerId = Convert.ToInt32(data[0]), pitchIndex = (EPitchIndex)Convert.ToInt32(data[1]), position = (EFormationPosition)Convert.ToInt32(data[2]) });
            }

            formation.benchedPlayerMappings.Clear();
            //Parse the mapping
            playerPairs = formation.benchLayout.Split(',');
            foreach (string pair in playerPairs) {
                // Empty pieces are skipped, so an empty benchLayout gives no benched players.
                if (pair.Length > 0)
                    formation.benchedPlayerMappings.Add(Convert.ToInt32(pair));
            }

            // The formation is cached only after both strings parse. After a parse error it is
            // still returned but not cached, and its lists may hold only the entries read before
            // the error.
            loadedFormations.Add(formation);
        }
        catch (Exception e) {
            Debug.LogError("Failed to load formation data! Error: " + e);
        }

        return formation;
    }

    public void Save()
    {
        // The old entry is removed first so the cache never holds two instances for one team and
        // formation type.
        TeamFormationData loaded = loadedFormations.Find(f => f.teamId == teamId && f.formationType == formationType);
        if (loaded != null) {
            loadedFormations.Remove(loaded);
        }

        // With no player mappings nothing is saved and the cache is left without an entry for this
        // team and type, so the next Load reads the database again.
        if (playerMappings.Count == 0) {
            return;
        }

        loadedFormations.Add(this);

        formationLayout = string.Empty;
        foreach (FormationPositionMapping mapping in playerMappings) {
            formationLayout += string.Format("{0} {1} {2},", mapping.playerId, (int)mapping.pitchIndex, (int)mapping.position);
        }
        // Removes the trailing comma left by the loop.
        formationLayout = formationLayout.Remove(formationLayout.Length - 1);

        // Bench ids are joined in list order, which UpdateTeamFromData later reads as bench order.
        benchLayout = string.Join(",", benchedPlayerMappings.ChangeType<int, string>().ToArray());

        // A row is updated when a cached copy existed or this instance came from the database; otherwise it is inserted.
        if (loaded != null || id != 0) {
            DatabaseManager.Instance.UpdateObject(this);
        }
        else {
            DatabaseManager.Instance.InsertObject(this);
        }
    }

    public static void ClearCache()
    {
        loadedFormations.Clear();
    }

    /// <summary>
    /// Pitch assignments that were parsed or added; they are private and Ignore-marked, so they
    /// reach the database only through formationLayout.
    /// </summary>
    [Ignore]
    List<FormationPositionMapping> playerMappings = new List<FormationPositionMapping>();

    /// <summary>
    /// Benched player ids in bench order.
    /// </summary>
    [Ignore]
    List<int> benchedPlayerMappings = new List<int>();

    /// <summary>
    /// Clears both lists so the new lineup replaces the old one rather than extending it.
    /// </summary>
    public void StartMapping()
    {
        playerMappings.Clear();
        benchedPlayerMappings.Clear();
    }

    public void AddMapping(int playerId, EPitchIndex index, EFormationPosition position)
    {
        playerMappings.Add(new FormationPositionMapping{playerId = playerId, pitchIndex = index, position = position});
    }

    public void AddBenchedMapping(int playerId)
    {
        benchedPlayerMappings.Add(playerId);
    }

    public void EndMapping()
    {
        // Saving happens only here, so mappings added without calling EndMapping are not stored.
        this.Save();
    }

    public void UpdateTeamFromData(FullTeamData teamData)
    {
        List<PlayerData> usedPlayers = new List<PlayerData>();

        // Every player is first reset to benched. This must come before the mapping loop, because
        // substitutes are chosen among players still marked benched.
        foreach (PlayerData player in teamData.Players)
        {
            player.DynamicInfo.CurrentPosition = EFormationPosition.Benched;
            player.DynamicInfo.PitchIndex = EPitchIndex.Benched;
            // int.MaxValue marks a player who has no place in the saved bench order.
            player.DynamicInfo.BenchedIndex = int.MaxValue;
        }

        for (int i = 0; i < playerMappings.Count; i ++)
        {
            FormationPositionMapping mapping = playerMappings[i];
            PlayerData data = teamData.Players.Find(p => p.id == mapping.playerId);

            if (data == null)
            {
                Debug.LogWarning("Failed to find player of id!");

                // A mapped player who left the team is replaced by the first benched player not
                // already used as a substitute and not mapped to a position itself.
                data = teamData.Players.Find(p => !usedPlayers.Contains(p) && p.DynamicInfo.PitchIndex == EPitchIndex.Benched && !playerMappings.Exists(m => m.playerId == p.id));
                if (data != null)
                {
                    usedPlayers.Add(data);
                }
                else
                {
                    // With no substitute available, the position is left empty.
                    continue;
                }
            }

            if (data != null)
            {
                // Setting the pitch index also takes a substitute out of the benched pool searched
                // for later missing players.
                data.DynamicInfo.PitchIndex = mapping.pitchIndex;
                data.DynamicInfo.CurrentPosition = mapping.position;
            }
            else
            {
                Debug.LogError("Failed to assign pitch index for player with ID: "+mapping.playerId);
            }
        }

        for (int i = 0; i < benchedPlayerMappings.Count; i++)
        {
            PlayerData data = teamData.Players.Find(p => p.id == benchedPlayerMappings[i]);
            if (data != null)
            {
                // A player's bench index is their position in benchLayout order; ids that are not
                // on the team are logged and skipped.
                data.DynamicInfo.BenchedIndex = i;
            }
            else
            {
                Debug.LogWarning("Failed to find player of id!");
            }
        }
    }

    private class FormationPositionMapping
    {
        public int playerId;
        public EPitchIndex pitchIndex;
        public EFormationPosition position;
    }
}
