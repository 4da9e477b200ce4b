/*
 * Drives a goalkeeper's dive at a shot as one state of the goalkeeper state machine, stepping
 * through strafe, wait, dive and landed phases held in its flag fields. StateUpdate lets
 * PerformStrafe keep the keeper aligned until the ball's predicted position reaches the goal line.
 * WaitForDiveStart then projects the ball's path onto a line through the keeper and calls
 * StartInAirDive once the ball would arrive no later than the keeper could. PerformDive raises and
 * drops the dive height each frame while CheckForCloseBalls and HasBall attach the ball, and
 * PerformLanded holds the pose before handing over to possession or goal tending.
 */
using UnityEngine;
using Velverix.Utilities;

public class GKDiveToBall : IState<GoalKeeperAI.EGoalKeeperState>
{
    public GoalKeeperAI m_goalKeeperAI;
    /// <summary>
    /// Dive height this frame; rises toward m_targetHeight, then falls back, and dropping below
    /// zero marks the landing.
    /// </summary>
    private float m_currentHeight;
    private float m_targetHeight;
    /// <summary>
    /// Height change per second: the rise speed until the apex, then reused as a growing fall
    /// speed.
    /// </summary>
    private float m_heightDelta;
    /// <summary>
    /// True during the strafe phase before the dive starts; StateUpdate checks it before waiting or
    /// diving.
    /// </summary>
    private bool m_doStrafe;
    private bool m_hasReachedPosition;
    private bool m_hasReachedHeight;
    private bool m_hasBall;
    private bool m_hasLanded;
    private float m_landWaitTime;
    /// <summary>
    /// Added to the fall speed every frame after the apex, so the drop speeds up.
    /// </summary>
    private float m_fallSpeed = 5.0f;

    /// <summary>
    /// True until StartInAirDive commits to a dive; while set, WaitForDiveStart re-checks the ball
    /// every frame.
    /// </summary>
    private bool m_waitingForOptimalDive = true;
    private Vector2 m_diveDirection = Vector2.zero;

    //---------------------------------------------------------------------------
    public GKDiveToBall(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    //---------------------------------------------------------------------------
    public override void StateEnter()
    {
        // Each entry starts in the strafe and wait phases; PerformDive may later shorten the
        // landed wait.
        m_doStrafe = true;
        m_hasLanded = false;
        m_hasBall = false;
        m_waitingForOptimalDive = true;
        m_landWaitTime = m_goalKeeperAI.LandStayTime;
        m_currentHeight = 0;

        // A ball last held by a teammate or last touched by this keeper needs no dive, so the
        // state hands over at once.
        Player lastTouchedPlayer = Ball.Instance.LastPlayerInPossession;

        if (lastTouchedPlayer != null && lastTouchedPlayer.Team == m_goalKeeperAI.Player.Team)
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.AdaptToOwnTeamAction);
        }
        else if (Ball.Instance.LastPlayerToTouch == m_goalKeeperAI.Player)
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
        }
    }

    //---------------------------------------------------------------------------
    public override void StateUpdate()
    {
        // Phases run in order: landed, strafing, waiting, diving; the first two can return early,
        // so later phases run only after earlier ones end.
        if (m_hasLanded)
        {
            PerformLanded();

            return;
        }

        if (m_doStrafe)
        {
            if (Ball.Instance.PlayerInPossession == m_goalKeeperAI.Player)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);
            }
            else if (Ball.Instance.Velocity.sqrMagnitude == 0)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
            }
            else if (PerformStrafe())
            {
                return;
            }
        }

        if (m_waitingForOptimalDive)
        {
            // WaitForDiveStart may call StartInAirDive, which clears the flag so PerformDive
            // already runs this frame.
            WaitForDiveStart();
        }

        if (m_waitingForOptimalDive)
        {
            // Still no dive: give up if the ball is out, stopped or in the goal, or take it if it
            // comes within reach.
            if (Ball.Instance.IsOut || Ball.Instance.Velocity.sqrMagnitude <= 0 || GameGlobals.BallOut.BallIsInGoal)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);

                return;
            }

            if (CheckForCloseBalls())
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);

                return;
            }
        }

        if (!m_waitingForOptimalDive)
        {
            PerformDive();
        }
    }

    //---------------------------------------------------------------------------
    private void WaitForDiveStart()
    {
        PlayerMovement gkMovement = m_goalKeeperAI.Physics;
        Ball ball = Ball.Instance;

        if (ball.IsStill2D)
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);

            return;
        }

        if (ball.IsOut)
        {
            m_goalKeeperAI.EndDive();
            return;
        }

        // Midpoint between the ball's position and its collision point, extended 100 units along
        // the velocity to form the ball's path.
        Vector2 ss_goalPlane = ball.Position + (ball.CollisionPoint - ball.Position) * 0.5f;
        Vector2 ss_intersectionTestPoint = ss_goalPlane + ball.Velocity * 100f;
        // A 100-unit horizontal segment from x - 50 to x + 50 at the keeper's collision point,
        // which the ball's path is tested against.
        Vector2 ss_gkLineTop = gkMovement.CollisionPoint - new Vector2(50.0f, 0);
        Vector2 ss_gkLineBottom = ss_gkLineTop + new Vector2(100.0f, 0);

        DebugUtility.DrawCrudeCircle(ss_goalPlane, 0.2f, Color.red);
        DebugUtility.DrawScreenLine(ball.CollisionPoint, ss_intersectionTestPoint, Color.red);
        DebugUtility.DrawScreenLine(ss_gkLineTop, ss_gkLineBottom, Color.blue);

        Vector2 ws_intersectionPoint;
        if (MathHelper.LineIntersectionPoint(ss_gkLineTop, ss_gkLineBottom, ss_goalPlane, ss_intersectionTestPoint, out ws_intersectionPoint))
        {
            // Crossings more than 6 units sideways from the goal line centre wait another frame;
            // with the centre at x 0, a crossing at x 4 continues and one at x 7 waits.
            if (Mathf.Abs(ws_intersectionPoint.x - m_goalKeeperAI.Goal.GoalLineCenterPoint.x) > 6)
            {             
                return;
            }

            // Seconds until the ball reaches the crossing, reduced by network latency in
            // multiplayer so the dive starts earlier.
            float time = ball.TimeToCoverDistance(ws_intersectionPoint, ball.Velocity.magnitude, true) - (GameMode.IsMultiplayer() ? MPGame.GetLatency() + 0.00f : 0.00f);

            ws_intersectionPoint += new Vector2(0.5f, 0.0f);

            // Only the sideways part is kept; a crossing at x 3.5 with the keeper at x 0 gives
            // (1,0).
            m_diveDirection = ws_intersectionPoint - gkMovement.CollisionPoint;
            m_diveDirection.y = 0;
            m_diveDirection.Normalize();

            Vector2 ws_targetPos = gkMovement.CollisionPoint + m_diveDirection * 1.2f;
            // Keeper's time to reach the crossing, measured from a point 1.2 units along the dive
            // direction.
            float gkTime = gkMovement.TimeToCoverDistance(ws_targetPos, ws_intersectionPoint);

            // Jump
            Vector2 ws_ballPosInTime = ball.FuturePosition(time);
            Vector2 ws_gkPosition = gkMovement.Position;
            float futureBallheight = ball.FutureHeight(time);

            // A ball arriving above 1.25 but below goal height and within the keeper's radius
            // sideways is met with a jump instead.
            if (futureBallheight > 1.25f && Mathf.Abs(ws_gkPosition.x - ws_ballPosInTime.x) <= gkMovement.Radius && futureBallheight < GameGlobals.Pitch.LeftGoal.GoalHeight)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.Jump);

                return;
            }

            // Dive when the ball arrives no later than the keeper could; otherwise dive only if
            // the ball, predicted at 1.5 times the keeper's time, is at or past the goal line y on
            // this keeper's side.
            if (time <= gkTime)
            {
                StartInAirDive(ws_intersectionPoint, gkTime);
            }
            else
            {
                float futureBallPosY = ball.FuturePosition(gkTime * 1.5f).y;

                if (m_goalKeeperAI.Player.IsOnLeftSide && m_goalKeeperAI.Goal.GoalLineCenterPoint.y >= futureBallPosY ||
                    !m_goalKeeperAI.Player.IsOnLeftSide && m_goalKeeperAI.Goal.GoalLineCenterPoint.y <= futureBallPosY)
                {
                    Debug.LogWarning("EMERGENCY DIVE DIVE DIVE!");
                    StartInAirDive(ws_intersectionPoint, gkTime);
                }
            }
        }
        else
        {
            // No crossing means the ball's path misses the keeper's line, so the keeper goes back
            // to tending goal.
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
        }     
    }

    //---------------------------------------------------------------------------
    public void StartInAirDive(Vector2 targetPoint, float timeToGetThere, float overrideTargetHeight = -1, Vector2? forcedDirection = null)
    {
        // Commits to a dive toward targetPoint that peaks after timeToGetThere seconds; an
        // overrideTargetHeight above -1 replaces the ball's predicted height and forcedDirection
        // replaces m_diveDirection.
        PlayerMovement gkMovement = m_goalKeeperAI.Physics;

        Vector2 ws_targetScale = targetPoint - gkMovement.CollisionPoint;

        // Targets beyond DiveRange are pulled back along the same line; DiveRange 3 with a target
        // 5 away puts it 3 away.
        if (ws_targetScale.sqrMagnitude >= m_goalKeeperAI.DiveRange * m_goalKeeperAI.DiveRange)
        {
            targetPoint = gkMovement.CollisionPoint + ws_targetScale.normalized * m_goalKeeperAI.DiveRange;
        }

        gkMovement.SetDesiredPosition(targetPoint, false);

        float ws_timeToGetThereAfterFirstBlockingFrame = gkMovement.TimeToCoverDistance(gkMovement.Position + gkMovement.DiveVector * 0.5f, targetPoint);

        // Apex is the override or the ball's height when the keeper arrives, clamped between the
        // keeper radius and 1.2 times goal height, then shifted up or down by noise.
        m_targetHeight = Mathf.Clamp(overrideTargetHeight > -1 ? overrideTargetHeight : Ball.Instance.FutureHeight(timeToGetThere), m_goalKeeperAI.Physics.Radius, GameGlobals.Pitch.Info.goalHeight * 1.2f);
        m_targetHeight += AddHeightNoise();
        // Rise speed that reaches the apex in timeToGetThere; 1.8 over 0.6 seconds gives 3 per
        // second.
        m_heightDelta = m_targetHeight / timeToGetThere;
        m_currentHeight = 0;
        m_hasReachedPosition = false;
        m_hasReachedHeight = false;
        m_hasBall = false;
        m_hasLanded = false;
        m_waitingForOptimalDive = false;

        if (forcedDirection.HasValue)
        {
            m_diveDirection = forcedDirection.Value;
        }

        // Positive x shows the south dive direction, anything else north.
        m_goalKeeperAI.GoalKeeperUI.SetDiveDirection(((m_diveDirection.x) > 0 ? UIPlayer.EDirection.South : UIPlayer.EDirection.North));

        // StartDive runs here only if the strafe phase has not already called it; clearing
        // m_doStrafe stops any later strafing.
        if (m_doStrafe)
        {
            m_goalKeeperAI.StartDive();
            m_doStrafe = false;
        }
    }

    //---------------------------------------------------------------------------
    private bool PerformStrafe()
    {
        Ball ball = Ball.Instance;
        // Predicts the ball's y 0.2 seconds ahead, or the latency when larger in multiplayer.
        float futureBallPosY = ball.FuturePosition(GameMode.IsMultiplayer() ? Mathf.Max(0.2f, MPGame.GetLatency()) : 0.2f).y;
        float goalLineY = m_goalKeeperAI.Goal.GoalLineCenterPoint.y;
        bool isOnLeftSide = m_goalKeeperAI.Player.IsOnLeftSide;

        // Strafing ends once the predicted ball reaches the goal line y on this keeper's side;
        // until then the keeper keeps taking goal-tending positions.
        if (isOnLeftSide && futureBallPosY <= goalLineY || !isOnLeftSide && futureBallPosY >= goalLineY)
        {
            m_doStrafe = false;
        }
        else
        {
            GKTendGoal.UpdateGoalKeeperPosition(m_goalKeeperAI, ball, GKTendGoal.CalculateTargetPoint(m_goalKeeperAI, ball), true);
        }

        if (!m_doStrafe)
        {
            m_goalKeeperAI.StartDive();
        }

        return m_doStrafe;
    }

    //---------------------------------------------------------------------------
    private void PerformDive()
    {
        PlayerMovement gkMovement = m_goalKeeperAI.Physics;
        float preHeight = m_currentHeight;

        // Once both apex and position are reached, the fall speed grows each frame by a quarter
        // plus m_fallSpeed: from 0 it goes 5, 11.25, 19.06. Between apex and position the height
        // holds.
        if (m_hasReachedHeight && m_hasReachedPosition)
        {
            m_heightDelta += m_heightDelta * 0.25f + m_fallSpeed;
            m_currentHeight -= m_heightDelta * Time.deltaTime;
        }
        else if (!m_hasReachedHeight)
        {
            m_currentHeight += m_heightDelta * Time.deltaTime;
        }
        
        // Landing; a held ball or a ball out shortens the landed wait to at most 0.5 seconds.
        if (m_currentHeight < 0)
        {
            m_currentHeight = 0;
            m_hasLanded = true;

            if (m_hasBall || Ball.Instance.IsOut)
            {
                m_landWaitTime = Mathf.Min(0.5f, m_goalKeeperAI.LandStayTime);
            }

            gkMovement.SetDesiredPosition(gkMovement.Position, false);
            gkMovement.Stop();
        }
        else if (m_currentHeight >= m_targetHeight)
        {
            if (!m_hasReachedHeight)
            {
                // On the first frame at the apex, the target moves further along the dive by half
                // the height, up to 0.5; height 0.6 gives 0.3.
                gkMovement.SetDesiredPosition(gkMovement.CollisionPoint + m_diveDirection * Mathf.Min(0.5f, m_currentHeight * 0.5f), false);
            }

            m_hasReachedHeight = true;
            // Zero so the fall speed builds from m_fallSpeed alone.
            m_heightDelta = 0.0f;
            m_currentHeight = m_targetHeight;
        }

		// 0.1 keeps a dive height set on frames still at ground level before takeoff.
		float height = !m_hasLanded && m_currentHeight <= 0.0f ? 0.1f : m_currentHeight;
        // Scale runs from 1.5 at shotPercentageToTarget 0 to 0.25 at 1 (0.875 at 0.5), shrinking
        // dive reach and keeper radius for more accurate shots.
        float scaleDown = Mathf.Lerp(1.5f, 0.25f, Ball.Instance.shotPercentageToTarget);

        gkMovement.SetDiveHeight(height, m_goalKeeperAI.DiveRadius * scaleDown);
        gkMovement.Radius = PlayerMovement.NormalRadius * scaleDown;

        // A false result from DiveTowardsDesiredPosition counts as arrival; the latched flag lets
        // the fall begin.
        bool reachedPosition = !gkMovement.DiveTowardsDesiredPosition();

        if (!m_hasReachedPosition && reachedPosition)
        {
            m_hasReachedPosition = true;
        }

        // HasBall runs once, on the frame possession first appears.
        bool hadBall = m_hasBall;

        if (!m_hasBall)
        {
            m_hasBall = Ball.Instance.PlayerInPossession == m_goalKeeperAI.Player;
        }

        if (!hadBall && m_hasBall)
        {
            HasBall();
        }

        // Visuals refresh only when the height changed or after landing, not while hovering at the
        // apex.
        if (m_hasLanded || preHeight != m_currentHeight)
        {
            m_goalKeeperAI.UpdateDiveVisuals(m_currentHeight, m_hasBall);
        }
    }

    //---------------------------------------------------------------------------
    private void PerformLanded()
    {
        // When the wait runs out a held ball goes to possession, otherwise to goal tending; until
        // then a grounded ball can still be picked up.
        m_landWaitTime -= Time.deltaTime;

        if (m_landWaitTime <= 0)
        {
            if (m_hasBall)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);
            }
            else
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
            }

            return;
        }

        if (!m_hasBall)
        {
            CheckForCloseBalls(); 
        }
    }

    //---------------------------------------------------------------------------
    public override void StateLeave()
    {
        Ball ball = Ball.Instance;

        // Held balls are hidden, so graphics come back here; a ball held during a dive is put down
        // at the keeper's feet.
        ball.ShowGraphics(true);

        if (m_hasBall && m_goalKeeperAI.GoalKeeperUI.IsDiving)
        {
            ball.SetPosition(m_goalKeeperAI.Physics.CollisionPoint, true);
            ball.Height = 0.0f;
        }

        // Undoes the radius scaling from PerformDive.
        m_goalKeeperAI.Physics.Radius = PlayerMovement.NormalRadius;

        m_goalKeeperAI.EndDive();
    }

    //---------------------------------------------------------------------------
    private bool CheckForCloseBalls()
    {
        Ball ball = Ball.Instance;

        // A landed keeper can't take an airborne ball, and no keeper can take one outside its
        // height reach.
        if (((m_hasLanded && ball.Height > 0) || !m_goalKeeperAI.Physics.IsWithinPlayerHeight(ball.Height)))
        {
            return false;
        }

        bool hasBall = false;

        // Grab distance is NormalRadius times 1.5 at shotPercentageToTarget 0 down to 0.4 at 1;
        // 0.5 gives 0.95 times NormalRadius.
        if ((ball.CollisionPoint - m_goalKeeperAI.Physics.CollisionPoint).magnitude <= PlayerMovement.NormalRadius * Mathf.Lerp(1.5f, 0.4f, Ball.Instance.shotPercentageToTarget))
        {
            HasBall();

            hasBall = true;
        }

        return hasBall;
    }

    //---------------------------------------------------------------------------
    private void HasBall()
    {
        Ball ball = Ball.Instance;

        // A ball that is out or in the goal can't be kept: it is released if held and m_hasBall is
        // cleared.
        if (ball.IsOut || GameGlobals.BallOut.BallIsInGoal == true)
        {
            if (ball.PlayerInPossession == m_goalKeeperAI.Player)
            {
                ball.ReleaseBall();
            }

            m_hasBall = false;
            return;
        }

        m_goalKeeperAI.GotPass = false;
        // Otherwise the ball is snapped to the keeper, given to him, hidden and grounded, and the
        // dive visuals switch to carrying it.
        ball.SetPosition(m_goalKeeperAI.Physics.CollisionPoint, true);

        if (ball.PlayerInPossession != m_goalKeeperAI.Player)
        {
            ball.AssignPlayerInPossession(m_goalKeeperAI.Player);
        }

        ball.ShowGraphics(false);
        ball.Height = 0.0f;
        m_hasBall = true;

        m_goalKeeperAI.UpdateDiveVisuals(m_currentHeight, true);
    }

    //---------------------------------------------------------------------------
    private float AddHeightNoise()
    {
        GameSettings.Settings currentSettings = GameSettings.Current;
        // Magnitude is diveHeightNoiseMin plus up to diveHeightNoiseMax times (1 - Technique01),
        // so full technique gives exactly the minimum; min 0.1, max 0.4, technique 0.75 gives 0.1
        // to 0.2. The sign is a coin flip.
        float addition = currentSettings.diveHeightNoiseMin + (m_goalKeeperAI.Technique01 == 1.0f ? 0.0f : Random.Range(0.0f, (currentSettings.diveHeightNoiseMax * (1.0f - m_goalKeeperAI.Technique01))));

        return Random.Range(0.0f, 1.0f) < 0.5f ? addition : -addition;
    }
}
