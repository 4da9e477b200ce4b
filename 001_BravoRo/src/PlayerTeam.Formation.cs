using System.Collections.Generic;

/// <summary>
/// Keeps the squad screen's line-up of the player's team: the players on the pitch with their
/// pitch index and position, and the bench in its order, stored for the selected formation.
/// </summary>
public partial class PlayerTeam
{
    public void SaveFormationSetup()
    {
        TeamFormationData formationData = TeamFormationData.Load(id, selectedFormation);
        if (formationData == null)
        {
            formationData = new TeamFormationData(id, selectedFormation);
        }

        formationData.StartMapping();

        List<PlayerData> benched = new List<PlayerData>();
        foreach (PlayerData player in Players)
        {
            if (player.DynamicInfo.PitchIndex == EPitchIndex.Benched)
            {
                benched.Add(player);
            }
            else
            {
                formationData.AddMapping(player.id, player.DynamicInfo.PitchIndex, player.DynamicInfo.CurrentPosition);
            }
        }

        benched.Sort((p1, p2) => p1.DynamicInfo.BenchedIndex.CompareTo(p2.DynamicInfo.BenchedIndex));
        foreach (PlayerData player in benched)
        {
            formationData.AddBenchedMapping(player.id);
        }

        formationData.EndMapping();
    }
}
