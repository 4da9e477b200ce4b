/*
 * Goalkeeper state that keeps the keeper between ball and goal every frame and decides when to
 * hand over to another keeper state. StateUpdate first checks for situations where the keeper
 * should simply hold the goal line centre. Otherwise it takes a target from CalculateTargetPoint
 * and runs a chain of checks that can receive a pass, snatch, chase, dive, jump or reposition
 * through PerformNarrowAdapt. If none of these returns early, it falls through to
 * UpdateGoalKeeperPosition. StateEnter and StateLeave bracket the state with StartTendGoal and
 * EndTendGoal on the shared GoalKeeperAI.
 */
using System;
using Velverix.Utilities;
using UnityEngine;



public class GKTendGoal : IState<GoalKeeperAI.EGoalKeeperState>
{
    public GoalKeeperAI m_goalKeeperAI;

    public GKTendGoal(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    public override void StateEnter()
    {
        m_goalKeeperAI.StartTendGoal();
    }

    public override void StateUpdate()
    {
        Ball ball = Ball.Instance;
        Vector2 targetPoint;

        // The keeper holds the goal line centre during any sequence, when the ball is loose after
        // the keeper's own touch, when a team mate holds it, when it is out, or when it is in the
        // goal.
        if (GameSession.IsRunningAnySequence || (
            (ball.IsLoose && ball.LastPlayerInPossession == m_goalKeeperAI.Player) ||               // Ball is loose, last player in possession is me
            (ball.PlayerInPossession != null && ball.PlayerInPossession != m_goalKeeperAI.Player && // Ball is grabbed and it's my team mate
             ball.PlayerInPossession.Team == m_goalKeeperAI.Player.Team) ||
            ball.IsOut || GameGlobals.BallOut.BallIsInGoal
            ))
        {
            // Don't move while ball is at certain positions where we have no idea what's going to happen.
            // i.e. Ball is coming back in from throw in or player has grabbed the ball. If we do nothing we look like fools. DON'T DO ANYTHING.
            targetPoint = m_goalKeeperAI.Goal.GoalLineCenterPoint;
        }
        else
        {
            targetPoint = CalculateTargetPoint(m_goalKeeperAI, ball);

            if (!ball.IsOut)
            {
                // Flags a grounded, non-bouncing ball; it is only consulted when the ball is not
                // loose, to choose SnatchBall.
                bool ballOnGround = ball.Height == 0f && ball.ZVelocity == 0f;

                if (ball.PlayerInPossession == m_goalKeeperAI.Player)
                {
                    // No return follows here, so UpdateGoalKeeperPosition still runs at the end of
                    // this frame after the state change is requested.
                    TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);
                }
                else 
                {
                    // Desperately cover player.
                    if (m_goalKeeperAI.Player.IsReceivingPass && m_goalKeeperAI.Goal.PenaltyArea.Contains(ball.Position) && m_goalKeeperAI.Goal.PenaltyArea.Contains(m_goalKeeperAI.Player.Physics.Position))
                    {
                        // When the keeper is the pass receiver and both ball and keeper are inside
                        // the penalty area, the keeper takes the ball directly, and the normal
                        // positioning is skipped for this frame.
                        m_goalKeeperAI.Player.Physics.ReceiveBall(true);
                        return;
                    }

                    // The dive, chase and snatch decisions below are only considered when the
                    // computed target lies in the goal's dive-ready area.
                    if (m_goalKeeperAI.Goal.GKDiveReadyArea.Contains(targetPoint))
                    {
                        // Logic to trigger dive: ball is loose && not in goal && ball is away from goal.

                        if (ball.IsLoose)
                        {
                            // This stays true when a state was triggered or PerformNarrowAdapt
                            // handled positioning, so the method returns. It is set false to fall
                            // through to the normal positioning update.
                            bool continueToTend = true;
                            // Cosine between the ball's travel direction and the goal's
                            // ReflectNormal. An absolute value of 0.25 or less means the ball
                            // travels within roughly 75 to 105 degrees of the normal, so it
                            // crosses in front of goal. A value of 0 or less means it heads
                            // against the normal. A zero velocity normalizes to a zero vector and
                            // gives 0.
                            float dot = Vector2.Dot(ball.Velocity.normalized, m_goalKeeperAI.Goal.ReflectNormal);

                            if (!ball.IsStill2D && (ball.Height == 0f && ball.ZVelocity == 0f || ball.lastKickWasPass))
                            {
                                // Rect is a struct, so this is a copy, and resizing it leaves the
                                // goal's GoalArea unchanged.
                                Rect playerDefArea = m_goalKeeperAI.Goal.GoalArea;
                                // Doubling the height extends the area along +y. For the
                                // right-side keeper the y shift moves the extension to -y instead.
                                // Example: GoalArea y=0, height 5 becomes height 10, covering
                                // 0..10 on the left side, or y=-5 covering -5..5 on the right
                                // side.
                                playerDefArea.height *= 2.0f;
                                if (!m_goalKeeperAI.Player.IsOnLeftSide)
                                {
                                    playerDefArea.y -= playerDefArea.height * 0.5f;
                                }

                                DebugUtility.DrawRect(playerDefArea, Color.red);

                                if (playerDefArea.Contains(ball.Position))
                                {
                                    Vector2 intersect;
                                    Player friendlyPlayer = m_goalKeeperAI.Player.Team.FindClosestPlayer(ball.Position, false, m_goalKeeperAI.Player, false, false);
                                    Player opposingPlayer = TeamManager.Instance.GetOpposingTeam(m_goalKeeperAI.Player.Team).FindClosestPlayer(ball.Position, false, null, false, false);

                                    float friendTimeToReach = friendlyPlayer == null ? float.MaxValue : friendlyPlayer.Physics.TimeToReachBall(ball, out intersect);
                                    float oppTimeToReach = opposingPlayer == null ? float.MaxValue : opposingPlayer.Physics.TimeToReachBall(ball, out intersect);
                                    float gkTimeToReach = m_goalKeeperAI.Player.Physics.TimeToReachBall(ball, out intersect);

                                    // The keeper chases if the nearest opponent reaches the ball
                                    // first, if the keeper is no slower than the nearest team
                                    // mate, or on a tie. A missing player counts as
                                    // float.MaxValue, so with no other players the tie rule makes
                                    // the keeper chase.
                                    if (friendTimeToReach > oppTimeToReach || gkTimeToReach <= friendTimeToReach || oppTimeToReach == friendTimeToReach)
                                    {
                                        TriggerState(GoalKeeperAI.EGoalKeeperState.ChaseBall);
                                    }
                                    else
                                    {
                                        // A team mate gets there first, so the keeper leaves the
                                        // ball to them and falls through to normal positioning.
                                        continueToTend = false;
                                    }
                                }
                                else
                                {
                                    continueToTend = false;
                                }
                            }
                            else if (ball.IsStill2D && m_goalKeeperAI.Goal.GoalArea.Contains(ball.Position))
                            {
                                Team opposingTeam = TeamManager.Instance.GetOpposingTeam(m_goalKeeperAI.Player.Team);
                                Player bestPositionedOpponent = opposingTeam.BestPositionedPlayer;
                                // The keeper chases a stationary ball in the goal area when the
                                // opponent team has no best-positioned player or that player would
                                // need longer to cover the distance.
                                if (bestPositionedOpponent == null || bestPositionedOpponent.Physics.TimeToCoverDistance(ball.Position) > m_goalKeeperAI.Physics.TimeToCoverDistance(ball.Position))
                                {
                                    TriggerState(GoalKeeperAI.EGoalKeeperState.ChaseBall);
                                }
                            }
                            else if (Mathf.Abs(dot) <= 0.25f)
                            {
                                Player p = ball.LastPlayerInPossession;

                                // Narrow adaptation is only attempted for balls last touched by an
                                // opponent or by nobody; a team mate's cross-goal ball falls
                                // through to the continue-tending path.
                                if (p == null || p.Team != m_goalKeeperAI.Player.Team)
                                {
                                    if (!PerformNarrowAdapt())
                                    {
                                        continueToTend = false;
                                    }
                                }
                            }
                            else if (dot <= 0f)
                            {
                                TriggerState(GoalKeeperAI.EGoalKeeperState.Dive);
                            }
                            else
                            {
                                continueToTend = false;
                            }

                            if (continueToTend)
                            {
                                return;
                            }
                        }
                        else if (ballOnGround)
                        {
                            // A ball that is not loose and lies still on the ground inside the
                            // dive-ready area is taken with SnatchBall.
                            TriggerState(GoalKeeperAI.EGoalKeeperState.SnatchBall);
                            return;
                        }
                    }
                    else if (ball.IsLoose && m_goalKeeperAI.Goal.PenaltyArea.Contains(targetPoint))
                    {
                        Player lastPlayerInPossession = ball.LastPlayerInPossession;
                        float dot = Vector2.Dot(ball.Velocity.normalized, m_goalKeeperAI.Goal.ReflectNormal);

                        if (Mathf.Abs(dot) <= 0.25f)
                        {
                            if (lastPlayerInPossession == null || lastPlayerInPossession.Team != m_goalKeeperAI.Player.Team)
                            {
                                if (PerformNarrowAdapt())
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        UpdateGoalKeeperPosition(m_goalKeeperAI, ball, targetPoint);
    }

    public override void StateLeave()
    {
        m_goalKeeperAI.EndTendGoal();
    }

    /// <summary>
    /// Returns the ball position as the target. It falls back to the goal line centre when the ball
    /// is out or outside the penalty area. For a loose airborne ball, the target is offset sideways
    /// along x by an amount tied to the ball's height.
    /// </summary>
    public static Vector2 CalculateTargetPoint(GoalKeeperAI goalKeeperAI, Ball ball)
    {
        Vector2 targetPoint = ball.Position;

        if (ball.IsOut || !goalKeeperAI.Goal.PenaltyArea.Contains(targetPoint))
        {
            // If ball is out or it's outside the penalty area, stay in front of goal.
            targetPoint = goalKeeperAI.Goal.GoalLineCenterPoint;
        }
        else if (ball.IsLoose && ball.Height > 0f)
        {
            // In defensive, we want to be a bit in front of the character to give them more time to reach the ball, predict where the ball will be and move there.
            float timeToLookAhead = GameMode.IsMultiplayer() ? MPGame.GetLatency() * 3 : 0.1f;
            Vector2 collisionPoint = ball.FutureCollisionPoint(timeToLookAhead);
            // The offset is capped at 1.5 along x.
            Vector2 toCollisionPoint = new Vector2(Mathf.Min(1.5f, ball.Height), 0f);

            // A keeper left of the predicted collision point gets double the offset toward -x;
            // otherwise it gets a single offset toward +x. Example: at height 0.8, the target x
            // changes by -1.6 or by +0.8.
            targetPoint += goalKeeperAI.Physics.Position.x < collisionPoint.x ? -toCollisionPoint * 2f : toCollisionPoint;
        }

        return targetPoint;
    }

    /// <summary>
    /// Tries the following in order: snatch a ball within reach, jump for a ball 2.1 to 2.5 high
    /// within 0.5, then move to where the ball crosses a reachable height if the keeper gets there
    /// first. It returns true when one of these acted.
    /// </summary>
    private bool PerformNarrowAdapt()
    {
        Ball ball = Ball.Instance;
        PlayerMovement movement = m_goalKeeperAI.Physics;

        if (CheckForCloseBalls())
        {
            SnatchBall();
            return true;
        }

        if (ball.Height <= 2.5f && ball.Height >= 2.1f)
        {
            if ((m_goalKeeperAI.Physics.Position - ball.Position).magnitude <= 0.5f)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.Jump);
                return true;
            }
        }

        Vector2 targetPoint;
        // The interception height is 2.1 for a ball at or above 2.1, otherwise the keeper's
        // CurrentHeightRadius. Positioning here passes restrict=false, so the keeper may leave the
        // patrol area.
        if (ball.PositionAtHeight(ball.Height >= 2.1 ? 2.1f : movement.CurrentHeightRadius, out targetPoint) && movement.TimeToCoverDistance(targetPoint) < ball.TimeToCoverDistance(targetPoint))
        {
            UpdateGoalKeeperPosition(m_goalKeeperAI, ball, targetPoint, false);
            m_goalKeeperAI.Physics.UpdateFacingDirection(ball.Position);
            return true;
        }

        return false;
    }

    private bool CheckForCloseBalls()
    {
        Ball ball = Ball.Instance;

        // Half the ball's height must fall within the keeper's height range, and the two collision
        // points must lie within twice the normal player radius.
        if (!m_goalKeeperAI.Physics.IsWithinPlayerHeight(ball.Height * 0.5f))
        {
            return false;
        }

        float dist = (ball.CollisionPoint - m_goalKeeperAI.Physics.CollisionPoint).magnitude;
        return dist <= PlayerMovement.NormalRadius * 2;
    }

    private void SnatchBall()
    {
        Ball ball = Ball.Instance;

        // When the ball is out or in the goal nothing happens, yet PerformNarrowAdapt still
        // reports success for that frame.
        if (!ball.IsOut && !GameGlobals.BallOut.BallIsInGoal)
        {
            m_goalKeeperAI.GotPass = false;

            // Ball position, possession and height are all set before the state change, so
            // InBallPossession starts with the ball already on the keeper.
            ball.SetPosition(m_goalKeeperAI.Physics.CollisionPoint);
            if (ball.PlayerInPossession != m_goalKeeperAI.Player)
            {
                ball.AssignPlayerInPossession(m_goalKeeperAI.Player);
            }
            ball.Height = 0f;

            TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);
        }
    }

    public static void UpdateGoalKeeperPosition(GoalKeeperAI goalKeeperAI, Ball ball, Vector2 targetPoint, bool restrict = true)
    {
        // The rule applies when the target lies behind the goal line centre, that is below it on y
        // for the left-side keeper or above it for the right-side keeper.
        if ((goalKeeperAI.Player.IsOnLeftSide && targetPoint.y < goalKeeperAI.Goal.GoalLineCenterPoint.y) ||
            (!goalKeeperAI.Player.IsOnLeftSide && targetPoint.y > goalKeeperAI.Goal.GoalLineCenterPoint.y))
        {
            Vector2 lineRefPos = goalKeeperAI.Goal.GoalLineCenterPoint - new Vector2(100f, 0f); // Move 100 metres to the left.
            Vector2 lineTargetPoint = lineRefPos + new Vector2(200f, 0f); // Move another 200 metres right to draw a line in front of the goal line.

            Vector2 iPoint;
            // The target is pulled back onto the goal line along the ball-to-target line. Example:
            // with the goal line centre at (0,0), the ball at (6,4) and the target at (3,-2), the
            // intersection is (4,0). If the lines do not intersect, the target is kept.
            if (MathHelper.LineIntersectionPoint(lineRefPos, lineTargetPoint, ball.CollisionPoint, targetPoint, out iPoint))
            {
                targetPoint = iPoint;
            }
        }

        if (restrict)
        {
            goalKeeperAI.RestrictPositionToPatrolArea(ref targetPoint);
        }

        goalKeeperAI.Physics.SetDesiredPosition(targetPoint, true);
        goalKeeperAI.Physics.RunTowardsDesiredPosition(1.0f);

        goalKeeperAI.Physics.UpdateFacingDirection(ball.Position);
    }
}
