/*
 * Shows a popup for an incoming match request. Accept or Decline passes the choice to the callback
 * given to Show, then hides the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMultiplayerJoinRequest : MonoBehaviourCached 
{
	public UIMultiplayerOpponentRow opponentInfo;

	private Action<bool> onDone;

	public void Show(UNetMatchInfo info, Action<bool> onDone)
	{
		this.onDone = onDone;
		opponentInfo.Setup(info);
		gameObjectCached.SetActive(true);
	}

	public void Hide()
	{
		gameObjectCached.SetActive(false);
	}

	public void Accept()
	{
		onDone(true);
		Hide();
	}

	public void Decline()
	{
		onDone(false);
		Hide();
	}
}
