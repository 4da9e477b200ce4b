/*
 * One row of the team list: Setup shows a team's translated name and flag in the normal colors,
 * and Select(bool) switches between the normal and selected colors. Select() highlights the row
 * and then raises OnSelected so the owning list can handle the change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UITeamSelectRow : MonoBehaviourCached
{
    public Action<UITeamSelectRow>      OnSelected;
    public FullTeamData                 teamData                        { get; private set; }
    public Image                        imageBackground                 = null;
    public Image                        imageFlag                       = null;
    public Text                         textName                        = null;
    public Color                        colorBgNormal                   = Color.white;
    public Color                        colorBgSelected                 = Color.white;
    public Color                        colorTextNormal                 = Color.white;
    public Color                        colorTextSelected               = Color.white;
    
    public void Setup(FullTeamData teamData, Sprite flagSprite)
    {
        // Setup always resets the row to the normal look, so a reused row never keeps an earlier
        // highlight.
        this.teamData = teamData;
        textName.text = teamData.GetTranslatedName();
        imageFlag.sprite = flagSprite;
        imageBackground.color = colorBgNormal;
        textName.color = colorTextNormal;
    }
    
    public void Select(bool isSelected)
    {
        imageBackground.color = isSelected ? colorBgSelected : colorBgNormal;
        textName.color = isSelected ? colorTextSelected : colorTextNormal;
    }
    
    public void Select()
    {
        Select(true);
        
        if (OnSelected != null)
            OnSelected(this);
    }
}
