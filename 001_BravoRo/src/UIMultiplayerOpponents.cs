using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The list of opponents found on the local network. firstRow is reused as the first entry and
/// cloned for the others, stacked at a step of row height plus spacing; selecting a row passes
/// its match info to OnSelected.
/// </summary>
public class UIMultiplayerOpponents : MonoBehaviourCached
{
    public Action<UNetMatchInfo>            OnSelected;
    public UIMultiplayerOpponentRow         firstRow                = null;
    public float                            spacing                 = 0.0f;

    public void Setup(List<UNetMatchInfo> matches)
    {
        // Child 0 is firstRow and is kept; the rows of the last setup are destroyed.
        for (int i = 1; i < transform.childCount; i++)
            Destroy(transform.GetChild(i).gameObject);

        UIMultiplayerOpponentRow row = firstRow;
        Vector2 pos = Vector2.zero;
        float increase = firstRow.rectTransform.rect.height + spacing;

        foreach (var match in matches)
        {
            if (row == null)
            {
                row = Instantiate(firstRow);
                row.rectTransform.SetParent(transform);
                row.transform.localScale = Vector3.one;
            }

            row.Setup(match);
            row.rectTransform.anchoredPosition = pos;
            pos.y -= increase;
            row.OnSelected = delegate(UNetMatchInfo info)
            {
                if (OnSelected != null)
                    OnSelected(info);
            };

            row = null;
        }
    }
}
