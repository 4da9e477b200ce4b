/*
 * Writes one league table line as text: the position, the team name, and the entry's played, won,
 * drawn and lost counts, its goal difference and its points.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICareerStandingsLeagueRow : MonoBehaviourCached 
{
	public Text labelPosition;
	public Text labelName;
	public Text labelPlayed;
	public Text labelWon;
	public Text labelDraw;
	public Text labelLost;
	public Text labelGoalDiff;
	public Text labelPoints;
	
	public void Setup(int position, string teamName, StandingsEntry entry)
	{
		this.labelPosition.text = position.ToString();
		this.labelName.text = teamName;
		this.labelPlayed.text = entry.played.ToString();
		this.labelWon.text = entry.wins.ToString();
		this.labelDraw.text = entry.draws.ToString();
		this.labelLost.text = entry.losses.ToString();
		this.labelGoalDiff.text = entry.GoalDifference.ToString();
		this.labelPoints.text = entry.points.ToString();
	}
}
