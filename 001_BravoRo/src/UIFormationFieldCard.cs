/*
 * Displays one player on the formation field: full name, skill sum, and position label, with the
 * label's background tinted by position colour. It also swaps background and text colours for the
 * selected state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFormationFieldCard : MonoBehaviour 
{
	public PlayerData playerData { get; private set; }
	
	public Action<UIFormationFieldCard> OnSelected;
	
	public Text labelPosition;
	public Text labelName;
	public Text labelSkill;
	public Image imagePositionBg;
	public Image imageBackground;
	public UIPlayerView playerView;
	
	public Color colorBgNormal = Color.white;
	public Color colorTextNormal = Color.white;
	public Color colorBgSelected = Color.white;
	public Color colorTextSelected = Color.white;

	public void Setup(PlayerData playerData, FullTeamData teamData)
	{
		this.playerData = playerData;
		
		this.labelName.text = playerData.GetFullName();
		this.labelSkill.text = playerData.GetSkillSum().ToString();
		this.labelPosition.text = playerData.DynamicInfo.CurrentPosition.ToString();
		this.imagePositionBg.color = FormationColors.GetColor(playerData.DynamicInfo.CurrentPosition);
		
		playerView.Setup(playerData, teamData);
	}

	/// <summary>
	/// Only recolours the card and raises no callback. The field uses this to move the highlight
	/// without firing OnSelected again.
	/// </summary>
	public void Select(bool isSelected)
	{
		this.imageBackground.color = isSelected ? this.colorBgSelected : this.colorBgNormal;
		labelName.color = labelSkill.color = isSelected ? this.colorTextSelected : this.colorTextNormal;
	}

	/// <summary>
	/// Highlights this card and then reports it. UIFormationField's handler then unhighlights the
	/// previous card and records this one.
	/// </summary>
	public void Select()
	{
		Select(true);

		if (this.OnSelected != null)
		{
			this.OnSelected(this);
		}
	}
}
