using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One opponent found on the local network: its name and team. An entry not heard from lately
/// (not active) is shown dimmed. Select is the row's button.
/// </summary>
public class UIMultiplayerOpponentRow : MonoBehaviourCached
{
    public Action<UNetMatchInfo>        OnSelected;
    public UNetMatchInfo                matchInfo                       { get; private set; }
    public Text                         textName                        = null;
    public Text                         textTeam                        = null;
    public CanvasGroup                  canvasGroup                     = null;
    public float                        inactiveAlpha                   = 0.5f;

    public void Setup(UNetMatchInfo info)
    {
        matchInfo = info;
        // Opponents broadcast no name of their own; the address stands in for it.
        textName.text = (info.opponent != null && !string.IsNullOrEmpty(info.opponent.displayName)) ? info.opponent.displayName : info.hostname;

        TeamData team = DatabaseManager.Instance.GetTeam(info.teamId);
        textTeam.text = (team != null) ? team.GetTranslatedName() : string.Empty;

        if (canvasGroup != null)
            canvasGroup.alpha = info.isActive ? 1.0f : inactiveAlpha;
    }

    public void Select()
    {
        if (OnSelected != null)
            OnSelected(matchInfo);
    }
}
