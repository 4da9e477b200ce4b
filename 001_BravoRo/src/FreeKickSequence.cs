/*
 * Runs a free kick as a state machine that Run advances once per call. Activate frees the ball,
 * pauses play and picks the attacker nearest the foul spot. Once the ball is still, MainSetup
 * places the ball at the spot and may build a defensive wall. It also keeps the other defenders
 * out of a square around the ball, pulls offside teammates back and attaches a FreeKickAI to the
 * kicker. The later states wait for fallen attackers to get up, then for positions, then for the
 * wall, and then for the kicker's decision. Deactivate disperses the wall and removes the kicker
 * AI and the area limits.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreeKickSequence : PostponableSequence
{
	private enum EState
	{
		WaitingForBallStop,
		WaitForGetUp,
		WaitForPositions,
		WaitForShooter,
		WaitForPlayer,
		Done
	}

	/// <summary>
	/// Fraction of pitch height, counted from the defending team's end, inside which a kick gets a
	/// wall. The same value is passed to the kicker AI.
	/// </summary>
	public float m_downfieldReachedForWall = 0.33f;
	public int m_wallPlayersCount = 4;
	public float m_wallDistance = 6f;
	public float m_playerSpacing = 1f;
	public float m_disperseDelay = 0.6f;
	public float m_aiShotChance = 0.5f;

    private EState m_state = EState.WaitForPositions;

    private TeamAndPositionParams m_params;
    private Player m_player;
    private FreeKickAI m_eventAI;

    private List<WallPlayerAI> m_wallPlayers;

    private Team m_defendingTeam;
    private Goal m_targetGoal;

    /// <summary>
    /// Stays zero when SetupWall decides the kick is too far out for a wall.
    /// </summary>
    private Vector2 m_wallCenterPoint = Vector2.zero;

    private CameraFollowTarget m_cameraFollowScript;

	public override Team GetTeamInControl()
	{
		return m_params.Team;
	}

	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
	{
		m_postponable = true;

		m_params = sequenceParams as TeamAndPositionParams;

		Ball.Instance.ReleaseBall();
		// Activate always restarts here, and MainSetup waits until Run sees the ball still.
		m_state = EState.WaitingForBallStop;

        DeactivateControl();

        // Play is paused at normal time scale; time warp and max player speed are switched on only
        // once every attacker is up (WaitForGetUp).
        GameSession.IsGamePaused = true;
        GameGlobals.ResetTimeScale();
        TimeHandler.UsePlayerMaxSpeed = false;
		
		m_defendingTeam = TeamManager.Instance.GetOpposingTeam(m_params.Team);
		// A left-side attacking team shoots at the right goal, and the other way round.
		m_targetGoal = m_params.Team.IsLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;

        // The attacker nearest the foul spot becomes the kicker and is registered in
        // controlledPlayers.
        m_player = m_params.Team.FindClosestPlayer(m_params.Position, false, null, true, false);
        m_player.ResetActionState();
        controlledPlayers.Add(m_player);
    }
	
	private void MainSetup()
	{
		// The ball is placed before the wall is built, though the wall geometry itself reads
		// m_params.Position.
		Ball.Instance.SetPosition(m_params.Position);
		SetupWall();
		SetupRemainingOpponents();
		SetupTeammates();
		
		m_eventAI = m_player.gameObject.AddComponent<FreeKickAI>();
		
		m_player.Physics.SetDesiredPosition(m_params.Position);
		Vector2 kickerToGoalDirection = (m_targetGoal.GoalLineCenterPoint - m_params.Position).normalized;
		Vector2 aiTargetPosition = m_params.Position;
		// The kicker's AI target is one player radius behind the ball, away from goal. Example:
		// ball (10,20), goal direction (0,1), radius 0.5 gives target (10,19.5).
		aiTargetPosition += -kickerToGoalDirection * m_player.Physics.Radius;
		m_eventAI.Setup(m_player, aiTargetPosition);
		m_eventAI.DownfieldReachForWall = m_downfieldReachedForWall;
		m_eventAI.AIShotChance = m_aiShotChance;
		
		// The camera follows this object, moved to the ball's screen position; OnPositionsReached
		// releases it.
		m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
        if(m_cameraFollowScript != null)
        {
            transform.localPosition = MathHelper.ConvertWorldPosToScreen(m_params.Position);
            m_cameraFollowScript.TargetTransform = transform;
        }

        m_state = EState.WaitForGetUp;
	}
	
	private void SetupWall()
	{
		// Example: pitch height 100, fraction 0.33. A left-side defending team gets a wall only
		// for kicks with y below 33; a right-side team only for y above 67.
		float wallThresholdY =  m_defendingTeam.IsLeftSide ? GameGlobals.Pitch.Bounds.height * m_downfieldReachedForWall : GameGlobals.Pitch.Bounds.height * (1 - m_downfieldReachedForWall);
		bool kickIsInPossibleWallArea = m_defendingTeam.IsLeftSide ? m_params.Position.y < wallThresholdY : m_params.Position.y > wallThresholdY;

		if(!kickIsInPossibleWallArea)
		{
			// An empty list rather than null, so HasWallPlayersReachedPositions and
			// OnPositionsReached can loop over it without a null check.
			m_wallPlayers = new List<WallPlayerAI>();
			return;
		}

		Vector2 kickerToGoalDirection = m_targetGoal.GoalLineCenterPoint - m_params.Position;
		Vector2 kickerToGoalDirectionNormalized = kickerToGoalDirection.normalized;
		// The wall centre lies m_wallDistance along the line from the ball to the goal-line
		// centre.
		m_wallCenterPoint = m_params.Position + (kickerToGoalDirectionNormalized * m_wallDistance);
		
		float wallWidth = m_wallPlayersCount * m_playerSpacing;
		// This vector is the ball-to-goal direction turned a quarter turn, so it runs along the
		// wall.
		Vector2 wallRightDirection = new Vector2(-kickerToGoalDirectionNormalized.y, kickerToGoalDirectionNormalized.x);
		// Example: 4 players at spacing 1 give width 4. The first slot is 2 units along the wall
		// direction from the centre, and the loop steps back one spacing each time, giving offsets
		// +2, +1, 0 and −1.
		Vector2 aiTargetPosition = m_wallCenterPoint + (wallRightDirection * (wallWidth * 0.5f));

		m_wallPlayers = new List<WallPlayerAI>(m_wallPlayersCount);
        if(GameMode.IsMultiplayer())
        {
            // Candidates are gathered by their current formation position: attacking players
            // first, then midfield, then defending, but only while there are too few. The combined
            // list is then sorted.
            List<Player> sortedPlayers = m_defendingTeam.FieldPlayers.FindAll(p => FormationPositionHelper.IsPositionAttacking(p.DynamicInfo.CurrentPosition));
            if(sortedPlayers.Count < m_wallPlayersCount)
            {
                sortedPlayers.AddRange(m_defendingTeam.FieldPlayers.FindAll(p => FormationPositionHelper.IsPositionMidfield(p.DynamicInfo.CurrentPosition)));
            }
            if(sortedPlayers.Count < m_wallPlayersCount)
            {
                sortedPlayers.AddRange(m_defendingTeam.FieldPlayers.FindAll(p => FormationPositionHelper.IsPositionDefending(p.DynamicInfo.CurrentPosition)));
            }
            sortedPlayers.Sort(FormationPositionHelper.CurrentPositionSort);

            // Fewer wall players are used if the gathered candidates run short.
            for(int i=0; i < Mathf.Min(sortedPlayers.Count, m_wallPlayersCount); ++i)
            {
                Player playerPreCheck = sortedPlayers[i];
                WallPlayerAI wallPlayer = playerPreCheck.gameObject.AddComponent<WallPlayerAI>();
                wallPlayer.Setup(playerPreCheck, aiTargetPosition + (-wallRightDirection * m_playerSpacing * i), m_params.Position, m_disperseDelay);
                m_wallPlayers.Add(wallPlayer);
                // Wall players are added to controlledPlayers only in this multiplayer branch.
                controlledPlayers.Add(playerPreCheck);
            }
        }
        else
        {
            int currentCount = m_defendingTeam.FieldPlayers.Count;
            for(int i=0; i<m_wallPlayersCount; ++i)
            {
                // Takes the last m_wallPlayersCount entries of FieldPlayers, from the end
                // backwards, so the team must have at least that many field players.
                Player playerPreCheck = m_defendingTeam.FieldPlayers[currentCount - (i + 1)];
                WallPlayerAI wallPlayer = playerPreCheck.gameObject.AddComponent<WallPlayerAI>();
                wallPlayer.Setup(playerPreCheck, aiTargetPosition + (-wallRightDirection * m_playerSpacing * i), m_params.Position, m_disperseDelay);
                m_wallPlayers.Add(wallPlayer);
            }
        }
    }
	
	private void SetupRemainingOpponents()
	{
		Rect kickerFreeArea = GetKickerFreeArea(m_params.Position);

		foreach(Player p in m_defendingTeam.FieldPlayers)
		{
			// Wall players are skipped; every other defender must keep out of the square around
			// the ball.
			if(p.GetComponent<WallPlayerAI>() == null)
            {
                p.Physics.SetForbiddenArea(kickerFreeArea);
            }
		}
	}

	private void SetupTeammates()
	{
		float offsideLinePosition = 0;
		// If no offside line is available, the error is logged and teammates keep their positions.
		if(!GameGlobals.OffsideCheck.GetOffsideLine(m_params.Team, out offsideLinePosition))
		{
			Debug.LogError("Failed to get offside line!");
			return;
		}

		foreach(Player p in m_params.Team.FieldPlayers)
		{
			// A left-side player is offside when his desired y is above the line; a right-side
			// player when it is below. Only y is clamped to the line, and x is kept.
			bool isOfside = p.IsOnLeftSide ? (p.Physics.CurrentDesiredPosition.y > offsideLinePosition) : (p.Physics.CurrentDesiredPosition.y < offsideLinePosition);
			if(isOfside)
			{
				p.Physics.SetDesiredPosition(new Vector2(p.Physics.CurrentDesiredPosition.x, offsideLinePosition));
			}
		}
	}
	
	private Rect GetKickerFreeArea(Vector2 kickPosition)
	{
        // A square centred on the kick, with side 2 × m_wallDistance. The default 6 gives a 12 ×
        // 12 area.
        return new Rect(kickPosition.x - m_wallDistance, kickPosition.y - m_wallDistance, m_wallDistance * 2f, m_wallDistance * 2f);
	}
	
	public override void Deactivate()
	{
		InvokeActivateGameSequence();

		InitiateWallPlayersDestroy();
		Destroy(m_eventAI);
		m_eventAI = null;

        if (PlayerController.HasInstance)
            PlayerController.Instance.enabled = true;

        if (GameGlobals.BallOut != null)
            GameGlobals.BallOut.TurnChecksOnOff(true, true, true);
		
		GameSession.IsGamePaused = false;

		// Skips wall players, matching SetupRemainingOpponents, which never gave them a forbidden
		// area.
		foreach(Player p in m_defendingTeam.FieldPlayers)
		{
			if(p.GetComponent<WallPlayerAI>() == null)
            {
                p.Physics.SetForbiddenArea(null);
            }
		}
	}
	
	public override bool Run()
	{
        // Without a TeamManager the sequence just stays active and does nothing.
        if(!TeamManager.HasInstance)
        {
            return true;
        }

		switch(m_state)
		{
			case EState.WaitingForBallStop:
				if(Ball.Instance.IsStill3D)
				{
					MainSetup();
				}
				break;

            case EState.WaitForGetUp:
                if(IsAllPlayersUp())
                {
                    m_state = EState.WaitForPositions;
                    TimeHandler.SetTimeScale(TimeWarp);
                    TimeHandler.UsePlayerMaxSpeed = true;
                }
                break;
				
			case EState.WaitForPositions:
				// Pins the kicker's desired position to where he stands, so his movement comes
				// from the free kick AI.
				m_player.Physics.SetDesiredPosition(m_player.Physics.CollisionPoint);
				// Advances only when the kicker AI's Run returns false and the positions check,
				// with the goalkeeper excluded, passes.
				if(!m_eventAI.Run() && HasPlayersReachedPositions(false))
				{
					OnPositionsReached();
				}
				break;
				
			case EState.WaitForShooter:
				if(!m_eventAI.Run() && HasWallPlayersReachedPositions())
				{
					OnShooterInPosition();
				}
				break;
				
			case EState.WaitForPlayer:
                // While the OnWaitingForReady callback returns true, the sequence stays in this
                // state.
                if (OnWaitingForReady != null && OnWaitingForReady(0))
                {
                    return true;
                }
				if(!OnWaitForDecision())
				{
					m_state = EState.Done;
				}
				break;
		}

		// Returning false ends the sequence; true keeps it running.
		if(m_state == EState.Done)
			return false;
		
		return true;
	}

    private bool IsAllPlayersUp()
    {
        foreach(Player player in m_params.Team.FieldPlayers)
        {
            if(player.FellOver)
            {
                return false;
            }
        }
        return true;
    }

    private void InitiateWallPlayersDestroy()
	{
		// Null when deactivated before MainSetup ran.
		if(m_wallPlayers == null)
			return;
		foreach(WallPlayerAI wall in m_wallPlayers)
		{
			wall.DisperseAndDestroy();
		}
	}

	public override PostponedSequenceState PostponeSequence()
	{
		// m_eventAI is null until MainSetup has run. ResumeSequence undoes this by re-enabling the
		// AI.
		if(m_eventAI != null)
		{
			m_eventAI.enabled = false;
			m_eventAI.Player.Stop();
		}

		return base.PostponeSequence();
	}

	public override void ResumeSequence()
	{
		if(m_eventAI != null)
		{
			m_eventAI.enabled = true;
		}
	}
	
	public override bool HasPlayersReachedPositions(bool includeGoalKeeper)
	{
		return base.HasPlayersReachedPositions(includeGoalKeeper);
	}
	
	private bool HasWallPlayersReachedPositions()
	{
		bool wallReady = true;
		// Every wall AI is run on each call, even after one reports not ready, so all of them keep
		// moving. An empty wall is ready at once.
		foreach(WallPlayerAI wall in m_wallPlayers)
		{
			if(wall.Run())
				wallReady = false;
		}

		return wallReady;
	}
	
	protected virtual void OnPositionsReached()
	{
        if(m_cameraFollowScript != null)
        {
		    m_cameraFollowScript.TargetTransform = null;
        }

		foreach(WallPlayerAI wall in m_wallPlayers)
		{
			wall.WaitInWall();
		}

		// The wall is told to hold its positions, and InvokeDeactivateGameSequence is called
		// before the sequence waits for the shooter.
		InvokeDeactivateGameSequence();
		m_state = EState.WaitForShooter;
	}
	
	protected virtual void OnShooterInPosition()
    {
        // Once the kicker is set, the sequence can no longer be postponed, and time goes back to
        // normal.
        m_postponable = false;
        TimeHandler.UsePlayerMaxSpeed = false;
        GameGlobals.ResetTimeScale();

        if (CollisionChecker.HasInstance)
			CollisionChecker.Instance.enabled = true;

		m_state = EState.WaitForPlayer;
		m_player.Physics.UpdateFacingDirection(m_targetGoal.GoalLineCenterPoint);

        // The kicker counts as vertical when his facing is within about 26° of straight up or down
        // (|dot| > 0.9). Then the ball goes 0.75 × NormalRadius ahead plus 0.2 to the left;
        // otherwise it goes 0.5 × NormalRadius ahead.
        bool isVertical = Mathf.Abs(Vector2.Dot(m_player.FacingDirection, Vector2.up)) > 0.9f; 
		Ball.Instance.SetPosition(m_player.Physics.Position + (m_player.FacingDirection * (isVertical ? PlayerMovement.NormalRadius * 0.75f : PlayerMovement.NormalRadius * 0.5f)) + (isVertical ? new Vector2(-0.2f, 0f) : Vector2.zero));
        if (OnReady != null)
        {
            OnReady(0);
        }
	}

	protected virtual bool OnWaitForDecision()
	{
		// The kicker is turned toward the opposing goal each frame until the AI's WaitForAction
		// returns false.
		m_player.Physics.UpdateFacingDirection(m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal.GoalLineCenterPoint : GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint);
		return m_eventAI.WaitForAction();
	}
}
