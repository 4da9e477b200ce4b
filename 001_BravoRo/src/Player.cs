/*
 * Models one footballer during a match: it turns player data and team modifiers into cached
 * skills, accepts requests to pass, shoot, dribble or head the ball, and carries them out once the
 * ball is touched. A request only stores its parameters and sets the action state.
 * UpdateCollisionStates, or CollidingWithBallDuringHeading for headers, later reads that state,
 * performs the kick through Ball, and ResetActionState returns the player to Normal. Tackles,
 * slides, nudges, falls and injuries share one interaction cooldown, which Update counts down
 * every frame, and are announced through static events. Setup must run before anything that
 * touches movement or skills, because both are created or cached there.
 */
using System.Collections;
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Action states double as a queue of one pending request. Each request method overwrites the
    /// state, and contact code decides from it what to do with the ball.
    /// </summary>
    public enum EPlayerAction
    {
        Normal,
        DirectionDribble,
        DestinationDribble,
        PostDribble,
        Shoot,
        FirstTimeShot,
        Pass,
        FirstTimePass,
        Tackle,
        HeadingPass,
        HeadingShot
    }

    #region Events
    /// <summary>
    /// These static events are shared by every Player instance, so a subscriber hears all players.
    /// Each one is raised only after a null check, so having no subscriber is allowed.
    /// </summary>
    public static System.Action<Player> EventSlideEnd;
    /// <summary>
    /// Arguments are tackler, victim, push direction, a float, a slide flag and an injury flag.
    /// Tackle passes its success percentage as the float, while SlideTackle passes the angle in
    /// degrees between the two facing directions.
    /// </summary>
    public static System.Action<Player, Player, Vector2, float, bool, bool> EventTackleOccurred;
    public static System.Action<Player> EventTackleFailed;
    public static System.Action<Player, Player> EventPCPassRequested;
    public static System.Action<Player> EventPCShotRequested;
    public static System.Action<Player> EventInjured;
    #endregion

    /// <summary>
    /// The number of evenly spaced target points that ShotOnGoalPossible tests across the goal
    /// mouth.
    /// </summary>
    private const int c_goalShotTests = 4;
    private const float c_defensiveDistance = 1.5f;
    private const float c_threatDistance = 14.0f;
    private const float c_slideTackleDistance = 3.0f;
    /// <summary>
    /// With 4 test points this gives 3.2, so in practice all 4 points must be open when the
    /// shooting cone is checked.
    /// </summary>
    private const float c_shootingConeMinPercentage = 0.8f;
    /// <summary>
    /// Each cooldown below is fed to StartInteractionCooldown. Only the longest pending one counts,
    /// so a short cooldown never cuts a longer one short.
    /// </summary>
    private const float c_releaseBallCooldownTime = 0.2f;
    private const float c_interactionCooldownTime = 0.3f;
    private const float c_fellOverCooldownTime = 2.5f;
    private const float c_injuryCooldownTime = 4.0f;

    public static System.Action<Player> EventSlideStart = null;

    private PlayerData m_info;
    private Team m_team = null;

    private Player m_passReceiver = null;
    private Vector2 m_passDestination = Vector2.zero;
    private Vector2 m_passDirection = Vector2.zero;
    private Vector2 m_shootDirection = Vector2.zero;
    private Vector2 m_shotTarget = Vector2.zero;
    private Vector2 m_dribbleDirection = Vector2.zero;
    private float m_shootCurveAngle = 0.0f;
    private Ball.EShotForce m_shotForceLevel = Ball.EShotForce.None;
    private Player.EPlayerAction m_playerActionState = EPlayerAction.Normal;

    public EPlayerAction ActionState
    {
        get { return m_playerActionState; }
    }

    /// <summary>
    /// Counted down in Update. While it is above zero the player is considered busy, and reaching
    /// zero clears the fell-over flag.
    /// </summary>
    private float m_interactionCooldown = 0.0f;
    private float m_interceptionChaseCooldown = 0.0f;
    private bool m_lastActionWasInterception = false;

    private bool m_sliding = false;
    private bool m_heading = false;
    private bool m_nudged = false;
    private bool m_fellOver = false;
    private bool m_hasSlideTackledBall = false;
    private bool m_isDiving = false;
    private bool m_isJumping = false;

    /// <summary>
    /// Set on the tackler in Nudged(Player, Vector2) from real time. Tackle refuses any new tackle
    /// for one second after it.
    /// </summary>
    public float PerformedNudgedTime { get; private set; }

    private PlayerMovement m_playerMovement;
    private PlayerAI m_playerAI = null;
    private UIPlayer m_playerUI = null;
    private float m_passToPointExtraHeight;

    private GameObject m_gameObjectCached = null;

    private int m_moveSpeedSkill;
    private int m_techniqueSkill;
    private int m_passSkill;
    private int m_shootSkill;
    private int m_staminaSkill;
    private int m_strengthSkill;
    private int m_tacklingSkill;
    private int m_headingSkill;
    private int m_mentalitySkill;

    public PlayerData Info { get { return m_info; } }

    public PlayerDynamicInfo DynamicInfo { get { return m_info.DynamicInfo; } }

    public string PlayerName { get { return m_info.GetFullName(true, false); } }
    /// <summary>
    /// Each getter feeds the cached raw skill through the energy adjustment on every read, so
    /// values can change during a match as energy changes. Speed passes 1 as the second argument
    /// where the other skills pass 0.
    /// </summary>
    public int MoveSpeedSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_moveSpeedSkill, 1); } }
    public int TechniqueSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_techniqueSkill, 0); } }
    public int PassSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_passSkill, 0); } }
    public int ShootSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_shootSkill, 0); } }
    public int HeadingSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_headingSkill, 0); } }
    public int StrengthSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_strengthSkill, 0); } }
    public int TacklingSkill { get { return DynamicInfo.GetEnergyAffectedValue(m_tacklingSkill, 0); } }

    public int Mentality { get { return DynamicInfo.GetEnergyAffectedValue(m_mentalitySkill, 0); } }

    /// <summary>
    /// Stamina is returned unadjusted, unlike the other skills.
    /// </summary>
    public int Stamina => m_staminaSkill;
    public float GameEnergyLossScale { get; set; }
    public int PlayerNr => m_info.shirtNumber;

    public bool IsGoalKeeper
    {
        get { return PitchIndex == EPitchIndex.GoalKeeper; }
    }

    public Vector2 FacingDirection
    {
        // While sliding or heading, the actual velocity direction is used instead of the stored
        // facing direction, because both moves set velocity directly.
        get { return MathHelper.DetermineGameDirection(m_sliding || m_heading ? m_playerMovement.Velocity.normalized : m_playerMovement.Direction); }
    }

    public Vector2 FacingDirectionReal { get { return m_sliding || m_heading ? m_playerMovement.Velocity.normalized : m_playerMovement.Direction; } }

    public Vector2 PassDestination { get { return m_passDestination; } }
    public Player PassReceiver { get { return m_passReceiver; } set { m_passReceiver = null; } }

    public Vector2 DribblingDirection { get { return m_dribbleDirection; } }

    public bool IsBestPositionedPlayer { get { return m_team.IsBestPositionedPlayer(this); } }
    public float CompareDistance { get; set; } // Transient value that should be set externally to compare against other players.

    /// <summary>
    /// True for a player who is neither best positioned nor holding the ball.
    /// </summary>
    public bool IsHivemindPlayer
    {
        get { return !(m_team.IsBestPositionedPlayer(this) || Ball.Instance.PlayerInPossession == this); }
    }

    public Team Team { get { return m_team; } }
    public bool IsOnLeftSide { get { return m_team.IsLeftSide; } }
    /// <summary>
    /// Requires a TeamManager instance, no AI takeover of the human side, and this player belonging
    /// to the controlled team. Without an instance it is false.
    /// </summary>
    public bool IsPCPlayer { get { return TeamManager.HasInstance && (!TeamManager.Instance.IsPlayerUnderAIControl() && m_team == TeamManager.Instance.PlayerControlledTeam); } }
    public bool IsOffense { get { return m_team.IsOffense; } }
    public bool IsDefense { get { return m_team.IsDefense; } }
    public bool IsReceivingPass { get { return m_team.Receiver == this; } }
    public bool IsDefending { get { return m_team.Defender == this; } }
    /// <summary>
    /// PostDribble counts as dribbling even though it means the dribble is only finishing.
    /// </summary>
    public bool IsDribbling { get { return m_playerActionState == EPlayerAction.DirectionDribble || m_playerActionState == EPlayerAction.DestinationDribble || m_playerActionState == EPlayerAction.PostDribble; } }
    public bool IsSliding { get { return m_sliding; } }
    public bool IsHeading { get { return m_heading; } }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as: a human-controlled player in a heading
    /// state, or an AI player who is the pass receiver and is not running towards the pass.
    /// </summary>
    public bool PreparedForHeading { get { return IsPCPlayer && (m_playerActionState == EPlayerAction.HeadingShot || m_playerActionState == EPlayerAction.HeadingPass) || !IsPCPlayer && IsReceivingPass && !RunTowardsPass; } }
    public bool HasSlideTackledBall { get { return m_hasSlideTackledBall; } set { m_hasSlideTackledBall = value; } }
    public bool IsInjured => DynamicInfo.IsInjured;
    public bool FellOver { get { return m_fellOver; } }
    public bool IsNudged { get { return m_nudged; } }

    public PlayerMovement Physics { get { return m_playerMovement; } }

    /// <summary>
    /// Both flags are set by the passer in PassToReceiver or PassToPoint for the receiver to read.
    /// </summary>
    public bool AdaptToPass { get; set; } // Transient variable that is only valid for one frame. Should be ignored otherwise.
    public bool RunTowardsPass { get; set; } // Transient variable that is only valid for one frame. Should be ignored otherwise.

    public GameObject gameObjectCached
    {
        get
        {
            // The GameObject is looked up once and then reused for every later read.
            if (m_gameObjectCached == null) { m_gameObjectCached = this.gameObject; }
            return m_gameObjectCached;
        }
    }

    public float InteractionCooldown
    {
        get { return m_interactionCooldown; }
        set { m_interactionCooldown = value; }
    }

    public EPitchIndex PitchIndex
    {
        get { return this.DynamicInfo.PitchIndex; }
        set { this.DynamicInfo.PitchIndex = value; }
    }

    public EFormationPosition BestPosition { get { return m_info.BestPosition; } }
    public bool IsBenched { get { return (PitchIndex == EPitchIndex.Benched); } }
    public bool IsDiving { get { return m_isDiving; } }
    public float PlayerColliderSize { get { return m_playerColliderSize; } }
    /// <summary>
    /// With the default distance of 10 this returns 100, so callers can compare against squared
    /// distances without a square root.
    /// </summary>
    public float MeetupDistanceSq { get { return m_meetupDistance * m_meetupDistance; } }
    public float m_meetupDistance = 10f;

    public static float DefensiveDistance { get { return c_defensiveDistance; } }
    public static float ThreatDistance { get { return c_threatDistance; } }
    public static float SlideTackleDistance { get { return c_slideTackleDistance; } }
    public bool IsJumping { get { return m_isJumping; } }
    public bool IsDoingSupportRun { get; set; }

    public PlayerAI PlayerAI
    {
        get
        {
            // The component is looked up only while the cache is null. If the component is
            // missing, the lookup repeats on each read.
            if (m_playerAI == null)
            {
                m_playerAI = this.GetComponent<PlayerAI>();
            }
            return m_playerAI;
        }
    }

    public UIPlayer PlayerUI
    {
        get
        {
            if (m_playerUI == null)
            {
                m_playerUI = this.GetComponent<UIPlayer>();
            }
            return m_playerUI;
        }
    }

    /// <summary>
    /// Start multiplies the BoxCollider's default unit size by this, giving a 3 by 3 by 3 box.
    /// </summary>
    private float m_playerColliderSize = 3.0f;

    private bool m_canBeControlled = true;
    public bool CanBeControlled
    {
        get { return m_canBeControlled; }
        set { m_canBeControlled = value; }
    }

    private Vector3 m_ballReflectionOverride = Vector3.zero;
    public Vector3 BallReflectionOverride
    {
        get { return m_ballReflectionOverride; }
        set { m_ballReflectionOverride = value; }
    }

    /// <summary>
    /// Overwrites the cached skills for a tutorial. When low is true, speed becomes 3 and the other
    /// listed skills 1; otherwise speed becomes 5 and the others 10. Stamina is untouched.
    /// </summary>
    public void TutorialSkillChange(bool low)
    {
        #region

        m_moveSpeedSkill = low ? 3 : 5;
        m_techniqueSkill = m_passSkill = m_shootSkill = m_strengthSkill = m_tacklingSkill = m_headingSkill = m_mentalitySkill = low ? 1 : 10;

        #endregion
    }
        

    public void ResetTutorialSkillChange()
    {
        #region
        // Restores the skills by recomputing them from player data and team modifiers, undoing
        // TutorialSkillChange.
        CacheSkills();
        #endregion
    }

    public override string ToString()
    {
        return string.Format("{0} ({1} => {2})", Info.GetFullName(true, false), PitchIndex, DynamicInfo.CurrentPosition);
    }

    public void Setup(PlayerData info, Team team)
    {
        // info and team must be stored first, because CacheSkills reads both.
        m_info = info;
        m_team = team;

        CacheSkills();

        GameSettings.Settings settings = GameSettings.Current;
        // Stamina as a fraction of the maximum skill. At half the maximum, the energy loss scale
        // lands halfway between the configured minimum and maximum.
        float percent = (float)Stamina / GameGlobals.SkillMax;
        GameEnergyLossScale = Mathf.Lerp(settings.energyGameLossScaleLevelMin, settings.energyGameLossScaleLevelMax, percent);

        // The movement component is added only once, so calling Setup again reuses it but still
        // re-initialises it.
        if (m_playerMovement == null)
        {
            m_playerMovement = this.gameObject.AddComponent<PlayerMovement>();
        }

        m_playerMovement.Initialize(this);
    }

    private void CacheSkills()
    {
        #region

        // With the stat override on, the listed skills take the single configured value for the
        // human or the AI side, and the branch returns early.
        if (TeamManager.Instance.OverwriteStats)
        {
            int skill = m_team.IsPlayerControlled ? GameSettings.Current.playerStats : GameSettings.Current.aiStats;
            m_moveSpeedSkill = skill;
            m_techniqueSkill = skill;
            m_passSkill = skill;
            m_shootSkill = skill;
            m_strengthSkill = skill;
            m_tacklingSkill = skill;
            m_headingSkill = skill;
            m_mentalitySkill = skill;
            return;
        }

        // Speed is taken straight from the data, while every other raw skill goes through the
        // dynamic stats modification first.
        int rawMoveSpeedSkill = m_info.speed;
        int rawTechniqueSkill = DynamicInfo.GetStatsModification(m_info.technique);
        // In multiplayer, passing receives a flat bonus of 3 before the team modifier is applied.
        int rawPassSkill = DynamicInfo.GetStatsModification(m_info.passing) + (GameMode.IsMultiplayer() ? 3 : 0);
        int rawShootSkill = DynamicInfo.GetStatsModification(m_info.shooting);
        int rawStrengthSkill = DynamicInfo.GetStatsModification(m_info.strength);
        int rawTacklingSkill = DynamicInfo.GetStatsModification(m_info.tackling);
        int rawHeadingSkill = DynamicInfo.GetStatsModification(m_info.heading);
        int rawMentalitySkill = DynamicInfo.GetStatsModification(m_info.mentality);
        int rawStaminaSkill = DynamicInfo.GetStatsModification(m_info.stamina);

        // Each team-modified value is clamped to the range from 1 to the skill maximum. A modifier
        // that drives a value to 0 or below still leaves 1.
        m_moveSpeedSkill = Mathf.Clamp(m_team.GetModifiedSpeed(rawMoveSpeedSkill), 1, GameGlobals.SkillMax);
        m_techniqueSkill = Mathf.Clamp(m_team.GetModifiedTechnique(rawTechniqueSkill), 1, GameGlobals.SkillMax);
        m_passSkill = Mathf.Clamp(m_team.GetModifiedPassing(rawPassSkill), 1, GameGlobals.SkillMax);
        m_shootSkill = Mathf.Clamp(m_team.GetModifiedShooting(rawShootSkill), 1, GameGlobals.SkillMax);
        m_strengthSkill = Mathf.Clamp(m_team.GetModifiedStrength(rawStrengthSkill), 1, GameGlobals.SkillMax);
        m_tacklingSkill = Mathf.Clamp(m_team.GetModifiedTackling(rawTacklingSkill), 1, GameGlobals.SkillMax);
        m_headingSkill = Mathf.Clamp(m_team.GetModifiedHeading(rawHeadingSkill), 1, GameGlobals.SkillMax);
        m_mentalitySkill = Mathf.Clamp(m_team.GetModifiedMentality(rawMentalitySkill), 1, GameGlobals.SkillMax);
        m_staminaSkill = Mathf.Clamp(m_team.GetModifiedStamina(rawStaminaSkill), 1, GameGlobals.SkillMax);

        #endregion
    }

    public int GetEnergyAffectedSkillSum()
    {
        // Sums the seven energy-adjusted skills shown and adds a constant. Mentality and stamina
        // are not part of the sum.
        return MoveSpeedSkill + TechniqueSkill + PassSkill + ShootSkill + StrengthSkill + TacklingSkill + HeadingSkill + 29;
    }

    private void Start()
    {
        // The collider is created at runtime, not taken from the prefab.
        BoxCollider collider = this.gameObject.AddComponent<BoxCollider>();
        collider.size *= m_playerColliderSize;
    }

    private void Update()
    {
        // The cooldown is counted in scaled frame time. After FallOver sets 2.5 seconds, the
        // fell-over flag clears on the first frame that takes the remainder to zero or below.
        if (m_interactionCooldown > 0.0f)
        {
            m_interactionCooldown -= Time.deltaTime;
            if (m_interactionCooldown <= 0.0f)
            {
                m_fellOver = false;
            }
        }

        // Once the ball has no vertical speed, a pending header can no longer happen. HeadingPass
        // falls back to Pass, and every other state becomes Shoot, so contact code then performs a
        // ground kick.
        if (this.PreparedForHeading && Ball.Instance.ZVelocity == 0.0f)
        {
            SetState(m_playerActionState == Player.EPlayerAction.HeadingPass ? EPlayerAction.Pass : EPlayerAction.Shoot);
        }
    }

    private void SetState(EPlayerAction state)
    {
        // This is the only place the action state is written, so all state changes pass through
        // it.
        m_playerActionState = state;
    }

    public void ResetActionState()
    {
        // Clearing the state also stops movement, which ends any run that was tied to the old
        // request.
        this.SetState(EPlayerAction.Normal);
        this.Stop();
    }

    public void EnableDive(float diveFactor)
    {
        // Guarded so that repeated calls do not reapply the dive factor.
        if (!m_isDiving)
        {
            m_isDiving = true;
            m_playerMovement.SetDiveFactor(diveFactor);
        }
    }

    public void DisableDive()
    {
        // The dive factor is restored to 1 only if a dive was active, but the height is reset on
        // every call.
        if (m_isDiving)
        {
            m_isDiving = false;
            m_playerMovement.SetDiveFactor(1.0f);
        }

        m_playerMovement.SetPlayerHeight(0.0f, Ball.Instance.InAirHeight);
    }

    public void EnableJump()
    {
        if (!m_isJumping)
        {
            m_isJumping = true;
        }
    }

    public void DisableJump()
    {
        if (m_isJumping)
        {
            m_isJumping = false;
        }
    }

    public void SetNudged(bool value)
    {
        if (m_nudged != value)
        {
            m_nudged = value;
        }
    }

    public void SetSliding(bool value)
    {
        // The end event fires whenever the player was sliding before the call, even if value is
        // true again. DoSlide sets the flag directly and therefore raises no end event.
        if (m_sliding && EventSlideEnd != null)
        {
            EventSlideEnd(this);
        }

        m_sliding = value;
    }

    public void Stop(bool force = false)
    {
        m_playerMovement.Stop(force);
    }

    public void InterceptAttacker(Player attacker)
    {
        // With no attacker, or with a ball at speed 1 or less, the player simply chases the ball.
        Ball ball = Ball.Instance;
        if (attacker == null || ball.Velocity.sqrMagnitude <= 1.0f)
        {
            m_playerMovement.ChaseBall();
            return;
        }

        bool couldDoHeader = false;
        Vector2 interceptionPoint = GetInterceptPoint(attacker, out couldDoHeader);

        Vector2 vector = interceptionPoint - m_playerMovement.CollisionPoint;
        // The player keeps chasing while the ball is in the air or while the intercept point is
        // more than 1.5 away.
        bool chase = ball.InAir || vector.sqrMagnitude > 2.25f; // 1.5^2

        m_interceptionChaseCooldown -= Time.deltaTime;

        // The player registers once for the header roll when within 0.5 of where the ball will be
        // in 0.25 seconds.
        if (couldDoHeader && !ActionRoller.IsRegisteredForHeaderRoll(this))
        {
            if ((m_playerMovement.Position - ball.FuturePosition(0.25f)).magnitude <= 0.5f)
            {
                ActionRoller.RegisterForHeaderRoll(this);
            }
        }

        // A diving header starts only for a falling ball at a height between 1.5 and 2.5 that is
        // within 0.5 of the player on the ground plane.
        if (couldDoHeader && !IsHeading && ball.ZVelocity < 0.0f && ball.Height <= 2.5f && ball.Height >= 1.5f)
        {
            if ((m_playerMovement.Position - ball.Position).magnitude <= 0.5f)
            {
                DoDivingHeader();
            }
        }


        // A possible header takes priority, and the player runs to the point where the ball will
        // drop to heading height.
        if (couldDoHeader && !IsHeading)
        {
            this.Physics.SetDesiredPosition(interceptionPoint);
            this.Physics.RunTowardsDesiredPosition();
        }
        else if (chase)
        {
            // Inside the 1.5 chase zone the player still moves while more than 1 away or while the
            // attacker moves, and stops only when close to a standing attacker.
            if (vector.sqrMagnitude > 1.0f || attacker.Physics.Velocity.sqrMagnitude > 0.0f) // Already intercepting + 1
            {
                m_playerMovement.Move(vector);
            }
            else
            {
                m_playerMovement.Stop();
            }

            m_lastActionWasInterception = true;
            // Resets to 25 frames' worth of the current frame time, for example about 0.42 seconds
            // at 60 frames per second.
            m_interceptionChaseCooldown = Time.deltaTime * 25f;
        }
        else
        {
            m_playerMovement.ChaseBall();
            m_lastActionWasInterception = false;
            m_interceptionChaseCooldown = Time.deltaTime * 25f;
        }
    }

    // trying to predict where the attacking player will move and will try to intercept 
    public Vector2 GetInterceptPoint(Player attacker, out bool couldDoHeader)
    {
        // Returns either a header point for a dropping loose ball or a point ahead of the
        // attacker. couldDoHeader tells the caller which one was chosen.
        Ball ball = Ball.Instance;

        PlayerMovement attackerMovement = attacker.Physics;

        couldDoHeader = false;

        float predictionMax = 0.75f;
        // The header case needs the attacker within 5, and a loose, airborne, descending ball.
        if ((this.Physics.Position - attackerMovement.Position).magnitude <= 5.0f && ball.IsLoose && ball.InAir && ball.ZVelocity < 0.0f) // Heading check
        {
            couldDoHeader = true;
            Vector2 heightPoint;
            // The target is where the ball passes a height of 1.45. If it never reaches that
            // height, the fallback is a point 0.05 from the attacker towards the ball.
            if (ball.PositionAtHeight(1.45f, out heightPoint, false))
            {
                return heightPoint;
            }

            return attacker.Physics.CollisionPoint + (ball.CollisionPoint - attacker.Physics.CollisionPoint).normalized * 0.05f;
        }

        Vector2 interceptionVector = attackerMovement.CollisionPoint - this.Physics.CollisionPoint;
        float timeToReachInterception = this.Physics.TimeToCoverDistance(attackerMovement.CollisionPoint);
        // Lead distance is attacker speed times this player's time to reach the attacker, capped
        // at 75 percent of the gap. For example, speed 4 and time 2 give 8, and a gap of 6 caps
        // that at 4.5, so the point is 4.5 ahead of the attacker along its facing direction.
        float clampDistance = Mathf.Clamp(attackerMovement.Velocity.magnitude * timeToReachInterception, 0.0f, interceptionVector.magnitude * predictionMax);
        return attackerMovement.CollisionPoint + attacker.FacingDirection * clampDistance;
    }

    public void SetDribbleDirection(Vector2 dribbleDirection)
    {
        m_dribbleDirection = dribbleDirection;
        // Only Normal and PostDribble switch to DirectionDribble. A pending pass or shot keeps its
        // state, and only the direction is updated.
        if (m_playerActionState == EPlayerAction.Normal || m_playerActionState == EPlayerAction.PostDribble)
        {
            SetState(EPlayerAction.DirectionDribble);
        }
    }

    public void SetDribbleDestination(Vector2 dribbleDestination, bool isSnatchDribbling = false)
    {
        m_playerMovement.RunDestination = dribbleDestination;
        // The dribble direction is computed before the state check so that TestDestinationDribble
        // compares the destination against it.
        m_dribbleDirection = (dribbleDestination - m_playerMovement.CollisionPoint).normalized;

        m_playerMovement.SetDesiredPosition(dribbleDestination, true);

        if (m_playerActionState == EPlayerAction.Normal || m_playerActionState == EPlayerAction.PostDribble)
        {
            SetState(EPlayerAction.DestinationDribble);
        }

        // The first touch is tested immediately, so a dribble can start in the same call without
        // waiting for the next contact.
        TestDestinationDribble(isSnatchDribbling);
    }

    private void TestDestinationDribble(bool isSnatchDribbling = false)
    {
        // If the player has passed the destination, or is within its radius of it, the dribble
        // ends in PostDribble, which stops the ball on the next contact.
        Vector2 destinationVector = m_playerMovement.RunDestination - m_playerMovement.CollisionPoint;
        bool doDribble = DoDestinationDribbleTest(destinationVector, m_dribbleDirection);
        if (doDribble)
        {
            m_dribbleDirection = destinationVector.normalized;
            Dribble(isSnatchDribbling);
        }
        else // Till the player doesn't have ball stop
        {
            SetState(Player.EPlayerAction.PostDribble);
        }
    }

    private bool DoDestinationDribbleTest(Vector2 destinationVector, Vector2 dribbleDirection)
    {
        // The dot product must be positive, meaning the destination still lies in front along the
        // dribble direction, and the destination must lie farther away than the movement radius.
        // For example, with radius 0.5, a destination 0.4 away fails.
        float dot = Vector2.Dot(destinationVector.normalized, dribbleDirection);
        bool doDribble = dot > 0.0f && destinationVector.sqrMagnitude > m_playerMovement.Radius * m_playerMovement.Radius;
        return doDribble;
    }

    private void Dribble(bool wasSnatchDribbling = false)
    {
        // Force comes from speed skill. The ball is only pushed on an actual snatch or
        // near-contact, so calling this from farther away changes only the state.
        float force = StatCalculationsHelper.CalculateDribbleForce(MoveSpeedSkill);
        if (wasSnatchDribbling || MathHelper.IsAlmostColliding(m_playerMovement, Ball.Instance, m_playerMovement.Radius))
        {
            Ball.Instance.DribbleBall(m_dribbleDirection, force);
        }

        // A direction dribble gives a single touch and then falls to PostDribble, so each further
        // touch needs a new SetDribbleDirection.
        if (m_playerActionState == EPlayerAction.DirectionDribble)
        {
            this.SetState(Player.EPlayerAction.PostDribble);
        }
    }

    public bool Tackle(Player victim)
    {
        // A goalkeeper is immune unless its AI reports a received pass.
        if (victim.IsGoalKeeper && !victim.PlayerAI.GotPass)
        {
            return false;
        }

        // These early refusals start no cooldown and raise no event. The one-second window uses
        // real time, so it ignores time scale.
        if (victim.IsHeading || this.IsNudged || this.PerformedNudgedTime + 1.0f > Time.realtimeSinceStartup)
        {
            return false;
        }

        float tacklePercentage = 0.0f;
        bool tackleSuccess = StatCalculationsHelper.CalculateTackleSuccess(this, victim, out tacklePercentage);

        if (tackleSuccess)
        {
            Vector2 direction = this.Physics.Direction;
            // On success, the victim is pushed 35 degrees to the left or right of the tackler's
            // direction, chosen by a coin flip.
            victim.Nudged(this, (Quaternion.Euler(0.0f, 0.0f, Random.Range(0.0f, 1.0f) < 0.5f ? 35.0f : -35.0f) * direction));

            if (EventTackleOccurred != null)
            {
                EventTackleOccurred(this, victim, direction, tacklePercentage, false, false);
            }

            return true;
        }
        else
        {
            // A failed tackle leaves the tackler nudged and busy for 0.3 seconds.
            StartInteractionCooldown(c_interactionCooldownTime);
            m_nudged = true;

            if (EventTackleFailed != null)
            {
                EventTackleFailed(this);
            }

            return false;
        }
    }

    public void Nudged(Player tackler, Vector2 nudgeDirection)
    {
        float nudgeForce = 0.0f;
        // Push strength comes from comparing both strength skills within the configured minimum
        // and maximum nudge force.
        nudgeForce = StatCalculationsHelper.CalculateNudgeForce(tackler.StrengthSkill, this.StrengthSkill, GameSettings.Current.minNudgeForce, GameSettings.Current.maxNudgeForce);

        // The ball is released first, which clears the victim's request and starts its cooldown,
        // and only then is possession handed to the tackler.
        ReleaseBall();
        Ball.Instance.AssignPlayerInPossession(tackler);

        m_playerMovement.SetVelocity(nudgeDirection * nudgeForce);
        m_nudged = true;

        // Marks the tackler, so its own Tackle is blocked for one second.
        tackler.PerformedNudgedTime = Time.realtimeSinceStartup;
    }

    public void Nudged(float nudgeForceFactor, Vector2 nudgeDirection)
    {
        // This variant pushes the player by a fraction of the maximum nudge force and does not
        // hand the ball to anyone.
        ReleaseBall();

        m_playerMovement.SetVelocity(nudgeDirection * (GameSettings.Current.maxNudgeForce * nudgeForceFactor));
        m_nudged = true;
    }

    public void DoSlide(Vector2 slideDirection)
    {
        // Ignored while movement is not interactable or a slide is already running.
        if (m_playerMovement.NotInteractable || m_sliding)
        {
            return;
        }

        // If the requested direction does not point against the current motion, it is used;
        // otherwise the slide keeps the current heading. A standing player has a zero velocity, so
        // the dot product is 0 and the request is used.
        float directionDot = Vector2.Dot(slideDirection, m_playerMovement.Velocity.normalized);

        Vector2 horizontallyMaxedSlideDirection = MathHelper.DetermineGameDirection(directionDot >= 0.0f ? slideDirection : m_playerMovement.Velocity.normalized);

        m_sliding = true;
        m_hasSlideTackledBall = false;
        // Slide speed grows with tackling skill and is scaled by the weather slide length factor.
        m_playerMovement.SetVelocity(horizontallyMaxedSlideDirection * StatCalculationsHelper.CalculateSlideForce(this.TacklingSkill, GameSettings.Current.minSlideForce, GameSettings.Current.maxSlideForce) * WeatherManager.SlideLenghtFactor);
        m_playerMovement.UpdateFacingDirection(horizontallyMaxedSlideDirection);

        StartInteractionCooldown(c_interactionCooldownTime);

        if (EventSlideStart != null)
        {
            EventSlideStart(this);
        }
    }

    public void SlideTackle(Player victim, bool? isInjured = null)
    {
        // The victim's fall decides the injury first, so the event below can report it.
        bool victimInjured = victim.FallOver(isInjured);
        if (this.Team.Defender == this)
        {
            this.Team.Defender = null; // Fixes random glitch where a team that would already have a Defender would refuse to set a new Defender
        }

        if (EventTackleOccurred != null)
        {
            EventTackleOccurred(this, victim, Vector2.zero, Vector2.Angle(this.FacingDirection, victim.FacingDirection), true, victimInjured);
        }
    }

    public bool FallOver(bool? isInjured = null)
    {
        m_fellOver = true;

        ReleaseBall();

        // A human-controlled player loses input while down.
        if (PlayerController.Instance.ControlledPlayer == this)
        {
            PlayerController.Instance.ReleaseControls();
        }

        // The stop is forced, and the 2.5-second cooldown keeps the player down until Update
        // clears the fell-over flag.
        this.Stop(true);
        StartInteractionCooldown(c_fellOverCooldownTime);
        // A given isInjured forces the outcome. A null value rolls against slideTackleInjuryRisk.
        // In both cases injury happens only when DynamicInfo does not already report the player injured.
        if (!this.IsInjured && (isInjured.HasValue && isInjured.Value || !isInjured.HasValue && Random.Range(0.0f, 1.0f) <= GameSettings.Current.slideTackleInjuryRisk)) // Injured by tackle
        {
            Injured();
            return true;
        }

        return false;
    }

    private void Injured()
    {
        if (GameMode.IsMultiplayer())
        {
            // In multiplayer the injury is fixed at 1, and the second argument is false.
            DynamicInfo.SetInjured(1, false);
            InvokeInjuredCallback();
            StartInteractionCooldown(c_injuryCooldownTime);
        }
        else
        {
            GameSettings.EnergyIncident incident = GameSettings.Current.GetEnergyBasedIncident(1.0f);
            // Random.Range with integers excludes the upper bound, hence the +1. For example, a
            // minimum of 1 and a maximum of 3 gives 1 to 3.
            int length = incident != null ? Random.Range(incident.lengthMin, incident.lengthMax + 1) : 0; // Making it inclusive.
            if (length <= 0)
            {
                // Without an incident, or with a zero result, the length is drawn from 2, 3 or 4.
                length = Random.Range(2, 5);
            }

            // The stored value is one more than the drawn length. For example, a draw of 3 stores
            // 4.
            DynamicInfo.SetInjured(length + 1, true);
            InvokeInjuredCallback();
            StartInteractionCooldown(c_injuryCooldownTime);
        }
    }

    private void InvokeInjuredCallback()
    {
        if (EventInjured != null)
        {
            EventInjured(this);
        }
    }

    public void BroadcastPCPassRequested(Player intendedReceiver)
    {
        if (EventPCPassRequested != null)
        {
            EventPCPassRequested(this, intendedReceiver);
        }
    }

    public void RequestPass(Player intendedReceiver, bool firstTimePass = false)
    {
        // A null receiver is logged and ignored, and the state is left unchanged.
        if (intendedReceiver == null)
        {
            Debug.LogError("Can't pass to NULL!");
            return;
        }

        // Only the receiver and state are stored; the kick happens later in Pass on ball contact.
        m_passReceiver = intendedReceiver;
        SetState(firstTimePass ? EPlayerAction.FirstTimePass : EPlayerAction.Pass);

        // The pass request is broadcast only for the human-controlled team.
        if (m_team.IsPlayerControlled)
        {
            this.BroadcastPCPassRequested(intendedReceiver);
        }
    }

    public void RequestPassToPoint(Vector2 point, float extraHeight = 0.0f, bool firstTimePass = false)
    {
        Rect bounds = GameGlobals.Pitch.Bounds;
        // A point off the pitch is pulled back into the bounds using the centre point as
        // reference.
        if (!bounds.Contains(point))
        {
            point = (MathHelper.CapPointToBounds(bounds, GameGlobals.Pitch.CenterPoint, point));
        }

        // Clearing the receiver is what makes Pass route this request to PassToPoint.
        m_passReceiver = null;
        m_passDestination = point;
        m_passToPointExtraHeight = extraHeight;
        SetState(firstTimePass ? EPlayerAction.FirstTimePass : EPlayerAction.Pass);
    }

    public void DoOneTwoRun()
    {
        m_playerMovement.DoOneTwoRun();
    }

    public void ForcePass()
    {
        Pass(EPlayerAction.Pass);
    }

    private void Pass(EPlayerAction passType)
    {
        // The receiver is copied locally because the field is cleared before the kick.
        Player passReceiver = m_passReceiver;

        // Goalkeeper small kick. Only if not "solidary" goalkeeper, else normal pass
        if (!this.PlayerAI.GotPass && this.IsGoalKeeper)
        {
            Vector2 passReceiverPos = passReceiver == null ? m_passDestination : passReceiver.Physics.Position;
            // A goalkeeper whose target lies more than half the pitch height from its own goal
            // centre kicks it long with GoalKick instead of passing.
            if ((passReceiverPos - m_team.GoalCenterPos).magnitude > GameGlobals.Pitch.Bounds.height * 0.5f)
            {
                Vector2 goalKickDir = ((passReceiverPos - this.Physics.Position).normalized);
                Ball.Instance.GoalKick(this, goalKickDir);
                this.ResetActionState();
                return;
            }
        }

        // Receiver and direction are cleared even when no kick follows, so a pass request is
        // consumed by any call.
        m_passReceiver = null;
        m_passDirection = Vector2.zero;
        // The pass is kicked only by the ball holder. Otherwise the request is simply dropped by
        // ResetActionState.
        if (this == Ball.Instance.PlayerInPossession)
        {
            if (passReceiver != null)
            {
                PassToReceiver(passReceiver, passType);
            }
            else
            {
                PassToPoint(m_passDestination);
                m_passDestination = Vector2.zero;
            }
        }

        ResetActionState();
    }

    private void PassToReceiver(Player receiver, EPlayerAction passType)
    {
        Ball ball = Ball.Instance;
        // First estimate: force and flight time to where the receiver is heading.
        float passForce = StatCalculationsHelper.CalculatePassForce(receiver.Physics.CurrentDesiredPosition, true);
        float ballTime = Ball.Instance.TimeToCoverDistance(receiver.Physics.CurrentDesiredPosition, passForce, true);

        // A negative time is replaced by 1 second so that the lead calculation below stays usable.
        if (ballTime < 0)
        {
            Debug.LogWarning("Player.Pass: ballTime < 0. This should not happen");
            ballTime = 1.0f;
        }


        Vector2 idealInterceptionPoint = receiver.Physics.CollisionPoint;
        float playerWalkDistanceInBallTime = receiver.Physics.DistanceCoveredInTime(ballTime);

        Vector2 vec = receiver.Physics.CurrentDesiredPosition - receiver.Physics.CollisionPoint;

        // For a moving receiver not yet at its target, the ball is aimed where the receiver will
        // be after the flight time, capped at the target. For example, a receiver covering 2 in
        // that time with a target 5 away gets a point 2 along the way.
        if (receiver.Physics.Velocity.sqrMagnitude > 0.0f && vec.sqrMagnitude > receiver.Physics.Radius * receiver.Physics.Radius)
        {
            idealInterceptionPoint = receiver.Physics.CollisionPoint+Vector2.ClampMagnitude(vec.normalized * playerWalkDistanceInBallTime, vec.magnitude);
            passForce = StatCalculationsHelper.CalculatePassForce(idealInterceptionPoint, true);
        }

        float ballTime2 = ball.TimeToCoverDistance(idealInterceptionPoint, passForce, true);
        float playerTime = receiver.Physics.TimeToCoverDistance(idealInterceptionPoint);

        // When the ball would arrive first, force is recomputed and raised by the extra-force
        // share weighted by the time ratio. For example, force 10, factor 1.5, times 1 and 2 give
        // 10 + 5 × 0.5 = 12.5.
        if (ballTime2 < playerTime && ballTime2 > 0 && playerTime > 0)
        {
            passForce = StatCalculationsHelper.CalculatePassForce(idealInterceptionPoint,false);
            float force = (passForce * GameSettings.Current.extraPassForceFactor - passForce) * (ballTime2 / playerTime);
            passForce += force;
        }

        Vector2 passVec = (idealInterceptionPoint - ball.Position);
        Vector2 passDirection = passVec.normalized;

        if (passType == EPlayerAction.HeadingPass)
        {
            ball.HeadingPass(this, passDirection, receiver, passForce);
        }
        else
        {
            ball.PassBall(passDirection, receiver, passForce);
        }

        bool passBoostOccurred = false;
        if (!receiver.IsGoalKeeper) // GK shouldn't receive boost
        {
            // Boosts skip goalkeepers and AI heading passes, and apply only from the mid-long pass
            // distance onward.
            if (receiver.IsPCPlayer || passType != EPlayerAction.HeadingPass)
            {
                if ((receiver.Physics.Position - this.Physics.Position).sqrMagnitude >= GameSettings.Current.midLongPassDistanceSqr)
                {
                    passBoostOccurred = ball.BoostPass(receiver, idealInterceptionPoint);
                }
            }
        }

        receiver.Physics.SetDesiredPosition(idealInterceptionPoint);
        // The receiver's desired position is set first, then the team records it as receiver at
        // the same point.
        m_team.SetReceiver(receiver, idealInterceptionPoint, null, false);

        if (!this.IsPCPlayer)
        {
            Vector2 passVector = (receiver.Physics.Position - this.Physics.Position);
            // A one-two needs no one-two in progress, a distance between 4 and 25 (compared
            // squared as 16 and 625), and a passer moving towards the receiver.
            bool oneTwopossible = this.Team.OneTwoPasser == null && this.Team.OneTwoReceiver == null && passVector.sqrMagnitude >= 16f && passVector.sqrMagnitude <= 625f && Vector2.Dot(this.Physics.Velocity.normalized, passVector.normalized) > 0.0f;
            if (oneTwopossible && Random.Range(0.0f, 1.0f) <= GameSettings.Current.aiOneTwoPassChance)
            {
                this.Team.InitiateOneTwoPass(this, receiver);
                Debug.LogWarning("DOING ONE-TWO!");
            }
        }

        receiver.AdaptToPass = false;
        // The receiver runs towards the ball only if it is standing still, unboosted and not
        // receiving a heading pass.
        if (!passBoostOccurred && passType != EPlayerAction.HeadingPass)
        {
            receiver.RunTowardsPass = receiver.Physics.Velocity.sqrMagnitude == 0.0f;
        }
        else
        {
            receiver.RunTowardsPass = false;
        }
    }

    private void PassToPoint(Vector2 passDestination)
    {
        // The teammate closest to the point becomes the receiver. If there is none, the pass is
        // dropped without a kick.
        Player passReceiver = this.Team.FindClosestPlayer(passDestination, false, this, false, false);
        if (passReceiver == null)
        {
            Debug.LogWarning("No receiver for pass!");
            return;
        }

        Ball ball = Ball.Instance;
        Vector2 passVector = passDestination - ball.Position;
        float passForce = StatCalculationsHelper.CalculatePassForce(passDestination, true);
        float ballTime = ball.TimeToCoverDistance(passDestination, passForce, false);
        Vector2 passDirection = passVector.normalized;
        float playerTime = passReceiver.Physics.TimeToCoverDistance(passDestination);

        // A ball that would arrive early is slowed by the time ratio, but never below force
        // divided by the extra-force factor. For example, force 12, ratio 0.5 and factor 1.5 give
        // max(6, 8) = 8.
        if (ballTime < playerTime)
        {
            float factor = ballTime / playerTime;
            // A factor of zero or less divides by 1, so the floor equals the force and no slowing
            // happens.
            float minForce = passForce / (GameSettings.Current.extraPassForceFactor > 0.0f ? GameSettings.Current.extraPassForceFactor : 1.0f);
            passForce = Mathf.Max(passForce * factor, minForce);
        }

        ball.PassBallToPoint(passDirection, passReceiver, passDestination, passForce, m_passToPointExtraHeight);

        // Only corner kicks boost point passes, and only to non-goalkeepers at mid-long distance
        // or more.
        if (GameSession.IsRunningSequence(ESequenceType.CornerKick) && passReceiver.IsGoalKeeper == false)
        {
            if ((passReceiver.Physics.Position - this.Physics.Position).sqrMagnitude >= GameSettings.Current.midLongPassDistanceSqr)
            {
                ball.BoostPass(passReceiver, passDestination);
            }
        }

        passReceiver.RunTowardsPass = false;
        passReceiver.AdaptToPass = false;

        m_team.SetReceiver(passReceiver, passDestination, this.Physics.Position, true);
        passReceiver.Physics.SetDesiredPosition(passDestination, true);
    }

    [System.Obsolete("DistanceCoveredInTime is deprecated, please use Physics.DistanceCoveredInTime instead.")]
    public float DistanceCoveredInTime(float time)
    {
        return m_playerMovement.DistanceCoveredInTime(time);
    }

    [System.Obsolete("TimeToCoverDistance is deprecated, please use Physics.TimeToCoverDistance instead.")]
    public float TimeToCoverDistance(Vector2 position)
    {
        return m_playerMovement.TimeToCoverDistance(position);
    }

    /// <summary>
    /// Tests shots from the given point at c_goalShotTests points spread between the posts of the
    /// given goal. With the shooting cone checked, at least c_shootingConeMinPercentage of them must
    /// be open; otherwise one open shot is enough. The target is an open point (or the goal centre).
    /// </summary>
    public bool ShotOnGoalPossible(Vector2 from, bool leftGoal, out Vector2 target, float shotForce, bool checkShootingCone = true)
    {
        Goal goal = leftGoal ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;
        Rect goalFrame = goal.PositionedGoalFrame;
        System.Collections.Generic.List<Vector2> openTargets = new System.Collections.Generic.List<Vector2>();

        for (int i = 0; i < c_goalShotTests; ++i)
        {
            // Points sit at the centres of equal slices of the goal frame on the goal line. For
            // example, a frame from 0 to 8 gives x values of 1, 3, 5 and 7.
            Vector2 point = new Vector2(goalFrame.xMin + goalFrame.width * (i + 0.5f) / c_goalShotTests, goal.GoalLineCenterPoint.y);
            if (m_team.IsShotSafe(from, point, shotForce))
            {
                openTargets.Add(point);
            }
        }

        // The target is a random open point, so repeated calls can return different targets. With
        // no open point it is the goal centre.
        target = openTargets.Count > 0 ? openTargets[Random.Range(0, openTargets.Count)] : goal.GoalLineCenterPoint;

        if (checkShootingCone)
        {
            return openTargets.Count >= c_goalShotTests * c_shootingConeMinPercentage;
        }
        return openTargets.Count > 0;
    }

    public void RequestShoot(Vector2 shootDirection, Vector2 target, Ball.EShotForce forceLevel, float curveAngle, bool firstTimeShot = false)
    {
        // A zero direction is rejected with an error, and the state is left unchanged.
        if (shootDirection.sqrMagnitude == 0)
        {
            Debug.LogError("No direction!");
            return;
        }
        m_shotTarget = target;
        m_shootDirection = shootDirection;
        m_shootCurveAngle = curveAngle;
        m_shotForceLevel = forceLevel;
        SetState(firstTimeShot ? EPlayerAction.FirstTimeShot : EPlayerAction.Shoot);

        // The shot event is raised for every player that requests a shot, not only for
        // human-controlled ones.
        if (EventPCShotRequested != null)
        {
            EventPCShotRequested(this);
        }
    }

    public void RequestHeadingShot(Vector2 shootDirection, Vector2 target, Ball.EShotForce forceLevel, float curveAngle)
    {
        // Unlike RequestShoot, this method does not check for a zero direction.
        m_shotTarget = target;
        m_shootDirection = shootDirection;
        m_shootCurveAngle = curveAngle;
        m_shotForceLevel = forceLevel;
        SetState(EPlayerAction.HeadingShot);

        if (EventPCShotRequested != null)
        {
            EventPCShotRequested(this);
        }
    }

    public void Shoot(bool isDuringHeading = false)
    {
        // A goalkeeper clears with GoalKick along the direction alone, and the stored target,
        // force and curve are ignored.
        if (IsGoalKeeper)
        {
            Ball.Instance.GoalKick(this, m_shootDirection);
        }
        else
        {
            Ball.Instance.ShootCurveBall(this, m_shootDirection, m_shotTarget, m_shotForceLevel, m_shootCurveAngle, isDuringHeading);
        }

        ResetActionState();
    }

    public void RequestHeadingPass(Player intendedReceiver)
    {
        if (intendedReceiver == null)
        {
            Debug.LogError("Can't header pass NULL!");
            return;
        }

        // The direction towards the receiver is stored in the shot direction field, while Pass
        // itself aims using the receiver.
        m_shootDirection = (intendedReceiver.Physics.CollisionPoint - this.Physics.CollisionPoint).normalized;
        m_passReceiver = intendedReceiver;
        SetState(EPlayerAction.HeadingPass);

        if (m_team.IsPlayerControlled)
        {
            this.BroadcastPCPassRequested(intendedReceiver);
        }
    }

    public void DoDivingHeader()
    {
        // Ignored while movement is not interactable or a header is already running.
        if (m_playerMovement.NotInteractable || m_heading)
        {
            return;
        }

        Vector2 direction = (Ball.Instance.Position - m_playerMovement.Position).normalized;
        m_heading = true;
        m_playerMovement.SetVelocity(direction * this.GetDivingHeaderSpeed());
        m_playerMovement.UpdateFacingDirection(direction);

        // The radius is enlarged by half for 0.5 seconds to widen the reach, then the captured
        // value is written back, overriding any change made in between.
        float currentRadius = m_playerMovement.Radius;
        m_playerMovement.Radius = currentRadius * 1.5f;

        StartInteractionCooldown(c_interactionCooldownTime);
        StartCoroutine(Delay(0.5f, () =>
        {
            m_heading = false;
            m_playerMovement.Radius = currentRadius;
        }));
    }

    private IEnumerator Delay(float delay, System.Action onDone)
    {
        // Waits in scaled time before running the callback.
        yield return new WaitForSeconds(delay);
        onDone();
    }

    public void SetIsHeading(bool isHeading)
    {
        m_heading = isHeading;
    }

    public float GetDivingHeaderSpeed()
    {
        // Uses the slide force formula, but with speed skill in place of tackling.
        return StatCalculationsHelper.CalculateSlideForce(this.MoveSpeedSkill, GameSettings.Current.minSlideForce, GameSettings.Current.maxSlideForce);
    }

    public void SetDefending(Player pressureTarget)
    {
        // Both team fields are written together, so the pressure target always matches the current
        // defender.
        m_team.Defender = this;
        m_team.DefenderPressureTarget = pressureTarget;
    }

    public void ReleaseBall()
    {
        if (GameMode.IsMultiplayer())
        {
            // In multiplayer the cooldown is 0.5 seconds plus the measured latency.
            var latency = MPGame.GetLatency();
            StartInteractionCooldown(0.5f + latency);
        }
        else
        {
            StartInteractionCooldown(c_releaseBallCooldownTime);
        }

        // Releasing the ball also clears any pending request and stops movement.
        ResetActionState();
    }

    public void BenchPlayer()
    {
        PlayerAI.enabled = false;
        this.GetComponent<CollisionBehaviour>().enabled = false;
        // Disabling this component stops Update, so cooldowns and the heading fallback freeze
        // while benched.
        this.enabled = false;
        this.CanBeControlled = false;

        UIPlayer playerUI = this.GetComponent<UIPlayer>();
        playerUI.SetSpriteLayer(0);
        playerUI.enabled = false;
        playerUI.Hair.gameObject.SetActive(true);

        playerUI.PlayAnimation(UIPlayer.EAnimation.IdleSouth, true);
        this.gameObject.name = "benched_" + this.PlayerName;
        this.gameObject.SetActive(true);
    }

    public void UnbenchPlayer(bool changeVisualStatus = true)
    {
        UIPlayer playerUI = this.GetComponent<UIPlayer>();
        if (changeVisualStatus)
        {

            playerUI.enabled = true;
            PlayerAI.enabled = true;
            this.GetComponent<CollisionBehaviour>().enabled = true;
            this.GetComponent<Renderer>().enabled = true;
            this.enabled = true;
        }
        // The sprite layer is recalculated from the x position, so the player draws in the right
        // order once back on the pitch.
        playerUI.SetSpriteLayer(MathHelper.CalculateZOrder(Physics.Position.x));
        this.CanBeControlled = true;

        this.gameObject.name = this.ToString();
        this.gameObject.SetActive(true);
    }

    public void ReceivedCard(FoulCheck.ECardType cardType, int matchNum)
    {
        #region

        // This overload uses a ban length of 3.
        DynamicInfo.ReceivedCard(cardType, matchNum, 3, false);

        #endregion
    }

    public void ReceivedCard(FoulCheck.ECardType cardType, int matchNum, int banLength)
    {
        #region

        DynamicInfo.ReceivedCard(cardType, matchNum, banLength, false);

        #endregion
    }

    public bool UpdateControlledGoalKeeperBehavior()
    {
        // With a received pass, the goalkeeper is treated as an ordinary player and the method
        // returns true.
        if (this.PlayerAI.GotPass)
        {
            return true;
        }

        bool success = true;
        // A goalkeeper holding the ball outside its own penalty area is forced to kick it clear,
        // and the method returns false.
        if (Ball.Instance.PlayerInPossession == this)
        {
            if (this.IsOnLeftSide)
            {
                if (!GameGlobals.Pitch.LeftGoal.PenaltyArea.Contains(this.Physics.Position))
                {
                    success = false;
                    Ball.Instance.GoalKick(this);
                }
            }
            else
            {
                if (!GameGlobals.Pitch.RightGoal.PenaltyArea.Contains(this.Physics.Position))
                {
                    success = false;
                    Ball.Instance.GoalKick(this);
                }
            }
        }

        return success;
    }

    public void UpdateControlledPlayerBehavior()
    {
        Ball ball = Ball.Instance;

        if (m_team.IsDefense || this.IsDefending)
        {
            if (this.IsDefending)
            {
                if (m_team.DefenderPressureTarget != null)
                {
                    if (m_team.DefenderPressureTarget != null)
                    {
                        // In single player the current ball holder is pressed when there is one.
                        // In multiplayer the stored pressure target is always used.
                        Player target = GameMode.IsMultiplayer() ? null : Ball.Instance.PlayerInPossession;
                        if (target == null)
                        {
                            target = m_team.DefenderPressureTarget;
                        }

                        this.InterceptAttacker(target);
                    }
                    else
                    {
                        m_playerMovement.RunTowardsDefensivePosition();
                    }
                }
                else
                {
                    m_playerMovement.RunTowardsDefensivePosition();
                }
            }
            else
            {
                // When the opposing goalkeeper holds the ball, players return towards the centre
                // unless that keeper received a pass, in which case they chase.
                Player player = ball.PlayerInPossession;
                if (player != null && player.IsGoalKeeper)
                {
                    if (player.PlayerAI.GotPass)
                    {
                        m_playerMovement.ChaseBall();
                    }
                    else
                    {
                        m_playerMovement.SetDesiredPosition(GameGlobals.Pitch.CenterPoint);
                        m_playerMovement.RunTowardsDesiredPosition();
                    }
                }
                else
                {
                    m_playerMovement.ChaseBall();
                }
            }
        }
        else if (ball.IsLoose)
        {
            // A loose ball is handed to the AI decision for this player.
            m_playerAI.BallIsLooseDecision(true);
        }
        else
        {
            // In possession, requests are carried out through contact checks.
            this.UpdateCollisionStates();
        }
    }

    private void StartInteractionCooldown(float cooldownTime)
    {
        // For example, with 2.0 seconds remaining, a request of 0.3 leaves 2.0 in place.
        m_interactionCooldown = Mathf.Max(cooldownTime, m_interactionCooldown);
    }

    public void UpdateCollisionStates(bool forceCollisionTrue = false)
    {
        // forceCollisionTrue lets callers carry out the pending request without a contact test.
        if (forceCollisionTrue || MathHelper.IsColliding(m_playerMovement, Ball.Instance, false))
        {
            // && binds tighter than ||, so the height limit of 1.5 applies only to the heading
            // state. Ground shots fire on any contact.
            if (m_playerActionState == Player.EPlayerAction.Shoot || m_playerActionState == Player.EPlayerAction.FirstTimeShot ||
                    m_playerActionState == Player.EPlayerAction.HeadingShot && Ball.Instance.Height <= 1.5f)
            {
                Shoot();
            }
            else if (m_playerActionState == Player.EPlayerAction.Pass || m_playerActionState == Player.EPlayerAction.FirstTimePass ||
                     m_playerActionState == Player.EPlayerAction.HeadingPass && Ball.Instance.Height <= 1.5f)
            {
                Pass(m_playerActionState);
            }
            else if (m_playerActionState == Player.EPlayerAction.DirectionDribble)
            {
                Dribble();
            }
            else if (m_playerActionState == Player.EPlayerAction.DestinationDribble)
            {
                TestDestinationDribble();
            }
            else if (m_playerActionState == Player.EPlayerAction.PostDribble)
            {
                Ball.Instance.StopBall(this);
                this.ResetActionState();
            }
        }
        else if (MathHelper.IsAlmostColliding(m_playerMovement, Ball.Instance, m_playerMovement.Radius))
        {
            // On near-contact, heading requests are not carried out; they fall through to the
            // chase branch below.
            if (m_playerActionState == Player.EPlayerAction.Shoot || m_playerActionState == Player.EPlayerAction.FirstTimeShot)
            {
                Shoot();
            }
            else if (m_playerActionState == Player.EPlayerAction.Pass || m_playerActionState == Player.EPlayerAction.FirstTimePass)
            {
                Pass(m_playerActionState);
            }
            else if (m_playerActionState == Player.EPlayerAction.DirectionDribble)
            {
                Dribble();
            }
            else if (m_playerActionState == Player.EPlayerAction.DestinationDribble)
            {
                // Near-contact for a destination dribble ends it with the ball stopped if the
                // destination is passed; otherwise the player closes in.
                Vector2 destinationVector = m_playerMovement.RunDestination - m_playerMovement.CollisionPoint;
                bool doDribble = DoDestinationDribbleTest(destinationVector, m_dribbleDirection);
                if (doDribble == false)
                {
                    Ball.Instance.StopBall(this);
                    this.ResetActionState();
                }
                else
                {
                    m_playerMovement.ChaseBall();
                }
            }
            else if (m_playerActionState != Player.EPlayerAction.Normal)
            {
                // This covers heading states and PostDribble. Only Normal stops the player.
                m_playerMovement.ChaseBall();
            }
            else if (m_playerActionState == Player.EPlayerAction.Normal)
            {
                m_playerMovement.Stop();
            }

        }
        else
        {
            // With no contact at all, the player always chases the ball.
            m_playerMovement.ChaseBall();
        }
    }

    public void StopDribbling()
    {
        // Active dribbles end in PostDribble, Normal stops the player, and other requests are left
        // alone.
        if (m_playerActionState == Player.EPlayerAction.DirectionDribble || m_playerActionState == Player.EPlayerAction.DestinationDribble)
        {
            this.SetState(Player.EPlayerAction.PostDribble);
        }
        else if (m_playerActionState == Player.EPlayerAction.Normal)
        {
            this.Stop();
        }
    }

    public void CollidingWithBallDuringHeading()
    {
        Ball ball = Ball.Instance;

        if (ball.LastPlayerToTouch == this) // Fix for unintended switching of possession caused by multiple collisions.
        {
            return;
        }

        if (!(this.IsPCPlayer && (m_playerActionState == EPlayerAction.HeadingShot || m_playerActionState == EPlayerAction.HeadingPass))) // If it was a simple heading player is always 'calm' enough to make a decision.
        {
            // The attacking half is chosen by y and team side. A header from there inside the
            // opponent's penalty area is always a shot.
            Goal goal = this.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
            bool goalShot = (this.IsOnLeftSide && Physics.Position.y > GameGlobals.Pitch.CenterPoint.y || !this.IsOnLeftSide && Physics.Position.y < GameGlobals.Pitch.CenterPoint.y);
            bool barrier = goalShot && goal.PenaltyArea.Contains(this.Physics.Position);
            Player receiver = null;
            // Outside that area, a found receiver gets a heading pass; otherwise the AI attempts a
            // shot at the goal centre.
            if (!barrier && m_team.FindPass(this, false, out receiver, goalShot, 1))
            {
                this.RequestHeadingPass(receiver);
            }
            else
            {
                this.PlayerAI.AttemptShot(goal.GoalLineCenterPoint, !goalShot, false, true, Ball.EShotForce.None);
            }
        }

        // Possession is assigned before the kick, so Shoot and Pass act as the ball holder.
        ball.AssignPlayerInPossession(this);

        // A standing header performs a heading pass as a plain Pass. A diving header keeps the
        // heading pass type and flags a shot as heading.
        if (!m_heading)
        {
            if (m_playerActionState == Player.EPlayerAction.HeadingShot)
            {
                Shoot();
            }
            else if (m_playerActionState == Player.EPlayerAction.HeadingPass)
            {
                Pass(EPlayerAction.Pass);
            }
        }
        else if (m_playerActionState == Player.EPlayerAction.HeadingShot || m_playerActionState == Player.EPlayerAction.HeadingPass)
        {
            if (m_playerActionState == Player.EPlayerAction.HeadingShot)
            {
                Shoot(true);
            }
            else
            {
                this.Pass(m_playerActionState);
            }

            ResetActionState();
        }

        // Invincibility on the ball is cleared after every header that reaches this point.
        ball.SetInvincible(null);
    }
}
