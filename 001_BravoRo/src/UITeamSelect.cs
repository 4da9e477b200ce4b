/*
 * Scrollable team list: Setup builds one row per team, stacks the rows downward and sizes the
 * content to fit, then scrolls to the given team and selects it. Each row's selection callback
 * deselects the previous row and passes the new team on through OnSelected. Update shows the up
 * and down arrows depending on the scroll position.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

public class UITeamSelect : MonoBehaviourCached
{
    public Action<FullTeamData>             OnSelected;
    public ScrollRect                       scrollRect;
    public GameObject                       arrowUp                 = null;
    public GameObject                       arrowDown               = null;
    public UITeamSelectRow                  firstRow                = null;
    public float                            spacing                 = 0.0f;
    public List<Sprite>                     availableFlags          = null;
    private UITeamSelectRow                 selectedRow             = null;
    private Dictionary<FullTeamData, UITeamSelectRow> allRows       = new Dictionary<FullTeamData, UITeamSelectRow>();
    
    public void Setup(List<FullTeamData> teams, FullTeamData selectedTeamData)
    {
        allRows.Clear();
        // No row is selected in a new list, so the row chosen below always raises OnSelected.
        selectedRow = null;

        //Clear children
        for (int i = 1; i < transform.childCount; i++)
            Destroy(transform.GetChild(i).gameObject);

        // The first team reuses firstRow; on each later pass row is null again, so firstRow is
        // cloned under this transform.
        UITeamSelectRow row = firstRow;
        Vector2 pos = Vector2.zero;
        // Rows step down by their height plus spacing: a height of 40 and spacing of 10 place
        // three rows at 0, -50 and -100.
        float increase = firstRow.rectTransform.rect.height + spacing;
        
        foreach (var team in teams)
        {
            if (row == null)
            {
                row = Instantiate(firstRow);
                row.rectTransform.SetParent(transform);
                row.transform.localScale = Vector3.one;
            }
            
            row.Setup(team, GetFlag(team));
            row.rectTransform.anchoredPosition = pos;
            row.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
            pos.y -= increase;
            row.OnSelected = delegate(UITeamSelectRow nextSelectedRow)
            {
                // Selecting the current row again changes nothing and raises no event.
                if (selectedRow == nextSelectedRow)
                    return;
                
                if (selectedRow != null)
                    selectedRow.Select(false);
                
                selectedRow = nextSelectedRow;
                
                if (OnSelected != null)
                    OnSelected(selectedRow.teamData);
            };
            
            // Adding the same team twice makes Dictionary.Add throw.
            allRows.Add(team, row);
            
            row = null;
        }
        
        // After three such rows pos.y is -150, so the content height is 150 - 10 = 140, leaving
        // out the spacing after the last row.
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(pos.y) - spacing);
        
        SnapToAndSelect(selectedTeamData);
    }
    
    void SnapToAndSelect(FullTeamData teamData)
    {
        if (teamData == null)
            throw new UnityException("Can't snap to NULL!");
        
        UITeamSelectRow row;
        
        // The team to select must be one of the teams just set up; otherwise this throws.
        if (!allRows.TryGetValue(teamData, out row))
            throw new UnityException("No row for data: " + teamData.name);
        
        // Layout is forced first so the row positions read below are up to date.
        Canvas.ForceUpdateCanvases();
        
        rectTransform.anchoredPosition = scrollRect.transform.InverseTransformPoint(transform.position) - scrollRect.transform.InverseTransformPoint(row.transform.position);
        
        // A negative normalized position means the content moved past its bottom end, so it is
        // clamped back to the end.
        if (scrollRect.verticalNormalizedPosition < 0.0f)
            scrollRect.verticalNormalizedPosition = 0.0f;
        
        row.Select();
    }
    
    private Sprite GetFlag(FullTeamData teamData)
    {
        // A name like South Korea XI becomes south_korea, and the first flag whose name contains
        // that is used; no match gives null.
        string flagName = teamData.name.Replace(' ', '_').ToLower().Replace("_xi", string.Empty);
        return availableFlags.Find(flag => flag.name.Contains(flagName));
    }
    
    void Update()
	{
        // Each arrow hides when the scroll is within 5% of its end of the range.
        arrowUp.SetActive(scrollRect.verticalNormalizedPosition < 0.95f);
        arrowDown.SetActive(scrollRect.verticalNormalizedPosition > 0.05f);
    }
}
