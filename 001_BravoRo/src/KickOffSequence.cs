/*
 * Restarts play from the centre spot. Activate picks the kicking team and places the ball on the
 * centre spot. It chooses the shooter and a support player from that team, gives the shooter a
 * KickOffAI and moves opponents out of the centre circle, then pauses play with control off. Run
 * advances WaitForPositions, WaitForShooter, WaitForPlayer and Done: players walk into place while
 * the camera settles, the shooter gets the ball and the support player a TemporaryPlayerAI, then
 * the KickOffAI decides the kick. Deactivate destroys both temporary AIs, resets forbidden areas,
 * re-enables control and collision checks, unpauses and starts a routine that cancels a queued
 * first-time hold pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velverix.Utilities;
using UnityEngine;

public class KickOffSequence : Sequence
{
	/// <summary>
	/// Raised with the shooter once he stands ready at the ball.
	/// </summary>
	public static Action<Player> OnPlayerInPosition = null;

	private enum EState
	{
		WaitForPositions,
		WaitForShooter,
		WaitForPlayer,
		Done
	}

	private EState m_state = EState.WaitForShooter;
	private Team m_team;
	private Player m_player;
	private Player m_supportPlayer;
	private KickOffAI m_eventAI;
	private TemporaryPlayerAI m_supportAI;
	private CameraFollowTarget m_cameraFollowScript;
	/// <summary>
	/// Seconds WaitForShooter waits before polling the two AIs; Activate sets it to 1.
	/// </summary>
	private float m_wait;

	/// <summary>
	/// Activate overwrites this with the pitch's centre circle radius before SetupForbiddenAreas
	/// reads it.
	/// </summary>
	private float m_centerRingradius = 9.0f;

    public override Team GetTeamInControl()
    {
        if (m_team == null)
        {
            return null;
        }
        return m_team;
    }

    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
	{
        Ball ball = Ball.Instance;
        m_isRegularSequence = false;
        
        m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();

        TeamAndPositionParams teamAndPosition = null;
        // In multiplayer the left team kicks off if nobody has scored yet, otherwise the opponent
        // of the last scorer does.
        if (GameMode.IsMultiplayer())
        {
            Team teamScored = GameSession.Stats.GetLastTeamScoring();

            if (teamScored == null)
                teamAndPosition = new TeamAndPositionParams(TeamManager.Instance.GetTeam(true), GameGlobals.Pitch.CenterPoint);
            else
            {
                Team opposingTeam = TeamManager.Instance.GetOpposingTeam(teamScored);
                teamAndPosition = new TeamAndPositionParams(opposingTeam, GameGlobals.Pitch.CenterPoint);
            }
        }
        else
        {
            // Offline, a game clock of exactly zero gives the kick-off to the left team; after
            // that it goes to the team on the side opposite the last scorer.
            if (GameSession.GameTimeSeconds == 0.0f)
                teamAndPosition = new TeamAndPositionParams(TeamManager.Instance.GetTeam(true), GameGlobals.Pitch.CenterPoint);
            else
                teamAndPosition = new TeamAndPositionParams(TeamManager.Instance.GetTeam(!GameSession.Stats.GetLastTeamScoring().IsLeftSide), GameGlobals.Pitch.CenterPoint);
        }
        m_team = teamAndPosition.Team;

        m_centerRingradius = GameGlobals.Pitch.CenterPointRadius;

        ball.ReleaseBall();
        ball.SetPosition(teamAndPosition.Position, true);

        Team leftTeam = TeamManager.Instance.GetTeam(true);
        Team rightTeam = TeamManager.Instance.GetTeam(false);

        // Pending receivers on both teams are cleared before desired positions are rebuilt from
        // the ball's cell.
        leftTeam.SetReceiver(null, null, null);
        rightTeam.SetReceiver(null, null, null);

        leftTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
        rightTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(Ball.Instance.BallCell);

        //Choose shooter and support player
        m_player = m_team.FindClosestPlayer(ball.Position, false, null, true, false);
        // The KickOffAI first walks the shooter to 1 unit left of centre; SetupKickoffPlayers
        // later re-targets it to 0.25 units left.
        m_eventAI = m_player.gameObject.AddComponent<KickOffAI>();
		m_eventAI.Setup(m_player, GameGlobals.Pitch.CenterPoint - new Vector2(1.0f, 0.0f));

		// The support player is the next closest teammate, excluding the shooter.
		m_supportPlayer = m_team.FindClosestPlayer(ball.Position, false, m_player, true, false);

		// Comes after desired positions are rebuilt, because it reads and pushes the opponents'
		// CurrentDesiredPosition.
		SetupForbiddenAreas(leftTeam, rightTeam);

		// Example: centre (0,0) with the support player on the left side gives (3,-2); the support
		// player runs there and the shooter faces it.
		Vector2 lookDirectionForKickOffTeam = GameGlobals.Pitch.CenterPoint + new Vector2(3.0f, m_supportPlayer.IsOnLeftSide ? -2.0f : 2.0f);

		m_player.Physics.SetForbiddenArea();
		m_player.Physics.SetDesiredPosition(GameGlobals.Pitch.CenterPoint - new Vector2(1.0f, 0.0f));
		m_player.Physics.UpdateFacingDirection(lookDirectionForKickOffTeam);

		m_supportPlayer.Physics.SetForbiddenArea();
		m_supportPlayer.Physics.SetDesiredPosition(lookDirectionForKickOffTeam);

		m_state = EState.WaitForPositions;

        DeactivateControl();

		GameSession.IsGamePaused = true;

        m_cameraFollowScript.SetStateToNormalView();
        // Caps camera speed during the kick-off; Deactivate lifts the cap to float.MaxValue.
        m_cameraFollowScript.SpeedScaleMax = 2.0f;

        m_wait = 1;
    }

	public override void Deactivate()
	{
		Destroy(m_eventAI);
		Destroy(m_supportAI);
		m_eventAI = null;
		m_supportAI = null;

		//Notify listeners
		InvokeActivateGameSequence();

		//Hard reset to normal, otherwise strange things happen
		TimeHandler.SetTimeScale(1.0f);

		// Each manager is checked before use, so Deactivate still completes when one no longer
		// exists.
		if (TeamManager.HasInstance)
		{
			Team leftTeam = TeamManager.Instance.GetTeam(true);
			Team rightTeam = TeamManager.Instance.GetTeam(false);

			// The half-pitch limits from SetupForbiddenAreas are followed by the argumentless
			// SetForbiddenArea, and desired positions are recomputed from the ball's cell.
			leftTeam.SetForbiddenArea();
			rightTeam.SetForbiddenArea();

            Ball ball = Ball.Instance;

			leftTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ball.BallCell);
			rightTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ball.BallCell);
		}

		if (PlayerController.HasInstance)
		{
			PlayerController.Instance.enabled = true;
			Coroutiner.StartRoutine(BlockFirstTimePassRoutine());
		}

		if (CollisionChecker.HasInstance)
			CollisionChecker.Instance.enabled = true;

        if (GameGlobals.BallOut != null)
            GameGlobals.BallOut.TurnChecksOnOff(true, true, true);

        controlledPlayers.Clear();

        GameSession.IsGamePaused = false;
        m_cameraFollowScript.SpeedScaleMax = float.MaxValue;
    }

    /// <summary>
    /// While the ball stays loose, checks once per frame whether the controller's last queued
    /// special action is a first-time hold pass; if it is, the routine clears it and stops. It also
    /// ends as soon as the ball is no longer loose.
    /// </summary>
    private IEnumerator BlockFirstTimePassRoutine()
    {
        var ball = Ball.Instance;
        while (ball.IsLoose)
        {
            if (PlayerController.Instance.LastFutureSpecialAction == PlayerController.EActionType.FirstTimeHoldPass)
            {
                PlayerController.Instance.ClearSpecialAction();
                break;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    private void SetupForbiddenAreas(Team leftTeam, Team rightTeam)
	{
		leftTeam.SetForbiddenArea(GameGlobals.Pitch.RightTeamHalf);
		rightTeam.SetForbiddenArea(GameGlobals.Pitch.LeftTeamHalf);

		Vector2 dir = Vector2.zero;
		float mag = 0.0f;
		// Only the non-kicking team is moved: when the kicking team is on the left, the right
		// team's players are checked, and the other way round.
		var teamToIterate = m_team.IsLeftSide ? rightTeam.FieldPlayers : leftTeam.FieldPlayers;
		foreach (var player in teamToIterate)
		{
			dir = player.Physics.CurrentDesiredPosition - GameGlobals.Pitch.CenterPoint;
			mag = dir.magnitude;

			// Example: radius 9 and a desired spot 5 units from centre gives a push of 4 along the
			// same direction, onto the circle's edge. A spot exactly on the centre has a zero
			// direction, whose normalized vector is zero, so it gets no push.
			if (mag < m_centerRingradius)
			{
				Vector2 pushedDesiredPosition = player.Physics.CurrentDesiredPosition + dir.normalized * (m_centerRingradius - mag);

				var closestPlayerToPos = m_team.IsLeftSide ? rightTeam.FindClosestPlayer(pushedDesiredPosition, false, player, true) : leftTeam.FindClosestPlayer(pushedDesiredPosition, false, null, true);

				// If the pushed spot lies within one bounding-box width of the nearest player's
				// desired spot, it moves two more widths outward.
				if ((pushedDesiredPosition - closestPlayerToPos.Physics.CurrentDesiredPosition).magnitude < player.Physics.m_boundingBoxWidth)
				{
					pushedDesiredPosition += dir.normalized * (player.Physics.m_boundingBoxWidth * 2.0f);
				}

				player.Physics.SetDesiredPosition(pushedDesiredPosition);
			}
		}
	}

	public override bool Run()
	{
		if (!TeamManager.HasInstance)
			return true;
		
		if (m_state == EState.WaitForPositions)
		{
			//Face direction, could be kicked over
			if (m_player.Physics.Velocity.sqrMagnitude == 0.0f)
			{
				m_player.Physics.UpdateFacingDirection(m_supportPlayer.Physics.Position); //In case of collisions with other players
			}

			//Wait for arrival
			if (m_eventAI.Run() == false && HasPlayersReachedPositions(false))
			{
				// The KickOffAI must have arrived and players must have reached their positions;
				// with a camera present it must also have stopped zooming and reached its target,
				// so the kick-off waits for the view to settle.
				if (m_cameraFollowScript != null)
				{
					if (m_cameraFollowScript.IsZooming == false && m_cameraFollowScript.IsAtTargetPosition)
					{
						OnPositionsReached();
					}
				}
				else
				{
					OnPositionsReached();
				}
			}
		}
		else if (m_state == EState.WaitForShooter)
		{
			// A single & binds before &&, so once m_wait has run out both AIs' Run is called every
			// frame, and the shooter is released only when both return false.
			m_wait -= Time.deltaTime;

			if (m_wait <= 0.0f && m_eventAI.Run() == false & m_supportAI.Run() == false)
				OnShooterInPosition();
		}
		else if (m_state == EState.WaitForPlayer)
		{
            // While an OnWaitingForReady handler returns true, the sequence stays in this state
            // without asking the KickOffAI.
            if (OnWaitingForReady != null && OnWaitingForReady(0))
                return true;

            //Wait for decision
            bool kickOffDone = OnWaitForDecision() == false;

			// OnWaitForDecision returns true while the KickOffAI is still waiting, so a false
			// result ends the sequence.
			if (kickOffDone)
			{
				m_state = EState.Done;
			}
		}

		return m_state != EState.Done;
	}

	protected virtual void OnPositionsReached()
	{
		SetupKickoffPlayers();
		InvokeDeactivateGameSequence();
		m_state = EState.WaitForShooter;
	}

	private void SetupKickoffPlayers()
	{
		// Same offset as in Activate, but measured from the ball's current position.
		Vector2 lookDirectionForKickOffTeam = Ball.Instance.Position + new Vector2(3.0f, m_supportPlayer.IsOnLeftSide ? -2.0f : 2.0f);

		m_supportAI = m_supportPlayer.gameObject.AddComponent<TemporaryPlayerAI>();
		m_supportAI.Setup(m_supportPlayer, lookDirectionForKickOffTeam);

		m_supportPlayer.Physics.SetForbiddenArea();
		m_supportPlayer.Physics.SetDesiredPosition(lookDirectionForKickOffTeam);

		// Re-targets the shooter to 0.25 units left of centre, closer to the ball than the
		// Activate target.
		m_eventAI.Setup(m_player, GameGlobals.Pitch.CenterPoint - new Vector2(0.25f, 0.0f));
		m_eventAI.SupportPlayer = m_supportPlayer;
		m_player.Physics.UpdateFacingDirection(lookDirectionForKickOffTeam);

		// Possession is assigned here, and OnShooterInPosition later calls TrySnatchBall for the
		// same player.
		Ball.Instance.AssignPlayerInPossession(m_player);
	}

	protected virtual void OnShooterInPosition()
	{
		Ball.Instance.TrySnatchBall(m_player);
		m_state = EState.WaitForPlayer;
		if (OnPlayerInPosition != null)
			OnPlayerInPosition(m_player);

		// In about a quarter of kick-offs the KickOffAI's support player switches to the nearest
		// teammate in the direction of GoalCenterPos, when one is found.
		if(UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f)
		{
			Player closestPlayerToGoal = m_player.Team.FindClosestPlayerInDirection(m_player, (m_player.Team.GoalCenterPos - m_player.Physics.Position).normalized);
			if (closestPlayerToGoal != null)
				m_eventAI.SupportPlayer = closestPlayerToGoal;
		}

		if (m_supportPlayer != null)
		{
			// The shooter still faces the original support player, even if the KickOffAI's support
			// player was switched above.
			m_player.Physics.UpdateFacingDirection(m_supportPlayer.Physics.Position);
		}

        if (OnReady != null)
            OnReady(0);
    }

	protected virtual bool OnWaitForDecision()
	{
		return m_eventAI.WaitForAction();
	}
}
