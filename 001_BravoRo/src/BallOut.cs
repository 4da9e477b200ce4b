using System;
using UnityEngine;

/// <summary>
/// Watches the ball against the pitch lines and the goals. A goal, a throw-in, a corner kick or a
/// goal kick is announced through EventBallOut followed by its own event; at the end of a period
/// (GameSession waiting on the ball to go out) a ball out only raises EventBallOut(HalfOver).
/// On Awake it registers itself as GameGlobals.BallOut.
/// </summary>
public class BallOut : MonoBehaviour
{
	public enum EBallOutType
	{
		GoalMade,
		ThrowIn,
		CornerKick,
		GoalKick,
		HalfOver
	}

	public event Action<EBallOutType> EventBallOut;
	public event Action<Team, Player> EventGoalMade;
	public event Action<Team, Vector2> EventThrowIn;
	public event Action<Team, Vector2> EventCornerKick;
	public event Action<Team, Vector2, Rect> EventGoalKick;
	public event Action<Player, bool> EventCloseCall;
	public event Action<Vector3> EventHitPost;

	/// <summary>
	/// When set (multiplayer host), a detected goal is handed here instead of being triggered.
	/// </summary>
	public event Action<Team, Player> OnOverrideGoal;

	/// <summary>
	/// When set (multiplayer host), a detected goal kick is handed here instead of being triggered.
	/// </summary>
	public event Action<Team, Vector2, Rect> OnOverrideGoalKick;

	private bool m_checkGoal = true;
	private bool m_checkThrowIn = true;
	private bool m_checkCornerKick = true;

	public bool BallIsOut { get; set; }

	public bool BallIsInGoal { get; set; }

	public bool DisableInternalGoalTrigger { get; set; }

	/// <summary>
	/// The reference stays set after the scene unloads (as a destroyed object it compares equal to
	/// null), so objects destroyed after this one, such as the Ball, can still unsubscribe from its
	/// events; the next scene's BallOut replaces it.
	/// </summary>
	private void Awake()
	{
		GameGlobals.BallOut = this;
	}

	/// <summary>
	/// Turns all checks on or off.
	/// </summary>
	public void TurnChecksOnOff(bool toggleGoal)
	{
		TurnChecksOnOff(toggleGoal, toggleGoal, toggleGoal);
	}

	/// <summary>
	/// Turns the checks on or off; the corner kick (goal line) check follows the throw-in check.
	/// </summary>
	public void TurnChecksOnOff(bool toggleGoal, bool toggleThrowIn)
	{
		TurnChecksOnOff(toggleGoal, toggleThrowIn, toggleThrowIn);
	}

	/// <summary>
	/// Turns the checks on or off. The first flag is the main switch: with it off nothing is checked;
	/// with it on, goals are checked and throw-ins (touchlines) and corner and goal kicks (goal lines) as given.
	/// </summary>
	public void TurnChecksOnOff(bool toggleGoal, bool toggleThrowIn, bool toggleCornerKick)
	{
		m_checkGoal = toggleGoal;
		m_checkThrowIn = toggleGoal && toggleThrowIn;
		m_checkCornerKick = toggleGoal && toggleCornerKick;
	}

	private void Update()
	{
		if (!Ball.HasInstance || GameGlobals.Pitch == null || !TeamManager.HasInstance)
		{
			return;
		}

		Ball ball = Ball.Instance;
		Rect bounds = GameGlobals.Pitch.Bounds;
		bool ballOnPitch = bounds.Contains(ball.Position);
		// The ball is out only when it is wholly over the line.
		Rect outBounds = new Rect(bounds.xMin - ball.Radius, bounds.yMin - ball.Radius, bounds.width + ball.Radius * 2f, bounds.height + ball.Radius * 2f);

		// Both flags last until the ball is back in play (thrown in, or placed for the restart):
		// out until it is no longer wholly over the line, in the goal until it is on the pitch.
		if (outBounds.Contains(ball.Position))
		{
			BallIsOut = false;
		}
		if (ballOnPitch)
		{
			BallIsInGoal = false;
		}

		if (BallIsInGoal && !ballOnPitch)
		{
			// The net stops the ball.
			Goal goal = ball.Position.y < bounds.center.y ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;
			if (!goal.PositionedGoalFrame.Contains(ball.Position))
			{
				ball.HaltXYVelocity();
			}
		}

		if (BallIsOut || BallIsInGoal)
		{
			return;
		}

		if (m_checkGoal && CheckGoal(ball, GameGlobals.Pitch.LeftGoal, true) || m_checkGoal && CheckGoal(ball, GameGlobals.Pitch.RightGoal, false))
		{
			return;
		}

		if (outBounds.Contains(ball.Position))
		{
			return;
		}

		Vector2 position = ball.Position;
		bool overGoalLine = position.y < bounds.yMin || position.y >= bounds.yMax;

		if (overGoalLine ? !m_checkCornerKick : !m_checkThrowIn)
		{
			return;
		}

		BallIsOut = true;

		Player lastTouch = ball.LastPlayerToTouch != null ? ball.LastPlayerToTouch : ball.LastPlayerInPossession;

		if (overGoalLine)
		{
			bool atLeftGoal = position.y < bounds.yMin;
			Goal goal = atLeftGoal ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;
			Vector3 unused;
			bool hitPost, closeCall, travelling;
			goal.CheckGoal(ball, true, out hitPost, out closeCall, out unused, out travelling);
			if (closeCall && EventCloseCall != null)
			{
				EventCloseCall(lastTouch, false);
			}
		}

		if (GameSession.Exists() && GameSession.IsWaitingOnBallOut)
		{
			InvokeBallOutInternal(EBallOutType.HalfOver);
			return;
		}

		if (!overGoalLine)
		{
			// The throw-in goes to the team that did not touch the ball last.
			Team throwingTeam = lastTouch != null ? TeamManager.Instance.GetOpposingTeam(lastTouch.Team) : TeamManager.Instance.GetTeam(position.y < bounds.center.y);
			Vector2 throwInPosition = new Vector2(position.x < bounds.xMin ? bounds.xMin : bounds.xMax, Mathf.Clamp(position.y, bounds.yMin, bounds.yMax));

			InvokeBallOutInternal(EBallOutType.ThrowIn);
			if (EventThrowIn != null)
			{
				EventThrowIn(throwingTeam, throwInPosition);
			}
			return;
		}

		bool leftGoalLine = position.y < bounds.yMin;
		Team defendingTeam = TeamManager.Instance.GetTeam(leftGoalLine);
		bool isLeftSide = GameGlobals.Pitch.IsPointLeftOfGoal(position);

		if (lastTouch != null && lastTouch.Team == defendingTeam)
		{
			Team attackingTeam = TeamManager.Instance.GetOpposingTeam(defendingTeam);
			Vector2 cornerPosition = GameGlobals.Pitch.GetCornerPosition(isLeftSide, leftGoalLine);

			InvokeBallOutInternal(EBallOutType.CornerKick);
			if (EventCornerKick != null)
			{
				EventCornerKick(attackingTeam, cornerPosition);
			}
		}
		else
		{
			Vector2 goalKickPosition = GameGlobals.Pitch.GetGoalAreaCornerPosition(isLeftSide, leftGoalLine);
			Rect penaltyArea = (leftGoalLine ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal).PenaltyArea;

			if (OnOverrideGoalKick != null)
			{
				OnOverrideGoalKick(defendingTeam, goalKickPosition, penaltyArea);
			}
			else
			{
				TriggerGoalKick(defendingTeam, goalKickPosition, penaltyArea);
			}
		}
	}

	/// <summary>
	/// Checks the ball against a goal: a post hit bounces the ball, a goal is triggered (or handed to the override).
	/// </summary>
	/// <returns>True when a goal was found.</returns>
	private bool CheckGoal(Ball ball, Goal goal, bool isLeftGoal)
	{
		bool hitPost, closeCall, travelling;
		Vector3 newDirection;
		// Only the position counts: with the checks on, the ball can only get behind the goal line through the goal mouth.
		bool isGoal = goal.CheckGoal(ball, true, out hitPost, out closeCall, out newDirection, out travelling);

		Player lastTouch = ball.LastPlayerToTouch != null ? ball.LastPlayerToTouch : ball.LastPlayerInPossession;

		if (hitPost)
		{
			// Off the crossbar the ball also drops back down.
			if (ball.Height >= GameGlobals.Pitch.Info.goalHeight - GameGlobals.Pitch.Info.goalPostRadius * 2f - ball.Radius)
			{
				ball.DampAndReflectZVelocity(0.5f);
			}
			if (EventHitPost != null)
			{
				EventHitPost(newDirection);
			}
			if (EventCloseCall != null)
			{
				EventCloseCall(lastTouch, true);
			}
			return false;
		}

		if (!isGoal || DisableInternalGoalTrigger)
		{
			return false;
		}

		// The goal counts for the team attacking this goal. The scorer is the last player who had the
		// ball (a deflection, e.g. off the keeper, does not take the goal from the shooter). In the
		// shootout both teams shoot at one goal: it counts for the team taking the kick.
		Team scoringTeam = GameSession.Exists() && GameSession.State == EGameState.PenaltyShootout && GameSession.IsRunningAnySequence ? GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl() : TeamManager.Instance.GetTeam(!isLeftGoal);
		Player scorer = ball.LastPlayerInPossession != null ? ball.LastPlayerInPossession : lastTouch;
		BallIsInGoal = true;

		if (OnOverrideGoal != null)
		{
			OnOverrideGoal(scoringTeam, scorer);
		}
		else
		{
			TriggerGoal(scoringTeam, scorer);
		}
		return true;
	}

	public void TriggerGoal(Team team, Player scorer)
	{
		BallIsInGoal = true;
		InvokeBallOutInternal(EBallOutType.GoalMade);
		if (EventGoalMade != null)
		{
			EventGoalMade(team, scorer);
		}
	}

	public void TriggerGoalKick(Team team, Vector2 position, Rect penaltyArea)
	{
		BallIsOut = true;
		InvokeBallOutInternal(EBallOutType.GoalKick);
		if (EventGoalKick != null)
		{
			EventGoalKick(team, position, penaltyArea);
		}
	}

	private void InvokeBallOutInternal(EBallOutType type)
	{
		if (EventBallOut != null)
		{
			EventBallOut(type);
		}
	}

	public static void InvokeBallOut(EBallOutType type)
	{
		if (GameGlobals.BallOut != null)
		{
			GameGlobals.BallOut.InvokeBallOutInternal(type);
		}
	}

	public static void InvokeGoalMade(Team team, Player scorer)
	{
		if (GameGlobals.BallOut != null && GameGlobals.BallOut.EventGoalMade != null)
		{
			GameGlobals.BallOut.EventGoalMade(team, scorer);
		}
	}

	public static void InvokeThrowIn(Team team, Vector2 position)
	{
		if (GameGlobals.BallOut != null && GameGlobals.BallOut.EventThrowIn != null)
		{
			GameGlobals.BallOut.EventThrowIn(team, position);
		}
	}

	public static void InvokeCornerKick(Team team, Vector2 position)
	{
		if (GameGlobals.BallOut != null && GameGlobals.BallOut.EventCornerKick != null)
		{
			GameGlobals.BallOut.EventCornerKick(team, position);
		}
	}

	public static void InvokeGoalKick(Team team, Vector2 position, Rect penaltyArea)
	{
		if (GameGlobals.BallOut != null && GameGlobals.BallOut.EventGoalKick != null)
		{
			GameGlobals.BallOut.EventGoalKick(team, position, penaltyArea);
		}
	}

	/// <summary>
	/// Raises a close call of the last player to touch the ball (a network message carries no player).
	/// </summary>
	public static void InvokeCloseCall()
	{
		if (GameGlobals.BallOut != null && GameGlobals.BallOut.EventCloseCall != null && Ball.HasInstance)
		{
			GameGlobals.BallOut.EventCloseCall(Ball.Instance.LastPlayerToTouch, false);
		}
	}

	/// <summary>
	/// Raises a post hit with the ball's current velocity (a network message carries no direction).
	/// </summary>
	public static void InvokeHitPost()
	{
		if (GameGlobals.BallOut != null && GameGlobals.BallOut.EventHitPost != null && Ball.HasInstance)
		{
			GameGlobals.BallOut.EventHitPost(Ball.Instance.Velocity3D);
		}
	}
}
