/*
 * Stages the walk-on before the match. Activate puts the ball on the centre spot and lines each
 * team up off the pitch's left edge. It disables every field player's PlayerAI and adds a
 * temporary StepwiseRunAI that heads for a walk-in point on that edge. It also picks the home
 * kick-off pair and pauses play with team AIs, player control and collision checks off. Run then
 * steps through TeamEnter, WaitForArrival, WaitForPositions and Done each frame, returning true
 * until every temporary AI reports it is finished. Deactivate restores control, destroys those AIs
 * and sets the time scale back to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using Velverix.Victory;

public class IntroSequence : Sequence
{
	public float m_teamEnterDelay = 2.0f;
	public float m_showOverlayDelay = 2.0f;
	/// <summary>
	/// Multiplied by TimeWarp to give the time scale set when the player taps.
	/// </summary>
	public float m_fastForwardSpeed = 2.0f;
	/// <summary>
	/// Gap along x between players in a team's starting line; with the default 2 and offset 10 they
	/// stand at xMin-10, xMin-12, xMin-14 and so on.
	/// </summary>
	public float m_playerSpacing = 2.0f;
	/// <summary>
	/// Vertical offset of each team's line from the pitch centre line: home sits below by this
	/// amount, away above.
	/// </summary>
	public float m_teamSpacing = 2.0f;
    /// <summary>
    /// How far left of the pitch's left bound the first player of each line is teleported.
    /// </summary>
    public float m_pitchXMinOffset = 10.0f;
    

    private enum EState
	{
		WaitForArrival,
		TeamEnter,
		WaitForPositions,
		Done
	}

	private EState m_state = EState.WaitForPositions;
	private float m_introSequenceTimer;
	/// <summary>
	/// Filled in Activate, driven by Run and destroyed in Deactivate.
	/// </summary>
	private List<StepwiseRunAI> m_tempAIs;
	private Player m_kickOffPlayer = null;
	private Player m_kickOffSupportPlayer = null;
	
	//Target position and camera
	private Vector2 m_walkInPoint = Vector2.zero;
    private CameraFollowTarget m_cameraFollowScript;

    public override Team GetTeamInControl()
    {
        if (m_kickOffPlayer == null)
            return null;
        return m_kickOffPlayer.Team;
    }

    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
	{
        Ball ball = Ball.Instance;

		m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
		Pitch pitch = GameGlobals.Pitch;
		Team teamHome = TeamManager.Instance.HomeTeam;
		Team teamAway = TeamManager.Instance.AwayTeam;

		m_introSequenceTimer = 0.0f;

		m_tempAIs = new List<StepwiseRunAI>();

        ball.SetPosition(GameGlobals.Pitch.CenterPoint, true);
		teamHome.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ball.BallCell);
		teamAway.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(ball.BallCell);

        float baseTeamPosX = pitch.Bounds.xMin - m_pitchXMinOffset;
		m_walkInPoint = new Vector2(pitch.Bounds.xMin, pitch.Bounds.center.y);
		Vector2[] path = { m_walkInPoint };

		// Each team is kept out of the other half; the kick-off pair below are then given the
		// argumentless SetForbiddenArea, after this call.
		teamHome.SetForbiddenArea(GameGlobals.Pitch.RightTeamHalf);
		teamAway.SetForbiddenArea(GameGlobals.Pitch.LeftTeamHalf);

		int i = 0;

		// The single-point path is pointed at the home row's y before the home AIs are set up, and
		// at the away row's y before the away loop.
		path[0].y = pitch.Bounds.center.y - m_teamSpacing;

		// The kick-off pair come from the home team: the player nearest the centre spot, then the
		// nearest one excluding him.
		m_kickOffPlayer = teamHome.FindClosestPlayer(GameGlobals.Pitch.CenterPoint, false, null, true, false);
		m_kickOffSupportPlayer = teamHome.FindClosestPlayer(GameGlobals.Pitch.CenterPoint, false, m_kickOffPlayer, true, false);
        // Example: centre (0,0) with the support player on the left side gives (3,-2); the support
        // runs there and the shooter, sent 1 unit left of centre, faces it.
        Vector2 lookDirectionForKickOffTeam = GameGlobals.Pitch.CenterPoint + new Vector2(3.0f, m_kickOffSupportPlayer.IsOnLeftSide ? -2.0f : 2.0f);
        

        m_kickOffPlayer.Physics.SetForbiddenArea();
        m_kickOffPlayer.Physics.SetDesiredPosition(GameGlobals.Pitch.CenterPoint - new Vector2(1.0f, 0.0f));
        m_kickOffPlayer.Physics.UpdateFacingDirection(lookDirectionForKickOffTeam);

        m_kickOffSupportPlayer.Physics.SetForbiddenArea();
        m_kickOffSupportPlayer.Physics.SetDesiredPosition(lookDirectionForKickOffTeam);

        foreach (Player player in teamHome.AllFieldPlayers)
		{
			player.PlayerAI.enabled = false;
			
			// Teleported rather than walked, so the line starts off the pitch at once; this
			// sequence does not run the AIs during TeamEnter, so the line holds until
			// m_teamEnterDelay has passed.
			player.Physics.Teleport(new Vector2(baseTeamPosX - m_playerSpacing * i, pitch.Bounds.center.y - m_teamSpacing));

			if (player.IsGoalKeeper)
			{
				// Goalkeepers get their own goal area centre as the desired position; home takes
				// the left goal, away the right.
				player.Physics.SetDesiredPosition(GameGlobals.Pitch.LeftGoal.GoalArea.center);
			}

			StepwiseRunAI ai = player.gameObject.AddComponent<StepwiseRunAI>();
			ai.Setup(player, path, false, true, false);
			m_tempAIs.Add(ai);

			i++;
		}

		Vector2 dir = Vector2.zero;
		float mag = 0.0f; 
		// Away players whose desired spot is inside the centre circle are pushed radially out to
		// its edge; with radius 9, a spot 5 units from centre moves 4 units outward. If that lands
		// within one bounding-box width of the closest teammate's spot, it moves two more widths.
		foreach (var player in teamAway.FieldPlayers)
		{
			dir = player.Physics.CurrentDesiredPosition - GameGlobals.Pitch.CenterPoint;
			mag = dir.magnitude;

			if (mag < GameGlobals.Pitch.CenterPointRadius)
			{
				Vector2 pushedDesiredPosition = player.Physics.CurrentDesiredPosition + dir.normalized * (GameGlobals.Pitch.CenterPointRadius - mag);
				Player closestPlayerToPos = teamAway.FindClosestPlayer(pushedDesiredPosition, false, player, true);

				if ((pushedDesiredPosition - closestPlayerToPos.Physics.CurrentDesiredPosition).magnitude < player.Physics.m_boundingBoxWidth)
				{
					pushedDesiredPosition += dir.normalized * (player.Physics.m_boundingBoxWidth * 2.0f);
				}

				player.Physics.SetDesiredPosition(pushedDesiredPosition);
			}
		}

		i = 0;

		path[0].y = pitch.Bounds.center.y + m_teamSpacing;

		foreach (Player player in teamAway.AllFieldPlayers)
		{
			player.PlayerAI.enabled = false;
			
			player.Physics.Teleport(new Vector2(baseTeamPosX - m_playerSpacing * i, pitch.Bounds.center.y + m_teamSpacing));

			if (player.IsGoalKeeper)
			{
				player.Physics.SetDesiredPosition(GameGlobals.Pitch.RightGoal.GoalArea.center);
			}

			StepwiseRunAI ai = player.gameObject.AddComponent<StepwiseRunAI>();
			ai.Setup(player, path, false, true, false);
			m_tempAIs.Add(ai);

			i++;
		}

		m_state = EState.TeamEnter;

		//Deactivate player control and AI
		TeamManager.Instance.DeactivateTeamAIs();
		PlayerController.Instance.enabled = false;
		CollisionChecker.Instance.enabled = false;

		//Pause game
		GameSession.IsGamePaused = true;
        
        // Subscribed here and removed in Deactivate, so taps only act while this sequence is
        // active.
        InputWrapper.EventTap += OnSimpleTap;

        if (m_cameraFollowScript != null)
        {
            m_cameraFollowScript.SetStateToArenaView(true);
        }
    }



    public override bool Run()
	{
		// Returns true, so the sequence keeps running while no TeamManager exists.
		if (!TeamManager.HasInstance)
			return true;
		
		if (m_state == EState.TeamEnter)
		{
			m_introSequenceTimer += Time.deltaTime;
			if (m_introSequenceTimer >= m_teamEnterDelay)
			{
				m_introSequenceTimer = 0.0f;
				m_state = EState.WaitForArrival;

                //Release camera
                m_cameraFollowScript.TargetTransform = null;
            }

		}
		else if (m_state == EState.WaitForArrival)
		{
			//Run ai
			foreach (StepwiseRunAI ai in m_tempAIs)
				ai.Run();

			//Timer
			m_introSequenceTimer += Time.deltaTime;
			// Once m_showOverlayDelay has passed the state moves on, with the timer set to the sum
			// of both delays.
			if (m_introSequenceTimer >= m_showOverlayDelay)
			{
				m_introSequenceTimer = m_teamEnterDelay + m_showOverlayDelay;
				m_state = EState.WaitForPositions;
			}

			// The exact zero check means the shooter only turns back toward the support player
			// when standing fully still, as after a collision.
			if (m_kickOffPlayer.Physics.Velocity.sqrMagnitude == 0.0f)
			{
				m_kickOffPlayer.Physics.UpdateFacingDirection(m_kickOffSupportPlayer.Physics.Position); //In case of collisions with other players
			}

			// Reaching positions only frees the camera here; the state change waits on the timer.
			if (HasPlayersReachedPositions(true))
			{
                //Free camera
                m_cameraFollowScript.TargetTransform = null;
              
            }
		}
		else if (m_state == EState.WaitForPositions)
		{
			bool allPlayersDone = true;
			foreach (StepwiseRunAI ai in m_tempAIs)
			{
				// StepwiseRunAI.Run returns true while a player is still moving, so one unfinished
				// AI keeps this state open.
				if (ai.Run())
					allPlayersDone = false;
			}

			//Face direction, could be kicked over
			if (m_kickOffPlayer.Physics.Velocity.sqrMagnitude == 0.0f)
			{
				m_kickOffPlayer.Physics.UpdateFacingDirection(m_kickOffSupportPlayer.Physics.Position);
			}

			if (allPlayersDone)
			{
				m_state = EState.Done;
			}
		}

		return m_state != EState.Done;
	}

	public override void Deactivate()
	{
        InputWrapper.EventTap -= OnSimpleTap;

        //Free camera
        m_cameraFollowScript.SetStateToNormalView();

		//Activate player control and AI
		ActivateControl();

		foreach (StepwiseRunAI ai in m_tempAIs)
		{
			Destroy(ai);
		}

		// Undoes any fast-forward set by OnSimpleTap.
		TimeHandler.SetTimeScale(1.0f);
		m_tempAIs = null;
	
	}

	private void OnSimpleTap(Gesture gesture)
	{
        if (Pause.IsGamePaused())
            return;

        // Tap skipping works only outside multiplayer.
        if (GameMode.mode == GameMode.EMode.Multiplayer)
            return;

        // Skipping jumps past TeamEnter and the overlay timer straight to waiting on the AIs, and
        // raises the time scale.
        m_state = EState.WaitForPositions;
        //Free camera
        m_cameraFollowScript.TargetTransform = null;

        TimeHandler.SetTimeScale(TimeWarp * m_fastForwardSpeed);
	}


}
