/*
 * Drives a player's per-frame behaviour. Once UpdateGoalKeeperStatus has created a GoalKeeperAI,
 * Update hands everything to it. Otherwise Update chooses, in priority order: an external
 * override, dead-ball repositioning, zone defence, or MakeDecision, which branches on loose ball,
 * keeper possession and attack versus defence. An attacker on the ball is re-evaluated on a
 * decision timer that Start scales by skill and OnGotBallDecision primes. Between evaluations the
 * attacker dribbles along a cached direction, refreshed at half and at full interval. Pass, shot
 * and tackle choices are random rolls against GameSettings and per-role chances.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerAI : MonoBehaviour
{
	/// <summary>
	/// Default radius within which a threatening opponent in front of the dribbler causes an
	/// avoidance turn.
	/// </summary>
	static float s_avoidOpponentsDistance = 15f;
	static float s_avoidWallsDistance = 3f;

    public delegate bool OnUpdateOverrideDelegate();
    /// <summary>
    /// For non-keepers this runs first each frame; returning true skips all normal decision making
    /// for that frame.
    /// </summary>
    public OnUpdateOverrideDelegate OnUpdateOverride;

    /// <summary>
    /// True after a dribble direction was refreshed at the half-interval point, so the next refresh
    /// waits for the decision timer to reach zero.
    /// </summary>
    bool m_halfWayDribbleUpdate = false;

    Player m_player;
    GoalKeeperAI m_goalKeeperAI = null;

    bool m_useAIZones = true;

    /// <summary>
    /// Countdown in seconds after an avoidance turn; while it is positive, new avoidance directions
    /// are not adopted.
    /// </summary>
    float m_avoidTimer = 0.0f;

    /// <summary>
    /// Consumed once: the next timed offensive decision calls it instead of the normal logic and
    /// then clears it. While it is set, OnGotBallDecision also evaluates instantly.
    /// </summary>
    public Action<PlayerAI> NextDecisionOverride;

    /// <summary>
    /// Pass probabilities for midfield and own-half decisions. The threatened values apply when an
    /// opponent is within 30 units, and PassCheck scales them by aiNoThreatPassFactor when no
    /// threat is ahead.
    /// </summary>
    public float m_midfielderPassChance = 0.6f;
    public float m_midfielderThreatenedPassChance = 0.9f;
    public float m_defenderPassChance = 0.65f;
    public float m_defenderThreatenedPassChance = 0.95f;

    /// <summary>
    /// While positive, PassCheck refuses every pass, so the player keeps dribbling.
    /// </summary>
    public float ForceDribbleTime { get; set; }

    public bool GotPass
    {
        get
        {
            // Only goalkeepers carry this flag; any other player reports false.
            if (m_goalKeeperAI != null)
                return m_goalKeeperAI.GotPass;

            return false;
        }
    }

    public GoalKeeperAI GoalKeeperAI
    {
        get
        {
            return m_goalKeeperAI;
        }
    }

    void Awake()
    {
        m_player = gameObject.GetComponent<Player>();
    }

    void Start ()
    {
        Team playerTeam = m_player.Team;
        m_pitchBounds = GameGlobals.Pitch.Bounds;

        GameSettings.Settings settings = GameSettings.Current;
        // Example: with SkillMax 100 and MoveSpeedSkill 75, skillRank is 0.75. The interval then
        // lies three quarters of the way from the maximum to the minimum setting, and the
        // instant-decision chance three quarters of the way from its minimum to its maximum.
        float skillRank = Mathf.Clamp01((float)m_player.MoveSpeedSkill / (float)GameGlobals.SkillMax);

        m_decisionInterval = Mathf.Lerp(settings.aiDecisionIntervalMax, settings.aiDecisionIntervalMin, skillRank);
        m_instantDecisionChance = Mathf.Lerp(settings.aiInstantDecisionChanceMin, settings.aiInstantDecisionChanceMax, skillRank);

        m_useAIZones = playerTeam.Info.useAIZones;

        if (m_player.IsPCPlayer)
        {
            m_aiZoneRadius = settings.aiPlayerZoneRadius;
        }
        else
        {
            // A non-positive team radius falls back to the global setting.
            m_aiZoneRadius = playerTeam.Info.aiZoneRadius > 0 ? playerTeam.Info.aiZoneRadius : settings.aiZoneRadius;
        }
    }

    void OnEnable()
    {
        if (m_goalKeeperAI != null)
            m_goalKeeperAI.OnEnable();
    }

    void OnDisable()
    {
        if (m_goalKeeperAI != null)
            m_goalKeeperAI.OnDisable();

        // Stopping on disable keeps the player from carrying on with the last requested movement.
        if (m_player != null)
            m_player.Stop(false);
    }

	void Update ()
    {
        if (enabled == false || !TeamManager.HasInstance || !Ball.HasInstance)
            return;

        // A keeper's decisions come only from GoalKeeperAI; none of the logic below runs for it,
        // including the ForceDribbleTime countdown.
        if (m_goalKeeperAI != null)
        {
            m_goalKeeperAI.MakeDecision();
            return;
        }
        else
        {
            if (OnUpdateOverride != null && OnUpdateOverride())
                return;

            if (GameGlobals.BallOut.BallIsOut)
            {
                HivemindDecision();
                return;
            }

            Player ballOwner = Ball.Instance.PlayerInPossession;

            // An opposing keeper holding the ball without GotPass is routed to
            // OnDefensiveDecision, where ClosestDefenderDecision leaves him alone.
            if (ballOwner != null && ballOwner != m_player
                && ballOwner.IsGoalKeeper && !ballOwner.PlayerAI.GotPass)
            {
                OnDefensiveDecision();
                return;
            }

            if (GameSession.IsRunningAnySequence)
            {
                MakeDecision();
            }
            else if (m_useAIZones && m_player.IsDefense && !Ball.Instance.IsLoose)
            {
                // Zone defence applies only to defenders while someone owns the ball. The team's
                // best-positioned player counts as closest to the ball, and so does every player
                // when none is set.
                Player bestPositionedPlayer = m_player.Team.BestPositionedPlayer;
                MakeAIZoneDecision(bestPositionedPlayer == null || bestPositionedPlayer == m_player);
            }
            else
            {
                MakeDecision();
            }
        }

        // Only frames that reach this point count ForceDribbleTime down; frames ended by the early
        // returns above leave it unchanged.
        ForceDribbleTime -= Time.deltaTime;
    }

    public void UpdateGoalKeeperStatus()
    {
        if (m_player.IsGoalKeeper)
        {
            // Reuses an existing UIGoalKeeper component and adds one only when it is absent.
            UIGoalKeeper uiGoalKeeper = gameObject.GetComponent<UIGoalKeeper>();

            if (uiGoalKeeper == null)
            {
                uiGoalKeeper = gameObject.AddComponent<UIGoalKeeper>();
            }
          
            // Each call for a keeper creates a fresh GoalKeeperAI and enables it at once, since
            // OnEnable above only forwards to an existing instance.
            m_goalKeeperAI = new GoalKeeperAI();
            m_goalKeeperAI.Initialize(m_player, uiGoalKeeper);
            m_goalKeeperAI.OnEnable();
        }
        else
        {
            // Switching away from keeper drops the GoalKeeperAI and removes its UI component.
            if (m_goalKeeperAI != null)
            {
                m_goalKeeperAI = null;
                UIGoalKeeper uiGoalKeeper = GetComponent<UIGoalKeeper>();

                if (uiGoalKeeper != null)
                    Destroy(uiGoalKeeper);
            }
        }
    }

    private void MakeAIZoneDecision(bool isClosestToBall)
    {
        // Compares squared distances to avoid a square root; with the default radius 8, the ball
        // is in the zone when its squared distance from the zone centre is below 64.
        bool inZone = (Ball.Instance.Position - m_aiZonePosition).sqrMagnitude < m_aiZoneRadius * m_aiZoneRadius;

        // Outside the zone and not closest to the ball, the defender returns to its zone centre,
        // setting the desired position only when it has changed.
        if (inZone == false && isClosestToBall == false)
        {
            // Go to predefined position.
            if (m_player.Physics.TrueDesiredPosition != m_aiZonePosition)
            {
                m_player.Physics.SetDesiredPosition(m_aiZonePosition, false);
            }

            m_player.Physics.RunTowardsDesiredPosition(1f);
        }
        else
        {
            Player ballOwner = Ball.Instance.PlayerInPossession;

            if (ballOwner != null)
            {
                // A keeper holding the ball without GotPass is left alone, and nothing at all is
                // done when nobody owns the ball.
                if (!ballOwner.IsGoalKeeper || ballOwner.PlayerAI.GotPass)
                {
                    // Only a defender the team accepts as marking this owner engages; a refused
                    // registration falls back to general decision making.
                    if (m_player.Team.RegisterDefender(m_player, ballOwner))
                    {
                        if (isClosestToBall)
                        {
                            CloseBall();
                        }
                        else
                        {
                            m_player.InterceptAttacker(ballOwner);
                        }
                    }
                    else
                    {
                        MakeDecision();
                    }
                }
            }
        }
    }

    private void MakeDecision()
    {
        // Players on a support run are left to finish it.
        if (m_player.IsDoingSupportRun)
            return;

        Ball ball = Ball.Instance;

        if (ball.IsLoose)
        {
            BallIsLooseDecision(false);
        }
        else if (ball.PlayerInPossession.IsGoalKeeper)
        {
            // Reaching here means the ball is owned, so PlayerInPossession is set. An owning
            // keeper without GotPass makes everyone reposition; with GotPass set,
            // OnDefensiveDecision is used whichever team the keeper is on.
            if (ball.PlayerInPossession.PlayerAI.GotPass == false)
                HivemindDecision();
            else
                OnDefensiveDecision();
        }
        else
        {
            if (m_player.IsOffense)
                OnOffensiveDecision();
            else
                OnDefensiveDecision();
        }
    }

    public void HivemindDecision()
    {
        // Moves towards the position already assigned to this player; no new target is chosen
        // here.
        m_player.Physics.RunTowardsDesiredPosition(1f);
    }

    public void BallIsLooseDecision(bool isControlled = false)
    {
        if (m_player.IsReceivingPass)
        {
            m_player.Physics.ReceiveBall(false);
        }
        else if (!m_player.IsPCPlayer && m_player.IsDefending || isControlled)
        {
            // Reached when (an AI player is defending) or isControlled is set, because && binds
            // tighter than ||.
            DoInterception();
        }
        else if (m_player.IsHivemindPlayer || m_player.Team.OneTwoPasser == m_player)
        {
            // Hivemind players and the passer of a pending one-two keep their positions rather
            // than chase the ball.
            HivemindDecision();
        }
        else if (m_player.Team.BestPositionedPlayer == m_player)
        {
            // Of the remaining players, only the team's best-positioned player goes for the loose
            // ball.
            DoInterception();
        }
        else
        {
            HivemindDecision();
        }
    }

    private void DoInterception()
    {
        try
        {
            Team opposingTeam = TeamManager.Instance.GetOpposingTeam(m_player.Team);
            // Marking the opponent expected to receive the ball takes precedence over chasing the
            // ball.
            Player possibleReceiver = opposingTeam.Receiver;

            if (possibleReceiver != null)
            {
                m_player.InterceptAttacker(possibleReceiver);
            }
            else
            {
                m_player.Physics.ChaseBall();
            }
        }
        catch (Exception e)
        {
            // Any exception while looking up the receiver falls back to chasing the ball and logs
            // the error.
            m_player.Physics.ChaseBall();

            Debug.LogError("Failed to get possible receiver in opponent team! Details: " + e.ToString());
        }
    }

    public void OnGotBallDecision()
    {
        // Human-controlled and sliding players are skipped; this timer only governs AI possession.
        if (!m_player.IsPCPlayer && !m_player.IsSliding)
        {
            Goal opponentGoal = m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;

            bool defensePlayer = false;

            float distanceFromEdge = (GameGlobals.Pitch.CenterPoint.y - m_player.Physics.Position.y) / (m_pitchBounds.height * 0.5f);

            // The decision is immediate when an override is waiting, or when the ball is inside
            // the opponent's penalty area and one of these holds: the keeper is diving, the ball
            // is in the goal area, or an m_instantDecisionChance roll succeeds.
            if (NextDecisionOverride != null ||
                (opponentGoal.PenaltyArea.Contains(Ball.Instance.Position) && (TeamManager.Instance.GetOpposingTeam(
                    m_player.Team).GoalKeeper.IsDiving || opponentGoal.GoalArea.Contains(Ball.Instance.Position) || UnityEngine.Random.Range(0f, 1f) < m_instantDecisionChance)))
            {
                // Evaluate instantly.
                m_decisionIntervalTimer = 0f;
            }
            else
            {
                m_decisionIntervalTimer = m_decisionInterval * (defensePlayer ? 0.5f : 1f);
            }

            // Clearing the cached direction makes DribbleDecision compute a new one on its first
            // call.
            m_lastDribbleDirection.Set(0f, 0f);
            m_halfWayDribbleUpdate = false;
        }
    }

    /// <summary>
    /// Seconds between offensive decisions; Start replaces this default with a skill-based value.
    /// </summary>
    float m_decisionInterval = 0.75f;

    float m_decisionIntervalTimer = 1f;
    float m_instantDecisionChance = 1f;

    float m_aiZoneRadius = 8f;
    /// <summary>
    /// Centre of this player's defensive zone, supplied through UpdateAIZonePosition.
    /// </summary>
    Vector2 m_aiZonePosition = Vector2.zero;

    Vector2 m_lastDribbleDirection = Vector2.zero;

    Rect m_pitchBounds = new Rect();

    private void OnOffensiveDecision()
    {
        if (Ball.Instance.PlayerInPossession == m_player)
        {
            Player threateningPlayer = null;
            // Any opponent within 30 units counts as a threat, and the found opponent is passed on
            // to the pass and dribble logic.
            bool isThreatened = CollisionChecker.Instance.CheckOpponentsInVicinity(m_player, 30.0f, out threateningPlayer) > 0;

            // First look for some special behavior overrides that might exist.
            if (m_decisionIntervalTimer <= 0)
            {
                // The timer is reset before branching, so each branch below gets a full interval
                // unless it shortens it.
                m_decisionIntervalTimer = m_decisionInterval;

                if (NextDecisionOverride != null)
                {
                    NextDecisionOverride(this);
                    NextDecisionOverride = null;
                }
                else
                {
                    // Example: with pitch height 100, centre y 50 and the player at y 30, the
                    // factor is 0.4. An absolute value below 0.25 means midfield. A left-side
                    // player with a positive factor is on its own half, since left-side teams
                    // dribble towards higher y.
                    float distanceFromCenterFactor = (GameGlobals.Pitch.CenterPoint.y - m_player.Physics.Position.y) / (m_pitchBounds.height * 0.5f);

                    if (Mathf.Abs(distanceFromCenterFactor) < 0.25f) // middle of pitch
                    {
                        MidFieldDecision(isThreatened, threateningPlayer);
                    }
                    else if ((m_player.IsOnLeftSide && distanceFromCenterFactor > 0f) || (!m_player.IsOnLeftSide && distanceFromCenterFactor < 0f))
                    {
                        OwnSideDecision(isThreatened, threateningPlayer);
                    }
                    else if (OpponentSideDecision(isThreatened, threateningPlayer))
                    {
                        // Inside the opponent's penalty area the next decision comes after a
                        // quarter of the interval.
                        m_decisionIntervalTimer *= 0.25f;
                    }
                }
            }
            else
            {
                m_decisionIntervalTimer -= Time.deltaTime;
                DribbleDecision(threateningPlayer);
            }

            // Called on every frame the player holds the ball, whether or not a decision was made.
            m_player.UpdateControlledPlayerBehavior();
        }
        else
        {
            // A teammate without the ball repositions unless it is on a support run.
            if (!m_player.IsDoingSupportRun)
            {
                HivemindDecision();
            }
        }
    }

    private void DribbleDecision(Player threatningPlayer)
    {
        m_avoidTimer -= Time.deltaTime;

        // A new direction is computed when none is cached, on the first frame the timer drops to
        // half the interval, and again when the timer reaches zero.
        if (m_lastDribbleDirection.sqrMagnitude == 0 || 
            (!m_halfWayDribbleUpdate && m_decisionIntervalTimer <= m_decisionInterval * 0.5f) || 
            (m_halfWayDribbleUpdate && m_decisionIntervalTimer <= 0))
        {
            // A refresh while the timer is still positive was the halfway update, so the next one
            // waits for zero; a refresh at zero resets the flag.
            m_halfWayDribbleUpdate = m_decisionIntervalTimer > 0;

            bool didAvoid = false;
            Vector2 newDribbleDirection = DetermineDribbleDirection(m_player, m_pitchBounds, threatningPlayer, out didAvoid);

            // Non-avoiding directions always replace the cached one. An avoidance turn is adopted
            // only if the previous one was at least a second ago; otherwise the old direction
            // stands.
            if (didAvoid == false || m_avoidTimer <= 0f)
            {
                m_lastDribbleDirection = newDribbleDirection;
            }

            if (didAvoid)
            {
                m_avoidTimer = 1f;
            }
        }

        m_player.SetDribbleDirection(m_lastDribbleDirection);
    }

    bool OpponentSideDecision(bool threatened, Player threatningPlayer)
    {
        GameSettings.Settings settings = GameSettings.Current;

        Goal opponentGoal = m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
        Team opponentTeam = TeamManager.Instance.GetOpposingTeam(m_player.Team);

        bool player_insideOpponentPenaltyArea = opponentGoal.PenaltyArea.Contains(Ball.Instance.Position);
        float playerToGoalLineDistance = (opponentGoal.GoalLineCenterPoint - m_player.Physics.Position).magnitude;

        bool wantsToShoot = false;

        // Between 20 and 40 units from the goal line centre there is a long-shot roll whose chance
        // falls linearly from 0.2 to 0.1; at 30 units it is 0.15.
        if (playerToGoalLineDistance > 20.0f && playerToGoalLineDistance <= 40.0f && UnityEngine.Random.Range(0f, 1f) <=
            Mathf.Lerp(0.2f, 0.1f, (playerToGoalLineDistance - 20f) / 20f))
        {
            wantsToShoot = true;
        }

        if (wantsToShoot == false)
        {
            // Within 12 units, or with the opposing keeper diving, the shot is certain; within 20
            // units it is a coin flip.
            if (playerToGoalLineDistance <= 12.0f ||
            (opponentTeam.GoalKeeper != null && opponentTeam.GoalKeeper.IsDiving))
            {
                // Shoot.
                wantsToShoot = true;
            }
            else if (playerToGoalLineDistance <= 20.0f && UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                wantsToShoot = true;
            }
        }

        if (wantsToShoot)
        {
            // From the goal area, or from beyond 20 units, the shot goes straight at the goal line
            // centre with low force. Because onOwnHalf is passed as true, it has no curve.
            if (opponentGoal.GoalArea.Contains(m_player.Physics.Position) || playerToGoalLineDistance > 20.0f)
            {
                AttemptShot(opponentGoal.GoalLineCenterPoint, true, true, Ball.Instance.InAir, Ball.EShotForce.Low);
            }
            else
            {
                Vector2 clearTarget;
                // At medium range the shot needs a clear line, whose target comes back through
                // clearTarget; without one the player keeps dribbling.
                if (m_player.ShotOnGoalPossible(Ball.Instance.Position, !m_player.IsOnLeftSide, out clearTarget, settings.maxShootForce * 3f, false))
                {
                    AttemptShot(clearTarget, false, player_insideOpponentPenaltyArea, Ball.Instance.InAir);
                }
                else
                {
                    DribbleDecision(threatningPlayer);
                }
            }
        }
        else if (threatningPlayer == null && !player_insideOpponentPenaltyArea)
        {
            // Unthreatened and outside the penalty area, only players near a touchline (x below 15
            // or above 50) try a pass; otherwise, or if the pass fails, they dribble.
            bool playerNearTouchline = m_player.Physics.Position.x < 15 || m_player.Physics.Position.x > 50.0f;
            if (!playerNearTouchline || !PassCheck(false, 1f, settings.aiOffensePassCandidates,
                false, false, true))
            {
                DribbleDecision(null);
            }
        }
        else if (threatningPlayer == null || !PassCheck(false, 1f, settings.aiOffensePassCandidates, true, m_player.Team.IsPlayerLoneAttacker(m_player), true))
        {
            // Reached when threatened or inside the penalty area. A pass is tried only if a threat
            // exists, lone attackers skip passes to teammates behind them, and dribbling follows
            // when no pass is made.
            DribbleDecision(null);
        }

        // The result tells OnOffensiveDecision whether to shorten the next decision interval.
        return player_insideOpponentPenaltyArea;
    }

    void MidFieldDecision(bool threatened, Player threatningPlayer)
    {
        if (!PassCheck(threatningPlayer != null, threatened ? m_midfielderThreatenedPassChance : m_midfielderPassChance, GameSettings.Current.aiMidfieldPassCandidates, true, false, false))
        {
            DribbleDecision(threatningPlayer);
        }
    }

    void OwnSideDecision(bool threatened, Player threatningPlayer)
    {
        if (threatened && (!m_player.IsGoalKeeper || GotPass))
        {
            Goal opponentGoal = m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
            bool player_insideOpponentPenaltyArea = opponentGoal.PenaltyArea.Contains(Ball.Instance.Position);

            if (player_insideOpponentPenaltyArea)
            {
                // Range with int arguments excludes the upper bound, so the roll is 1 to SkillMax.
                // With SkillMax 100 and StrengthSkill 80, the clearance happens on 79 of 100
                // rolls.
                if (UnityEngine.Random.Range(1, GameGlobals.SkillMax + 1) < m_player.StrengthSkill)
                {
                    // Shoot ball as high away as possible.
                    ClearBallShoot();
                    return;
                }
            }
        }

        // Otherwise, or when the clearance roll fails, a pass is tried, and a dribble follows if
        // none is made.
        if (!PassCheck(threatningPlayer != null, threatened ? m_defenderThreatenedPassChance : m_defenderPassChance, GameSettings.Current.aiDefensePassCandidates, false, false, false))
        {
            DribbleDecision(threatningPlayer);
        }
    }

    bool PassCheck(bool threatAhead, float passChance, int passCandidates, bool canDoPassToPoint, bool ignorePassBack, bool isOnOpponentSide)
    {
        // ForceDribbleTime blocks every pass, including the one-two return.
        if (ForceDribbleTime > 0f)
            return false;

        Player teammate;

        // The receiver of a pending one-two clears it and returns the ball only if the passer is
        // in front (a positive dot with the facing); otherwise normal passing follows.
        if (m_player.Team.OneTwoReceiver == m_player)
        {
            teammate = m_player.Team.OneTwoPasser;
            m_player.Team.ClearOneTwo();

            if (Vector2.Dot(m_player.FacingDirection, (teammate.Physics.Position - m_player.Physics.Position).normalized) > 0f)
            {
                m_player.RequestPass(teammate, false);
                return true;
            }
        }

        // Without a threat ahead, the chance is multiplied by aiNoThreatPassFactor.
        if (UnityEngine.Random.Range(0f, 1f) <= (threatAhead ? passChance : passChance * GameSettings.Current.aiNoThreatPassFactor))
        {
            // With probability aiBestCandidateChance only the single best candidate is considered;
            // otherwise passCandidates are.
            if (m_player.Team.FindPass(m_player, threatAhead, out teammate, isOnOpponentSide, UnityEngine.Random.Range(0f, 1f) <= GameSettings.Current.aiBestCandidateChance ? 1 : passCandidates))
            {
                if (ignorePassBack)
                {
                    // A teammate more than slightly behind (a dot below -0.1) ends the check with
                    // no pass.
                    if (Vector2.Dot(m_player.FacingDirection, (teammate.Physics.Position - m_player.Physics.Position).normalized) < -0.1f)
                    {
                        return false;
                    }
                }

                if (canDoPassToPoint)
                {
                    float relativeTeammateHeight = m_player.Physics.Position.y - teammate.Physics.Position.y;

                    // A pass to a point is only considered for a teammate further towards the
                    // opponent's goal than this player.
                    if ((m_player.IsOnLeftSide && relativeTeammateHeight < 0f) || (!m_player.IsOnLeftSide && relativeTeammateHeight > 0f))
                    {
                        float distanceFromCenter = (GameGlobals.Pitch.CenterPoint.y - m_player.Physics.Position.y) / (m_pitchBounds.height * 0.5f);

                        // As written, this holds for every right-side player, and for a left-side
                        // player only when the factor is not above zero, that is, at or beyond the
                        // centre line.
                        if (!m_player.IsOnLeftSide || !(distanceFromCenter > 0f) || 
                            ((!m_player.IsOnLeftSide && distanceFromCenter < 0f) && UnityEngine.Random.Range(0f, 1f) <= GameSettings.Current.aiPassToPointChance))
                        {
                            Vector2 targetPassPoint = new Vector2(0f, m_player.IsOnLeftSide ? 1 : -1);
                            // The ball is played ahead of the teammate in the attacking direction,
                            // by a random distance between the configured minimum and maximum.
                            Vector2 passPoint = teammate.Physics.Position + targetPassPoint * UnityEngine.Random.Range(GameSettings.Current.aiAdvancedPassMinDistance, GameSettings.Current.aiAdvancedPassMaxDistance);

                            // A point off the pitch, or an unsafe pass lane, falls back to a
                            // direct pass to the teammate.
                            if (GameGlobals.Pitch.Bounds.Contains(passPoint) && m_player.Team.IsPassSafe(m_player.Physics.Position, passPoint))
                            {
                                m_player.RequestPassToPoint(passPoint, 0f, false);
                                return true;
                            }
                        }
                    }
                }
                m_player.RequestPass(teammate, false);
                return true;
            }
        }
        return false;
    }

    public void UpdateAIZonePosition(Vector2 centerPoint)
    {
        m_aiZonePosition = centerPoint;
    }

    private void OnDefensiveDecision()
    {
        if (m_player.IsDoingSupportRun)
            return;

        // Only a best-positioned AI player engages the ball; everyone else, including
        // human-controlled players, holds position.
        if (!m_player.IsPCPlayer && m_player.IsBestPositionedPlayer)
        {
            ClosestDefenderDecision();
        }
        else
        {
            HivemindDecision();
        }
    }

    private void ClosestDefenderDecision()
    {
        Player ballOwner = Ball.Instance.PlayerInPossession;

        if (ballOwner != null &&
            ballOwner.IsGoalKeeper
            && !ballOwner.PlayerAI.GotPass)
        {
            HivemindDecision();
            return;
        }

        CloseBall();
    }

    private void CloseBall()
    {
        Vector2 toBallVec = Ball.Instance.Position - m_player.Physics.Position;

        // A slide is made only when CanSlideTackle allows it; otherwise the player closes down the
        // ball owner.
        if (CanSlideTackle(toBallVec))
            m_player.DoSlide(toBallVec.normalized);
        else
            m_player.InterceptAttacker(Ball.Instance.PlayerInPossession);
    }

    private bool CanSlideTackle(Vector2 toBallVec)
    {
        if (m_player.IsPCPlayer)
            return false;

        // A negative team value means there is no team-specific chance, so the global override is
        // used.
        float slideTackleChance = m_player.Team.SlideTacklChance;

        if (slideTackleChance < 0f)
            slideTackleChance = GameSettings.Current.aiSlideTackleChanceOverride;

        // A slide needs a successful roll, the ball within SlideTackleDistance, and the two
        // players not facing the same way (a dot not above zero), which excludes tackles from
        // behind.
        return UnityEngine.Random.Range(0f, 1f) < slideTackleChance && toBallVec.magnitude < Player.SlideTackleDistance && !(Vector2.Dot(
            Ball.Instance.PlayerInPossession.FacingDirection, m_player.FacingDirection) > 0f);
    }

    public void AttemptShot(Vector2 shotTarget, bool onOwnHalf, bool insidePenaltyArea, bool isHeader, Ball.EShotForce forceLevel = Ball.EShotForce.None)
    {
        Vector2 direction = (shotTarget - m_player.Physics.Position).normalized;

        // None means a random force level is picked from the pitch situation.
        if (forceLevel == Ball.EShotForce.None)
        {
            forceLevel = StatCalculationsHelper.GetRandomShotForceLevel(onOwnHalf, insidePenaltyArea);
        }

        float curveAngle = 0f;
        // Curve is possible only for foot shots off the own half: on 25 percent of shots inside
        // the penalty area and 50 percent outside it.
        if (!onOwnHalf && !isHeader)
        {
            float randomCurrveAngleActivation = UnityEngine.Random.Range(0f, 1f);
            if ( (insidePenaltyArea && randomCurrveAngleActivation <= 0.25) ||
                (!insidePenaltyArea && randomCurrveAngleActivation <= 0.50) )
            {
                curveAngle = DetermineShotCurveAngle(shotTarget)* (isHeader ? 0.5f : 1f);
            }
        }

        // Headers go through RequestHeadingShot, all other shots through RequestShoot.
        if (!isHeader)
        {
            m_player.RequestShoot(direction, shotTarget, forceLevel, curveAngle, false);
        }
        else
        {
            m_player.RequestHeadingShot(direction, shotTarget, forceLevel, curveAngle);
        }
    }

    public void ClearBallShoot()
    {
        Ball.EShotForce forceLevel = Ball.EShotForce.High;
        // The direction is not normalized, and the target lies ten times that vector beyond the
        // centre. Example: a player at (30, 10) with the centre at (30, 50) gives direction (0,
        // 40) and target (30, 450).
        Vector2 direction = GameGlobals.Pitch.CenterPoint - m_player.Physics.Position;
        Vector2 shotTarget = GameGlobals.Pitch.CenterPoint + direction * 10f;

        m_player.RequestShoot(direction, shotTarget, forceLevel, 0f, false);
    }
    
    /// <summary>
    /// Static so it can serve any player; an avoidDistance below zero selects
    /// s_avoidOpponentsDistance, which is 15.
    /// </summary>
    public static Vector2 DetermineDribbleDirection(Player selectedPlayer, Rect pitchBounds, Player threatningPlayer, out bool didAvoid, float avoidDistance = -1f)
    {
        Vector2 dirToGoal = Vector2.zero;
        didAvoid = false;

        if (avoidDistance < 0f)
            avoidDistance = s_avoidOpponentsDistance;
        
        Vector2 goalDirection = GameGlobals.Pitch.GetGoalLineCenter(!selectedPlayer.IsOnLeftSide) - selectedPlayer.Physics.Position;
        Vector2 dribbleDirWithoutAvoid = new Vector2(0f, selectedPlayer.IsOnLeftSide ? 1 : -1);

        // Without a threat, wingers at least 30 units from the goal line centre run straight up
        // the pitch; other players head for the goal.
        if (threatningPlayer == null)
        {
            // Default dribble directions.
            if (FormationPositionHelper.IsPositionWing(selectedPlayer.DynamicInfo.CurrentPosition) && goalDirection.sqrMagnitude >= 30 * 30)
            {
                dirToGoal = new Vector2(0f, selectedPlayer.IsOnLeftSide ? 1 : -1);
            }
            else
            {
                dirToGoal = goalDirection;
            }
        }
        else
        {
            Vector2 selectedPlayerPosition = selectedPlayer.Physics.Position;
            Vector2 threatningPlayerPosition = threatningPlayer.Physics.Position;

            Vector2 playerToThreathenedPos = threatningPlayerPosition - selectedPlayerPosition;

            // Avoidance needs the threat within avoidDistance and in front: a dot of at least 0.65
            // with the real facing, roughly within 49 degrees.
            if (playerToThreathenedPos.sqrMagnitude <= avoidDistance * avoidDistance) // Close enough to avoid is the first test!
            {
                if (Vector2.Dot(selectedPlayer.FacingDirectionReal, playerToThreathenedPos.normalized) >= 0.65f) // Second test
                {
                    didAvoid = true;

                    // The facing direction is rotated by -45 degrees about z when the threat has
                    // the larger x, and by +45 degrees otherwise.
                    int flipDir = threatningPlayerPosition.x > selectedPlayerPosition.x ? -1 : 1;

                    dirToGoal = Quaternion.Euler(0f, 0f, flipDir * 45f) * selectedPlayer.FacingDirection;
                }
            }
        }

        // If the avoidDirection is ZERO then dribble towards the goal.
        if (dirToGoal.sqrMagnitude == 0)
        {
            dirToGoal = goalDirection;
        }

        dirToGoal.Normalize();

        // If a point ten units along the chosen direction lies off the pitch, the straight goal
        // direction is used instead.
        if (!pitchBounds.Contains(selectedPlayer.Physics.Position + dirToGoal * 10f))
        {
            dirToGoal = goalDirection.normalized;
        }

        return dirToGoal;
    }

    float DetermineShotCurveAngle(Vector2 shotTarget)
    {
        // The reference axis points towards the player's own end: down for left-side players, up
        // for right-side ones.
        Vector2 shotDirection = m_player.IsOnLeftSide == true ? new Vector2(0f, -1f) : new Vector2(0f, 1f);
        Vector2 playerToBall = (Ball.Instance.Position - shotTarget).normalized;
        // The signed angle between that axis and the direction from the target to the ball is
        // converted to degrees, and the final curve is a random 50 to 100 percent of it.
        float angle = MathHelper.AngleSigned(shotDirection, playerToBall, Vector3.forward) * Mathf.Rad2Deg;

        return UnityEngine.Random.Range(0.5f, 1f) * angle;
    }
}
