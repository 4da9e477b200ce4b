/*
 * Sets up a quick match between two selectable teams, with a game time that cycles through
 * availableGameTimes. The time index is saved in PlayerPrefs and restored on Start. Team 1's list
 * index is remembered between openings so it can be preselected again. PreShowNextMenu passes the
 * chosen time and both teams to the match setup.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIQuickMatchMenu : UIBaseMenu
{
	public UITeamSelect team1Select;
	public UITeamSelect team2Select;
	public List<int> availableGameTimes;
	public Text gameTimeLabel;

	FullTeamData selectedTeam1Data;
	FullTeamData selectedTeam2Data;
	int selectedGameTimeIndex;

    List<FullTeamData> allTeams;
    /// <summary>
    /// This is -1 when no team 1 has been remembered.
    /// </summary>
    int lastSelectedTeamIndex = -1;

    void Start() {
        selectedGameTimeIndex = PlayerPrefs.GetInt("quickmatch_game_time", 0);
        RefreshGameTimeLabel();
    }

	private void OnEnable()
	{
		SetHeader(LanguageManager.Instance.GetTextValue("Menu.quickmatch.headertext"));
		
		// Select team 1
        allTeams = DatabaseManager.Instance.GetUnlockedTeams();
        var otherTeams = new List<FullTeamData>(allTeams);
		selectedTeam1Data = selectedTeam2Data = null;

        // If the unlocked list has shrunk below the remembered index, the memory is dropped and
        // team 1 is chosen at random.
        if (lastSelectedTeamIndex >= otherTeams.Count)
        {
            lastSelectedTeamIndex = -1;
        }

		team1Select.OnSelected += OnTeam1Selected;
        team1Select.Setup(allTeams, lastSelectedTeamIndex > -1 ? otherTeams[lastSelectedTeamIndex] : otherTeams.RandomElement());

		// Select team 2
        if (lastSelectedTeamIndex > -1)
        {
            // Team 1's entry is removed from the copy so team 2's default is a different team.
            otherTeams.RemoveAt(lastSelectedTeamIndex);
        }

        team2Select.OnSelected += OnTeam2Selected;
        team2Select.Setup(allTeams, otherTeams.RandomElement(false));
    }

    private void OnDisable()
    {
        team1Select.OnSelected -= OnTeam1Selected;
        team2Select.OnSelected -= OnTeam2Selected;
    }

    private void OnTeam1Selected(FullTeamData teamData)
    {
        selectedTeam1Data = teamData;
        // IndexOf gives -1 for a team not in allTeams, which clears the memory.
        lastSelectedTeamIndex = allTeams.IndexOf(teamData);
    }

    private void OnTeam2Selected(FullTeamData teamData)
	{
		selectedTeam2Data = teamData;
	}

	public void NextGameTime()
	{
		selectedGameTimeIndex++;
		// The index wraps: with three times, going on from index 2 returns to 0.
		if (selectedGameTimeIndex >= availableGameTimes.Count)
		{
			selectedGameTimeIndex = 0;
		}

        PlayerPrefs.SetInt("quickmatch_game_time", selectedGameTimeIndex);
        RefreshGameTimeLabel();		
    }

    private void RefreshGameTimeLabel()
    {
        if(availableGameTimes.Count==0)
        {
            throw new UnityException("No game times available!");
        }

        // An out-of-range index, such as a saved 4 when only 3 times exist, lands in the catch.
        // The catch resets the index to 0 and redraws; the empty list check above keeps this from
        // recursing forever.
        try
        {
            gameTimeLabel.text = availableGameTimes[selectedGameTimeIndex].ToString();
        }
        catch
        {
            selectedGameTimeIndex = 0;
            RefreshGameTimeLabel();
        }
    }

    protected override void PreShowNextMenu()
	{
		QuickGameManager.gameTimeRealMinutes = availableGameTimes[selectedGameTimeIndex];
        // Each team's players are loaded before SetupQuickMatch receives the teams.
        selectedTeam1Data.GetPlayers(false, false);
        selectedTeam2Data.GetPlayers(false, false);

        TeamManager.Instance.SetupQuickMatch(selectedTeam1Data, selectedTeam2Data, true);			
	}
}
