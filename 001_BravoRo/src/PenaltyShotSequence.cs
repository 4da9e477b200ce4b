/*
 * Takes a single penalty kick. Activate pauses the session, clears receivers, places the ball,
 * picks the kicking team's highest-skilled field player and pushes the other players out of a ring
 * around the spot. Run then waits for positions, arms the shot in OnPositionsReached, waits one
 * second through the shared GoToWait/WaitForDelay timer and polls OnWaitForDecision until the
 * shooter AI finishes. Deactivate restores forbidden areas, input, collision and ball-out checks
 * and the camera. PenaltyShootoutSequence reuses the protected members and virtual hooks while
 * running its own states over the same timer, shooter and camera fields.
 */
using System;
using UnityEngine;

public class PenaltyShotParams : TeamAndPositionParams
{
    public PenaltyShotParams(Team team, Vector2 penaltyShotPoint, Rect penaltyArea) 
        :base(team, penaltyShotPoint)
    {
        PenaltyArea = penaltyArea;
    }
    
    public Rect PenaltyArea { get; set; }
}

public class PenaltyShotSequence : Sequence
{
    /// <summary>
    /// Static, so every subscriber hears the shooter-ready moment of every penalty and shootout
    /// instance; it is raised after the shot is armed.
    /// </summary>
    public static Action OnShooterReady = null;

    enum EState
    {
        WaitForPositions,
        WaitForDelay,
        WaitForPlayer,
        Done
    }

    private PenaltyShotParams m_params;
    private EState m_state;
    protected Player m_shooter;
    protected PenaltyShotAI m_shooterAI;
    private float m_delayTimer;
    /// <summary>
    /// The timer adds scaled Time.deltaTime until it reaches this 1-second limit, and only GoToWait
    /// resets it.
    /// </summary>
    private float m_waitDelay = 1f;

    protected CameraFollowTarget m_cameraFollowScript;
    public float m_aiCurveRange = 10f;

    /// <summary>
    /// Used for ring adjusting
    /// </summary>
    private float m_penaltyRingRadius = 10 - 2.4f;

	public override Team GetTeamInControl()
	{
		if(m_shooter == null) return null;
		return m_shooter.Team; 
	}
	
    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
    {
        m_params = sequenceParams as PenaltyShotParams;
        m_state = EState.WaitForPositions;
        
        Team kickingTeam = m_params.Team;
        Team opposingTeam = TeamManager.Instance.GetOpposingTeam(kickingTeam);

        kickingTeam.SetReceiver(null);
        opposingTeam.SetReceiver(null);

        Ball.Instance.ReleaseBall();
        Ball.Instance.SetPosition(m_params.Position);

        DeactivateControl();

        SetupForbiddenAreas(kickingTeam, opposingTeam);

        GameSettings.Current.usePenaltyNoise = true;

        if(GameMode.IsMultiplayer())
        {
            GameGlobals.BallOut.BallIsOut = Ball.Instance.IsOut = true;
        }
        m_state = EState.WaitForPositions;

        // Only the keeper of the team that is not kicking is prepared here, with true for
        // defending.
        opposingTeam.GoalKeeper.PlayerAI.GoalKeeperAI.PreparePenaltyShot(true);

        GameSession.IsGamePaused = true;

		// m_shooter is assigned inside SetupForbiddenAreas, so that call must come before this
		// check.
		if (!m_shooter.IsPCPlayer) {
			UIPenaltyTapHelper.Show(m_params.Team.IsLeftSide);
		}
    }

    private void SetupForbiddenAreas(Team kickingTeam, Team opposingTeam)
    {
        kickingTeam.SetForbiddenArea(m_params.PenaltyArea);
        opposingTeam.SetForbiddenArea(m_params.PenaltyArea);

        // The shooter's spot keeps the penalty x, with y at the penalty area's yMax when the
        // defending team is on the left side and at yMin otherwise.
        Vector2 shooterPos = new Vector2(m_params.Position.x, opposingTeam.IsLeftSide 
                    ? m_params.PenaltyArea.yMax : m_params.PenaltyArea.yMin);
        m_shooter = SelectShooter();
        m_shooter.Physics.SetForbiddenArea();
        m_shooter.Physics.SetDesiredPosition(shooterPos);
        // The AI is first set up with shooterPos and run during WaitForPositions;
        // OnPositionsReached sets it up again with the ball-side target.
        m_shooterAI = m_shooter.gameObject.AddComponent<PenaltyShotAI>();
        m_shooterAI.Setup(m_shooter, shooterPos);

        //Move positions of players out of penalty ring
        //opposing team
        Vector2 direction;
        float distance = 0;
        foreach (Player player in kickingTeam.FieldPlayers)
        {
            if (player == m_shooter)
                continue;

            // m_penaltyRingRadius is 7.6. Example: a player 5 units from the spot moves 2.6 units
            // farther along the same line onto the ring. Players outside are left alone, and a
            // player exactly on the spot has a zero direction and stays put.
            direction = player.Physics.CurrentDesiredPosition - GameGlobals.Pitch.GetPenaltyShotPosition(opposingTeam.IsLeftSide);
            distance = direction.magnitude;
            if (distance < m_penaltyRingRadius)
            {
                player.Physics.SetDesiredPosition(player.Physics.CurrentDesiredPosition 
                    + direction.normalized * (m_penaltyRingRadius - distance));
            }
        }

        //Other team
        foreach (Player player in opposingTeam.FieldPlayers)
        {
            direction = player.Physics.CurrentDesiredPosition - GameGlobals.Pitch.GetPenaltyShotPosition(opposingTeam.IsLeftSide);
            distance = direction.magnitude;
            if (distance < m_penaltyRingRadius)
            {
                player.Physics.SetDesiredPosition(player.Physics.CurrentDesiredPosition 
                    + direction.normalized * (m_penaltyRingRadius - distance));
            }
        }
    }

    public override void Deactivate()
    {
        InvokeActivateGameSequence();

        // Destroy takes effect at the end of the frame, unlike the DestroyImmediate used between
        // shootout kicks.
        Destroy(m_shooterAI);
        m_shooterAI = null;

        //Reset statuses
        m_params.Team.SetForbiddenArea();
        if(TeamManager.HasInstance)
        {
            TeamManager.Instance.GetOpposingTeam(m_params.Team).SetForbiddenArea();
        }
        
        if(PlayerController.HasInstance)
        {
            PlayerController.Instance.enabled = true;
        }

        if(CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = true;
        }

        if(GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.TurnChecksOnOff(true, true);
        }

        GameSession.IsGamePaused = false;

        m_cameraFollowScript.SetStateToNormalView();
        
        GameSettings.Current.usePenaltyNoise = false;

		UIPenaltyTapHelper.Hide ();
    }

    public override bool Run()
    {
        if(m_state == EState.WaitForPositions)
        {
            //Lock shooter positions
            m_shooter.Physics.SetDesiredPosition(m_shooter.Physics.CollisionPoint);
            
            if(!m_shooterAI.Run() && HasPlayersReachedPositions(false))
            {
                OnPositionsReached();
            }
        }
        else if (m_state == EState.WaitForDelay)
        {
            if(WaitForDelay())
            {
                m_state = EState.WaitForPlayer;
            }
        }
        else if (m_state == EState.WaitForPlayer)
        {
            if(!OnWaitForDecision())
            {
                //Take decision is done
                m_state = EState.Done;
            }
        }

        // Returns false once the decision is done, which ends this sequence.
        return !(m_state == EState.Done);
    }

    /// <summary>
    /// Resets the shared timer and the base state; PenaltyShootoutSequence calls it for its own
    /// delays, where only the timer reset matters.
    /// </summary>
    protected void GoToWait()
    {
        m_delayTimer = 0f;
        m_state = EState.WaitForDelay;
    }

    /// <summary>
    /// Returns true from the first call after the timer reaches 1 second and keeps doing so until
    /// GoToWait. At 60 frames per second, about 60 calls return false first.
    /// </summary>
    protected bool WaitForDelay()
    {
        if(m_delayTimer >= m_waitDelay)
        {
            return true;
        }
        else
        {
            m_delayTimer += Time.deltaTime;
            return false;
        }
    }

    protected virtual void OnPositionsReached()
    {
        //Setup shooting
        Vector2 ballTargetPos = m_params.Position;
        // The ball target sits one ball radius from the spot, at negative y when the shooter is on
        // the left side and at positive y otherwise.
        ballTargetPos.y += m_shooter.IsOnLeftSide ? -Ball.Instance.Radius : Ball.Instance.Radius;

        m_shooterAI.Setup(m_shooter, ballTargetPos);
        m_shooterAI.AICurveRange = m_aiCurveRange;
        
        Ball.Instance.TrySnatchBall(m_shooter);

        TimeHandler.UsePlayerMaxSpeed = false;

        GameGlobals.ResetTimeScale();

        InvokeDeactivateGameSequence();

        GoToWait();

        // The camera script is fetched on first use here; Deactivate calls it without a check and
        // relies on this having happened.
        if(!m_cameraFollowScript)
        {
            m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
        }

        m_cameraFollowScript.SetStateToPenaltyView(m_params.Position);

        if(OnShooterReady != null)
        {
            OnShooterReady();
        }
    }

    protected virtual bool OnWaitForDecision()
    {
        // Stays true while the shooter AI is still waiting to act; Run treats false as the end of
        // the decision.
        return m_shooterAI.WaitForAction();
    }

    /// <summary>
    /// Strict greater-than keeps the first player on ties, and only skills above 0 can be picked.
    /// </summary>
    private Player SelectShooter()
    {
        // Select highest skilled shooter
        int shootSkill = 0;
        Player shooter = null;
        foreach(Player player in m_params.Team.FieldPlayers)
        {
            if(player.ShootSkill > shootSkill)
            {
                shootSkill = player.ShootSkill;
                shooter = player;
            }
        }

        return shooter;
    }
}
