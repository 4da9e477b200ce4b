/*
 * Fills one spinner with standings pages for every stage of the selected cup. A league stage adds
 * one "GROUP" entry for each team pool, carrying that pool. Any other stage adds one entry
 * carrying its Competition. OnSpinChange then switches, based on the type of the entry's data,
 * between the league table and the cup bracket view. Setup picks the starting entry: the player's
 * own group in an active league, or the active cup stage.
 */
using System;
using System.Collections.Generic;
using SimpleSQL;
using UnityEngine;
using UnityEngine.UI;
using BravoRo.Competition;

public class UICareerStandings : MonoBehaviour
{
	public UISpinner spinner;
	
	public UICareerStandingsLeague standingsLeague;
	
	public GameObject standingsCupRoot;
	public UICareerStandingsCup standingsCup;
	
	/// <summary>
	/// Holds only the non-league stages that were added to the spinner.
	/// </summary>
	private List<CompetitionData> competitions = new List<CompetitionData>();
	
	void OnDisable()
	{
		this.spinner.OnSpinChange = null;
	}
	
	public void Setup()
	{
		this.spinner.OnSpinChange = OnSpinChange;
		
		this.spinner.Clear();
		this.competitions.Clear();
		
		bool found = false;
		CompetitionData firstCompetitionData = DatabaseManager.StaticDB.QueryFirstRecord<CompetitionData>(out found,
			"SELECT * FROM CompetitionData WHERE id=?", CareerGlobals.GetSelectedCupFirstCompetitionId());
		
		List<CompetitionData> cds = DatabaseManager.Instance.GetChainedCompetitions(firstCompetitionData);
		cds.Insert(0, firstCompetitionData);

		int selectedIndex = 0;
        // Set to -1 when nothing is active. No id then matches, so selectedIndex stays 0.
        int activeCompetitionId = CareerManager.ActiveCompetition != null ? CareerManager.ActiveCompetition.CompetitionData.id : -1;

		foreach (CompetitionData cd in cds)
		{
			Competition competition = CareerManager.GetCompetition(cd.id);

			if (cd.competitionTypeId == CompetitionDefines.ECompetitionType.League)
			{
				// Each pool takes the next letter; three pools give GROUP A, GROUP B and GROUP C.
				char groupId = 'A';
				
				foreach (TeamPool tp in competition.TeamPools)
				{
					if (activeCompetitionId == cd.id)
					{
						if (tp.Teams.Find(t => t.id == CareerManager.PlayerTeamId) != null)
						{
							// numItems is read before AddData, so it is the index this pool's
							// entry is about to get.
							selectedIndex = this.spinner.numItems;
						}
					}
					this.spinner.AddData(string.Format("GROUP {0}", (groupId++)), tp);
				}
			}
			else
			{
                if (activeCompetitionId == cd.id)
                {
                    selectedIndex = this.spinner.numItems;
                }

				this.spinner.AddData(cd.shortName, competition);
				this.competitions.Add(cd);
			}
		}
		
		this.spinner.SelectIndex(selectedIndex);
	}
	
	private void SetupLeagueCompetition(TeamPool teamPool)
	{
		this.standingsLeague.gameObjectCached.SetActive(true);
		this.standingsCupRoot.SetActive(false);
		
		this.standingsLeague.Setup(teamPool);
	}
	
	private void SetupCupCompetition(List<MatchUp> matchUps, int numMatches)
	{
		this.standingsLeague.gameObjectCached.SetActive(false);
		this.standingsCupRoot.SetActive(true);

		this.standingsCup.Setup(matchUps, numMatches);
	}
	
	private void OnSpinChange(int index, object data)
	{
		TeamPool tp = data as TeamPool;
		if (tp != null)
		{
			SetupLeagueCompetition(tp);
			return;
		}
		
		Competition c = data as Competition;
		
		// Shows the first fixture's matches. numMatches only matters when there are none yet, and
		// then placeholder rows are drawn instead.
		SetupCupCompetition(c.Fixtures.Values[0].MatchUps, GetNumRound(c.Name));
	}

	/// <summary>
	/// Maps a stage name, case-insensitively, to its match count: "l16" gives 8, "qf" gives 4, "sf"
	/// gives 2, and any other name gives 1.
	/// </summary>
	private int GetNumRound(string compName)
	{
		if (compName.ToLower().Contains("l16"))
		{
			return 8;
		}
		if (compName.ToLower().Contains("qf"))
		{
			return 4;
		}
		if (compName.ToLower().Contains("sf"))
		{
			return 2;
		}

		return 1;
	}
}
