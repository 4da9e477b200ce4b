/*
 * Drives the in-match top bar: team names, score, game time in minutes and the name of the player
 * on the ball. Events subscribed in OnEnable drive most updates. Goals refresh the score and flash
 * the scoring side's labels, and a penalty shootout switches the score to penalty goals.
 * Possession changes update the in-control label, and a substitution request pulses the subs
 * button until the substitution starts. LateUpdate refreshes the clock each frame and clears the
 * in-control label two seconds after the ball is lost.
 */
using UnityEngine;
using UnityEngine.UI;
using PartyGameSoccer.Ingame;

public class UITopMenu : UIIngameMenuBase
{
	public GameObject buttonPause;
	public GameObject buttonSubs;
	public Image imageSubsButton;
	public Text labelGameTime;
	public Text labelPlayerInControl;
	public Text labelHomeTeamName;
	public Text labelHomeTeamScore;
	public Text labelAwayTeamName;
	public Text labelAwayTeamScore;

	private Player playerInControl = null;
	private float resetInControlTimer = 0.0f;
	private GoTween tweenSubs;
	private string minutesTranslation = string.Empty;

	private void Start()
	{
		// Cached once and appended to the clock text every frame.
		minutesTranslation = SmartLocalization.LanguageManager.Instance.GetTextValue( "Ingame.Minutes" ).ToUpper();
		UpdateScoreLabels();
	}

	private void OnEnable()
	{
		SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
		SubstitutionManager.EventSubstitutionStart += OnSubstitutionStart;
		Ball.EventBallPossessionChanged += OnBallPossessionChanged;

		// When BallOut is null, goals are not tracked by this bar.
		if(GameGlobals.BallOut != null)
			GameGlobals.BallOut.EventGoalMade += OnGoalMade;
	}

	private void OnDisable()
	{
		SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
		SubstitutionManager.EventSubstitutionStart -= OnSubstitutionStart;
		Ball.EventBallPossessionChanged -= OnBallPossessionChanged;

		if(GameGlobals.BallOut != null)
			GameGlobals.BallOut.EventGoalMade -= OnGoalMade;
	}

	protected override void Setup()
	{
		var tm = TeamManager.Instance;
		var homeTeam = tm.HomeTeam;
		var awayTeam = tm.AwayTeam;

		labelHomeTeamName.text = homeTeam.Info.GetTranslatedName().ToUpper();
		labelAwayTeamName.text = awayTeam.Info.GetTranslatedName().ToUpper();
	}

	public void ShowSubsButton(bool show)
	{
		if(buttonSubs != null)
			buttonSubs.SetActive(show);
	}

	public void RequestPause()
	{
		// Presses are ignored while the menu is fading.
		if(isFading)
			return;

		Pause.TogglePause();
	}

	public void RequestSubstitution()
	{
		if(isFading)
			return;

		SubstitutionManager.RequestSubstitution();

		// Negative iterations loop forever: the button keeps pulsing toward half alpha until
		// OnSubstitutionStart removes the tween.
		tweenSubs = Go.to( imageSubsButton, 0.5f, new GoTweenConfig()
														.colorProp( "color", new Color( 1.0f, 1.0f, 1.0f, 0.5f ), false )
														.setEaseType( GoEaseType.SineInOut )
														.setIterations( -1, GoLoopType.PingPong ) );
	}
		
	private void OnSubstitutionStart(Team team)
	{
		Go.removeTween( tweenSubs );
		// Removing the tween leaves the colour mid-pulse, so it is reset to full white.
		imageSubsButton.color = Color.white;
	}

	private void OnSequenceActivated(ESequenceType type)
	{
		// The start of a shootout switches the score labels to penalty goals.
		if(type == ESequenceType.PenaltyShootout)
			UpdateScoreLabels();
	}

	private void OnBallPossessionChanged(Player player, Player previousPlayer)
	{
		if(player != null)
		{
			playerInControl = player;
			UpdateInControlLabel();
		}
		else
		{
			playerInControl = null;
			// The previous name stays visible for 2 seconds. If a player gains the ball sooner,
			// the label updates at once and the timer stops counting.
			resetInControlTimer = 2.0f;
		}
	}

	private void OnGoalMade(Team team, Player player)
	{
		// Comparing with the home team decides which side's labels flash.
		UpdateScoreLabels(TeamManager.Instance.HomeTeam == team);
	}

	private void UpdateInControlLabel()
	{
		labelPlayerInControl.text = playerInControl != null
									? playerInControl.PlayerNr + ". " + playerInControl.Info.GetFullName(true, true)
									: string.Empty;

		// Produces a text such as "7. " followed by the player's full name, all in upper case.
		labelPlayerInControl.text = labelPlayerInControl.text.ToUpper();
	}

	private void UpdateScoreLabels()
	{
		var isInPenaltyShootout = GameSession.IsInPenaltyShootout;
		var homeTeamStats = GameSession.Stats.GetTeamStats(TeamManager.Instance.HomeTeam);
		var awayTeamStats = GameSession.Stats.GetTeamStats(TeamManager.Instance.AwayTeam);

		labelHomeTeamScore.text = (isInPenaltyShootout ? homeTeamStats.PenaltyGoals : homeTeamStats.Goals).ToString();
		labelAwayTeamScore.text = (isInPenaltyShootout ? awayTeamStats.PenaltyGoals : awayTeamStats.Goals).ToString();
	}

	private void UpdateScoreLabels(bool homeScored)
	{
		UpdateScoreLabels();

		// Six half-second ping-pong iterations fade the scoring side's name and score toward half
		// alpha and back.
		Go.to( homeScored ? labelHomeTeamName : labelAwayTeamName, 0.5f, new GoTweenConfig()
						.colorProp( "color", new Color( 1.0f, 1.0f, 1.0f, 0.5f ), false )
						.setEaseType( GoEaseType.SineInOut )
						.setIterations( 6, GoLoopType.PingPong ) );
		Go.to( homeScored ? labelHomeTeamScore : labelAwayTeamScore, 0.5f, new GoTweenConfig()
						.colorProp( "color", new Color( 1.0f, 1.0f, 1.0f, 0.5f ), false )
						.setEaseType( GoEaseType.SineInOut )
						.setIterations( 6, GoLoopType.PingPong ) );
	}

    private void LateUpdate()
	{
		// Without a session the clock label keeps its last value.
		if(!GameSession.Exists())
			return;

		labelGameTime.text = GameSession.GameTimeMinutes.ToString() + " " + minutesTranslation;

		// The timer only counts down while nobody has the ball. When it reaches zero, the label is
		// cleared through UpdateInControlLabel.
		if(playerInControl == null && resetInControlTimer > 0.0f)
		{
			resetInControlTimer -= Time.deltaTime;

			if(resetInControlTimer <= 0.0f)
				UpdateInControlLabel();
		}
	}
}
