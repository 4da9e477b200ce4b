using UnityEngine;

public class GoalKickParams : TeamAndPositionParams
{
	public GoalKickParams(Team team, Vector2 position, Rect penaltyArea) : base(team, position)
	{
		PenaltyArea = penaltyArea;
	}

	public Rect PenaltyArea { get; set;}
}

/// <summary>
/// Places the ball, keeps both teams out of the penalty area, lets the goalkeeper (or the nearest
/// player) walk to the ball, then waits for the kick.
/// </summary>
public class GoalKickSequence : PostponableSequence
{
	private enum EState
	{
		WaitForPositions,
		WaitForShooter,
		WaitForPlayer,
		WaitForBall,
		Done
	}

	private GoalKickParams m_params;
	/// <summary>
	/// Activate always overrides this with WaitForPositions; the initializer only matters if Run is
	/// called first.
	/// </summary>
	private EState m_state = EState.WaitForShooter;
	
	private Player m_player;

	private GoalKickAI m_eventAI = null;

	public override Team GetTeamInControl()
	{
		if (m_player == null)
		{
			return null;
		}
		return m_player.Team;
	}

	public override void Activate(bool wasReactivated, SequenceParams data)
	{
        m_postponable = true;

		m_params = data as GoalKickParams;
		
		var team = m_params.Team;
		var opposingTeam = TeamManager.Instance.GetOpposingTeam(
			m_params.Team);

		Ball.Instance.ReleaseBall();
		
		// Set penalty area that teams can't enter
		team.SetForbiddenArea(m_params.PenaltyArea);
		// Both teams share one forbidden rectangle; the kicker is exempt only as far as GoalKickAI
		// allows.
		opposingTeam.SetForbiddenArea(m_params.PenaltyArea);	

		// Place ball on kick off position
		Ball.Instance.SetPosition(m_params.Position, true);
		// Positions are taken from the ball's real cell at the goal kick
		// spot.
		var ballCell = PitchPositionHelper.GetBallCell(m_params.Position);

		// Start seek returns for the players in order to 
		// run to their kick off positions
		team.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ballCell);
        opposingTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ballCell);
		
		m_state = EState.WaitForPositions;
		DeactivateControl();

        GameSession.IsGamePaused = true;

		// Must come after the teams' positions are set, since it picks the kicker from the team as
		// it stands.
		AttachEventAI();

		if (m_params.Team.GoalKeeper)
		{
			m_params.Team.GoalKeeper.PlayerAI.GoalKeeperAI.ForceTendGoal();
		}
	}
	
	public override void Deactivate()
	{
		// Remove AI
		GameObject.Destroy(m_eventAI);
		m_eventAI = null;
		
		m_params.Team.SetForbiddenArea(null);
		// Guards are for teardown order at scene exit, when singletons may already be gone.
		if (TeamManager.HasInstance)
		{
			TeamManager.Instance.GetOpposingTeam(
				m_params.Team).SetForbiddenArea(null);
		}

        if (PlayerController.HasInstance)
		    PlayerController.Instance.enabled = true;
		if (CollisionChecker.HasInstance)
			CollisionChecker.Instance.enabled = true;

        if (GameGlobals.BallOut)
            GameGlobals.BallOut.TurnChecksOnOff(true, true, true);

        GameSession.IsGamePaused = false;
	}
	
	public override bool Run()
	{
		// Returning true keeps the sequence alive without progressing until the team manager
		// exists.
		if(!TeamManager.HasInstance)
		{
			return true;
		}
		switch(m_state)
		{
			case EState.WaitForPositions:
			{
				if(HasPlayersReachedPositions(false))
				{
					OnPositionsReached();
				}
				break;
			}
			case EState.WaitForShooter:
			{
                // Action completed!
                if(!m_eventAI.Run())
				{
					OnShooterInPosition();
				}
				break;
			}
			case EState.WaitForPlayer:
			{
                // Another system can hold the sequence here while it returns true, before any
                // decision is polled.
                if (OnWaitingForReady != null && OnWaitingForReady(0))
                {
                    return true;
                }

				// If oppertunity to interact
				if(!OnWaitForDecision())
				{
					InvokeActivateGameSequence();
					
					// Remove AI
					GameObject.Destroy(m_eventAI);
					m_eventAI = null;
					
					m_state = EState.WaitForBall;
				}
				break;
			}
			case EState.WaitForBall:
			{
				// The sequence ends as soon as the kicker no longer holds the ball, whether by
				// passing, shooting or losing it.
				if(Ball.Instance.PlayerInPossession != m_player)
				{
					m_state = EState.Done;
				}
				break;
			}
		}

		return m_state != EState.Done;
	}

    public override PostponedSequenceState PostponeSequence()
    {
        if (m_eventAI != null)
        {
            m_eventAI.enabled = false;
            m_eventAI.Player.Stop(false);
        }

        return base.PostponeSequence();
    }

    public override void ResumeSequence()
    {
        if (m_eventAI != null)
        {
            m_eventAI.enabled = true;
        }
    }

    #region EventAI
    // Called when the players has reached their positions
    protected virtual void OnPositionsReached()
	{
		// Start looking for a shooter
        GameGlobals.ResetTimeScale();

        InvokeDeactivateGameSequence();
		m_state = EState.WaitForShooter;
	}
	
	// Called when the player in possession has reached his target
	protected virtual void OnShooterInPosition()
	{
        // Once the ball is assigned the sequence can no longer be postponed, so a postpone never
        // interrupts the kick itself.
        m_postponable = false;

        GameGlobals.ResetTimeScale();

        TimeHandler.UsePlayerMaxSpeed = false;

        Ball.Instance.AssignPlayerInPossession(m_player);
        // The ball sits half a player radius ahead of the kicker along his facing direction.
        Ball.Instance.SetPosition(m_player.Physics.Position + (m_player.FacingDirection * PlayerMovement.NormalRadius * 0.5f), true);

        m_state = EState.WaitForPlayer;

        // The null check comes after m_player has already been used above, so it never guards
        // those lines.
        if (m_player != null)
        {
            m_player.Physics.UpdateFacingDirection(GameGlobals.Pitch.CenterPoint);
        }

        if (OnReady != null)
        {
            OnReady(0);
        }
    }
	
	// Called every frame until a decision has been made
	// Return when you want to stop polling decision
	// False means end sequence
	protected virtual bool OnWaitForDecision()
	{
		return m_eventAI.WaitForAction();
	}
	#endregion
	
	// Adds AI to device and decides who should kick the ball
	private void AttachEventAI()
	{
        // With no goalkeeper, the field player closest to the ball spot takes the kick.
        m_player = m_params.Team.GoalKeeper == null ?
			m_params.Team.FindClosestPlayer(m_params.Position, false) : m_params.Team.GoalKeeper;

		m_eventAI = m_player.gameObject.AddComponent<GoalKickAI>();

        // The target is one ball radius beside the ball on y, with the side chosen by which half
        // the kicker's team defends.
        Vector2 targetPos = new Vector2(m_params.Position.x, m_player.IsOnLeftSide ? m_params.Position.y - Ball.Instance.Radius : m_params.Position.y + Ball.Instance.Radius);			
		m_eventAI.Setup(m_player, targetPos);
	}	
}
