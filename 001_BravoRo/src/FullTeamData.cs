using System.Collections.Generic;
using UnityEngine;
using SimpleSQL;

/// <summary>
/// A team with its kits, AI tuning and squad (the full TeamData row).
/// </summary>
public class FullTeamData : TeamData
{
    #region DB VARIABLES
    public string homeKit { get; set; }
    public string awayKit { get; set; }
    public string goalkeeperHomeKit { get; set; }
    public string goalkeeperAwayKit { get; set; }
    public string homeKitShirt { get; set; }
    public string homeKitShirtAddition { get; set; }
    public string homeKitShorts { get; set; }
    public string awayKitShirt { get; set; }
    public string awayKitShirtAddition { get; set; }
    public string awayKitShorts { get; set; }
    public string goalkeeperHomeKitShirt { get; set; }
    public string goalkeeperHomeKitShirtAddition { get; set; }
    public string goalkeeperHomeKitShorts { get; set; }
    public string goalkeeperAwayKitShirt { get; set; }
    public string goalkeeperAwayKitShirtAddition { get; set; }
    public string goalkeeperAwayKitShorts { get; set; }
    public int addDefenders { get; set; }
    public int aiZoneMaxDefenders { get; set; }
    public float aiZoneRadius { get; set; }
    public int numSupportSlots { get; set; }
    public float slideChance { get; set; }
    public bool useAIZones { get; set; }
    #endregion

    [Ignore]
    public List<PlayerData> Players { get; set; }

    /// <summary>
    /// Loads the squad of the team (a filler team's from the dynamic database) and parses each
    /// player's positions; a squad already loaded is kept (with the players' dynamic info).
    /// </summary>
    public void GetPlayers(bool includeOverall = true, bool isFillerTeam = false)
    {
        if (Players != null)
        {
            return;
        }
        Players = DatabaseManager.Instance.GetPlayersOfTeam(id, isFillerTeam);
        foreach (PlayerData player in Players)
        {
            player.SetFormations();
        }
    }

    /// <summary>
    /// Makes the team ready for a match: the squad is loaded when it is not yet, and the players
    /// take their start positions (the squad screen then sets the shown team's line-up).
    /// </summary>
    public void Initialize()
    {
        if (Players == null)
        {
            GetPlayers(false, IsFillerTeam(id));
        }
        FormationDataHandler.UpdateTeamPlayers(this, false, selectedFormation);
    }

    /// <summary>
    /// Numbers the benched players in squad order, so the first sub comes first.
    /// </summary>
    public void DoAutoBestSetup()
    {
        int benchedIndex = 0;
        foreach (PlayerData player in Players)
        {
            if (player.DynamicInfo.PitchIndex == EPitchIndex.Benched)
            {
                player.DynamicInfo.BenchedIndex = benchedIndex++;
            }
        }
    }

    public PlayerData GetBestPlayer()
    {
        PlayerData best = null;
        foreach (PlayerData player in Players)
        {
            if (best == null || player.GetSkillSum() > best.GetSkillSum())
            {
                best = player;
            }
        }
        return best;
    }

    /// <summary>
    /// The squad sent to a multiplayer opponent, each player once.
    /// </summary>
    public List<PlayerData> GetMultiplayerPlayers()
    {
        List<PlayerData> players = new List<PlayerData>();
        foreach (PlayerData player in Players)
        {
            if (!players.Exists(p => p.id == player.id))
            {
                players.Add(player);
            }
        }
        return players;
    }

    /// <summary>
    /// The mean skill (1 to GameGlobals.SkillMax) of the players on the pitch, or of the whole
    /// squad.
    /// </summary>
    public int GetTeam11SkillLevel(bool onPitchOnly)
    {
        int sum = 0;
        int count = 0;
        foreach (PlayerData player in Players)
        {
            if (onPitchOnly && player.DynamicInfo.PitchIndex == EPitchIndex.Benched)
            {
                continue;
            }
            sum += player.GetSkillSum() - 29;
            count++;
        }
        // GetSkillSum adds eight skills and 29.
        return count > 0 ? Mathf.RoundToInt(sum / (8f * count)) : 0;
    }

    /// <summary>
    /// Keeps the goalkeeper and the first outfield players on the pitch, up to the given number
    /// in all, and benches the rest.
    /// </summary>
    public void RestrictNumberOfPlayers(int numPlayers)
    {
        int onPitch = 0;
        foreach (PlayerData player in Players)
        {
            if (player.DynamicInfo.PitchIndex == EPitchIndex.Benched)
            {
                continue;
            }
            if (onPitch < numPlayers)
            {
                onPitch++;
                continue;
            }
            player.DynamicInfo.PitchIndex = EPitchIndex.Benched;
            player.DynamicInfo.CurrentPosition = EFormationPosition.Benched;
        }
    }

    /// <summary>
    /// The two players change places: pitch slot, position, bench number and squad order.
    /// </summary>
    public void SwapPlayers(PlayerData playerOne, PlayerData playerTwo)
    {
        EPitchIndex pitchIndex = playerOne.DynamicInfo.PitchIndex;
        EFormationPosition position = playerOne.DynamicInfo.CurrentPosition;
        int benchedIndex = playerOne.DynamicInfo.BenchedIndex;

        playerOne.DynamicInfo.PitchIndex = playerTwo.DynamicInfo.PitchIndex;
        playerOne.DynamicInfo.CurrentPosition = playerTwo.DynamicInfo.CurrentPosition;
        playerOne.DynamicInfo.BenchedIndex = playerTwo.DynamicInfo.BenchedIndex;

        playerTwo.DynamicInfo.PitchIndex = pitchIndex;
        playerTwo.DynamicInfo.CurrentPosition = position;
        playerTwo.DynamicInfo.BenchedIndex = benchedIndex;

        int indexOne = Players.IndexOf(playerOne);
        int indexTwo = Players.IndexOf(playerTwo);
        Players[indexOne] = playerTwo;
        Players[indexTwo] = playerOne;
    }
}
