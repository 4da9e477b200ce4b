/*
 * Goalkeeper state for holding the ball. On entry it stops ball and keeper and either starts the
 * possession sequence or, after a teammate's pass to an AI keeper, kicks at once. Each update
 * first confirms the keeper still owns the ball, then clears toward the pitch centre once the ball
 * leaves the penalty area, or else stays on it.
 */
using UnityEngine;
using Velverix.Utilities;

public class GKInBallPossession : IState<GoalKeeperAI.EGoalKeeperState> 
{
    public GoalKeeperAI m_goalKeeperAI;

	public GKInBallPossession(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    //--------------------------------------------------------------------------
    public override bool ShouldRunStateUpdate()
    {
        Ball ball = Ball.Instance;

        // Losing possession, or an accepted multiplayer ball-out, sends the keeper back to goal
        // tending and skips the update.
        if (ball.PlayerInPossession != m_goalKeeperAI.Player || 
            (GameMode.IsMultiplayer() && ball.GetComponent<MPBallInfo>().hasAcceptedBallOut == true))
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
            return false;
        }

        return true;
    }

    //--------------------------------------------------------------------------
    public override void StateEnter()
    {
        Ball ball = Ball.Instance;

        ball.StopBall(m_goalKeeperAI.Player);
        m_goalKeeperAI.Player.Stop(true);

        // A ball whose previous holder was a teammate counts as a pass.
        m_goalKeeperAI.GotPass = ball.PreviousPlayerInPossession != null && ball.PreviousPlayerInPossession.Team == m_goalKeeperAI.Player.Team;
        m_goalKeeperAI.GoalKeeperUI.Reset(showBall: true);

        if (!m_goalKeeperAI.GotPass)
        {
            GameSession.StartSequence(ESequenceType.GKPossessionSequence, new GoalKickParams(m_goalKeeperAI.Player.Team, m_goalKeeperAI.Player.Physics.CollisionPoint, m_goalKeeperAI.Goal.PenaltyArea));
        }
        else if (!m_goalKeeperAI.Player.IsPCPlayer)
        {
            Ball.Instance.GoalKick(m_goalKeeperAI.Player);
        }
    }

    //--------------------------------------------------------------------------
    public override void StateUpdate()
    {
        Ball ball = Ball.Instance;

        // Outside the own penalty area the keeper shoots high toward the pitch centre point.
        if (!m_goalKeeperAI.Goal.PenaltyArea.Contains(ball.Position))
        {
            Vector2 opposingGoalCenter = GameGlobals.Pitch.CenterPoint;

            m_goalKeeperAI.Player.RequestShoot((opposingGoalCenter - m_goalKeeperAI.Physics.Position).normalized, opposingGoalCenter, Ball.EShotForce.High, 0f);
        }
        else
        {
            // Keep a close eye on the ball.
            m_goalKeeperAI.Player.Physics.SetDesiredPosition(ball.Position, false);
            m_goalKeeperAI.Player.Physics.UpdateFacingDirection(ball.Position);
        }
    }
}
