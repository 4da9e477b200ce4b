/*
 * Buffers the player's touch input against the ball's latest kick so it can become a first-time
 * pass, dribble, shot or header. Ball events, subscribed in Start and removed in OnDestroy, record
 * the kind of kick, the kicker and the intended target. InputReceived stores a tap or swipe made
 * while the ball is loose. PerformSpecialAction consumes that input once, while
 * GetFutureSpecialAction only previews it; both map it through ResultingActionType. The BallOut
 * event and ResetTarget clear the buffered state.
 */
using UnityEngine;

public class InputTimer : MonoBehaviour
{
	public enum EActionType
	{
		None = 0,
		Pass,
		HighPass,
		Shot,
		SlideTackleShot,
		Dribble,
		CornerKick
	}

	public float KickTimeStamp => m_kickTimeStamp;

	public float LastSwipeStrength => m_lastSwipeStrength;

	public float LastSwipeCurveAngle => m_lastSwipeCurveAngle;

	public EActionType LastActionTaken => m_lastActionTaken;

	public Vector2 InputDirection => m_inputDirection;

	private float m_lastSwipeStrength;

	private float m_lastSwipeCurveAngle;

	/// <summary>
	/// -1 means no kick has been recorded yet. Only the pass, shot and slide-tackle-shot events set
	/// it.
	/// </summary>
	private float m_kickTimeStamp = -1f;

	/// <summary>
	/// -1 means no input is pending. PerformSpecialAction acts only when this is 0 or more, and
	/// then puts it back to -1.
	/// </summary>
	private float m_inputTimeStamp = -1f;

	private EActionType m_lastActionTaken;

	private Player m_kicker;

	private Player m_intendedTarget;

	private Vector2 m_inputDirection = Vector2.zero;

	private PlayerController.EInputType m_lastInputReceived = PlayerController.EInputType.Tap;

	private void Start()
	{
		Ball.EventBallPassed += OnBallPassed;
		Ball.EventBallPassedHigh += OnBallPassedHigh;
		Ball.EventBallShot += OnBallShot;
		Ball.EventBallShotSlideTackle += OnBallSlideTackleShot;
		Ball.EventBallPossessionChanged += OnBallPossessionChanged;
		if (GameGlobals.BallOut != null)
		{
			GameGlobals.BallOut.EventBallOut += OnBallOut;
		}
	}

	private void OnDestroy()
	{
		Ball.EventBallPassed -= OnBallPassed;
		Ball.EventBallPassedHigh -= OnBallPassedHigh;
		Ball.EventBallShot -= OnBallShot;
		Ball.EventBallShotSlideTackle -= OnBallSlideTackleShot;
		Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
		if (GameGlobals.BallOut != null)
		{
			GameGlobals.BallOut.EventBallOut -= OnBallOut;
		}
	}

	private void OnBallOut(BallOut.EBallOutType obj)
	{
		Flush();
	}

	private void OnBallPossessionChanged(Player player, Player previousPlayer)
	{
		// A target is dropped only when both it and the new possessor exist and the ball went to
		// the other team. If either is missing, the buffered input is cleared instead, so the
		// pending action resolves to None.
		if ((bool)m_intendedTarget && (bool)player)
		{
			if (m_intendedTarget.Team != player.Team)
			{
				m_intendedTarget = null;
			}
		}
		else
		{
			m_lastInputReceived = PlayerController.EInputType.None;
		}
	}

	private void OnBallPassed(Player passer, Player receiver, Vector2? passDestination)
	{
		m_lastActionTaken = EActionType.Pass;
		m_kicker = passer;
		m_intendedTarget = receiver;
		m_kickTimeStamp = Time.time;
	}

	/// <summary>
	/// Unlike the other kick events, this sets no kicker or kick time. It ignores high passes whose
	/// receiver is not the PC player.
	/// </summary>
	private void OnBallPassedHigh(Player receiver)
	{
		if ((bool)receiver && receiver.IsPCPlayer)
		{
			m_lastActionTaken = EActionType.HighPass;
			m_intendedTarget = receiver;
		}
	}

	private void OnBallShot(Player shooter, Vector2 ballPosition, Vector2 direction, float force)
	{
		m_lastActionTaken = EActionType.Shot;
		m_kicker = shooter;
		m_kickTimeStamp = Time.time;
	}

	private void OnBallSlideTackleShot(Player shooter)
	{
		m_lastActionTaken = EActionType.SlideTackleShot;
		m_kicker = shooter;
		m_kickTimeStamp = Time.time;
	}

	public void CornerKickPerformed()
	{
		m_lastActionTaken = EActionType.CornerKick;
	}

	/// <summary>
	/// The swipe values are stored in every case, but the input itself is kept only while the ball
	/// is loose. Otherwise the input is cleared and the result is None.
	/// </summary>
	public PlayerController.EActionType InputReceived(PlayerController.EInputType inputType, Vector2 inputDirection, float swipeStrength = 0f, float swipeCurveAngle = 0f)
	{
		if (inputType == PlayerController.EInputType.Swipe && inputDirection.sqrMagnitude == 0f)
		{
			Debug.LogError("No swipe length!");
		}
		m_lastSwipeStrength = swipeStrength;
		m_lastSwipeCurveAngle = swipeCurveAngle;
		if (Ball.Instance.IsLoose)
		{
			m_lastInputReceived = inputType;
			m_inputTimeStamp = Time.time;
			m_inputDirection = inputDirection;
			// The target becomes the controlled player if there is one. Failing that, it becomes
			// the best positioned player when the team has no receiver. Otherwise the previous
			// target stays.
			if (PlayerController.HasInstance && (bool)PlayerController.Instance.ControlledPlayer)
			{
				m_intendedTarget = PlayerController.Instance.ControlledPlayer;
			}
			else if (TeamManager.HasInstance && TeamManager.Instance.PlayerControlledTeam.Receiver == null)
			{
				m_intendedTarget = TeamManager.Instance.PlayerControlledTeam.BestPositionedPlayer;
			}
			// After a corner or shot, a swipe is tried as aftertouch. If AfterTouch accepts it,
			// the input is cleared so it is not also used as a first-time action.
			if (m_lastActionTaken == EActionType.CornerKick || m_lastActionTaken == EActionType.Shot)
			{
				if (inputType == PlayerController.EInputType.Swipe)
				{
					Vector2 toDirection = MathHelper.DetermineCompassDirection(inputDirection);
					if (Ball.Instance.AfterTouch(toDirection, swipeStrength, m_lastActionTaken == EActionType.Pass))
					{
						m_lastInputReceived = PlayerController.EInputType.None;
					}
				}
			}
		}
		else
		{
			m_lastInputReceived = PlayerController.EInputType.None;
		}
		return ResultingActionType(m_lastInputReceived, m_lastActionTaken, false);
	}

	/// <summary>
	/// The outputs and the action type are captured before the reset. Example: a tap after a
	/// HighPass, with a target set, returns HeadingPass; an immediate second call returns None
	/// because the timestamp is now -1.
	/// </summary>
	public PlayerController.EActionType PerformSpecialAction(Player player, out Vector2 actionDirection, out float actionTimeStamp)
	{
		actionDirection = m_inputDirection;
		actionTimeStamp = m_inputTimeStamp;
		EActionType lastActionTaken = m_lastActionTaken;
		if (!(m_inputTimeStamp < 0f))
		{
			m_inputTimeStamp = -1f;
			m_lastActionTaken = EActionType.None;
			return ResultingActionType(m_lastInputReceived, lastActionTaken, (bool)m_intendedTarget);
		}
		return PlayerController.EActionType.None;
	}

	/// <summary>
	/// Gives the same mapping without consuming anything; the caller says whether a player was
	/// tapped.
	/// </summary>
	public PlayerController.EActionType GetFutureSpecialAction(bool tappedPlayer)
	{
		return ResultingActionType(m_lastInputReceived, m_lastActionTaken, tappedPlayer);
	}

	private PlayerController.EActionType ResultingActionType(PlayerController.EInputType lastInputreceived, EActionType lastActionTaken, bool tappedPlayer)
	{
		switch (lastInputreceived)
		{
		case PlayerController.EInputType.None:
			return PlayerController.EActionType.None;
		case PlayerController.EInputType.Tap:
			if (tappedPlayer)
			{
				if (lastActionTaken == EActionType.HighPass || lastActionTaken == EActionType.CornerKick)
				{
					return PlayerController.EActionType.HeadingPass;
				}
				return PlayerController.EActionType.FirstTimePass;
			}
			return PlayerController.EActionType.FirstTimeDribble;
		case PlayerController.EInputType.Swipe:
			if (lastActionTaken == EActionType.HighPass || lastActionTaken == EActionType.CornerKick)
			{
				return PlayerController.EActionType.Heading;
			}
			return PlayerController.EActionType.FirstTimeShot;
		case PlayerController.EInputType.Drag:
			return PlayerController.EActionType.None;
		default:
			return PlayerController.EActionType.None;
		}
	}

	/// <summary>
	/// Clears the target but leaves the input timestamp, whereas Flush clears the timestamp and
	/// keeps the target.
	/// </summary>
	public void ResetTarget()
	{
		m_intendedTarget = null;
		m_lastInputReceived = PlayerController.EInputType.None;
		m_lastActionTaken = EActionType.None;
	}

	private void Flush()
	{
		m_lastActionTaken = EActionType.None;
		m_lastInputReceived = PlayerController.EInputType.None;
		m_inputTimeStamp = -1f;
	}
}
