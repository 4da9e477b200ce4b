/*
 * Fills one result row with the translated names of both teams and the match score, and Clear
 * blanks all three labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICareerResultRow : MonoBehaviourCached
{
	public Text labelHomeTeam;
	public Text labelAwayTeam;
	public Text labelResult;
	
	public void Setup(MatchUp matchup)
	{
        labelHomeTeam.text = matchup.HomeTeam.GetTranslatedName();
        labelAwayTeam.text = matchup.AwayTeam.GetTranslatedName();
        labelResult.text = matchup.GetScoreAsString(true);

		// A multi-line score gets font size 40, and neither Setup nor Clear sets it back, so later
		// calls keep that size.
		if (labelResult.text.Contains("\n"))
		{
			labelResult.fontSize = 40;
		}
	}

	public void Clear()
	{
		labelHomeTeam.text = string.Empty;
		labelAwayTeam.text = string.Empty;
		labelResult.text = string.Empty;
	}
}
