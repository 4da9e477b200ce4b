/*
 * One row of a player list: Setup fills in the name, skill sum, position and status icons from a
 * PlayerData, and Select toggles the selected colors. A benched player shows their best position
 * as colored text on a white badge, or on a badge color the caller gives, over a half-transparent
 * background. Select() also raises OnSelected for the owning list, and SwapOnOff pulses the
 * background between two colors.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIPlayerSelectRow : MonoBehaviourCached
{	
	public Action<UIPlayerSelectRow>	OnSelected;
	public PlayerData					playerData						{ get; private set; }
	public Text							labelPosition;
	public Text							labelName;
	public Text							labelSkill;
	public Image						imagePositionBg;
	public Image						imageBackground		= null;
	public GameObject					iconStarPlayer		= null;
	public GameObject					iconInjured			= null;
	public GameObject					iconRedCard			= null;
	public GameObject					iconUnhappy			= null;
	public Color						colorBgNormal		= Color.white;
	public Color						colorBgSelected		= Color.white;
	public Color						colorBgSwapping		= Color.white;
	public Color						colorTextNormal		= Color.white;
	public Color						colorTextSelected	= Color.white;
	
	private GoTween						swapTween			= null;

	public void Setup(PlayerData playerData, bool isStarPlayer, Color? overrideBenchedPositionBgColor = null)
	{
		this.playerData = playerData;
		
		labelName.text			= playerData.GetFullName();
		labelSkill.text			= playerData.GetSkillSum().ToString();
		
		//Normal Case
		if (playerData.DynamicInfo.CurrentPosition != EFormationPosition.Benched)
		{
			labelPosition.text		= playerData.DynamicInfo.CurrentPosition.ToString();
			labelPosition.color		= Color.white;
			imagePositionBg.color	= FormationColors.GetColor(playerData.DynamicInfo.CurrentPosition);
			imageBackground.color	= colorBgNormal;
		}
		//Benched Player is Showing
		else
		{
			labelPosition.text		= playerData.BestPosition.ToString();
			labelPosition.color		= FormationColors.GetColor(playerData.BestPosition);
			imagePositionBg.color	= overrideBenchedPositionBgColor != null ? (Color)overrideBenchedPositionBgColor : Color.white;
			Color c					= colorBgNormal;
			c.a						= 0.5f;
			imageBackground.color	= c;
		}
		
		// The injury, red card and unhappy icons are updated only when the star icon is assigned,
		// and the unhappy icon is always hidden here.
		if (iconStarPlayer != null)
		{
			iconStarPlayer.SetActive(isStarPlayer);
			iconInjured.SetActive(playerData.DynamicInfo.IsInjured);
			iconRedCard.SetActive(playerData.DynamicInfo.Card == FoulCheck.ECardType.RedCard);
			iconUnhappy.SetActive(false);
		}
	}
	
	public void Select(bool isSelected)
	{
		// The selected look is the same for benched and playing rows; only deselection brings back
		// the half-alpha background for benched players.
		if (isSelected)
		{
			labelName.color = labelSkill.color = colorTextSelected;
			imageBackground.color = colorBgSelected;
		}
		else
		{
			labelName.color = labelSkill.color = colorTextNormal;
			
			//Normal Case
			if (playerData.DynamicInfo.CurrentPosition != EFormationPosition.Benched)
				imageBackground.color = colorBgNormal;
			//Benched Player is Showing
			else
			{
				Color c = colorBgNormal;
				c.a = 0.5f;
				imageBackground.color = c;
			}		
		}
	}
	
	public void Select()
	{
		Select(true);
		
		// The row is highlighted first and the listener is told afterwards, so the listener can
		// then deselect other rows.
		if (OnSelected != null)
			OnSelected(this);
	}
	
	public void SwapOnOff(bool on)
	{
		// Turning on starts an endless ping-pong tween between the current background and
		// colorBgSwapping; turning off removes it and leaves the selected color, not the normal
		// one.
		if (on)
			swapTween = Go.to(imageBackground, 0.5f, new GoTweenConfig().colorProp("color", colorBgSwapping).setEaseType(GoEaseType.SineInOut).setIterations(-1, GoLoopType.PingPong));
		else
		{
			Go.removeTween(swapTween);
			imageBackground.color = colorBgSelected;
		}
	}
}
