using UnityEngine;
using UnityEngine.UI;
using BravoRo.Competition;

/// <summary>
/// The results panel of the career hub: every match of a competition's last played round, shown
/// once per week by UICareerMenu, which waits for it to close.
/// </summary>
public class UIWeekResults : MonoBehaviourCached
{
    public Text labelHeader;
    public RectTransform rowParent;
    public UICareerResultRow firstRow;
    public float spacing;

    public void Show(Competition competition)
    {
        Fixtures round = competition.GetLastPlayedRound();
        labelHeader.text = competition.GetRoundString(round.weekNum);

        // Child 0 is firstRow, which is reused; clones from an earlier week are removed.
        for (int i = 1; i < rowParent.childCount; ++i)
        {
            Destroy(rowParent.GetChild(i).gameObject);
        }

        UICareerResultRow currentRow = firstRow;
        Vector2 position = Vector2.zero;
        float spaceY = firstRow.rectTransform.rect.height + spacing;

        foreach (MatchUp matchup in round.MatchUps)
        {
            if (currentRow == null)
            {
                currentRow = Instantiate<UICareerResultRow>(firstRow);
                currentRow.rectTransform.SetParent(rowParent);
                currentRow.transform.localScale = Vector3.one;
            }

            currentRow.Setup(matchup);
            currentRow.rectTransform.anchoredPosition = position;
            position.y -= spaceY;
            currentRow = null;
        }

        gameObjectCached.SetActive(true);
    }

    // Used with the close button
    public void Close()
    {
        gameObjectCached.SetActive(false);
    }
}
