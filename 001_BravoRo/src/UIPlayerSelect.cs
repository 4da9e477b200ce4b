using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// The squad list of the squad screen in a scroll view: one UIPlayerSelectRow per player, in squad
/// order. firstRow is reused as the first entry and cloned for the others; rows are stacked at a
/// step of row height plus spacing. The selected row is highlighted and, in swap mode, pulses.
/// </summary>
public class UIPlayerSelect : MonoBehaviourCached
{
    public event Action<PlayerData>             OnSelected;
    public ScrollRect                           scrollRect;
    public UIPlayerSelectRow                    firstRow            = null;
    public float                                spacing             = 0.0f;
    private UIPlayerSelectRow                   selectedRow         = null;
    private List<UIPlayerSelectRow>             allRows             = new List<UIPlayerSelectRow>();

    /// <summary>
    /// Lists the players with the star player marked and the given player selected (none when
    /// null), without raising OnSelected; in swap mode the selected row pulses. The list scrolls
    /// back to the top unless keepScroll is set.
    /// </summary>
    public void Setup(List<PlayerData> players, PlayerData selectedPlayer, PlayerData starPlayer, bool isSwapping, bool keepScroll)
    {
        allRows.Clear();
        selectedRow = null;

        // Child 0 is firstRow and is kept; every other child is destroyed.
        for (int i = 1; i < transform.childCount; i++)
            Destroy(transform.GetChild(i).gameObject);

        UIPlayerSelectRow row = firstRow;
        Vector2 pos = Vector2.zero;
        float increase = firstRow.rectTransform.rect.height + spacing;

        foreach (PlayerData player in players)
        {
            if (row == null)
            {
                row = Instantiate(firstRow);
                row.rectTransform.SetParent(transform);
                row.transform.localScale = Vector3.one;
            }

            row.Setup(player, player == starPlayer);
            row.Select(false);
            row.rectTransform.anchoredPosition = pos;
            row.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
            pos.y -= increase;
            row.OnSelected = OnRowSelected;

            allRows.Add(row);
            row = null;
        }

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(pos.y) - spacing);

        if (!keepScroll)
            scrollRect.verticalNormalizedPosition = 1.0f;

        Select(selectedPlayer, false);

        if (isSwapping && selectedRow != null)
            selectedRow.SwapOnOff(true);
    }

    /// <summary>
    /// Highlights the player's row (none when null) without raising OnSelected; snapTo scrolls the
    /// list so the row is in view.
    /// </summary>
    public void Select(PlayerData playerData, bool snapTo)
    {
        if (selectedRow != null)
            selectedRow.Select(false);

        selectedRow = allRows.Find(r => r.playerData == playerData);

        if (selectedRow == null)
            return;

        selectedRow.Select(true);

        if (snapTo && allRows.Count > 1)
            scrollRect.verticalNormalizedPosition = 1.0f - (float)allRows.IndexOf(selectedRow) / (allRows.Count - 1);
    }

    /// <summary>
    /// Swap mode on or off: the given player's row pulses while the second player is picked.
    /// </summary>
    public void SwapUpdate(PlayerData playerData, bool isSwapping)
    {
        UIPlayerSelectRow row = allRows.Find(r => r.playerData == playerData);

        if (row != null)
            row.SwapOnOff(isSwapping);
    }

    private void OnRowSelected(UIPlayerSelectRow row)
    {
        if (selectedRow != null && selectedRow != row)
            selectedRow.Select(false);

        selectedRow = row;

        if (OnSelected != null)
            OnSelected(row.playerData);
    }
}
