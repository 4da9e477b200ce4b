/*
 * A single shared message popup: the instance registers itself on Awake, and GetPopup returns it
 * or throws when none is registered. Show fills the header and body, shows the Yes and No buttons
 * chosen by the flags, and stores the callbacks. DoYes and DoNo hide the popup before running
 * their callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIPopup : MonoBehaviour
{
	/// <summary>
	/// These are flags, so Yes | No shows both buttons and None shows neither.
	/// </summary>
	[FlagsAttribute]
	public enum EButtons
	{
		None = 0,
		Yes = 1,
		No = 2,
	}
	
	private static UIPopup		popup = null;
	
	public Text					labelHeader			= null;
	public Text					labelBody			= null;
	public GameObject			buttonYes;
	public GameObject			buttonNo;

	private CanvasGroup			canvasGroup			= null;
	private Action				onYes				= null;
	private Action				onNo				= null;
	private bool				isShown				= false;

	protected virtual void RefreshInstance()
	{
		popup = this;
	}

	public static UIPopup GetPopup()
	{
		if (popup == null)
			throw new Exception("No popup instance!");
		
		return popup;
	}

	void Awake()
	{
		RefreshInstance();
		
		canvasGroup = GetComponent<CanvasGroup>();

		if (!isShown)
			Hide();
	}

	public void Show(string header, string body, EButtons buttons = EButtons.None, Action onYes = null, Action onNo = null)
	{
		isShown = true;
		
		labelHeader.text = header;
		labelBody.text = body;

		this.onYes = onYes;
		this.onNo = onNo;

		canvasGroup.alpha = 1.0f;

		buttonYes.SetActive((buttons & EButtons.Yes) == EButtons.Yes);
		buttonNo.SetActive((buttons & EButtons.No) == EButtons.No);

		gameObject.SetActive(true);
	}

	public void Hide()
	{
		isShown = false;
		
		canvasGroup.alpha = 0.0f;
		gameObject.SetActive(false);
	}

	public void DoYes()
	{
		// Hiding first lets the callback open another popup on this same instance without it being
		// hidden afterwards.
		Hide();

		if (onYes != null)
			onYes();
	}

	public void DoNo()
	{
		Hide();

		if (onNo != null)
			onNo();
	}
}
