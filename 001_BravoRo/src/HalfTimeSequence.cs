/*
 * Plays half-time: both teams walk off to the left of the pitch, then sides are switched and the
 * players walk back to kick-off positions. Activate moves the camera to the arena view and, after
 * one second, ActivateRoutine gives each field player a temporary StepwiseRunAI in place of his
 * PlayerAI. Run drives those AIs through HavePlayersFinishedPath; once the walk-out and
 * m_runOutDelay are both done, PreparePitchEntry sets kick-off targets and sends the same players
 * back. Taps speed up time outside multiplayer, and Deactivate gives control back to PlayerAI,
 * removes the temporary AIs and resets the time scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HalfTimeSequence : Sequence
{
	/// <summary>
	/// Run acts only in WaitForWalkOut and WalkOutAgain; in any other state except Done it keeps
	/// returning true and does nothing.
	/// </summary>
	public enum EHalfTimeState
	{
		WaitForWalkOut,
        WalkOutAgain,
        WaitForTeamToEnter,
        WaitForWalkIn,
		Done,

        ShowAdvertisement
    }

	/// <summary>
	/// Gap along x between players in a walk-out line, while m_teamSpacing is how far each team's
	/// line sits above or below the pitch centre.
	/// </summary>
	public float m_playerSpacing = 2f;
	public float m_teamSpacing = 2f;
	/// <summary>
	/// Distance to the left of the pitch edge where the walk-out lines begin.
	/// </summary>
	public float m_pitchXMinOffset = 10f;

    public int m_minMatchesPlayedForAds = 6;

	/// <summary>
	/// Multiplied by TimeWarp when a tap speeds up the sequence.
	/// </summary>
	public float m_fastForwardSpeed = 2f;

	private float m_sequenceTimer;

	private EHalfTimeState m_state;

	private CameraFollowTarget m_cameraFollowScript;

	private List<StepwiseRunAI> m_tempAIs;

	private Player m_kickOffPlayer;
	private Player m_kickOffSupportPlayer;

    /// <summary>
    /// Countdown copied from m_runOutDelay in Activate; the walk-out cannot end before it reaches
    /// zero, even if every path is finished.
    /// </summary>
    private float m_runDelay;

	public float m_runOutDelay = 2f;

	public EHalfTimeState State
	{
		get 
		{
			return m_state;
		}
	}

    public override Team GetTeamInControl()
    {
        // Null until PreparePitchEntry picks the kick-off player.
        if (m_kickOffPlayer == null)
        {
            return null;
        }
        return m_kickOffPlayer.Team;
    }

    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
	{
		m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();

		Ball.Instance.ReleaseBall();
		GameGlobals.BallOut.TurnChecksOnOff(false, true, true);

        m_runDelay = m_runOutDelay;

		DeactivateControl();

		StartCoroutine(ActivateRoutine());

		m_state = EHalfTimeState.WaitForWalkOut;

        GameSession.IsGamePaused = true;

		InputWrapper.EventTap += OnSimpleTap;
	}

	private IEnumerator ActivateRoutine()
	{
		if (Camera.main != null)
		{
			if (m_cameraFollowScript == null)
			{
				m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
			}
			if (m_cameraFollowScript != null)
			{
				m_cameraFollowScript.SetStateToArenaView(false);
			}
		}

		// Waits one second after the camera change before any player starts walking; until then
		// m_tempAIs is null, so Run cannot finish the walk-out.
		yield return new WaitForSeconds(1f);
		
		SetupTempAIs();
	}

	private void SetupTempAIs()
	{
        var pitch = GameGlobals.Pitch;

		// Example: xMin -50 with offset 10 gives -60, so with spacing 2 the players stand at x
		// -60, -62, -64 and so on, at y centre-2 for away and centre+2 for home.
		float xOffset = pitch.Bounds.xMin - m_pitchXMinOffset;
		Vector2 startPos = new Vector2(pitch.Bounds.xMin, pitch.Bounds.center.y);
		Vector2 finalPosition = Vector2.zero;

		Vector2[] path = new Vector2[2];
		// Set the starting position
		startPos.y = pitch.Bounds.center.y - m_teamSpacing;
		path[0] = startPos;

		var awayTeam = TeamManager.Instance.AwayTeam;
		var homeTeam = TeamManager.Instance.HomeTeam;

		int index = 0;

		// A new list is made on each call, so the call from PreparePitchEntry replaces the
		// walk-out AIs in the list.
		m_tempAIs = new List<StepwiseRunAI>();

		foreach (var player in awayTeam.AllFieldPlayers)
		{
			// Disabled so that only the temporary AI moves the player; Deactivate turns it back
			// on.
			player.PlayerAI.enabled = false;

			finalPosition = 
				new Vector2(
					xOffset - 
					m_playerSpacing * index, 
					pitch.Bounds.center.y - m_teamSpacing);

			path[1] = finalPosition;

			var stepWiseRuns = player.gameObject.AddComponent<StepwiseRunAI>();
			stepWiseRuns.Setup(player, path, false);

			m_tempAIs.Add(stepWiseRuns);

			++index;
		}

		index = 0;
		startPos.y = pitch.Bounds.center.y + m_teamSpacing;
		path[0] = startPos;

		foreach (var player in homeTeam.AllFieldPlayers)
		{
			player.PlayerAI.enabled = false;

			finalPosition =
				new Vector2(
					xOffset -
					m_playerSpacing * index,
					pitch.Bounds.center.y + m_teamSpacing);

			path[1] = finalPosition;

			var stepWiseRuns = player.gameObject.AddComponent<StepwiseRunAI>();
            stepWiseRuns.Setup(player, path, false);

			m_tempAIs.Add(stepWiseRuns);

			++index;
		}
	}

	public override void Deactivate()
	{
		InputWrapper.EventTap -= OnSimpleTap;

		if (m_cameraFollowScript != null)
		{
			m_cameraFollowScript.TargetTransform = null;
		}

		try
		{
			foreach (var ai in m_tempAIs)
			{
				// Logged rather than thrown, so an error in this cleanup does not stop the rest of
				// Deactivate.
				ai.gameObject.GetComponent<PlayerAI>().enabled = true;
				GameObject.Destroy(ai);
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError("Got rare half time crash! Error: " + e.ToString());
		}

		// Undoes any fast-forward set by OnSimpleTap.
		TimeHandler.SetTimeScale(1);

		m_tempAIs = null;
	}

	public override bool Run()
	{
        if (!TeamManager.HasInstance)
        {
            return true;
        }

        m_sequenceTimer += Time.deltaTime;

		switch(m_state)
		{
			case EHalfTimeState.WaitForWalkOut:
				{
                    if (m_kickOffPlayer != null && m_kickOffPlayer.Physics != null)
                    {
                        // Once the kick-off player stops, he is turned to face his support player.
                        if (m_kickOffPlayer.Physics.Velocity.sqrMagnitude == 0f)
                        {
                            m_kickOffPlayer.Physics.UpdateFacingDirection(m_kickOffSupportPlayer.Physics.Position);
                        }
                    }

                    m_runDelay -= Time.deltaTime;

                    if (m_runDelay <= 0f && HavePlayersFinishedPath())
					{
                        m_state = EHalfTimeState.ShowAdvertisement;
                        ShowAdvertisement();
					}
				}
				break;
            case EHalfTimeState.WalkOutAgain:
                {
                    if (m_kickOffPlayer != null && m_kickOffPlayer.Physics != null)
                    {
                        if (m_kickOffPlayer.Physics.Velocity.sqrMagnitude == 0f)
                        {
                            m_kickOffPlayer.Physics.UpdateFacingDirection(m_kickOffSupportPlayer.Physics.Position);
                        }
                    }

                    if (HavePlayersFinishedPath())
                    {
                        m_cameraFollowScript.TargetTransform = null;

                        // Also needs the kick-off positions set in PreparePitchEntry to be reached
                        // before the camera goes back to normal view and the sequence ends.
                        if (HasPlayersReachedPositions(true))
                        {
                            if (m_cameraFollowScript != null)
                            {
                                m_cameraFollowScript.SetStateToNormalView();
                            }

                            m_state = EHalfTimeState.Done;
                        }
                    }
                }
                break;
		}

        return m_state != EHalfTimeState.Done;

    }

    private void ShowAdvertisement()
    {
        m_state = EHalfTimeState.WalkOutAgain;

        PreparePitchEntry();
    }

    private void PreparePitchEntry()
    {
        Ball.Instance.SetPosition(GameGlobals.Pitch.CenterPoint, true);
        // Sides are switched before any targets are set, so the desired positions and goal areas
        // below use the second-half layout.
        TeamManager.Instance.SwitchSides();

        m_cameraFollowScript.TargetTransform = null;

        Pitch pitch = GameGlobals.Pitch;

        Vector2 startPos = new Vector2(pitch.Bounds.xMin, pitch.Bounds.center.y);
        Vector2[] path = new Vector2[1];

        Team homeTeam = TeamManager.Instance.GetTeam(true);
        Team awayTeam = TeamManager.Instance.GetTeam(false);

        // Keeps each team inside its own half for the kick-off.
        homeTeam.SetForbiddenArea(GameGlobals.Pitch.RightTeamHalf);
        awayTeam.SetForbiddenArea(GameGlobals.Pitch.LeftTeamHalf);
        homeTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
        awayTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
        
        // The second search leaves out the kick-off player, so the support player is the next
        // closest to the centre.
        m_kickOffPlayer = homeTeam.FindClosestPlayer(GameGlobals.Pitch.CenterPoint, false, null, true);
        m_kickOffSupportPlayer = homeTeam.FindClosestPlayer(GameGlobals.Pitch.CenterPoint, false, m_kickOffPlayer, true);

        // Point 3 units along x from the centre and 2 units up or down depending on the support
        // player's side; the support player runs to it and the kick-off player faces it.
        var direction = GameGlobals.Pitch.CenterPoint + new Vector2(3.0f, m_kickOffSupportPlayer.IsOnLeftSide ? -2 : 2);

        // Forbidden areas are cleared for these two players so they can stand on the centre spot.
        m_kickOffPlayer.Physics.SetForbiddenArea(null);
        m_kickOffPlayer.Physics.SetDesiredPosition(GameGlobals.Pitch.CenterPoint - new Vector2(1f,0f), false);
        m_kickOffPlayer.Physics.UpdateFacingDirection(direction);

        m_kickOffSupportPlayer.Physics.SetForbiddenArea(null);
        m_kickOffSupportPlayer.Physics.SetDesiredPosition(direction, false);

        var dirHomeCheck = Vector2.zero;
        float radiusHomeCheck = 0f;

        foreach (var player in awayTeam.FieldPlayers)
        {
            dirHomeCheck = player.Physics.CurrentDesiredPosition - GameGlobals.Pitch.CenterPoint;
            radiusHomeCheck = dirHomeCheck.magnitude;

            // Away players whose target lies inside the centre circle are pushed out along the
            // same line to its edge; for example, radius 9 and distance 4 move the target 5 units
            // further out.
            if (radiusHomeCheck < GameGlobals.Pitch.CenterPointRadius)
            {
                var dest = player.Physics.CurrentDesiredPosition + (dirHomeCheck.normalized * (GameGlobals.Pitch.CenterPointRadius - radiusHomeCheck));

                var closest = awayTeam.FindClosestPlayer(dest, false, player, true);
                // If the pushed target is within one bounding-box width of the nearest teammate's
                // target, it moves out by another two widths.
                if ((dest - closest.Physics.CurrentDesiredPosition).magnitude < player.Physics.m_boundingBoxWidth)
                {
                    dest = dest + (dirHomeCheck.normalized * (player.Physics.m_boundingBoxWidth * 2));
                }

                player.Physics.SetDesiredPosition(dest, false);
            }
        }

        SetupTempAIs();

        foreach (var ai in m_tempAIs)
        {
            if (ai.Player.IsOnLeftSide)
            {
                startPos.y = pitch.Bounds.center.y - m_teamSpacing;
            }
            else
            {
                startPos.y = pitch.Bounds.center.y + m_teamSpacing;
            }

            path[0] = startPos;

            // Goalkeepers are given their goal-area centre as the target, on the side they hold
            // after the switch.
            if (ai.Player.IsGoalKeeper)
            {
                ai.Player.Physics.SetDesiredPosition(ai.Player.IsOnLeftSide ? pitch.LeftGoal.GoalArea.center :
                        pitch.RightGoal.GoalArea.center, false);
            }

            ai.SetNewPath(path, true);
        }
    }

	private bool HavePlayersFinishedPath()
	{
		if (m_tempAIs == null)
		{
			return false;
		}

		bool finished = true;

		foreach (StepwiseRunAI aiController in m_tempAIs)
		{
			// Every AI's Run is called on each check, so all of them advance even after one
			// reports that it is still running.
			if (aiController.Run())
			{
				finished = false;
			}
		}

		return finished;
	}

	private void OnSimpleTap(Gesture gesture)
	{
        if (Pause.IsGamePaused() || (GameMode.mode == GameMode.EMode.Multiplayer))
        {
            return;
        }

        // Example: TimeWarp 1 with a fast-forward speed of 2 plays the sequence at double speed.
        TimeHandler.SetTimeScale(TimeWarp * m_fastForwardSpeed);
	}
}
