using System;
using UnityEngine;

/// <summary>
/// Drives one player on the pitch. It sets a desired position, turns that position into a velocity
/// and applies it each tick. Nudged, sliding and heading players keep their own momentum.
/// </summary>
public class PlayerMovement : MovingObjectBase
{
	#region Variables
	public static float NormalRadius = 0.45f;
	
	private Vector2 m_currentDesiredPosition = Vector2.zero;
	private Vector2 m_trueDesiredPosition = Vector2.zero;
	private Vector2 m_direction = Vector2.zero;
	private Vector2 m_runDestination = Vector2.zero;
	private Nullable<Rect> m_forbiddenArea = null;
	private float m_diveFactor = 1f;
	
	private float m_destinationMagnitude;
	
	// SpeedReduction
	private float m_speedReduction = 1f;
	private bool m_isSpeedReductionActive = false;
	private Player m_player;
	
	// Height
	private float m_currentPlayerHeight = 0f;
	public Vector2 CurrentDesiredPosition { get { return this.m_currentDesiredPosition; } }
	public Vector2 TrueDesiredPosition { get { return this.m_trueDesiredPosition; } }

	public Vector2 RunDestination
	{
		get { return this.m_runDestination; }
		set { this.m_runDestination = value; }
	}
	
	public Vector2 DiveVector { get { return m_currentDesiredPosition - this.Position; } }
	public float CurrentPlayerHeight { get { return this.m_currentPlayerHeight; } }
	private float m_currentHeightRadius = 1f;

	public float CurrentHeightRadius
	{
		get { return this.m_currentHeightRadius; }
	}

	public EPlayerHeight CurrentHeightStatus
	{
		get
		{
			float ballHeight = Ball.Instance.m_inAirHeight;
			EPlayerHeight status = EPlayerHeight.Low;
			// Height bands are relative to the ball's in-air height. Example: with a ball height
			// of 2, a player height of 3 or more is High, 1.5 or more is Mid, and anything lower
			// is Low. Grounded is never returned.
			if (CurrentPlayerHeight >= ballHeight * 1.5f)
				status = EPlayerHeight.High;
			else if (CurrentPlayerHeight >= ballHeight * 0.75f)
				status = EPlayerHeight.Mid;
			return status;
		}

	}

	private Vector2 m_originalCollisionOffset = Vector2.zero;
	public Vector2 OriginalCollisionOffset
	{
		get { return m_originalCollisionOffset; }
	}

	public Vector2 AssumedHeadingPosition { get; set; }

	/** This is assumed by the Player and is used to determine if the player is allowed
	 * to perform an action (in use by the GoalKeeper). */
	public override bool NotInteractable
	{
		get
		{
			return (m_player.IsNudged || m_player.InteractionCooldown > 0f);
		}
	}
	
	/// <summary>
	/// If in a sliding mode, have a bigger radius to encourage tackles
	/// </summary>
	public override float Radius
	{
		get
		{
			// A sliding player's radius is doubled. This widens contact checks and raises the
			// threshold in HasReachedPosition.
			return (this.m_player.IsSliding ? this.m_radius * 2 : this.m_radius);
		}
		set
		{
			this.m_radius = value;
		}
	}
	
	/// <summary>
	/// Returns the player's current facing direction, i.e. the direction he's moving in.
	/// Will return the last known direction the player was moving in if he's currently standing still.
	/// </summary>
	public Vector2 Direction
	{
		get
		{
			return m_direction;
		}
	}

	public bool IsSpeedReductionActive
	{
		get { return this.m_isSpeedReductionActive; }
	}

	public enum EPlayerHeight : int
	{
		Grounded,
		Low,
		Mid,
		High
	}
	
	#endregion

	#region Unity events

	protected override void Update()
	{
		base.Update();
		
	}

	private void OnDisable()
	{

	}

	#endregion

	public void ExternalUpdate()
	{
		// Velocity is updated before position, so the facing direction and the friction changes
		// act on this tick's movement.
		UpdateVelocity();
		
		UpdatePosition();
	}

	/// <summary>
	/// Players have a bounding box radius of 0.45 units
	/// and friction is calculated from the global settings
	/// </summary>
	protected override void SetupBaseMembers()
	{
		// Friction combines the global setting with the weather factor.
		m_friction = GameSettings.Current.playerFriction * WeatherManager.FrictionFactor;
		m_minVelocity = 0.5f;
		m_radius = NormalRadius;
		
		/** Sprite bounds - adjusted to look more natural*/
		m_boundingBoxWidth = 2.1f;
		m_boundingBoxHeight = 1.9f;
		m_spriteOffset = new Vector2(2.1f, 0.9f); 
	}

	/// <summary>
	/// Initialize the Physics component with reference to the player that it is attached to.
	/// </summary>
	/// <param name="player">The Player this Physics component is attached to.</param>
	public void Initialize(Player player)
	{
		m_player = player;
		
		if (m_player.Team.Info.skillModifier != 0)
		{
			// Each point of skill modifier, positive or negative, takes 10% off speed, with a
			// floor of 10%. Example: a modifier of 3 gives 0.7, and 12 or more gives 0.1.
			EnableSpeedReduction(Mathf.Max(0.1f, 1.0f - Mathf.Abs(m_player.Team.Info.skillModifier) * 0.1f));
		}
		else
		{
			DisableSpeedReduction();
		}
		
		SetPlayerHeight(0, Ball.Instance.InAirHeight);
	}

	public override void SetPosition(Vector2 pos)
	{
		base.SetPosition(pos);
		RefreshCollisionPoint();
	}

	/// <summary>
	/// Moves the player towards the position where the ball will transit over
	/// This method uses the adjust mode in IMoveable component
	/// </summary>
	public void ReceiveBall(bool forceAdaptToPass = false)
	{
		if(m_player.IsHeading)
		{
			return;
		}

		bool willHead = m_player.PreparedForHeading;
		Ball ball = Ball.Instance;
		
		// A player already running toward the pass just chases the ball, unless the caller forces
		// adapting to it.
		if(!forceAdaptToPass && m_player.RunTowardsPass)
		{
			ChaseBall();
		}
		else if (forceAdaptToPass || m_player.AdaptToPass)
		{
			bool runsAfterBall = false;
			if(!willHead)
			{
				// For a lofted ball the player moves to where it comes back down to height 0 and
				// turns to face it.
				if(ball.Height > 1f)
				{
					Vector2 pointWhereBallIsAtHeight;
					if(ball.PositionAtHeight(0, out pointWhereBallIsAtHeight, true))
					{
						SetDesiredPositionInPitch(pointWhereBallIsAtHeight);
						UpdateFacingDirection(ball.Position);
					}
				}
				else
				{
					Vector2 destinationNormalized = ball.Velocity.normalized;
					// For a ground ball the landing spot is where the ball's path crosses a line
					// perpendicular to it. That line passes 0.15 units from the player toward the
					// ball. Both lines are stretched to 100 units so the segment test behaves like
					// an infinite-line test.
					Vector2 orthogonalDestination = new Vector2(-destinationNormalized.y, destinationNormalized.x).normalized;
					
					destinationNormalized *= 100;
					orthogonalDestination *= 100;
					
					Vector2 orthogonalPositionStart = CollisionPoint + ((ball.CollisionPoint - CollisionPoint).normalized  * 0.15f );
					
					Vector2 pointWhereTheBallWillArrive;
					if( MathHelper.LineIntersectionPoint(ball.CollisionPoint - destinationNormalized, ball.CollisionPoint + destinationNormalized, 
					                                     orthogonalPositionStart	- orthogonalDestination, orthogonalPositionStart + orthogonalDestination, 
					                                     out pointWhereTheBallWillArrive)
					    )
					{
						Vector2 displacement = pointWhereTheBallWillArrive - CollisionPoint;
						// The player only repositions when the spot is farther away than his
						// radius and the ball can still reach it. Otherwise he runs straight at
						// the ball.
						if(displacement.sqrMagnitude > Radius * Radius && ball.TimeToCoverDistance(pointWhereTheBallWillArrive) >= 0f)
						{
							SetDesiredPositionInPitch(pointWhereTheBallWillArrive);
						}
						else
						{
							ChaseBall();
							runsAfterBall = true;
						}
					}
					else
					{
						ChaseBall();
						runsAfterBall = true;
					}
				}
			}

			// If the player neither moves nor chases, is not heading, and the ball cannot reach
			// him, he switches to running after the pass.
			if(!runsAfterBall && !RunTowardsDesiredPosition() && !willHead && ball.TimeToCoverDistance(Position) < 0f)
			{
				m_player.RunTowardsPass = true;
			}
		}
		else
		{
			// Don't adapt to ball
			if(!m_player.Team.PassToPointActive)
			{
				if(ball.Height > 1f)
				{
					m_player.AdaptToPass = true;
				}
				else
				{
					if(m_player.Physics.Velocity.sqrMagnitude > 0f)
					{ // We have a projectory
						Vector2 destinationNormalized = ball.Velocity.normalized;
						// The perpendicular line here is built from the player's own velocity,
						// starting at his current target. The ball is intercepted along the line
						// of his run.
						Vector2 orthogonalDestination = new Vector2(-m_player.Physics.Velocity.y, m_player.Physics.Velocity.x).normalized;
						
						destinationNormalized *= 100;
						orthogonalDestination *= 100;
						Vector2 orthogonalPositionStart = m_player.Physics.CurrentDesiredPosition;
						
						Vector2 pointWhereTheBallWillArrive;
						if( MathHelper.LineIntersectionPoint(ball.CollisionPoint - destinationNormalized, ball.CollisionPoint + destinationNormalized, 
						                                     orthogonalPositionStart	- orthogonalDestination, orthogonalPositionStart + orthogonalDestination, 
						                                     out pointWhereTheBallWillArrive)
						    )
						{
							Vector2 displacement = pointWhereTheBallWillArrive - CollisionPoint;
							if(displacement.sqrMagnitude > Radius * Radius && ball.TimeToCoverDistance(pointWhereTheBallWillArrive) >= 0f)
							{
								SetDesiredPosition(pointWhereTheBallWillArrive, true);
							}
							else
							{
								m_player.AdaptToPass = true;
							}
						}
						else
						{
							// Ball will pass in parallel
							m_player.AdaptToPass = true;
						}

					}
				}
			}

			if (!RunTowardsDesiredPosition())
			{
				// If the player is already at his target, a ground pass to a point turns into a
				// run toward the pass. Any other case turns into adapting to it.
				if(m_player.Team.PassToPointActive && ball.Height <= 0f)
				{
					m_player.RunTowardsPass = true;					
				}
				else
				{
					m_player.AdaptToPass = true;
				}
			}
		}


		// The header logic runs only while the ball is falling. If the ball never comes down
		// through height 1.5, the action state is reset.
		if(willHead && ball.ZVelocity < 0f)
		{
			Vector2 point;
			if(!ball.PositionAtHeight(1.5f, out point, false))
			{
				m_player.ResetActionState();
			}
			else
			{ 

				if(!m_player.IsHeading && !ActionRoller.IsRegisteredForHeaderRoll(m_player))
				{
					// The header roll is registered when the player is within 0.5 of where the
					// ball will be in 0.25 seconds.
					if((this.Position - ball.FuturePosition(0.25f)).magnitude <= 0.5f)
					{ // Are close enough -> prepare header roll
						ActionRoller.RegisterForHeaderRoll(m_player);
					}
				}

				SetDesiredPosition(point, true);
				// A diving header also needs the ball to be at least 1.5 high, falling, reaching
				// the player within 0.1 seconds and within 0.5 of him.
				if(!m_player.IsHeading && ball.Height >= 1.5f && ball.ZVelocity < 0f
				   && ball.TimeToCoverDistance(Position) <= 0.1f)
				{
					if((this.Position - ball.Position).magnitude <= 0.5f)
					{ // Are close enough -> prepare diving header
						
						m_player.DoDivingHeader();
					}
				}
			}

		}
	}

	/// <summary>
	/// Instructs the Physics component to run towards the desired position that is set by the SetDesiredPosition method
	/// </summary>
	public bool RunTowardsDesiredPosition(float speedScale = 1f)
	{
		Vector2 destinationVector = (this.m_currentDesiredPosition - this.CollisionPoint);
		// Returns false when the player is already within his radius of the target or cannot act.
		// Move may then stop him.
		return Move(destinationVector, false, speedScale);
		
	}

	/// <summary>
	/// Force the player to dive towards his desired position (for goalkeepers)
	/// </summary>
	/// <returns>bool: flagging if the diving was possible</returns>
	public bool DiveTowardsDesiredPosition()
	{
		// DiveVector is measured from Position, not from CollisionPoint, unlike
		// RunTowardsDesiredPosition.
		return Move(DiveVector, false);
	}

	/// <summary>
	/// Run towards the defensive position and wait for the attack
	/// </summary>
	public void RunTowardsDefensivePosition()
	{
		Vector2 destinationVector = (this.m_runDestination - this.CollisionPoint);
		Move(destinationVector);
	}

	public void Stop(bool force = false)
	{
		// Without force, a nudged, sliding or heading player keeps moving.
		if(force || (!m_player.IsNudged && !m_player.IsSliding && !m_player.IsHeading))
		{
			m_velocity = Vector2.zero;
			
			// The player turns to face the ball unless he holds it himself.
			if(Ball.HasInstance && Ball.Instance.PlayerInPossession != m_player)
			{
				UpdateFacingDirection(Ball.Instance.Position);
			}
		}
	}

	public void Teleport(Vector2 position, bool resetVelocity = true)
	{
		if(resetVelocity)
		{
			m_velocity = Vector2.zero;
		}
		
		// Only the position is set here. The collision point is not refreshed, unlike in
		// SetPosition.
		m_position = position;
	}

	/// <summary>
	/// Instructs the Physics component to run towards the ball
	/// </summary>
	public void ChaseBall()
	{
		if(m_player.IsNudged || m_player.IsSliding || m_player.IsHeading)
		{
			return;
		}

		Ball ball = Ball.Instance;
		
		Vector2 destinationVector;
		if(ball.PlayerInPossession != m_player)
		{
			// A goalkeeper runs to the opposing team's pass target: the point target in point-pass
			// mode, otherwise the receiver's pass destination. A point target is used only if it
			// has a value.
			if(m_player.IsGoalKeeper)
			{ // Intercept possible shot
				Player receiver = TeamManager.Instance.GetOpposingTeam(m_player.Team).Receiver;
				if(receiver != null && (!receiver.Team.PassToPointActive || receiver.Team.PassDestination.HasValue))
				{ // A pass is calculated by the opposing team -> get this position
					SetDesiredPosition(receiver.Team.PassToPointActive ? receiver.Team.PassDestination.Value : receiver.PassDestination);
					RunTowardsDesiredPosition(1f);
					return;
				}
			}

			Vector2 futurePosition = ball.FuturePosition(Time.deltaTime);
			Vector2 pointInBounds = GetPointInBounds(futurePosition);

			float futurePositionDistance = (pointInBounds - futurePosition).sqrMagnitude;
			
			// if distance between future position and capped position is  close enough, don't cap but tackle on field limit
			destinationVector = (futurePositionDistance <= 1 ? futurePosition : pointInBounds) - this.Position;
			
			// Don't add that.FOllow ball ignores radius
			Move(destinationVector, true); //true
		}
		else 
		{ 
			destinationVector = ball.Position - CollisionPoint;
			// Don't add that.FOllow ball ignores radius
			Move(destinationVector, true);
		}
	}

	public void DoOneTwoRun()
	{
		// One-two runs go up the pitch for the left side and down for the right side.
		Vector2 direction = m_player.IsOnLeftSide ? Vector2.up : -Vector2.up;

		float timeToCoverBallDistance = Ball.Instance.TimeToCoverDistance(m_player.Team.OneTwoReceiver.Physics.CollisionPoint, Ball.Instance.Velocity.magnitude);
		// The player covers twice the distance he can run while the ball travels to the one-two
		// receiver.
		float runDistance =  DistanceCoveredInTime(timeToCoverBallDistance) * 2f;// runDistance is factor 2 for a valid run

		Vector2 desiredPosition = CollisionPoint + (direction * runDistance);

		// When the run would leave the pitch, only y is reset to one of the goal-line centres. x
		// is left as it is.
		if (!GameGlobals.Pitch.Bounds.Contains(desiredPosition))
		{
			// negative y, this is to the left
			if (desiredPosition.y < GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint.y)
				desiredPosition.y = GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint.y;
			else
				desiredPosition.y = GameGlobals.Pitch.RightGoal.GoalLineCenterPoint.y;
		}
		this.SetDesiredPosition(desiredPosition, true);
	}

	/// <summary>
	/// Sets the player height from the ground.
	/// </summary>
	/// <param name="height">Height in meters of which level the player has arrived at.</param>
	public void SetPlayerHeight(float height, float radius)
	{
		this.m_currentPlayerHeight = height;
		this.m_currentHeightRadius = radius;

	}

	/// <summary>
	/// The ball counts as in reach when it is within the height radius either side of the player's
	/// height. Negative ball heights never count.
	/// </summary>
	public bool IsWithinPlayerHeight(float ballHeight)
	{
		if (ballHeight < 0)
			return false;
		return ballHeight <= (this.m_currentPlayerHeight + this.m_currentHeightRadius)
			&& ballHeight >= (this.m_currentPlayerHeight - this.m_currentHeightRadius);
	}

	public bool IsWithinPlayerJumpHeight(float ballHeight)
	{
		if (ballHeight < 0)
			return false;
		if (ballHeight <= 2.5f)
			return true;
		return false;
	}

	public void UpdateCollisionPointOffset(Vector2 untransformedOffset)
	{
		this.m_collisionOffset = base.transform.TransformDirection(untransformedOffset);
		m_originalCollisionOffset = m_collisionOffset;
	}

	#region Driving forces

	/// <summary>
	/// Updates the position of the entity. This method is found in the super class.
	/// </summary>
	protected override void UpdatePosition()
	{
		// Nudged, heading and sliding players move freely. Otherwise each step is clamped to the
		// last destination distance, so a fast player stops on his target instead of overshooting
		// it.
		if(m_player.IsNudged || m_player.IsHeading || m_player.IsSliding)
		{
			this.m_position += m_velocity * Time.smoothDeltaTime;
		}
		else
		{
			this.m_position += Vector2.ClampMagnitude(m_velocity * Time.smoothDeltaTime, m_destinationMagnitude);
		}
		
		// The collision offset follows the player's height, except for a goalkeeper who is not
		// jumping.
		if (!m_player.IsGoalKeeper || m_player.IsJumping)
		{
			var heightDisplace = this.m_currentPlayerHeight * this.m_heightDisplacementDir;
			this.m_collisionOffset = m_originalCollisionOffset + heightDisplace;
		}
	}

	/// <summary>
	/// This method updates the velocity of the entity. It uses drag as a means of resistance.
	/// . This method is found in the super class.
	/// </summary>
	protected override void UpdateVelocity()
	{
		if (m_velocity.magnitude > this.m_minVelocity)
		{
			if(m_player.IsNudged || m_player.IsSliding || m_player.IsHeading)
			{
				// Attenuate velocity as it is applied to position
				m_velocity += m_velocity.normalized * m_friction * Time.smoothDeltaTime;
			}
			else
			{
				UpdateFacingDirection();
			}
		}
		else
		{ // Stop moving
			// Below the minimum speed, nudge and slide states end.
			m_player.SetNudged(false);
			m_player.SetSliding(false);
		}
	}
	#endregion
	
	public void UpdateFacingDirection(Vector2? target = null, bool isDirection = false)
	{
		// With no target, or a zero target, the player faces along his velocity. When he stands
		// still this normalises to zero.
		if(!target.HasValue || target.Value == Vector2.zero)
		{
			m_direction = m_velocity.normalized;
		}
		else
		{
			if(isDirection)
			{
				m_direction = target.Value.normalized;
			}
			else
			{
				Vector2 dVector = (target.Value - CollisionPoint);
				// A target on the collision point keeps the previous direction.
				if(dVector.sqrMagnitude > 0f)
				{
					m_direction = dVector.normalized;
				}
			}
		}
	}
	
	private void UpdateDesiredPosition()
	{
		// If this player is not currently receiving a pass, restrict the players destination position to not be too advanced
		if(m_player.IsReceivingPass || m_player == m_player.Team.OneTwoReceiver)
			return;
		
		if(!m_player.IsOffense && GameSession.IsRunningSequence(ESequenceType.CornerKick)) 
		{
			float pitchHalf = GameGlobals.Pitch.Bounds.size.y * 0.5f;
			// Defending during a corner kick, players are pushed toward their own side. The push
			// is 0.6 of half the pitch at the centre line and fades to 0 at the ends. Example:
			// halfway between centre and end, the shift is 0.3 of half the pitch.
			float normalizedPositionScale = 1 - (Mathf.Abs(Position.y - GameGlobals.Pitch.CenterPoint.y) / pitchHalf);
			m_currentDesiredPosition = m_trueDesiredPosition;
			m_currentDesiredPosition.y += (pitchHalf * 0.6f) * (m_player.IsOnLeftSide ? -1f : 1f) * normalizedPositionScale ; 
			m_currentDesiredPosition = GetPointInBounds(m_currentDesiredPosition);
			RestrictPositionToForbiddenArea();
		}
		else if(m_forbiddenArea.HasValue)
		{
			RestrictPositionToForbiddenArea();
		}
		else if(m_player.IsOffense 
			|| (Ball.Instance.LastPlayerInPossession != null && Ball.Instance.LastPlayerInPossession.Team == m_player.Team))
		{
			m_currentDesiredPosition = m_trueDesiredPosition;
			if(RestictDesiredPositionToOffside())
			{
				// When restricted, the target's y is capped at the team's offside line: the
				// minimum for the left side, the maximum for the right side.
				m_currentDesiredPosition.y = m_player.IsOnLeftSide ? Mathf.Min(m_trueDesiredPosition.y, m_player.Team.OffsideLine) :  m_currentDesiredPosition.y = Mathf.Max(m_trueDesiredPosition.y, m_player.Team.OffsideLine);
			}
		}
		else
		{
			m_currentDesiredPosition = m_trueDesiredPosition;
		}
	}
	
	private void RestrictPositionToForbiddenArea()
	{
		if(!m_forbiddenArea.HasValue)
			return;
		
		if(!m_forbiddenArea.Value.Contains(m_trueDesiredPosition))
		{// Position is fine!
			m_currentDesiredPosition = m_trueDesiredPosition;			
			return;
		}
		// A target inside the forbidden area is moved to a point outside it. If a teammate is then
		// within one bounding-box width, the target is pushed a further width away along the same
		// direction.
		m_currentDesiredPosition = MathHelper.GetPointOutsideRect(m_trueDesiredPosition, m_forbiddenArea.Value);
		
		// Assume no players nearby -> set position away from rect
		Player closestPlayer = m_player.Team.FindClosestTeamMate(m_player);
		if(closestPlayer != null)
		{ // Check for collision with any player
			if((m_currentDesiredPosition - closestPlayer.Physics.Position).magnitude < m_boundingBoxWidth)
			{ // Point away from player
				Vector2 dir = (m_currentDesiredPosition - m_trueDesiredPosition).normalized; // Move away from the square again
				m_currentDesiredPosition += dir * m_boundingBoxWidth;
			}
		}
	}
	
	private bool RestictDesiredPositionToOffside()
	{
		if(m_player.IsReceivingPass && m_player.Team.PassToPointActive)
			return false;
		
		// Offside capping applies only outside support runs, for players who are not the one-two
		// passer, and when no sequence is running.
		return !m_player.IsDoingSupportRun
			&& ( !(m_player.IsReceivingPass && m_player.Team.PassToPointActive) 
			   && m_player.Team.OneTwoPasser != m_player &&
			    !GameSession.IsRunningAnySequence);
	}
	
	public void SetForbiddenArea(Nullable<Rect> forbiddenArea = null)
	{
		m_forbiddenArea = forbiddenArea;
		UpdateDesiredPosition();
	}
	
	public bool Move(Vector2 destinationVector, bool chasingBall = false, float speedScale = 1f)
	{
		if(m_player.IsNudged || m_player.IsSliding || m_player.IsHeading)
			return false;

		m_destinationMagnitude = destinationVector.magnitude;
		
		// Movement only starts when the target is farther than the base radius. Sliding does not
		// double this radius. Non-chasing players who are close are stopped instead, and chasing
		// players keep their velocity.
		if(!NotInteractable && m_destinationMagnitude > this.m_radius)
		{
			float moveSpeed = GetMoveSpeed();
			
			// Speed is set at once, with no acceleration.
			m_velocity = destinationVector.normalized * (moveSpeed * speedScale);
			
			return true;
		}
		else if(!NotInteractable && !chasingBall)
		{
			Stop();
		}
		
		return false;
	}

	#region SetDesiredPosition

	public void SetDesiredPosition(Cell playerCell)
	{
		SetDesiredPosition(PitchPositionHelper.GetPlayerCellPosition(playerCell, m_player.IsOnLeftSide));
	}
	
	/// <summary>
	/// Sets the position where the player is desired.
	/// </summary>
	/// <param name="desiredPosition">Desired position.</param>
	/// <param name="force">This will force the player to move immediately to the desired position without going through restrictions (offside etc.)</param>
	public void SetDesiredPosition(Vector2 desiredPosition, bool force = false)
	{
		m_trueDesiredPosition = desiredPosition;

		if(force)
		{ // Force the current desired position to be the one given ->  < at least to satisfy receivers imminent need
			m_currentDesiredPosition = desiredPosition;
		}
		else
		{
			UpdateDesiredPosition();
		}
	}
	
	/// <summary>
	/// Sets the position where the player is desired in the current pitch. 
	/// This method adds the pitches different center point position to the desired position. This way players
	/// will always be set relative to the pitch.
	/// </summary>
	/// <param name="desiredPosition">Desired position.</param>
	public void SetDesiredPositionInPitch(Vector2 desiredPosition)
	{
		// Pitch targets are clamped into bounds and skip the offside and forbidden-area rules.
		desiredPosition = GetPointInBounds(desiredPosition);
		m_trueDesiredPosition = desiredPosition;
		m_currentDesiredPosition = desiredPosition;
	}
	#endregion

	/**
	 * \brief Set the factor that changes the move speed of the player when diving.
	 * \param diveFactor The diving speed factor = percentage of full move speed when diving.
	 */
	public void SetDiveFactor(float diveFactor)
	{
		m_diveFactor = diveFactor;
	}

	public void SetDiveHeight(float futureHeight, float diveRadius)
	{
		var y =GameGlobals.Pitch.Info.goalHeight;
		// A goalkeeper at Low height stays on the ground and stops moving instead of diving
		// upward.
		if (CurrentHeightStatus == EPlayerHeight.Low)
		{
			SetPlayerHeight(0, Ball.Instance.InAirHeight);
			this.m_velocity = Vector2.zero;
		}
		else
			SetPlayerHeight(futureHeight, diveRadius);
	}

	/// <summary>
	/// Sets the velocity of the player. Normally this will be set automatically after setting
	/// the desired position.
	/// </summary>
	/// <param name="velocity">Vector3 velocity.</param>
	public void SetVelocity(Vector2 velocity)
	{
		this.m_velocity = velocity;
	}

	/// <summary>
	/// Sets the run destination, that is where the player should move while there is no action going on.
	/// </summary>
	/// <param name="runDestination">Run destination.</param>
	public void SetRunDestination(Vector2 runDestination)
	{
		this.m_runDestination = runDestination;
	}

	/// <summary>
	/// Enable speed reduction of the player.
	/// </summary>
	/// <param name="percentage">Scale percentage of the player for max speed in range [0, 1], where 1f will mean no speed reduction.</param>
	private void EnableSpeedReduction(float percentage)
	{
		m_isSpeedReductionActive = true;
		m_speedReduction = Mathf.Clamp(percentage, 0f, 1f);
	}

	private void DisableSpeedReduction()
	{
		m_isSpeedReductionActive = false;
		m_speedReduction = 1f;
	}

	public float GetMoveSpeed()
	{
		// This global switch overrides every per-player modifier below.
		if(TimeHandler.UsePlayerMaxSpeed)
		{
			return GameSettings.Current.maxMoveSpeed;
		}

		// Calculate move speed based on skill
		float moveSpeed = StatCalculationsHelper.CalculateMoveSpeed(m_player.MoveSpeedSkill, 
		                                                         GameSettings.Current.minMoveSpeed, GameSettings.Current.maxMoveSpeed, m_player.IsDribbling);
		if(m_player.IsInjured)
		{ // Reduce speed for injuries - a little bit
			// Injury takes off a flat 1 unit before any scaling.
			moveSpeed -=  1;
		}
		
		if(m_player.IsDiving)
		{
			// A diving player uses the dive factor instead of the goalkeeper scale. The
			// skill-based speed reduction still applies on top of either.
			moveSpeed *= m_diveFactor;
		}
		else if(m_player.IsGoalKeeper && Ball.Instance.PlayerInPossession != m_player)
		{
			moveSpeed *= GameSettings.Current.gkMoveSpeedScale;
		}
		
		if(m_isSpeedReductionActive)
		{
			moveSpeed *= m_speedReduction;
		}
		
		return moveSpeed;
	}

	public float GetModifiedSpeed(float factor)
	{
		var moveSpeed = StatCalculationsHelper.CalculateMoveSpeed(m_player.MoveSpeedSkill, 
		                                                         GameSettings.Current.minMoveSpeed, GameSettings.Current.maxMoveSpeed, m_player.IsDribbling);
		if(m_player.IsGoalKeeper)
		{
			moveSpeed *= GameSettings.Current.gkMoveSpeedScale;
		}

		return moveSpeed * factor;
	}

	/// <summary>
	/// The distance with the current speed the player will have covered in the given time.
	/// </summary>
	public float DistanceCoveredInTime(float time)
	{
		float speed = GetMoveSpeed();
		return speed * time;
	}

	/**
	 * \brief Get the speed factor with which the player has to run in order to cover a distance in a given time.
	 * \param distance The distance to cover.
	 * \param time The time given.
	 * \return A value < 0 if the speed is not enough, or 0 < value <= 1 if the speed is enough to cover the distance.
	 */
	public float SpeedFactorToCoverDistanceInTime(float distance, float time)
	{
		// The result is measured against the speed without the skill reduction, which is removed
		// for the call and then restored. Example: 6 units in 2 seconds at speed 4 gives 0.75.
		float speedNeeded = distance / time;
		float speed = GetMoveSpeed();

		if(m_isSpeedReductionActive)
		{
			// dodge speed reduction
			float tmp = m_speedReduction;
			DisableSpeedReduction();
			speed = GetMoveSpeed();
			EnableSpeedReduction(tmp);
		}

		return speedNeeded / speed;
	}

	/// <summary>
	/// Calculates time in seconds for the player to reach its destination
	/// </summary>
	/// <returns>The time to cover distance.</returns>
	public float TimeToCoverDistance(Vector2 position)
	{
		return TimeToCoverDistance((position - CollisionPoint).magnitude);
	}

	public float TimeToCoverDistance(Vector2 from, Vector2 to)
	{
		return TimeToCoverDistance((to - from).magnitude);
	}

	private float TimeToCoverDistance(float distanceToPosition, float speed)
	{
		return distanceToPosition / speed;
	}
	
	private float TimeToCoverDistance(float distanceToPosition)
	{
		float speed = GetMoveSpeed();
		return distanceToPosition / speed;
	}

	/// <summary>
	/// Calculates the time to cover distance given the moveSpeed.
	/// </summary>
	/// <returns>Amount of seconds to reach the position</returns>
	/// <param name="position">Position.</param>
	/// <description>
	/// Next-Tick-Value = Current + (moveSpeed * deltaTime)
	/// 
	/// Physics:
	/// 	x = moveSpeed * time
	///  
	/// 1. A = friction
	/// 
	/// 1. 'Next-Tick-Value = Current + ((moveSpeed - acceleration*ticksInNextSecond) * deltaTime)': x = moveSpeed*time - A/2 * time^2
	/// 
	/// 2. x = ( (moveSpeed - A*time) * time
	///  
	/// 2. x = moveSpeed*time - A * time^2
	/// 2. x = moveSpeed*time - A * (time*time)
	/// 
	/// Physic-Kinematics:
	/// 
	/// 	x(position) = moveSpeed*t - 1/2*friction*t^2
	/// 	0			= 	moveSpeed*t					- position
	/// 	0 			=	c + b * t + 1/2 * a * t^2	- position
	/// 
	/// 	distance	= (moveSpeed + math.squrt(moveSpeed^2+2*a *position)/-a)
	/// 	distance	= (moveSpeed + math.squrt(moveSpeed^2+2*a*(x-position)/-a)
	/// </description>
	public float TimeToCoverDistance(Vector2 position, float moveSpeed)
	{
		float dist = (position - m_position).magnitude;
		// Time comes from solving dist = v*t + friction/2*t² for t. Example: v = 4, friction = 2,
		// dist = 6 gives sqrt(16 + 24) ≈ 6.32, so t ≈ 1.16 seconds. A non-positive discriminant
		// returns -1.
		float root = Mathf.Pow(moveSpeed, 2) + 2 * dist * m_friction;

		if(root <= 0)
		{
			return -1f;
		}

		float sqrt = Mathf.Sqrt(root);
		return (sqrt - moveSpeed) / m_friction;
	}

	public float TimeToReachBall(Ball ball, out Vector2 targetPosition)
	{
		Vector2 bPos = ball.Position;
		Vector2 player = Position;
		
		float timeToReach = 0f;
		float deltaT;
		// Iterative intercept: the player moves to where the ball was while the ball moves on.
		// This stops once a step takes 0.1 seconds or less. If that does not happen within 10
		// seconds of total time, it returns -1 with a zero target.
		while (timeToReach < 10f)
		{
			deltaT = TimeToCoverDistance(player, bPos);
			player = bPos; // Assume player is reaching the ball
			timeToReach += deltaT;
			bPos = ball.FuturePosition(timeToReach);
			
			if(deltaT <= 0.1f)
			{ // Close enough!
				targetPosition = bPos;
				return timeToReach;
			}
		}

		targetPosition = Vector2.zero;
		return -1f;
	}

	public bool HasReachedPosition()
	{
		return (this.CurrentDesiredPosition - this.CollisionPoint).magnitude < this.Radius;
	}
	
	/// <summary>
	/// Gets the position offset added with the player's height offset.
	/// </summary>
	/// <returns>The rect.</returns>
	public override Rect GetPositionedRect()
	{
		Rect rect;
		if (m_bounceRect.HasValue)
		{
			// The bounce rect is placed at the position shifted by height. With no bounce rect an
			// empty Rect is returned.
			var posWithHeightOffset = this.m_position + this.m_currentPlayerHeight * this.m_heightDisplacementDir;
			rect = m_bounceRect.Value;
			rect.x = posWithHeightOffset.x + this.m_bounceRect.Value.x;
			rect.y = posWithHeightOffset.y + this.m_bounceRect.Value.y;
		}
		else
			rect = new Rect();
		
		return rect;
	}

	/// <summary>
	/// Get the given point put into bounds, i.e. if point is outside of current pitch it will get moved into bounds.
	/// </summary>
	private Vector2 GetPointInBounds(Vector2 point)
	{
		Rect bounds = GameGlobals.Pitch.Bounds;
		if (! bounds.Contains(point))
		{
			// Points outside the pitch are capped toward the pitch centre.
			point = MathHelper.CapPointToBounds(bounds, GameGlobals.Pitch.CenterPoint, point);
		}
		return point;

	}
}
