/*
 * Rebuilds the league table for one team pool. It clears old clones, hides the template row, then
 * clones it once per standings entry in sorted order. Positions are numbered from 1 and rows are
 * stacked downward by the row height plus spacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICareerStandingsLeague : MonoBehaviourCached 
{
	public UICareerStandingsLeagueRow firstRow;
	public Transform rowParent;
	public float spacing;
	
	public void Setup(TeamPool teamPool)
	{
        for (int i = 1; i < rowParent.childCount; ++i)
        {
            Destroy(rowParent.GetChild(i).gameObject);
        }

        this.firstRow.gameObjectCached.SetActive(false);

		Vector2 position = Vector2.zero;

		float spaceY = this.firstRow.rectTransform.rect.height + this.spacing;

        int position_num = 0 + 1;
		
		UICareerStandingsLeagueRow currentRow = null;
		
		foreach (var entry in teamPool.Standings.GetSortedStandings())
		{
			// Every standings entry must match a team in the pool; otherwise the rebuild stops
			// with an exception partway through.
			TeamData td = teamPool.Teams.Find(t => t.id == entry.teamId);
			if (td == null)
			{
                throw new System.Exception("Failed to find team data from entry id: " + entry.teamId);
            }
            
			currentRow = Instantiate<UICareerStandingsLeagueRow>(this.firstRow);
			currentRow.rectTransform.SetParent(this.rowParent);
			currentRow.transform.localScale = Vector3.one;
			
			currentRow.gameObjectCached.SetActive(true);
			
			// position_num is passed first and then incremented, so the first sorted entry is
			// shown as 1.
			currentRow.Setup(position_num++, td.GetTranslatedName(), entry);
			
			currentRow.rectTransform.anchoredPosition = position;
			currentRow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.rectTransform.rect.width);
			
			position.y -= spaceY;

            currentRow = null;
		}
	}
}
