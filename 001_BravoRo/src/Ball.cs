/*
 * Simulates one ball on a 2D pitch with a separate height axis. Planar motion and friction come
 * from MovingObjectBase; this class adds gravity, ground bounces, curve (swerve), spin and
 * skill-based deviation on top. The kick entry points (ShootBall, ShootCurveBall, PassBall,
 * HeadingPass, ThrowIn, GoalKick and others) apply skill noise to direction and force, release the
 * current holder, clear possession, set the velocity through Kick and then raise static events.
 * Update tracks the pitch cell, the invincibility windows and the rebroadcast timer, while
 * ExternalUpdate advances velocity, position and height. The Future*, TimeTo* and ForceTo* helpers
 * predict the flight from the same constant-acceleration formulas.
 */
using System;
using UnityEngine;

public class Ball : MovingObjectBase
{
	/// <summary>
	/// Set once in Awake; a second Ball throws there and leaves the first instance registered.
	/// </summary>
	private static Ball s_instance = null;
	public static Ball Instance
	{
		// Throws with the current stack trace when no Ball has run Awake yet; use HasInstance to
		// test without an exception.
		get
		{
			if (s_instance == null)
			{
				throw new UnityException("Ball: Missing instance!\n" + Environment.StackTrace);
			}
			return s_instance;
		}
	}

    public static bool HasInstance
    {
        get { return s_instance != null; }
    }

	private void Awake()
    {
        if (s_instance != null)
	    {
		    throw new UnityException("Ball: Only one instance allowed!");
	    }
	    s_instance = this;
    }
	
	/// <summary>
	/// Chooses the target height in CalculateShotZForce: None is ground level, Low is a quarter,
	/// Middle is half and High is the full usable goal height.
	/// </summary>
	public enum EShotForce
	{
		None,
		Low,
		Middle,
		High
	}

	/// <summary>
	/// Raised by BroadcastBallPositionChange with the position and the current cell, but never
	/// while BallOut reports the ball as out.
	/// </summary>
	public static event Action<UnityEngine.Vector3, Cell> EventBallPositionChanged;

	/// <summary>
	/// Arguments are the new holder (null when the ball is released) and
	/// PreviousPlayerInPossession.
	/// </summary>
	public static event Action<Player, Player> EventBallPossessionChanged;

    /// <summary>
    /// Arguments are passer, receiver and destination; the destination is non-null only for
    /// PassBallToPoint and ThrowInToPoint.
    /// </summary>
    public static event Action<Player, Player, UnityEngine.Vector2?> EventBallPassed;

    /// <summary>
    /// Raised by BoostPass, with the receiver, after the ball has been given upward velocity.
    /// </summary>
    public static event Action<Player> EventBallPassedHigh;

    /// <summary>
    /// Arguments are shooter, ball position at the kick, direction and force after noise has been
    /// applied.
    /// </summary>
    public static event Action<Player, UnityEngine.Vector2, UnityEngine.Vector2, float> EventBallShot;

    public static event Action<Player> EventBallShotSlideTackle;

	public static event Action EventBallBounced;

	/// <summary>
	/// Arguments are keeper, the last player in possession before the contact, and true for a
	/// bounce off the keeper or false when the keeper takes possession.
	/// </summary>
	public static event Action<Player, Player, bool> EventGKBallInteraction;

    public static event Action EventGoalKick;

    /// <summary>
    /// A public delegate field rather than an event, so outside code can also assign or invoke it;
    /// InitiateDiviation passes the input curve angle and the minimum and maximum deviation angles.
    /// </summary>
    public static Action<float, float, float> EventDivationInfo;

	/// <summary>
	/// Vertical acceleration per second squared; it is negative so height falls, and
	/// TimeToHitGround and ForceToReachHeight use its absolute value.
	/// </summary>
	public float m_gravity = -20f;

	/// <summary>
	/// Counted in Update calls after SetInvincible; with 2, the post-increment check sees 0, 1 and
	/// 2 without clearing, so invincibility ends on the fourth Update.
	/// </summary>
	public int m_invincibleLimit = 2;

	/// <summary>
	/// InAir is true strictly above this height; throw-ins start at it and BoostPass aims for it.
	/// </summary>
	public float m_inAirHeight = 1.5f;

	public float m_maxHeadingHeight = 2.5f;

	/// <summary>
	/// On ground contact, a downward speed above this bounces; a speed at or below it settles to
	/// zero.
	/// </summary>
	public float m_bounceVelThreshold = 5f;

	/// <summary>
	/// Combined with the weather bounce factor; with 0.5 and a weather factor of 1, a landing at -8
	/// leaves upward at 4.
	/// </summary>
	public float m_bounceVelDecreaseFactor = 0.5f;

	/// <summary>
	/// Starting swerve rate in degrees per second; only the pass swerve branch of UpdateSwerve uses
	/// m_swerveVelocity.
	/// </summary>
	public float m_initialSwerveVelocity = 2f;

	/// <summary>
	/// Added to the swerve rate each second, so a negative value slows the turning.
	/// </summary>
	public float m_swerveDeceleration = -2f;

    /// <summary>
    /// Scales the direction vector received from the post-hit event before it becomes the planar
    /// velocity.
    /// </summary>
    public float m_postBounceDampening = 0.5f;

    /// <summary>
    /// Degrees per second toward the deviation target, further scaled by normalized travel time in
    /// UpdateDivation.
    /// </summary>
    public float m_divationSpeed = 10f;

    public GameObject m_visuals;

	/// <summary>
	/// Recomputed every Update and in SetPosition, then compared with m_prevCell to decide whether
	/// to broadcast.
	/// </summary>
	private Cell m_ballCell = default(Cell);

	/// <summary>
	/// The last cell that was broadcast from Update; it changes only when a new cell is seen.
	/// </summary>
	private Cell m_prevCell = default(Cell);

	/// <summary>
	/// Position before the latest SetPosition or UpdatePosition step.
	/// </summary>
	private Vector2 m_prevPosition = Vector2.zero;

	/// <summary>
	/// Aim point of a curved shot; InitiateDiviation rotates it about the ball, and the shot branch
	/// of UpdateSwerve steers toward it.
	/// </summary>
	private Vector2 m_shotTarget = Vector2.zero;

	/// <summary>
	/// Written through the Height property wherever HasBouncedSinceLastAir must stay in step with
	/// ground crossings.
	/// </summary>
	private float m_height;

	private float m_zVelocity;

	private float m_swerveVelocity;

    /// <summary>
    /// Total curve angle in degrees, set to twice the capped curve angle; the shot branch of
    /// UpdateSwerve spreads up to twice this value over the flight.
    /// </summary>
    private float m_shotCurveAngle;

    /// <summary>
    /// Expected flight time of a curved shot, set to 0.8 of the predicted time; a negative value
    /// selects the decelerating pass branch of UpdateSwerve.
    /// </summary>
    private float m_targetTravelTime;

    /// <summary>
    /// Seconds of planar motion since ShootCurveBall reset it; it feeds the normalized time used by
    /// swerve and deviation.
    /// </summary>
    private float m_travelTime;

    /// <summary>
    /// Curve angle already applied, so each frame rotates only by the difference to the new
    /// smoothed angle.
    /// </summary>
    private float m_prevAngle;

	private int m_swerveDirectionSign = 1;

	private Vector2 m_initialVelDirection = Vector2.zero;

	/// <summary>
	/// With the timer, Update rebroadcasts the position after at most one second of unsequenced
	/// play even if the cell is unchanged.
	/// </summary>
	private const float c_ballUpdateTime = 1f;

	private float m_ballUpdateTimer;

	/// <summary>
	/// Set by DribbleBall; while both this and m_invincible are set, friction is skipped in
	/// UpdateVelocity.
	/// </summary>
	private bool m_justDribbled;

	private bool m_invincible;

	/// <summary>
	/// A float counter incremented per Update; see m_invincibleLimit for when it clears.
	/// </summary>
	private float m_invincibleFrameCount;

	/// <summary>
	/// Real time of the last SetInvincible; m_invincibleToPlayer is cleared one real second after
	/// it, independent of time scale.
	/// </summary>
	private float m_invincibleTime;

	/// <summary>
	/// This player cannot snatch the ball until that second has passed, even after the frame-based
	/// invincibility has ended.
	/// </summary>
	private Player m_invincibleToPlayer;

	private Player m_playerInPossession;

	/// <summary>
	/// The last non-null holder; unlike m_playerInPossession it survives a release, so shooters and
	/// keepers can still be identified.
	/// </summary>
	private Player m_lastPlayerInPossession;

	/// <summary>
	/// Deviation already applied to the velocity, in degrees, moving toward m_targetDiviationAngle.
	/// </summary>
	public float m_diviationAngle { get; private set; }

	public float m_targetDiviationAngle { get; private set; }

	/// <summary>
	/// A 0 to 1 estimate set by ShootBall; it is reset on possession, post hits and ball out, and
	/// it scales keeper control and deviation spread.
	/// </summary>
	public float shotPercentageToTarget { get; set; }

	public bool lastKickWasPass { get; private set; }

	public Cell BallCell
	{
		get
		{
			return this.m_ballCell;
		}
	}

	public float Height
	{
		get
		{
			return this.m_height;
		}
		set
		{
			// Rising from the ground (0 to 0.2) sets the flag, and landing from above zero (0.3 to
			// 0) clears it; other changes leave it as it is.
			if (!this.HasBouncedSinceLastAir && this.m_height <= 0f && value > 0f)
			{
				this.HasBouncedSinceLastAir = true;
			}
			else if (this.HasBouncedSinceLastAir && this.m_height > 0f && value <= 0f)
			{
				this.HasBouncedSinceLastAir = false;
			}
			this.m_height = value;
		}
	}

	public float ZVelocity
	{
		get
		{
			return this.m_zVelocity;
		}
		set
		{
			this.m_zVelocity = value;
		}
	}

	public Vector2 PrevPosition
	{
		get
		{
			return this.m_prevPosition;
		}
	}

	public float InAirHeight
	{
		get
		{
			return this.m_inAirHeight;
		}
	}

	public Vector3 Velocity3D
	{
		get
		{
			// Planar x and y come from the base velocity; z is the vertical velocity.
			return new Vector3(this.m_velocity.x, this.m_velocity.y, this.m_zVelocity);
		}
	}

    /// <summary>
    /// Set by the ball-out event and cleared in Update once the ball is still in all three axes.
    /// </summary>
    public bool IsOut { get; set; }

    public bool IsLoose
	{
		get
		{
			return this.m_playerInPossession == null;
		}
	}

	public Player PlayerInPossession
	{
		get
		{
			return this.m_playerInPossession;
		}
	}

	public Player PreviousPlayerInPossession { get; private set; }

	public Player LastPassingPlayer { get; set; }

	public Player LastPlayerInPossession
	{
		get
		{
			return this.m_lastPlayerInPossession;
		}
	}

    public Player LastPlayerToTouch { get; set; }

	public bool IsStill2D
	{
		get
		{
			// Exact comparison with zero, so any remaining planar speed counts as moving.
			return this.m_velocity == Vector2.zero;
		}
	}

	public bool IsStill3D
	{
		get
		{
			return this.IsStill2D && this.m_zVelocity == 0f;
		}
	}

	public bool InAir
	{
		get
		{
			return this.m_height > this.m_inAirHeight;
		}
	}

	public bool CanApplyAftertouch
	{
		get
		{
			// Aftertouch is possible only while the ball is off the ground and still rising, and
			// no swerve or spin is already active.
			return !this.IsSwerving && !this.IsSpinning && this.m_height > 0f && this.m_zVelocity > 0f;
		}
	}

	public bool IsSwerving { get; private set; }

	public bool IsSpinning { get; private set; }

	public bool IsDiviating { get; private set; }

    public bool WasLastPossessionPCTeam
    {
        get { return m_lastPlayerInPossession != null && m_lastPlayerInPossession.IsPCPlayer; }
    }

	public override bool NotInteractable
	{
		get
		{
			// The same flag that blocks TrySnatchBall; it is cleared after the frame count in
			// Update.
			return this.m_invincible;
		}
	}

    public bool HasBouncedSinceLastAir { get; private set; }

	protected override void Start()
	{
		// The start position is set after base.Start so that the base state exists before
		// SetPosition.
		base.Start();
		this.SetStartPosition();
		GameGlobals.BallOut.EventHitPost += OnEventHitPost;
		GameGlobals.BallOut.EventBallOut += OnBallOut;
        SequenceOverseer.OnSequenceActivated += OnSequenceActivate;
        // Scales the inherited friction once; every later prediction uses the scaled value.
        m_friction *= WeatherManager.FrictionFactor;
	}

    void OnDestroy()
    {
        // The events are static, so a destroyed ball must unsubscribe or the publishers keep
        // calling it.
        GameGlobals.BallOut.EventHitPost -= OnEventHitPost;
        GameGlobals.BallOut.EventBallOut -= OnBallOut;
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivate;
    }

	protected override void SetupBaseMembers()
	{
		this.m_minVelocity = 0.1f;
		this.m_radius = 0.15f;
		// The rebroadcast timer starts full, so the first timed broadcast comes one second into
		// unsequenced play.
		this.m_ballUpdateTimer = c_ballUpdateTime;
	}

	public void SetStartPosition()
	{
		this.SetPosition(GameGlobals.Pitch.CenterPoint, true);
	}

	/// <summary>
	/// Broadcasts at once regardless of a cell change; by default it zeroes planar and vertical
	/// velocity and ends swerve and spin, but height is not reset.
	/// </summary>
	public void SetPosition(Vector3 position, bool clearVelocity = true)
	{
		this.m_prevPosition = this.m_position;
		this.m_position = position;
		this.m_ballCell = PitchPositionHelper.GetBallCell(this.m_position);
		if (clearVelocity)
		{
			this.ResetVelocities(true);
		}
		this.BroadcastBallPositionChange();
	}

    void BroadcastBallPositionChange()
    {
        // Returns early while the ball is out, so neither listeners nor the timer reset see
        // out-of-play positions.
        if (GameGlobals.BallOut.BallIsOut)
        {
            return;
        }
        if (Ball.EventBallPositionChanged != null)
        {
            Ball.EventBallPositionChanged(this.m_position, this.m_ballCell);
        }
        this.m_ballUpdateTimer = c_ballUpdateTime;
    }

	/// <summary>
	/// Outfield limit is Lerp(bounce min, bounce max, technique over SkillMax); with min 10, max 20
	/// and half skill that gives 15. Keepers also multiply by Lerp(1.5, 0.25,
	/// shotPercentageToTarget), so a 0.5 shot gives 0.875 and 15 becomes 13.125. Squared magnitudes
	/// are compared to avoid a square root.
	/// </summary>
	public bool IsVelocityTooHigh(Player player, float scale = 1f)
	{
		GameSettings.Settings settings = GameSettings.Current;
		float maxControllableSpeed = (!player.IsGoalKeeper) ? Mathf.Lerp(settings.bounceThresholdPlayerMin, settings.bounceThresholdPlayerMax, (float)player.TechniqueSkill / (float)GameGlobals.SkillMax) : (Mathf.Lerp(settings.bounceThresholdGKMin, settings.bounceThresholdGKMax, (float)player.TechniqueSkill / (float)GameGlobals.SkillMax) * Mathf.Lerp(1.5f, 0.25f, this.shotPercentageToTarget));
		maxControllableSpeed *= scale;
		return this.m_velocity.sqrMagnitude > maxControllableSpeed * maxControllableSpeed;
	}

	public void BounceOffPlayer(Player player, float dampeningFactor, bool bounce3D = false, Vector3? direction = null)
	{
		// A second contact with the same player is ignored until someone else has touched the
		// ball.
		if (this.LastPlayerToTouch == player)
		{
			return;
		}
		if (player == null)
		{
			Debug.LogError("Can't bounce of NULL!");
			return;
		}
		if (player.IsGoalKeeper)
		{
			// Runs before LastPlayerToTouch is updated, because TriggerGKInteraction ignores a
			// keeper who is already the last toucher.
			this.TriggerGKInteraction(player, this.m_lastPlayerInPossession, true);
        }

        this.LastPlayerToTouch = player;

        // The reflection plane is the player's facing direction, unless a keeper has a non-zero
        // reflection override.
        Vector3 planeNormal = (!player.IsGoalKeeper || player.BallReflectionOverride == Vector3.zero) ? (Vector3)player.FacingDirection : player.BallReflectionOverride;
        if (direction != null)
        {
            // Keeps the current planar speed times the damping along the given x and y, so it
            // needs a unit direction to preserve speed; z is taken from the direction as is.
            m_velocity = new Vector2(direction.Value.x, direction.Value.y) * m_velocity.magnitude * dampeningFactor;
            m_zVelocity = direction.Value.z;
        }
        else if (!bounce3D)
        {
            Reflect2DVelocity(planeNormal, dampeningFactor);
        }
        else
        {
            ReflectVelocity(planeNormal, dampeningFactor);
        }
        // Invincibility with no specific player stops any snatch for the next few frames after the
        // bounce.
        SetInvincible();
    }

	void ReflectVelocity(Vector3 planeNormal, float dampeningFactor)
    {
        // Reflects the full 3D velocity, so a bounce can also turn a rising ball downward, and all
        // three components are damped.
        Vector3 toReflect = Velocity3D;
        toReflect = Vector3.Reflect(toReflect, planeNormal);
        DebugUtility.DrawScreenLineTimed(Position, Position + new Vector2(toReflect.normalized.x, toReflect.normalized.y) * 10f, Color.green, 5f);

        m_velocity.x = toReflect.x * dampeningFactor;
        m_velocity.y = toReflect.y * dampeningFactor;
        m_zVelocity = toReflect.z * dampeningFactor;

    }

    public void Reflect2DVelocity(Vector2 planeNormal, float dampeningFactor)
    {
        Vector2 toReflect = m_velocity;
        // The Vector2 is widened with z = 0 for Vector3.Reflect and narrowed back, so vertical
        // velocity is untouched.
        toReflect = Vector3.Reflect(toReflect, planeNormal) * dampeningFactor;
        m_velocity.x = toReflect.x;
        m_velocity.y = toReflect.y;
    }

    public void SetVelocity3D(Vector3 velocity)
    {
        m_velocity = new Vector2(velocity.x, velocity.y);
        m_zVelocity = velocity.z;
    }

    void OnEventHitPost(Vector3 newDirection)
    {
        // Replaces only the planar velocity; vertical speed carries on through the post hit.
        newDirection *= m_postBounceDampening;
        m_velocity.x = newDirection.x;
        m_velocity.y = newDirection.y;
        shotPercentageToTarget = 0f;
    }

    private void OnBallOut(BallOut.EBallOutType type)
    {
        IsOut = true;
        shotPercentageToTarget = 0f;
    }

    private void OnSequenceActivate(ESequenceType type)
    {
        LastPassingPlayer = null;
    }

	private void TriggerGKInteraction(Player goalKeeper, Player shooter, bool bounced)
	{
		// Suppresses repeats: a keeper already holding or last touching the ball raises no further
		// event.
		if (this.m_lastPlayerInPossession == goalKeeper || this.LastPlayerToTouch == goalKeeper)
		{
			return;
		}
		if (Ball.EventGKBallInteraction != null)
		{
			Ball.EventGKBallInteraction(goalKeeper, shooter, bounced);
		}
	}

	protected override void Update()
	{
        base.Update();

        // IsOut is cleared only once the ball has stopped in all three axes.
        if (IsOut && IsStill3D)
        {
            IsOut = false;
        }

        if (this.m_invincible)
        {
            // Post-increment: the comparison uses the count before this frame's increment.
            if (this.m_invincibleFrameCount++ > (float)this.m_invincibleLimit)
            {
                this.m_invincibleFrameCount = 0f;
                this.m_invincible = false;
                this.m_justDribbled = false;
            }
        }
        // Real time is used here, so the one-second block ignores time scale.
        if (this.m_invincibleToPlayer != null && this.m_invincibleTime + 1f <= Time.realtimeSinceStartup)
        {
            this.m_invincibleToPlayer = null;
        }
        this.m_ballCell = PitchPositionHelper.GetBallCell(this.m_position);
        // Broadcasts on a cell change or when the timer has run out; the timer counts down only
        // while a session exists and no sequence runs, so during sequences only cell changes
        // broadcast.
        if (this.m_ballCell != this.m_prevCell || this.m_ballUpdateTimer <= 0f)
        {
            this.m_prevCell = this.m_ballCell;
            this.BroadcastBallPositionChange();
		}
		else if (GameSession.Exists() && !GameSession.IsRunningAnySequence)
		{
			this.m_ballUpdateTimer -= Time.smoothDeltaTime;
		}
	}

    public void ExternalUpdate(bool ignoreFrictionIfControlled = true)
    {
        // Friction is skipped while a player holds the ball unless the caller passes false.
        UpdateVelocity(ignoreFrictionIfControlled && this.PlayerInPossession != null);
        UpdatePosition();
        RefreshCollisionPoint();
    }

	protected override void UpdatePosition()
	{
		// Saved before the base moves the ball so PrevPosition is the position from one step
		// earlier.
		this.m_prevPosition = this.m_position;
		base.UpdatePosition();
		UpdateHeight(this.m_zVelocity);
	}

	public void UpdateHeight(float zVelocity)
	{
		// Goes through the Height property twice when clamping, so a landing passes through a
		// negative value and then 0 and clears HasBouncedSinceLastAir.
		this.Height += zVelocity * Time.smoothDeltaTime;
		if (this.Height < 0f)
		{
			this.Height = 0f;
		}
		// Shifts the collision point in proportion to height along the displacement direction; at
		// height 0 it sits on the ground position.
		this.m_collisionOffset = this.m_height * this.m_heightDisplacementDir;
	}

	protected override void UpdateVelocity()
	{
		// The parameterless override always applies friction, subject to the dribble check below.
		this.UpdateVelocity(false);
	}

	private void UpdateVelocity(bool ignoreFriction = true)
	{
		if (!ignoreFriction)
		{
			// Friction is skipped while the ball was just dribbled and is still invincible,
			// keeping the dribble touch at its set speed.
			if (!this.m_justDribbled || !this.m_invincible)
			{
				base.UpdateVelocity();
			}
		}
		if (!this.IsStill2D)
		{
			// Only planar motion counts as travel time for swerve and deviation.
			this.m_travelTime += Time.deltaTime;
		}
		// Vertical motion runs first, then curve and deviation rotate the friction-updated planar
		// velocity.
		this.UpdateZVelocity();
		this.UpdateSwerve();
        this.UpdateDivation();
	}

	private void UpdateZVelocity()
	{
		// Gravity acts only while the ball is above the ground; upward velocity at height 0 is
		// left alone so a kick can lift off.
		if (this.m_height > 0f)
		{
			this.m_zVelocity += this.m_gravity * Time.smoothDeltaTime;
		}
		else if (this.m_zVelocity < 0f)
		{
			if (Mathf.Abs(this.m_zVelocity) > this.m_bounceVelThreshold)
			{
				// With threshold 5, factor 0.5 and weather factor 1, a landing at -8 rebounds at 4
				// while -4 settles to 0; any bounce ends swerve and spin.
				this.m_zVelocity = -this.m_zVelocity * this.m_bounceVelDecreaseFactor * WeatherManager.BallBounceFactor;
				this.IsSwerving = this.IsSpinning = false;
				if (Ball.EventBallBounced != null)
				{
					Ball.EventBallBounced();
				}
			}
			else
			{
				this.m_zVelocity = 0f;
			}
		}
	}

	private void UpdateSwerve()
	{
		if (!this.IsSwerving)
		{
			return;
		}
        // The pass branch turns at a rate that changes by m_swerveDeceleration per second and
        // stops once the heading is more than m_shotCurveAngle away from the initial direction.
        if (m_targetTravelTime < 0f)
        {
            this.m_swerveVelocity += this.m_swerveDeceleration * Time.deltaTime;
            float d = this.m_swerveVelocity * Time.deltaTime;
            // Multiplying by the sign of y mirrors the turn direction for balls travelling in
            // negative y.
            this.m_velocity = MathHelper.RotateVector(this.m_velocity, d * Mathf.Deg2Rad * (float)this.m_swerveDirectionSign * Mathf.Sign(this.m_velocity.y));
            if (Vector2.Angle(this.m_initialVelDirection, this.m_velocity.normalized) > this.m_shotCurveAngle)
            {
                this.IsSwerving = false;
            }
        }
        else
        {
            // A cosine, not an angle: above 0.99 the velocity is within about 8.1 degrees of the
            // target, and below 0 the target lies behind the ball.
            float angleToTarget = Vector2.Dot((this.m_shotTarget - this.m_position).normalized, this.m_velocity.normalized);

            if (angleToTarget > 0.99f)
            {
                float diffAngle = Vector2.Angle(this.m_shotTarget - this.m_position, this.m_velocity.normalized);
                this.IsSwerving = false;
                // Snaps the remaining angle toward the target and ends the swerve so the ball does
                // not bend past the aim point.
                this.m_velocity = MathHelper.RotateVector(this.m_velocity, -diffAngle * Mathf.Deg2Rad * (float)this.m_swerveDirectionSign * Mathf.Sign(this.m_velocity.y));
            }
            else if (angleToTarget < 0f)
            {
                this.IsSwerving = false;
            }
            else
            {
                float travelTimeNorm = this.m_travelTime / this.m_targetTravelTime;

                // SmoothStep clamps its time input to 0 to 1; with m_shotCurveAngle 10 and half
                // the travel time gone, 10 of the total 20 degrees have been applied.
                float currentAngle = Mathf.SmoothStep(0, this.m_shotCurveAngle * 2f, travelTimeNorm);

                float newAngle = currentAngle - this.m_prevAngle;

                this.m_prevAngle = currentAngle;

                this.m_velocity = MathHelper.RotateVector(this.m_velocity, -newAngle * Mathf.Deg2Rad * (float)this.m_swerveDirectionSign);

                // The swerve also ends once the expected travel time has passed, even if the ball
                // has not lined up with the target.
                if (this.m_travelTime > this.m_targetTravelTime)
                {
                    this.IsSwerving = false;
                }
            }
        }
    }

    private void UpdateDivation()
    {
        if (!this.IsDiviating)
        {
            return;
        }

        // The deviation stops without rotating when the ball is still or no positive flight time
        // exists.
        if (IsStill2D || m_targetTravelTime <= 0f)
        {
            this.IsDiviating = false;
            return;
        }
            
        if (this.m_travelTime > 0f)
        {
            float travelTimeNorm = this.m_travelTime / this.m_targetTravelTime;
            float previousDiviationAngle = this.m_diviationAngle;
            // The step grows with flight progress; with speed 10, half the time gone and dt 0.02,
            // the angle moves at most 0.1 degrees this frame.
            this.m_diviationAngle = Mathf.MoveTowards(this.m_diviationAngle, this.m_targetDiviationAngle, m_divationSpeed * travelTimeNorm * Time.deltaTime);
            
            // Rotates only by this frame's change, so the total rotation equals m_diviationAngle.
            this.m_velocity = MathHelper.RotateVector(this.m_velocity, (this.m_diviationAngle - previousDiviationAngle) * Mathf.Deg2Rad);

            // Also ends as soon as vertical velocity is exactly zero, which includes ground shots
            // kicked with no lift.
            if (Mathf.Approximately(this.m_diviationAngle, this.m_targetDiviationAngle) || ZVelocity == 0)
            {
                this.IsDiviating = false;
            }
        }
    }

	private void ResetVelocities(bool resetHeight = true)
	{
		// Vector3.zero is narrowed to Vector2; height itself is kept, so a ball reset in the air
		// falls under gravity.
		this.m_velocity = Vector3.zero;
		this.IsSwerving = this.IsSpinning = false;
		if (resetHeight)
		{
			this.m_zVelocity = 0f;
		}
	}

	public Vector2 StopPosition(float scale = 1f)
	{
		// Distance to rest is v²/(2|f|); speed 10 with friction magnitude 5 stops 10 units ahead,
		// multiplied by scale. A still ball returns its own position.
		float frictionMagnitude = Mathf.Abs(this.m_friction);
		float stopDistance = this.m_velocity.sqrMagnitude / (frictionMagnitude * 2f);
		return this.m_position + this.m_velocity.normalized * stopDistance * scale;
	}

	/// <summary>
	/// Samples FutureHeight every 0.05 s up to 1 s and takes the first sample at or below the
	/// target height. It keeps whichever of that sample and the previous one is nearer; for
	/// example, from height 3 with no vertical speed and gravity -20, the target 1 is met at 0.45 s
	/// (0.975) rather than 0.4 s (1.4). It returns false if the height is not reached within a
	/// second.
	/// </summary>
	public bool PositionAtHeight(float height, out UnityEngine.Vector2 position, bool useCollisionPoint = false)
	{
		float time = 0.05f;
		float prevTime = 0f;
		float prevHeight = this.m_height;
		for (int i = 0; i < 20; i++)
		{
			float sampleHeight = this.FutureHeight(time);
			if (sampleHeight <= height)
			{
				if (Mathf.Abs(height - sampleHeight) > Mathf.Abs(height - prevHeight))
				{
					time = prevTime;
				}
				position = (useCollisionPoint ? this.FutureCollisionPoint(time) : this.FuturePosition(time));
				return true;
			}
			prevTime = time;
			prevHeight = sampleHeight;
			time += 0.05f;
		}
		position = Vector2.zero;
		return false;
	}

	public UnityEngine.Vector2 FuturePosition(float time)
	{
		UnityEngine.Vector2 travel = this.m_velocity * time;
		// Constant-acceleration travel along the current direction: speed 10 with friction -5
		// after 1 s gives 10 - 2.5 = 7.5 units.
		float frictionTravel = 0.5f * this.m_friction * time * time;
		UnityEngine.Vector2 frictionOffset = frictionTravel * this.m_velocity.normalized;
		return this.m_position + travel + frictionOffset;
	}

	public UnityEngine.Vector2 FutureCollisionPoint(float time)
	{
		UnityEngine.Vector2 position = this.FuturePosition(time);
		float height = this.FutureHeight(time);
		// Predicted heights below ground are treated as 0, so the point never shifts the opposite
		// way.
		if (height < 0f)
		{
			height = 0f;
		}
		return position + height * this.m_heightDisplacementDir;
	}

	/// <summary>
	/// Free fall from rest: the current vertical velocity is ignored; 5 units at gravity -20 takes
	/// sqrt(0.5), about 0.71 s. A negative argument means the current height.
	/// </summary>
	public float TimeToHitGround(float height = -1f)
	{
		if (height < 0f)
		{
			height = this.m_height;
		}
		if (height == 0f)
		{
			return 0f;
		}
		return Mathf.Sqrt(2f * height / Mathf.Abs(this.m_gravity));
	}

	public float FutureHeight(float time)
	{
		// Pure parabola with no ground clamp or bounce, so it turns negative after landing.
		float velocityRise = this.m_zVelocity * time;
		float gravityDrop = 0.5f * this.m_gravity * time * time;
		return this.m_height + velocityRise + gravityDrop;
	}

	public float TimeToCoverDistance(UnityEngine.Vector2 to, bool useCollisionPoint = false)
	{
		return this.TimeToCoverDistance(to, this.m_velocity.magnitude, useCollisionPoint);
	}

    public float TimeToCoverDistance(UnityEngine.Vector2 from, UnityEngine.Vector2 to)
    {
        return TimeToCoverDistance((to - from).magnitude, m_velocity.magnitude);
    }

    /// <summary>
    /// The force argument is a speed; with useCollisionPoint the distance is measured from the
    /// raised collision point.
    /// </summary>
    public float TimeToCoverDistance(UnityEngine.Vector2 to, float force, bool useCollisionPoint = false)
	{
		Vector2 origin = this.m_position;
		
        if (useCollisionPoint)
        {
            origin += m_heightDisplacementDir * m_height;
        }
        float distance = (to - origin).magnitude;
        return TimeToCoverDistance(distance, force);
	}
    public bool WillReachTarget(UnityEngine.Vector2 target)
    {
        // Same discriminant as TimeToCoverDistance: true only if the ball still has speed when it
        // has covered the distance.
        return Mathf.Pow(m_velocity.magnitude, 2) + 2 * (target - Position).magnitude * m_friction > 0;
    }
    public float TimeToCoverDistance(float distance, float force)
    {
        float firstPart = force;
        // Solves d = v·t + ½·f·t² for t, giving t = (sqrt(v² + 2fd) - v) / f. With v 10, f -5 and
        // d 5 that is (7.07 - 10) / -5, about 0.59 s; at d 10 the discriminant is 0 and -1 is
        // returned, so reaching the point exactly at rest counts as not reaching it.
        float secondary = Mathf.Pow(firstPart, 2) + 2 * distance * this.m_friction; //quadratic

        if (secondary <= 0)
            return -1;

        float sqrt = Mathf.Sqrt(secondary);
        float result = (sqrt - firstPart) / this.m_friction;
        return result;
    }
    public float ForceToCoverDistance(Vector2 to, float friction)
    {
        float distance = (to - m_position).magnitude;
        // The speed that comes to rest exactly at the distance: sqrt(2 × 5 × 10) = 10 for friction
        // magnitude 5 and distance 10.
        float force = Mathf.Sqrt(2f * Mathf.Abs(friction) * Mathf.Abs(distance));
        return force;

    }

    public float ForceToCoverDistance(float distance, float friction)
    {
        // Also used on height with gravity, giving the launch speed that peaks at the given rise.
        float force = Mathf.Sqrt(2f * Mathf.Abs(friction) * Mathf.Abs(distance));
        return force;
    }

	public float ForceToReachHeight(float targetHeight, float startingHeight, float gravity, float time)
	{
		float gravityMagnitude = Math.Abs(gravity);
		// From h = h0 + v·t - ½·|g|·t²: reaching 1.5 from 0 in 1 s at gravity 20 needs (1.5 + 10)
		// / 1 = 11.5. The time must be non-zero.
		return (targetHeight + 0.5f * gravityMagnitude * time * time - startingHeight) / time;
    }

    public void AssignPlayerInPossession(Player player)
    {
        // PreviousPlayerInPossession changes only when a different non-null holder is replaced,
        // including by null.
        if (this.m_playerInPossession != null && this.m_playerInPossession != player)
        {
            this.PreviousPlayerInPossession = this.m_playerInPossession;
        }
        this.m_playerInPossession = player;
        // Any possession change, release included, clears the bounce flag.
        this.HasBouncedSinceLastAir = false;
        if (Ball.EventBallPossessionChanged != null)
        {
            Ball.EventBallPossessionChanged(this.m_playerInPossession, this.PreviousPlayerInPossession);
        }
        if (player != null && player.IsGoalKeeper)
        {
            // Runs before m_lastPlayerInPossession is updated, so the shooter argument is the
            // holder before the keeper.
            this.TriggerGKInteraction(player, this.m_lastPlayerInPossession, false);
        }
        if (player != null)
        {
            // A release keeps the last holder and last toucher; only a real holder replaces them
            // and clears the shot estimate.
            this.m_lastPlayerInPossession = player;
            this.LastPlayerToTouch = player;
            shotPercentageToTarget = 0f;
        }
    }

	public void ReleaseBall()
	{
		if (this.m_playerInPossession != null)
		{
			this.m_playerInPossession.ReleaseBall();
		}
        this.AssignPlayerInPossession(null);
        // Also releases the controls held by the PlayerController instance.
        PlayerController.Instance.ReleaseControls(false);
	}

    public bool TrySnatchBall(Player player)
    {
        if (this.m_invincible)
        {
            Debug.LogWarning("Trying to snatch invincible ball: " + player.name);
        }
        // Invincibility, an out ball or a ball in the goal all refuse the snatch.
        if (this.m_invincible || this.IsOut || GameGlobals.BallOut.BallIsInGoal)
        {
            return false;
        }

        if (this.m_invincibleToPlayer == player)
        {
            return false;
        }
        // The ball can be taken when it is loose, when the holder is not interactable, or when the
        // holder no longer overlaps the ball.
        if (this.m_playerInPossession == null || this.m_playerInPossession.Physics.NotInteractable || !MathHelper.IsColliding(this.m_playerInPossession.Physics, this, false))
        {
            // A heading player keeps the vertical velocity; planar velocity is always zeroed.
            this.ResetVelocities(!player.IsHeading);
            if (this.m_playerInPossession != null && this.m_playerInPossession != player)
            {
                this.m_playerInPossession.ReleaseBall();
            }
            this.AssignPlayerInPossession(player);
            return true;
        }
        return false;
    }

	public void DribbleBall(UnityEngine.Vector2 direction, float force)
	{
		if (this.m_playerInPossession == null)
			return;
		this.m_justDribbled = true;
		this.SetInvincible();
		// Places the ball just outside the holder: player radius plus 1.1 ball radii along the
		// direction, e.g. 0.3 + 0.165 = 0.465. The direction should be a unit vector. Possession
		// is not released.
		this.m_position = this.m_playerInPossession.Physics.CollisionPoint + direction * (this.m_playerInPossession.Physics.Radius + this.Radius * 1.1f);
		this.Kick(direction, force, 0f);
	}

    public void SlideTackleShot(UnityEngine.Vector2 direction, float force, Player slideTacklePlayer)
    {
        this.SetInvincible();

        // With a tackler there is no noise and the tackler becomes shooter and last toucher;
        // without one, the current holder must exist because its skill is read before the null
        // check.
        var usingTackler = slideTacklePlayer != null;

        var shooter = usingTackler ? slideTacklePlayer : this.m_playerInPossession;

        if (!usingTackler)
        {
            PassApplyNoiseToBallDirection(ref direction, this.m_playerInPossession.ShootSkill, false, !shooter.IsPCPlayer, 1f);
            ApplyNoiseToBallForce(ref force, this.m_playerInPossession.ShootSkill, false, !shooter.IsPCPlayer, false, 1f);
        }

        if (this.m_playerInPossession != null)
        {
            this.m_playerInPossession.ReleaseBall();
		}
        this.AssignPlayerInPossession(null);

        if (usingTackler)
        {
            this.LastPlayerToTouch = slideTacklePlayer;
        }

        this.Kick(direction, force, 0f);

        // The normal shot event fires only without a tackler, and the slide tackle event only with
        // one.
        if (!usingTackler && Ball.EventBallShot != null)
		{
            Ball.EventBallShot(shooter, this.m_position, direction, force);
		}

        if (usingTackler)
        {
            Debug.Log("Slide tackle shot");
            if (Ball.EventBallShotSlideTackle != null)
            {
                Ball.EventBallShotSlideTackle(shooter);
            }
        }
    }

    public void ShootBall(Player shooter, UnityEngine.Vector2 direction, float force, float zForce, float percentageToTarget, float inputCurveAngle, float cappedCurveAngle, bool useHeaderSkill = false, Player slideTacklePlayer = null)
    {
        // Blocks the shooter from snatching its own shot for one real second.
        this.SetInvincible(shooter);
        this.shotPercentageToTarget = percentageToTarget;
        var usingTackler = slideTacklePlayer != null;
        if (usingTackler)
        {
            shooter = slideTacklePlayer;
        }
        if (!usingTackler)
        {
            // Vertical force always uses shoot skill, while planar force uses heading skill for
            // headers.
            ApplyNoiseToBallForce(ref zForce, shooter.ShootSkill, false, !shooter.IsPCPlayer);
            var skill = useHeaderSkill ? shooter.HeadingSkill : shooter.ShootSkill;
            var extraNoise = ApplyNoiseToBallForce(ref force, skill, false, !shooter.IsPCPlayer);

            var noiseScale = 1f;

            // A force multiplier above 1 from a player below skill 5 widens the deviation:
            // multiplier 1.1 at skill 3 gives 1.1 + 0.1 = 1.2.
            if (extraNoise > 1f && skill < 5)
            {
                noiseScale = extraNoise + (5 - skill) * 0.05f;
            }

            Vector2 vector = shooter.FacingDirection;
            vector = new Vector2(vector.y, -vector.x);
            // The direction itself gets no angle noise here; the skill error is applied later as a
            // gradual deviation.
            this.InitiateDiviation(UnityEngine.Vector2.Dot(direction, UnityEngine.Vector2.up) < 0f, inputCurveAngle, cappedCurveAngle, skill, !shooter.IsPCPlayer, noiseScale);
        }
        if (this.m_playerInPossession != null)
        {
            this.m_playerInPossession.ReleaseBall();
        }
        this.AssignPlayerInPossession(null);
        if (usingTackler)
        {
            this.LastPlayerToTouch = slideTacklePlayer;
        }

        this.Kick(direction, force, zForce);
        this.lastKickWasPass = false;

        if (!usingTackler && Ball.EventBallShot != null)
        {
            Ball.EventBallShot(shooter, this.m_position, direction, force);
        }
        if (usingTackler && Ball.EventBallShotSlideTackle != null)
        {
            Ball.EventBallShotSlideTackle(shooter);
        }
    }

    public void ShootCurveBall(Player shooter, UnityEngine.Vector2 direction, Vector2 targetPoint, Ball.EShotForce shotForceLevel, float curveAngle, bool isDuringHeading)
    {
        var settings = GameSettings.Current;

        m_shotTarget = targetPoint;

        // A direction with positive y aims at the right goal and any other at the left; distance
        // is measured to the goal line centre.
        Vector2 goal = UnityEngine.Vector2.Dot(direction.normalized, UnityEngine.Vector2.up) > 0f ? GameGlobals.Pitch.RightGoal.GoalLineCenterPoint : GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint;

        float distance = (goal - m_position).magnitude;

        float distanceToShoot = Mathf.Max(1f, Mathf.Min(distance, settings.maxShootRange));
        // Uses the larger of three times the maximum shot force and the speed that would stop at
        // 2.5 times the distance; with friction -5 and distance 20 that is sqrt(500), about 22.4.
        float force = Math.Max(settings.maxShootForce * 3f, this.ForceToCoverDistance(distanceToShoot * 2.5f, m_friction));

        float shotTime = TimeToCoverDistance(distanceToShoot, force);
        // If the shot would not reach the distance, the lift is computed for a 1.5 s flight;
        // otherwise for the flight time, but at least 0.1 s.
        float zforce = shotTime > 0 ? CalculateShotZForce(shotForceLevel, Mathf.Max(shotTime, 0.1f)) : CalculateShotZForce(shotForceLevel, 1.5f);

        var maxCurveAngle = StatCalculationsHelper.CalculateMaxSwerveAngle
                                    (
                                        isDuringHeading ? shooter.HeadingSkill : shooter.TechniqueSkill,
                                        settings.minCurveAngleLimit,
                                        settings.maxShotCurveAngleLimit
                                    )
                                    *
                                    (isDuringHeading ? settings.curveAngleDuringHeadingScale : 1f);

        // Caps the magnitude by the skill-based maximum but keeps the input sign.
        var cappedCurveAngle = Mathf.Min(Mathf.Abs(curveAngle), maxCurveAngle) * Mathf.Sign(curveAngle);

        var maxShotRange = StatCalculationsHelper.CalculateShotMaxRange(
                                                                        isDuringHeading ? shooter.HeadingSkill : shooter.StrengthSkill,
                                                                        settings.minShootRange,
                                                                        settings.maxShootRange
                                                                        )
                                                                        *
                                                                        (isDuringHeading ? settings.shootRangeDuringHeadingScale : 1f);


        // Out of range shots are weakened: a range of 15 for a distance of 20 scales force and
        // lift by 0.75.
        var forceScale = Mathf.Min(1f, maxShotRange / distanceToShoot);

        force *= forceScale;
        zforce *= forceScale;

        // Starts the shot rotated by twice the capped curve angle; the swerve later applies up to
        // four times the absolute capped angle unless the ball lines up with the target first.
        direction = MathHelper.RotateVector(direction, (2 * cappedCurveAngle * Mathf.Deg2Rad));

        // Shot estimate: with half the pitch length at 50 and distance 20, (1 - 0.4) × 1.5 = 0.9,
        // clamped to 0 to 1.
        this.ShootBall(shooter, direction, force, zforce, Mathf.Clamp01((1f - distance / (GameGlobals.Pitch.Bounds.size.y * 0.5f)) * 1.5f), curveAngle, cappedCurveAngle, isDuringHeading);

        // Set after ShootBall so it uses the final force and the target already rotated by
        // InitiateDiviation; a -1 result becomes -0.8 and selects the pass swerve branch.
        m_targetTravelTime = TimeToCoverDistance(m_shotTarget, force) * 0.8f;
        m_travelTime = 0f;
        m_prevAngle = 0f;
        try
        {
            // Math.Sign throws ArithmeticException on NaN; the catch logs it and the shot flies on
            // without swerve, since IsSwerving is set only after the signs.
            this.InitiateSwerve(Mathf.Sign(cappedCurveAngle) * Mathf.Sign(this.m_velocity.y), Mathf.Abs(cappedCurveAngle), false);
        } catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
        this.lastKickWasPass = false;
    }

    public void PassBall(UnityEngine.Vector2 direction, Player receiver, float force)
    {
        this.SetInvincible(this.m_playerInPossession);
        // Needs a current holder; distance is from holder to receiver, and long passes get reduced
        // noise.
        float distanceToTarget = (receiver.Physics.Position - this.m_playerInPossession.Physics.Position).magnitude;
        var noiseDownScale = GetNoiseDownScale(distanceToTarget);
        PassApplyNoiseToBallDirection(ref direction, this.m_playerInPossession.PassSkill, true, !this.m_playerInPossession.IsPCPlayer, noiseDownScale);
        // Passes within 3 units only ever gain force, never lose it.
        ApplyNoiseToBallForce(ref force, this.m_playerInPossession.PassSkill, true, !this.m_playerInPossession.IsPCPlayer, distanceToTarget <= 3f, noiseDownScale);
        float extraHeight = CalculatePassZForce(distanceToTarget);
        // Captured before release so the event and LastPassingPlayer still name the passer.
        Player playerInPossession = this.m_playerInPossession;
        this.m_playerInPossession.ReleaseBall();
        this.LastPassingPlayer = playerInPossession;
        this.AssignPlayerInPossession(null);
        this.Kick(direction, force, extraHeight);
        this.lastKickWasPass = true;
        if (Ball.EventBallPassed != null)
        {
            Ball.EventBallPassed(playerInPossession, receiver, null);
        }
    }

    public void HeadingPass(Player player, UnityEngine.Vector2 direction, Player receiver, float force)
    {
        this.SetInvincible(this.m_playerInPossession);

        // The force argument is overwritten from the distance to one unit past the receiver;
        // beyond the heading range, the receiver is moved to the capped landing point.
        if (this.CappedForce(receiver.Physics.CollisionPoint + direction, GameSettings.Current.maxHeadingDistance, out force))
        {
            Vector2 newTargetPosition = m_position + direction * GameSettings.Current.maxHeadingDistance;
            receiver.Physics.SetDesiredPosition(newTargetPosition, false);
        }
        float distanceToTarget = (receiver.Physics.Position - player.Physics.Position).magnitude;
        var extraHeight = this.CalculatePassZForce(distanceToTarget);
        // Skill and event use the given player, not the holder, so a header works when nobody
        // holds the ball.
        PassApplyNoiseToBallDirection(ref direction, player.HeadingSkill, true, !player.IsPCPlayer);
        ApplyNoiseToBallForce(ref force, player.HeadingSkill, true, !player.IsPCPlayer);
        if (this.m_playerInPossession != null)
        {
            this.m_playerInPossession.ReleaseBall();
        }
        this.LastPassingPlayer = m_playerInPossession;
        this.AssignPlayerInPossession(null);
        this.Kick(direction, force, extraHeight);
        this.lastKickWasPass = true;
        if (Ball.EventBallPassed != null)
        {
            Ball.EventBallPassed(player, receiver, null);
		}
    }
    public bool BoostPass(Player receiver, UnityEngine.Vector2 destination)
    {
        // Uses the current speed; -1 means the ball stops short, and the boost is refused without
        // changing vertical velocity.
        float time = TimeToCoverDistance(destination, m_velocity.magnitude);
        
        if (time < 0)
        {
            Debug.LogWarning("Ball.BoostPass - BallTime < 0");
            return false;
        }
        // Vertical speed to be at InAirHeight on arrival, capped at 15: from the ground with
        // gravity -20 that is 8 for 0.5 s, 11.5 for 1 s, and 20.75 capped to 15 for 2 s.
        this.m_zVelocity = Mathf.Min(15, this.CalculateHighPassZForce(this.m_inAirHeight, time));

        if (Ball.EventBallPassedHigh != null)
        {
            Ball.EventBallPassedHigh(receiver);
        }

        return true;
    }

    public void PassBallToPoint(UnityEngine.Vector2 direction, Player closestPlayer, UnityEngine.Vector2 destination, float force, float extraHeight = 0f)
    {
        this.SetInvincible(this.m_playerInPossession);
        // Needs a holder; unlike PassBall, noise is not reduced for long passes, and extraHeight
        // raises the arc.
        float distance = (destination - this.m_playerInPossession.Physics.Position).magnitude;
        PassApplyNoiseToBallDirection(ref direction, this.m_playerInPossession.PassSkill, true, !this.m_playerInPossession.IsPCPlayer);
        ApplyNoiseToBallForce(ref force, this.m_playerInPossession.PassSkill, true, !this.m_playerInPossession.IsPCPlayer);
        float zForce = this.CalculatePassZForce(distance, extraHeight);
        Player playerInPossession = this.m_playerInPossession;
        this.m_playerInPossession.ReleaseBall();
        this.LastPassingPlayer = this.m_playerInPossession;
        this.AssignPlayerInPossession(null);
        this.Kick(direction, force, zForce);
        this.lastKickWasPass = true;
        if (Ball.EventBallPassed != null)
        {
            Ball.EventBallPassed(playerInPossession, closestPlayer, new Vector2?(destination));
        }
    }

	public void ThrowIn(Player receiver)
	{
		// Null here leaves no player-specific block, only the frame-based one.
		this.SetInvincible(null);
		Vector2 vector = receiver.Physics.CollisionPoint - this.m_position;
		float force;
		// Aims one unit past the receiver; too far, and the receiver is moved to the capped point,
		// otherwise it holds its current collision point.
		if (this.CappedForce(receiver.Physics.CollisionPoint + vector.normalized, GameSettings.Current.maxThrowinDistance, out force))
		{
			Vector2 desiredPosition = this.m_position + vector.normalized * GameSettings.Current.maxThrowinDistance;
			receiver.Physics.SetDesiredPosition(desiredPosition, false);
		}
		else
		{
			receiver.Physics.SetDesiredPosition(receiver.Physics.CollisionPoint, false);
		}
		receiver.Team.SetReceiver(receiver, null, null, false);
		Player playerInPossession = this.m_playerInPossession;
		this.m_playerInPossession.ReleaseBall();
		this.LastPassingPlayer = this.m_playerInPossession;
		this.AssignPlayerInPossession(null);
		// The ball is lifted to InAirHeight and the collision offset updated at once, because
		// UpdateHeight will not run until the next step.
		this.Height = this.m_inAirHeight;
		this.m_collisionOffset = this.m_height * this.m_heightDisplacementDir;
        float zVelocity = this.CalculatePassZForce(vector.magnitude);
        // Short throws get no pass lift from CalculatePassZForce, so the height-based force is
        // used instead.
        if (zVelocity <= 0)
        {
            zVelocity = this.CalculateZForceToReachHeight(this.m_inAirHeight);
        }
        this.Kick(vector.normalized, force, zVelocity);
        this.lastKickWasPass = true;
       
        if (Ball.EventBallPassed != null)
        {
            Ball.EventBallPassed(playerInPossession, receiver, null);
        }
    }

	public void ThrowInToPoint(Vector2 passDestination)
	{
        this.SetInvincible();
        Vector2 vector = passDestination - this.m_position;
        float force;
        Vector2 to;

        // Capped at the throw-in distance along the line to the destination; the receiver is the
        // thrower's closest teammate to the final point.
        if (this.CappedForce(passDestination, GameSettings.Current.maxThrowinDistance, out force))
        {
            to = this.m_position + vector.normalized * GameSettings.Current.maxThrowinDistance;

        }
        else
        {
            to = passDestination;
        }
        
        Player playerInPossession = this.m_playerInPossession;
        Player receiver = playerInPossession.Team.FindClosestPlayer(to, false, playerInPossession, false, false);
        receiver.Physics.SetDesiredPosition(to, false);
        receiver.Team.SetReceiver(receiver, null, null, false);
        this.m_playerInPossession.ReleaseBall();
        this.AssignPlayerInPossession(null);
        this.Height = this.m_inAirHeight;
        this.m_collisionOffset = this.m_height * this.m_heightDisplacementDir;
        float zVelocity = this.CalculatePassZForce(vector.magnitude);
        this.Kick(vector.normalized, force, (zVelocity <= 0) ? this.CalculateZForceToReachHeight(this.m_inAirHeight) : zVelocity);
        this.lastKickWasPass = true;
        if (Ball.EventBallPassed != null)
        {
            Ball.EventBallPassed(playerInPossession, receiver, to);
        }
    }

    private bool CappedForce(UnityEngine.Vector2 destination, float maxDistance, out float cappedForce)
    {
        // Squared distances are compared to avoid a square root.
        float distance = (destination - this.m_position).sqrMagnitude;
        if (distance > maxDistance * maxDistance)
        {
            // Beyond range, the speed that stops exactly at the maximum: friction -5 and a maximum
            // of 20 give sqrt(200), about 14.1.
            cappedForce = this.ForceToCoverDistance(maxDistance, this.m_friction);
            return true;
        }

        var settings = GameSettings.Current;
        // Within range, the stopping speed for the destination is multiplied by
        // extraPassForceFactor.
        cappedForce = this.ForceToCoverDistance(destination, this.m_friction) * settings.extraPassForceFactor;
        return false;
    }

    public void GoalKick(Player kicker, Vector2? shootDirection = null)
    {
        this.SetInvincible();

        GameSettings.Settings settings = GameSettings.Current;
        if (shootDirection == null)
        {
            // Default aim is a random x between 25% and 75% of the pitch width, at the centre
            // point's y.
            float targetX = UnityEngine.Random.Range(0.25f, 0.75f) * GameGlobals.Pitch.Bounds.width;
            Vector2 centerPoint = GameGlobals.Pitch.CenterPoint;
            Vector2 vector = new Vector2(targetX, centerPoint.y) - kicker.Physics.Position;
            shootDirection = new Vector2?(vector.normalized);
        }
        float kickDistance = StatCalculationsHelper.CalculateGoalKickForce(kicker.TechniqueSkill, settings.goalKickMinRange, settings.goalKickMaxRange);
        float force = this.ForceToCoverDistance(kickDistance, this.m_friction);
        if (this.m_playerInPossession != null)
        {
            this.m_playerInPossession.ReleaseBall();
        }
        this.AssignPlayerInPossession(null);
        // Lift is that of a long pass scaled by goalKickHeightScale, independent of the kick
        // distance.
        float zForce = this.CalculatePassZForce(settings.longPassDistance) * settings.goalKickHeightScale;
        this.Kick(shootDirection.Value, force, zForce);
        this.lastKickWasPass = false;
        if (Ball.EventBallShot != null)
        {
            Ball.EventBallShot(kicker, this.m_position, shootDirection.Value, force);
        }
        if (Ball.EventGoalKick != null)
        {
            Ball.EventGoalKick();
        }
    }

	private void Kick(UnityEngine.Vector2 direction, float force, float zForce = 0f)
	{
		// Overwrites both velocities and leaves swerve, spin and height as they are; direction
		// should be a unit vector so force is the speed.
		this.m_velocity = direction * force;
		this.m_zVelocity = zForce;
	}

    public static float PassApplyNoiseToBallDirection(ref UnityEngine.Vector2 direction, int playerSkill, bool isPass, bool isAI, float noiseScale = 1f)
    {
        // A player at maximum skill gets no noise and 0 is returned.
        if (GameGlobals.SkillMax == playerSkill)
        {
            return 0f;
        }
        GameSettings.Settings settings = GameSettings.Current;
        float missingSkillFraction = (float)(GameGlobals.SkillMax - playerSkill) / (float)GameGlobals.SkillMax;
        float maxNoise;
        if (isPass)
        {
            maxNoise = settings.passAngleNoise * (isAI ? settings.aiPassNoiseFactor : 1f);
        }
        else
        {
            maxNoise = settings.GetShootAngleNoise(isAI);
        }
        // Limit in degrees: skill 7 of 10 with 10 degree noise gives 3; the angle is uniform in 0
        // to 3 with a random sign, and the degrees applied are returned.
        float noiseLimit = missingSkillFraction * maxNoise * noiseScale;
        float angleDegrees = UnityEngine.Random.Range(0f, noiseLimit) * (float)((UnityEngine.Random.Range(0f, 1f) > 0.5f) ? -1 : 1);
        direction = MathHelper.RotateVector(direction, Mathf.Deg2Rad * angleDegrees);
        return angleDegrees;
    }

    public static float ApplyNoiseToBallForce(ref float force, int playerSkill, bool isPass, bool isAI, bool alwaysPositve = false, float noiseScale = 1f)
    {
        // At maximum skill, force is left unchanged but 0 is returned rather than a multiplier of
        // 1.
        if (GameGlobals.SkillMax == playerSkill)
        {
            return 0f;
        }
        GameSettings.Settings settings = GameSettings.Current;
        float missingSkillFraction = (float)(GameGlobals.SkillMax - playerSkill) / (float)GameGlobals.SkillMax;
        float maxNoise;
        if (isPass)
        {
            maxNoise = settings.passForceNoise * (isAI ? settings.aiPassNoiseFactor : 1f);
        }
        else
        {
            maxNoise = settings.GetShootForceNoise(isAI);
        }
        float noiseLimit = missingSkillFraction * maxNoise * noiseScale;
        // The multiplier is 1 plus or minus up to the limit, e.g. 0.94 to 1.06 for a limit of
        // 0.06; alwaysPositve keeps it at 1 or more.
        float forceMultiplier = 1f + UnityEngine.Random.Range(0f, noiseLimit) * (float)((!alwaysPositve && UnityEngine.Random.Range(0f, 1f) > 0.5f) ? -1 : 1);
        force *= forceMultiplier;
        return forceMultiplier;
    }

	private float GetNoiseDownScale(float distanceToTarget)
	{
		GameSettings.Settings settings = GameSettings.Current;
		if (distanceToTarget < settings.passLongLengthMin)
		{
			return 1f;
		}
		// Between the long pass lengths, the factor is interpolated; with 20 and 40, a 30 unit
		// pass uses the midpoint of the two factors.
		float t = Mathf.Clamp01((distanceToTarget - settings.passLongLengthMin) / (settings.passLongLengthMax - settings.passLongLengthMin));
		return Mathf.Lerp(settings.passLongNoiseFactorMin, settings.passLongNoiseFactorMax, t);
	}

	public bool AfterTouch(UnityEngine.Vector2 aftertouchDirection, float swipeStrength, bool duringPass)
	{
		// Returns true whenever aftertouch is allowed, even if no spin results; spin needs a
		// non-pass and input that is fully vertical.
		if (this.WasLastPossessionPCTeam && this.CanApplyAftertouch)
		{
			if (!duringPass && Mathf.Approximately(Math.Abs(aftertouchDirection.y), 1f))
			{
				// Input y is flipped by the ball's travel sign, making spin direction relative to
				// the flight.
				aftertouchDirection.y *= (float)Math.Sign(this.m_velocity.y);
				this.InitiateSpin(aftertouchDirection.y);
			}
			return true;
		}
		return false;
	}

	private void InitiateSpin(float spinDirection)
	{
		this.m_swerveDirectionSign = Math.Sign(spinDirection);
		// Sign +1 adds 1.5 spin boosts of planar speed and removes one of vertical speed, so a
		// boost of 2 gives +3 and -2; sign -1 does the reverse.
		this.m_velocity += this.m_velocity.normalized * GameSettings.Current.spinBoost * 1.5f * (float)this.m_swerveDirectionSign;
		this.m_zVelocity += -GameSettings.Current.spinBoost * (float)this.m_swerveDirectionSign;
		this.IsSpinning = true;
	}

	private void InitiateSwerve(float swerveDirection, float maxSwerveAngle, bool duringPass)
	{
		this.m_swerveVelocity = this.m_initialSwerveVelocity;
		this.m_initialVelDirection = this.m_velocity.normalized;
        // Stored doubled, so the limit and the smoothed total in UpdateSwerve scale with twice the
        // given angle.
        this.m_shotCurveAngle = maxSwerveAngle * 2f;
		this.m_swerveDirectionSign = Math.Sign(swerveDirection) * Math.Sign(this.m_velocity.y);
		this.IsSwerving = true;
		if (duringPass)
		{
			// Shots keep the m_targetTravelTime their caller sets; passes switch to the
			// decelerating branch.
			this.m_targetTravelTime = -1f;
		}
	}
    private void InitiateDiviation(bool shootLeft, float inputCurveAngle, float cappedCurveAngle, int playerSkill, bool isAI, float noiseScale = 1f)
    {
        if (GameGlobals.SkillMax == playerSkill)
		{
			this.IsDiviating = false;
		}
        else
        {
            this.IsDiviating = true;
            GameSettings.Settings settings = GameSettings.Current;
            float skillDiffNorm = (float)(GameGlobals.SkillMax - playerSkill) / (float)GameGlobals.SkillMax;
            float shootAngleNoise = settings.GetShootAngleNoise(isAI);
            // Base angle is missing skill × angle noise × scale; deviation ends at 10% (25%
            // chance) or 90% of it, opposite to the curve sign.
            float beginAngle = skillDiffNorm * shootAngleNoise * noiseScale;
            float deviationMinAngle = beginAngle * 0.1f;
            float deviationMaxAngle = beginAngle * 0.9f;
            bool deviateHome = UnityEngine.Random.Range(0, 1.0f) <= 0.25f;
            this.m_targetDiviationAngle = (deviateHome ? deviationMinAngle : deviationMaxAngle) * Mathf.Sign(-cappedCurveAngle);
            // Low percentage shots roll 1 to 10 and always deviate; others roll 0 to 5, and 0
            // cancels deviation.
            var range = this.shotPercentageToTarget < 0.3f ? UnityEngine.Random.Range(1, 11) : UnityEngine.Random.Range(0, 6);
            if (range > 0)
            {
                float minRange = (range - 1) * 0.1f;
                float maxRange = range * 0.1f;
                // The roll picks a tenth band: roll 3 scales by 0.2 to 0.3, so 3.6 becomes 0.72 to
                // 1.08 degrees.
                m_targetDiviationAngle *= UnityEngine.Random.Range(minRange, maxRange);
            }
            else
            {
                m_targetDiviationAngle = 0f;
            }

            this.m_diviationAngle = 0f;
            // Rotates the aim point about the ball by the target deviation while keeping its
            // distance.
            m_shotTarget = Position + MathHelper.RotateVector((m_shotTarget - Position).normalized, m_targetDiviationAngle * Mathf.Deg2Rad) * Vector2.Distance(m_shotTarget, Position);

            if (EventDivationInfo != null)
            {
                EventDivationInfo(inputCurveAngle, deviationMinAngle, deviationMaxAngle);
            }
        }
    }

	public void StopBall(Player player)
	{
		// Only the current holder can stop the ball; height is kept, vertical speed zeroed.
		if (this.m_playerInPossession == player)
		{
			this.ResetVelocities(true);
		}
	}

	private float CalculateZForceToReachHeight(float targetHeight)
	{
        // Uses gravity as the deceleration: rising 1.8 at gravity 20 needs sqrt(72), about 8.5;
        // the absolute value also gives an upward speed for targets below.
        return this.ForceToCoverDistance(targetHeight - this.m_height, this.m_gravity);
    }

	private float CalculateZForceToReachHeight(float targetHeight, float startingHeight, float time)
	{
		return this.ForceToReachHeight(targetHeight, startingHeight, this.m_gravity, time);
	}

	private float CalculatePassZForce(float passDistance, float extraHeight = 0f)
	{
		if (passDistance < GameSettings.Current.midLongPassDistance)
		{
			return 0f;
		}
		// Passes below midLongPassDistance get no lift; above it height grows linearly until
		// longPassDistance, e.g. half that distance gives half of longPassHeight.
		float passHeight = GameSettings.Current.longPassHeight * Mathf.Min(1f, passDistance / GameSettings.Current.longPassDistance);
		return this.CalculateZForceToReachHeight(passHeight + extraHeight);
	}

	public float CalculateHighPassZForce(float targetHeight, float time)
	{
		return this.CalculateZForceToReachHeight(targetHeight, this.m_height, time);
	}

	private float CalculateShotForce(float distance, Ball.EShotForce shotForce)
	{
        float force = ForceToCoverDistance(distance, this.m_friction);
		return force; 
	}

	private float CalculateShotZForce(Ball.EShotForce shotForceLevel, float time)
	{
		float goalHeight = GameGlobals.Pitch.Info.goalHeight;
		float goalPostRadius = GameGlobals.Pitch.Info.goalPostRadius;
		// Keeps clear of the crossbar: goal height 2.5, post radius 0.05 and ball radius 0.15
		// leave 2.25, so Low aims at 0.5625.
		float usableGoalHeight = goalHeight - goalPostRadius * 2f - this.m_radius;
		float halfHeight = usableGoalHeight * 0.5f;
		float quarterHeight = usableGoalHeight * 0.25f;
		float targetHeight = 0f;
		switch (shotForceLevel)
		{
		case Ball.EShotForce.None:
			targetHeight = 0f;
			break;
		case Ball.EShotForce.Low:
			targetHeight = quarterHeight;
			break;
		case Ball.EShotForce.Middle:
			targetHeight = halfHeight;
			break;
		case Ball.EShotForce.High:
			targetHeight = usableGoalHeight;
			break;
		default:
			targetHeight = quarterHeight;
			break;
		}
		// Vertical speed to be at the target height after the given time from the current height.
		return this.CalculateZForceToReachHeight(targetHeight, this.m_height, time);
	}

	public void SetInvincible(Player toPlayer = null)
    {
        // A null player gives no per-player block; the frame count and timestamp restart on every
        // call.
        m_invincibleToPlayer = toPlayer;
        m_invincible = true;
        m_invincibleFrameCount = 0f;
        m_invincibleTime = Time.realtimeSinceStartup;
    }

	public void ShowGraphics(bool show)
	{
		// m_visuals must be assigned in the scene.
		this.m_visuals.SetActive(show);
	}

	public bool IsGraphicsVisible()
	{
		return this.m_visuals.activeSelf;
	}

    public void HaltXYVelocity()
    {
        m_velocity = UnityEngine.Vector2.zero;
    }

    public void HaltZVelocity()
    {
        m_zVelocity = 0;
    }

    public void DampAndReflectZVelocity(float dampeningFactor)
    {
        DampZVelocity(dampeningFactor);
        // Damps, then flips direction: -6 with 0.5 becomes 3.
        m_zVelocity *= -1;
    }

    public void DampZVelocity(float dampeningFactor)
    {
        m_zVelocity *= dampeningFactor;
    }
}
