/*
 * Lists the player's match results for each stage of the selected cup, with a spinner to switch
 * between stages. Setup builds the stage list from the cup's first competition and the
 * competitions chained after it, caches each stage's player matches, and adds one spinner entry
 * per cached stage. When the spinner changes, OnSpinChange calls SetupCompetitionResult, which
 * redraws the rows by reusing firstRow and cloning it for each further match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleSQL;

public class UICareerResults : MonoBehaviourCached
{
	public RectTransform rowParent;
	public UICareerResultRow firstRow;
	public float spacing;
	public UISpinner spinner;
	
	private List<CompetitionData> competitions;
	/// <summary>
	/// Keyed by the CompetitionData objects in competitions, so lookups must use those same
	/// instances.
	/// </summary>
	private Dictionary<CompetitionData, List<MatchUp>> competitionMatchups = new Dictionary<CompetitionData, List<MatchUp>>();
	
	void OnDisable()
	{
		spinner.OnSpinChange = null;
	}
	
	public void Setup()
	{
		spinner.OnSpinChange = OnSpinChange;
		
		bool found = false;
		CompetitionData firstCompetitionData = DatabaseManager.StaticDB.QueryFirstRecord<CompetitionData>(out found,
			"SELECT * FROM CompetitionData WHERE id=?", CareerGlobals.GetSelectedCupFirstCompetitionId());

		competitions = DatabaseManager.Instance.GetChainedCompetitions(firstCompetitionData);
		// The first competition is placed ahead of the chained ones, so spinner index 0 is the
		// cup's opening stage.
		competitions.Insert(0, firstCompetitionData);

		List<string> competitionNames = new List<string>();
		foreach (var c in competitions)
		{
			competitionNames.Add(c.id.ToString());
		}
		
		spinner.Clear();
		
		this.competitionMatchups.Clear();
		List<MatchUp> matchups = new List<MatchUp>();
        
		foreach (var c in competitions)
		{
			matchups.Clear();

            Competition competition = CareerManager.GetCompetition(c.id);
			foreach (var fixture in competition.Fixtures.Values)
			{
                if (fixture.PlayerMatch != null)
				{
                    matchups.Add(fixture.PlayerMatch);
                }
            }

			if (matchups.Count == 0)
			{
				// Stops at the first stage with no player matches, so no later stage is added.
				// Spinner indexes therefore still line up with the start of competitions; for
				// example, if stages 1, 2 and 3 exist and stage 2 has no player matches, the
				// spinner holds only stage 1.
				break;
			}

			this.competitionMatchups.Add(c, new List<MatchUp>(matchups));
			this.spinner.AddData(c.shortName, null);
		}
        
        CompetitionData activeCompetitionData = CareerManager.ActiveCompetition != null ? CareerManager.ActiveCompetition.CompetitionData : null;
        this.spinner.SelectIndex(CareerManager.ActiveCompetition != null ? this.competitions.IndexOf(this.competitions.Find(c => c.id == activeCompetitionData.id)) : 0);
    }
	
	private void SetupCompetitionResult(CompetitionData competitionData)
	{
		// Child 0 is kept as firstRow. Unity runs Destroy at the end of the frame, so childCount
		// does not shrink while this loop runs.
		for (int i = 1; i < rowParent.childCount; ++i)
		{
			Destroy(rowParent.GetChild(i).gameObject);
		}
		
		List<MatchUp> matchups = this.competitionMatchups[competitionData];
		if (matchups == null || matchups.Count == 0)
		{
			this.firstRow.Clear();
			return;
		}
		
		UICareerResultRow currentRow = this.firstRow;
		Vector2 position = Vector2.zero;
		
		// Row pitch; with a row height of 50 and a spacing of 10, rows sit at y 0, -60 and -120.
		float spaceY = this.firstRow.rectTransform.rect.height + this.spacing;
		
		foreach (var matchup in matchups)
		{
			if (currentRow == null)
			{
				currentRow = Instantiate<UICareerResultRow>(this.firstRow);
				currentRow.rectTransform.SetParent(this.rowParent);
				currentRow.transform.localScale = Vector3.one;
			}

			currentRow.Setup(matchup);
			
			currentRow.rectTransform.anchoredPosition = position;
			currentRow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.rowParent.rect.width);
			
			position.y -= spaceY;

			// After the first match, every later match gets a fresh clone of firstRow.
			currentRow = null;
		}
	}
	
	private void OnSpinChange(int index, object data)
	{
		SetupCompetitionResult(this.competitions[index]);
	}
}
