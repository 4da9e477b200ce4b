/*
 * Holds a formation as a nested map from position key to pitch index to Cell, and builds it in
 * three ways: from a formation name, from a team's start positions, or from the positions chosen
 * on the pitch selection screen. Each builder first resolves the type from a name. It then calls
 * UpdatePositionData once per player, passing the cell map parsed from that position's role asset.
 * GetFormationNameFromTeam derives the name by counting defenders, midfielders and attackers. Its
 * strings must therefore match the names FormationData.GetTypeFromName knows, or the type falls
 * back to T442 with a logged error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class Formation
{
	/// <summary>
	/// The outer key is a key from each parsed role map and the inner key is the pitch index the
	/// cell belongs to; UpdatePositionData creates inner dictionaries on demand.
	/// </summary>
	private Dictionary<int, Dictionary<int, Cell>> m_cellMapping = new Dictionary<int, Dictionary<int, Cell>>();

	public Formation(string name) : this(name, new Dictionary<int, Dictionary<int, Cell>>())
	{
        
	}

    public Formation(EFormationType type)
    {
        this.Type = type;
        m_cellMapping = new Dictionary<int, Dictionary<int, Cell>>();
    }

	public Formation(string name, Dictionary<int, Dictionary<int, Cell>> cellMapping)
	{
		// Stores the caller's dictionary itself, so later UpdatePositionData calls also change the
		// caller's instance.
		m_cellMapping = cellMapping;
		Type = FormationData.GetTypeFromName(name);
	}

	public Dictionary<int, Dictionary<int, Cell>> CellMapping
	{
		get
		{
			// Returns the live dictionary, so edits made through it change this formation.
			return m_cellMapping;
		}
	}

	public EFormationType Type { get; private set; }

    /// <summary>
    /// Update the position data for a specific pitch index.
    /// </summary>
    /// <param name="pitchIndex"></param>
    /// <param name="positionCellMapping"></param>
    public void UpdatePositionData(int pitchIndex, Dictionary<int, Cell> positionCellMapping)
	{
		foreach (int position in positionCellMapping.Keys)
		{
			// Merges rather than replaces: other pitch indices under the same key stay, and a
			// repeat of the same key and pitch index overwrites the earlier cell.
			if (!m_cellMapping.ContainsKey(position))
				m_cellMapping[position] = new Dictionary<int, Cell>();

			m_cellMapping[position][pitchIndex] = positionCellMapping[position];
		}
	}

    /// <summary>
    /// Generate a Formation object from a team.
    /// Note that this uses the player's 'StartPosition' (i.e. the one displayed on the team sheet).
    /// </summary>
    /// <param name="team"></param>
    /// <returns></returns>
	public static Formation GenerateFormationFromTeam(Team team)
	{
        List<PlayerData> startingPlayers = GetStartingPlayersOfTeam(team);
		return GenerateFormationFromTeam(startingPlayers);
	}

    /// <summary>
    /// Generate a Formation object from a list of players.
    /// Note that this uses the player's 'StartPosition' (i.e. the one displayed on the team sheet).
    /// </summary>
    /// <param name="startingPlayers"></param>
    /// <returns></returns>
    public static Formation GenerateFormationFromTeam(List<PlayerData> startingPlayers)
    {
        string formationName = GetFormationNameFromTeam(startingPlayers);
        Formation formation = new Formation(formationName);
        // Benched players get the lowest keys, in list order, that no other player in the list
        // holds as a real pitch index.
        int benchedCount = 0;
        foreach (PlayerData player in startingPlayers)
        {
            TextAsset formationRoleData = FormationData.GetFormationRoleData(player.StartPosition);

            // Example with pitch indices Benched, 0, Benched, 1 in list order: the first benched
            // player skips 0 and 1 and takes 2, then the second tries 3, finds it free and takes
            // it.
            if (player.DynamicInfo.PitchIndex == EPitchIndex.Benched)
                while (startingPlayers.Exists(p => p.DynamicInfo.PitchIndex != EPitchIndex.Benched &&
                                                   (int)p.DynamicInfo.PitchIndex == benchedCount))
                    benchedCount++;

            formation.UpdatePositionData(player.DynamicInfo.PitchIndex == EPitchIndex.Benched ? benchedCount++ : (int)player.DynamicInfo.PitchIndex,
                                         TACParser.LoadFormationRoleAsset(formationRoleData));
        }

        return formation;
    }

    /// <summary>
    /// Gets the formation the player has set on the pitch selection screen.
    /// </summary>
    /// <param name="team"></param>
    /// <returns></returns>
	public static Formation FinalizeFormation(Team team)
	{
        // Unlike GenerateFormationFromTeam, this uses the stored selectedFormation name, each
        // player's CurrentPosition and their real pitch index; players with the Benched or
        // GoalKeeper pitch index are left out, so no bench keys are assigned.
        Formation formation = new Formation(team.Info.selectedFormation);

        List<PlayerData> startingPlayers = team.Info.Players.FindAll(p => p.DynamicInfo.PitchIndex != EPitchIndex.Benched &&
                                                                          p.DynamicInfo.PitchIndex != EPitchIndex.GoalKeeper);
        foreach(PlayerData player in startingPlayers)
        {
            formation.UpdatePositionData((int)player.DynamicInfo.PitchIndex, 
                                         TACParser.LoadFormationRoleAsset(FormationData.GetFormationRoleData(player.DynamicInfo.CurrentPosition)));
        }

		return formation;
	}

    private static List<PlayerData> GetStartingPlayersOfTeam(Team team)
    {
        List<PlayerData> startingPlayers = new List<PlayerData>();
        foreach (PlayerData player in team.Info.Players)
        {
            // Filters on StartPosition rather than the current pitch index, so the result follows
            // the team sheet.
            if (player.StartPosition != EFormationPosition.GK && player.StartPosition != EFormationPosition.Benched)
                startingPlayers.Add(player);
        }

        return startingPlayers;
    }

    public static string GetFormationNameFromTeam(Team team)
    {
        return GetFormationNameFromTeam(GetStartingPlayersOfTeam(team));
    }

    public static string GetFormationNameFromTeam(List<PlayerData> startingPlayers)
    {
        int defendingCount = 0;
        int midfieldersCount = 0;
        int attackingCount = 0;
        foreach (PlayerData player in startingPlayers)
        {
            // Attacking is tested before midfield, and anything that is neither, including GK or
            // Benched if such players are passed in, is counted as defending.
            if (FormationPositionHelper.IsPositionAttacking(player.StartPosition))
            {
                attackingCount++;
            }
            else if (FormationPositionHelper.IsPositionMidfield(player.StartPosition))
            {
                midfieldersCount++;
            }
            else
            {
                defendingCount++;
            }
        }

        // Example: four defenders plus LDM, RDM, AM, LM and RM count as 4-5, but exactly three of
        // them are LDM, AM or RDM, so the name becomes 4-2-3-1 whatever the attacking count.
        if (defendingCount == 4 && midfieldersCount == 5 &&
            startingPlayers.FindAll(p => p.StartPosition == EFormationPosition.LDM ||
                                                p.StartPosition == EFormationPosition.AM ||
                                                p.StartPosition == EFormationPosition.RDM).Count == 3)
        {
            return "4-2-3-1";
        }

        // Example: four defenders, LM, DM, AM, RM and two attackers give 4-4-2 with the (D)
        // suffix, because exactly two midfielders are AM or DM; any other mix gives the plain
        // counts.
        return string.Format("{0}-{1}-{2}{3}", defendingCount, midfieldersCount, attackingCount, 
                                               (defendingCount == 4 &&
                                               midfieldersCount == 4 &&
                                               startingPlayers.FindAll(p => p.StartPosition == EFormationPosition.AM || 
                                                                            p.StartPosition == EFormationPosition.DM).Count == 2) ? "(D)" : string.Empty);
    }
}
