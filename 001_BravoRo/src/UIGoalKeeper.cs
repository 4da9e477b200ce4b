/*
 * Takes over the goalkeeper's displayed animation while it dives or jumps by handling UIPlayer's
 * EventAnimationOverride. StartDive and StartJump set their flag, subscribe the override handler
 * and set the player's ball reflection override to the transform's right vector, or its negation
 * when the keeper is not on the left side. UpdateDiveState turns a height into a dive pose that
 * the handler later displays. EndDive and EndJump unsubscribe. A half-time or game-over whistle
 * resets both states.
 */
using UnityEngine;

public class UIGoalKeeper : MonoBehaviour
{
	public float RunSpeed
	{
		get
		{
			return this.m_runSpeed;
		}
	}

	public bool IsDiving
	{
		get
		{
			return this.m_diveStarted;
		}
	}

	public bool IsJumping
	{
		get
		{
			return this.m_jumpStarted;
		}
	}

	public UIPlayer.EDiveState DiveState
	{
		get
		{
			return this.m_diveState;
		}
	}

	private void Awake()
	{
		this.m_uiPlayer = base.GetComponent<UIPlayer>();
		this.m_player = base.GetComponent<Player>();
		this.m_thisTransform = base.transform;
	}

	/// <summary>
	/// The whistle handlers are removed again in OnDisable, so a disabled keeper does not react to
	/// GameSession events.
	/// </summary>
	private void OnEnable()
	{
		GameSession.OnHalfTime += this.OnGameWhistle;
		GameSession.OnGameOver += this.OnGameWhistle;
	}

	private void OnDisable()
	{
		GameSession.OnHalfTime -= this.OnGameWhistle;
		GameSession.OnGameOver -= this.OnGameWhistle;
		this.StopOverrideAnimations();
	}

	/// <summary>
	/// The flag stops the handler from being subscribed twice, so one StopOverrideAnimations call
	/// fully detaches it.
	/// </summary>
	public void OverrideAnimations()
	{
		if (!this.m_animationsOverride)
		{
			this.m_uiPlayer.EventAnimationOverride += this.OnOverridePlayerAnimation;
			this.m_animationsOverride = true;
		}
	}

	public void StopOverrideAnimations()
	{
		if (this.m_animationsOverride)
		{
			this.m_uiPlayer.EventAnimationOverride -= this.OnOverridePlayerAnimation;
			this.m_animationsOverride = false;
		}
	}

	/// <summary>
	/// Dive takes precedence over jump, and jump over idle or run. The handler always returns true,
	/// so UIPlayer always uses the animation chosen here while it is subscribed.
	/// </summary>
	private bool OnOverridePlayerAnimation(UIPlayer.EDirection direction, UIPlayer player, out UIPlayer.EAnimation animation)
	{
		bool isBelowCenter = this.m_player.Physics.Position.y < GameGlobals.Pitch.CenterPoint.y;
		if (this.m_diveStarted)
		{
			if (this.m_hasDivedHigh && this.m_diveState == UIPlayer.EDiveState.Low)
			{
				this.m_diveState = UIPlayer.EDiveState.Mid;
			}
			// A Low dive is raised to Mid and a dive past Mid is latched, so once the keeper has
			// dived High a later Low update shows Mid instead.
			if (!this.m_hasDivedHigh && this.m_diveState > UIPlayer.EDiveState.Mid)
			{
				this.m_hasDivedHigh = true;
			}
			animation = UIPlayer.GetDiveAnimation(this.m_diveState, this.m_diveDirection, isBelowCenter);
			return true;
		}
		if (this.m_jumpStarted)
		{
			animation = UIPlayer.GetJumpAnimation(this.m_jumpState, isBelowCenter);
			return true;
		}
		// The keeper counts as running only when its speed exceeds m_runSpeed, for example 0.2
		// against the default 0.1.
		bool isRunning = this.m_player.Physics.Velocity.magnitude > this.m_runSpeed;
		animation = UIPlayer.GetAnimation((!isRunning) ? UIPlayer.EAnimationGroup.Idle : UIPlayer.EAnimationGroup.Run, direction, UIPlayer.EAnimationGroup.Invalid);
		return true;
	}

	public void StartDive()
	{
		if (!this.m_diveStarted)
		{
			this.m_diveStarted = true;
			this.m_hasDivedHigh = false;
			// Every dive opens as a Crouch and the High latch is cleared so the previous dive does
			// not carry over.
			this.UpdateDiveState(0f, true, false);
			this.OverrideAnimations();
			if (this.m_uiPlayer != null)
			{
				// Forces an immediate refresh so the Crouch pose shows without waiting for the
				// next update.
				this.m_uiPlayer.UpdateAnimation(true);
			}
			if (this.m_player.IsOnLeftSide)
			{
				this.m_player.BallReflectionOverride = this.m_thisTransform.right;
			}
			else
			{
				this.m_player.BallReflectionOverride = -this.m_thisTransform.right;
			}
		}
	}

	public void SetDiveDirection(UIPlayer.EDirection direction)
	{
		this.m_diveDirection = direction;
	}

	/// <summary>
	/// Holding the ball gives Crouch, and zero height gives Low. Otherwise the height is compared
	/// with the ball's in-air height. With m_inAirHeight 2, a height of 3 or more gives High, 1.5
	/// up to 3 gives Mid, and anything lower gives Low.
	/// </summary>
	public void UpdateDiveState(float height, bool initial, bool hasBall)
	{
		if (initial)
		{
			this.m_diveState = UIPlayer.EDiveState.Crouch;
		}
		else if (height == 0f || hasBall)
		{
			this.m_diveState = ((!hasBall) ? UIPlayer.EDiveState.Low : UIPlayer.EDiveState.Crouch);
		}
		else
		{
			this.m_diveState = UIPlayer.EDiveState.Low;
			if (height >= Ball.Instance.m_inAirHeight * 1.5f)
			{
				this.m_diveState = UIPlayer.EDiveState.High;
			}
			else if (height >= Ball.Instance.m_inAirHeight * 0.75f)
			{
				this.m_diveState = UIPlayer.EDiveState.Mid;
			}
		}
	}

	public void EndDive()
	{
		if (this.m_diveStarted)
		{
			this.StopOverrideAnimations();
			this.m_diveStarted = false;
			this.m_uiPlayer.UpdateAnimation(true);
		}
	}

	public void StartJump()
	{
		if (!this.m_jumpStarted)
		{
			this.m_jumpStarted = true;
			this.m_jumpState = UIPlayer.EJumpState.Miss;
			this.OverrideAnimations();
			if (this.m_player.IsOnLeftSide)
			{
				this.m_player.BallReflectionOverride = this.m_thisTransform.right;
			}
			else
			{
				this.m_player.BallReflectionOverride = -this.m_thisTransform.right;
			}
		}
	}

	/// <summary>
	/// Sets the Catch pose and refreshes at once. It does not check m_jumpStarted itself.
	/// </summary>
	public void CaughtBallWhileJumping()
	{
		this.m_jumpState = UIPlayer.EJumpState.Catch;
		this.m_player.PlayerUI.UpdateAnimation(true);
	}

	public void EndJump()
	{
		if (this.m_jumpStarted)
		{
			this.m_jumpStarted = false;
			this.StopOverrideAnimations();
		}
	}

	/// <summary>
	/// Clears both action flags and the ball reflection override but leaves the animation override
	/// subscribed. OnGameWhistle follows it with StopOverrideAnimations.
	/// </summary>
	public void Reset(bool showBall)
	{
		this.m_diveStarted = false;
		this.m_jumpStarted = false;
		this.m_player.PlayerUI.OverrideDirectionCallback = null;
		this.m_player.BallReflectionOverride = Vector3.zero;
		this.m_player.PlayerUI.UpdateAll();
		if (Ball.HasInstance && showBall)
		{
			Ball.Instance.ShowGraphics(true);
		}
	}

	private void OnGameWhistle(int homeTeamGoals, int awayTeamGoals)
	{
		this.Reset(false);
		this.StopOverrideAnimations();
	}

	private UIPlayer m_uiPlayer;

	private Player m_player;

	private Transform m_thisTransform;

	/// <summary>
	/// Overwritten with Crouch at the start of every dive.
	/// </summary>
	private UIPlayer.EDiveState m_diveState = UIPlayer.EDiveState.Mid;

	private UIPlayer.EDirection m_diveDirection = UIPlayer.EDirection.West;

	private UIPlayer.EJumpState m_jumpState;

	private bool m_diveStarted;

	private bool m_jumpStarted;

	private bool m_animationsOverride;

	/// <summary>
	/// Set once a dive has gone past Mid during the current dive.
	/// </summary>
	private bool m_hasDivedHigh;

	/// <summary>
	/// Speed threshold separating the Idle and Run animation groups.
	/// </summary>
	public float m_runSpeed = 0.1f;
}
