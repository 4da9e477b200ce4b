/*
 * Runs a restart in which the goalkeeper holds the ball. Activate ends any dive, takes the ball
 * from an outfield holder and attaches a GKPossessionAI. It also sends both teams toward positions
 * for a centre-pitch ball, pauses play and hooks the keeper's animation so he faces the ball and
 * shows a hold pose. Run waits for positions, then the AI, then gives the keeper the ball and
 * waits for his decision, and finishes once he no longer has it. Deactivate undoes the pause, the
 * forbidden areas, the AI, the animation hook and the hidden ball.
 */
using UnityEngine;

public class GKPossessionSequence : Sequence
{
	public static System.Action<Team> OnActivated;

    private enum EState
	{
		WaitForPositions,
		WaitForShooter,
		WaitForPlayer,
		WaitForBall,
		Done
	}
	
	public float m_aiGoalKeeperWaitTime = 2.5f;
    private float m_forceActionTimer;
	
	/// <summary>
	/// Activate sets the real starting state, WaitForPositions.
	/// </summary>
	private EState m_state = EState.WaitForShooter;
	
	private GoalKickParams m_params;
	private Player m_player;
	private GKPossessionAI m_eventAI;
    private UIGoalKeeper m_uiGoalKeeper;
	private UIPlayer m_uiPlayer;
	private bool m_ballIsHidden;
    private float m_mpWaitTime;

	private bool m_animationsOverridden = false;
	
	public override Team GetTeamInControl()
	{
		return m_params.Team;
	}
	
	public override void Activate(bool wasReactivated, SequenceParams data)
	{
		m_params = data as GoalKickParams;
		
		Team teamInControl = m_params.Team;
		Team opposingTeam = TeamManager.Instance.GetOpposingTeam(m_params.Team);

		m_player = m_params.Team.GoalKeeper;
		m_uiGoalKeeper = m_player.GetComponent<UIGoalKeeper>();

		// A keeper still mid-dive is brought out of it before the sequence can override his
		// animations.
		if(m_uiGoalKeeper.IsDiving)
		{
			m_player.PlayerAI.GoalKeeperAI.EndDive();
		}

		// Only a ball held by a non-goalkeeper is released; a keeper who already holds it keeps
		// it.
		if(Ball.Instance.PlayerInPossession != null && !Ball.Instance.PlayerInPossession.IsGoalKeeper)
		{
			Ball.Instance.ReleaseBall();
		}

		m_state = EState.WaitForPositions;
		AttachAndSetupAI();
		DeactivateControl();

		// Both teams take their positions as if the ball were at the pitch centre.
		Cell ballCell = PitchPositionHelper.GetBallCell(GameGlobals.Pitch.CenterPoint);
		teamInControl.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ballCell);
		opposingTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ballCell);

		m_forceActionTimer = GameGlobals.GKForceActionTime;
		m_uiPlayer = m_player.GetComponent<UIPlayer>();

		GameSession.IsGamePaused = true;

		if(!m_player.IsPCPlayer)
		{
			m_player.PlayerAI.enabled = false;
		}

		OverrideAnimations();
		
		if(m_uiGoalKeeper != null && !m_uiGoalKeeper.IsDiving && !m_uiGoalKeeper.IsJumping)
		{
			HideBall(true);
		}

        if(GameMode.IsMultiplayer())
        {
            TimeHandler.SetTimeScale(TimeWarp);
            TimeHandler.UsePlayerMaxSpeed = true;
            // Three times the reported latency.
            m_mpWaitTime = MPGame.GetLatency() * 3f;
        }

		if(OnActivated != null)
			OnActivated(teamInControl);
	}
	
	public override void Deactivate()
	{
		GameSession.IsGamePaused = false;
		
		m_params.Team.SetForbiddenArea(null);
		
		if(TeamManager.HasInstance)
			TeamManager.Instance.GetOpposingTeam(m_params.Team).SetForbiddenArea(null);
		
		Destroy(m_eventAI);
		m_eventAI = null;

		ActivateControl();

		if(GameGlobals.BallOut != null && !GameGlobals.BallOut.BallIsInGoal)
			GameGlobals.BallOut.TurnChecksOnOff(true, true, true);

		ResetAnimationOverride();
		HideBall(false);
	}
	
	public override bool Run()
	{
        if(!TeamManager.HasInstance)
        {
            return true;
        }

		// The keeper is held in place on every step of the sequence.
		if(m_player.Physics.Velocity.sqrMagnitude > 0)
			m_player.Physics.Stop(true);

        // Past the positioning states in multiplayer, a team that is not player-controlled on this
        // side holds its state here and does not advance.
        if (m_state != EState.WaitForPositions && m_state != EState.WaitForShooter && GameMode.IsMultiplayer() && !GetTeamInControl().IsPlayerControlled)
        {
            return true;
        }
		
		switch (m_state)
		{
		case EState.WaitForPositions:
			if(HasPlayersReachedPositions(false))
				OnPositionsReached();
			break;
			
		case EState.WaitForShooter:
			if(!m_eventAI.Run())
				OnShooterInPosition();
			break;

		case EState.WaitForPlayer:
            if (OnWaitingForReady != null && OnWaitingForReady(0))
            {
                return true;
            }
			// Once the keeper has acted, open play is resumed and the AI is removed. The sequence
			// then waits in WaitForBall until the keeper no longer holds the ball.
			if(!OnWaitForDecision())
			{
				InvokeActivateGameSequence();

				Destroy(m_eventAI);
				m_eventAI = null;
				
				m_state = EState.WaitForBall;
			}
			break;

		case EState.WaitForBall:
			if(Ball.Instance.PlayerInPossession != m_player)
				m_state = EState.Done;
			break;
		}

		if(m_state == EState.Done)
			return false;
		
		return true;
	}
	
	protected virtual void OnPositionsReached()
	{
		GameGlobals.ResetTimeScale();
		InvokeDeactivateGameSequence();

		m_state = EState.WaitForShooter;
	}	

	private bool OnOverridePlayerAnimation(UIPlayer.EDirection direction, UIPlayer player, out UIPlayer.EAnimation animation)
	{
		if(Ball.HasInstance)
		{
			Vector2 ballDirection = Ball.Instance.Position - m_player.Physics.CollisionPoint;
			// If the ball is within 0.5 units (squared distance 0.25), its direction is
			// unreliable, so the keeper faces the pitch centre instead.
			if(ballDirection.sqrMagnitude <= 0.25f)
				ballDirection = GameGlobals.Pitch.CenterPoint - m_player.Physics.CollisionPoint;
			direction = UIPlayer.GetDirection(ballDirection.normalized);
		}

		bool running = m_player.Physics.Velocity.magnitude > m_uiGoalKeeper.RunSpeed;

		// A still keeper who holds the ball without having received a pass faces the centre in the
		// hold pose, and the ball graphic is hidden. Any other case shows run or idle and brings
		// the ball back.
		if(!running && Ball.Instance.PlayerInPossession == m_player && !m_player.PlayerAI.GoalKeeperAI.GotPass)
		{
			Vector2 directionToCenter = (GameGlobals.Pitch.CenterPoint - m_player.Physics.CollisionPoint).normalized;
			direction = UIPlayer.GetDirection(directionToCenter);
			animation = UIPlayer.GetAnimation(UIPlayer.EAnimationGroup.Hold, direction);

			if(!m_ballIsHidden)
				HideBall(true);
		}
		else
		{
			animation = UIPlayer.GetAnimation(running ? (UIPlayer.EAnimationGroup.Run) : (UIPlayer.EAnimationGroup.Idle), direction);

			if(m_ballIsHidden)
				HideBall(false);
		}

		// Always returns true, so this handler's animation is used whenever it is subscribed.
		return true;
	}

	private void HideBall(bool hide)
	{
		Ball.Instance.ShowGraphics(!hide);
		// This flag lets the animation override toggle the ball's visibility only when it changes.
		m_ballIsHidden = hide;
	}

	private bool OverrideAnimations()
	{
		// The flag makes sure the handler is subscribed once at most. A diving or jumping keeper
		// gets no override.
		if(m_uiGoalKeeper != null && !m_uiGoalKeeper.IsDiving && !m_uiGoalKeeper.IsJumping && !m_animationsOverridden)
		{
			m_uiGoalKeeper.StopOverrideAnimations();
			m_uiPlayer.EventAnimationOverride += OnOverridePlayerAnimation;
			m_animationsOverridden = true;
			return true;
		}

		return false;
	}

	private void ResetAnimationOverride()
	{
		// Unsubscribes only what OverrideAnimations subscribed, so calling it twice does nothing
		// harmful.
		if(m_animationsOverridden)
		{
			m_uiPlayer.EventAnimationOverride -= OnOverridePlayerAnimation;
			m_animationsOverridden = false;
		}
	}
	
	private Vector2 CalculateBallPosition(Vector2 relativePosition)
	{
		// Offsets y by three ball radii toward the pitch for a left-side keeper. Example: radius
		// 0.2 moves y by 0.6. The goalkeeper position below uses the opposite sign.
		return new Vector2(relativePosition.x, m_player.IsOnLeftSide ? relativePosition.y + Ball.Instance.Radius * 3f : relativePosition.y - Ball.Instance.Radius * 3f);
	}
	
	private Vector2 CalculateGoalKeeperPosition(Vector2 relativePosition)
	{
		return new Vector2(relativePosition.x, m_player.IsOnLeftSide ? relativePosition.y - Ball.Instance.Radius * 3f : relativePosition.y + Ball.Instance.Radius * 3f);
	}
	
	private void AttachAndSetupAI()
	{
		m_eventAI = m_player.gameObject.AddComponent<GKPossessionAI>();
		m_eventAI.WaitTime = m_aiGoalKeeperWaitTime;
		m_eventAI.Setup(m_player, m_player.Physics.CollisionPoint);
	}
	
	protected virtual void OnShooterInPosition()
	{
		// The ball is put at the keeper's collision point and assigned to him, which makes
		// WaitForBall's possession check meaningful.
		Ball.Instance.SetPosition(m_player.Physics.CollisionPoint);
		Ball.Instance.AssignPlayerInPossession(m_player);
		m_player.Physics.UpdateFacingDirection(GameGlobals.Pitch.CenterPoint);

		m_state = EState.WaitForPlayer;
		
		if(OnReady != null)
			OnReady(0);
	}

	protected virtual bool OnWaitForDecision()
	{
		return m_eventAI.WaitForAction();
	}

	private bool BallHasLeftBox()
	{
		// True once the ball position falls outside the penalty area given in the parameters.
		return !m_params.PenaltyArea.Contains(Ball.Instance.Position);
	}
}
