/*
 * Wraps one FormationData and remembers which pitch indices it has handed out. Because of this,
 * repeated FindPitchIndex and FindFirstFreePitchIndex calls return distinct indices until Reset
 * clears them. UpdateTeamPositions places a team onto the formation's rows in successive passes,
 * from exact position match down to any free player, and benches whoever is left. The static
 * UpdateTeamPlayers chooses where a team's positions come from (saved career data, this handler,
 * or the players' start positions) and then always runs DoAutoBestSetup.
 */
using System.Collections.Generic;

public class FormationDataHandler
{
    private FormationData m_data;
    /// <summary>
    /// Shared by both Find methods; only Reset empties it.
    /// </summary>
    private List<int> m_takenIndices = new List<int>();

    public FormationDataHandler(FormationData data)
    {
        m_data = data;
    }

    public EFormationType FormationType
    {
        get { return m_data.FormationType; }
    }

    public void Reset()
    {
        m_takenIndices.Clear();
    }

    public bool FindPitchIndex(EFormationPosition position, out int pitchIndex)
    {
        // Iterate over all columns of all formation indices
        for (int i = 0; i < m_data.MaxColumns; ++i)
        {
            for (int j = 0; j < m_data.Indices.Count; j++)
            {
                FormationData.IndexData indexData = m_data.Indices[j];

                // Found a free index that matches our position and column
                if (indexData.Contains(position, i) && !m_takenIndices.Contains(indexData.pitchIndex))
                {
                    m_takenIndices.Add(indexData.pitchIndex);
                    pitchIndex = indexData.pitchIndex;
                    return true;
                }
            }
        }

        // When no free matching row exists, the taken list is left unchanged.
        pitchIndex = -1;
        return false;
    }

    public bool FindFirstFreePitchIndex(out int pitchIndex)
    {
        // Takes rows in list order and ignores positions entirely.
        for (int i = 0; i < m_data.Indices.Count; i++)
        {
            FormationData.IndexData indexData = m_data.Indices[i];

            // Found an index that is not taken yet
            if (!m_takenIndices.Contains(indexData.pitchIndex))
            {
                m_takenIndices.Add(indexData.pitchIndex);
                pitchIndex = indexData.pitchIndex;
                return true;
            }
        }

        pitchIndex = -1;
        return false;
    }

    public bool FindBestPosition(int pitchIndex, out EFormationPosition position)
    {
        // pitchIndex is used as a list position, which matches the row's pitchIndex because
        // ReadIndices numbers rows by their order.
        if(pitchIndex >= m_data.Indices.Count)
        {
            position = EFormationPosition.Benched;
            return false;
        }

        // Returns the row's first alternative and does not mark the index as taken.
        position = m_data.Indices[pitchIndex].positions[0];
        return true;
    }

    /// <summary>
    /// Update a team's player's starting position with an input formation.
    /// </summary>
    /// <param name="teamData"></param>
    public void UpdateTeamPositions(FullTeamData teamData)
    {
        // "Fill in the blanks" team data with formation data
        List<PlayerData> remainingPlayers = new List<PlayerData>(teamData.Players);
        List<FormationData.IndexData> remainingIndexData = new List<FormationData.IndexData>();
        List<FormationData.IndexData> updatedPositions = new List<FormationData.IndexData>();

        // Setup team according to formation first
        for(int i = 0; i < m_data.Indices.Count; ++i)
        {
            FormationData.IndexData index = m_data.Indices[i];
            // First pass: each row takes the first remaining player, in team list order, whose
            // FormationPosition is one of its alternatives, and that player keeps their own
            // FormationPosition. Rows with no such player are kept for later passes.
            PlayerData player = remainingPlayers.Find(p => index.positions.Contains(p.FormationPosition));
            if (player == null)
            {
                remainingIndexData.Add(index);
                continue;
            }

            player.DynamicInfo.CurrentPosition = player.FormationPosition;
            player.DynamicInfo.PitchIndex = (EPitchIndex)index.pitchIndex;
            remainingPlayers.Remove(player);
        }
        // Sort using floodfill 'best guess' placement
        // Start by checking exact position, then category
        remainingPlayers.Sort((PlayerData p1, PlayerData p2) => { return p2.GetSkillSum().CompareTo(p1.GetSkillSum()); });

        if (remainingPlayers.Find(p => p.FormationPosition != EFormationPosition.Benched) != null)
        {
            updatedPositions.Clear();
            foreach(FormationData.IndexData index in remainingIndexData)
            {
                // A player matches when the first alternative in the same category as their
                // FormationPosition is not Benched, and their CurrentPosition becomes that
                // alternative. IsPositionsInSameCategory rejects GK paired with any other
                // position, so keepers only match goalkeeper rows.
                PlayerData player = remainingPlayers.Find(p => index.positions.Find(ip => FormationPositionHelper.IsPositionsInSameCategory(ip, p.FormationPosition)) != EFormationPosition.Benched);
                if (player != null)
                {
                    player.DynamicInfo.CurrentPosition = index.positions.Find(ip => FormationPositionHelper.IsPositionsInSameCategory(ip, player.FormationPosition));
                    player.DynamicInfo.PitchIndex = (EPitchIndex)index.pitchIndex;
                    remainingPlayers.Remove(player);
                    updatedPositions.Add(index);
                }
            }
            // Filled rows are removed after the loop rather than inside it, because removing from
            // remainingIndexData while iterating it would throw.
            remainingIndexData.RemoveAll(i => updatedPositions.Contains(i));
        }
        

        // 2nd check against best positions
        updatedPositions.Clear();
        foreach (FormationData.IndexData index in remainingIndexData)
        {
            // Same as the previous pass but compared against BestPosition, and it runs even when
            // every remaining player's FormationPosition is Benched.
            PlayerData player = remainingPlayers.Find(p => index.positions.Find(ip => FormationPositionHelper.IsPositionsInSameCategory(ip, p.BestPosition)) != EFormationPosition.Benched);
            if (player != null)
            {
                player.DynamicInfo.CurrentPosition = index.positions.Find(ip => FormationPositionHelper.IsPositionsInSameCategory(ip, player.BestPosition));
                player.DynamicInfo.PitchIndex = (EPitchIndex)index.pitchIndex;
                remainingPlayers.Remove(player);
                updatedPositions.Add(index);
            }
        }
        remainingIndexData.RemoveAll(i => updatedPositions.Contains(i));

        // 3rd check against available slot
        foreach (FormationData.IndexData index in remainingIndexData)
        {
            // Each row still open takes the strongest remaining player and the row's first
            // alternative; indexing [0] requires a player to remain for every such row.
            PlayerData player = remainingPlayers[0];
            player.DynamicInfo.CurrentPosition = index.positions[0];
            player.DynamicInfo.PitchIndex = (EPitchIndex)index.pitchIndex;
            remainingPlayers.RemoveAt(0);
        }

        // Finally, bench the rest
        foreach (PlayerData player in remainingPlayers)
        {
            // Everyone not placed by the passes above ends up on the bench, so every player leaves
            // with a pitch index set.
            player.DynamicInfo.CurrentPosition = EFormationPosition.Benched;
            player.DynamicInfo.PitchIndex = EPitchIndex.Benched;
        }
    }

    /// <summary>
    /// Update a team's player's starting position with an input formation.
    /// </summary>
    /// <param name="team"></param>
    /// <param name="formationType"></param>
    public static void UpdateTeamPlayers(Team team, EFormationType formationType)
    {
        UpdateTeamPlayers(team.Info, team.IsPlayerControlled, formationType);
    }

    /// <summary>
    /// Update a team's player's starting position with an input formation.
    /// </summary>
    /// <param name="teamData"></param>
    /// <param name="isPlayerControlled"></param>
    /// <param name="formationType"></param>
    public static void UpdateTeamPlayers(FullTeamData teamData, bool isPlayerControlled, EFormationType formationType)
    {
        FormationDataHandler handler = null;
        TeamFormationData data = null;

        // Only player-controlled teams get a handler or saved data; all other teams take the
        // start-position path.
        if (isPlayerControlled)
        {
            if (GameMode.IsCareer())
            {
                // Saved formation data is looked up only in career mode, and it takes priority
                // below.
                data = TeamFormationData.Load(teamData.id, formationType);
            }

            // CreateHandler returns null for an unmapped type, which falls through to
            // SetupPositionsFromStart.
            handler = TeamManager.Instance.FormationMappings.CreateHandler(formationType);
        }

        // For player careers, load from player saves
        if (data != null)
        {
            data.UpdateTeamFromData(teamData);
        }
        else if (handler != null && teamData.defaultFormation != formationType)
        {
            // When the requested formation equals the team's default, start positions are used
            // instead of the handler.
            handler.UpdateTeamPositions(teamData);
        }
        else
        {
            SetupPositionsFromStart(teamData);
        }

        // Runs after every branch, on whatever positions were just assigned.
        teamData.DoAutoBestSetup();
    }

    private static void SetupPositionsFromStart(FullTeamData teamData)
    {
        // Example: players in the order GK, LB, Benched, CB give GK the goalkeeper index, LB
        // Player1, the bench player Benched, and CB the enum value after Player1.
        EPitchIndex startingIndex = EPitchIndex.Player1;
        foreach (PlayerData player in teamData.Players)
        {
            if (player.StartPosition == EFormationPosition.GK)
            {
                player.DynamicInfo.CurrentPosition = player.StartPosition;
                player.DynamicInfo.PitchIndex = EPitchIndex.GoalKeeper;
            }
            else if (player.StartPosition == EFormationPosition.Benched)
            {
                player.DynamicInfo.CurrentPosition = EFormationPosition.Benched;
                player.DynamicInfo.PitchIndex = EPitchIndex.Benched;
            }
            else
            {
                player.DynamicInfo.CurrentPosition = player.StartPosition;
                player.DynamicInfo.PitchIndex = startingIndex++;
            }
        }
    }
}
