/*
 * Fills a team panel from FullTeamData with the names, formation, best player, a player view and a
 * row of skill stars. Each widget is optional and is skipped when not assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UITeamInfo : MonoBehaviourCached
{
    public Text                 textTeamName       = null;
    public Text                 textTeamNickName   = null;
    public Text                 textFormation      = null;
    public Text                 textStarPlayer     = null;
    public List<Image>          stars              = null;
    public Sprite               imageStarOn        = null;
    public Sprite               imageStarOff       = null;
    public UIPlayerView         playerView         = null;

    public virtual void Setup(FullTeamData teamData)
    {
        teamData.GetPlayers(includeOverall: false);
        PlayerData bestPlayer = teamData.GetBestPlayer();
        
        if (textTeamName != null)
            textTeamName.text = teamData.GetTranslatedName().ToUpper();

        if (textTeamNickName != null)
            textTeamNickName.text = teamData.name;

        if (textFormation != null)
            textFormation.text = Formation.GetFormationNameFromTeam(teamData.Players.FindAll(p => p.StartPosition != EFormationPosition.Benched && p.StartPosition != EFormationPosition.GK));

        if (textStarPlayer != null)
            textStarPlayer.text = bestPlayer.GetFullName();

        if (playerView != null)
            playerView.Setup(bestPlayer, teamData);

        if (stars != null)
        {
            // The first skillStars images get the on sprite: with five images and skillStars 3,
            // three are on and two are off.
            for (int i = 0; i < stars.Count; i++)
                stars[i].sprite = i < teamData.skillStars ? imageStarOn : imageStarOff;
        }
    }
}
