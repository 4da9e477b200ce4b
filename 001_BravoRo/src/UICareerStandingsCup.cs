/*
 * Draws a cup stage as a vertical list of match rows inside a scroll view. Setup reuses firstRow
 * and clones it for each further row, sizes the content to fit the rows, and scrolls back to the
 * top. Update then shows the up and down arrows from the scroll position, but only when there are
 * more than four rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICareerStandingsCup : MonoBehaviourCached
{
	public UICareerStandingsCupRow firstRow;
	public float spacing;

	public ScrollRect scrollRect;
	public GameObject arrowUp;
	public GameObject arrowDown;

	private bool needsArrows = false;

	void OnDisable()
	{
		arrowUp.SetActive(false);
		arrowDown.SetActive(false);
	}

	public void Setup(List<MatchUp> matchUps, int numMatches)
	{
		// Keeps child 0, which is firstRow, and removes the clones left from the last Setup.
		for (int i = 1; i < transform.childCount; ++i)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
		
		Vector2 position = Vector2.zero;
		
		float spaceY = firstRow.rectTransform.rect.height + this.spacing;
		
		UICareerStandingsCupRow currentRow = this.firstRow;

		if (matchUps.Count > 0)
		{
			foreach (var matchup in matchUps)
			{
				CreateRow(currentRow, matchup, position);
				position.y -= spaceY;
				currentRow = null;
			}
		}
		else
		{
			// With no matches yet, numMatches rows are drawn with null, which shows as
			// question-mark placeholders.
			for (int i = 0; i < numMatches; ++i)
			{
				CreateRow(currentRow, null, position);
				position.y -= spaceY;
				currentRow = null;
			}		
		}
		
		// Content height is the rows plus the gaps between them. With 3 rows of height 50 and a
		// spacing of 10, position.y ends at -180, giving 180 - 10 = 170.
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(position.y) - spacing);

		scrollRect.verticalNormalizedPosition = 1;

		needsArrows = transform.childCount > 4;
		if (!needsArrows)
		{
			this.arrowUp.SetActive(false);
			this.arrowDown.SetActive(false);
		}
	}

	/// <summary>
	/// A null row means a new clone of firstRow is made and parented here.
	/// </summary>
	private void CreateRow(UICareerStandingsCupRow row, MatchUp matchup, Vector2 position)
	{
		if (row == null)
		{
			row = Instantiate<UICareerStandingsCupRow>(this.firstRow);
			row.rectTransform.SetParent(this.transform);
			row.transform.localScale = Vector3.one;
		}

		row.gameObjectCached.SetActive(true);
		row.Setup(matchup);

		row.rectTransform.anchoredPosition = position;
		row.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.rectTransform.rect.width);
	}

	void Update()
	{
		if (!needsArrows)
		{
			return;
		}

		// A normalized position of 1 is the top, so the up arrow appears once the list has
		// scrolled below 0.95, and the down arrow until it reaches 0.05.
		this.arrowUp.SetActive(scrollRect.verticalNormalizedPosition < 0.95f);
		this.arrowDown.SetActive(scrollRect.verticalNormalizedPosition > 0.05f);
	}
}
