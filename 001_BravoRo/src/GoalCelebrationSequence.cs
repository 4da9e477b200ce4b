/*
 * Runs the goal celebration, in which the player held as GoalShooter and a random number of his
 * nearest teammates run across the pitch with goal-run animations until a timer runs out or the
 * screen is tapped. Activate chooses the runners through SetCelebratoryCharacter, hooks each one's
 * animation override and the tap listener, and points the camera at the shooter. Each frame, Run
 * sends the shooter to a point toward one side line and turns him back when he arrives, while the
 * teammates trail behind him at fixed offsets. PostponeSequence unhooks the overrides and
 * ResumeSequence hooks them again; Deactivate unhooks everything, stops the runners and empties
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using System.Linq;

public class GoalCelebrationSequence : PostponableSequence
{
    private enum EState
    {
        // Run to celebrate position
        WaitForCelebrationRun,

		// Wait before ending celebration
		WaitForCelebrationDelay,
		Done
    }

    /// <summary>
    /// Seconds spent in WaitForCelebrationRun; Run ends the run once it reaches
    /// m_celebrationRunDelay.
    /// </summary>
    private float m_celebrationCounter = 0;

    public float m_celebrationRunDelay = 10f;

    /// <summary>
    /// Bounds for the random teammate count; Random.Range on ints excludes the maximum, so 1 and 5
    /// give 1 to 4 teammates.
    /// </summary>
    public int m_teamMatesMin = 1;
    public int m_teamMatesMax = 5;

    public int m_minMatchesPlayedForAds = 6;

	private EState m_state;
	private GoalCelebrationParams m_params;

    /// <summary>
    /// One entry per runner, with the shooter first: x and y hold the run direction, while z and w
    /// hold that runner's random offset factors used in Run.
    /// </summary>
    private List<KeyValuePair<Player, Vector4>> m_celebratoryCharacters = new List<KeyValuePair<Player, Vector4>>();

    /// <summary>
    /// Last goal-run animation chosen for each UI player, so east or west facing keeps the previous
    /// north or south clip.
    /// </summary>
    private Dictionary<UIPlayer, UIPlayer.EAnimation> m_lastValidAnimation = new Dictionary<UIPlayer, UIPlayer.EAnimation>();

	private CameraFollowTarget m_cameraFollowScript;

    public override Team GetTeamInControl()
    {
        // Returns the shooter's team, which after the swap in Activate is the team opposite
        // m_params.Team.
        if (m_params.GoalShooter == null)
        {
            return null;
        }
        return m_params.GoalShooter.Team;
    }

    public override void Activate(bool wasReactivated, SequenceParams data)
	{
        m_postponable = true;

        m_params = data as GoalCelebrationParams;

        // Switch goal shooter to other team if same as goal scoring team
        if (m_params.GoalShooter.Team == m_params.Team)
        {
            // Looks for the nearest player of the opposing team, so the shooter always ends up on
            // the other team from m_params.Team.
            m_params.GoalShooter = TeamManager.Instance.GetOpposingTeam(m_params.Team).FindClosestPlayer(m_params.GoalShooter.Physics.Position, false, null, false, false);
        }

        DeactivateControl();

        m_celebrationCounter = 0;

        // Prepare teams for restart
        m_params.Team.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(PitchPositionHelper.GetBallCell(GameGlobals.Pitch.CenterPoint));
        m_params.GoalShooter.Team.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(PitchPositionHelper.GetBallCell(GameGlobals.Pitch.CenterPoint));

        // Cleared before any runner is hooked, so no animation is left over from an earlier
        // celebration.
        m_lastValidAnimation.Clear();

        SetCelebratoryCharacter(m_params.GoalShooter);

        var closest = m_params.GoalShooter.Team.GetClosestPlayers(m_params.GoalShooter);

        // For example, a roll of 3 with only two nearby teammates gives 2, and an empty list gives
        // 0.
        int characterCount = Mathf.Min(UnityEngine.Random.Range(m_teamMatesMin, m_teamMatesMax), closest.Count);
        for (int i = 0; i < characterCount; i++)
        {
            SetCelebratoryCharacter(closest[i]);
        }

        // Add tap listener
        EasyTouch.On_SimpleTap += OnSimpleTap;

        GameSession.IsGamePaused = true;

        m_state = EState.WaitForCelebrationRun;

		if (m_cameraFollowScript == null)
		{
			m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
		}

		m_cameraFollowScript.SetStateToGoalView();
		m_cameraFollowScript.TargetTransform = m_params.GoalShooter.transform;
	}

    public override void Deactivate()
	{
        m_celebrationCounter = 0;

		ActivateControl();

		GameGlobals.ResetTimeScale();

        foreach (var character in m_celebratoryCharacters)
        {
            // Each runner is stopped and its animation refreshed without the override, so it does
            // not keep playing the goal-run clip.
            character.Key.Stop(false);

            var uiPlayer = character.Key.GetComponent<UIPlayer>();
            uiPlayer.EventAnimationOverride -= this.OnOverridePlayerAnimation;
            uiPlayer.UpdateAnimation(true);
        }

        // Emptied so that the next Activate starts with only its own runners.
        m_celebratoryCharacters.Clear();
		
		EasyTouch.On_SimpleTap -= OnSimpleTap;
	}

    public override PostponedSequenceState PostponeSequence()
    {
        // Keeps the list filled, unlike Deactivate, so that ResumeSequence can hook the same
        // runners again.
        foreach (var character in m_celebratoryCharacters)
        {
            character.Key.Stop(false);

            var uiPlayer = character.Key.GetComponent<UIPlayer>();
            uiPlayer.EventAnimationOverride -= this.OnOverridePlayerAnimation;
            uiPlayer.UpdateAnimation(true); ;
        }

        return base.PostponeSequence();
    }

    public override void ResumeSequence()
    {
        foreach (var character in m_celebratoryCharacters)
        {
            var uiPlayer = character.Key.GetComponent<UIPlayer>();
            uiPlayer.EventAnimationOverride += this.OnOverridePlayerAnimation;
            uiPlayer.UpdateAnimation(true);
        }

        base.ResumeSequence();
    }

    private void SetCelebratoryCharacter(Player player)
    {
        var runDirection = new Vector4(1f, 0f, 0f, 0f);
        // Range(0,100) returns 0 to 99, so 51 to 99 flips the run to the negative x direction, a
        // chance of 49 in 100.
        if (UnityEngine.Random.Range(0, 100) > 50)
        {
            runDirection = -runDirection;
        }

        var desiredPos = CalculateDesiredCelebrationPosition(player, runDirection);
        
        // Gives the shooter his first target; in Run the teammates' targets are replaced every
        // frame.
        player.Physics.SetDesiredPosition(desiredPos, false);
       
        var uiPlayer = player.GetComponent<UIPlayer>();
        uiPlayer.EventAnimationOverride += this.OnOverridePlayerAnimation;

        // Adds z in [-1.5,1.5] and w in [1,2], which Run multiplies by the list index to spread
        // the teammates behind the shooter.
        runDirection = new Vector4(runDirection.x, runDirection.y, UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(1.0f, 2.0f));

        m_celebratoryCharacters.Add(new KeyValuePair<Player, Vector4>(player, runDirection));
    }

    /// <summary>
    /// The Vector4 argument converts to Vector2, so only the x and y direction count here.
    /// </summary>
    private Vector2 CalculateDesiredCelebrationPosition(Player player, Vector2 runDirection)
    {
        float distance = 0f;
        if (runDirection.x > 0f)
        {
            distance = GameGlobals.Pitch.Bounds.xMax - player.Physics.Position.x;
        }
        else
        {
            distance = player.Physics.Position.x - GameGlobals.Pitch.Bounds.xMin;
        }


        // Example: xMax 50, player at x 10, running +x gives a distance of 40, which becomes 20 to
        // 28, so the target x lands between 30 and 38.
        distance *= UnityEngine.Random.Range(0.5f, 0.7f);

        var desiredPos = player.Physics.Position + runDirection * distance;
        // The direction has no y part, so only this clamp can change y and keep the target inside
        // the scaled pitch height.
        desiredPos.y = Mathf.Clamp(desiredPos.y, GameGlobals.Pitch.Bounds.yMin * 1.05f, GameGlobals.Pitch.Bounds.yMax * 0.95f);

        return desiredPos;
    }

    #region EventAI

    public override bool Run()
	{
		switch(m_state)
		{
			case EState.WaitForCelebrationRun:
				{
					m_celebrationCounter += Time.deltaTime;

                    var offset = Vector2.zero;

                    for (int i = 0; i < m_celebratoryCharacters.Count; i++)
                    {
                        var data = m_celebratoryCharacters[i];

                        var playerMovement = data.Key.Physics;

                        // The shooter, at index 0, keeps his own target, while each teammate's
                        // target is rebuilt every frame from the shooter's current position.
                        if (data.Key != m_params.GoalShooter)
                        {
                            offset.y = i * data.Value.z;
                            offset.x = i * data.Value.w;

                            // Example: index 2 with z 1 and w 1.5 gives an offset of (3, 2) added
                            // to a point one unit behind the shooter's facing.
                            var desiredPos = -m_params.GoalShooter.FacingDirection + offset + m_params.GoalShooter.Physics.Position;

                            playerMovement.SetDesiredPosition(desiredPos, false);
                        }

                        var isStillRunning = playerMovement.RunTowardsDesiredPosition(1f);

                        // Once the scorer reaches his target (RunTowardsDesiredPosition returns
                        // false), his direction is flipped and a new target set.
                        if (!isStillRunning && data.Key == m_params.GoalShooter)
                        {
                            // A KeyValuePair is immutable, so the entry is replaced to store the
                            // flipped direction before the new target toward the opposite side is
                            // worked out.
                            m_celebratoryCharacters[i] = new KeyValuePair<Player, Vector4>(data.Key, new Vector4(-data.Value.x, - data.Value.y, data.Value.z, data.Value.w));
                            data = m_celebratoryCharacters[i];
                            data.Key.Physics.SetDesiredPosition(CalculateDesiredCelebrationPosition(data.Key, data.Value), false);
                        }
                    }

                    if (m_celebrationCounter >= m_celebrationRunDelay)
					{
						m_state = EState.Done;
					}
				}
			break;
		}

		// Returns false once Done, whether that came from the timer or from OnSimpleTap.
		return m_state != EState.Done;
	}

    /// <summary>
    /// Chooses GoalRunNorth for northern directions and GoalRunSouth for southern ones; any other
    /// direction reuses the stored clip, or GoalRunNorth if none is stored, and the result is
    /// stored again.
    /// </summary>
    protected virtual bool OnOverridePlayerAnimation(UIPlayer.EDirection direction, UIPlayer uiPlayer, out UIPlayer.EAnimation animation)
    {
        animation = UIPlayer.EAnimation.GoalRunNorth;

        if (direction == UIPlayer.EDirection.North || direction == UIPlayer.EDirection.NorthEast
            || direction == UIPlayer.EDirection.NorthWest)
        {
            animation = UIPlayer.EAnimation.GoalRunNorth;
        }
        else if (direction == UIPlayer.EDirection.South || direction == UIPlayer.EDirection.SouthEast
            || direction == UIPlayer.EDirection.SouthWest)
        {
            animation = UIPlayer.EAnimation.GoalRunSouth;
        }
        else if (m_lastValidAnimation.ContainsKey(uiPlayer))
        {
            animation = m_lastValidAnimation[uiPlayer];
        }

        if (m_lastValidAnimation.ContainsKey(uiPlayer))
        {
            m_lastValidAnimation[uiPlayer] = animation;
        }
        else
        {
            m_lastValidAnimation.Add(uiPlayer, animation);
        }

        return true;
    }

    #endregion

    private void OnSimpleTap(Gesture gesture)
	{
        // Taps are ignored while paused.
        if (Pause.IsGamePaused())
        {
            return;
        }

        foreach (var character in m_celebratoryCharacters)
        {
            // Clears forbidden areas and stops each runner, then sets Done, so the next Run
            // returns false.
            character.Key.Physics.SetForbiddenArea(null);
            character.Key.Stop(false);
        }

        m_state = EState.Done;
	}

}
