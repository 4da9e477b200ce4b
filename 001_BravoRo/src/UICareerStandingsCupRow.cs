/*
 * Shows a cup match's translated team names and score, or "???" names and a "?-?" score when it is
 * given null instead of a match.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICareerStandingsCupRow : MonoBehaviourCached
{
	public Text labelHomeTeam;
	public Text labelAwayTeam;
	public Text labelResult;
	
	public void Setup(MatchUp matchup)
	{
        if (matchup != null)
        {
            labelHomeTeam.text = matchup.HomeTeam.GetTranslatedName();
            labelAwayTeam.text = matchup.AwayTeam.GetTranslatedName();
            labelResult.text = matchup.GetScoreAsString(true);
        }
        else
        {
            labelHomeTeam.text = labelAwayTeam.text = "???";
            labelResult.text = "?-?";
        }
	}
}
