/*
 * Drives the in-match menus from game events. Awake stores the single instance, hides every child
 * menu and subscribes to the sequence, pause and goal events, and OnDestroy removes the same
 * handlers. Sequence start and end events open and close the intro, scoreboard, top, outro, goal
 * and substitution menus. A goal shows its popup after a short delay. Static helpers let other
 * code reach the instance, and they throw if no instance has woken up yet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;

public class IngameMenuMaster : MonoBehaviour
{
	public UIIngameMenuBase mpWaitingMenu;

	public UIIntroMenu introMenu;	
	public UIOutroMenu outroMenu;
	public UITopMenu topMenu;
	public UIScoreBoard scoreBoard;
	public UIPauseMenu pauseMenu;
	public UIGoalScore goalScore;

	public UISubstitution substitution;
	public CanvasGroup popup;
	
	public float introCloseDelay = 3.0f;
		

	static IngameMenuMaster instance = null;
	static void Validate()
	{
		if (instance == null)
		{
			throw new System.Exception("No IngameMenuMaster!");
		}
	}

	void Awake()
	{
        // The language comes from the "default_language" preference and falls back to "en", before
        // any menu text is built.
        LanguageManager.Instance.ChangeLanguage(LanguageManager.Instance.GetCultureInfo(PlayerPrefs.GetString("default_language", "en")));
		instance = this;

		// Passing true includes inactive children, so every menu starts hidden whatever state the
		// scene saved it in.
		var components = GetComponentsInChildren<UIIngameMenuBase>(true);
		foreach(var component in components)
		{
			component.gameObjectCached.SetActive(false);
		}
		// The popup stays active but fully transparent.
		popup.gameObject.SetActive(true);
		popup.alpha = 0.0f;

		// These events are static, so OnDestroy must unsubscribe, or a destroyed master would
		// still receive callbacks.
		SequenceOverseer.OnSequenceActivated += OnSequenceActivate;
		SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivate;

		Pause.OnPause += OnPause;

		// With no BallOut present, goals produce no popup.
		if (GameGlobals.BallOut != null)
		{
			GameGlobals.BallOut.EventGoalMade += OnGoalMade;
		}
	}

	void OnDestroy()
	{
		SequenceOverseer.OnSequenceActivated -= OnSequenceActivate;
		SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivate;
		Pause.OnPause -= OnPause;

		if (GameGlobals.BallOut != null)
		{
			GameGlobals.BallOut.EventGoalMade -= OnGoalMade;
		}
	}

	void OnSequenceActivate(ESequenceType type)
	{
		switch(type)
		{
			case ESequenceType.Intro:
				introMenu.Open();
				break;			
			case ESequenceType.KickOff:
				topMenu.Open();
				introMenu.Close();
				break;
			case ESequenceType.HalfTime:
			case ESequenceType.Outro:
			case ESequenceType.PenaltyShootout:
				scoreBoard.Open();
				// A penalty shootout opens the scoreboard and closes it again with a 3 second
				// argument, leaving the top menu open; half time and outro close the top menu
				// instead.
				if (type == ESequenceType.PenaltyShootout)
				{
					scoreBoard.Close(false, 3.0f);
				} else
				{
					topMenu.Close();
				}
				break;

			case ESequenceType.Substitution:
				substitution.Open();
				break;
		}
	}

	void OnSequenceDeactivate(ESequenceType type)
	{
		switch(type)
		{
			case ESequenceType.Intro:
				introMenu.Close(false, introCloseDelay);
				break;
			case ESequenceType.HalfTime:
			case ESequenceType.Outro:
				scoreBoard.Close();
				// The outro menu only follows the scoreboard once the outro sequence ends.
				if (type == ESequenceType.Outro)
				{
					outroMenu.Open();
				}
				break;
			case ESequenceType.GoalCelebration:
			case ESequenceType.HalfEndGoalCelebration:
			case ESequenceType.GameEndGoalCelebration:
			case ESequenceType.DrawGameEndGoalCelebration:
				goalScore.Close();
				break;
			
			case ESequenceType.Substitution:
				substitution.Close();
				break;
		}
	}

	void OnPause(bool paused, bool silent)
	{
		// The substitution button is hidden for as long as the game is paused.
		topMenu.ShowSubsButton(!paused);

		if (paused)
		{
			pauseMenu.Open();			
		} else
		{
			pauseMenu.Close();
		}
	}

	void OnGoalMade(Team team, Player player)
	{
		// The last passer is read now, not after the delay, so a later touch cannot change who
		// counts as assisting.
		StartCoroutine(ShowPopupRoutine(team, player, Ball.Instance.LastPassingPlayer));
	}

	IEnumerator ShowPopupRoutine(Team team, Player player, Player assistPlayer)
	{
		yield return new WaitForSeconds(0.25f);
		// An assist only counts if the passer plays for the scoring team; otherwise Setup receives
		// null.
		goalScore.Setup(player, assistPlayer != null && assistPlayer.Team == team ? assistPlayer : null);
		goalScore.Open();
	}

	public static void ShowMPWaitingMenu(bool show)
	{
		Validate();

		// Showing a menu that is already active returns early, so Open is not run twice.
		if (show && instance.mpWaitingMenu.gameObjectCached.activeSelf)
		{
			return;
		}

		if (show)
		{
			instance.mpWaitingMenu.Open();
		} else
		{
			instance.mpWaitingMenu.Close();
		}
	}

	public static void ShowSubsButton(bool show)
	{
		Validate();

		instance.topMenu.ShowSubsButton(show);
	}

	void Update()
	{
		// Escape only resumes a paused game here.
		if (Pause.IsGamePaused() && Input.GetKeyDown(KeyCode.Escape))
		{			
			Pause.ResumeGame();
		}
	}
	
}
