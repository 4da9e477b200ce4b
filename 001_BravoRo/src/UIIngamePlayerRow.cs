/*
 * Fills one roster line with a player's name, a shirt number or goal text, and a player view.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIIngamePlayerRow : MonoBehaviourCached
{
    public Text labelPlayerName;
    public Text labelPlayerNumber;
    public UIPlayerView playerView;

    public void Setup(PlayerData playerData, FullTeamData teamData, float colorScale = 1f)
    {
        labelPlayerName.text = playerData.GetFullName(true);
        labelPlayerNumber.text = playerData.shirtNumber.ToString();
        // The name's current color is scaled and copied to both labels, so two calls with 0.5
        // leave it at 0.25 of the original.
        labelPlayerName.color = labelPlayerNumber.color = labelPlayerName.color * colorScale;
        playerView.Setup(playerData, teamData);
    }

    public void SetupWithGoalInfo(PlayerData playerData, FullTeamData teamData, string goalInfo)
    {
        labelPlayerName.text = playerData.GetFullName(true);
        labelPlayerNumber.text = goalInfo;
        labelPlayerNumber.color = labelPlayerName.color;
        playerView.Setup(playerData, teamData);
    }
}
