/*
 * Goalkeeper state for a vertical jump at a high ball: StateEnter picks a target height from the
 * ball, PerformJump raises and drops the keeper each frame while trying to catch, and PerformLand
 * pauses before End hands over to possession or goal tending. End also fires after 3 seconds in
 * the state, whatever the phase. A caught ball is hidden, then put at the keeper's feet when the
 * state is left.
 */
using UnityEngine;
using Velverix.Utilities;

public class GKJump : IState<GoalKeeperAI.EGoalKeeperState> 
{
    public GoalKeeperAI m_goalKeeperAI;
    private float m_currentHeight;
    private bool m_reachedTarget;
    private bool m_hasLanded;
    private bool m_hasBall;
    /// <summary>
    /// Set once the low target has been raised or the apex reached, so the 0.5 boost happens at
    /// most once.
    /// </summary>
    private bool m_hasIncreasedHeight;
    private float m_targetHeight;
    private float m_heightDelta;
    private float m_landWaitTime;
    private float m_fallSpeed = 5.0f;


    //--------------------------------------------------------------------------
    public GKJump(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    //--------------------------------------------------------------------------
    public override void StateEnter()
    {
        Player lastTouchedPlayer = Ball.Instance.LastPlayerInPossession;

        // A ball last held by a teammate needs no jump, so the state hands over before any setup.
        if (lastTouchedPlayer != null && lastTouchedPlayer.Team == m_goalKeeperAI.Player.Team)
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.AdaptToOwnTeamAction);
            return;
        }

        m_currentHeight = 0;
        m_hasBall = false;
        m_reachedTarget = false;
        m_hasLanded = false;
        m_hasIncreasedHeight = false;
        // Rise speed of 15 per second; the landed pause is a quarter of LandStayTime.
        m_heightDelta = 15;
        m_landWaitTime = m_goalKeeperAI.LandStayTime * 0.25f;

        ActionRoller.RegisterForHeaderRoll(m_goalKeeperAI.Player);

        Ball ball = Ball.Instance;
        float ballZ0 = ball.FutureHeight(0.100f);
        // Target is the higher of the ball's current height and its height 0.1 seconds ahead,
        // clamped between 0.5 and 1.2 times goal height.
        m_targetHeight = Mathf.Clamp(ballZ0 > ball.Height ? ballZ0 : ball.Height, 0.5f, GameGlobals.Pitch.Info.goalHeight * 1.2f);

        m_goalKeeperAI.StartJump();
    }

    //--------------------------------------------------------------------------
    public override void StateUpdate()
    {
        if (m_hasLanded)
        {
            PerformLand();
        }
        else
        {
            PerformJump();
        }

        if (TimeInCurrentState >= 3.0f)
        {
            End();
        }
    }

    //--------------------------------------------------------------------------
    private void PerformJump()
    {
        PlayerMovement gkMovement = m_goalKeeperAI.Physics;

        if (m_reachedTarget)
        {
            // After the apex the fall speed grows each frame by a quarter plus m_fallSpeed: 5,
            // 11.25, 19.06.
            m_heightDelta += m_heightDelta * 0.25f + m_fallSpeed;
            m_currentHeight -= m_heightDelta * Time.deltaTime;
        }
        else
        {
            m_currentHeight += m_heightDelta * Time.deltaTime;
        }
    
        if (m_currentHeight >= m_targetHeight)
        {
            // Targets under 1 are raised once by 0.5 before the apex counts, so 0.6 becomes 1.1
            // and the rise continues.
            if(m_hasIncreasedHeight || m_targetHeight >= 1)
            {
                m_reachedTarget = true;
                m_hasIncreasedHeight = true;
                m_heightDelta = m_fallSpeed;
                m_currentHeight = m_targetHeight; 
            }
            else
            {
                m_targetHeight += 0.5f;
                m_hasIncreasedHeight = true;
            }
        }
        else if (m_currentHeight < 0)
        {
            m_currentHeight = 0;
            m_hasLanded = true;
            
            m_goalKeeperAI.EndJump();
        }
        
        // Catching is skipped while any sequence runs and once the ball is held.
        if(GameSession.Exists() && !GameSession.IsRunningAnySequence && !m_hasBall )
        {
            bool playerInPossession = Ball.Instance.PlayerInPossession == m_goalKeeperAI.Player;
            if (playerInPossession || CheckForCloseBalls())
            {
                m_hasBall = true;
                m_goalKeeperAI.GotPass = false;
                 m_goalKeeperAI.GoalKeeperUI.CaughtBallWhileJumping();
                 Ball.Instance.ShowGraphics(false);
            }
        }

        // Catch reach is the ball's InAirHeight times 1.5 at shotPercentageToTarget 0, down to 1.0
        // at 1.
        gkMovement.SetPlayerHeight(m_currentHeight, Ball.Instance.InAirHeight * Mathf.Lerp(1.5f, 1.0f, Ball.Instance.shotPercentageToTarget));
    }

    //--------------------------------------------------------------------------
    private bool CheckForCloseBalls()
    {
        Ball ball = Ball.Instance;

        if (((m_hasLanded && ball.Height > 0) || !m_goalKeeperAI.Physics.IsWithinPlayerHeight(ball.Height)))
        {
            return false;
        }

        bool hasBall = false;

        if ((ball.CollisionPoint - m_goalKeeperAI.Physics.CollisionPoint).magnitude <= PlayerMovement.NormalRadius * Mathf.Lerp(1.5f, 0.4f, Ball.Instance.shotPercentageToTarget))
        {
            HasBall();

            // HasBall leaves m_hasBall false for a ball that is out or in the goal, so this
            // reports no catch then.
            hasBall = m_hasBall;
        }

        return hasBall;
    }

    //---------------------------------------------------------------------------
    private void HasBall()
    {
        Ball ball = Ball.Instance;

        // An out or scored ball is not released here; it is just not taken.
        if (ball.IsOut || GameGlobals.BallOut.BallIsInGoal == true)
        {
            return;
        }

        m_goalKeeperAI.GotPass = false;
        ball.SetPosition(m_goalKeeperAI.Physics.CollisionPoint, true);

        if (ball.PlayerInPossession != m_goalKeeperAI.Player)
        {
            ball.AssignPlayerInPossession(m_goalKeeperAI.Player);
        }
        
        ball.ShowGraphics(false);
        ball.Height = 0.0f;
        m_hasBall = true;
    }

    //---------------------------------------------------------------------------
    private void PerformLand()
    {
        m_goalKeeperAI.Physics.UpdateFacingDirection(GameGlobals.Pitch.CenterPoint, false);

        m_landWaitTime -= Time.deltaTime;

        // A held ball ends the landed pause at once.
        if (m_landWaitTime <= 0 || m_hasBall)
        {
            End();
        }
    }

    //--------------------------------------------------------------------------
    private void End()
    {
        m_goalKeeperAI.EndJump();

        if (m_hasBall)
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);
        }
        else
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
        }
    }

    //--------------------------------------------------------------------------
    public override void StateLeave()
    {
        Ball ball = Ball.Instance;

        ball.ShowGraphics(true);

        if (m_hasBall)
        {
            ball.SetPosition(m_goalKeeperAI.Physics.CollisionPoint, true);
            ball.Height = 0.0f;
        }
    }
}
