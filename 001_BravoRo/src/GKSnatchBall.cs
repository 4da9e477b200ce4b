/*
 * Goalkeeper state for claiming a ball in the goal area, with the keeper's radius doubled on entry
 * and restored on leave. Each update gives up when the ball leaves the goal area or is in the
 * goal, moves to possession once the keeper holds it, and otherwise chases the ball while it isn't
 * loose.
 */
using UnityEngine;
using Velverix.Utilities;

public class GKSnatchBall : IState<GoalKeeperAI.EGoalKeeperState> 
{
    public GoalKeeperAI m_goalKeeperAI; 
    private float m_baseRadius;

    //---------------------------------------------------------------------------
    public GKSnatchBall(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    //---------------------------------------------------------------------------
    public override void StateEnter()
    {
        // The base radius is saved so StateLeave can undo the doubling.
        m_baseRadius = m_goalKeeperAI.Physics.Radius;
        m_goalKeeperAI.Physics.Radius *= 2.0f;
    }

    //---------------------------------------------------------------------------
    public override void StateUpdate()
    {
		Ball ball = Ball.Instance;

        if (!m_goalKeeperAI.Goal.GoalArea.Contains(ball.Position) || GameGlobals.BallOut.BallIsInGoal)
        {
            // Failed
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
        }
        else if (ball.PlayerInPossession == m_goalKeeperAI.Player)
        {
            // Get ball
            TriggerState(GoalKeeperAI.EGoalKeeperState.InBallPossession);
        }
        else if (!ball.IsLoose)
        {
            m_goalKeeperAI.Physics.SetDesiredPosition(ball.CollisionPoint, false);
            m_goalKeeperAI.Physics.RunTowardsDesiredPosition();
        }
        else
        {
            // Stay put and pick up ball
            return;
        }
    }

    //---------------------------------------------------------------------------
    public override void StateLeave()
    {
        m_goalKeeperAI.Physics.Radius = m_baseRadius;
    }
}
