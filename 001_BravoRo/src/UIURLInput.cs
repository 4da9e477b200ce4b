/*
 * A UIPopup that leaves RefreshInstance empty, so it never becomes the popup that GetPopup
 * returns.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIURLInput : UIPopup
{
	public Text		labelURL		          = null;
	
	protected override void RefreshInstance()
	{
	}
}
